/*
 * Groups the settings used at one difficulty tier of stage generation. These are a command set,
 * blight, loot filter, three combat encounter reward and spawn configurations, an interstitial
 * stage, status effects applied to enemies, extra socket content sets and an optional first-run
 * mutator. Nothing here selects an entry by tier. Tier is just a stored int that callers compare.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.WorldGen;
using UnityEngine;

namespace LansaLix.Ares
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
        /// <summary>
        /// The two lists are exposed as read-only views over the serialized lists, which default to
        /// empty rather than null.
        /// </summary>
        public IReadOnlyList<StatusEffectStackPair> StatusEffectsToApplyToEnemies => statusEffectsToApplyToEnemies;
        public IReadOnlyList<SocketContentSet> AdditionalSocketContentSets => additionalSocketContentSets;
        public StageMutatorData FirstRunMutator => firstRunMutator;
        
        [SerializeField] private int tier;
        /// <summary>
        /// Eight references here are marked AssertNotNull: stageCommandSet, blightData,
        /// lootFilterData, the three encounter reward and spawn configurations, and
        /// interstitialStage.
        /// </summary>
        [SerializeField] [AssertNotNull] private StageCommandSet stageCommandSet;
        [SerializeField] [AssertNotNull] private BlightData blightData; 
        [SerializeField] [AssertNotNull] private LootFilterData lootFilterData; 
        [SerializeField] [AssertNotNull] private CombatEncounterRewardPoolData encounterRewardPoolData;
        [SerializeField] [AssertNotNull] private CombatEncounterRewardConfigurationData encounterRewardConfigurationData;
        [SerializeField] [AssertNotNull] private CombatEncounterRandomUnitSpawnData encounterRandomUnitSpawnData;
        [SerializeField] [AssertNotNull] private Stage interstitialStage;
        [SerializeField] private List<StatusEffectStackPair> statusEffectsToApplyToEnemies = new List<StatusEffectStackPair>();
        [SerializeField] private List<SocketContentSet> additionalSocketContentSets = new List<SocketContentSet>();
        /// <summary>
        /// Unlike the asserted references, this one defaults to null and carries no assertion, so
        /// readers of FirstRunMutator must handle null.
        /// </summary>
        [SerializeField] private StageMutatorData firstRunMutator = null;
    }
}
