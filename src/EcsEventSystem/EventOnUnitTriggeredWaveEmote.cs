/*
 * Pooled event wrapping a WorldStateChangeUnitTriggeredWaveEmote, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitTriggeredWaveEmote : EventWorldStateChange<WorldStateChangeUnitTriggeredWaveEmote, EventOnUnitTriggeredWaveEmote>
    {
    }
}
