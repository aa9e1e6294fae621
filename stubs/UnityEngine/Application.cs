// Stand-in for UnityEngine.Application, RuntimePlatform and SystemLanguage: the game runs as on the
// iPhone it was made for, in English; OpenURL only logs the address.
namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8 }

    public enum SystemLanguage
    {
        Chinese, English, French, German, Indonesian, Italian, Japanese, Korean, Portuguese, Russian,
        Spanish, Turkish, ChineseSimplified, ChineseTraditional,
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.IPhonePlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
