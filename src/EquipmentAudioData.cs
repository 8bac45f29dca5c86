/*
 * Maps equipment items to FMOD event references for equip, unequip and place sounds, keyed first
 * by equipment type and then by rarity. GetAudioEventForItem walks the serialized audioEntries for
 * the item's EquipmentType, then searches that entry's rarityEntries for the item's Rarity, and
 * picks the event for the requested AudioType. Items that are not EquipmentData, and type or
 * rarity pairs with no entry, get the fallback event for that audio type instead.
 */
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "EquipmentAudioData", menuName = "Artemis/AllGameData/EquipmentAudioData")]
    public sealed class EquipmentAudioData : ScriptableObject
    {
        public enum AudioType
        {
            Equip,
            Unequip,
            Place
        }
        /// <summary>
        /// Entries are searched in list order, and the first one matching both type and rarity
        /// wins. An entry of the right type without the right rarity does not end the search, so a
        /// later entry for the same type can still match.
        /// </summary>
        public FMODUnity.EventReference GetAudioEventForItem(IItemable item, EquipmentAudioData.AudioType audioType)
        {
            if (item is EquipmentData equipmentData)
            {
                EquipmentType equipmentType = equipmentData.EquipmentType;               
                foreach (EquipmentAudioData.EquipmentAudioEntry audioEntry in audioEntries)
                {
                    if (audioEntry.equipmentType == equipmentType)
                    {
                        RarityType itemRarity = equipmentData.Rarity;                       
                        foreach (EquipmentAudioData.EquipmentRarityAudioEntry rarityAudio in audioEntry.rarityEntries)
                        {
                            if (rarityAudio.rarity == itemRarity)
                            {                               
                                // The default arm only applies to an AudioType value outside the
                                // three named members, such as one cast from an int, and it yields
                                // the equip fallback.
                                return audioType switch
                                {
                                    EquipmentAudioData.AudioType.Equip => rarityAudio.onEquipRef,
                                    EquipmentAudioData.AudioType.Unequip => rarityAudio.onUnequipRef,
                                    EquipmentAudioData.AudioType.Place => rarityAudio.onPlaceRef,
                                    _ => fallbackOnEquipRef,
                                };
                            }
                        }
                    }
                }
            }
            // Reached for non-equipment items, for an unmatched type and for an unmatched rarity.
            // Here an AudioType value outside the named members yields the place fallback, not the
            // equip one.
            return audioType switch
            {
                EquipmentAudioData.AudioType.Equip => fallbackOnEquipRef,
                EquipmentAudioData.AudioType.Unequip => fallbackOnUnequipRef,
                EquipmentAudioData.AudioType.Place => fallbackOnPlaceRef,
                _ => fallbackOnPlaceRef,
            };
        }
        /// <summary>
        /// Authored in the inspector; an empty list means every item gets the fallbacks.
        /// </summary>
        [SerializeField]
        private List<EquipmentAudioData.EquipmentAudioEntry> audioEntries = new List<EquipmentAudioData.EquipmentAudioEntry>();
        [SerializeField]
        private FMODUnity.EventReference fallbackOnEquipRef;
        [SerializeField]
        private FMODUnity.EventReference fallbackOnUnequipRef;
        [SerializeField]
        private FMODUnity.EventReference fallbackOnPlaceRef;
        /// <summary>
        /// Groups the per-rarity sound sets under one equipment type.
        /// </summary>
        [System.Serializable]
        public sealed class EquipmentAudioEntry
        {
            [SerializeField]
            public EquipmentType equipmentType = EquipmentType.Body;
            [SerializeField]
            public List<EquipmentAudioData.EquipmentRarityAudioEntry> rarityEntries = new List<EquipmentAudioData.EquipmentRarityAudioEntry>();
            public EquipmentAudioEntry(EquipmentType setEquipmentType)
            {
                this.equipmentType = setEquipmentType;
            }
        }
        /// <summary>
        /// One rarity's equip, unequip and place events. The outer method reads it only after the
        /// type has already matched.
        /// </summary>
        [System.Serializable]
        public sealed class EquipmentRarityAudioEntry
        {
            [SerializeField]
            public RarityType rarity;
            [SerializeField]
            public FMODUnity.EventReference onEquipRef;
            [SerializeField]
            public FMODUnity.EventReference onUnequipRef;
            [SerializeField]
            public FMODUnity.EventReference onPlaceRef;
            public EquipmentRarityAudioEntry(RarityType setRarity)
            {
                this.rarity = setRarity;
            }
        }
    }
}
