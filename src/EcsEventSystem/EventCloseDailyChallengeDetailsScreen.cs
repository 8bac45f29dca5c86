/*
 * Signal-only event; Create returns a pooled instance without setting anything on it.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCloseDailyChallengeDetailsScreen : Event<EventCloseDailyChallengeDetailsScreen>
    {
        public static EventCloseDailyChallengeDetailsScreen Create()
        {
            return GetFromPool<EventCloseDailyChallengeDetailsScreen>();
        }
    }
}
