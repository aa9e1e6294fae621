/*
 * Shows one badge prefab as a UI-layer child at badgeScale, destroying the previous badge on
 * re-set or disable.
 */
using UnityEngine;

public class BadgeUnlockUI : MonoBehaviour {
	public Vector3	badgeScale;

	private GameObject child;
	
	public void SetBadge(int index) {
		if (child != null) {
			OnDisable();
		}

		child = Instantiate(CharacterBadgeProperty.Instance.badges[index].prefab, transform, false);
		child.transform.localScale = badgeScale;
		child.layer = (int)Layers.UI;
	}

	public void OnDisable() {
		if (child != null) {
			Utils.DestroyObject(child, true);
		}
	}
}
