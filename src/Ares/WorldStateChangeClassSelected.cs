/*
 * Carries the player unit that picked a class together with the chosen class data, both fixed at
 * construction and read-only afterwards.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeClassSelected : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public CharacterClassData ClassData { get; private set; }

        public WorldStateChangeClassSelected(EntityHandle playerUnitHandle, CharacterClassData setClassData)
        {
            // Only the handle is checked; setClassData is stored unchecked, yet ToString reads
            // ClassData.DebugName directly, so it needs a non-null value.
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            PlayerUnitHandle = playerUnitHandle;
            ClassData = setClassData;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeClassSelected)}-PlayerUnitHandle:{PlayerUnitHandle}-ClassData:{ClassData.DebugName}";
        }
    }
}
