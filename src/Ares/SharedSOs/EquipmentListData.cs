/*
 * Serializable list of equipment references stored as GUID strings; the property hands out the
 * stored list itself, not a copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
    public sealed class EquipmentListData {
		public List<string> EquipmentEntries => equipmentEntries;

		[ScriptableObjectToGuidList("Equipment", typeof(EquipmentData))]
		[SerializeField]
		private List<string> equipmentEntries = new List<string>();
	}
}
