/*
 * Records that a source entity's ability received an upgrade, holding the entity handle, the
 * ability's data and the applied upgrade data, with a ToString for logs.
 */
namespace LansaLix.Ares
{
    /// <summary>
    /// Not error if `WorldStateChangeIgnoreReason.Redundant`
    /// </summary>
    public sealed class WorldStateChangeAbilityUpgraded : WorldStateChange
    {
        /// <summary>
        /// Unlike the sibling changes, this handle has no InvalidEntity initialiser, and the
        /// constructor always sets it.
        /// </summary>
        public EntityHandle SourceEntityHandle { get; private set; }
        public LansaLix.Ares.SharedSOs.AbilityData AbilityData { get; private set; } = null!;
        public LansaLix.Ares.SharedSOs.AbilityUpgradeData AbilityUpgradeData { get; private set; } = null!;

        public WorldStateChangeAbilityUpgraded( EntityHandle setSourceEntityHandle, LansaLix.Ares.SharedSOs.AbilityData setAbilityData, LansaLix.Ares.SharedSOs.AbilityUpgradeData setAbilityUpgradeData )
        {
            Log.Assert( LogGroups.Gameplay, setSourceEntityHandle.IsValid, "Expected setSourceEntityHandle to be valid" );
            SourceEntityHandle = setSourceEntityHandle;
            AbilityData = setAbilityData;
            AbilityUpgradeData = setAbilityUpgradeData;
        }
        
        public override string ToString()
        {
            // This uses the DebugName of both data objects, so both must be non-null when the
            // change is logged.
            return string.Format( "{0}-SourceEntityHandle:{1}-AbilityData:{2}-AbilityUpgradeData:{3}",
                nameof( WorldStateChangeAbilityUpgraded ),
                SourceEntityHandle,
                AbilityData.DebugName,
                AbilityUpgradeData.DebugName );
        }
    }
}
