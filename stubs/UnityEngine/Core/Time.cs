// Stand-in for Unity's Time: the clocks the player loop keeps (deltaTime is the fixed step inside FixedUpdate).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        // Test frames stepped by hand move the real-time clock on by their length too.
        internal static double s_SkippedAhead;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        // Run never lets one frame cover more game time than this, as in Unity.
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; internal set; }
        public static bool inFixedTimeStep { get; internal set; }

        public static float realtimeSinceStartup { get { return (float)RealTime(); } }

        internal static double RealTime() { return s_Clock.Elapsed.TotalSeconds + s_SkippedAhead; }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            frameCount = 0;
            inFixedTimeStep = false;
        }
    }
}
