/*
 * Pooled event pairing a unit with the season reward being claimed. Create asserts the unit handle
 * is valid but leaves SeasonRewardData unchecked, so null reward data passes through.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{

    public sealed class EventOnClaimSeasonRewardStart : Event<EventOnClaimSeasonRewardStart>
    {
        public EntityHandle UnitEntHandle { get; private set; } = EntityHandle.InvalidEntity;
        public SeasonRewardData SeasonRewardData { get; private set; }

        public static EventOnClaimSeasonRewardStart Create(EntityHandle unitEntHandle, SeasonRewardData seasonRewardData)
        {
            Log.Assert(LogGroups.Gameplay, unitEntHandle.IsValid);
            var evt = Event.GetFromPool<EventOnClaimSeasonRewardStart>();
            evt.UnitEntHandle = unitEntHandle;
            evt.SeasonRewardData = seasonRewardData;
            return evt;
        }
    }
}
