/*
 * Collision shapes in a byte; Capsule is 0, so it is the value of an unset field.
 */
namespace LansaLix.Ares
{
    public enum CollisionShape : byte
    {
        Capsule = 0,
        Box = 1,
    }
}
