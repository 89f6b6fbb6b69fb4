// Stand-in for Unity's Time: simulated frame time advanced by the host's frames, scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class Time
    {
        private static float s_Time;
        private static float s_UnscaledTime;
        private static float s_DeltaTime;
        private static float s_UnscaledDeltaTime;
        private static float s_LevelLoadTime;
        private static int s_FrameCount;
        private static float s_TimeScale = 1f;
        internal static bool s_InFixedStep;

        public static float time => s_Time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount => s_FrameCount;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void BeginFrame()
        {
            // Each frame advances by the host's fixed FrameTime, unlike Unity, which measures real
            // elapsed time.
            float step = StandInHost.FrameTime;
            s_UnscaledDeltaTime = step;
            s_DeltaTime = step * s_TimeScale;
            if (s_FrameCount > 0)
            {
                s_Time += s_DeltaTime;
                s_UnscaledTime += s_UnscaledDeltaTime;
            }
            s_FrameCount++;
        }

        internal static void LevelLoaded() => s_LevelLoadTime = s_Time;

        internal static void Reset()
        {
            s_Time = 0f;
            s_UnscaledTime = 0f;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_InFixedStep = false;
            fixedDeltaTime = 0.02f;
        }
    }
}
