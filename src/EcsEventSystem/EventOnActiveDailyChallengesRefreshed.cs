/*
 * Pooled event carrying a WorldStateChangeActiveDailyChallengesRefreshed. It inherits creation,
 * copying and formatting from EventWorldStateChange.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnActiveDailyChallengesRefreshed : EventWorldStateChange<WorldStateChangeActiveDailyChallengesRefreshed, EventOnActiveDailyChallengesRefreshed>
    {
    }
}
