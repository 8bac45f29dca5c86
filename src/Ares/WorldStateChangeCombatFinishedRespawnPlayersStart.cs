/*
 * An empty marker; nothing but its type reaches the receiver.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedRespawnPlayersStart : WorldStateChange
    {
    }
}
