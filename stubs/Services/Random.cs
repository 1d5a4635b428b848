// Stand-in for Unity's Random: a seedable generator over System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly object gate = new object();
        private static System.Random rng = new System.Random(0);

        public static void InitState(int seed)
        {
            lock (gate) rng = new System.Random(seed);
        }

        /// <summary>Max is exclusive, as in Unity; an empty range gives min.</summary>
        public static int Range(int min, int max)
        {
            lock (gate) return max > min ? rng.Next(min, max) : min;
        }

        /// <summary>Max is inclusive, as in Unity.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static float value
        {
            get { lock (gate) return (float)rng.Next(0, 16777217) / 16777216f; }
        }
    }
}
