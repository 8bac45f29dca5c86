/*
 * Pooled event for a WorldStateChangeTeleportUnit, relying entirely on the generic base.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitTeleported : EventWorldStateChange<WorldStateChangeTeleportUnit, EventOnUnitTeleported>
    {
    }
}
