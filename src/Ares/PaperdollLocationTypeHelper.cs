/*
 * Groups paperdoll locations into slot lists for each equipment type and converts between a
 * location and its zero-based slot index. An index is the location's position in the enum value
 * cache minus one. The first cache entry therefore has no index, and the slot count is one less
 * than the cache size. An index out of range yields NONE after an assert.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public static class PaperdollLocationTypeHelper
	{
		private static readonly EnumValuesCache<PaperdollLocationType> valuesCache = new EnumValuesCache<PaperdollLocationType>();

		/// <summary>
		/// Public so that callers can walk all seven accessory slots. It is also the list returned
		/// for EquipmentType.Accessory.
		/// </summary>
		public static readonly IReadOnlyList<PaperdollLocationType> AccessorySlots = new List<PaperdollLocationType>
		{
			PaperdollLocationType.Accessory1,
			PaperdollLocationType.Accessory2,
			PaperdollLocationType.Accessory3,
			PaperdollLocationType.Accessory4,
			PaperdollLocationType.Accessory5,
			PaperdollLocationType.Accessory6,
			PaperdollLocationType.Accessory7
		};

		private static readonly IReadOnlyList<PaperdollLocationType> worldItemSlots = new List<PaperdollLocationType>
		{
			PaperdollLocationType.WorldItem1,
			PaperdollLocationType.WorldItem2
		};

		private static readonly IReadOnlyList<PaperdollLocationType> helmetSlots = new List<PaperdollLocationType> { PaperdollLocationType.Helmet };

		private static readonly IReadOnlyList<PaperdollLocationType> bodySlots = new List<PaperdollLocationType> { PaperdollLocationType.Body };

		private static readonly IReadOnlyList<PaperdollLocationType> weaponSlots = new List<PaperdollLocationType> { PaperdollLocationType.Weapon };

		private static readonly IReadOnlyList<PaperdollLocationType> conduitSlots = new List<PaperdollLocationType> { PaperdollLocationType.Conduit };

		private static readonly IReadOnlyList<PaperdollLocationType> kwillSlots = new List<PaperdollLocationType> { PaperdollLocationType.Kwill };

		private static readonly IReadOnlyList<PaperdollLocationType> gadgetSlots = new List<PaperdollLocationType> { PaperdollLocationType.Usable };

		private static readonly IReadOnlyList<PaperdollLocationType> inspirationSlots = new List<PaperdollLocationType> { PaperdollLocationType.Inspiration };

		public static bool IsAccessorySlot(this PaperdollLocationType location) => IEnumerableUtility.Contains(AccessorySlots, location);

		public static bool IsWorldSlot(this PaperdollLocationType location) => IEnumerableUtility.Contains(worldItemSlots, location);

		/// <summary>
		/// Returns the shared lists, not copies. An equipment type that is not mapped gets an empty
		/// array.
		/// </summary>
		public static IReadOnlyList<PaperdollLocationType> ToPaperdollLocationTypes(this EquipmentType equipmentType) => equipmentType switch
		{
			EquipmentType.Hair => helmetSlots, 
			EquipmentType.Body => bodySlots, 
			EquipmentType.Weapon => weaponSlots, 
			EquipmentType.Conduit => conduitSlots, 
			EquipmentType.Accessory => AccessorySlots, 
			EquipmentType.Kwill => kwillSlots, 
			EquipmentType.Usable => gadgetSlots, 
			EquipmentType.WorldItem => worldItemSlots, 
			EquipmentType.Inspiration => inspirationSlots, 
			_ => System.Array.Empty<PaperdollLocationType>(), 
		};

		/// <summary>
		/// One cache entry is not a slot, so a cache holding N values yields N-1 slots.
		/// </summary>
		public static int GetNumSlots() => valuesCache.Count - 1;

		public static PaperdollLocationType LocationIndexToPaperdollType(this int locationIndex)
		{
			// Index 0 maps to cache position 1, which skips the first cache entry; index 2 reads
			// position 3.
			locationIndex++;
			// An index out of range is reported here and then answered with NONE instead of
			// throwing.
			Log.Assert(LogGroups.Gameplay, IEnumerableUtility.HasIndex(valuesCache, locationIndex), $"{locationIndex}");
			if (!IEnumerableUtility.HasIndex(valuesCache, locationIndex))
			{
				return PaperdollLocationType.NONE;
			}
			return valuesCache[locationIndex].value;
		}

		public static int ToLocationIndex(this PaperdollLocationType paperdollLocationType)
		{
			// Assumes each enum value equals its cache position, and the assert checks the round
			// trip. For example, value 4 gives index 3, which must map back to the same location.
			int locationIndex = (int)paperdollLocationType - 1;
			Log.Assert(LogGroups.Gameplay, LocationIndexToPaperdollType(locationIndex) == paperdollLocationType, $"{paperdollLocationType}, {locationIndex}");
			return locationIndex;
		}

		/// <summary>
		/// Only Equipment entities can go into paperdoll slots.
		/// </summary>
		public static bool DoesAcceptItemOfType(EntityType itemType) => itemType == EntityType.Equipment;
	}
}
