// Stand-in for UnityEngine.Rendering.ShadowCastingMode: the values only; nothing casts shadows.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, ShadowsOnly = 3 }
}
