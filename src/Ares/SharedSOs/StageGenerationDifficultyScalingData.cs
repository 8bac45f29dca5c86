/*
 * Bundles the stage generation settings for one tier: command set, blight, loot filter, encounter
 * reward pool and configuration, random unit spawns, interstitial stage, enemy status effects,
 * extra socket content sets and an optional first-run mutator. RunConfigurationData picks an
 * instance by Tier, falls back to its default instance, and compares InterstitialStage Guids to
 * detect interstitial stages.
 */
using LansaLix.Ares.SharedSOs.WorldGen;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.SharedSOs
{
	[Serializable]
	public sealed class StageGenerationDifficultyScalingData
	{
		public int Tier => tier;

		public StageCommandSet StageCommandSet => stageCommandSet;

		public BlightData BlightData => blightData;

		public LootFilterData LootFilterData => lootFilterData;

		public CombatEncounterRewardPoolData EncounterRewardPoolData => encounterRewardPoolData;

		public CombatEncounterRewardConfigurationData EncounterRewardConfigurationData => encounterRewardConfigurationData;

		public CombatEncounterRandomUnitSpawnData EncounterRandomUnitSpawnData => encounterRandomUnitSpawnData;

		public Stage InterstitialStage => interstitialStage;

		public IReadOnlyList<StatusEffectStackPair> StatusEffectsToApplyToEnemies => statusEffectsToApplyToEnemies;

		public IReadOnlyList<SocketContentSet> AdditionalSocketContentSets => additionalSocketContentSets;

		public StageMutatorData FirstRunMutator => firstRunMutator;

		/// <summary>
		/// Lookup key for RunConfigurationData; when two list entries share a tier, the earlier one
		/// hides the later.
		/// </summary>
		[SerializeField]
		private int tier;

		[SerializeField]
		[AssertNotNull]
		private StageCommandSet stageCommandSet;

		[SerializeField]
		[AssertNotNull]
		private BlightData blightData;

		[SerializeField]
		[AssertNotNull]
		private LootFilterData lootFilterData;

		[SerializeField]
		[AssertNotNull]
		private CombatEncounterRewardPoolData encounterRewardPoolData;

		[AssertNotNull]
		[SerializeField]
		private CombatEncounterRewardConfigurationData encounterRewardConfigurationData;

		[SerializeField]
		[AssertNotNull]
		private CombatEncounterRandomUnitSpawnData encounterRandomUnitSpawnData;

		/// <summary>
		/// Must be assigned, because RunConfigurationData.IsStageInterstitialStage reads this
		/// stage's Guid on every entry.
		/// </summary>
		[AssertNotNull]
		[SerializeField]
		private Stage interstitialStage;

		[SerializeField]
		private List<StatusEffectStackPair> statusEffectsToApplyToEnemies = new List<StatusEffectStackPair>();

		[SerializeField]
		private List<SocketContentSet> additionalSocketContentSets = new List<SocketContentSet>();

		/// <summary>
		/// Unlike most references here it is not marked AssertNotNull, so it may be left empty.
		/// </summary>
		[SerializeField]
		private StageMutatorData firstRunMutator;
	}
}
