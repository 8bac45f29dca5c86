// Stand-in for Unity.Mathematics' int2, int3, float2 and float3: plain value vectors (fields x, y, z), usable as
// dictionary keys and, being unmanaged, behind pointers into navigation data.
using System;

#pragma warning disable CS8981 // the lower-case names are Unity.Mathematics' own

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct int2 : IEquatable<int2>
    {
        /// <summary>
        /// The four structs hold their fields and do component-wise arithmetic. Equals follows ==,
        /// so a float vector with a NaN field is unequal even to itself.
        /// </summary>
        public int x;
        public int y;

        public static readonly int2 zero = new int2(0, 0);

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static int2 operator +(int2 a, int2 b) { return new int2(a.x + b.x, a.y + b.y); }
        public static int2 operator -(int2 a, int2 b) { return new int2(a.x - b.x, a.y - b.y); }
        /// <summary>
        /// Unity.Mathematics' == and != compare per component and return a bool2 or bool3; in this
        /// stub they return one bool, which is true only when every field matches.
        /// </summary>
        public static bool operator ==(int2 a, int2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(int2 a, int2 b) { return !(a == b); }

        public bool Equals(int2 other) { return this == other; }
        public override bool Equals(object obj) { return obj is int2 other && this == other; }
        public override int GetHashCode() { return (int)math.hash(this); }
        public override string ToString() { return "int2(" + x + ", " + y + ")"; }
    }

    [Serializable]
    public partial struct int3 : IEquatable<int3>
    {
        public int x;
        public int y;
        public int z;

        public static readonly int3 zero = new int3(0, 0, 0);

        public int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static int3 operator +(int3 a, int3 b) { return new int3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static int3 operator -(int3 a, int3 b) { return new int3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static bool operator ==(int3 a, int3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(int3 a, int3 b) { return !(a == b); }

        public bool Equals(int3 other) { return this == other; }
        public override bool Equals(object obj) { return obj is int3 other && this == other; }
        public override int GetHashCode() { return (int)math.hash(this); }
        public override string ToString() { return "int3(" + x + ", " + y + ", " + z + ")"; }
    }

    [Serializable]
    public partial struct float2 : IEquatable<float2>
    {
        public float x;
        public float y;

        public static readonly float2 zero = new float2(0, 0);

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float2 operator +(float2 a, float2 b) { return new float2(a.x + b.x, a.y + b.y); }
        public static float2 operator -(float2 a, float2 b) { return new float2(a.x - b.x, a.y - b.y); }
        public static float2 operator *(float2 a, float b) { return new float2(a.x * b, a.y * b); }
        public static bool operator ==(float2 a, float2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(float2 a, float2 b) { return !(a == b); }

        public bool Equals(float2 other) { return this == other; }
        public override bool Equals(object obj) { return obj is float2 other && this == other; }
        /// <summary>
        /// Unity.Mathematics hashes a float2 or float3 with math.hash; this stub combines the
        /// fields' own hash codes, so its hash values differ from Unity's.
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() * 31 + y.GetHashCode(); }
        public override string ToString() { return "float2(" + x + "f, " + y + "f)"; }
    }

    [Serializable]
    public partial struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero = new float3(0, 0, 0);

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float3 operator +(float3 a, float3 b) { return new float3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static float3 operator -(float3 a, float3 b) { return new float3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static float3 operator -(float3 a) { return new float3(-a.x, -a.y, -a.z); }
        public static float3 operator *(float3 a, float b) { return new float3(a.x * b, a.y * b, a.z * b); }
        public static float3 operator *(float a, float3 b) { return b * a; }
        public static float3 operator /(float3 a, float b) { return new float3(a.x / b, a.y / b, a.z / b); }
        public static bool operator ==(float3 a, float3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(float3 a, float3 b) { return !(a == b); }

        public bool Equals(float3 other) { return this == other; }
        public override bool Equals(object obj) { return obj is float3 other && this == other; }
        public override int GetHashCode() { return (x.GetHashCode() * 31 + y.GetHashCode()) * 31 + z.GetHashCode(); }
        public override string ToString() { return "float3(" + x + "f, " + y + "f, " + z + "f)"; }
    }
}
