/*
 * Ties WorldStateChangeCombatFinishedDisplayUIEnd to this event type, adding no members despite
 * the differing name.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCombatVictoryUIShown : 
        EventWorldStateChange<
            WorldStateChangeCombatFinishedDisplayUIEnd, 
            EventOnCombatVictoryUIShown>
    {
    }
}
