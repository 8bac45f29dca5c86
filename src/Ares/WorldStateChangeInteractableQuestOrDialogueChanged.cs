/*
 * Reports that the quest or dialogue state of an interactable changed for a particular player
 * entity, carrying only the two handles.
 */
#define LANSALIX_LOGGING_ENABLED


namespace LansaLix.Ares
{
    public sealed class WorldStateChangeInteractableQuestOrDialogueChanged : WorldStateChange
    {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Both handles are asserted valid, without messages, before they are stored.
        /// </summary>
        public WorldStateChangeInteractableQuestOrDialogueChanged(EntityHandle setPlayerEntityHandle, EntityHandle setInteractableEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerEntityHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setInteractableEntityHandle.IsValid);

            PlayerEntityHandle = setPlayerEntityHandle;
            InteractableEntityHandle = setInteractableEntityHandle;
        }

        /// <summary>
        /// Prints both handles so the player and interactable pair can be identified in logs.
        /// </summary>
        public override string ToString()
        {
            return $"{"WorldStateChangeInteractableQuestOrDialogueChanged"}-PlayerEntityHandle:{PlayerEntityHandle}-InteractableEntityHandle:{InteractableEntityHandle}";
        }
    }
}
