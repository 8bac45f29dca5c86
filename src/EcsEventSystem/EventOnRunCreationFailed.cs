/*
 * Pooled event wrapping a WorldStateChangeRunCreationFailed, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnRunCreationFailed : EventWorldStateChange<WorldStateChangeRunCreationFailed, EventOnRunCreationFailed>
    {
    }
}
