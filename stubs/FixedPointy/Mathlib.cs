// Stand-in for the FixedPointy conversions the physics code imports from FixedPointy.Mathlib: degrees to radians
// on a Fix, and a FixVec3 as a Unity.Mathematics float3.
using Unity.Mathematics;

namespace FixedPointy.Mathlib
{
    public static class FixMathlibExtensions
    {
        public static Fix ToRadians(this Fix degrees)
        {
            return FixMath.ToRadians(degrees);
        }

        public static float3 ToFloat3(this FixVec3 value)
        {
            return new float3((float)value.X, (float)value.Y, (float)value.Z);
        }
    }
}
