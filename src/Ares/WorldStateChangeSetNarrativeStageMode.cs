/*
 * Sets or clears narrative stage mode for one player, holding only the player's handle and the new
 * on/off flag; the handle is stored without a validity check.
 */
namespace LansaLix.Ares
{
    public class WorldStateChangeSetNarrativeStageMode : WorldStateChange
    {
        public EntityHandle PlayerHandle { get; private set; }
        public bool InNarrativeStageMode { get; private set; }

        public WorldStateChangeSetNarrativeStageMode(EntityHandle playerHandle, bool inNarrativeStageMode)
        {
            PlayerHandle = playerHandle;
            InNarrativeStageMode = inNarrativeStageMode;
        }
    }
}
