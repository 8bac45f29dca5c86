/*
 * Ties WorldStateChangeCombatFinishedDeleteZoneStart to this event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCombatZoneHidden : 
        EventWorldStateChange<WorldStateChangeCombatFinishedDeleteZoneStart, EventOnCombatZoneHidden>
    {
    }
}
