/*
 * Choices for animating an ability move; NONE is zero, the default.
 */
namespace LansaLix
{
    public enum AbilityMoveAnimationType
    {
        NONE,
        Teleport,
        Tween,
    }
}
