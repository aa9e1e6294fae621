/*
 * Describes one asset that can be loaded from Resources by loadPath, together with a list of
 * integer tags, each tag entry carrying an amount and an identifier. Loading is lazy: the first
 * read of loadRequest starts an asynchronous load, while with Game.loadThingsInstantly set,
 * loadedAsset and isAssetLoaded load synchronously instead. InstantiateAsset goes through an
 * AssetPool when the loaded asset is a GameObject and falls back to Object.Instantiate otherwise.
 * Tag entries are read and written by linear search on the tag number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TaggedAsset {
	[Serializable]
	public struct Tag {
		public int tag;
		public int identifier;
		public float amount;
	}

	public string loadPath;

	public string guid;

	/// <summary>
	/// SetAmountForTag re-sorts this list by tag number after each insert; the lookups below scan
	/// linearly and do not depend on that order.
	/// </summary>
	public List<Tag> tags = new List<Tag>();

	private UnityEngine.Object m_loadedAsset;

	private ResourceRequest _loadAssetOp;

	private AssetPool _assetPool;

	/// <summary>
	/// A tag that is absent reads as amount 0, so an asset without the dynamic tag is not dynamic.
	/// </summary>
	public bool isDynamic => GetAmountForTag(TaggedAssets.Instance.IsDynamicTag) > 0f;

	public UnityEngine.Object loadedAsset {
		get {
			if (Game.loadThingsInstantly && m_loadedAsset == null) {
				m_loadedAsset = Resources.Load(loadPath);
			}
			if (m_loadedAsset != null) {
				return m_loadedAsset;
			}
			// When nothing has been loaded synchronously, this read starts the asynchronous load
			// if needed and returns null until that load is done.
			return loadRequest.asset;
		}
	}

	public ResourceRequest loadRequest {
		get {
			if (_loadAssetOp == null) {
				_loadAssetOp = Resources.LoadAsync(loadPath);
			}
			return _loadAssetOp;
		}
	}

	public bool isAssetLoaded {
		get {
			if (Game.loadThingsInstantly && m_loadedAsset == null) {
				m_loadedAsset = Resources.Load(loadPath);
			}
			if (m_loadedAsset != null) {
				return true;
			}
			return loadRequest.isDone;
		}
	}

	public bool canInstantiate => Game.loadThingsInstantly || isAssetLoaded;

	/// <summary>
	/// Looks only at the asynchronous request and starts one if none exists, even when the asset
	/// was already loaded synchronously; it returns null until that request is done.
	/// </summary>
	public UnityEngine.Object asyncLoadedAsset {
		get {
			if (loadRequest != null && loadRequest.isDone) {
				return loadRequest.asset;
			}
			return null;
		}
	}

	public AssetPool assetPool {
		get {
			if (_assetPool == null) {
				// If the asset is not yet loaded or is not a GameObject, _assetPool stays null and
				// the pool lookup is tried again on the next read.
				GameObject prefab = loadedAsset as GameObject;
				if (prefab != null) {
					PoolableAsset poolable = prefab.GetOrCreateComponent<PoolableAsset>();
					_assetPool = AssetPool.GetOrCreateAssetPoolForAsset(poolable);
				}
			}
			return _assetPool;
		}
	}

	public UnityEngine.Object InstantiateAsset() {
		if (assetPool != null) {
			return assetPool.InstantiateNewPoolableAsset().gameObject;
		}
		if (loadedAsset != null) {
			UnityEngine.Object instance = UnityEngine.Object.Instantiate(loadedAsset);
			// Copying the name removes the "(Clone)" suffix that Object.Instantiate appends.
			instance.name = loadedAsset.name;
			return instance;
		}
		return null;
	}

	public void SetAmountForTag(int tag, float amount) {
		for (int i = 0; i < tags.Count; i++) {
			if (tags[i].tag == tag) {
				// An amount of zero or less removes the entry, together with its identifier,
				// rather than storing a zero.
				if (amount > 0f) {
					Tag entry = tags[i];
					entry.amount = amount;
					tags[i] = entry;
				}
				else {
					tags.RemoveAt(i);
				}
				return;
			}
		}
		if (amount > 0f) {
			Tag newTag = new Tag {
				amount = amount,
				tag = tag
			};
			tags.Add(newTag);
			// Sorting happens only on insertion, because updating an existing entry never changes
			// its tag number.
			tags.Sort((Tag cmp1, Tag cmp2) => cmp1.tag.CompareTo(cmp2.tag));
		}
	}

	public float GetAmountForTag(int tag) {
		for (int i = 0; i < tags.Count; i++) {
			if (tags[i].tag == tag) {
				return tags[i].amount;
			}
		}
		return 0f;
	}

	public int GetIdentifierForTag(int tag) {
		for (int i = 0; i < tags.Count; i++) {
			if (tags[i].tag == tag) {
				return tags[i].identifier;
			}
		}
		return 0;
	}

	/// <summary>
	/// Does nothing when the tag is absent, so the tag has to be given a positive amount first; the
	/// loop does not stop at the first match, so every entry with this tag is updated.
	/// </summary>
	public void SetIdentifierForTag(int tag, int identifier) {
		for (int i = 0; i < tags.Count; i++) {
			if (tags[i].tag == tag) {
				Tag entry = tags[i];
				entry.identifier = identifier;
				tags[i] = entry;
			}
		}
	}
}
