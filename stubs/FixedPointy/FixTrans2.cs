// Stand-in for the FixedPointy library's FixTrans2: a 2D affine transform (2x3 matrix of Fix),
// built from a position, a scale and a rotation in degrees.
using System;

namespace FixedPointy
{
    [Serializable]
    public partial struct FixTrans2
    {
        public static readonly FixTrans2 Identity = new FixTrans2(1, 0, 0, 0, 1, 0);

        Fix _m11, _m12, _m13;
        Fix _m21, _m22, _m23;

        public FixTrans2(Fix m11, Fix m12, Fix m13, Fix m21, Fix m22, Fix m23)
        {
            _m11 = m11; _m12 = m12; _m13 = m13;
            _m21 = m21; _m22 = m22; _m23 = m23;
        }

        /// <summary>Scale, then rotate (degrees, counter-clockwise), then move to position.</summary>
        public FixTrans2(FixVec2 position, FixVec2 scale, Fix rotation)
        {
            Fix cos = FixMath.Cos(rotation);
            Fix sin = FixMath.Sin(rotation);
            _m11 = cos * scale.X; _m12 = -sin * scale.Y; _m13 = position.X;
            _m21 = sin * scale.X; _m22 = cos * scale.Y; _m23 = position.Y;
        }

        public static FixTrans2 MakeRotation(Fix degrees)
        {
            Fix cos = FixMath.Cos(degrees);
            Fix sin = FixMath.Sin(degrees);
            return new FixTrans2(cos, -sin, 0, sin, cos, 0);
        }

        public static FixTrans2 MakeScale(FixVec2 scale)
        {
            return new FixTrans2(scale.X, 0, 0, 0, scale.Y, 0);
        }

        public static FixTrans2 MakeTranslation(FixVec2 delta)
        {
            return new FixTrans2(1, 0, delta.X, 0, 1, delta.Y);
        }

        public static FixTrans2 operator *(FixTrans2 lhs, FixTrans2 rhs)
        {
            return new FixTrans2(
                lhs._m11 * rhs._m11 + lhs._m12 * rhs._m21,
                lhs._m11 * rhs._m12 + lhs._m12 * rhs._m22,
                lhs._m11 * rhs._m13 + lhs._m12 * rhs._m23 + lhs._m13,
                lhs._m21 * rhs._m11 + lhs._m22 * rhs._m21,
                lhs._m21 * rhs._m12 + lhs._m22 * rhs._m22,
                lhs._m21 * rhs._m13 + lhs._m22 * rhs._m23 + lhs._m23);
        }

        public static FixVec2 operator *(FixTrans2 lhs, FixVec2 rhs)
        {
            return new FixVec2(
                lhs._m11 * rhs.X + lhs._m12 * rhs.Y + lhs._m13,
                lhs._m21 * rhs.X + lhs._m22 * rhs.Y + lhs._m23);
        }

        public FixTrans2 Translate(FixVec2 delta)
        {
            return new FixTrans2(_m11, _m12, _m13 + delta.X, _m21, _m22, _m23 + delta.Y);
        }

        public FixVec2 GetPosition()
        {
            return new FixVec2(_m13, _m23);
        }

        /// <summary>The rotation in degrees, in (-180, 180].</summary>
        public Fix GetRotation()
        {
            return FixMath.Atan2(_m21, _m11);
        }

        public FixVec2 GetScale()
        {
            return new FixVec2(new FixVec2(_m11, _m21).GetMagnitude(), new FixVec2(_m12, _m22).GetMagnitude());
        }

        public override string ToString()
        {
            return "[[" + _m11 + ", " + _m12 + ", " + _m13 + "], [" + _m21 + ", " + _m22 + ", " + _m23 + "]]";
        }
    }
}
