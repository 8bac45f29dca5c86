/*
 * Serializable entry that ties a status effect to enemy levels, with a flag for additive use and a
 * scaling-model filter that defaults to Everything.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
	
	[Serializable]
	public sealed class EnemyLevelStatusEffectData {
		[SerializeField]
		private StatusEffectData statusEffectData;
		[SerializeField]
		private bool isAdditive;
		[SerializeField]
		private StageMutatorEnemyScalingModelFilter scalingFilter = StageMutatorEnemyScalingModelFilter.Everything;
		
		public StatusEffectData StatusEffectData => statusEffectData;
		public bool IsAdditive => isAdditive;
		public StageMutatorEnemyScalingModelFilter StageMutatorEnemyScalingModelFilter => scalingFilter;
	}
}
