/*
 * Sorting layer ids stored as uint, since values such as 3146665781 exceed int's range; entries
 * are not in numeric order, and Default is 0.
 */
namespace LansaLix
{
    public enum SortingLayers : uint
    {
        FXBackOfRoom = 1666408879,
        CharacterBackground = 374039001,
        CharacterMovingBack = 112239129,
        Default = 0,
        CharacterForeground = 3146665781,
        FXOnTop = 2160929215
    }
}
