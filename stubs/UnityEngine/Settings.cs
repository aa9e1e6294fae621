// Stand-in for UnityEngine.Cursor, SystemInfo and QualitySettings: the values of a phone of the
// game's time; changes are kept and read back, nothing else happens.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static int graphicsShaderLevel => 45;
        public static string operatingSystem => "iOS 12.0";
        public static bool supportsComputeShaders => false;
        public static bool supportsImageEffects => true;
        public static bool supportsRenderTextures => true;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class QualitySettings
    {
        static int s_level = 2;
        public static float shadowDistance { get; set; } = 40f;
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_level = index;
    }
}
