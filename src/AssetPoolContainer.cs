using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds every AssetPool, and a scene object under which the pools keep their returned copies.
/// </summary>
public static class AssetPoolContainer {
	public static Dictionary<PoolableAsset, AssetPool> pools = new Dictionary<PoolableAsset, AssetPool>();

	static GameObject container;

	/// <summary>
	/// Moves every returned (inactive) pooled copy under the container, so it is not destroyed
	/// along with the object it was parented to. Does nothing when parents may not change now.
	/// </summary>
	public static void AttachObjectsToTherePool(bool isSafeToChangeParents) {
		if (!isSafeToChangeParents) {
			return;
		}
		if (container == null) {
			container = new GameObject("AssetPools");
		}
		foreach (AssetPool pool in pools.Values) {
			foreach (PoolableAsset instance in pool.instances) {
				if (instance != null && !instance.gameObject.activeSelf && instance.transform.parent != container.transform) {
					instance.transform.SetParent(container.transform, false);
				}
			}
		}
	}
}
