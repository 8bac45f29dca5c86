/*
 * Records that granting a pending season reward failed for a player unit, with the transaction id.
 * Both values are stored as given, without asserts.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePendingSeasonRewardGrantFailed : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string TransactionGuid { get; private set; } = string.Empty;

        public WorldStateChangePendingSeasonRewardGrantFailed(EntityHandle setPlayerUnitHandle, string setTransactionGuid)
        {
            PlayerUnitHandle = setPlayerUnitHandle;
            // A null argument replaces the empty-string default.
            TransactionGuid = setTransactionGuid;
        }
    }
}
