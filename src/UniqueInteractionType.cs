/*
 * Interaction kinds, with Default at 0 and Destructible at 1.
 */
namespace LansaLix
{
    public enum UniqueInteractionType
    {
        Default,
        Destructible,
    }
}
