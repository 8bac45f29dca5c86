/*
 * Describes one stage mutator: an optional status effect, a list of equipment with a flag forcing
 * it not to drop, the team it targets, and an enemy scaling filter. It also holds lists of
 * interactable swaps and unit swaps. All of these are set in the inspector and exposed read-only.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class StageMutatorDataElement
    {
        [SerializeField] private StatusEffectData statusEffectData;
        [SerializeField] private bool forceEquipmentCannotDrop;
        [SerializeField] private List<EquipmentData> equipmentData = new List<EquipmentData>();
        /// <summary>
        /// When not changed in the inspector, the mutator targets the enemy team.
        /// </summary>
        [SerializeField] private Team team = Ares.Team.Enemy;
        /// <summary>
        /// Starts at the Everything value of the filter.
        /// </summary>
        [SerializeField] private StageMutatorEnemyScalingModelFilter enemyScalingFilter = StageMutatorEnemyScalingModelFilter.Everything;
        /// <summary>
        /// The swap entry types carry their own IsValid checks, so callers can skip incomplete
        /// entries.
        /// </summary>
        [SerializeField] private List<StageMutatorInteractableSwapData> interactableSwapData = new List<StageMutatorInteractableSwapData>();
        [SerializeField] private List<StageMutatorUnitSwapDataPair> unitSwapData = new List<StageMutatorUnitSwapDataPair>();

        public StatusEffectData StatusEffectData => statusEffectData;
        public bool ForceEquipmentCannotDrop => forceEquipmentCannotDrop;
        public IReadOnlyList<EquipmentData> EquipmentData => equipmentData;
        public Team Team => team;
        public StageMutatorEnemyScalingModelFilter EnemyScalingFilter => enemyScalingFilter;
        public IReadOnlyList<StageMutatorInteractableSwapData> InteractableSwapData => interactableSwapData;
        public IReadOnlyList<StageMutatorUnitSwapDataPair> UnitSwapData => unitSwapData;
    }
}
