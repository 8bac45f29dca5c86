/*
 * Kinds of quest notification, from quest updates to unlocks of abilities, equipment, classes and
 * new quests.
 */
namespace LansaLix
{
    public enum QuestNotificationType
    {
        QuestUpdated,
        AbilityUnlocked,
        EquipmentUnlocked,
        CharacterClassUnlocked,
        NewQuestsUnlocked,
    };
}
