/*
 * Data for swapping content in a stage. A unit swap pair names one enemy to replace and a list of
 * replacement enemies, each with a count, and all enemies are referenced by GUID strings. An
 * interactable swap pairs an original interactable asset with the one that takes its place. Both
 * pair types offer an IsValid check on what was filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class StageMutatorUnitSwapDataPair
    {
        [ScriptableObjectToGuid("Enemy To Replace", typeof(UnitData))][AssertNotNull] [SerializeField] private string enemyToReplaceDataId;
        [SerializeField][AssertNotNull] private List<StageMutatorUnitSwapData> replacementEnemies = new List<StageMutatorUnitSwapData>();

        /// <summary>
        /// Valid only when the replaced enemy ID is set and every replacement has a non-empty ID.
        /// An empty replacement list still passes, because Any over no items is false.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(enemyToReplaceDataId) &&
                               // Make sure all replacement ids are valid
                               !replacementEnemies.Any(c => string.IsNullOrEmpty(c.ReplacementEnemyDataId));

        public string EnemyToReplaceDataId => enemyToReplaceDataId;
        public IReadOnlyList<StageMutatorUnitSwapData> ReplacementEnemies => replacementEnemies;
    }

    [Serializable]
    public class StageMutatorUnitSwapData
    {
        /// <summary>
        /// Starts empty, so a new entry makes its owning pair read as invalid until an enemy is
        /// chosen.
        /// </summary>
        [ScriptableObjectToGuid("Replacement Enemy", typeof(UnitData))] [SerializeField] [AssertNotNull] private string replacementEnemyDataId = string.Empty;
        [SerializeField] private int enemyCount;

        public string ReplacementEnemyDataId => replacementEnemyDataId;
        public int EnemyCount => enemyCount;
    }

    [Serializable]
    public class StageMutatorInteractableSwapData
    {
        [SerializeField] private InteractableData originalInteractableData;
        [SerializeField] private InteractableData swappedInteractableData;

        /// <summary>
        /// Requires both interactables to be assigned.
        /// </summary>
        public bool IsValid => originalInteractableData != null && swappedInteractableData != null;
        public InteractableData OriginalInteractableData => originalInteractableData;
        public InteractableData SwappedInteractableData => swappedInteractableData;
    }
}
