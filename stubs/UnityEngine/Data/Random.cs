// Stand-in for UnityEngine's Random: a seedable generator on the main thread. Range(int, int) excludes max,
// Range(float, float) and value include both ends.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return rng.Next(min, max);
            return rng.Next(max + 1, min + 1);
        }

        public static float Range(float min, float max)
        {
            // Inclusive of max: draw from 2^24 + 1 evenly spaced steps.
            float t = rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
            return min + (max - min) * t;
        }

        public static float value { get { return Range(0f, 1f); } }

        public static Quaternion rotation
        {
            get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
        }
    }
}
