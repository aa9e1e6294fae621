/*
 * Registers the enabled camera as the static instance and wraps its render in a lighting swap.
 * OnPreCull applies the HUD lighting and aims the main light along lightDirection, and
 * OnPostRender restores the current lighting state and its direction.
 */
using UnityEngine;

public class UICamera : MonoBehaviour
{
    private static UICamera _instance;
    [System.NonSerialized]
    public Camera cam;
    public LightingSettings lighting;
    public Vector3 lightDirection = Vector3.forward;

    public static UICamera Instance {
        get {
            // With no enabled instance, this searches the scene on each call without caching the
            // result.
            if (_instance == null)
                return FindObjectOfType<UICamera>();
            return _instance;
        }
    }

    public static Transform InstanceTransform {
        get {
            return Instance != null ? Instance.transform : null;
        }
    }

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void OnEnable()
    {
        _instance = this;
    }

    void OnDisable()
    {
        _instance = null;
    }

    void OnPreCull()
    {
        lighting.postRenderedHudLighting.settings.ApplyState(false);
        LightingSettings.mainLight.transform.rotation = Quaternion.LookRotation(lightDirection);
    }
    
    void OnPostRender()
    {
        lighting.m_currentState.ApplyState(false);
        LightingSettings.mainLight.transform.rotation = Quaternion.LookRotation(lighting.m_currentState.direction);
    }
}
