/*
 * Sources for a damage preview; most come as Data and State pairs, while HelperData, TrinketData
 * and StageMutator stand alone.
 */
namespace LansaLix.Ares
{
    public enum DamagePreviewType
    {
        None = 0,
        AbilityData,
        AbilityState,
        StatusEffectData,
        StatusEffectState,
        EquipmentData,
        EquipmentState,
        TotemData,
        TotemState,
        TotemAuraData,
        TotemAuraState,
        PickupData,
        PickupState,
        HelperData,
        TrinketData,
        StageMutator,
    }
}
