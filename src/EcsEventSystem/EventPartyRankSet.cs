/*
 * Defines an event carrying a DifficultyTierData and an optional ChallengeRunData. Create checks
 * neither value. The challenge data defaults to null, so Create(tier) stores null in
 * OptionalChallengeRunData.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPartyRankSet : Event<EventPartyRankSet>
    {
        public DifficultyTierData DifficultyTierData { get; private set; }
        public ChallengeRunData OptionalChallengeRunData { get; private set; }

        public static EventPartyRankSet Create(DifficultyTierData difficultyTierData,
            ChallengeRunData challengeRunData = null)
        {
            EventPartyRankSet evt = Event.GetFromPool<EventPartyRankSet>();
            evt.DifficultyTierData = difficultyTierData;
            evt.OptionalChallengeRunData = challengeRunData;
            return evt;
        }
    }
}
