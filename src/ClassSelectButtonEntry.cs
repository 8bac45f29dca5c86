/*
 * Holds per-button data for the class selection screen. Class data and the unlock and quest flags
 * are fixed at construction. Only IsSelected can change later, and ClassButtonUI.Set reads it to
 * choose the sprite.
 */
using LansaLix.Ares.SharedSOs;

#nullable enable

namespace LansaLix
{
    public sealed class ClassSelectButtonEntry
    {
        public readonly CharacterClassData characterClassData;
        public bool IsUnlocked { get; private set; }
        public bool IsSelected { get; set; }
        public bool IsQuestAvailable { get; private set; }

        public ClassSelectButtonEntry(CharacterClassData setCharacterClassData, bool setIsUnlocked,
            bool setIsSelected, bool setIsQuestAvailable)
        {
            characterClassData = setCharacterClassData;
            IsUnlocked = setIsUnlocked;
            IsSelected = setIsSelected;
            IsQuestAvailable = setIsQuestAvailable;
        }
    }
}
