/*
 * Records a season reward, identified by a GUID string, granted to a player unit, with an option
 * to suppress the UI notification.
 */
#define LANSALIX_LOGGING_ENABLED

using System;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeGrantSeasonReward : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string SeasonRewardDataGuid { get; private set; } = String.Empty;
        public bool SuppressUiNotification { get; private set; } = false;

        /// <summary>
        /// suppressUiNotification defaults to false, so callers that omit it leave the notification
        /// enabled. The handle is asserted valid and the GUID non-empty.
        /// </summary>
        public WorldStateChangeGrantSeasonReward(EntityHandle setPlayerUnitHandle, string seasonRewardDataGuid, bool suppressUiNotification = false)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid,
                "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(seasonRewardDataGuid),
                "Expected seasonRewardDataGuid to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            SeasonRewardDataGuid = seasonRewardDataGuid;
            SuppressUiNotification = suppressUiNotification;
        }

        /// <summary>
        /// Prints only the reward GUID; the player handle and the suppression flag are not shown.
        /// </summary>
        public override string ToString()
        {
            return $"{"WorldStateChangeGrantSeasonReward"}-SeasonRewardDataGuid:{SeasonRewardDataGuid}";
        }
    }
}
