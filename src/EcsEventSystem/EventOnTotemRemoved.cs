/*
 * Ties WorldStateChangeTotemRemoved to its own event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnTotemRemoved : EventWorldStateChange<WorldStateChangeTotemRemoved, EventOnTotemRemoved>
    {
        
    }
}
