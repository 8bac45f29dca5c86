/*
 * Holds a three-component fixed-point vector as the raw integer of each Fix in plain int fields
 * marked System.Serializable, so a serializer can store the value and rebuild it exactly as a
 * FixVec3 or FixVec2.
 */
using FixedPointy;

namespace LansaLix.Ares {
    [System.Serializable]
    public struct FixVec3Wrapper {
        /// <summary>
        /// Raw backing values; the Fix properties and conversions wrap them without rescaling, so
        /// writing these fields directly sets the value at Fix's raw scale.
        /// </summary>
        public int fixedXRaw;
        public int fixedYRaw;
        public int fixedZRaw;

        public Fix fixedX => new(fixedXRaw);
        public Fix fixedY => new(fixedYRaw);
        public Fix fixedZ => new(fixedZRaw);

        public FixVec3Wrapper(float setX, float setY, float setZ) {
            // Float input goes through FloatToFix, so the stored raw value carries whatever
            // rounding that conversion applies.
            fixedXRaw = setX.FloatToFix().Raw;
            fixedYRaw = setY.FloatToFix().Raw;
            fixedZRaw = setZ.FloatToFix().Raw;
        }

        public FixVec3Wrapper(FixVec3 fixVec) {
            fixedXRaw = fixVec.X.Raw;
            fixedYRaw = fixVec.Y.Raw;
            fixedZRaw = fixVec.Z.Raw;
        }

        public FixVec3 ToFixVec3() {
            return new FixVec3(new Fix(fixedXRaw), new Fix(fixedYRaw), new Fix(fixedZRaw));
        }

        /// <summary>
        /// Keeps X and Z and drops Y, so a vector (x, y, z) becomes (x, z).
        /// </summary>
        public FixVec2 ToFixVec2() {
            return new FixVec2(new Fix(fixedXRaw), new Fix(fixedZRaw));
        }
        
        /// <summary>
        /// The sum is done on FixVec3 and its raw components are copied back, so overflow behaves
        /// as FixVec3 addition does.
        /// </summary>
        public static FixVec3Wrapper operator +(FixVec3Wrapper left, FixVec3Wrapper right) {
            var leftVec = left.ToFixVec3();
            var rightVec = right.ToFixVec3();

            var resultVec = leftVec + rightVec;
            return new FixVec3Wrapper {
                fixedXRaw = resultVec.X.Raw,
                fixedYRaw = resultVec.Y.Raw,
                fixedZRaw = resultVec.Z.Raw
            };
        }

        public static FixVec3Wrapper operator -(FixVec3Wrapper left, FixVec3Wrapper right) {
            var leftVec = left.ToFixVec3();
            var rightVec = right.ToFixVec3();

            var resultVec = leftVec - rightVec;
            return new FixVec3Wrapper {
                fixedXRaw = resultVec.X.Raw,
                fixedYRaw = resultVec.Y.Raw,
                fixedZRaw = resultVec.Z.Raw
            };
        }
    }
}
