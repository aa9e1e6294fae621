using UnityEngine;

/// <summary>
/// Owns the scene's lighting: the main light and the state currently applied.
/// </summary>
public class LightingSettings : MonoBehaviour
{
    public static LightingSettings Instance;
    public static Light mainLight;

    public LightingState m_currentState;
    public LightingStateFile postRenderedHudLighting;

    void Awake()
    {
        Instance = this;
        mainLight = GetComponentInChildren<Light>();
    }

    /// <summary>
    /// Moves the weather effects by offset when the level is shifted back to a checkpoint.
    /// </summary>
    public void OffsetEffects(Vector3 offset)
    {
        // Behaviour comes with the lighting issue.
    }
}
