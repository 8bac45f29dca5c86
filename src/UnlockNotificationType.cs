/*
 * Unlock notification kinds with NONE at 0 and the rest counting up, so EquipmentData is 5 and
 * SupporterPackObtained is 6.
 */
namespace LansaLix
{
    public enum UnlockNotificationType
    {
        NONE = 0,

        // Unlocked via Quest
        CosmeticUnlocked,
        CosmeticBundleUnlocked,
        CurrencyObtained,
        SeasonPremiumPassObtained,

        EquipmentData,
        SupporterPackObtained,
    }
}
