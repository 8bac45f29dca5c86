/*
 * An empty marker change; its type is the whole message it carries.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedDeleteZoneEnd : WorldStateChange
    {
    }
}
