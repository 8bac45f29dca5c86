/*
 * Pooled event wrapping a WorldStateChangeLifePointsUpdated, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnLifePointsUpdated : EventWorldStateChange<WorldStateChangeLifePointsUpdated, EventOnLifePointsUpdated>
    {
    }
}
