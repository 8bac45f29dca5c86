/*
 * Announces that a unit's player record was updated, with the record's id when it is known.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerRecordUpdated : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string PlayerRecordId { get; private set; } = string.Empty;
        
        /// <summary>
        /// Use this overload when the record id is known; it asserts both a valid handle and a
        /// non-null, non-empty id.
        /// </summary>
        public WorldStateChangePlayerRecordUpdated(EntityHandle setPlayerUnitHandle, string setPlayerRecordid)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setPlayerRecordid), "Expected playerRecordid to be valid");
            PlayerUnitHandle = setPlayerUnitHandle;
            PlayerRecordId = setPlayerRecordid;
        }
        
        /// <summary>
        /// This overload takes only the handle, so PlayerRecordId keeps its empty-string default
        /// and ToString then ends in "[]".
        /// </summary>
        public WorldStateChangePlayerRecordUpdated(EntityHandle setPlayerUnitHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            PlayerUnitHandle = setPlayerUnitHandle;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangePlayerRecordUpdated)} {PlayerUnitHandle} [{PlayerRecordId}]";
        }
    }
}
