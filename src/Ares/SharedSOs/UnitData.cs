/*
 * Holds the designer-set data for a unit type as a Unity asset and answers queries about it. Most
 * queries return serialized fields, with FixWrapper values converted to Fix on each read. AI
 * queries first find which AIBehaviorData is active for an entity by reading its behavior index
 * from the world state's unit combat DB. Index 0, a negative index or an index with no matching
 * alternate uses the primary data, while n ≥ 1 uses alternate n−1. Phase queries then compare the
 * entity's health against each phase's HP threshold, literal or converted from a percent of max
 * health, and check an optional status effect condition. The challenge buff allow and deny lists
 * each merge a flat GUID list with any number of sublists.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{

    [LocTable("SoUnitDataStringTable")]
    public sealed class UnitData : BaseData, INameable, ICollidable, IAssetAddress
    {
        [SerializeField]
        private UnityEngine.AddressableAssets.AssetReference   assetAddress;

        [SerializeField, Localize(false)] private string   unitName            = string.Empty;

        /// <summary>
        /// A new asset starts with a dynamic capsule collision; GetCollisionData returns this value
        /// as it stands.
        /// </summary>
        [SerializeField] private CollisionData      collisionData       = new(CollisionType.Dynamic, CollisionShape.Capsule, 0.5f, 1f);

        [Tooltip("Allows overriding the collision shape used for raycast selection of this unit")]
        [SerializeField] private bool               useSelectionShapeOverride;
        [Tooltip("Collision data used for raycast selection of this unit")]
        [SerializeField] private SelectionShapeOverride selectionShapeOverride;

        [SerializeField] private GenericEntitySize      genericSize;
        /// <summary>
        /// The targeting and movement radii are separate fields, both defaulting to 0.5, and each
        /// is converted to Fix on every getter call.
        /// </summary>
        [FormerlySerializedAs("targetingAndMovementRadius")] [SerializeField] private FixWrapper targetingRadius     = new(0.5f);
        [FormerlySerializedAs("targetingAndMovementRadius")] [SerializeField] private FixWrapper movementRadius      = new(0.5f);
        [SerializeField] private int xpGrantedOnDeath                           = 10;
        [Tooltip("Turn action Initiative. 0-100, Lower values go first")]
        [SerializeField] private int initiative                                 = 10;

        [SerializeField] private int healthOrbSpawnTriggerPoints                = 0;

        [SerializeField] private bool invulnerable                              = false;
        [SerializeField] private bool isAffixBoss                               = false;

        [SerializeField] private bool skipsPauseOnAction                    = false;
        [SerializeField] private bool isImmobile                                = false;

        [SerializeField] private bool isBoss                                    = false;
        [SerializeField] private bool isVillain                                 = false;
        [SerializeField] private bool isNotObjective                            = false;
        [SerializeField] private bool isCombatZoneBlight                        = false;
        [SerializeField] private bool isGroundGunk                              = false;
        [Tooltip("If true, and unit is ground gunk, ai intents will be set immediately upon spawn if there is a mid-turn spawn block")]
        [SerializeField] private bool allowEnemyTurnImmediateIntentForGroundGunk                              = false;
        [SerializeField] private bool ignoresMutators                           = false;
        /// <summary>
        /// Each override flag is paired with a value that defaults to zero. The getters return the
        /// value whether or not its flag is set, so callers check the flag first.
        /// </summary>
        [SerializeField] private bool overrideGlobalPauseOnAction               = false;
        [SerializeField] private FixWrapper unitPauseOnActionDuration           = new FixWrapper(0f);
        [SerializeField] private bool overrideGlobalMovePathVelocity            = false;
        [SerializeField] private FixWrapper unitMovePathVelocity                = new FixWrapper(0f);

        [Tooltip("If true, this unit will not be affected by any challenge buffs")]
        [SerializeField] private bool disallowAllChallengeBuffs                 = false;

        /// <summary>
        /// The primary behavior is the fallback for every AI lookup, and the EditorAndTest
        /// properties dereference it directly, so it is marked as required.
        /// </summary>
        [AssertNotNull]
        [SerializeField] private AIBehaviorData aiBehaviorData                  = null;
        [SerializeField] private AIBehaviorType aiBehaviorType                  = AIBehaviorType.General;

        [Tooltip("If spawned by stage generation, will apply this offset angle combined with spawnOffsetDistance, to the spawn position")]
        [SerializeField] private FixWrapper spawnOffsetArc                      = default;

        [Tooltip("If spawned by stage generation, will apply this offset distance from center of combat zone, combined with spawnOffsetArc, to the spawn position")]
        [SerializeField] private FixWrapper spawnOffsetDistance                 = default;

        [SerializeField] private GenericSerializedListData<StatusEffectEntryData>   defaultStatusEffects    = new();

        [SerializeField] private StatEntryListData      statEntries             = new();

        /// <summary>
        /// Holds GUID strings picked in the inspector as StatusEffectData assets;
        /// ChallengeBuffAllowList yields them before any sublist entries.
        /// </summary>
        [ScriptableObjectToGuidList("Challenge Buff Allow List", typeof(StatusEffectData))]
        [SerializeField] private List<string>           challengeBuffAllowList  = new List<string>();
        [SerializeField] private List<StatusEffectListData> challengeBuffAllowLists = new List<StatusEffectListData>();

        [ScriptableObjectToGuidList("Challenge Buff Deny List", typeof(StatusEffectData))]
        [SerializeField] private List<string>           challengeBuffDenyList   = new List<string>();
        [SerializeField] private List<StatusEffectListData> challengeBuffDenyLists = new List<StatusEffectListData>();

        [SerializeField] private GenericSerializedListData<PlayerRecordVariableData>   playerRecordsOnDeath   = new();
        /// <summary>
        /// Alternate behaviors are addressed by behavior index minus one; index 0 always means
        /// aiBehaviorData.
        /// </summary>
        [SerializeField] private List<AIBehaviorData>   alternateAIBehaviorData = new List<AIBehaviorData>();

        public string NameKey => unitName;
        /// <summary>
        /// Combines the Unity object name, the name key and Guid, for example "UnitData-Foo (key
        /// guid)".
        /// </summary>
        public string DebugName => $"UnitData-{name} ({NameKey} {Guid})";
        /// <summary>
        /// Returns an empty string rather than null when no asset reference is assigned.
        /// </summary>
        public string AssetAddress => assetAddress?.AssetGUID ?? string.Empty;


        public CollisionData GetCollisionData() => collisionData;

        public bool GetUseOverrideSelectionShape() => useSelectionShapeOverride;

        public SelectionShapeOverride GetSelectionShapeOverride() => selectionShapeOverride;

        public GenericEntitySize GetGenericSize() => genericSize;
        public Fix GetTargetingRadius() => targetingRadius.ToFix();
        public Fix GetMovementRadius() => movementRadius.ToFix();
        public int GetXPGrantedOnDeath() => xpGrantedOnDeath;
        public int GetInitiative() => initiative;
        public int GetHealthOrbSpawnTriggerPoints() => healthOrbSpawnTriggerPoints;

        public bool GetInvulnerable() => invulnerable;
        public bool IsAffixBoss() => isAffixBoss;
        public bool GetSkipsPauseOnAction() => skipsPauseOnAction;
        public bool GetIsImmobile() => isImmobile;

        public bool IsBoss => isBoss;
        public bool IsVillain => isVillain;
        public bool IsNotObjective => isNotObjective;
        public bool IsCombatZoneBlight => isCombatZoneBlight;
        public bool IsGroundGunk => isGroundGunk;
        /// <summary>
        /// Stays false unless isGroundGunk is also set, so setting only the immediate-intent field
        /// has no effect through this property.
        /// </summary>
        public bool AllowEnemyTurnImmediateIntentForGroundGunk => isGroundGunk && allowEnemyTurnImmediateIntentForGroundGunk;
        public bool IgnoresMutators => ignoresMutators;
        public bool GetOverrideGlobalPauseOnAction() => overrideGlobalPauseOnAction;
        public Fix GetUnitPauseOnActionDuration() => unitPauseOnActionDuration.ToFix();
        public bool GetOverrideGlobalMovePathVelocity() => overrideGlobalMovePathVelocity;
        public Fix GetUnitMovePathVelocity() => unitMovePathVelocity.ToFix();
        public IEnumerable<StatusEffectEntryData> GetDefaultStatusEffects() => defaultStatusEffects.Entries;

        /// <summary>
        /// Uses the active behavior's movement behavior only when that behavior sets
        /// OverrideDefaultMovementWeights. Otherwise it uses the global default from
        /// globalGameData, so an alternate behavior without the override shares the global movement
        /// weights.
        /// </summary>
        public AIMovementBehavior GetAIMovementBehavior(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, GlobalGameData globalGameData)
        {
            AIBehaviorData currentBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            if (currentBehaviorData.OverrideDefaultMovementWeights)
            {
                return currentBehaviorData.AIMovementBehavior;
            }

            return globalGameData.DefaultAiMovementBehavior;
        }

        public StatEntryListData StatEntries => statEntries;

        public bool DisallowAllChallengeBuffs => disallowAllChallengeBuffs;

        /// <summary>
        /// True if the flat list has entries or any sublist is non-empty. FindIndex stops at the
        /// first non-empty sublist, so the entries are never enumerated.
        /// </summary>
        public bool HasAnyChallengeBuffAllowListEntries => challengeBuffAllowList.Count > 0 || challengeBuffAllowLists.FindIndex(sublist => sublist.Items.Count > 0) != -1;

        /// <summary>
        /// A lazy iterator that rereads both lists on each enumeration: flat entries first, then
        /// each sublist's items in list order. Duplicates across lists are yielded again, not
        /// merged.
        /// </summary>
        public IEnumerable<string> ChallengeBuffAllowList
        {
            get
            {
                foreach (string entry in challengeBuffAllowList)
                {
                    yield return entry;
                }
                foreach (StatusEffectListData sublist in challengeBuffAllowLists)
                {
                    foreach (string entry in sublist.Items)
                    {
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors HasAnyChallengeBuffAllowListEntries for the deny lists.
        /// </summary>
        public bool HasAnyChallengeBuffDenyListEntries => challengeBuffDenyList.Count > 0 || challengeBuffDenyLists.FindIndex(sublist => sublist.Items.Count > 0) != -1;

        /// <summary>
        /// Same lazy order and duplicate handling as ChallengeBuffAllowList, but over the deny
        /// lists.
        /// </summary>
        public IEnumerable<string> ChallengeBuffDenyList
        {
            get
            {
                foreach (string entry in challengeBuffDenyList)
                {
                    yield return entry;
                }
                foreach (StatusEffectListData sublist in challengeBuffDenyLists)
                {
                    foreach (string entry in sublist.Items)
                    {
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// Reads from the behavior that is active for this entity now, so the result can change
        /// when the unit's behavior index changes in the world state.
        /// </summary>
        public IReadOnlyList<AIEvaluationBlock> GetMidTurnSpawnEvaluationBlocks(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            AIBehaviorData currentBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            return currentBehaviorData.AIMidTurnOnSpawnEvaluationBlocksRo;
        }

        /// <summary>
        /// Counts alternates only, so the indices TryGetBehaviorDataByIndex accepts run from 0 to
        /// this count inclusive.
        /// </summary>
        public int AlternateAIBehaviorDataCount => alternateAIBehaviorData.Count;

        /// <summary>
        /// Index 0 is the primary aiBehaviorData. Index n &gt;= 1 maps to alternateAIBehaviorData[n
        /// - 1]. Example: with 2 alternates, index 2 gives the second and index 3 returns false. A
        /// negative index also returns false.
        /// </summary>
        public bool TryGetBehaviorDataByIndex(int aiBehaviorStateIndex, out AIBehaviorData currentBehaviorData)
        {
            // Set first so that every failing path leaves the out value null.
            currentBehaviorData = null;
            if (aiBehaviorStateIndex == 0)
            {
                currentBehaviorData = aiBehaviorData;
                return true;
            }
            else
            {
                aiBehaviorStateIndex -= 1;
                if (aiBehaviorStateIndex >= 0 && alternateAIBehaviorData.Count > aiBehaviorStateIndex)
                {
                    currentBehaviorData = alternateAIBehaviorData[aiBehaviorStateIndex];
                    return true;
                }
            }

            return false;
        }        

        /// <summary>
        /// Equals the Count of GetMidTurnSpawnEvaluationBlocks for the same entity, with the active
        /// behavior resolved again.
        /// </summary>
        public int SpawnEvaluationBlockIndexCount(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            AIBehaviorData currentBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            return currentBehaviorData.AIMidTurnOnSpawnEvaluationBlocksRo.Count;
        }

        /// <summary>
        /// Resolves the active behavior on each call. The phase methods below call this once per
        /// query, so all of them see the phases of whichever behavior is current.
        /// </summary>
        public IReadOnlyList<AIPhase> AIPhasesRo(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            AIBehaviorData currentBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            return currentBehaviorData.AIPhasesRo;
        }

        public IReadOnlyList<AIState> DefaultAIStatesRo(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            AIBehaviorData currentBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            return currentBehaviorData.DefaultAIStatesRo;
        }

        public IEnumerable<PlayerRecordVariableData> GetPlayerRecordsOnDeath()
        {
            return playerRecordsOnDeath.Entries;
        }

        /// <summary>
        /// Returns the active behavior's default state string as stored there.
        /// </summary>
        public string GetAIDefaultState(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            AIBehaviorData currentBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            return currentBehaviorData.AIDefaultState;
        }

        public AIBehaviorType AIBehaviorType => aiBehaviorType;

        /// <summary>
        /// The answer depends on the active behavior, not on a field of this asset.
        /// </summary>
        public bool CanFlee(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            AIBehaviorData behaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            return behaviorData.CanFlee;
        }

        /// <summary>
        /// Both spawn offsets default to zero (default FixWrapper) and are converted on each read.
        /// </summary>
        public Fix SpawnOffsetArc { get { return this.spawnOffsetArc.ToFix(); } }
        public Fix SpawnOffsetDistance { get { return this.spawnOffsetDistance.ToFix(); } }

        /// <summary>
        /// These ignore the entity's behavior index and always read the primary aiBehaviorData,
        /// which is why they need no entity or world state.
        /// </summary>
        public IReadOnlyList<AIPhase> EditorAndTestDefaultAIPhases => this.aiBehaviorData.AIPhasesRo;
        public IReadOnlyList<AIState> EditorAndTestDefaultAIStates => this.aiBehaviorData.DefaultAIStatesRo;
        public IReadOnlyList<AIEvaluationBlock> EditorAndTestMidTurnDefaultEvaluationBlocks => this.aiBehaviorData.AIMidTurnOnSpawnEvaluationBlocksRo;

        /// <summary>
        /// Finds the phase with the highest HP threshold strictly below the current phase's
        /// threshold whose status condition holds. Example with literal thresholds 150, 100 and 50
        /// at health 120: the current phase is 150, so the result is 100. At health 200 there is no
        /// current phase, so 150 is chosen.
        /// </summary>
        public bool TryGetNextPhase(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, out AIPhase aiPhase)
        {
            aiPhase = null;
            // int.MaxValue stands for having no current phase, which lets every candidate pass the
            // upper bound.
            int previousPhaseHpThreshold = int.MaxValue;

            StatusEffectDB.IReadonly statusEffectDBRo = worldStateRo.GetStatusEffectDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            int unitMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDBRo);

            if (TryGetCurrentPhase(entityHandle, worldStateRo, out AIPhase currentPhase))
            {
                // The current phase's threshold is converted the same way as the candidates'
                // thresholds, so both sides of the comparison below are in HP.
                previousPhaseHpThreshold = currentPhase.UseLiteralHpThreshold ? currentPhase.HpThreshold : DamageHelper.GetHpFromPercent(currentPhase.HpThreshold, unitMaxHealth);
            }

            int nextPhaseHpThreshold = 0;
            foreach (AIPhase aiPhaseCandidate in AIPhasesRo(entityHandle, worldStateRo))
            {
                int thresholdToCheck = aiPhaseCandidate.UseLiteralHpThreshold ? aiPhaseCandidate.HpThreshold : DamageHelper.GetHpFromPercent(aiPhaseCandidate.HpThreshold, unitMaxHealth);
                // The comparisons are strict: on equal thresholds the earlier phase in the list is
                // kept, and a threshold of 0 or less can never be chosen.
                if (thresholdToCheck < previousPhaseHpThreshold && thresholdToCheck > nextPhaseHpThreshold)
                {
                    if (aiPhaseCandidate.StatusEffectCondition == null || statusEffectDBRo.GetNumStacks(entityHandle, aiPhaseCandidate.StatusEffectCondition.Guid) > 0)
                    {
                        aiPhase = aiPhaseCandidate;
                        nextPhaseHpThreshold = thresholdToCheck;
                    }
                }
            }

            // The result is false exactly when no candidate was chosen, because a chosen threshold
            // is always above 0; aiPhase is then null.
            return nextPhaseHpThreshold != 0;
        }

        /// <summary>
        /// Picks, among phases whose threshold is at or above the unit's health and whose status
        /// condition holds, the one with the lowest threshold. Example with literal thresholds 150
        /// and 100: health 90 gives the 100 phase, health 120 gives the 150 phase, and health 160
        /// gives none.
        /// </summary>
        public bool TryGetCurrentPhase(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, out AIPhase aiPhase)
        {
            aiPhase = null;

            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDBRo = worldStateRo.GetStatusEffectDBRo();
            // The functional stat under this key is read into unitHealth and compared with the
            // thresholds as is.
            int unitHealth = unitCombatDBRo.GetFunctionalStat(entityHandle, "nJj1wHLS");
            int unitMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDBRo);

            int closestNextPhaseHealthThreshold = int.MaxValue;
            foreach (AIPhase aiPhaseCandidate in AIPhasesRo(entityHandle, worldStateRo))
            {
                int thresholdFromCandidate = aiPhaseCandidate.UseLiteralHpThreshold ? aiPhaseCandidate.HpThreshold : DamageHelper.GetHpFromPercent(aiPhaseCandidate.HpThreshold, unitMaxHealth);
                // A strict less-than keeps the earlier phase when two phases have the same
                // threshold.
                if (unitHealth <= thresholdFromCandidate && thresholdFromCandidate < closestNextPhaseHealthThreshold)
                {
                    if (aiPhaseCandidate.StatusEffectCondition == null ||
                        statusEffectDBRo.GetNumStacks(entityHandle, aiPhaseCandidate.StatusEffectCondition.Guid) > 0)
                    {
                        aiPhase = aiPhaseCandidate;
                        closestNextPhaseHealthThreshold = thresholdFromCandidate;
                    }
                }
            }

            // The result is false only when no phase qualified. A phase with a threshold of
            // int.MaxValue could never be stored, since it fails the strict comparison.
            return closestNextPhaseHealthThreshold != int.MaxValue;
        }

        /// <summary>
        /// Chooses the current phase with the same rule as TryGetCurrentPhase, but checks the
        /// status condition against the statusEffectDbRo argument rather than the world state's DB.
        /// It returns that phase's states, or the default states if no phase qualifies.
        /// phaseEvaluationBlockOffset is built from evaluation block counts, as the steps below
        /// show.
        /// </summary>
        public IReadOnlyList<AIState> GetCurrentAIStatesRo(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, StatusEffectDB.IReadonly statusEffectDbRo, out int phaseEvaluationBlockOffset)
        {
            AIPhase currentAIPhase  = null;
            phaseEvaluationBlockOffset = 0;

            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            int unitHealth = unitCombatDBRo.GetFunctionalStat(entityHandle, "nJj1wHLS");
            int unitMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDBRo);

            int closestNextPhaseHealthThreshold = int.MaxValue;
            IReadOnlyList<AIPhase> currentBehaviorPhases = AIPhasesRo(entityHandle, worldStateRo);
            foreach (AIPhase aiPhase in currentBehaviorPhases)
            {
                int phaseHealthThreshold   = aiPhase.UseLiteralHpThreshold ? aiPhase.HpThreshold : DamageHelper.GetHpFromPercent(aiPhase.HpThreshold, unitMaxHealth);
                // Every qualifying phase adds its states' block counts to the offset, not only the
                // phase that ends up chosen.
                if (unitHealth <= phaseHealthThreshold)
                {
                    if (aiPhase.StatusEffectCondition == null ||
                        statusEffectDbRo.GetNumStacks(entityHandle, aiPhase.StatusEffectCondition.Guid) > 0)
                    {
                        foreach(AIState state in aiPhase.AiStatesRo)
                        {
                            phaseEvaluationBlockOffset += state.EvaluationBlocks.Count;
                        }

                        // A phase only replaces the chosen phase when its threshold is strictly
                        // lower, so the earlier phase wins a tie.
                        if (phaseHealthThreshold < closestNextPhaseHealthThreshold)
                        {
                            closestNextPhaseHealthThreshold = phaseHealthThreshold;
                            currentAIPhase = aiPhase;
                        }                
                    }
                }
            }

            // When a phase is chosen, the offset becomes the qualifying phases' blocks, plus the
            // default states' blocks, minus the chosen phase's blocks. Example: defaults with 4
            // blocks, and qualifying phases with 3 blocks (threshold 150) and 2 blocks (threshold
            // 100) at health 90, give 3 + 2 + 4 − 2 = 7. With no phase chosen the offset stays 0.
            if (currentAIPhase != null)
            {
                IReadOnlyList<AIState> defaultAIStates = DefaultAIStatesRo(entityHandle, worldStateRo);
                foreach (AIState state in defaultAIStates)
                {
                    phaseEvaluationBlockOffset += state.EvaluationBlocks.Count;
                }

                foreach (AIState state in currentAIPhase.AiStatesRo)
                {
                    phaseEvaluationBlockOffset -= state.EvaluationBlocks.Count;
                }
            }

            // The default states are resolved again here, which gives the same result as above
            // only if the behavior index has not changed in between.
            return currentAIPhase == null ? DefaultAIStatesRo(entityHandle, worldStateRo) : currentAIPhase.AiStatesRo;
        }

        /// <summary>
        /// The behavior index comes from the world state. Only an index above 0 with a matching
        /// alternate selects alternateAIBehaviorData[index − 1]. Negative or out-of-range indices
        /// quietly fall back to the primary data, unlike TryGetBehaviorDataByIndex, which returns
        /// false for them.
        /// </summary>
        private AIBehaviorData GetAIBehaviorData(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            int currentAIBehaviorIndex = worldStateRo.GetUnitCombatDBRo().GetCurrentAIBehaviorIndex(entityHandle);
            if (currentAIBehaviorIndex > 0 && alternateAIBehaviorData.Count > (currentAIBehaviorIndex - 1))
            {
                return alternateAIBehaviorData[currentAIBehaviorIndex - 1];
            }

            return aiBehaviorData;
        }
    }
}
