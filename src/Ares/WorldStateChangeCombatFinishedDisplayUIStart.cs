/*
 * An empty change type; only its runtime type carries any meaning.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedDisplayUIStart : WorldStateChange
    {
    }
}
