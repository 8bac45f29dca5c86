/*
 * Event record that a unit reached a new level, holding the unit's handle and the level number.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed  class WorldStateChangeLevelUp : WorldStateChange
    {
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public int Level { get; private set; }

        public WorldStateChangeLevelUp(EntityHandle sourceUnitEntityHandle, int level)
        {
            Log.Assert(LogGroups.Gameplay, sourceUnitEntityHandle.IsValid, "Expected sourceUnitEntityHandle to be valid");
            // Levels start at 1: level 0 or any negative level fails this assert, while level 1
            // passes.
            Log.Assert(LogGroups.Gameplay, level > 0, "Expected level to be valid");
            
            SourceEntityHandle = sourceUnitEntityHandle;
            Level = level;
        }
        
        public override string ToString()
        {
            return $"{nameof(WorldStateChangeLevelUp)}-SourceEntityHandle:{SourceEntityHandle}-Level:{Level}";
        }
    }
}
