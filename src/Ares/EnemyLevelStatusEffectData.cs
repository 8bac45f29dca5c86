/*
 * Pairs a status effect with an additive flag and a scaling-model filter, and exposes all three
 * read-only.
 */
using UnityEngine;

namespace LansaLix.Ares
{
	[System.Serializable]
	public sealed class EnemyLevelStatusEffectData
	{
		[SerializeField] private StatusEffectData statusEffectData;
		[SerializeField] private bool isAdditive;
		/// <summary>
		/// Starts as StageMutatorEnemyScalingModelFilter.Everything unless serialized data sets it.
		/// </summary>
		[SerializeField] private StageMutatorEnemyScalingModelFilter scalingFilter = StageMutatorEnemyScalingModelFilter.Everything;


		public StatusEffectData StatusEffectData => statusEffectData;

		public bool IsAdditive => isAdditive;
		public StageMutatorEnemyScalingModelFilter StageMutatorEnemyScalingModelFilter => scalingFilter;
	}
}
