/*
 * Carries the fact that a source entity unlocked an ability, holding the entity's handle and the
 * ability's data, with a ToString for logs.
 */
namespace LansaLix.Ares
{
    /// <summary>
    /// Not error if `WorldStateChangeIgnoreReason.Redundant`
    /// </summary>
    public sealed class WorldStateChangeAbilityUnlocked : WorldStateChange
    {
        public LansaLix.Ares.SharedSOs.AbilityData AbilityData { get; private set; } = null!;
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeAbilityUnlocked( EntityHandle sourceEntityHandle, LansaLix.Ares.SharedSOs.AbilityData abilityData )
        {
            Log.Assert( LogGroups.Gameplay, sourceEntityHandle.IsValid, "Expected sourceEntityHandle to be valid" );
            SourceEntityHandle = sourceEntityHandle;
            AbilityData = abilityData;
        }

        public override string ToString()
        {
            // This reads AbilityData.Guid, so the AbilityData given to the constructor must be
            // non-null for logging.
            return string.Format( "{0}-SourceEntityHandle:{1}-AbilityDataId:{2}",
                nameof( WorldStateChangeAbilityUnlocked ),
                SourceEntityHandle,
                AbilityData.Guid );
        }
    }
}
