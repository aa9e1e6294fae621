/*
 * A ScriptableObject, loaded from Resources under the name "TaggedAssets", holds the list of
 * tagged assets and the tag type definitions, and picks an asset that matches a set of tag
 * conditions. Picking has two steps: GeneratePotentialMatches gives every asset a chance through
 * TagConditionsSerialized.GetChanceForAsset, dropping assets whose identifiers conflict with the
 * restrictions active for a transform, and PickRandom then draws one asset weighted by those
 * chances. FindAssetMatchingTag reports the chosen asset's identifiers back through
 * TaggedAssetIdentifierRestrictions for that transform. Serialisation removes assets that have no
 * tags and bumps serialisationIndex on every pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct TagId {
	public int tag;

	/// <summary>
	/// The implicit conversion lets a TagId be passed wherever an int tag number is expected.
	/// </summary>
	public static implicit operator int(TagId item) {
		return item.tag;
	}
}

[CreateAssetMenu]
public class TaggedAssets : ScriptableObject, ISerializationCallbackReceiver {
	public struct PotentialTagMatch {
		public float matchChance;

		public TaggedAsset asset;
	}

	/// <summary>
	/// A reusable buffer: only the first count entries are valid, and the array may be longer than
	/// that.
	/// </summary>
	public class PotentialTagMatches {
		public PotentialTagMatch[] potentialAssets;

		public int count;

		public float totalChance {
			get {
				float total = 0f;
				for (int i = 0; i < count; i++) {
					total += potentialAssets[i].matchChance;
				}
				return total;
			}
		}

		/// <summary>
		/// An existing array that is already large enough is kept, and any stale entries past count
		/// are ignored.
		/// </summary>
		public void Reset(int ensureSize) {
			count = 0;
			if (potentialAssets == null || potentialAssets.Length < ensureSize) {
				potentialAssets = new PotentialTagMatch[ensureSize];
			}
		}

		public void AddPossibleMatch(TaggedAsset asset, float matchChance) {
			// Assets with a chance of zero or less are never added, so they can never be picked.
			if (asset != null && matchChance > 0f) {
				if (count >= potentialAssets.Length) {
					potentialAssets = Utils.Resize(potentialAssets, potentialAssets.Length * 2);
				}
				potentialAssets[count].matchChance = matchChance;
				potentialAssets[count].asset = asset;
				count++;
			}
		}

		/// <summary>
		/// Walks a running total of the chances. For example, with chances 1 and 3 and
		/// randUnilateral 0.5, the target is 2; the first running total of 1 is not above it, but
		/// the second total of 4 is, so the second asset is returned. A target equal to the full
		/// total matches nothing and falls through to the last asset.
		/// </summary>
		public TaggedAsset PickRandom(float randUnilateral) {
			float total = 0f;
			for (int i = 0; i < count; i++) {
				total += potentialAssets[i].matchChance;
			}
			float target = randUnilateral * total;
			total = 0f;
			for (int j = 0; j < count; j++) {
				PotentialTagMatch potentialTagMatch = potentialAssets[j];
				total += potentialTagMatch.matchChance;
				if (target < total) {
					return potentialTagMatch.asset;
				}
			}
			if (count > 0) {
				return potentialAssets[count - 1].asset;
			}
			return null;
		}
	}

	[Serializable]
	public class TagType {
		[Serializable]
		public class TagIdentifier {
			public static TagIdentifier empty = new TagIdentifier();

			public string name;

			public int uniqueId;
		}

		public static TagType empty = new TagType();

		public string name;

		public int uniqueId;

		public List<string> usedByGuids = new List<string>();

		public List<TagIdentifier> possibleIdentifiers = new List<TagIdentifier>();
	}

	private static TaggedAssets __instance;

	public int m_IsDynamicTag;

	public int m_placeTagId;

	public int ChunkStartType;

	public int ChunkEndType;

	public int LevelChunkTagId;

	public int CrossingIdentifierId;

	public List<TaggedAsset> assets;

	public int nextUniqueId = 1;

	public List<TagType> tags;

	/// <summary>
	/// Shared by every FindAssetMatchingTag call, so each call overwrites the matches from the
	/// previous one.
	/// </summary>
	private static PotentialTagMatches s_reusableTagMatches = new PotentialTagMatches();

	public static TaggedAssets Instance {
		get {
			if (__instance == null) {
				// Loaded on first access and cached; if the load returns null, it is tried again
				// on the next access.
				__instance = (TaggedAssets)Resources.Load("TaggedAssets");
			}
			return __instance;
		}
	}

	public int IsDynamicTag => m_IsDynamicTag;

	public int PlaceTagId => m_placeTagId;

	public int serialisationIndex { get; private set; }

	private void OnEnable() {
	}

	public void ClearAssets() {
	}

	public TaggedAsset FindAssetByGuid(string guid) {
		for (int i = 0; i < assets.Count; i++) {
			TaggedAsset taggedAsset = assets[i];
			if (taggedAsset.guid == guid) {
				return taggedAsset;
			}
		}
		return null;
	}

	/// <summary>
	/// An identifier of 0 on either side means no constraint; an asset is dropped only when both
	/// identifiers are positive and differ. For example, asset identifier 3 against required 5 is
	/// excluded, while asset identifier 0 is kept.
	/// </summary>
	public void GeneratePotentialMatches(TagConditionsSerialized tagMatch, ref PotentialTagMatches result, RestrictedTagIdentifiers restrictTagsToIdentifiers = null) {
		if (result == null) {
			result = new PotentialTagMatches();
		}
		// Sizing the buffer to assets.Count means adding matches below never has to grow it; a
		// null tagMatch leaves the result empty.
		result.Reset(assets.Count);
		if (tagMatch != null) {
			for (int i = 0; i < assets.Count; i++) {
				TaggedAsset taggedAsset = assets[i];
				if (restrictTagsToIdentifiers != null) {
					for (int j = restrictTagsToIdentifiers.count - 1; j >= 0; j--) {
						int assetIdentifier = taggedAsset.GetIdentifierForTag(restrictTagsToIdentifiers.pairs[j].tag);
						int requiredIdentifier = restrictTagsToIdentifiers.pairs[j].identifier;
						if (assetIdentifier > 0 && requiredIdentifier > 0 && assetIdentifier != requiredIdentifier) {
							taggedAsset = null;
							break;
						}
					}
				}
				if (!(taggedAsset == null)) {
					result.AddPossibleMatch(taggedAsset, tagMatch.GetChanceForAsset(taggedAsset));
				}
			}
		}
	}

	public void GeneratePotentialMatches(TagConditionsSerialized tagMatch, ref PotentialTagMatches result, Transform forTransform) {
		GeneratePotentialMatches(tagMatch, ref result, TaggedAssetIdentifierRestrictions.GetActiveTagRestrictions(forTransform));
	}

	public TaggedAsset FindAssetMatchingTag(float randUnilateral, TagConditionsSerialized tagMatch, Transform forTransform = null) {
		if (tagMatch != null) {
			GeneratePotentialMatches(tagMatch, ref s_reusableTagMatches, forTransform);
			TaggedAsset taggedAsset = s_reusableTagMatches.PickRandom(randUnilateral);
			if (taggedAsset == null) {
				Debug.Log("Whaaaaaa");
			}
			// Only tag entries with a positive identifier are reported.
			if (forTransform != null && taggedAsset != null) {
				for (int i = 0; i < taggedAsset.tags.Count; i++) {
					TaggedAsset.Tag tag = taggedAsset.tags[i];
					if (tag.identifier > 0) {
						TaggedAssetIdentifierRestrictions.IdentifierWasChosenForTag(forTransform, tag.tag, tag.identifier);
					}
				}
			}
			return taggedAsset;
		}
		return null;
	}

	/// <summary>
	/// Removes tagless assets in place, advancing i only past entries that are kept, so consecutive
	/// removals are not skipped.
	/// </summary>
	public void OnBeforeSerialize() {
		int i = 0;
		while (i < assets.Count) {
			if (assets[i].tags.Count == 0) {
				assets.RemoveAt(i);
			}
			else {
				i++;
			}
		}
		serialisationIndex++;
	}

	public void OnAfterDeserialize() {
		RebuildTagsArray();
		serialisationIndex++;
	}

	private void RebuildTagsArray() {
	}
}
