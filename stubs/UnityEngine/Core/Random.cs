// Stand-in for UnityEngine: Random, seedable and repeatable.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// The generator is seeded with 0 at start and on reset, so runs repeat, unlike Unity's
        /// arbitrary startup seed; System.Random also gives other numbers per seed than Unity.
        /// </summary>
        private static System.Random random = new System.Random(0);

        static Random()
        {
            EngineLoop.Resetting += () => InitState(0);
        }

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        public static float value => (float)random.NextDouble();

        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive >= maxExclusive ? minInclusive : random.Next(minInclusive, maxExclusive);

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);

        public static Vector3 insideUnitSphere
        {
            get
            {
                return onUnitSphere * (float)Math.Pow(random.NextDouble(), 1.0 / 3.0);
            }
        }

        /// <summary>
        /// This is private here, while Unity exposes onUnitSphere publicly.
        /// </summary>
        private static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(1f - z * z);
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(random.NextDouble());
                return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
            }
        }
    }
}
