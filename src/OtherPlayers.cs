using UnityEngine;

/// <summary>
/// Shows the other players' characters along the street.
/// </summary>
public class OtherPlayers : MonoBehaviour
{
    /// <summary>
    /// The other players stand on the street, so they move with it when it is shifted back to a
    /// checkpoint.
    /// </summary>
    public void Offset( Vector3 offset )
    {
        foreach (Transform child in For.EachChildTransform(transform))
        {
            child.position += offset;
        }
    }
}
