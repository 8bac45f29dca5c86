/*
 * Records a unit switching to a character class, together with its current and maximum HP. Current
 * HP may be zero but not negative, and maximum HP must be at least one. For example, 0 of 50
 * passes both asserts, while 10 of 0 fails the second. Nothing ties unitHP to maxUnitHP, so a
 * current value above the maximum is not caught here.
 */
namespace LansaLix.Ares {
    using LansaLix.Ares.SharedSOs;

    using static LansaLix.LogGroups;

    public sealed class WorldStateChangeCharacterClassSet : WorldStateChange {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public CharacterClassData CharacterClassData { get; private set; }

        public int UnitHP { get; private set; }
        public int MaxUnitHP { get; private set; }

        public WorldStateChangeCharacterClassSet( EntityHandle unitEntityHandle, CharacterClassData characterClassData, int unitHP, int maxUnitHP ) {
            Log.Assert( Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid" );
            Log.Assert( Gameplay, unitHP >= 0, "Expected unitHP to be valid" );
            Log.Assert( Gameplay, maxUnitHP > 0, "Expected maxUnitHP to be valid" );
            UnitEntityHandle = unitEntityHandle;
            CharacterClassData = characterClassData;
            UnitHP = unitHP;
            MaxUnitHP = maxUnitHP;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeCharacterClassSet)}-{nameof(UnitEntityHandle)}:{UnitEntityHandle}-{nameof(CharacterClassData)}:{CharacterClassData.DebugName}-{nameof(UnitHP)}:{UnitHP}-{nameof(MaxUnitHP)}:{MaxUnitHP}";
        }
    }
}
