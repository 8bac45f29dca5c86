/*
 * Carries no fields; consumers can only tell it apart by its type.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedDefeatUIStart : WorldStateChange
    {
    }
}
