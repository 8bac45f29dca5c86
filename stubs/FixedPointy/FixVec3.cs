// Stand-in for the FixedPointy library's FixVec3: a 3D vector of Fix.
// Partial so that the product can nest its own FlatBuffers struct (FixVec3.FbFixVec3) in it.
using System;

namespace FixedPointy
{
    [Serializable]
    public partial struct FixVec3 : IEquatable<FixVec3>
    {
        public static readonly FixVec3 Zero = new FixVec3();
        public static readonly FixVec3 One = new FixVec3(1, 1, 1);
        public static readonly FixVec3 UnitX = new FixVec3(1, 0, 0);
        public static readonly FixVec3 UnitY = new FixVec3(0, 1, 0);
        public static readonly FixVec3 UnitZ = new FixVec3(0, 0, 1);

        Fix _x, _y, _z;

        public FixVec3(Fix x, Fix y, Fix z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public Fix X { get { return _x; } set { _x = value; } }
        public Fix Y { get { return _y; } set { _y = value; } }
        public Fix Z { get { return _z; } set { _z = value; } }

        /// <summary>Widens a 2D vector with Z = 0.</summary>
        public static explicit operator FixVec3(FixVec2 value)
        {
            return new FixVec3(value.X, value.Y, Fix.Zero);
        }

        public static FixVec3 operator -(FixVec3 rhs)
        {
            return new FixVec3(-rhs._x, -rhs._y, -rhs._z);
        }

        public static FixVec3 operator +(FixVec3 lhs, FixVec3 rhs)
        {
            return new FixVec3(lhs._x + rhs._x, lhs._y + rhs._y, lhs._z + rhs._z);
        }

        public static FixVec3 operator -(FixVec3 lhs, FixVec3 rhs)
        {
            return new FixVec3(lhs._x - rhs._x, lhs._y - rhs._y, lhs._z - rhs._z);
        }

        public static FixVec3 operator *(FixVec3 lhs, Fix rhs)
        {
            return new FixVec3(lhs._x * rhs, lhs._y * rhs, lhs._z * rhs);
        }

        public static FixVec3 operator *(Fix lhs, FixVec3 rhs)
        {
            return rhs * lhs;
        }

        public static FixVec3 operator /(FixVec3 lhs, Fix rhs)
        {
            return new FixVec3(lhs._x / rhs, lhs._y / rhs, lhs._z / rhs);
        }

        public static bool operator ==(FixVec3 lhs, FixVec3 rhs)
        {
            return lhs._x == rhs._x && lhs._y == rhs._y && lhs._z == rhs._z;
        }

        public static bool operator !=(FixVec3 lhs, FixVec3 rhs)
        {
            return !(lhs == rhs);
        }

        public Fix Dot(FixVec3 rhs)
        {
            return _x * rhs._x + _y * rhs._y + _z * rhs._z;
        }

        public FixVec3 Cross(FixVec3 rhs)
        {
            return new FixVec3(_y * rhs._z - _z * rhs._y, _z * rhs._x - _x * rhs._z, _x * rhs._y - _y * rhs._x);
        }

        /// <summary>Component-wise product.</summary>
        public FixVec3 ComponentMultiply(FixVec3 rhs)
        {
            return new FixVec3(_x * rhs._x, _y * rhs._y, _z * rhs._z);
        }

        /// <summary>The ground-plane projection (Y up): (x, y, z) becomes (x, z).</summary>
        public FixVec2 XZ { get { return new FixVec2(_x, _z); } }

        /// <summary>The ground-plane projection (Y up): (x, y, z) becomes (x, z).</summary>
        public FixVec2 ToFixVec2()
        {
            return XZ;
        }

        public Fix GetMagnitude()
        {
            long sq = (long)_x.Raw * _x.Raw + (long)_y.Raw * _y.Raw + (long)_z.Raw * _z.Raw;
            return new Fix((int)FixMath.SqrtRaw((ulong)sq));
        }

        public FixVec3 Normalize()
        {
            Fix m = GetMagnitude();
            if (m == 0)
                return Zero;
            return this / m;
        }

        public bool Equals(FixVec3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is FixVec3 other && this == other;
        }

        public override int GetHashCode()
        {
            return (_x.GetHashCode() * 7919 + _y.GetHashCode()) * 7919 + _z.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + _x + ", " + _y + ", " + _z + ")";
        }
    }
}
