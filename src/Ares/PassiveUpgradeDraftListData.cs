/*
 * Holds serialized data for one draft list of passive upgrade entries, tagged with a rarity and a
 * required character class, and exposes all three through read-only properties.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class PassiveUpgradeDraftListData : BaseData
    {
        [SerializeField]
        private RarityType rarity;
        [SerializeField]
        private CharacterClassType requiredCharacterClassType;
        [SerializeField]
        private List<PassiveUpgradeDraftEntryData> items = new List<PassiveUpgradeDraftEntryData>();

        public RarityType Rarity => rarity;
        public CharacterClassType RequiredCharacterClassType => requiredCharacterClassType;
        public IReadOnlyList<PassiveUpgradeDraftEntryData> Items => items;
    }
}
