using FixedPointy;

namespace LansaLix.Ares
{
    /// <summary>
    /// used as a return for the WorldEngine's C.Raycast method
    /// </summary>
    public struct RaycastResult
    {
        /// <summary>
        /// Fix values, so results match on every peer of the lockstep simulation.
        /// </summary>
        public EntityHandle EntityHandle;
        /// <summary>
        /// When Hit is false, the other fields should not be read.
        /// </summary>
        public bool Hit;
        public Fix Distance;
        public FixVec2 Position;
        public FixVec2 Normal;
    }
}
