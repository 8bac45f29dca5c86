/*
 * Defines the Stage asset and the small data assets it refers to for world generation. Stage holds
 * chunks, chunk sets, socket content, encounter sets, objectives, commands, art addresses, audio,
 * mutators and player record lists, and exposes them through getters. Its only real logic filters
 * combat encounters by tier, layer and rank through lazy iterators. StageVisualProgressionData,
 * StageCommandSet and GameplayTagChoices each do a linear lookup by tier, tag or choice index, in
 * which the first match wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
    /// <summary>
    /// This attribute lets designers create Stage assets from the editor's Create menu under the
    /// given path.
    /// </summary>
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage")]
    public sealed class Stage : BaseData, INameable, IDescribeable
    {
        [SerializeField] [Localize(false)] private string stageName = String.Empty;
        [SerializeField] [Localize(false), Description] private string description = String.Empty;
        [SerializeField] private Chunk _lightingChunk;
        [SerializeField] private Chunk _bridgeEWChunk;
        [SerializeField] private Chunk _bridgeNSChunk;
        [SerializeField] private List<ChunkSet> _chunkSets = new List<ChunkSet>();
        [SerializeField] private ChunkSet _spawnChunkSet;
        [SerializeField] private ChunkSet _endChunkSet;
        [SerializeField] private Chunk _postBossChunk;
        [SerializeField] private List<SocketContentSet> _socketContentSets = new List<SocketContentSet>();
        [SerializeField] private List<CombatEncounterSet> _combatEncounterSets = new List<CombatEncounterSet>();
        [SerializeField] private StageObjectiveSet _objectiveSet = default;
        [SerializeField] private InteractableData _interactableToSpawnOnVictory = default;
        [SerializeField] private StageCommandSet _stageCommandSet = default;
        [SerializeField] private StageVisualProgressionData _visualProgressionData = default;
        [SerializeField] private BiomeType _biomeType = default;
        [SerializeField] private bool _isVillainStage;
        /// <summary>
        /// Values saved under the old name _isDebugStage still load into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_isDebugStage")] private bool _isArtEvaluationStage;
        [SerializeField] private SocketContent _debugSocketContent;
        [SerializeField] private bool _isExemptFromUnitTests;
        [SerializeField] private bool _disableChallengeTypeMatchingForTesting;
        [SerializeField] private AssetReferenceSprite _assetAddressBgArt = default;
        [SerializeField] private AssetReferenceSprite _assetAddressBgArtLoss = default;
        [SerializeField] private AssetReferenceSprite _assetAddressBanner = default;
        [SerializeField] private StageAudioData _stageAudioData;
        [SerializeField] private StageMutatorListData _stageSpecificMutators;

        public string NameKey => stageName;
        public string DescriptionKey => description;

        public Chunk LightingChunk => _lightingChunk;
        public Chunk BridgeEWChunk => _bridgeEWChunk;
        public Chunk BridgeNSChunk => _bridgeNSChunk;
        public List<ChunkSet> ChunkSets => _chunkSets;
        public ChunkSet SpawnChunkSet => _spawnChunkSet;
        public ChunkSet EndChunkSet => _endChunkSet;
        public Chunk PostBossChunk => _postBossChunk;
        public List<SocketContentSet> SocketContentSets => _socketContentSets;
        public List<CombatEncounterSet> CombatEncounterSets => _combatEncounterSets;
        public StageObjectiveSet ObjectiveSet => _objectiveSet;
        public InteractableData InteractableToSpawnOnVictory => _interactableToSpawnOnVictory;
        public StageCommandSet StageCommandSet => _stageCommandSet;
        public StageVisualProgressionData VisualProgressionData => _visualProgressionData;
        public BiomeType BiomeType => _biomeType;
        public bool IsVillainStage => _isVillainStage;
        public bool IsArtEvaluationStage => _isArtEvaluationStage;
        public SocketContent DebugSocketContent => _debugSocketContent;
        public bool IsExemptFromUnitTests => _isExemptFromUnitTests;
        public bool DisableChallengeTypeMatchingForTesting => _disableChallengeTypeMatchingForTesting;
        /// <summary>
        /// If no reference is set or its RuntimeKey is not a string, the result is an empty string,
        /// so callers never get null here.
        /// </summary>
        public string AssetAddressBgArt => (_assetAddressBgArt?.RuntimeKey as string) ?? string.Empty;
        public string AssetAddressBgArtLoss => (_assetAddressBgArtLoss?.RuntimeKey as string) ?? string.Empty;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordUpdatesOnEntry => _playerRecordUpdatesOnEntry;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToResetOnEntry => _playerRecordsToResetOnEntry;
        public string AssetAddressBanner => (_assetAddressBanner?.RuntimeKey as string) ?? string.Empty;
        public StageAudioData StageAudioData => _stageAudioData;
        public StageMutatorListData StageSpecificMutators => _stageSpecificMutators;
        
        /// <summary>
        /// The two record lists are exposed only as IReadOnlyList through the properties above.
        /// </summary>
        [SerializeField] private List<PlayerRecordVariableData> _playerRecordUpdatesOnEntry = new List<PlayerRecordVariableData>();
        [SerializeField] private List<PlayerRecordVariableData> _playerRecordsToResetOnEntry = new List<PlayerRecordVariableData>();

        /// <summary>
        /// Returns the encounters from the weighted matches in the same order. Nothing runs until
        /// the result is enumerated, and each enumeration walks the sets again.
        /// </summary>
        public IEnumerable<CombatEncounter> GetCombatEncountersMatchingTierAndLayerAndRank(int tier, int layer, int rank)
        {
            foreach (var combatEncounterWithWeight in GetCombatEncountersWithWeightMatchingTierAndLayerAndRank(tier, layer, rank))
            {
                yield return combatEncounterWithWeight.CombatEncounter;
            }
        }

        /// <summary>
        /// Walks the sets, then the lists, then the encounters, in stored order. An encounter that
        /// appears in two matching lists is yielded twice.
        /// </summary>
        public IEnumerable<CombatEncounterWithWeight> GetCombatEncountersWithWeightMatchingTierAndLayerAndRank(int tier, int layer, int rank)
        {
            foreach (CombatEncounterSet encounterSet in _combatEncounterSets)
            {
                foreach (CombatEncounterList encounterList in encounterSet.CombatEncounterLists)
                {
                    // A list tier of -1 matches any tier, and both layer bounds are inclusive. For
                    // example, a list with Tier -1, Min 2 and Max 4 matches layer 4 but not layer
                    // 5.
                    if ((encounterList.Tier == -1 || encounterList.Tier == tier) &&
                        (encounterList.MinLayerInclusive <= layer && encounterList.MaxLayerInclusive >= layer))
                    {
                        foreach (CombatEncounterWithWeight encounter in encounterList.CombatEncounters)
                        {
                            // Because && binds tighter than ||, this reads as "rank filter off, or
                            // rank inside the inclusive range".
                            if (false == encounter.FilterByRank || // Ignore rank
                                encounter.MinRankInclusive <= rank && encounter.MaxRankInclusive >= rank)
                            {
                                yield return encounter;
                            }
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            // The name is combined with the Guid inherited from BaseData.
            return $"Stage:{stageName}-{Guid}";
        }
    }

    public sealed class StageObjective : BaseData
    {
        [SerializeField] private string title = String.Empty;
        [SerializeField] private List<StageSubObjective> subObjectives = new List<StageSubObjective>();

        public string Title => title;
        public List<StageSubObjective> SubObjectives => subObjectives;
    }

    public sealed class StageObjectiveSet : BaseData
    {
        /// <summary>
        /// Objectives are stored as strings, and the attribute names StageObjective as the type
        /// they refer to.
        /// </summary>
        [ScriptableObjectToGuidList("Stage Objectives", typeof(StageObjective))]
        [SerializeField] private List<string> stageObjectives = new List<string>();

        public IReadOnlyList<string> StageObjectives => stageObjectives;
    }
    
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage Visual Progression Data")]
    public class StageVisualProgressionData : BaseData
    {
        [SerializeField] private List<StageVisualProgressionDataEntry> entries = new List<StageVisualProgressionDataEntry>();

        /// <summary>
        /// Returns the first entry whose tier equals the given one, so with duplicate tiers the
        /// later entries are never returned.
        /// </summary>
        public bool TryGetEntryForVisualTier(int visualTier, out StageVisualProgressionDataEntry result)
        {
            result = null;
            foreach (var entry in entries)
            {
                if (entry.VisualTier == visualTier)
                {
                    result = entry;
                    break;
                }
            }
            // The result stays null unless an entry was found, so the return value and the out
            // value always agree.
            return result != null;
        }
    }

    [Serializable]
    public class StageVisualProgressionDataEntry
    {
        [SerializeField] private int visualTier;
        [SerializeField, ConnectionDescriptorList(ConnectionDescriptorType.VisualTag)] private List<string> visualTags = new List<string>();

        public int VisualTier => visualTier;
        public IReadOnlyList<string> VisualTags => visualTags;
    }

    [CreateAssetMenu(menuName = "Artemis/WorldEd/Unit Set")]
    public class UnitSet : BaseData
    {
        [SerializeField] private List<UnitData> units;

        public List<UnitData> Units => units;
    }
    
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage Command Set")]
    public class StageCommandSet : BaseData
    {
        /// <summary>
        /// Each chunk offers two choices by default unless an asset overrides it.
        /// </summary>
        [SerializeField] private int numDefaultChoicesPerChunk = 2;
        [SerializeField] private List<TagEntry> tagEntries = new List<TagEntry>();
        [SerializeField] private List<GameplayTagChoices> tagChoices = new List<GameplayTagChoices>();

        public int NumDefaultChoicesPerChunk => numDefaultChoicesPerChunk;
        public List<TagEntry> TagEntries => tagEntries;
        public List<GameplayTagChoices> TagChoices => tagChoices;

        /// <summary>
        /// The first TagEntry with an equal tag wins. A tag with no entry returns 0, the same as an
        /// entry whose max is 0.
        /// </summary>
        public int MaxCountForGameplayTag(string gameplayTag)
        {
            foreach (var tagEntry in tagEntries)
            {
                if (tagEntry.GameplayTag == gameplayTag)
                {
                    return tagEntry.MaxInstances;
                }
            }

            return 0;
        }
        
        [Serializable]
        public class TagEntry
        {
            [SerializeField, ConnectionDescriptorReference(ConnectionDescriptorType.GameplayTag)] private string gameplayTag = string.Empty;
            [SerializeField] private int maxInstances = 0;
            public string GameplayTag => gameplayTag;
            public int MaxInstances => maxInstances;
        }

        [Serializable]
        public class GameplayTagChoices
        {
            [SerializeField] private int visualTier = 0;
            [SerializeField, ConnectionDescriptorList(ConnectionDescriptorType.GameplayTag)] private List<string> gameplayTags = new List<string>();
            /// <summary>
            /// The chance is serialized through FixWrapper; the getter converts it to a fixed-point
            /// Fix on every read, and it starts at zero.
            /// </summary>
            [SerializeField] private FixWrapper chanceForExtraChoice = new FixWrapper(Fix.Zero);
            [SerializeField] private List<GameplayTagChoiceRestriction> tagChoiceRestrictions = new List<GameplayTagChoiceRestriction>();

            public List<string> GameplayTags => gameplayTags;
            public Fix ChanceForExtraChoice => chanceForExtraChoice.ToFix();
            public List<GameplayTagChoiceRestriction> TagChoiceRestrictions => tagChoiceRestrictions;
            public int VisualTier => visualTier;

            /// <summary>
            /// The first restriction with an equal index wins; on false, result is null.
            /// </summary>
            public bool TryGetTagChoiceRestrictionForChoiceIndex(int choiceIndex, out GameplayTagChoiceRestriction result)
            {
                foreach (GameplayTagChoiceRestriction restriction in tagChoiceRestrictions)
                {
                    if (restriction.ChoiceIndex == choiceIndex)
                    {
                        result = restriction;
                        return true;
                    }
                }

                result = null;
                return false;
            }
        }
        
        [Serializable]
        public class GameplayTagChoiceRestriction
        {
            [SerializeField] private int choiceIndex;
            [SerializeField, ConnectionDescriptorList(ConnectionDescriptorType.GameplayTag)] private List<string> gameplayTags = new List<string>();
            
            public int ChoiceIndex => choiceIndex;
            public List<string> GameplayTags => gameplayTags;
        }
    }
}
