using UnityEngine;

/// <summary>
/// Put on the badge menu's accept button so controller navigation can select it.
/// </summary>
public class BadgeMenuSelectable : MonoBehaviour
{
}
