/*
 * Holds the health orb spawn settings: the pickup to spawn, three spawn chances tied to different
 * enemy events, a spawn distance range and a cap on live orbs. Each getter returns its value
 * unchanged. The chances are converted to Fix, and the range bounds are read from the Range
 * object. Nothing here rolls the chances or enforces the cap.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public sealed class HealthOrbData
	{
		[SerializeField]
		private PickupData healthOrbPickupData;

		[SerializeField]
		[Tooltip("The chance of spawning a health orb when an enemy is hit")]
		private FixWrapper chanceOnEnemyHit = new FixWrapper(Fix.Ratio(5, 1));

		[SerializeField]
		[Tooltip("The chance of spawning a health orb when an enemy is killed")]
		private FixWrapper chanceOnEnemyKilled = new FixWrapper(Fix.Ratio(20, 1));

		[SerializeField]
		[Tooltip("The chance of spawning a health orb when an enemy takes damage at trigger point")]
		private FixWrapper chanceOnEnemyTriggerPoint = new FixWrapper(Fix.Ratio(50, 1));

		[SerializeField]
		[Tooltip("The range to spawn the health orb")]
		private Range spawnRange = new Range(1, 5);

		[SerializeField]
		[Tooltip("This is the max number of health orbs that can be spawned in a single encounter at once")]
		private int maxHealthOrbs = 5;

		public PickupData GetPickupData()
		{
			return healthOrbPickupData;
		}

		public Fix GetChanceOnEnemyHit()
		{
			return chanceOnEnemyHit.ToFix();
		}

		public Fix GetChanceOnEnemyKilled()
		{
			return chanceOnEnemyKilled.ToFix();
		}

		public Fix GetChanceOnEnemyTriggerPoint()
		{
			return chanceOnEnemyTriggerPoint.ToFix();
		}

		public Fix GetMinRange()
		{
			return spawnRange.GetMinRange();
		}

		public Fix GetMaxRange()
		{
			return spawnRange.GetMaxRange();
		}

		public int GetMaxHealthOrbs()
		{
			return maxHealthOrbs;
		}
	}
}
