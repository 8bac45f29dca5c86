using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Meant to be lootitem, but also listable and with filters
    /// </summary>
    [System.Serializable]
	public class LootListFilterPair
	{
		[SerializeField]
		private LootListData lootList;
		[SerializeField]
		private LootFilterType lootFilter;

		public LootListData LootList => lootList;
		public LootFilterType LootFilter => lootFilter;
	}
}
