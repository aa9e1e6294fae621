using UnityEngine;

/// <summary>
/// Marks an object made by an AssetPool; Utils.DestroyObject hands such an object back to its pool
/// (it is only deactivated) instead of destroying it.
/// </summary>
public class PoolableAsset : MonoBehaviour {
	public AssetPool ownerPool;
}
