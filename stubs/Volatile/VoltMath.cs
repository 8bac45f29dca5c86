// Stand-in for the Volatile physics library's math helpers (Volatile.Utils), in Fix: rotations by an angle in
// radians, and dot products and lengths worked out on raw values (64-bit) so that large distances don't overflow.
using FixedPointy;

namespace Volatile.Utils
{
    public static class VoltMath
    {
        /// <summary>The unit vector of an angle in radians.</summary>
        public static FixVec2 Polar(Fix radians)
        {
            Fix degrees = FixMath.ToDegrees(radians);
            return new FixVec2(FixMath.Cos(degrees), FixMath.Sin(degrees));
        }

        /// <summary>Rotates v by the rotation whose unit vector is rotation (counter-clockwise).</summary>
        public static FixVec2 Rotate(FixVec2 v, FixVec2 rotation)
        {
            return new FixVec2(v.X * rotation.X - v.Y * rotation.Y, v.X * rotation.Y + v.Y * rotation.X);
        }

        public static FixVec2 InvRotate(FixVec2 v, FixVec2 rotation)
        {
            return new FixVec2(v.X * rotation.X + v.Y * rotation.Y, -v.X * rotation.Y + v.Y * rotation.X);
        }

        /// <summary>The perpendicular pointing right of v.</summary>
        public static FixVec2 Right(FixVec2 v)
        {
            return new FixVec2(v.Y, -v.X);
        }

        /// <summary>The dot product, scaled by 2^32 (raw times raw).</summary>
        public static long DotRaw(FixVec2 a, FixVec2 b)
        {
            return (long)a.X.Raw * b.X.Raw + (long)a.Y.Raw * b.Y.Raw;
        }

        /// <summary>A value scaled by 2^32 brought back to a Fix.</summary>
        public static Fix FromRaw2(long raw2)
        {
            return new Fix((int)(raw2 >> Fix.FRACTIONAL_BITS));
        }

        public static Fix SqrtRaw2(long raw2)
        {
            return raw2 <= 0 ? Fix.Zero : new Fix((int)FixMath.SqrtRaw((ulong)raw2));
        }

        public static Fix Length(FixVec2 v)
        {
            return SqrtRaw2(DotRaw(v, v));
        }

        public static FixVec2 Normalize(FixVec2 v)
        {
            Fix length = Length(v);
            return length == Fix.Zero ? FixVec2.Zero : new FixVec2(v.X / length, v.Y / length);
        }
    }
}
