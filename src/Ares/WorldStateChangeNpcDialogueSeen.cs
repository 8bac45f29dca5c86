/*
 * Records that a player saw an NPC dialogue event, with the handle of the interactable that
 * produced it. Only the player handle is asserted; the interactable handle and dialogue data are
 * stored as given.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeNpcDialogueSeen : WorldStateChange
    {

        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public NpcDialogueEventData DialogueEvent { get; private set; }

        public WorldStateChangeNpcDialogueSeen(EntityHandle entityHandle, EntityHandle interactableHandle, NpcDialogueEventData dialogueEvent)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");

            PlayerEntityHandle = entityHandle;
            // Not validated, so this can hold EntityHandle.InvalidEntity if the caller passes it.
            InteractableHandle = interactableHandle;
            DialogueEvent = dialogueEvent;
        }

        public override string ToString()
        {
            // Leaves out InteractableHandle; DialogueEvent is formatted through its own ToString.
            return $"{nameof(WorldStateChangeNpcDialogueSeen)}-EntityHandle:{PlayerEntityHandle}-DialogueEvent-{DialogueEvent}";
        }
    }
}
