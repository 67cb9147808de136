// Stand-in for UnityEngine.Time (Unity engine): the clock that FrameLoop advances by a fixed step of 1/60 s a frame.
// realtimeSinceStartup advances by the same step, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 60f;

        // Kept as doubles so that waits of whole frames don't drift.
        internal static double s_time, s_realtime, s_fixedTime;
        internal static float s_deltaTime;
        internal static int s_frameCount;
        internal static bool s_inFixedUpdate;

        public static float time { get { return (float)(s_inFixedUpdate ? s_fixedTime : s_time); } }
        public static float deltaTime { get { return s_inFixedUpdate ? fixedDeltaTime : s_deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)s_realtime; } }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance()
        {
            s_frameCount++;
            s_deltaTime = Step * timeScale;
            s_time += (double)timeScale / 60.0;
            s_realtime = s_frameCount / 60.0;
        }

        internal static void Reset()
        {
            s_time = s_realtime = s_fixedTime = 0.0;
            s_deltaTime = 0f;
            s_frameCount = 0;
            s_inFixedUpdate = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
