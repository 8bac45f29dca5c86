/*
 * Pooled event wrapping a WorldStateChangeCombatObjectiveDefeatedUIStart, separate from the plain
 * defeated event, with no members added.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnCombatObjectiveDefeatedUIStart : EventWorldStateChange<WorldStateChangeCombatObjectiveDefeatedUIStart, EventOnCombatObjectiveDefeatedUIStart>
    {
    }
}
