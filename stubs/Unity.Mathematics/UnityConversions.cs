// Stand-in for Unity.Mathematics' conversions between its vectors and UnityEngine's (implicit both ways, as in
// Unity), which the navigation and physics callers use.
namespace Unity.Mathematics
{
    public partial struct float2
    {
        public static implicit operator float2(UnityEngine.Vector2 v) { return new float2(v.x, v.y); }
        public static implicit operator UnityEngine.Vector2(float2 v) { return new UnityEngine.Vector2(v.x, v.y); }
    }

    public partial struct float3
    {
        public static implicit operator float3(UnityEngine.Vector3 v) { return new float3(v.x, v.y, v.z); }
        public static implicit operator UnityEngine.Vector3(float3 v) { return new UnityEngine.Vector3(v.x, v.y, v.z); }
    }
}
