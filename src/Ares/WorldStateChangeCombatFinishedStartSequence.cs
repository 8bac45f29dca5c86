/*
 * Has no fields; receiving this type is the entire signal.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedStartSequence : WorldStateChange
    {
    }
}
