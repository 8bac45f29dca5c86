// Stand-in for the FixedPointy library's FixVec2: a 2D vector of Fix.
// Partial so that the product can nest its own FlatBuffers struct (FixVec2.FbFixVec2) in it.
using System;

namespace FixedPointy
{
    [Serializable]
    public partial struct FixVec2 : IEquatable<FixVec2>
    {
        public static readonly FixVec2 Zero = new FixVec2();
        public static readonly FixVec2 ZERO = new FixVec2();
        public static readonly FixVec2 One = new FixVec2(1, 1);
        public static readonly FixVec2 UnitX = new FixVec2(1, 0);
        public static readonly FixVec2 UnitY = new FixVec2(0, 1);

        Fix _x, _y;

        public FixVec2(Fix x, Fix y)
        {
            _x = x;
            _y = y;
        }

        public Fix X { get { return _x; } }
        public Fix Y { get { return _y; } }

        public Fix this[int index]
        {
            get { return index == 0 ? _x : _y; }
        }

        public static FixVec2 operator +(FixVec2 rhs)
        {
            return rhs;
        }

        public static FixVec2 operator -(FixVec2 rhs)
        {
            return new FixVec2(-rhs._x, -rhs._y);
        }

        public static FixVec2 operator +(FixVec2 lhs, FixVec2 rhs)
        {
            return new FixVec2(lhs._x + rhs._x, lhs._y + rhs._y);
        }

        public static FixVec2 operator -(FixVec2 lhs, FixVec2 rhs)
        {
            return new FixVec2(lhs._x - rhs._x, lhs._y - rhs._y);
        }

        public static FixVec2 operator +(FixVec2 lhs, Fix rhs)
        {
            return lhs.ScalarAdd(rhs);
        }

        public static FixVec2 operator +(Fix lhs, FixVec2 rhs)
        {
            return rhs.ScalarAdd(lhs);
        }

        public static FixVec2 operator -(FixVec2 lhs, Fix rhs)
        {
            return new FixVec2(lhs._x - rhs, lhs._y - rhs);
        }

        public static FixVec2 operator *(FixVec2 lhs, Fix rhs)
        {
            return lhs.ScalarMultiply(rhs);
        }

        public static FixVec2 operator *(Fix lhs, FixVec2 rhs)
        {
            return rhs.ScalarMultiply(lhs);
        }

        /// <summary>Component-wise product.</summary>
        public static FixVec2 operator *(FixVec2 lhs, FixVec2 rhs)
        {
            return new FixVec2(lhs._x * rhs._x, lhs._y * rhs._y);
        }

        public static FixVec2 operator /(FixVec2 lhs, Fix rhs)
        {
            return new FixVec2(lhs._x / rhs, lhs._y / rhs);
        }

        public static bool operator ==(FixVec2 lhs, FixVec2 rhs)
        {
            return lhs._x == rhs._x && lhs._y == rhs._y;
        }

        public static bool operator !=(FixVec2 lhs, FixVec2 rhs)
        {
            return !(lhs == rhs);
        }

        public FixVec2 ScalarAdd(Fix value)
        {
            return new FixVec2(_x + value, _y + value);
        }

        public FixVec2 ScalarMultiply(Fix value)
        {
            return new FixVec2(_x * value, _y * value);
        }

        public Fix Dot(FixVec2 rhs)
        {
            return _x * rhs._x + _y * rhs._y;
        }

        public Fix Cross(FixVec2 rhs)
        {
            return _x * rhs._y - _y * rhs._x;
        }

        /// <summary>The vector turned a quarter clockwise: (x, y) becomes (y, -x).</summary>
        public FixVec2 GetOrthoCW()
        {
            return new FixVec2(_y, -_x);
        }

        /// <summary>The vector turned a quarter counter-clockwise: (x, y) becomes (-y, x).</summary>
        public FixVec2 GetOrthoCCW()
        {
            return new FixVec2(-_y, _x);
        }

        /// <summary>The ground-plane point in 3D, Y up: (x, y) becomes (x, 0, y).</summary>
        public FixVec3 ToFixVec3()
        {
            return new FixVec3(_x, Fix.Zero, _y);
        }

        public Unity.Mathematics.float2 ToFloat2()
        {
            return new Unity.Mathematics.float2((float)_x, (float)_y);
        }

        /// <summary>Squared length, worked out on the raw values so that small vectors keep their precision.</summary>
        public Fix GetMagnitudeSquared()
        {
            long sq = (long)_x.Raw * _x.Raw + (long)_y.Raw * _y.Raw;
            return new Fix((int)(sq >> Fix.FRACTIONAL_BITS));
        }

        public Fix GetMagnitude()
        {
            long sq = (long)_x.Raw * _x.Raw + (long)_y.Raw * _y.Raw;
            return new Fix((int)FixMath.SqrtRaw((ulong)sq));
        }

        public Fix GetSqrMagnitude()
        {
            return GetMagnitudeSquared();
        }

        /// <summary>The unit vector along this one; the zero vector stays zero.</summary>
        public FixVec2 Normalize()
        {
            if (_x == 0 && _y == 0)
                return Zero;
            Fix m = GetMagnitude();
            if (m == 0)
                return Zero;
            return new FixVec2(_x / m, _y / m);
        }

        public FixVec2 GetNormalized()
        {
            return Normalize();
        }

        public bool Equals(FixVec2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is FixVec2 other && this == other;
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() * 7919 + _y.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + _x + ", " + _y + ")";
        }
    }
}
