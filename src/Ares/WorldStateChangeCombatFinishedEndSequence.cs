/*
 * No members; the signal is entirely in which type is raised.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedEndSequence : WorldStateChange
    {
    }
}
