using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per transform, the identifiers chosen so far for each tag; later picks for the same transform
/// are held to them, so the assets placed there match.
/// </summary>
public static class TaggedAssetIdentifierRestrictions {
	static Dictionary<Transform, RestrictedTagIdentifiers> restrictions = new Dictionary<Transform, RestrictedTagIdentifiers>();

	public static RestrictedTagIdentifiers GetActiveTagRestrictions(Transform forTransform) {
		RestrictedTagIdentifiers result;
		if (forTransform == null || !restrictions.TryGetValue(forTransform, out result)) {
			return null;
		}
		return result;
	}

	public static void IdentifierWasChosenForTag(Transform forTransform, int tag, int identifier) {
		RestrictedTagIdentifiers tagRestrictions = GetActiveTagRestrictions(forTransform);
		if (tagRestrictions == null) {
			// Entries of destroyed transforms are dropped whenever a new one is added.
			foreach (Transform key in new List<Transform>(restrictions.Keys)) {
				if (key == null) {
					restrictions.Remove(key);
				}
			}
			restrictions[forTransform] = tagRestrictions = new RestrictedTagIdentifiers();
		}
		for (int i = 0; i < tagRestrictions.count; i++) {
			if (tagRestrictions.pairs[i].tag == tag) {
				tagRestrictions.pairs[i].identifier = identifier;
				return;
			}
		}
		if (tagRestrictions.count == tagRestrictions.pairs.Length) {
			tagRestrictions.pairs = Utils.Resize(tagRestrictions.pairs, tagRestrictions.pairs.Length * 2);
		}
		tagRestrictions.pairs[tagRestrictions.count++] = new RestrictedTagIdentifiers.Pair { identifier = identifier, tag = tag };
	}
}
