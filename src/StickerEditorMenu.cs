using UnityEngine;

/// <summary>
/// The sticker editor menu: where its camera looks, how much the character dances and whether a
/// clip is being recorded.
/// </summary>
public class StickerEditorMenu : MonoBehaviour
{
    public Vector3 cameraPositionOffset;
    public Vector3 cameraLookatOffset;

    // The character dances as the editor comes in.
    public float danceAmount => Game.Instance.stickerEditorMenuAmount;

    // The sticker clip is recorded while the editor is fully in.
    public bool shouldBeRecording => Game.Instance.IsInStickerEditor && Game.Instance.stickerEditorMenuAmount >= 1f;

    // The camera looks at the character on the turn table from the editor's offsets.
    public Vector3 desiredCameraPosition => CharacterTurnTable.Instance.desiredCameraPosition + cameraPositionOffset;

    public Vector3 desiredCameraLookat => CharacterTurnTable.Instance.desiredCameraLookat + cameraLookatOffset;
}
