/*
 * Kinds of event that can be recorded as the cause of an action stack resolution; None is zero,
 * the value of an unset field.
 */
namespace LansaLix
{
    public enum ActionStackResolutionTrigger
    {
        None,
        CombatPreview,
        ResolveAbility,
        PassiveAction,
        ProcStatusEffect,
        AdvanceTurnPhase,
        AIPlayAbility,
        SpawnEnemyWave,
        RotateUnit,
        MoveUnit,
        ResolveWorldCommand,
        CombatVictory,
        CombatResolution,
        TurnPhaseEnemyTurn,
    }
}
