// Stand-in for the Unity engine's Random (xorshift128 generator; deterministic start seed so runs repeat).
namespace UnityEngine
{
    public static class Random
    {
        public const int DefaultSeed = 12345;
        static uint s_X, s_Y, s_Z, s_W;
        static Random() { InitState(DefaultSeed); }

        public static void InitState(int seed)
        {
            s_X = (uint)seed; s_Y = s_X * 1812433253u + 1; s_Z = s_Y * 1812433253u + 1; s_W = s_Z * 1812433253u + 1;
        }

        static uint Next() { uint t = s_X ^ (s_X << 11); s_X = s_Y; s_Y = s_Z; s_Z = s_W; return s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8); }
        // 0..1 inclusive, as in Unity.
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float min, float max) => min + (max - min) * value;
        // max exclusive, as in Unity (min when max <= min).
        public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)((long)max - min));
        public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
    }
}
