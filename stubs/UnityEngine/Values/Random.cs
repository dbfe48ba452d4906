// Stands in for UnityEngine.Random: int Range excludes max, float Range includes it.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        public static int Range(int min, int max)
        {
            lock (rng)
                return min < max ? rng.Next(min, max) : min > max ? max + 1 + rng.Next(min - max) : min;
        }

        public static float Range(float min, float max)
        {
            lock (rng)
                return min + (max - min) * (float)(rng.Next(int.MaxValue) / (double)(int.MaxValue - 1));
        }
    }
}
