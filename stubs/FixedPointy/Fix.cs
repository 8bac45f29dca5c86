// Stand-in for the FixedPointy library's Fix: a 16.16 fixed-point number held in an int.
// Integer-only and deterministic (the simulation hashes raw values to detect desyncs).
// Partial so that the product can nest its own FlatBuffers struct (Fix.FbFix) in it.
using System;
using System.Globalization;

namespace FixedPointy
{
    [Serializable]
    public partial struct Fix : IEquatable<Fix>, IComparable<Fix>, IComparable
    {
        public const int FRACTIONAL_BITS = 16;
        public const int INTEGER_BITS = 32 - FRACTIONAL_BITS;
        public const int FRACTION_MASK = (1 << FRACTIONAL_BITS) - 1;
        public const int FRACTION_RANGE = 1 << FRACTIONAL_BITS;

        public static readonly Fix Zero = new Fix(0);
        public static readonly Fix One = new Fix(FRACTION_RANGE);
        public static readonly Fix Half = new Fix(FRACTION_RANGE / 2);
        public static readonly Fix Quarter = new Fix(FRACTION_RANGE / 4);
        public static readonly Fix MinValue = new Fix(int.MinValue);
        public static readonly Fix MaxValue = new Fix(int.MaxValue);
        public static readonly Fix Epsilon = new Fix(1);
        /// <summary>The smallest and largest whole numbers a Fix holds.</summary>
        public const int MinInteger = int.MinValue >> FRACTIONAL_BITS;
        public const int MaxInteger = int.MaxValue >> FRACTIONAL_BITS;

        int _raw;

        /// <summary>Makes a value from its raw 16.16 bits.</summary>
        public Fix(int raw)
        {
            _raw = raw;
        }

        /// <summary>Makes a value from a float, rounded to the nearest 1/65536.</summary>
        public Fix(float value)
        {
            _raw = ((Fix)value)._raw;
        }

        public int Raw { get { return _raw; } }

        public static Fix From(int value)
        {
            return new Fix(value << FRACTIONAL_BITS);
        }

        public static Fix FromRaw(int raw)
        {
            return new Fix(raw);
        }

        /// <summary>numerator / denominator, truncated toward zero in the last bit.</summary>
        public static Fix Ratio(int numerator, int denominator)
        {
            return new Fix((int)(((long)numerator << FRACTIONAL_BITS) / denominator));
        }

        public static bool Approximately(Fix a, Fix b)
        {
            return Approximately(a, b, Ratio(1, 1000));
        }

        public static bool Approximately(Fix a, Fix b, Fix tolerance)
        {
            long diff = (long)a._raw - b._raw;
            return Math.Abs(diff) <= tolerance._raw;
        }

        public static implicit operator Fix(int value)
        {
            return new Fix(value << FRACTIONAL_BITS);
        }

        /// <summary>Rounds to the nearest 1/65536; the float's bits decide the result, so it is repeatable.</summary>
        public static implicit operator Fix(float value)
        {
            return new Fix((int)Math.Round((double)value * FRACTION_RANGE, MidpointRounding.AwayFromZero));
        }

        public static explicit operator Fix(double value)
        {
            return new Fix((int)Math.Round(value * FRACTION_RANGE, MidpointRounding.AwayFromZero));
        }

        public static explicit operator Fix(long value)
        {
            return new Fix((int)(value << FRACTIONAL_BITS));
        }

        /// <summary>Truncates toward zero.</summary>
        public static explicit operator int(Fix value)
        {
            if (value._raw >= 0)
                return value._raw >> FRACTIONAL_BITS;
            return -(int)((-(long)value._raw) >> FRACTIONAL_BITS);
        }

        public static explicit operator long(Fix value)
        {
            return (int)value;
        }

        public static explicit operator float(Fix value)
        {
            return (float)value._raw / FRACTION_RANGE;
        }

        public static explicit operator double(Fix value)
        {
            return (double)value._raw / FRACTION_RANGE;
        }

        public static explicit operator decimal(Fix value)
        {
            return (decimal)value._raw / FRACTION_RANGE;
        }

        public float ToFloat()
        {
            return (float)this;
        }

        public double ToDouble()
        {
            return (double)this;
        }

        public int ToInt()
        {
            return (int)this;
        }

        public Fix Square()
        {
            return this * this;
        }

        public static Fix operator +(Fix rhs)
        {
            return rhs;
        }

        public static Fix operator -(Fix rhs)
        {
            return new Fix(-rhs._raw);
        }

        public static Fix operator +(Fix lhs, Fix rhs)
        {
            return new Fix(lhs._raw + rhs._raw);
        }

        public static Fix operator -(Fix lhs, Fix rhs)
        {
            return new Fix(lhs._raw - rhs._raw);
        }

        /// <summary>The product's low bits are dropped (rounds toward negative infinity).</summary>
        public static Fix operator *(Fix lhs, Fix rhs)
        {
            return new Fix((int)(((long)lhs._raw * rhs._raw) >> FRACTIONAL_BITS));
        }

        /// <summary>Truncates toward zero; throws on a zero divisor.</summary>
        public static Fix operator /(Fix lhs, Fix rhs)
        {
            return new Fix((int)(((long)lhs._raw << FRACTIONAL_BITS) / rhs._raw));
        }

        public static Fix operator %(Fix lhs, Fix rhs)
        {
            return new Fix(lhs._raw % rhs._raw);
        }

        public static Fix operator <<(Fix lhs, int rhs)
        {
            return new Fix(lhs._raw << rhs);
        }

        public static Fix operator >>(Fix lhs, int rhs)
        {
            return new Fix(lhs._raw >> rhs);
        }

        public static bool operator ==(Fix lhs, Fix rhs)
        {
            return lhs._raw == rhs._raw;
        }

        public static bool operator !=(Fix lhs, Fix rhs)
        {
            return lhs._raw != rhs._raw;
        }

        public static bool operator >(Fix lhs, Fix rhs)
        {
            return lhs._raw > rhs._raw;
        }

        public static bool operator <(Fix lhs, Fix rhs)
        {
            return lhs._raw < rhs._raw;
        }

        public static bool operator >=(Fix lhs, Fix rhs)
        {
            return lhs._raw >= rhs._raw;
        }

        public static bool operator <=(Fix lhs, Fix rhs)
        {
            return lhs._raw <= rhs._raw;
        }

        public bool Equals(Fix other)
        {
            return _raw == other._raw;
        }

        public override bool Equals(object obj)
        {
            return obj is Fix other && other._raw == _raw;
        }

        public override int GetHashCode()
        {
            return _raw;
        }

        public int CompareTo(Fix other)
        {
            return _raw.CompareTo(other._raw);
        }

        public int CompareTo(object obj)
        {
            return obj is Fix other ? CompareTo(other) : 1;
        }

        public override string ToString()
        {
            return ((decimal)this).ToString(CultureInfo.InvariantCulture);
        }

        public string ToString(string format)
        {
            return ((decimal)this).ToString(format, CultureInfo.InvariantCulture);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return ((decimal)this).ToString(format, provider);
        }
    }
}
