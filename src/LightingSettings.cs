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
    // The weather effects, one per LightingState.effect value; only the current one is shown.
    public GameObject[] effects;

    void Awake()
    {
        Instance = this;
        mainLight = GetComponentInChildren<Light>();
    }

    /// <summary>
    /// The current world's midday look, blended towards the worlds shown in the world select and
    /// challenge menus as they come in.
    /// </summary>
    void Update()
    {
        World.Weather[] weathers = World.Instance.weathers;
        if (weathers.Length > 0)
        {
            m_currentState = weathers[0].midday.settings;
        }

        float previewAmount = Game.Instance.worldPreviewAmonut;
        if (previewAmount > 0f)
        {
            m_currentState = LightingState.Lerp(m_currentState, Game.Instance.worldSelectMenu.lightingState, previewAmount);
        }

        for (int i = 0; i < effects.Length; i++)
        {
            effects[i].SetActive(i == m_currentState.effect);
        }

        m_currentState.ApplyState(true);
    }

    /// <summary>
    /// Moves the weather effects by offset when the level is shifted back to a checkpoint.
    /// </summary>
    public void OffsetEffects(Vector3 offset)
    {
        foreach (GameObject effect in effects)
        {
            effect.transform.position += offset;
        }
    }
}
