/*
 * Notification kinds with explicit values 0 to 11; entries 1 to 6 fall in the old group and 7 to
 * 11 in the new one.
 */
namespace LansaLix
{
    public enum NotificationType
    {
        NONE = 0,
        // Old notifications
        LevelUp = 1,
        Victory = 2,
        ObjectiveComplete = 3,
        QuestComplete = 4,
        Toast = 5,
        ToastCount = 6,
        // New notifications
        NewQuests = 7,
        AbilityUnlocked = 8,
        CharacterClassUnlocked = 9,
        VestigeUnlocked = 10,
        EquipmentUnlocked = 11,
    }
}
