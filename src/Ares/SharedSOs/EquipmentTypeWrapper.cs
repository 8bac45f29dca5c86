/*
 * Wraps an equipment type enum in a serializable struct; the implicit conversion lets a bare enum
 * value stand in for the wrapper.
 */
using System;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
	public struct EquipmentTypeWrapper {
		public EquipmentType equipmentType;
		
		public EquipmentTypeWrapper(EquipmentType setEquipmentType) {
			equipmentType = setEquipmentType;
		}

		public static implicit operator EquipmentTypeWrapper(EquipmentType setEquipmentType) {
			return new EquipmentTypeWrapper(setEquipmentType);
		}
	}
}
