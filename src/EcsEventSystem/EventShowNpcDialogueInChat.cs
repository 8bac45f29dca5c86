/*
 * Pooled event pairing an NpcDialogueData with a dialogue line string; Create sets both, and
 * DialogueLine is an empty string on any instance never set up by Create.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventShowNpcDialogueInChat : Event<EventShowNpcDialogueInChat>
    {
        public NpcDialogueData NpcDialogueData { get; private set; }
        public string DialogueLine { get; private set; } = string.Empty;

        public static EventShowNpcDialogueInChat Create(NpcDialogueData setNpcDialogueData, string setDialogueLine)
        {
            EventShowNpcDialogueInChat e = GetFromPool<EventShowNpcDialogueInChat>();
            e.NpcDialogueData = setNpcDialogueData;
            e.DialogueLine = setDialogueLine;
            return e;
        }
    }
}
