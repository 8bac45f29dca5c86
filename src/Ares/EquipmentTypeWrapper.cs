/*
 * Wraps a single EquipmentType in a serializable struct, and its implicit conversion lets an
 * EquipmentType be passed wherever the wrapper is expected.
 */
using System;

namespace LansaLix.Ares
{
	[Serializable]
	public struct EquipmentTypeWrapper
	{
		public EquipmentType equipmentType;

		public EquipmentTypeWrapper(EquipmentType setEquipmentType)
		{
			equipmentType = setEquipmentType;
		}

		/// <summary>
		/// Builds a fresh wrapper through the constructor on each conversion.
		/// </summary>
		public static implicit operator EquipmentTypeWrapper(EquipmentType setEquipmentType)
		{
			return new EquipmentTypeWrapper(setEquipmentType);
		}
	}
}
