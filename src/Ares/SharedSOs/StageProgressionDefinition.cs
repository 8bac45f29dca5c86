/*
 * Defines one stage in a progression: its GUID and localization keys, the world ID and stage GUID
 * it points to, and its stage type. It also holds player record conditions for visibility and for
 * unlocking, records to update on completion, and a mutator configuration.
 * StageMutatorConfiguration groups a fixed mutator list and a random mutator list, counts of good,
 * bad, and good-or-bad mutators, and a difficulty multiplier. Neither type applies these rules
 * itself; other code reads them.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class StageProgressionDefinition : IGuid, INameable, IDescribeable
    {
        /// <summary>
        /// Read-only in the inspector; in this code only RegenerateGuid changes it.
        /// </summary>
        [SerializeField] [ReadOnly] private string guid = string.Empty;
        [SerializeField] [Localize(false)] private string displayName = string.Empty;
        [SerializeField] [Description] [Localize(false)] private string description = string.Empty;
        /// <summary>
        /// FormerlySerializedAs makes values saved under the old field name load here.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("world")] private string worldId = string.Empty;
        /// <summary>
        /// Stores the stage asset's GUID, not a reference to the asset.
        /// </summary>
        [SerializeField] [ScriptableObjectToGuid(propertyName: "Stage", type: typeof(WorldGen.Stage))] private string stage = string.Empty;
        [SerializeField] private StageType stageType = StageType.Level;
        [SerializeField] private List<PlayerRecordCondition> visibilityConditions = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordCondition> unlockConditions = new List<PlayerRecordCondition>();
        [SerializeField] private List<PlayerRecordVariableData> completionRecords = new List<PlayerRecordVariableData>();
        [SerializeField] private StageMutatorConfiguration stageMutatorConfiguration = new StageMutatorConfiguration();

        public string Guid => this.guid;
        public string NameKey => this.displayName;
        public string DescriptionKey => this.description;

        public string WorldId => this.worldId;
        public string Stage => this.stage;
        public StageType StageType => this.stageType;
        /// <summary>
        /// A stage with no unlock conditions counts as unlocked from the start. Adding any
        /// condition makes this false, whatever that condition evaluates to.
        /// </summary>
        public bool StartsUnlocked => this.unlockConditions.Count == 0;
        /// <summary>
        /// These return the stored lists themselves, so callers can change the definition's data
        /// through them.
        /// </summary>
        public List<PlayerRecordCondition> VisibilityConditions => this.visibilityConditions;
        public List<PlayerRecordCondition> UnlockConditions => this.unlockConditions;
        public List<PlayerRecordVariableData> CompletionUpdates => this.completionRecords;
        public StageMutatorConfiguration StageMutatorConfiguration => this.stageMutatorConfiguration;

        public void RegenerateGuid()
        {
            // Replaces the GUID with a freshly created one; any stored copy of the old value will
            // no longer match this definition.
            this.guid = GuidProvider.Asset.CreateGuid(false);
        }
    }

    [Serializable]
    public sealed class StageMutatorConfiguration
    {
        [SerializeField] private StageMutatorListData fixedMutatorList;
        [SerializeField] private StageMutatorListData randomMutatorList;
        [SerializeField] private int numGoodMutators;
        [SerializeField] private int numBadMutators;
        [SerializeField] private int numGoodOrBadMutators;
        [SerializeField] private int targetDifficultyMultiplier;

        public StageMutatorListData FixedMutatorList => fixedMutatorList;
        public StageMutatorListData RandomMutatorList => randomMutatorList;
        public int NumGoodMutators => numGoodMutators;
        public int NumBadMutators => numBadMutators;
        public int NumGoodOrBadMutators => numGoodOrBadMutators;
        public int TargetDifficultyMultiplier => targetDifficultyMultiplier;
    }
}
