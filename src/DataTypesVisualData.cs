/*
 * Asset holding the localization keys for the display names of abilities, plain items and two
 * kinds of loot pack, read through plain getters.
 */
using UnityEngine;

namespace LansaLix {

[CreateAssetMenu( fileName = "DataTypesVisualData", menuName = "Artemis/AllGameData/DataTypesVisualData" )]
public sealed class DataTypesVisualData : ScriptableObject
{
    [Header( "Use singular tense for these fields" )]
    [SerializeField, Localize]
    private string abilityKey = string.Empty;

    [SerializeField, Localize]
    private string plainItemKey = string.Empty;

    /// <summary>
    /// Unlike the two fields above, these two keys lack the Localize attribute.
    /// </summary>
    [SerializeField]
    private string questRewardLootPackKey = string.Empty;

    [SerializeField]
    private string playerRecordLootPackKey = string.Empty;

    public string GetAbilityNameKey() => abilityKey;
    public string GetPlainItemNameKey() => plainItemKey;
    public string GetQuestRewardLootPackNameKey() => questRewardLootPackKey;
    public string GetPlayerRecordLootPackNameKey() => playerRecordLootPackKey;
}

}
