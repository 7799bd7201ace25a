// Stand-in for UnityEngine's Random: a seedable generator on the main thread. Range(int, int) excludes max,
// Range(float, float) and value include both ends.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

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

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = rng.NextDouble() * Math.PI * 2.0;
                double radius = Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2.0 - 1.0;
                double angle = rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(rng.NextDouble(), 1.0 / 3.0); } }

        public static Quaternion rotation
        {
            get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
        }
    }
}
