// Stand-in for the FixedPointy library's FixMath: math on Fix (16.16 fixed point) by integer means only.
// Angles are in degrees. Sin/Cos/Atan2 use CORDIC on 64-bit integers; Sqrt is an integer square root;
// Pow goes through integer base-2 logarithm and exponent. The results depend on the raw values alone.
// The combat-zone helpers at the end (CombatZoneAngle, CombatZoneDirection, RotateFixVec2, GetRawDotProduct,
// DivideRaw, Mat2Mul) are the ones the simulation calls on FixMath, worked out from their callers.
using System;

namespace FixedPointy
{
    public static partial class FixMath
    {
        public static readonly Fix PI = new Fix(205887);
        public static readonly Fix E = new Fix(178145);

        // atan(2^-i) in degrees, scaled by 2^32.
        static readonly long[] AtanTable = {
            193273528320, 114096026022, 60285206653, 30601712202, 15360239180, 7687607525, 3844741810, 1922488225,
            961258780, 480631223, 240315841, 120157949, 60078978, 30039490, 15019745, 7509872,
            3754936, 1877468, 938734, 469367, 234684, 117342, 58671, 29335,
            14668, 7334, 3667, 1833, 917, 458, 229, 115,
        };

        // The CORDIC gain's inverse, scaled by 2^30.
        const long CordicK = 652032874;

        // 2^(2^-k) for k = 1..30, scaled by 2^30.
        static readonly long[] Exp2Table = {
            1518500250, 1276901417, 1170923762, 1121280436, 1097253708, 1085434106, 1079572136, 1076653033,
            1075196443, 1074468888, 1074105294, 1073923544, 1073832680, 1073787251, 1073764537, 1073753181,
        };

        const int DegreesRaw90 = 90 << Fix.FRACTIONAL_BITS;
        const int DegreesRaw180 = 180 << Fix.FRACTIONAL_BITS;
        const int DegreesRaw360 = 360 << Fix.FRACTIONAL_BITS;

        public static Fix Abs(Fix value)
        {
            return value.Raw < 0 ? new Fix(-value.Raw) : value;
        }

        public static FixVec2 Abs(FixVec2 value)
        {
            return new FixVec2(Abs(value.X), Abs(value.Y));
        }

        public static Fix Sign(Fix value)
        {
            if (value.Raw < 0)
                return -Fix.One;
            if (value.Raw > 0)
                return Fix.One;
            return Fix.Zero;
        }

        public static Fix Floor(Fix value)
        {
            return new Fix(value.Raw & ~Fix.FRACTION_MASK);
        }

        public static Fix Ceiling(Fix value)
        {
            return new Fix((value.Raw + Fix.FRACTION_MASK) & ~Fix.FRACTION_MASK);
        }

        /// <summary>To the nearest whole number, halves away from zero.</summary>
        public static Fix Round(Fix value)
        {
            return Round(value, false);
        }

        /// <summary>To the nearest whole number; halves go to the even neighbour when toEven is set, else away from zero.</summary>
        public static Fix Round(Fix value, bool toEven)
        {
            int raw = value.Raw;
            int sign = raw < 0 ? -1 : 1;
            long abs = Math.Abs((long)raw);
            long whole = abs >> Fix.FRACTIONAL_BITS;
            long frac = abs & Fix.FRACTION_MASK;
            const long half = Fix.FRACTION_RANGE / 2;
            if (frac > half || (frac == half && (!toEven || (whole & 1) == 1)))
                whole++;
            return new Fix((int)(sign * (whole << Fix.FRACTIONAL_BITS)));
        }

        public static Fix Min(Fix a, Fix b)
        {
            return a < b ? a : b;
        }

        public static Fix Max(Fix a, Fix b)
        {
            return a > b ? a : b;
        }

        public static FixVec2 Min(FixVec2 a, FixVec2 b)
        {
            return new FixVec2(Min(a.X, b.X), Min(a.Y, b.Y));
        }

        public static FixVec2 Max(FixVec2 a, FixVec2 b)
        {
            return new FixVec2(Max(a.X, b.X), Max(a.Y, b.Y));
        }

