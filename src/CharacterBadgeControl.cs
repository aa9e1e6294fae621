/*
 * Spins this object each frame from elapsed time, either at a fixed rate or scaled by the share of
 * the badge collection owned.
 */
using UnityEngine;

public class CharacterBadgeControl : MonoBehaviour {
    #region VARIABLES
    public enum ControlType {
        ROTATE_WITH_COLLECTION, ROTATE
    }
    public ControlType controlType;
    public Vector3 speed;
    #endregion

    public void Start () {
    }
	
	public void Update () {
        if (controlType == ControlType.ROTATE_WITH_COLLECTION) {
            // Owned badges plus one, over all badges; e.g. 4 owned of 10 gives 0.5 of full speed.
            float part = 1 + Inventory.Instance.BadgeCount.Value;
            part /= CharacterBadgeProperty.Instance.badges.Length;

            transform.localRotation = Quaternion.Euler(speed * Time.time * part); 
        }

        if (controlType == ControlType.ROTATE) {
            transform.localRotation = Quaternion.Euler(speed * Time.time);
        }
	}
}
