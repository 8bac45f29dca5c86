/*
 * Snapshots a character sheet on load: the unit handle, CurrentXp, MaxXpForLevel, the level and an
 * HpEnergyShield value. The constructor overwrites the -1 defaults. Asserts require a valid handle
 * and shield, XP of at least zero and a level of at least one. MaxXpForLevel is not checked
 * against CurrentXp, so 120 XP against 100 passes.
 */
namespace LansaLix.Ares {
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeCharacterSheetLoaded : WorldStateChange {
        public EntityHandle CharacterUnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public int CurrentXp { get; private set; } = -1;
        public int MaxXpForLevel { get; private set; } = -1;
        public int CurrentLevel { get; private set; } = -1;
        public HpEnergyShield HpEnergyShield { get; private set; }
        
        public WorldStateChangeCharacterSheetLoaded( EntityHandle characterUnitEntityHandle, int currentXp, int maxXpForLevel, int currentLevel, HpEnergyShield setHpEnergyShield ) {
            Log.Assert( Gameplay, characterUnitEntityHandle.IsValid, "Expected characterUnitEntityHandle to be valid" );
            Log.Assert( Gameplay, setHpEnergyShield.IsValid, "Expected setHpEnergyShield to be valid" );
            Log.Assert( Gameplay, currentXp >= 0, "Expected currentXp to be valid" );
            Log.Assert( Gameplay, currentLevel > 0, "Expected currentLevel to be valid" );
            CharacterUnitEntityHandle = characterUnitEntityHandle;
            HpEnergyShield = setHpEnergyShield;
            CurrentXp = currentXp;
            MaxXpForLevel = maxXpForLevel;
            CurrentLevel = currentLevel;
        }
        
        public override string ToString() {
            // The shield is printed through its own ToString with no label in front.
            return $"{nameof(WorldStateChangeCharacterSheetLoaded)}-{nameof(CharacterUnitEntityHandle)}:{CharacterUnitEntityHandle}" +
                   $"-{nameof(CurrentXp)}:{CurrentXp}-{nameof(MaxXpForLevel)}:{MaxXpForLevel}-{nameof(CurrentLevel)}:{CurrentLevel}-{HpEnergyShield}";
        }
    }
}
