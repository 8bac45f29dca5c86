/*
 * Holds no data; receivers match on the type alone to react.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCombatFinishedDisplayUIEnd : WorldStateChange
    {
    }
}
