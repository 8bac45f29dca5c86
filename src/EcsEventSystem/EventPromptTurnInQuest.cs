/*
 * Asks for a prompt to turn in a quest at an interactable entity. Create asserts that the handle
 * is valid and stores it with the QuestData on a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    using Ares;
    using Ares.SharedSOs;

    public sealed class EventPromptTurnInQuest : Event<EventPromptTurnInQuest>
    {
        public EntityHandle     InteractableHandle  { get; private set; } = EntityHandle.InvalidEntity;
        public QuestData        QuestData           { get; private set; }

        public static EventPromptTurnInQuest Create(EntityHandle setInteractableHandle, QuestData setQuestData)
        {
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            EventPromptTurnInQuest ev   = GetFromPool<EventPromptTurnInQuest>();
            ev.InteractableHandle       = setInteractableHandle;
            ev.QuestData                = setQuestData;
            return ev;
        }
        
        public override string ToString()
        {
            // Dereferences QuestData, so printing needs a non-null QuestData, which Create does
            // not assert.
            return $"{TypeName}-{InteractableHandle}-{QuestData.Guid}";
        }
    }
}
