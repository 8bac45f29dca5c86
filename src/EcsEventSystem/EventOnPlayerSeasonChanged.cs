/*
 * Pooled event wrapping a WorldStateChangePlayerSeasonChanged, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPlayerSeasonChanged : EventWorldStateChange<WorldStateChangePlayerSeasonChanged, EventOnPlayerSeasonChanged>
    {
    }
}
