using Unity.Mathematics;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// used by WorldEngine's C.Raycast3D method
    /// </summary>
    public struct Raycast3D
    {
        /// <summary>
        /// Uses float and not Fix, so it is not deterministic across machines the way RaycastResult
        /// is.
        /// </summary>
        public float3 origin;
        public float3 direction;
    }
}
