/*
 * What an AI action condition tests, stored as a short; None is zero and the rest count up from
 * one.
 */
namespace LansaLix.Ares
{
    public enum AIActionConditionType : short
    {
        None = 0,
        SelfHealth,
        DistanceToAlly,
        DistanceToEnemy,
        TargetInRange,
        SelfHasStatusEffect,
        SelfDoesNotHaveStatusEffect,
        NumberOfAlliesAlive
    }
}
