using UnityEngine;

/// <summary>
/// Names a piece of the menu UI; MainButtons wires the element to its handlers by this name.
/// </summary>
public class NamedUIElement : MonoBehaviour
{
    public string uiName;
    // How far the element moves away while it disappears.
    public Vector3 positionalOffsetWhenDissaperaing;

    /// <summary>
    /// Awake comes before any Start, so every element of the scene is listed when MainButtons
    /// wires them in its Start.
    /// </summary>
    void Awake()
    {
        MainButtons.Instance.namedUIElements.Add(this);
    }
}
