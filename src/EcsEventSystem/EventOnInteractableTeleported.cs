/*
 * Pooled event for teleported interactables. It carries a WorldStateChangeTeleportInteractable and
 * adds nothing.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnInteractableTeleported : EventWorldStateChange<WorldStateChangeTeleportInteractable, EventOnInteractableTeleported>
    {
    }
}
