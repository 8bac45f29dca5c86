/*
 * Records a cosmetic reward, identified by a GUID string, granted to a player unit through an
 * interactable. All three values are set once in the constructor.
 */
#define LANSALIX_LOGGING_ENABLED


namespace LansaLix.Ares
{
    public sealed class WorldStateChangeGrantCosmeticVaultReward : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string RewardGuid { get; private set; } = string.Empty;

        /// <summary>
        /// Asserts that both handles are valid and that the reward GUID is non-empty; a null or
        /// empty string fails the assertion.
        /// </summary>
        public WorldStateChangeGrantCosmeticVaultReward(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle, string grantRewardGuid)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(grantRewardGuid), "Expected grantRewardGuid to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            InteractableHandle = setInteractableHandle;
            RewardGuid = grantRewardGuid;
        }

        /// <summary>
        /// Prints all three stored values, so each field can be read back from a log line.
        /// </summary>
        public override string ToString()
        {
            return $"{"WorldStateChangeGrantCosmeticVaultReward"}-PlayerUnitHandle:{PlayerUnitHandle}-InteractableHandle:{InteractableHandle}-RewardGuid:{RewardGuid}";
        }
    }
}
