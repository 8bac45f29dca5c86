/*
 * Carries the NpcDialogueData for the next dialogue line. Create stores it unchecked, and the
 * public setter allows later replacement.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventNpcDialogueBehaviorNextLine : Event<EventNpcDialogueBehaviorNextLine>
    {
        public NpcDialogueData NpcData { get; set; }

        public static EventNpcDialogueBehaviorNextLine Create(NpcDialogueData npcData)
        {
            EventNpcDialogueBehaviorNextLine ev = GetFromPool<EventNpcDialogueBehaviorNextLine>();
            ev.NpcData = npcData;
            return ev;
        }
    }
}
