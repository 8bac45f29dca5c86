/*
 * Pairs a bonus status effect with the stat that must be above zero for it to be offered in a
 * draft.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public struct BonusAbilityUpgradeWrapper
	{
		[SerializeField] 
		private StatusEffectData statusEffectData;
		[SerializeField, Tooltip("This bonus will only be chosen in the draft if this StatData is greater than 0 on the unit doing the drafting")]
		private StatData requiredToUnlockStatData;

		public StatusEffectData GetStatusEffectData()
		{
			return statusEffectData;
		}
		
		public StatData GetRequiredToUnlockStatData()
		{
			return requiredToUnlockStatData;
		}
	}
}
