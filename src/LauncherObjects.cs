using UnityEngine;

/// <summary>
/// The prize machine's animated objects: the camera anchors and the rarity wedge that was
/// selected (1-based, 0 for none).
/// </summary>
public class LauncherObjects : MonoBehaviour
{
    public Transform cameraPosition;
    public Transform cameraLookat;
    public int selectedType;
}
