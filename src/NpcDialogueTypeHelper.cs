/*
 * Classifies NpcDialogueType values for the dialogue screen: text versus quest panels, quest end,
 * and NPC versus narrator styling.
 */
namespace LansaLix
{
    public static class NpcDialogueTypeHelper
    {
        public static bool IsDialogue(this NpcDialogueType npcDialogueType)
        {
            return npcDialogueType == NpcDialogueType.NpcText || npcDialogueType == NpcDialogueType.NarratorText;
        }

        /// <summary>
        /// True for both start and end quest types, in NPC and narrator style.
        /// </summary>
        public static bool IsQuest(this NpcDialogueType npcDialogueType)
        {
            return npcDialogueType == NpcDialogueType.NpcQuestStart || npcDialogueType == NpcDialogueType.NpcQuestEnd ||
                   npcDialogueType == NpcDialogueType.NarratorQuestStart || npcDialogueType == NpcDialogueType.NarratorQuestEnd;
        }

        /// <summary>
        /// Only the end types; a quest start returns false, which keeps the accept button visible.
        /// </summary>
        public static bool IsQuestComplete(this NpcDialogueType npcDialogueType)
        {
            return npcDialogueType == NpcDialogueType.NpcQuestEnd || npcDialogueType == NpcDialogueType.NarratorQuestEnd;
        }

        /// <summary>
        /// A value not listed, such as NONE, is false here and in IsNarratorStyle, so the screen
        /// falls back to narrator art for it.
        /// </summary>
        public static bool IsNpcStyle(this NpcDialogueType npcDialogueType)
        {
            return npcDialogueType == NpcDialogueType.NpcText || npcDialogueType == NpcDialogueType.NpcQuestStart || npcDialogueType == NpcDialogueType.NpcQuestEnd;
        }

        public static bool IsNarratorStyle(this NpcDialogueType npcDialogueType)
        {
            return npcDialogueType == NpcDialogueType.NarratorText || npcDialogueType == NpcDialogueType.NarratorQuestStart || npcDialogueType == NpcDialogueType.NarratorQuestEnd;
        }
    }
}
