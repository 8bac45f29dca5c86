using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
	/// <summary>
	/// Preloaded data assets that need to be available for additional use cases of the character visual info.
	///
	/// Primarily, this should be used for meta game data, that which is flavor, independent of the backing
	/// game data, that mode and animations and other such things.
	/// </summary>
	[CreateAssetMenu(fileName = "CharacterClassVisualData", menuName = "Artemis/AllGameData/CharacterClassVisualData")]
	public sealed class CharacterClassVisualData : ScriptableObject
	{
		[SerializeField]
		private List<CharacterClassData> characterClassVisualSortOrder = new();

		/// <summary>
		/// Matches on Guid only.
		/// </summary>
		public bool IsClassInVisualList (string guid)
		{
			return characterClassVisualSortOrder.Exists(x => x.Guid == guid);
		}


		/// <summary>
		/// Entries whose class is missing from the order list get index -1 and therefore sort
		/// before all listed classes. List.Sort is not stable, so the relative order among equal
		/// indexes is not kept.
		/// </summary>
		public void SortClassEntries(List<ClassSelectButtonEntry> entries)
		{
			entries.Sort((a, b) =>
			{
				string aGuid = a.characterClassData.Guid;
				string bGuid = b.characterClassData.Guid;
				
				int indexA = IEnumerableUtility.IndexOf(characterClassVisualSortOrder, (e) => e.Guid == aGuid);
				int indexB = IEnumerableUtility.IndexOf(characterClassVisualSortOrder, (e) => e.Guid == bGuid);
				return indexA.CompareTo(indexB);
			});
		}
	}
}
