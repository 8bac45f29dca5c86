/*
 * Ties WorldStateChangeCombatPlayerRecentered to this event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnRecenterPlayerNotification : EventWorldStateChange<WorldStateChangeCombatPlayerRecentered, EventOnRecenterPlayerNotification>
    {
        
    }
}
