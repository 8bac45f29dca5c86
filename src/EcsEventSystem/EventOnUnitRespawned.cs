/*
 * Pooled event wrapping a WorldStateChangeUnitRespawned, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitRespawned : EventWorldStateChange<WorldStateChangeUnitRespawned, EventOnUnitRespawned>
    {
    }
}
