/*
 * Holds a serialized list of strings that the ScriptableObjectToGuidList attribute ties to
 * EquipmentData.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
	public sealed class EquipmentListData
	{
        [SerializeField]
        [ScriptableObjectToGuidList("Equipment", typeof(EquipmentData))]
        private List<string> equipmentEntries = new List<string>();

        /// <summary>
        /// Returns the live backing list, so a caller that adds or removes entries changes this
        /// object's data.
        /// </summary>
        public List<string> EquipmentEntries => equipmentEntries;
    }
}
