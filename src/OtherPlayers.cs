using UnityEngine;

/// <summary>
/// Shows the other players' characters along the street.
/// </summary>
public class OtherPlayers : MonoBehaviour
{
    public void Offset( Vector3 offset )
    {
        // Behaviour comes with the character issue.
    }
}
