/*
 * Movement behaviors for an AI state, numbered 0 to 4 in a byte; the values are sequential, not
 * single bits.
 */
namespace LansaLix.Ares
{
    public enum AIStateMovementBehaviorFlag : byte
    {
        None = 0,
        AvoidThreat,
        SeekTarget,
        Swarm,
        Spread
    }
}
