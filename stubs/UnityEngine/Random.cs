// Stands in for the Unity engine: UnityEngine.Random with Unity's ranges, seedable through InitState.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);

        // [0,1], both ends included as in Unity.
        public static float value => rng.Next(0, 16777217) / 16777216f;

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // max excluded; min when equal; (max, min] when reversed, as Unity does.
        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            return min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
        }
    }
}
