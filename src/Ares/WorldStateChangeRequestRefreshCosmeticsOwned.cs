/*
 * Asks for a player's owned cosmetics to be refreshed for one season reward, naming both by id
 * strings.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeRequestRefreshCosmeticsOwned : WorldStateChange
    {
        public string PlayerId { get; private set; } = string.Empty;
        public string SeasonRewardDataId { get; private set; } = string.Empty;

        /// <summary>
        /// Both ids are asserted to be non-null and non-empty, with no assert message.
        /// </summary>
        public WorldStateChangeRequestRefreshCosmeticsOwned(string playerId, string seasonRewardDataId)
        {
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(playerId));
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(seasonRewardDataId));
            PlayerId = playerId;
            SeasonRewardDataId = seasonRewardDataId;
        }
    }
}
