/*
 * Serializable value that pairs a status effect offered as a bonus upgrade with the stat that
 * gates it; both fields are read through getter methods, not set from code.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
	[Serializable]
	public struct BonusAbilityUpgradeWrapper {
		[SerializeField]
		private StatusEffectData statusEffectData;
		[Tooltip("This bonus will only be chosen in the draft if this StatData is greater than 0 on the unit doing the drafting")]
		[SerializeField]
		private StatData requiredToUnlockStatData;
		
		public StatusEffectData    GetStatusEffectData() => statusEffectData;
		public StatData            GetRequiredToUnlockStatData() => requiredToUnlockStatData;
	}
}
