/*
 * Asks for a save debug flag to be set for the player with the given id, naming which
 * SaveComponent it concerns.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeSetPlayerSaveDebugFlag : WorldStateChange
    {
        public string PlayerId { get; private set; }
        public SaveComponent SaveComponent {  get; private set; }

        public WorldStateChangeSetPlayerSaveDebugFlag(string playerId, SaveComponent saveComponent)
        {
            Log.Assert(LogGroups.Engine, !string.IsNullOrEmpty(playerId), "Expected playerId to be valid.");
            // The component must differ from SaveComponentHelper.saveComponentsNone, and the id
            // must be neither null nor empty; both checks use the Engine log group.
            Log.Assert(LogGroups.Engine, saveComponent != SaveComponentHelper.saveComponentsNone, "Expected saveComponent to be valid.");

            PlayerId = playerId;
            SaveComponent = saveComponent;
        }
    }
}
