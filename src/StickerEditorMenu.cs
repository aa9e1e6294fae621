using UnityEngine;

/// <summary>
/// The sticker editor menu: where its camera looks, how much the character dances and whether a
/// clip is being recorded.
/// </summary>
public class StickerEditorMenu : MonoBehaviour
{
    public float danceAmount;
    public bool shouldBeRecording;
    public Vector3 desiredCameraPosition;
    public Vector3 desiredCameraLookat;
}
