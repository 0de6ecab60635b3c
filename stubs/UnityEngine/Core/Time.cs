// Stand-in for Unity's Time (UnityEngine): simulated clock advanced by Host.Frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeValue, fixedTimeValue, realtime;
        internal static bool inFixed;
        static float delta, unscaledDelta;

        public static float deltaTime
        {
            get { return inFixed ? fixedDeltaTime : delta; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDelta; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float time
        {
            get { return (float)(inFixed ? fixedTimeValue : timeValue); }
        }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)realtime; }
        }

        /// <summary>
        /// Unlike Unity, dt is not capped by a maximum delta time, so a long host step advances
        /// time in one jump.
        /// </summary>
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            realtime += dt;
            unscaledDelta = dt;
            delta = dt * timeScale;
            timeValue += delta;
        }

        internal static void Reset()
        {
            timeValue = fixedTimeValue = realtime = 0;
            delta = unscaledDelta = 0f;
            inFixed = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
