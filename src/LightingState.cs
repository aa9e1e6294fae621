using System;
using UnityEngine;

/// <summary>
/// One look of the scene: light direction, colouring, fog, night lights and screen effects.
/// </summary>
[Serializable]
public struct LightingState
{
    [Serializable]
    public struct ScreenEffects
    {
        public float blur;
        public float vignette;
        public float vignetteRadius;
        public float chromaticAberration;
    }

    public Vector3 direction;
    public Color globalColoring;
    public Color fogColor;
    public float nightLightAmount;
    public float roadHeightOffset;
    // Which weather effect is shown; a choice, so it is never blended.
    public int effect;
    public ScreenEffects screenEffects;

    /// <summary>
    /// Blends every value from a (t = 0) to b (t = 1); the effect switches at the halfway point.
    /// </summary>
    public static LightingState Lerp(LightingState a, LightingState b, float t)
    {
        LightingState result = a;
        result.direction = Vector3.Lerp(a.direction, b.direction, t);
        result.globalColoring = Color.Lerp(a.globalColoring, b.globalColoring, t);
        result.fogColor = Color.Lerp(a.fogColor, b.fogColor, t);
        result.nightLightAmount = Mathf.Lerp(a.nightLightAmount, b.nightLightAmount, t);
        result.roadHeightOffset = Mathf.Lerp(a.roadHeightOffset, b.roadHeightOffset, t);
        result.effect = t < 0.5f ? a.effect : b.effect;
        result.screenEffects.blur = Mathf.Lerp(a.screenEffects.blur, b.screenEffects.blur, t);
        result.screenEffects.vignette = Mathf.Lerp(a.screenEffects.vignette, b.screenEffects.vignette, t);
        result.screenEffects.vignetteRadius = Mathf.Lerp(a.screenEffects.vignetteRadius, b.screenEffects.vignetteRadius, t);
        result.screenEffects.chromaticAberration = Mathf.Lerp(a.screenEffects.chromaticAberration, b.screenEffects.chromaticAberration, t);
        return result;
    }

    /// <summary>
    /// Hands the look to the shaders; the main light is turned along direction only when asked, as
    /// the HUD pass keeps the scene's light direction.
    /// </summary>
    public void ApplyState(bool setLightDirection)
    {
        if (setLightDirection && LightingSettings.mainLight != null)
        {
            LightingSettings.mainLight.transform.rotation = Quaternion.LookRotation(direction);
        }
        Shader.SetGlobalVector("_GlobalColoring", globalColoring);
        Shader.SetGlobalVector("_FogColor", fogColor);
        Shader.SetGlobalVector("_NightLightAmount", new Vector4(nightLightAmount, 0f, 0f, 0f));
    }
}
