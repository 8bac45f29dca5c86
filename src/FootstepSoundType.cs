/*
 * Surface kinds for footstep sounds, numbered 0 for Grass through 10 for Metal.
 */
namespace LansaLix
{
    public enum FootstepSoundType
    {
        Grass,
        Wood,
        Tile,
        Dirt,
        Gravel,
        Carpet,
        Void,
        Swamp,
        Plank,
        Leaves,
        Metal,
    }
}
