/*
 * Maps an equipment type to its cosmetic slot. Only Hair, Body and Weapon have a slot, and every
 * other type maps to None.
 */
namespace LansaLix.Ares
{
	public static class EquipmentTypeHelper
	{
		public static readonly EnumValuesCache<EquipmentType> ValuesCache = new EnumValuesCache<EquipmentType>();

		public static CosmeticSlotType GetCosmeticSlotType(this EquipmentType equipmentType) => equipmentType switch
		{
			EquipmentType.Hair => CosmeticSlotType.Helmet, 
			EquipmentType.Body => CosmeticSlotType.Body, 
			EquipmentType.Weapon => CosmeticSlotType.Weapon, 
			_ => CosmeticSlotType.None, 
		};
	}
}
