using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A 3-D button: an icon and text drawn in the scene, pressed by a tap or its key.
/// </summary>
public class MeshButton : MonoBehaviour
{
    public Mesh icon;
    public FontRenderer[] fontRenderers;
    public UnityEvent onClick = new UnityEvent();
    public bool interactable = true;
    public bool invertColours;
    public bool flashInvertColours;
    public KeyCode respondToKey = KeyCode.None;
    // May be pressed by the remote's play button when no other button is selected.
    public bool canBeActivatedByPlayButton;

    public bool IsInViewOfMainCamera
    {
        get
        {
            Camera cam = MainCamera.Instance;
            if (cam == null)
            {
                return false;
            }
            Vector3 viewportPos = cam.WorldToViewportPoint(transform.position);
            return viewportPos.z > 0f && viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f;
        }
    }

    void Update()
    {
        if (respondToKey != KeyCode.None && interactable && Input.GetKeyDown(respondToKey))
        {
            ActivateFromKey();
        }
    }

    public void ActivateFromKey()
    {
        OnPressed();
    }

    public void OnPressed()
    {
        if (interactable)
        {
            Utils.PlayUI(GlobalReferences.Instance.buttonPressedSound);
            onClick.Invoke();
        }
    }

    /// <summary>
    /// The body is drawn in the fill colour with its border, icon and text in the border colour;
    /// a disabled button uses the disabled colours, inverted colours swap the two, and a flashing
    /// button swaps them twice a second with the flashing border colour.
    /// </summary>
    void LateUpdate()
    {
        GlobalReferences refs = GlobalReferences.Instance;
        bool flashOn = flashInvertColours && Mathf.Repeat(Game.unscaledTime, 0.5f) >= 0.25f;
        Color fill = interactable ? refs.defaultButtonColour : refs.disabledButtonColour;
        Color border = flashInvertColours ? refs.flashingButtonBorderColor : interactable ? refs.defaultButtonBorderColour : refs.disabledButtonBorderColour;
        if (invertColours != flashOn)
        {
            Color swap = fill;
            fill = border;
            border = swap;
        }

        foreach (FontRenderer fontRenderer in fontRenderers)
        {
            fontRenderer.color = border;
        }

        // The middle piece spans the button's rect; the end pieces sit either side of it.
        Matrix4x4 matrix = transform.localToWorldMatrix;
        RectTransform rectTransform = transform as RectTransform;
        float width = rectTransform != null ? rectTransform.rect.width : 1f;
        float halfWidth = width * 0.5f;
        DrawPiece(refs.UIButtonLeft, refs.UIButtonBorderLeft, matrix * Matrix4x4.TRS(Vector3.left * halfWidth, Quaternion.identity, Vector3.one), fill, border);
        DrawPiece(refs.UIButtonMiddle, refs.UIButtonBorderMiddle, matrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(width, 1f, 1f)), fill, border);
        DrawPiece(refs.UIButtonRight, refs.UIButtonBorderRight, matrix * Matrix4x4.TRS(Vector3.right * halfWidth, Quaternion.identity, Vector3.one), fill, border);
        if (icon != null)
        {
            SceneRender.DrawMesh(icon, matrix, refs.GetMaterialForColor(border), gameObject.layer, null, 0);
        }
    }

    void DrawPiece(Mesh body, Mesh bodyBorder, Matrix4x4 matrix, Color fill, Color border)
    {
        GlobalReferences refs = GlobalReferences.Instance;
        SceneRender.DrawMesh(body, matrix, refs.GetMaterialForColor(fill), gameObject.layer, null, 0);
        SceneRender.DrawMesh(bodyBorder, matrix, refs.GetMaterialForColor(border), gameObject.layer, null, 0);
    }
}
