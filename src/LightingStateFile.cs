using UnityEngine;

/// <summary>
/// A LightingState kept as an asset, e.g. the HUD lighting or a costume's lighting.
/// </summary>
[CreateAssetMenu]
public class LightingStateFile : ScriptableObject
{
    public LightingState settings;
}
