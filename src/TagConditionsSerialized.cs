using System;
using System.Collections.Generic;

/// <summary>
/// Which tagged assets may be picked, and how likely each is. Every required tag must be on the
/// asset (with its identifier, when that is positive) and multiplies the chance by the asset's
/// amount for the tag; no excluded tag may be on it. With no tags listed the set is invalid and
/// matches nothing.
/// </summary>
[Serializable]
public class TagConditionsSerialized {
	public List<TagWithIdentifier> required = new List<TagWithIdentifier>();
	public List<TagWithIdentifier> excluded = new List<TagWithIdentifier>();

	public bool IsValid => required.Count + excluded.Count > 0;

	static bool HasTag(TaggedAsset asset, TagWithIdentifier tag) {
		return asset.GetAmountForTag(tag.tag) > 0f && (tag.identifier <= 0 || asset.GetIdentifierForTag(tag.tag) == tag.identifier);
	}

	public float GetChanceForAsset(TaggedAsset asset) {
		if (!IsValid) {
			return 0f;
		}
		float chance = 1f;
		foreach (TagWithIdentifier tag in required) {
			if (!HasTag(asset, tag)) {
				return 0f;
			}
			chance *= asset.GetAmountForTag(tag.tag);
		}
		foreach (TagWithIdentifier tag in excluded) {
			if (HasTag(asset, tag)) {
				return 0f;
			}
		}
		return chance;
	}

	/// <summary>
	/// For a set that only narrows a choice: with no tags listed the chance stays 1.
	/// </summary>
	public float GetChanceForAssetOrOneIfInvalid(TaggedAsset asset) {
		return IsValid ? GetChanceForAsset(asset) : 1f;
	}
}
