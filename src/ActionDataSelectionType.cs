/*
 * Selects which action data applies: all, primary only or secondary only.
 */
namespace LansaLix
{
    public enum ActionDataSelectionType
    {
        All,
        PrimaryOnly,
        SecondaryOnly,
    }
}
