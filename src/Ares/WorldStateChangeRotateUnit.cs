/*
 * Asks for a unit to rotate, optionally to face a target position, and records whether the
 * rotation happens in combat.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeRotateUnit : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; }= EntityHandle.InvalidEntity;
        public FixVec2? TurnToFaceTargetPosition { get; private set; }
        public bool IsInCombat { get; private set; } = true;

        /// <summary>
        /// The constructor is private so that instances come from CreateInCombat, which always sets
        /// IsInCombat to true.
        /// </summary>
        private WorldStateChangeRotateUnit() { }

        /// <summary>
        /// A null target position is stored as null; the handle is asserted valid before the object
        /// is built with an initializer.
        /// </summary>
        public static WorldStateChangeRotateUnit CreateInCombat(EntityHandle unitEntityHandle, FixVec2? turnToFaceTargetPosition)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid Unit Entity Id");
            
            return new WorldStateChangeRotateUnit()
            {
                UnitEntityHandle = unitEntityHandle,
                TurnToFaceTargetPosition = turnToFaceTargetPosition,
                IsInCombat = true,
            };
        }
        
        public override string ToString()
        {
            return $"{nameof(WorldStateChangeRotateUnit)}-UnitEntityHandle-{UnitEntityHandle}-TurnToFaceTargetPosition:{TurnToFaceTargetPosition}-IsInCombat:{IsInCombat}";
        }
    }
}
