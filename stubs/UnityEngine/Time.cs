// Stand-in for UnityEngine.Time: advances only by the frames that EngineLoop.Step runs.
namespace UnityEngine {
    public static class Time {
        static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float seconds) {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            // Unlike Unity, where realtimeSinceStartup follows the wall clock, it grows here only
            // by the seconds passed to Advance.
            realtimeSinceStartup += seconds;
            deltaTime = seconds * scale;
            time += deltaTime;
        }

        internal static void Reset() {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }
}
