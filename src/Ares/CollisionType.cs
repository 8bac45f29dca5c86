/*
 * Collision kinds in a byte: none, static, dynamic or trigger, numbered 0 to 3.
 */
namespace LansaLix.Ares
{
    public enum CollisionType : byte
    {
        None = 0,
        Static = 1,
        Dynamic = 2,
        Trigger = 3,
    }
}
