/*
 * Defines one stage entry in a progression: a GUID, localizable name and description keys, a world
 * ID, a stage referenced by GUID string, its StageType, lists of conditions for visibility and
 * unlocking, and player record updates tied to completion. It meets IGuid, INameable and
 * IDescribeable by returning the stored keys. The condition and update lists are handed out as the
 * live List objects, so callers can edit them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Stage = LansaLix.Ares.WorldGen.Stage;

namespace LansaLix.Ares;

[Serializable]
public sealed class StageProgressionDefinition : IGuid, INameable, IDescribeable
{
    public string Guid => guid;
    public string NameKey => displayName;
    public string DescriptionKey => description;
    public string WorldId => worldId;
    public string Stage => stage;
    public StageType StageType => stageType;
    /// <summary>
    /// A stage starts unlocked exactly when it has no unlock conditions, and adding any condition
    /// turns this to false.
    /// </summary>
    public bool StartsUnlocked => unlockConditions.Count == 0;

    public List<PlayerRecordCondition> VisibilityConditions => visibilityConditions;
    public List<PlayerRecordCondition> UnlockConditions => unlockConditions;
    public List<PlayerRecordVariableData> CompletionUpdates => completionRecords;

    public StageMutatorConfiguration StageMutatorConfiguration => stageMutatorConfiguration;

    /// <summary>
    /// Replaces the current GUID with a new one from GuidProvider.Asset, so anything that stored
    /// the old value no longer matches this entry.
    /// </summary>
    public void RegenerateGuid()
    {
        guid = GuidProvider.Asset.CreateGuid();
    }

    [ReadOnly]
    [SerializeField]
    private string guid = string.Empty;
    
    [Localize]
    [SerializeField]
    private string displayName = string.Empty;
    
    [Description]
    [Localize]
    [SerializeField]
    private string description = string.Empty;
    
    /// <summary>
    /// FormerlySerializedAs lets values saved under the old name world still load into worldId.
    /// </summary>
    [FormerlySerializedAs("world")]
    [SerializeField]
    private string worldId = string.Empty;
    
    [ScriptableObjectToGuid("Stage", typeof(Stage))]
    [SerializeField]
    private string stage = string.Empty;
    
    [SerializeField]
    private StageType stageType = StageType.Level;

    [SerializeField]
    private List<PlayerRecordCondition> visibilityConditions = new();

    [SerializeField]
    private List<PlayerRecordCondition> unlockConditions = new();
    
    [SerializeField]
    private List<PlayerRecordVariableData> completionRecords = new();

    [SerializeField]
    private StageMutatorConfiguration stageMutatorConfiguration = new();
}
