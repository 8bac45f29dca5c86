using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    /// <summary>
    /// WorldStateChange that represents server telling client that a Ability has been chosen. SupportsPrediction is not
    /// implemented as this is a ability chosen by player and not from player lifecycle prediction.
    /// </summary>
    public sealed class WorldStateChangeAbilityDrafted : WorldStateChange {
        public EntityHandle   PlayerUnitHandle { get; private set; }
        public AbilityData AbilityData { get; private set; }

        /// <summary>
        /// Stores the chosen ability for the player unit; setAbilityData is not checked for null
        /// here.
        /// </summary>
        public WorldStateChangeAbilityDrafted(EntityHandle setPlayerUnitHandle, AbilityData setAbilityData) {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected sourceEntityHandle to be valid");
            
            PlayerUnitHandle = setPlayerUnitHandle;
            AbilityData = setAbilityData;
        }

        public override string ToString() {
            // Reads AbilityData.DebugName, so AbilityData must be non-null for ToString to work.
            return $"{nameof(WorldStateChangeAbilityDrafted)}-PlayerUnitHandle:{PlayerUnitHandle}-AbilityData:{AbilityData.DebugName}";
        }
    }
}
