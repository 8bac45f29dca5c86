using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	/// <summary>
	/// A convenient name and group for rolling loot items during gameplay.
	/// </summary>
	[System.Serializable]
	public sealed class LootDataDefinition
	{
		/// <summary>
		/// Named group of loot entries to roll from during gameplay.
		/// </summary>
		[SerializeField]
		private List<LootData> lootItems = new List<LootData>();
	}
}
