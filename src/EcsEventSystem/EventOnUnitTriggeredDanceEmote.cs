/*
 * Pooled event wrapping a WorldStateChangeUnitTriggeredDanceEmote, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitTriggeredDanceEmote : EventWorldStateChange<WorldStateChangeUnitTriggeredDanceEmote, EventOnUnitTriggeredDanceEmote>
    {
    }
}
