/*
 * Holds the balance numbers for boosted XP: a fixed-point match percent, an accrual amount per day
 * and its cap, a starting amount, and a switch for an always-boosted mode, all defaulting to zero
 * or off.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	public sealed class BoostedXpBalanceData : BaseData
	{
		[SerializeField]
		private Fix matchPercent = Fix.Zero;
		
		[SerializeField]
		private int accrualPerDay = 0;
		
		[SerializeField]
		private int accrualMax = 0;
		
		[SerializeField]
		private int initialAmount = 0;
		
		[SerializeField]
		private bool enableAlwaysBoostedXpMode = false;

		public Fix MatchPercent => matchPercent;
		
		public int AccrualPerDay => accrualPerDay;
		
		public int AccrualMax => accrualMax;
		
		public int InitialAmount => initialAmount;

		public bool EnableAlwaysBoostedXpMode => enableAlwaysBoostedXpMode;
	}
}
