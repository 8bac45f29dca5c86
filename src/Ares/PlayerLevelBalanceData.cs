/*
 * BaseData subclass that holds the maximum level and a single XP-for-level-up amount, both zero
 * until serialized data sets them.
 */
using UnityEngine;

namespace LansaLix.Ares
{
	public sealed class PlayerLevelBalanceData : BaseData
	{
		[SerializeField]
		private int maxLevel;

		[SerializeField]
		private int xpRequiredForLevelUp;

		public int GetMaxLevel()
		{
			return maxLevel;
		}

		public int GetXpRequiredForLevelUp()
		{
			return xpRequiredForLevelUp;
		}
	}
}
