using Unity.Mathematics;

namespace LansaLix.Ares
{
    /// <summary>
    /// used as a return for the WorldEngine's C.Raycast method
    /// </summary>
    public struct RaycastResult3D
    {
        /// <summary>
        /// A float version. Read the other fields only when Hit is true.
        /// </summary>
        public EntityHandle EntityHandle;
        public bool Hit;
        public float Distance;
        public float3 Position;
        public float3 Normal;
    }
}
