// Stand-in for UnityEngine.Time: simulated time, advanced by PlayerLoop.Frame (not the wall clock),
// honouring timeScale. Inside FixedUpdate, time and deltaTime read the fixed step, as in Unity.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_fixedTime, s_unscaledTime;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static bool s_inFixed;

        public static float time => (float)(s_inFixed ? s_fixedTime : s_time);
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime => (float)s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float realtimeSinceStartup => (float)s_unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void BeginFrame(float duration)
        {
            s_unscaledDeltaTime = duration;
            s_deltaTime = duration * timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += duration;
            frameCount++;
        }

        internal static void Reset()
        {
            // The clocks go on, as they do across a scene reload in one run of the program.
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_inFixed = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
