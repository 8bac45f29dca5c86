/*
 * Stores Unity-serialized settings for a set of passive upgrade entries: a rarity, a required
 * character class and the entry list, each exposed through a read-only property.
 */
namespace LansaLix.Ares.SharedSOs
{
    public sealed class PassiveUpgradeDraftListData : BaseData
    {
        [UnityEngine.SerializeField]
        RarityType rarity;
        public RarityType Rarity => this.rarity;

        [UnityEngine.SerializeField]
        CharacterClassType requiredCharacterClassType;
        public CharacterClassType RequiredCharacterClassType => this.requiredCharacterClassType;

        [UnityEngine.SerializeField]
        System.Collections.Generic.List<PassiveUpgradeDraftEntryData> items = new System.Collections.Generic.List<PassiveUpgradeDraftEntryData>();
        /// <summary>
        /// Returns the serialized list itself, not a copy, typed as IReadOnlyList so callers cannot
        /// add or remove entries through this property.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<PassiveUpgradeDraftEntryData> Items => this.items;
    }
}
