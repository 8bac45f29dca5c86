/*
 * On-hit options for an AI intent's target, Fixed or AimAtAttacker, with None as the zero default.
 */
namespace LansaLix.Ares
{
    public enum AIActionIntentTargetOnHitBehavior : byte
    {
        None = 0,
        Fixed,
        AimAtAttacker
    }
}
