/*
 * Lists the kinds of payload a hover UI event can carry, so readers switch on it to pick the data
 * to read. None comes first, so it has the value 0 and is the enum's default.
 */
namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// Which payload an EventHoverUI carries.
    /// </summary>
    public enum HoverItemType
    {
        None,
        ItemData,
        AbilityState,
        AbilityData,
        CharacterClassData,
        TrinketData,
        StatusEffectState,
        StatusEffectData,
        TotemAuraState,
        CosmeticData,
        StatData,
        GenericText,
        HelperDatas,
        ValueType,
        VillainAndDifficultyTierData,
        StageMutatorData,
        SeaBreachEventChoice,
        VestigeSetState,
    }
}
