/*
 * Announces that a unit unlocked a character class and carries the unit's handle and the class
 * data. The handle is asserted valid. The class data is not checked, yet ToString reads its
 * DebugName, so it must be non-null for logging.
 */
namespace LansaLix.Ares {
    using LansaLix.Ares.SharedSOs;

    using static LansaLix.LogGroups;

    public sealed class WorldStateChangeCharacterClassUnlocked : WorldStateChange {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public CharacterClassData CharacterClassData { get; private set; }

        public WorldStateChangeCharacterClassUnlocked( EntityHandle unitEntityHandle, CharacterClassData characterClassData ) {
            Log.Assert( Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid" );
            UnitEntityHandle = unitEntityHandle;
            CharacterClassData = characterClassData;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeCharacterClassUnlocked)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(CharacterClassData)}:{CharacterClassData.DebugName}";
        }
    }
}
