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
		RestrictedTagIdentifiers result = GetActiveTagRestrictions(forTransform);
		if (result == null) {
			// Entries of destroyed transforms are dropped whenever a new one is added.
			foreach (Transform key in new List<Transform>(restrictions.Keys)) {
				if (key == null) {
					restrictions.Remove(key);
				}
			}
			restrictions[forTransform] = result = new RestrictedTagIdentifiers();
		}
		for (int i = 0; i < result.count; i++) {
			if (result.pairs[i].tag == tag) {
				result.pairs[i].identifier = identifier;
				return;
			}
		}
		if (result.count == result.pairs.Length) {
			result.pairs = Utils.Resize(result.pairs, result.pairs.Length * 2);
		}
		result.pairs[result.count++] = new RestrictedTagIdentifiers.Pair { identifier = identifier, tag = tag };
	}
}
