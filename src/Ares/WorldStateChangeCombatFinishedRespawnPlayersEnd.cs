/*
 * Carries no payload; handlers distinguish it purely by its type.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedRespawnPlayersEnd : WorldStateChange
    {
    }
}
