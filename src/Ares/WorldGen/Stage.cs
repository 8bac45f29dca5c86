/*
 * Stage asset gathering what is needed to build one stage: spawn, end and general chunk sets;
 * bridge, lighting and post-boss chunks; socket content and combat encounter sets; objectives,
 * audio, art addresses and player-record updates on entry. Private serialized fields are edited in
 * the inspector and read through properties. The list properties return the backing lists
 * themselves. The one piece of logic selects weighted combat encounters from every encounter set
 * by tier, layer and rank, and a second method strips the weights from that same sequence.
 */
using FlatBuffers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage")]
    public sealed class Stage : BaseData, INameable, IDescribeable
    {
        [Localize(isLocalized: false)]
        [SerializeField]
        private string stageName = string.Empty;
        [Localize(false)]
        [Description]
        [SerializeField]
        private string description = string.Empty;

        [SerializeField]
        private Chunk _lightingChunk;

        // One or the other will be used to connect the West and East start/end sets, and North and South sets, as needed.
        [SerializeField]
        private Chunk _bridgeEWChunk;

        [SerializeField]
        private Chunk _bridgeNSChunk;

        [SerializeField]
        private List<ChunkSet> _chunkSets = new List<ChunkSet>();

        [SerializeField]
        private ChunkSet _spawnChunkSet;

        [SerializeField]
        private ChunkSet _endChunkSet;

        [SerializeField]
        private Chunk _postBossChunk;

        [SerializeField]
        private List<SocketContentSet> _socketContentSets = new List<SocketContentSet>();
        [SerializeField]
        private List<CombatEncounterSet> _combatEncounterSets = new List<CombatEncounterSet>();

        [SerializeField]
        private StageObjectiveSet _objectiveSet;
        [SerializeField]
        private InteractableData _interactableToSpawnOnVictory;
        [SerializeField]
        private StageCommandSet _stageCommandSet;
        [SerializeField]
        private StageVisualProgressionData _visualProgressionData;
        [SerializeField]
        private BiomeType _biomeType;

        [SerializeField]
        private bool _isVillainStage;

        /// <summary>
        /// Assets serialized with the field name _isDebugStage still load into this flag; removing
        /// the attribute would drop those stored values.
        /// </summary>
        [FormerlySerializedAs("_isDebugStage")]
        [SerializeField]
        private bool _isArtEvaluationStage;
        [SerializeField]
        private SocketContent _debugSocketContent;
        [SerializeField]
        private bool _isExemptFromUnitTests;
        [SerializeField]
        private bool _disableChallengeTypeMatchingForTesting;
        /// <summary>
        /// Addressable sprite references; the AssetAddress properties below turn each into a string
        /// key.
        /// </summary>
        [SerializeField]
        private AssetReferenceSprite _assetAddressBgArt;
        [SerializeField]
        private AssetReferenceSprite _assetAddressBgArtLoss;
        [SerializeField]
        private List<PlayerRecordVariableData> _playerRecordUpdatesOnEntry = new List<PlayerRecordVariableData>();
        [SerializeField]
        private List<PlayerRecordVariableData> _playerRecordsToResetOnEntry = new List<PlayerRecordVariableData>();
        [SerializeField]
        private AssetReferenceSprite _assetAddressBanner;


        [SerializeField]
        private StageAudioData _stageAudioData;

        [SerializeField]
        private StageMutatorListData _stageSpecificMutators;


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
        /// A missing reference, or a RuntimeKey that is not a string, yields String.Empty, so
        /// callers never get null here.
        /// </summary>
        public string AssetAddressBgArt => _assetAddressBgArt?.RuntimeKey as string ?? String.Empty;
        public string AssetAddressBgArtLoss => _assetAddressBgArtLoss?.RuntimeKey as string ?? String.Empty;
        /// <summary>
        /// The read-only interface wraps the same list without copying, so later edits to the
        /// asset's list show through.
        /// </summary>
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordUpdatesOnEntry => _playerRecordUpdatesOnEntry;
        public IReadOnlyList<PlayerRecordVariableData> PlayerRecordsToResetOnEntry => _playerRecordsToResetOnEntry;
        public string AssetAddressBanner => _assetAddressBanner?.RuntimeKey as string ?? String.Empty;
        
        public StageAudioData StageAudioData => _stageAudioData;
        
        public StageMutatorListData StageSpecificMutators => _stageSpecificMutators;
        

        /// <summary>
        /// Uses the same matching as the method below and yields only each entry's CombatEncounter,
        /// in the same order. An encounter listed in two matching lists appears twice.
        /// </summary>
        public IEnumerable<CombatEncounter> GetCombatEncountersMatchingTierAndLayerAndRank(int tier, int layer, int rank)
        {
            foreach(CombatEncounterWithWeight combatEncounter in GetCombatEncountersWithWeightMatchingTierAndLayerAndRank(tier, layer, rank))
            {
                yield return combatEncounter.CombatEncounter;
            }
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the result is enumerated. Results come in set order,
        /// then list order, then entry order, and weights pass through untouched.
        /// </summary>
        public IEnumerable<CombatEncounterWithWeight> GetCombatEncountersWithWeightMatchingTierAndLayerAndRank(int tier, int layer, int rank)
        {
            // Editing these lists while the sequence is being enumerated makes the List enumerator
            // throw InvalidOperationException.
            foreach (CombatEncounterSet combatEncounterSet in _combatEncounterSets)
            {
                foreach (CombatEncounterList combatEncounterList in combatEncounterSet.CombatEncounterLists)
                {
                    // A list tier of -1 matches any requested tier; otherwise the tiers must be
                    // equal, so a request for tier 2 skips a list with tier 3.
                    if(combatEncounterList.Tier == -1 || combatEncounterList.Tier == tier)
                    {
                        // Both bounds are inclusive. With the defaults 0 and 99, layers 0 through
                        // 99 pass and layer 100 is rejected.
                        if(combatEncounterList.MinLayerInclusive <= layer && combatEncounterList.MaxLayerInclusive >= layer)
                        {
                            foreach(CombatEncounterWithWeight combatEncounterWithWeight in combatEncounterList.CombatEncounters)
                            {
                                // Entries without rank filtering pass for any rank. Filtered ones
                                // need MinRankInclusive <= rank <= MaxRankInclusive, so bounds 5
                                // and 10 accept rank 10 but not rank 11.
                                if (!combatEncounterWithWeight.FilterByRank)
                                {
                                    yield return combatEncounterWithWeight;
                                }
                                else
                                {
                                    if(combatEncounterWithWeight.MinRankInclusive <= rank && combatEncounterWithWeight.MaxRankInclusive >= rank)
                                    {
                                        yield return combatEncounterWithWeight;
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With stageName Forest this reads "Stage:Forest-" followed by the Guid.
        /// </summary>
        public override string ToString()
        {
            return "Stage:" + stageName + "-" + Guid;
        }
    }
}
