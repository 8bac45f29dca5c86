/*
 * Lists the playable character classes, finds the data asset for a class and turns a class into a
 * 16-bit flag. The static constructor fills the class list once from the enum value cache and
 * skips the zero value and NoSelection, which the lookup and ToFlag also treat as no class.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
	public static class CharacterClassTypeHelper
	{
		private static readonly EnumValuesCache<CharacterClassType> valuesCache = new EnumValuesCache<CharacterClassType>();

		private static readonly List<CharacterClassType> allCharacterClasses = new List<CharacterClassType>();

		public static IReadOnlyList<CharacterClassType> AllCharacterClasses => allCharacterClasses;

		/// <summary>
		/// Searches the library's CharacterClassData list in order and takes the first entry whose
		/// ClassType matches. When nothing matches it returns false with a null value.
		/// </summary>
		public static bool TryGetCharacterClassData(CharacterClassType characterClassType, AssetLibrary assetLibrary, out CharacterClassData value)
		{
			bool result = false;
			value = null;
			switch (characterClassType)
			{
			case CharacterClassType.NONE:
			case CharacterClassType.NoSelection:
				break;
			default:
			{
				foreach (CharacterClassData dataList in assetLibrary.GetDataList<CharacterClassData>())
				{
					if (dataList.ClassType == characterClassType)
					{
						value = dataList;
						result = true;
						break;
					}
				}
				break;
			}
			}
			return result;
		}

		static CharacterClassTypeHelper()
		{
			foreach (EnumValuesCache<CharacterClassType>.Elem<CharacterClassType> entry in valuesCache)
			{
				if (entry.value != 0 && entry.value != CharacterClassType.NoSelection)
				{
					allCharacterClasses.Add(entry.value);
				}
			}
		}

		public static ushort ToFlag(this CharacterClassType characterClassType)
		{
			if (characterClassType == CharacterClassType.NONE || characterClassType == CharacterClassType.NoSelection)
			{
				return 0;
			}
			// Subtraction binds tighter than the shift, so this reads 1 << ((int)type - 1). Class
			// value 1 gives 0x1 and class value 3 gives 0x4.
			int bitFlag = 1 << (int)characterClassType - 1;
			ushort shortBitFlag = (ushort)bitFlag;
			// Class values above 16 shift past the 16 bits of a ushort. For example, 17 gives
			// 65536, which casts to 0, and this assert reports the mismatch.
			Log.Assert(LogGroups.Gameplay, shortBitFlag == bitFlag, "We failed to represent the character class as short bit flag");
			return shortBitFlag;
		}
	}
}
