/*
 * Marks the end of an action, carrying only its ActionData, which is stored without checks.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeActionEnd : WorldStateChange
    {
        public LansaLix.Ares.SharedSOs.ActionData ActionData { get; private set; }

        public WorldStateChangeActionEnd( LansaLix.Ares.SharedSOs.ActionData setActionData )
        {
            ActionData = setActionData;
        }
    }
}
