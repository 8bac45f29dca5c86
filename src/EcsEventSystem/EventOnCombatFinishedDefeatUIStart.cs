/*
 * Ties WorldStateChangeCombatFinishedDefeatUIStart to its own event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCombatFinishedDefeatUIStart : 
        EventWorldStateChange<WorldStateChangeCombatFinishedDefeatUIStart, EventOnCombatFinishedDefeatUIStart>
    {
    }
}
