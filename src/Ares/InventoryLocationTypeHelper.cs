/*
 * Gives each inventory location its slot capacity, a readable name for a slot index, and whether
 * it accepts a given entity type. Paperdoll locations hand all three questions to
 * PaperdollLocationTypeHelper.
 */
namespace LansaLix.Ares
{
	public static class InventoryLocationTypeHelper
	{
		public const int MaxNumBagSlots = 300;

		public const int MaxNumBankSlots = 100;

		public const int MaxNumOverflowSlots = 20;

		public const int MaxInnateSlots = 5;

		public static readonly EnumValuesCache<InventoryLocationType> valuesCache = new EnumValuesCache<InventoryLocationType>();

		public static bool IsActiveEquipmentLocation(this InventoryLocationType inventoryLocationType) => inventoryLocationType == InventoryLocationType.Paperdoll;

		public static int GetMaxNumSlots(this InventoryLocationType inventoryLocationType)
		{
			// Locations not listed here get 0, and the assert below reports that for any location
			// except None.
			int maxNumSlots = inventoryLocationType switch
			{
				InventoryLocationType.Bag => MaxNumBagSlots, 
				InventoryLocationType.Paperdoll => PaperdollLocationTypeHelper.GetNumSlots(), 
				InventoryLocationType.Bank => MaxNumBankSlots, 
				InventoryLocationType.Overflow => MaxNumOverflowSlots, 
				InventoryLocationType.Innate => MaxInnateSlots, 
				_ => 0, 
			};
			Log.Assert(LogGroups.Gameplay, maxNumSlots > 0 || inventoryLocationType == InventoryLocationType.None, $"{inventoryLocationType} {maxNumSlots}");
			return maxNumSlots;
		}

		/// <summary>
		/// A paperdoll index is shown as its location name from LocationIndexToPaperdollType. Any
		/// other location shows the raw number.
		/// </summary>
		public static string GetLocationIndexDebugName(this InventoryLocationType inventoryLocationType, int locationIndex)
		{
			if (inventoryLocationType == InventoryLocationType.Paperdoll)
			{
				return locationIndex.LocationIndexToPaperdollType().ToString();
			}
			return locationIndex.ToString();
		}

		/// <summary>
		/// Every location except None and Paperdoll accepts any item type, and Paperdoll accepts
		/// only Equipment.
		/// </summary>
		public static bool DoesAcceptItemOfType(this InventoryLocationType inventoryLocationType, EntityType itemType) => inventoryLocationType switch
		{
			InventoryLocationType.None => false, 
			InventoryLocationType.Paperdoll => PaperdollLocationTypeHelper.DoesAcceptItemOfType(itemType), 
			_ => true, 
		};
	}
}
