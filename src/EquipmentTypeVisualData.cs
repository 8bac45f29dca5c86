/*
 * Asset that maps equipment types to display name keys. GetEquipmentTypeNameKey scans the
 * serialized entries and returns the name of the first entry whose type matches, or an empty
 * string when none does.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "EquipmentTypeVisualData", menuName = "Artemis/AllGameData/EquipmentTypeVisualData")]
    public sealed class EquipmentTypeVisualData : ScriptableObject
    {
        [SerializeField]
        private List<EquipmentTypeVisualEntry> entries = new List<EquipmentTypeVisualEntry>();

        public string GetEquipmentTypeNameKey(EquipmentType equipmentType)
        {
            string equipmentTypeName = string.Empty;
            foreach (var entry in entries)
            {
                // Because of the break, later duplicate entries for the same type are ignored.
                if (entry.equipmentType == equipmentType)
                {
                    equipmentTypeName = entry.equipmentName;
                    break;
                }
            }
            return equipmentTypeName;
        }
    }

    [Serializable]
    public sealed class EquipmentTypeVisualEntry
    {
        [SerializeField]
        public EquipmentType equipmentType = EquipmentType.NONE;
        [SerializeField]
        public string equipmentName = string.Empty;
    }
}
