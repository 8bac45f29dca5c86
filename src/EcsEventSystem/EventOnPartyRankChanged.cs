/*
 * Pooled event wrapping a WorldStateChangePartyRankChanged, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPartyRankChanged : EventWorldStateChange<WorldStateChangePartyRankChanged, EventOnPartyRankChanged>
    {
    }
}
