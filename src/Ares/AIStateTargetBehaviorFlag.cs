/*
 * Target behaviors for an AI state, a byte holding either None or AvoidThreat.
 */
namespace LansaLix.Ares
{
    public enum AIStateTargetBehaviorFlag : byte
    {
        None = 0,
        AvoidThreat,
    }
}
