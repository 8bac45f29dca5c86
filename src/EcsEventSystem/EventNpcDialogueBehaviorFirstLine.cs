/*
 * Carries the NpcDialogueData for the first dialogue line. Create stores it without a null check,
 * and the public setter allows it to be replaced afterward.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventNpcDialogueBehaviorFirstLine : Event<EventNpcDialogueBehaviorFirstLine>
    {
        public NpcDialogueData NpcData { get; set; }

        public static EventNpcDialogueBehaviorFirstLine Create(NpcDialogueData npcData)
        {
            EventNpcDialogueBehaviorFirstLine ev    = GetFromPool<EventNpcDialogueBehaviorFirstLine>();
            ev.NpcData                              = npcData;
            return ev;
        }
    }
}
