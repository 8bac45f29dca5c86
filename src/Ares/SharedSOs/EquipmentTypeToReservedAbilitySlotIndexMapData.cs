using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	
    [Serializable]
    public sealed class EquipmentTypeToReservedAbilitySlotIndexMapData
    {
        [SerializeField]
        private List<EquipmentTypeToReservedAbilitySlotIndexMapEntry> mapEntries = new List<EquipmentTypeToReservedAbilitySlotIndexMapEntry>();

        /// <summary>
        /// Returns the first entry for the type; on a miss the index is -1 and the result is false.
        /// </summary>
        public bool TryGet(EquipmentType equipmentTypeKey, out int reservedAbilitySlotIndex) {
            bool success = false;
            reservedAbilitySlotIndex = -1;

            foreach (EquipmentTypeToReservedAbilitySlotIndexMapEntry mapEntry in mapEntries) {
                if (mapEntry.EquipmentType == equipmentTypeKey) {
                    reservedAbilitySlotIndex = mapEntry.ReservedAbilitySlotIndex;
                    success = true;
                    break;
                }
            }

            return success;
        }
        
        /// <summary>
        /// Counts entries, so duplicate types or indices are each counted again.
        /// </summary>
        public int GetReservedAbilitySlotCount() {
	        return mapEntries.Count;
        }
        
        /// <summary>
        /// Normally this method would be to see if a certain equipment type has a reserved slot with this index, but
        /// it can also be used to simply see if the ability slot is reserved by anything
        /// </summary>
        public bool IsSlotReserved(int slotIndex) {
            // Matches any entry with this index regardless of equipment type.
            bool success = false;

            foreach (EquipmentTypeToReservedAbilitySlotIndexMapEntry mapEntry in mapEntries) {
                if (mapEntry.ReservedAbilitySlotIndex == slotIndex) {
                    success = true;
                    break;
                }
            }

            return success;
        }
    }
}
