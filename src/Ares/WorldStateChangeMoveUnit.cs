/*
 * Describes one unit moving along a path of fixed-point world points, as a record that can only be
 * built through its two factory methods. The private constructor leaves the property defaults in
 * place. Each factory asserts its inputs, copies the path into the instance's own list, then sets
 * the velocity, the optional facing target and the combat flag. The two factories differ only in
 * the value they give IsInCombat. ToString prints the first and last path points rather than the
 * whole path.
 */
using FixedPointy;
using LansaLix.Ares;
using System.Collections.Generic;
using System.Linq;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeMoveUnit : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// The List created by this initializer is what lets the factories cast this read-only view
        /// back to List and fill it; each instance gets a fresh list.
        /// </summary>
        public IReadOnlyList<FixVec2> PathIncludingStartAndEnd { get; private set; } = new List<FixVec2>();
        public Fix MoveAnimationVelocity { get; private set; } = Fix.Zero;
        public FixVec2? TurnToFaceTargetPosition { get; private set; }

        /// <summary>
        /// Both factories overwrite this, so the default only matters before a factory assigns it.
        /// </summary>
        public bool IsInCombat { get; private set; } = true;

        /// <summary>
        /// Private so that every instance comes from a factory and passes through its asserts.
        /// </summary>
        WorldStateChangeMoveUnit() { }

        public static WorldStateChangeMoveUnit CreateInCombat(EntityHandle unitEntityHandle, IEnumerable<FixVec2> pathIncludingStartAndEnd, Fix moveAnimationVelocity, FixVec2? turnToFaceTargetPosition)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid Unit Entity Id");
            // Count() walks the sequence once and the AddRange below walks it again, so the caller
            // should pass a sequence that yields the same points both times.
            Log.Assert(LogGroups.Gameplay, pathIncludingStartAndEnd.Count() >= 2, "Must pass valid path (including start and end)");
            // Velocity must be strictly positive; zero is rejected as well as negative values.
            Log.Assert(LogGroups.Gameplay, moveAnimationVelocity > Fix.Zero, "Expected moveAnimationVelocity to be valid");

            WorldStateChangeMoveUnit worldStateChangeMoveUnit = new WorldStateChangeMoveUnit()
            {
                UnitEntityHandle = unitEntityHandle,
            };
            
            ((List<FixVec2>)worldStateChangeMoveUnit.PathIncludingStartAndEnd).AddRange(pathIncludingStartAndEnd);
            
            worldStateChangeMoveUnit.MoveAnimationVelocity = moveAnimationVelocity;
            worldStateChangeMoveUnit.TurnToFaceTargetPosition = turnToFaceTargetPosition;

            worldStateChangeMoveUnit.IsInCombat = true;

            return worldStateChangeMoveUnit;
        }
        
        public static WorldStateChangeMoveUnit CreateIdleOutOfCombat(EntityHandle unitEntityHandle, IEnumerable<FixVec2> pathIncludingStartAndEnd, Fix moveAnimationVelocity, FixVec2? turnToFaceTargetPosition)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Must pass valid Unit Entity Id");
            Log.Assert(LogGroups.Gameplay, pathIncludingStartAndEnd.Count() >= 2, "Must pass valid path (including start and end)");
            Log.Assert(LogGroups.Gameplay, moveAnimationVelocity > Fix.Zero, "Expected moveAnimationVelocity to be valid");

            WorldStateChangeMoveUnit worldStateChangeMoveUnit = new WorldStateChangeMoveUnit()
            {
                UnitEntityHandle = unitEntityHandle,
            };
            
            ((List<FixVec2>)worldStateChangeMoveUnit.PathIncludingStartAndEnd).AddRange(pathIncludingStartAndEnd);
            
            worldStateChangeMoveUnit.MoveAnimationVelocity = moveAnimationVelocity;
            worldStateChangeMoveUnit.TurnToFaceTargetPosition = turnToFaceTargetPosition;

            // This is the only assignment that differs from CreateInCombat.
            worldStateChangeMoveUnit.IsInCombat = false;

            return worldStateChangeMoveUnit;
        }
        
        public override string ToString()
        {
            // Guarded on Count rather than on the factory asserts: a three-point path prints index
            // 0 as the start and index 2 as the end, and an empty path prints neither marker.
            string startMarker = PathIncludingStartAndEnd.Count > 0 ? $"-StartPosition:{PathIncludingStartAndEnd[0]}" : "";
            string endMarker = PathIncludingStartAndEnd.Count > 0 ? $"-EndPosition:{PathIncludingStartAndEnd[PathIncludingStartAndEnd.Count - 1]}" : "";
            
            return $"{nameof(WorldStateChangeMoveUnit)}-UnitEntityHandle-{UnitEntityHandle}-PathCount-{PathIncludingStartAndEnd.Count}{startMarker}{endMarker}-MoveAnimationVelocity:{MoveAnimationVelocity}-TurnToFaceTargetPosition:{TurnToFaceTargetPosition}-IsInCombat:{IsInCombat}";
        }
    }
}
