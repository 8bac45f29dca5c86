/*
 * Serializable pair that links an equipment type to the ability slot index reserved for it, read
 * through properties.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
    [Serializable]
    public sealed class EquipmentTypeToReservedAbilitySlotIndexMapEntry
    {
        [SerializeField]
        private EquipmentType equipmentType;
        [SerializeField]
        private int reservedAbilitySlotIndex;
        
        public EquipmentType EquipmentType => equipmentType;
        public int ReservedAbilitySlotIndex => reservedAbilitySlotIndex;
    }
}
