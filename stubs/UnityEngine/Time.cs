// Stands in for the Unity engine: the game clock, advanced by EngineLoop one fixed frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        internal static double now;

        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        internal static int frameCount;

        internal static void Reset()
        {
            now = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }
}
