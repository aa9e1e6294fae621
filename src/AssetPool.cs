using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses the copies of one prefab. A copy handed back by Utils.DestroyObject is inactive; the
/// next InstantiateNewPoolableAsset activates it again instead of making a new one.
/// </summary>
public class AssetPool {
	public PoolableAsset prefab;
	public List<PoolableAsset> instances = new List<PoolableAsset>();

	public static AssetPool GetOrCreateAssetPoolForAsset(PoolableAsset prefab) {
		AssetPool pool;
		if (!AssetPoolContainer.pools.TryGetValue(prefab, out pool)) {
			pool = new AssetPool { prefab = prefab };
			AssetPoolContainer.pools.Add(prefab, pool);
		}
		return pool;
	}

	/// <summary>
	/// A reused copy gets the prefab's local pose back, as a new copy would have it.
	/// </summary>
	public PoolableAsset InstantiateNewPoolableAsset() {
		instances.RemoveAll(x => x == null);
		foreach (PoolableAsset instance in instances) {
			if (!instance.gameObject.activeSelf) {
				Transform from = prefab.transform, to = instance.transform;
				to.SetParent(null, false);
				to.localPosition = from.localPosition;
				to.localRotation = from.localRotation;
				to.localScale = from.localScale;
				instance.gameObject.SetActive(true);
				return instance;
			}
		}
		GameObject copy = Object.Instantiate(prefab.gameObject);
		copy.name = prefab.name;
		PoolableAsset poolable = copy.GetComponent<PoolableAsset>();
		poolable.ownerPool = this;
		instances.Add(poolable);
		return poolable;
	}
}
