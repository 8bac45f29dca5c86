/*
 * Pairs one loot entry with a ticket count, which defaults to one, and reads both through plain
 * getters.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
	public sealed class LootTicketData
	{
		[SerializeField]
		private LootData lootData;

		[SerializeField]
		private int tickets = 1;

		public LootData GetLootData()
		{
			return lootData;
		}

		public int GetTickets()
		{
			return tickets;
		}
	}
}
