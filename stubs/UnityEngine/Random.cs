// Stand-in for the Unity engine: Random, a seeded xorshift128 generator (the same seed gives the same sequence;
// it starts from the clock, and Engine.Reset sets seed 0 for tests).
namespace UnityEngine
{
    public static class Random
    {
        private static int seedValue;
        private static uint s0;
        private static uint s1;
        private static uint s2;
        private static uint s3;

        // Each start of the program draws other numbers, as the engine's generator does.
        static Random()
        {
            seed = System.Environment.TickCount;
        }

        public static int seed
        {
            get { return seedValue; }
            set
            {
                seedValue = value;
                ulong state = (ulong)(uint)value;
                s0 = (uint)SplitMix(ref state);
                s1 = (uint)SplitMix(ref state);
                s2 = (uint)SplitMix(ref state);
                s3 = (uint)SplitMix(ref state);
                if ((s0 | s1 | s2 | s3) == 0)
                {
                    s3 = 1;
                }
            }
        }

        // In [0, 1], both ends included.
        public static float value
        {
            get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    float x = Range(-1f, 1f);
                    float y = Range(-1f, 1f);
                    if (x * x + y * y <= 1f)
                    {
                        return new Vector2(x, y);
                    }
                }
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    float x = Range(-1f, 1f);
                    float y = Range(-1f, 1f);
                    float z = Range(-1f, 1f);
                    if (x * x + y * y + z * z <= 1f)
                    {
                        return new Vector3(x, y, z);
                    }
                }
            }
        }

        // From min up to max, max left out; min when max <= min.
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            long span = (long)max - min;
            return (int)(min + (long)(Next() % (ulong)span));
        }

        // From min to max, both included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        private static ulong SplitMix(ref ulong state)
        {
            state += 0x9E3779B97F4A7C15UL;
            ulong z = state;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
    }
}
