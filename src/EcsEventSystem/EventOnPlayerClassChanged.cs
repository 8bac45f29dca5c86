/*
 * Ties WorldStateChangeClassSelected to this event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnPlayerClassChanged : EventWorldStateChange<WorldStateChangeClassSelected, EventOnPlayerClassChanged>
    {
        
    }
}
