// Stand-in for Unity.Mathematics.math: the functions the code calls (hashes of integer vectors, and the
// vector helpers the physics stand-in's ray tests use).
using System;

#pragma warning disable CS8981 // the lower-case names are Unity.Mathematics' own

namespace Unity.Mathematics
{
    public static partial class math
    {
        public static uint hash(int2 v)
        {
            return unchecked((uint)v.x * 0x83B58237u + (uint)v.y * 0x833E3E29u + 0xA47EB57Du);
        }

        public static uint hash(int3 v)
        {
            return unchecked((uint)v.x * 0x9B13B92Du + (uint)v.y * 0x4ABF0813u + (uint)v.z * 0x86068063u + 0xD75513F9u);
        }

        public static float dot(float3 a, float3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static float length(float3 v)
        {
            return (float)Math.Sqrt(dot(v, v));
        }

        public static float3 normalize(float3 v)
        {
            return v / length(v);
        }

        public static float3 cross(float3 a, float3 b)
        {
            return new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
    }
}
