/*
 * Dialogue kinds: plain text, quest start and quest end, each for an NPC or for a narrator.
 */
namespace LansaLix
{
    public enum NpcDialogueType
    {
        NONE = 0,
        NpcText,
        NpcQuestStart,
        NpcQuestEnd,
        NarratorText,
        NarratorQuestStart,
        NarratorQuestEnd,
    }
}
