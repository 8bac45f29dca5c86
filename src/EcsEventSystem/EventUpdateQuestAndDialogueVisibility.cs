/*
 * Pooled event that records, for one target entity, which quest is ready to turn in, ready to
 * accept or awaiting interaction. It also records whether special dialogue, dialogue or an
 * interaction prompt applies. Create asserts that the target handle is valid and overwrites all
 * seven properties, so nothing from a reused instance survives. The expected pool maximum is 100.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventUpdateQuestAndDialogueVisibility : Event<EventUpdateQuestAndDialogueVisibility>
    {
        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public QuestData QuestReadyToTurnIn { get; private set; }
        public QuestData QuestReadyToAccept { get; private set; }
        public QuestData QuestAwaitingInteraction { get; private set; }
        public bool SpecialDialogueAvailable { get; private set; }
        public bool DialogueAvailable { get; private set; }
        public bool InteractableStateRequestsInteractionPrompt { get; private set; }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 100;
        }

        public static EventUpdateQuestAndDialogueVisibility Create(EntityHandle targetEntityHandle, QuestData questReadyToTurnIn, QuestData questReadyToAccept, QuestData questAwaitingInteraction, bool specialDialogueAvailable, bool dialogueAvailable, bool interactableStateRequestsInteractionPrompt)
        {
            // Only the target handle is asserted; the three QuestData arguments are stored as
            // passed, with no check.
            Log.Assert(LogGroups.Gameplay, targetEntityHandle.IsValid);
            EventUpdateQuestAndDialogueVisibility e = GetFromPool<EventUpdateQuestAndDialogueVisibility>();
            e.TargetEntityHandle = targetEntityHandle;
            e.QuestReadyToTurnIn = questReadyToTurnIn;
            e.QuestReadyToAccept = questReadyToAccept;
            e.QuestAwaitingInteraction = questAwaitingInteraction;
            e.SpecialDialogueAvailable = specialDialogueAvailable;
            e.DialogueAvailable = dialogueAvailable;
            e.InteractableStateRequestsInteractionPrompt = interactableStateRequestsInteractionPrompt;
            return e;
        }
    }
}
