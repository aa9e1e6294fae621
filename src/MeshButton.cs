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
        // Drawing and taps come with the UI issue.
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
            onClick.Invoke();
        }
    }
}
