/*
 * Menu-creatable asset holding one list of stat entries and one of status-effect entries. Both
 * lists are exposed as mutable Lists through properties and as read-only lists through the
 * IEquipmentAttributes methods.
 */
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(menuName = "Artemis/AttributeEntryListReference")]
    public sealed class AttributeEntryListReference : LansaLix.SharedDataLoader.UnityEngine.UnityAsset, IEquipmentAttributes
    {
        [SerializeField]
        private StatEntryListData statEntryList = new StatEntryListData();

        [SerializeField]
        private StatusEffectEntryListData statusEffectEntryList = new StatusEffectEntryListData();

        public List<StatEntryData> StatEntries
        {
            get
            {
                return statEntryList.StatEntries;
            }
        }

        public List<StatusEffectEntryData> StatusEffectEntries
        {
            get
            {
                return statusEffectEntryList.StatusEffectEntries;
            }
        }

        /// <summary>
        /// Returns the same List object as StatEntries, only typed as IReadOnlyList. Changes made
        /// through the mutable property show up in what this returns.
        /// </summary>
        public IReadOnlyList<StatEntryData> GetEquipmentAttributeStatEntries()
        {
            return StatEntries;
        }

        public IReadOnlyList<StatusEffectEntryData> GetEquipmentAttributeStatusEffectEntries()
        {
            return StatusEffectEntries;
        }
    }
}
