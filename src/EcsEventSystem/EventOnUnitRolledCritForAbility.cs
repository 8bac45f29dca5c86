/*
 * Ties WorldStateChangeUnitRolledCritForAbility to its own event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnUnitRolledCritForAbility : EventWorldStateChange<WorldStateChangeUnitRolledCritForAbility, EventOnUnitRolledCritForAbility>
    {
        
    }
}
