/*
 * Pooled event wrapping a WorldStateChangeCombatObjectiveDefeated, with no members of its own.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCombatObjectiveDefeated : EventWorldStateChange<WorldStateChangeCombatObjectiveDefeated, EventOnCombatObjectiveDefeated>
    {
    }
}
