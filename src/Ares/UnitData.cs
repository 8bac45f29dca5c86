/*
 * Defines a unit as an asset: identity and asset address, collision and selection shape, combat
 * flags, stats, default status effects, challenge-buff allow and deny lists, and AI behavior. Most
 * members return a serialized field directly. The AI members first pick the active behavior set
 * through GetAIBehaviorData, which reads the unit's behavior index from the world's unit combat
 * database, and then read from that set. The phase methods compare the unit's value of one
 * functional stat with each phase's hit-point threshold, taken literally or as a percentage of max
 * health, and honour an optional status-effect condition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using FixedPointy;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
    [LocTable("SoUnitDataStringTable")]
    public sealed class UnitData : BaseData, INameable, ICollidable, IAssetAddress
    {
        [SerializeField] AssetReference assetAddress = null;
        [SerializeField][Tooltip("Allows overriding the collision shape used for raycast selection of this unit")] bool useSelectionShapeOverride;
        [SerializeField][Tooltip("Collision data used for raycast selection of this unit")] SelectionShapeOverride selectionShapeOverride;
        [SerializeField] GenericEntitySize genericSize;
        [SerializeField] int healthOrbSpawnTriggerPoints;
        [SerializeField] bool invulnerable;
        [SerializeField] bool isAffixBoss;
        [SerializeField] bool skipsPauseOnAction;
        [SerializeField] bool isImmobile;
        [SerializeField] bool isBoss;
        [SerializeField] bool isVillain;
        [SerializeField] bool isNotObjective;
        [SerializeField] bool isCombatZoneBlight;
        [SerializeField] bool isGroundGunk;
        [SerializeField][Tooltip("If true, and unit is ground gunk, ai intents will be set immediately upon spawn if there is a mid-turn spawn block")]bool allowEnemyTurnImmediateIntentForGroundGunk;
        [SerializeField] bool ignoresMutators;
        [SerializeField] bool overrideGlobalPauseOnAction;
        [SerializeField] bool overrideGlobalMovePathVelocity;
        [SerializeField] [Tooltip("If true, this unit will not be affected by any challenge buffs")] bool disallowAllChallengeBuffs;

        /// <summary>
        /// The default behavior set: index 0 of the behavior index, and the fallback whenever the
        /// index does not select a valid alternate.
        /// </summary>
        [SerializeField] [AssertNotNull] AIBehaviorData aiBehaviorData;
        [SerializeField] AIBehaviorType aiBehaviorType;

        /// <summary>
        /// Both radius fields carry the same FormerlySerializedAs name, so an asset saved with the
        /// old single field loads that value into both the targeting and the movement radius.
        /// </summary>
        [SerializeField][FormerlySerializedAs("targetingAndMovementRadius")]
        FixWrapper targetingRadius = new FixWrapper(0.5f);

        [SerializeField][FormerlySerializedAs("targetingAndMovementRadius")]
        FixWrapper movementRadius = new FixWrapper(0.5f);
        
        [SerializeField]
        int xpGrantedOnDeath = 10;
        /// <summary>
        /// The getter returns this value as stored; the 0-100 range in the tooltip is not enforced
        /// here.
        /// </summary>
        [SerializeField][Tooltip("Turn action Initiative. 0-100, Lower values go first")]
        int initiative = 10;

        [SerializeField]
        FixWrapper unitPauseOnActionDuration = new FixWrapper(0f);

        [SerializeField]
        FixWrapper unitMovePathVelocity = new FixWrapper(0f);

        [SerializeField]
        GenericSerializedListData<StatusEffectEntryData> defaultStatusEffects = new GenericSerializedListData<StatusEffectEntryData>();

        [SerializeField]
        StatEntryListData statEntries = new StatEntryListData();

        /// <summary>
        /// Allow and deny entries each come from two sources, a flat list of string ids edited
        /// directly and a list of shared list assets, and the properties below merge the two.
        /// </summary>
        [ScriptableObjectToGuidList("Challenge Buff Allow List", typeof(StatusEffectData))]
        [SerializeField] List<string> challengeBuffAllowList = new List<string>();
        [SerializeField] List<StatusEffectListData> challengeBuffAllowLists = new List<StatusEffectListData>();

        [ScriptableObjectToGuidList("Challenge Buff Deny List", typeof(StatusEffectData))]
        [SerializeField] List<string> challengeBuffDenyList = new List<string>();
        [SerializeField] List<StatusEffectListData> challengeBuffDenyLists = new List<StatusEffectListData>();
        
        [LocalizeAttribute(false)][SerializeField] string unitName = string.Empty;
        [SerializeField] CollisionData collisionData = new CollisionData(CollisionType.Solid, CollisionShape.Sphere, 0.5f, 1f);
        [SerializeField] GenericSerializedListData<PlayerRecordVariableData> playerRecordsOnDeath = new GenericSerializedListData<PlayerRecordVariableData>();

        /// <summary>
        /// Alternate behavior sets, addressed by behavior index starting at 1, so index n maps to
        /// element n-1.
        /// </summary>
        [SerializeField] List<AIBehaviorData> alternateAIBehaviorData = new List<AIBehaviorData>();

        [SerializeField] [Tooltip("If spawned by stage generation, will apply this offset angle combined with spawnOffsetDistance, to the spawn position")] FixWrapper spawnOffsetArc;
        [SerializeField] [Tooltip("If spawned by stage generation, will apply this offset distance from center of combat zone, combined with spawnOffsetArc, to the spawn position")] FixWrapper spawnOffsetDistance;

        public string NameKey => unitName;

        /// <summary>
        /// Built anew on each read from the asset name, the localization key and the Guid, for logs
        /// and debugging.
        /// </summary>
        public string DebugName => $"UnitData-{name} ({NameKey} {Guid})";

        /// <summary>
        /// The null-conditional operator makes an unassigned reference yield an empty string
        /// instead of throwing.
        /// </summary>
        public string AssetAddress => assetAddress?.AssetGUID ?? string.Empty;

        public CollisionData GetCollisionData()
        {
            return collisionData;
        }

        public bool GetUseOverrideSelectionShape()
        {
            return useSelectionShapeOverride;
        }

        public SelectionShapeOverride GetSelectionShapeOverride()
        {
            return selectionShapeOverride;
        }

        public GenericEntitySize GetGenericSize()
        {
            return genericSize;
        }

        public Fix GetTargetingRadius()
        {
            return targetingRadius.ToFix();
        }

        public Fix GetMovementRadius()
        {
            return movementRadius.ToFix();
        }

        public int GetXPGrantedOnDeath()
        {
            return xpGrantedOnDeath;
        }

        public int GetInitiative()
        {
            return initiative;
        }

        public int GetHealthOrbSpawnTriggerPoints()
        {
            return healthOrbSpawnTriggerPoints;
        }

        public bool GetInvulnerable()
        {
            return invulnerable;
        }

        public bool IsAffixBoss()
        {
            return isAffixBoss;
        }

        public bool GetSkipsPauseOnAction()
        {
            return skipsPauseOnAction;
        }
        public bool GetIsImmobile()
        {
            return isImmobile;
        }

        public bool IsBoss => isBoss;
        public bool IsVillain => isVillain;
        public bool IsNotObjective => isNotObjective;
        public bool IsCombatZoneBlight => isCombatZoneBlight;
        public bool IsGroundGunk => isGroundGunk;
        /// <summary>
        /// Reads true only when the unit is also ground gunk, so setting the second flag on its own
        /// has no effect through this property.
        /// </summary>
        public bool AllowEnemyTurnImmediateIntentForGroundGunk => isGroundGunk && allowEnemyTurnImmediateIntentForGroundGunk;
        public bool IgnoresMutators => ignoresMutators;
        public bool GetOverrideGlobalPauseOnAction()
        {
            return overrideGlobalPauseOnAction;
        }

        /// <summary>
        /// The duration and velocity getters convert their wrapped values on each call and return
        /// them regardless of the matching override flags; both default to zero.
        /// </summary>
        public Fix GetUnitPauseOnActionDuration()
        {
            return unitPauseOnActionDuration.ToFix();
        }

        public bool GetOverrideGlobalMovePathVelocity()
        {
            return overrideGlobalMovePathVelocity;
        }
        public Fix GetUnitMovePathVelocity()
        {
            return unitMovePathVelocity.ToFix();
        }

        public IEnumerable<StatusEffectEntryData> GetDefaultStatusEffects()
        {
            return defaultStatusEffects.Entries;
        }

        /// <summary>
        /// Resolves the active behavior set first; the global default movement behavior is used
        /// unless that set opts to override the default weights.
        /// </summary>
        public AIMovementBehavior GetAIMovementBehavior(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, GlobalGameData globalGameData)
        {
            var aiBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);

            if (!aiBehaviorData.OverrideDefaultMovementWeights)
            {
                return globalGameData.DefaultAiMovementBehavior;
            }
            else
            {
                return aiBehaviorData.AIMovementBehavior;
            }
        }

        public StatEntryListData StatEntries => statEntries;

        public bool DisallowAllChallengeBuffs => disallowAllChallengeBuffs;

        /// <summary>
        /// True if the flat list has any entry or any sublist asset has at least one item;
        /// FindIndex returns -1 when no sublist matches, and an empty list of sublists counts as no
        /// entries.
        /// </summary>
        public bool HasAnyChallengeBuffAllowListEntries => challengeBuffAllowList.Count > 0
            || challengeBuffAllowLists.FindIndex(sublist => sublist.Items.Count > 0) > -1;

        /// <summary>
        /// Lazy iterator: yields the flat list first, then each sublist's items in list order,
        /// keeps duplicates, and reads the lists again on every enumeration.
        /// </summary>
        public IEnumerable<string> ChallengeBuffAllowList
        {
            get
            {
                foreach (var idEntry in challengeBuffAllowList)
                {
                    yield return idEntry;
                }

                foreach (var sublist in challengeBuffAllowLists)
                {
                    foreach (var idEntry in sublist.Items)
                    {
                        yield return idEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as the allow-list check, applied to the two deny sources.
        /// </summary>
        public bool HasAnyChallengeBuffDenyListEntries => challengeBuffDenyList.Count > 0
            || challengeBuffDenyLists.FindIndex(sublist => sublist.Items.Count > 0) > -1;

        /// <summary>
        /// Same merge order as ChallengeBuffAllowList: flat ids first, then sublist items,
        /// duplicates kept.
        /// </summary>
        public IEnumerable<string> ChallengeBuffDenyList
        {
            get
            {
                foreach (var idEntry in challengeBuffDenyList)
                {
                    yield return idEntry;
                }

                foreach (var sublist in challengeBuffDenyLists)
                {
                    foreach (var idEntry in sublist.Items)
                    {
                        yield return idEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the mid-turn spawn blocks of whichever behavior set is active for this entity,
        /// which need not be the default one.
        /// </summary>
        public IReadOnlyList<AIEvaluationBlock> GetMidTurnSpawnEvaluationBlocks(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            var aiBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            return aiBehaviorData.AIMidTurnOnSpawnEvaluationBlocksRo;
        }

        public int AlternateAIBehaviorDataCount => alternateAIBehaviorData.Count;

        /// <summary>
        /// Index 0 is the default aiBehaviorData, and index n is alternateAIBehaviorData[n-1]. With
        /// two alternates, indices 0..2 succeed and 3 returns false. A negative index also returns
        /// false.
        /// </summary>
        public bool TryGetBehaviorDataByIndex(int aiBehaviorStateIndex, out AIBehaviorData currentBehaviorData)
        {
            // Cleared first so that every false return leaves the out value null.
            currentBehaviorData = null;
            if (aiBehaviorStateIndex == 0)
            {
                currentBehaviorData = aiBehaviorData;
                return true;
            }
            else
            {
                // Shifts to a zero-based alternate index; the >= 0 check then rejects inputs that
                // were negative before the shift.
                aiBehaviorStateIndex--;
                if (aiBehaviorStateIndex >= 0 && alternateAIBehaviorData.Count > aiBehaviorStateIndex)
                {
                    currentBehaviorData = alternateAIBehaviorData[aiBehaviorStateIndex];
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns the count of the same list that GetMidTurnSpawnEvaluationBlocks returns for the
        /// active set.
        /// </summary>
        public int SpawnEvaluationBlockIndexCount(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            var aiBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);
            var alternateEvaluationBlockCount = aiBehaviorData.AIMidTurnOnSpawnEvaluationBlocksRo.Count;

            return alternateEvaluationBlockCount;
        }

        public IReadOnlyList<AIPhase> AIPhasesRo(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            var aiBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);

            var aiPhasesRo = aiBehaviorData.AIPhasesRo;

            return aiPhasesRo;
        }

        public IReadOnlyList<AIState> DefaultAIStatesRo(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            var aiBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);

            var defaultAiStatesRo = aiBehaviorData.DefaultAIStatesRo;

            return defaultAiStatesRo;
        }

        public IEnumerable<PlayerRecordVariableData> GetPlayerRecordsOnDeath()
        {
            return playerRecordsOnDeath.Entries;
        }

        public string GetAIDefaultState(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            var aiBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);

            var aiDefaultState = aiBehaviorData.AIDefaultState;

            return aiDefaultState;
        }

        public AIBehaviorType AIBehaviorType => aiBehaviorType;

        public bool CanFlee(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            var aiBehaviorData = GetAIBehaviorData(entityHandle, worldStateRo);

            return aiBehaviorData.CanFlee;
        }

        /// <summary>
        /// Both spawn offsets are converted from their serialized wrappers to fixed point on each
        /// read.
        /// </summary>
        public Fix SpawnOffsetArc => spawnOffsetArc.ToFix();
        public Fix SpawnOffsetDistance => spawnOffsetDistance.ToFix();

        /// <summary>
        /// These three skip the behavior index and always read the default set, so they need no
        /// entity or world state.
        /// </summary>
        public IReadOnlyList<AIPhase> EditorAndTestDefaultAIPhases => aiBehaviorData.AIPhasesRo;
        public IReadOnlyList<AIState> EditorAndTestDefaultAIStates => aiBehaviorData.DefaultAIStatesRo;
        public IReadOnlyList<AIEvaluationBlock> EditorAndTestMidTurnDefaultEvaluationBlocks => aiBehaviorData.AIMidTurnOnSpawnEvaluationBlocksRo;

        /// <summary>
        /// Picks the phase with the highest threshold strictly below the current phase's threshold.
        /// Example with literal thresholds 150, 100 and 50 and a current phase at 150: 100 and 50
        /// qualify, and 100 is kept as the highest. With no current phase the bound stays
        /// int.MaxValue, so the highest threshold overall is chosen.
        /// </summary>
        public bool TryGetNextPhase(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, out AIPhase aiPhase)
        {
            aiPhase = null;
            var minStageHealth = int.MaxValue;
            var statusEffectReadonly = worldStateRo.GetStatusEffectDBRo();
            var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
            var maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDb);

            if (TryGetCurrentPhase(entityHandle, worldStateRo, out var currentAIPhase))
            {
                minStageHealth = currentAIPhase.UseLiteralHpThreshold ? currentAIPhase.HpThreshold : DamageHelper.GetHpFromPercent(currentAIPhase.HpThreshold, maxHealth);
            }

            // Starting at zero means a phase whose threshold comes out as zero or less is never
            // chosen, and the method reports false when nothing positive lies below the bound.
            var highestAboveCurrentStageHP = 0;
            foreach (var phase in AIPhasesRo(entityHandle, worldStateRo))
            {
                var phaseHP = phase.UseLiteralHpThreshold ? phase.HpThreshold : DamageHelper.GetHpFromPercent(phase.HpThreshold, maxHealth);
                if (phaseHP < minStageHealth && phaseHP > highestAboveCurrentStageHP)
                {
                    // A phase with a status-effect condition only counts while the entity holds at
                    // least one stack of that effect.
                    if (phase.StatusEffectCondition == null || statusEffectReadonly.GetNumStacks(entityHandle, phase.StatusEffectCondition.Guid) > 0)
                    {
                        aiPhase = phase;
                        highestAboveCurrentStageHP = phaseHP;
                    }
                }
            }
            // aiPhase is assigned only together with a positive threshold, so a true result always
            // comes with a non-null phase.
            return highestAboveCurrentStageHP > 0 ;
        }

        /// <summary>
        /// The current phase is the one with the lowest threshold still at or above the unit's stat
        /// value. With literal thresholds 150, 100 and 50, a value of 120 selects 150, a value of
        /// 90 selects 100, and a value of 160 matches none, so the method returns false with a null
        /// phase. On equal thresholds the earlier phase in the list wins, because the comparison is
        /// strict.
        /// </summary>
        public bool TryGetCurrentPhase(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, out AIPhase aiPhase)
        {
            aiPhase = null;
            var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
            var statusEffectReadonly = worldStateRo.GetStatusEffectDBRo();
            // The stat is read by a fixed key, and its value is compared directly against
            // thresholds in hit points, whether literal or derived from max health.
            var overrideHealth = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
            var maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDb);
            var lowestPhaseHP = int.MaxValue;
            
            foreach (var phase in AIPhasesRo(entityHandle, worldStateRo))
            {
                var phaseHP = phase.UseLiteralHpThreshold ? phase.HpThreshold : DamageHelper.GetHpFromPercent(phase.HpThreshold, maxHealth);
                if (overrideHealth <= phaseHP && phaseHP < lowestPhaseHP)
                {
                    if (phase.StatusEffectCondition == null || statusEffectReadonly.GetNumStacks(entityHandle, phase.StatusEffectCondition.Guid) > 0)
                    {
                        aiPhase = phase;
                        lowestPhaseHP = phaseHP;
                    }
                }
            }

            return lowestPhaseHP != int.MaxValue;
        }

        /// <summary>
        /// Chooses the phase by the same rule as TryGetCurrentPhase, but checks status-effect
        /// conditions against the passed-in database rather than one taken from worldStateRo, and
        /// returns either that phase's states or the default states.
        /// </summary>
        public IReadOnlyList<AIState> GetCurrentAIStatesRo(EntityHandle entityHandle, WorldState.IReadonly worldStateRo, StatusEffectDB.IReadonly statusEffectDbRo, out int phaseEvaluationBlockOffset)
        {
            AIPhase foundPhase = null;
            phaseEvaluationBlockOffset = 0;
            var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
            var overrideHealth = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
            var maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDb);
            var lowestPhaseHP = int.MaxValue;
            foreach (var phase in AIPhasesRo(entityHandle, worldStateRo))
            {
                var phaseHP = phase.UseLiteralHpThreshold ? phase.HpThreshold : DamageHelper.GetHpFromPercent(phase.HpThreshold, maxHealth);
                // This block adds the evaluation blocks of every qualifying phase, not only of the
                // lowest one that the selection below keeps.
                if (overrideHealth <= phaseHP)
                {
                    if (phase.StatusEffectCondition == null || statusEffectDbRo.GetNumStacks(entityHandle, phase.StatusEffectCondition.Guid) > 0)
                    {
                        foreach (var state in phase.AiStatesRo)
                        {
                            phaseEvaluationBlockOffset += state.EvaluationBlocks.Count;
                        }

                        if (phaseHP < lowestPhaseHP)
                        {
                            lowestPhaseHP = phaseHP;
                            foundPhase = phase;
                        }
                    }
                }
            }

            //remove the phase eval blocks and add the default state eval blocks
            if(foundPhase != null)
            {
                // Example: the default states hold 4 blocks, and with the stat at 90 the phases at
                // 150 (3 blocks) and 100 (2 blocks) both qualify. The sum is 5 and the phase at
                // 100 is found, so the offset becomes 5 + 4 - 2 = 7: the default blocks plus those
                // of the other qualifying phase.
                var defaultStates = DefaultAIStatesRo(entityHandle, worldStateRo);
                foreach (var state in defaultStates)
                {
                    phaseEvaluationBlockOffset += state.EvaluationBlocks.Count;
                }

                foreach (var state in foundPhase.AiStatesRo)
                {
                    phaseEvaluationBlockOffset -= state.EvaluationBlocks.Count;
                }
            }

            // With no qualifying phase the offset stays 0 and the default states are returned.
            if (foundPhase == null)
            {
                return DefaultAIStatesRo(entityHandle, worldStateRo);
            }
            return foundPhase.AiStatesRo;
        }

        /// <summary>
        /// A positive index inside the alternate list selects alternateAIBehaviorData[index - 1];
        /// zero, negative and too-large indices fall back to the default set instead of failing,
        /// unlike TryGetBehaviorDataByIndex. Example: with one alternate, index 1 gives the
        /// alternate and index 2 gives the default.
        /// </summary>
        AIBehaviorData GetAIBehaviorData(EntityHandle entityHandle, WorldState.IReadonly worldStateRo)
        {
            var unitCombatDb = worldStateRo.GetUnitCombatDBRo();

            var behaviorState = unitCombatDb.GetCurrentAIBehaviorIndex(entityHandle);

            if (behaviorState > 0 && alternateAIBehaviorData.Count > (behaviorState - 1))
            {
                return alternateAIBehaviorData[behaviorState - 1];
            }
            else
            {
                return aiBehaviorData;
            }
        }
    }
}
