/*
 * Asks for a prompt to start a quest from an interactable entity, carrying the quest data, a
 * follow-up flag and a prediction flow type. Create asserts only the interactable handle and sets
 * all four properties on a pooled instance.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPromptStartQuest : Event<EventPromptStartQuest>
    {
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public QuestData QuestData { get; private set; }
        public bool IsFollowUp { get; private set; }
        public PredictionFlowType PredictionFlowType { get; private set; }

        public static EventPromptStartQuest Create(EntityHandle setInteractableHandle, QuestData setQuestData,
            bool isFollowUp, PredictionFlowType predictionFlowType)
        {
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");

            EventPromptStartQuest questStartPrompt  = GetFromPool<EventPromptStartQuest>();
            questStartPrompt.InteractableHandle     = setInteractableHandle;
            questStartPrompt.QuestData              = setQuestData;
            questStartPrompt.IsFollowUp             = isFollowUp;
            questStartPrompt.PredictionFlowType     = predictionFlowType;
            return questStartPrompt;
        }
        
        public override string ToString()
        {
            // Reads QuestData.Guid, so printing needs a non-null QuestData, which Create does not
            // assert.
            return $"{TypeName}-{InteractableHandle}-{QuestData.Guid}";
        }
    }
}
