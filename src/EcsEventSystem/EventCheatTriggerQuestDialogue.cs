/*
 * Debug event asking for a quest's dialogue, carrying the QuestData and a flag for the quest-start
 * dialogue. Create stores both as given without null checks, and ToString prints only the type
 * name.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public class EventCheatTriggerQuestDialogue : Event<EventCheatTriggerQuestDialogue>
    {
        public QuestData questData { get; private set; }
        public bool questStartDialogue { get; private set; }


        public static EventCheatTriggerQuestDialogue Create(QuestData setQuestData, bool setQuestStartDialogue)
        {
            EventCheatTriggerQuestDialogue evt  = GetFromPool<EventCheatTriggerQuestDialogue>();
            evt.questData                       = setQuestData;
            evt.questStartDialogue              = setQuestStartDialogue;
            return evt;
        }


        public override string ToString()
        {
            return $"{TypeName}";
        }
    }
}
