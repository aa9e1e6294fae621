using UnityEngine;

/// <summary>
/// Names a piece of the menu UI; MainButtons wires the element to its handlers by this name.
/// </summary>
public class NamedUIElement : MonoBehaviour
{
    public string uiName;
    // How far the element moves away while it disappears.
    public Vector3 positionalOffsetWhenDissaperaing;
}
