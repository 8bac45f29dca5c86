/*
 * Maps equipment types to reserved ability slot indices through a serialized list of entries.
 * Every query scans that list in order. TryGet returns the slot of the first entry whose type
 * matches. IsSlotReserved checks whether any entry names a given index.
 * GetReservedAbilitySlotCount reports the number of entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    public sealed class EquipmentTypeToReservedAbilitySlotIndexMapEntry
    {
        [SerializeField] private EquipmentType equipmentType;
        [SerializeField] private int reservedAbilitySlotIndex;

        public EquipmentType EquipmentType => equipmentType;
        public int ReservedAbilitySlotIndex => reservedAbilitySlotIndex;
    }

    [System.Serializable]
    public sealed class EquipmentTypeToReservedAbilitySlotIndexMapData
	{
        [SerializeField] private List<EquipmentTypeToReservedAbilitySlotIndexMapEntry> mapEntries = new List<EquipmentTypeToReservedAbilitySlotIndexMapEntry>();

        /// <summary>
        /// Stops at the first matching entry, so a later duplicate of the same type is ignored. On
        /// a miss it returns false and sets the out value to -1; an empty list, for example, gives
        /// false and -1.
        /// </summary>
        public bool TryGet(EquipmentType equipmentTypeKey, out int reservedAbilitySlotIndex)
        {
            bool outFound = false;
            reservedAbilitySlotIndex = -1;

            foreach (var entry in mapEntries)
            {
                if (entry.EquipmentType == equipmentTypeKey)
                {
                    reservedAbilitySlotIndex = entry.ReservedAbilitySlotIndex;
                    outFound = true;
                    break;
                }
            }

            return outFound;
        }

        /// <summary>
        /// Counts entries, not distinct indices, so two entries that name slot 2 count as two.
        /// </summary>
        public int GetReservedAbilitySlotCount()
        {
            return mapEntries.Count;
        }

        /// <summary>
        /// Returns true as soon as any entry has this index, whatever its equipment type; an empty
        /// list reports every index as unreserved.
        /// </summary>
        public bool IsSlotReserved(int slotIndex)
        {
            bool outIsReserved = false;

            foreach (var entry in mapEntries)
            {
                if (entry.ReservedAbilitySlotIndex == slotIndex)
                {
                    outIsReserved = true;
                    break;
                }
            }

            return outIsReserved;
        }
    }
}