        public static Fix Clamp(Fix value, Fix min, Fix max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        public static Fix Square(Fix value)
        {
            return value * value;
        }

        public static Fix Lerp(Fix from, Fix to, Fix t)
        {
            return from + (to - from) * t;
        }

        /// <summary>Where value lies between from (0) and to (1); zero when the two are equal.</summary>
        public static Fix InverseLerp(Fix from, Fix to, Fix value)
        {
            if (from == to)
                return Fix.Zero;
            return (value - from) / (to - from);
        }

        public static Fix Dot(FixVec2 a, FixVec2 b)
        {
            return a.Dot(b);
        }

        public static Fix Dot(FixVec3 a, FixVec3 b)
        {
            return a.Dot(b);
        }

        /// <summary>Floor of the square root of an unsigned 64-bit integer.</summary>
        public static ulong SqrtRaw(ulong value)
        {
            ulong result = 0;
            ulong bit = 1UL << 62;
            while (bit > value)
                bit >>= 2;
            while (bit != 0)
            {
                if (value >= result + bit)
                {
                    value -= result + bit;
                    result = (result >> 1) + bit;
                }
                else
                {
                    result >>= 1;
                }
                bit >>= 2;
            }
            return result;
        }

        public static Fix Sqrt(Fix value)
        {
            if (value.Raw < 0)
                throw new ArithmeticException("Square root of a negative number: " + value);
            return new Fix((int)SqrtRaw((ulong)value.Raw << Fix.FRACTIONAL_BITS));
        }

        /// <summary>Base-2 logarithm; value must be positive.</summary>
        public static Fix Log2(Fix value)
        {
            if (value.Raw <= 0)
                throw new ArithmeticException("Logarithm of a non-positive number: " + value);
            long x = value.Raw;
            int msb = 63 - System.Numerics.BitOperations.LeadingZeroCount((ulong)x);
            long result = (long)(msb - Fix.FRACTIONAL_BITS) << Fix.FRACTIONAL_BITS;
            // y in [1, 2) scaled by 2^30
            long y = msb > 30 ? x >> (msb - 30) : x << (30 - msb);
            for (int i = 1; i <= Fix.FRACTIONAL_BITS; i++)
            {
                y = (y * y) >> 30;
                if (y >= 2L << 30)
                {
                    y >>= 1;
                    result |= 1L << (Fix.FRACTIONAL_BITS - i);
                }
            }
            return new Fix((int)result);
        }

        /// <summary>2 to the given power.</summary>
        public static Fix Exp2(Fix value)
        {
            int whole = value.Raw >> Fix.FRACTIONAL_BITS;
            int frac = value.Raw & Fix.FRACTION_MASK;
            long result = 1L << 30;
            for (int k = 1; k <= Fix.FRACTIONAL_BITS; k++)
            {
                if ((frac & (1 << (Fix.FRACTIONAL_BITS - k))) != 0)
                    result = (result * Exp2Table[k - 1]) >> 30;
            }
            int shift = whole - (30 - Fix.FRACTIONAL_BITS);
            if (shift >= 0)
                result = shift > 31 ? long.MaxValue : result << shift;
            else
                result = -shift > 62 ? 0 : result >> -shift;
            if (result > int.MaxValue)
                result = int.MaxValue;
            return new Fix((int)result);
        }

        public static Fix Pow(Fix value, Fix exponent)
        {
            if ((exponent.Raw & Fix.FRACTION_MASK) == 0)
                return Pow(value, exponent.Raw >> Fix.FRACTIONAL_BITS);
            if (value.Raw == 0)
                return Fix.Zero;
            return Exp2(exponent * Log2(value));
        }

        public static Fix Pow(Fix value, int exponent)
        {
            bool invert = exponent < 0;
            long e = Math.Abs((long)exponent);
            Fix result = Fix.One;
            Fix b = value;
            while (e > 0)
            {
                if ((e & 1) != 0)
                    result *= b;
                e >>= 1;
                if (e > 0)
                    b *= b;
            }
            return invert ? Fix.One / result : result;
        }

        public static Fix ToRadians(Fix degrees)
        {
            return new Fix((int)((long)degrees.Raw * PI.Raw / DegreesRaw180));
        }

        public static Fix ToDegrees(Fix radians)
        {
            return new Fix((int)((long)radians.Raw * DegreesRaw180 / PI.Raw));
        }

        // Rotates (K, 0) by the angle (degrees, within [-90, 90], scaled by 2^32); gives cos and sin scaled by 2^30.
        static void CordicRotate(long angle, out long cos, out long sin)
        {
            long x = CordicK, y = 0, z = angle;
            for (int i = 0; i < AtanTable.Length; i++)
            {
                long dx = y >> i;
                long dy = x >> i;
                if (z >= 0)
                {
                    x -= dx;
                    y += dy;
                    z -= AtanTable[i];
                }
                else
                {
                    x += dx;
                    y -= dy;
                    z += AtanTable[i];
                }
            }
            cos = x;
            sin = y;
        }

        static void SinCos(Fix degrees, out Fix sin, out Fix cos)
        {
            int a = degrees.Raw % DegreesRaw360;
            if (a > DegreesRaw180)
                a -= DegreesRaw360;
            else if (a <= -DegreesRaw180)
                a += DegreesRaw360;
            bool negateCos = false;
            if (a > DegreesRaw90)
            {
                a = DegreesRaw180 - a;
                negateCos = true;
            }
            else if (a < -DegreesRaw90)
            {
                a = -DegreesRaw180 - a;
                negateCos = true;
            }
            CordicRotate((long)a << 16, out long c, out long s);
            int cr = (int)((c + (1L << 13)) >> 14);
            int sr = (int)((s + (1L << 13)) >> 14);
            sin = new Fix(sr);
            cos = new Fix(negateCos ? -cr : cr);
        }

        public static Fix Sin(Fix degrees)
        {
            SinCos(degrees, out Fix sin, out Fix cos);
            return sin;
        }

        public static Fix Cos(Fix degrees)
        {
            SinCos(degrees, out Fix sin, out Fix cos);
            return cos;
        }

        public static Fix Tan(Fix degrees)
        {
            SinCos(degrees, out Fix sin, out Fix cos);
            return sin / cos;
        }

        /// <summary>The angle of (x, y) in degrees, in (-180, 180]; zero for the zero vector.</summary>
        public static Fix Atan2(Fix y, Fix x)
        {
            long lx = x.Raw, ly = y.Raw;
            if (lx == 0 && ly == 0)
                return Fix.Zero;
            long offset = 0;
            if (lx < 0)
            {
                offset = ly >= 0 ? (long)DegreesRaw180 << 16 : -((long)DegreesRaw180 << 16);
                lx = -lx;
                ly = -ly;
            }
            long m = Math.Max(lx, Math.Abs(ly));
            int msb = 63 - System.Numerics.BitOperations.LeadingZeroCount((ulong)m);
            if (msb < 40)
            {
                lx <<= 40 - msb;
                ly <<= 40 - msb;
            }
            long z = 0;
            for (int i = 0; i < AtanTable.Length; i++)
            {
                long dx = ly >> i;
                long dy = lx >> i;
                if (ly < 0)
                {
                    lx -= dx;
                    ly += dy;
                    z -= AtanTable[i];
                }
                else
                {
                    lx += dx;
                    ly -= dy;
                    z += AtanTable[i];
                }
            }
            z += offset;
            int result = (int)((z + (1L << 15)) >> 16);
            if (result <= -DegreesRaw180)
                result += DegreesRaw360;
            return new Fix(result);
        }

        public static Fix Atan(Fix value)
        {
            return Atan2(value, Fix.One);
        }

        public static Fix Asin(Fix value)
        {
            return Atan2(value, Sqrt(Fix.One - value * value));
        }

        public static Fix Acos(Fix value)
        {
            return Atan2(Sqrt(Fix.One - value * value), value);
        }

        /// <summary>
        /// The facing, in degrees, of a unit looking along direction: 0 along +Y, 90 along +X (clockwise seen from above),
        /// the convention of FixMath.Atan2(-direction.Y, direction.X) + 90 used across the simulation.
        /// </summary>
        public static Fix CombatZoneAngle(FixVec2 direction)
        {
            return Atan2(-direction.Y, direction.X) + 90;
        }

        /// <summary>The unit direction of a facing given by CombatZoneAngle: 0 is +Y, 90 is +X.</summary>
        public static FixVec2 CombatZoneDirection(Fix angle)
        {
            SinCos(angle, out Fix sin, out Fix cos);
            return new FixVec2(sin, cos);
        }

        /// <summary>Rotates the vector counter-clockwise by the given degrees.</summary>
        public static FixVec2 RotateFixVec2(FixVec2 vector, Fix degrees)
        {
            SinCos(degrees, out Fix sin, out Fix cos);
            return new FixVec2(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
        }

        /// <summary>The dot product of the raw values, unscaled (32.32 in a long), for values too large for a Fix.</summary>
        public static long GetRawDotProduct(FixVec2 a, FixVec2 b)
        {
            return (long)a.X.Raw * b.X.Raw + (long)a.Y.Raw * b.Y.Raw;
        }

        /// <summary>numerator / denominator of two equally scaled raw values, as a raw Fix value.</summary>
        public static long DivideRaw(long numerator, long denominator)
        {
            return (long)(((Int128)numerator << Fix.FRACTIONAL_BITS) / denominator);
        }

        /// <summary>The 2x2 matrix with the given rows times the vector.</summary>
        public static FixVec2 Mat2Mul(FixVec2 row0, FixVec2 row1, FixVec2 vector)
        {
            return new FixVec2(row0.Dot(vector), row1.Dot(vector));
        }
    }
}
