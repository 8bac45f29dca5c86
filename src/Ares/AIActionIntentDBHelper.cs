/*
 * Static helpers that change the ability intents of AI units in the AIActionIntentDB and record
 * each change as an entry in the shared worldStateChanges list. The clear methods remove a unit's
 * regular intents, its direct-attack intents, or its whole entry. SetAiIntent and
 * SetAiDirectAttackIntent register the unit on first use and store the intent. They may add a
 * rotation change, then add an intent-set change. The three retarget methods read a unit's stored
 * regular intent back through TryGetIntent, work out a new target position and store it again
 * through SetAiIntent, so they share its checks for removed or dead units and its change output.
 */
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// Holds no state of its own. Each method works on databases passed in or fetched from
    /// worldState, and other systems hear of its effects only through the entries it appends to
    /// worldStateChanges.
    /// </summary>
    public static class AIActionIntentDBHelper
    {
        /// <summary>
        /// Drops the unit from the intent DB entirely and adds both cleared changes, so a consumer
        /// of either change kind learns that this unit's regular and direct-attack intents are
        /// gone.
        /// </summary>
        public static void UnregisterAllAIUnitIntents(
            AIActionIntentDB aiActionIntentDB,
            EntityHandle removeIntentsFromUnitHandle,
            WorldStateChanges worldStateChanges)
        {
            aiActionIntentDB.UnregisterEntity(removeIntentsFromUnitHandle);
            worldStateChanges.Add(new WorldStateChangeAiActionIntentCleared(removeIntentsFromUnitHandle));
            worldStateChanges.Add(new WorldStateChangeAiActionDirectAttackIntentCleared(removeIntentsFromUnitHandle));
        }

        /// <summary>
        /// Clears only regular intents. The unit stays registered and any direct-attack intent is
        /// left in place, so only the regular cleared change is added.
        /// </summary>
        public static void RemoveAIUnitRegularIntents(
            AIActionIntentDB aiActionIntentDB,
            EntityHandle removeIntentsFromUnitHandle,
            WorldStateChanges worldStateChanges)
        {
            aiActionIntentDB.ClearRegularIntentsForUnit(removeIntentsFromUnitHandle);
            worldStateChanges.Add(new WorldStateChangeAiActionIntentCleared(removeIntentsFromUnitHandle));
        }

        /// <summary>
        /// Mirror of RemoveAIUnitRegularIntents for direct-attack intents. Regular intents and the
        /// unit's registration are untouched.
        /// </summary>
        public static void RemoveAIUnitDirectAttackIntents(
            AIActionIntentDB aiActionIntentDB,
            EntityHandle removeIntentsFromUnitHandle,
            WorldStateChanges worldStateChanges)
        {
            aiActionIntentDB.ClearDirectAttackIntentsForUnit(removeIntentsFromUnitHandle);
            worldStateChanges.Add(new WorldStateChangeAiActionDirectAttackIntentCleared(removeIntentsFromUnitHandle));
        }

        /// <summary>
        /// Stores a regular intent that aims an ability at a fixed world position. The
        /// inventVisibility argument is passed on as the intent type. The unit is registered in the
        /// intent DB when it is not there yet, so callers need not register it first. If the unit
        /// is gone or dead, the method returns without storing anything or adding any change.
        /// </summary>
        public static void SetAiIntent(
            EntityHandle abilityOwnerUnitEntityHandle,
            AIActionTimingType intentTiming,
            AIActionIntentTargetOnHitBehavior intentTargetOnHitBehavior,
            AIActionIntentType inventVisibility,
            AbilityData abilityData,
            FixVec2 targetWorldPos,
            bool playAnimationIfNoTargetsHit,
            bool aimAtAttackerOnAllyKilled,
            AIActionIntentDB aIActionIntentDb,
            UnitCombatDB.IReadonly unitCombatDbRo,
            WorldState worldState,
            WorldStateChanges worldStateChanges)
        {
            // The early return below checks the handle's validity again, so an invalid handle also
            // leaves the DB and the change list untouched.
            Log.Assert(LogGroups.Gameplay, abilityOwnerUnitEntityHandle.IsValid, "Expected abilityOwnerUnitEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, intentTiming != AIActionTimingType.None, "Expected intentTiming to be valid");

            bool isAIActionStartingOnNextTurn = intentTiming == AIActionTimingType.OnNextTurn;
            // Only OnNextTurn intents must carry a non-zero on-hit behavior. Other timings may
            // pass 0.
            Log.Assert(LogGroups.Gameplay, !isAIActionStartingOnNextTurn || intentTargetOnHitBehavior != 0, "Expected intentTargetOnHitBehavior to be valid for given intentTiming");

            Log.Info(LogGroups.Gameplay, $"SetAiIntent: AbilityOwnerUnitEntityHandle:{abilityOwnerUnitEntityHandle}-IntentTiming:{intentTiming}-IntentTargetOnHitBehavior:{intentTargetOnHitBehavior}-InventVisibility:{inventVisibility}-AbilityData:{abilityData.DebugName}-TargetWorldPos:{targetWorldPos}-PlayAnimationIfNoTargetsHit:{playAnimationIfNoTargetsHit}");

            // The set command can resolve after the unit was removed from the combat DB or killed.
            // Bailing out here keeps intents from being stored for units that no longer act.
            if (abilityOwnerUnitEntityHandle.IsInvalid ||
                !unitCombatDbRo.GetHasEntity(abilityOwnerUnitEntityHandle) ||
                unitCombatDbRo.GetIsDead(abilityOwnerUnitEntityHandle))
            {
                Log.Info(LogGroups.Gameplay, $"AI unit was removed before set intent command could resolve: {abilityOwnerUnitEntityHandle}");
                return;
            }
            if (!aIActionIntentDb.GetHasEntity(abilityOwnerUnitEntityHandle))
            {
                aIActionIntentDb.RegisterEntity(abilityOwnerUnitEntityHandle);
            }
            // The DB keeps the ability's Guid rather than the AbilityData object. Readers turn it
            // back into data with assetLibrary.TryGetData, as the retarget methods below do.
            aIActionIntentDb.SetIntent(abilityOwnerUnitEntityHandle,
                intentTiming,
                intentTargetOnHitBehavior,
                inventVisibility,
                abilityData.Guid,
                targetWorldPos,
                playAnimationIfNoTargetsHit,
                aimAtAttackerOnAllyKilled);

            // These unit flags are not part of the stored intent. They are read here only so they
            // can travel with the intent-set change.
            bool skipsPauseOnAction = unitCombatDbRo.GetSkipsPauseOnAction(abilityOwnerUnitEntityHandle);
            bool isImmobile = unitCombatDbRo.GetIsImmobile(abilityOwnerUnitEntityHandle);

            TargetInfo.IReadonly targetInfo = abilityData.GetTargetInfo();
            // For dynamic range modes this index selects one entry of the ability's targeting
            // params, so it must lie within that list. For example, index 1 uses the second
            // FixVec2.
            int dynamicTargetingIndex = unitCombatDbRo.GetDynamicTargetingIndex(abilityOwnerUnitEntityHandle);
            RangeMode rangeMode = targetInfo.GetRangeMode();

            // For dynamic modes, the selected entry's X and Y are passed to
            // TryGetArcToWorldPosition. When that yields a position, a rotate change is added
            // before the intent-set change, so consumers see the new facing first. Other range
            // modes add no rotation.
            if (rangeMode == RangeMode.DynamicCone ||
                rangeMode == RangeMode.DynamicStraightLine ||
                rangeMode == RangeMode.DynamicEnemyRadialDistance)
            {
                List<FixVec2> fixVec2Targetings = targetInfo.GetTargetingParamsFixVec2();
                if (CombatEngineHelper.TryGetArcToWorldPosition(
                    worldState, abilityOwnerUnitEntityHandle, fixVec2Targetings[dynamicTargetingIndex].X, fixVec2Targetings[dynamicTargetingIndex].Y, out FixVec2 unitFacingWorldPos))
                {
                    worldStateChanges.Add(WorldStateChangeRotateUnit.CreateInCombat(abilityOwnerUnitEntityHandle, unitFacingWorldPos));
                }
            }

            // The change carries the AbilityData and the target position. The on-hit behavior, the
            // no-hit animation flag and the aim flag are not included.
            worldStateChanges.Add(new WorldStateChangeAiActionIntentSet(abilityOwnerUnitEntityHandle,
                intentTiming,
                inventVisibility,
                abilityData,
                targetWorldPos,
                skipsPauseOnAction,
                isImmobile));
        }

        /// <summary>
        /// Stores an intent that attacks a unit chosen by team and position filters and by distance
        /// limits, instead of a fixed position. Unlike SetAiIntent, it fetches its databases from
        /// worldState itself. The facing step reads the unit's current direct target from the
        /// combat DB.
        /// </summary>
        public static void SetAiDirectAttackIntent(
           EntityHandle abilityOwnerUnitHandle,
           AIActionIntentType inventVisibility,
           AbilityData abilityData,
           TeamAlignment targetUnitTeamFilter,
           TargetFilterMode targetUnitPositionFilter,
           bool abilityMustReachTarget,
           bool playAnimationIfNoTargetsHit,
           Fix maxAbilityDistance,
           Fix maxAbilityDistanceWithoutMoving,
           Fix preferredDistanceFromTarget,
           Fix optionalAttackMoveDistanceCap,
           bool canMoveToReachTarget,
           bool aimAtAttackerOnAllyKilled,
           WorldEngine worldEngine,
           AssetLibrary assetLibrary,
           WorldState worldState,
           WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, abilityOwnerUnitHandle.IsValid, "Expected abilityOwnerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, targetUnitTeamFilter != TeamAlignment.None, "Expected targetUnitTeamFilter to be valid");

            Log.Info(LogGroups.Gameplay, $"SetAiDirectAttackIntent: AbilityOwnerUnitEntityHandle:{abilityOwnerUnitHandle}-InventVisibility:{inventVisibility}-AbilityData:{abilityData.DebugName}-PlayAnimationIfNoTargetsHit:{playAnimationIfNoTargetsHit}-MaxAbilityDistance:{maxAbilityDistance}-MaxAbilityDistanceWithoutMoving:{maxAbilityDistanceWithoutMoving}-PreferredDistanceFromTarget:{preferredDistanceFromTarget}");

            UnitCombatDB.IReadonly unitCombatDb = worldState.GetUnitCombatDBRo();
            AIActionIntentDB aIActionIntentDb = worldState.GetAIActionIntentDB();
            WorldBoardDB.IReadonly worldBoardDB = worldState.GetWorldBoardDBRo();

            // Same guard as in SetAiIntent: a removed or dead unit gets no intent and no change.
            if (abilityOwnerUnitHandle.IsInvalid ||
                !unitCombatDb.GetHasEntity(abilityOwnerUnitHandle) ||
                unitCombatDb.GetIsDead(abilityOwnerUnitHandle))
            {
                Log.Info(LogGroups.Gameplay, $"AI unit was removed before set intent command could resolve: {abilityOwnerUnitHandle}");
                return;
            }
            if (!aIActionIntentDb.GetHasEntity(abilityOwnerUnitHandle))
            {
                aIActionIntentDb.RegisterEntity(abilityOwnerUnitHandle);
            }

            // All filters, distance limits and movement flags are stored. The change added below
            // carries only the three distances, not the filters or the move cap.
            aIActionIntentDb.SetDirectAttackIntent(
                abilityOwnerUnitHandle,
                inventVisibility,
                abilityData.Guid,
                targetUnitTeamFilter,
                targetUnitPositionFilter,
                abilityMustReachTarget,
                playAnimationIfNoTargetsHit,
                maxAbilityDistance,
                maxAbilityDistanceWithoutMoving,
                preferredDistanceFromTarget,
                optionalAttackMoveDistanceCap,
                canMoveToReachTarget,
                aimAtAttackerOnAllyKilled
                );

            //Update unit facing
            EntityHandle directTarget = unitCombatDb.GetDirectTargetEntityHandle(abilityOwnerUnitHandle);
            // Facing is updated only when the unit already has a valid direct target. Without one,
            // no rotation is requested and only the set change is added.
            if (directTarget.IsValid)
            {
                // Turns the unit toward the target's current board position through AIMoveHelper,
                // which receives the same change list.
                AIMoveHelper.RotateUnit(abilityOwnerUnitHandle, worldBoardDB.GetEntityPosition(directTarget), worldEngine, worldState, worldStateChanges);
            }

            worldStateChanges.Add(new WorldStateChangeAiActionDirectAttackIntentSet(
                abilityOwnerUnitHandle,
                inventVisibility,
                abilityData,
                maxAbilityDistance,
                maxAbilityDistanceWithoutMoving,
                preferredDistanceFromTarget));
        }

        /// <summary>
        /// Points entHandle's intent at entityToFaceHandle, which must be a living opponent of it.
        /// Direct-attack units only switch their direct target. Units with a regular intent get a
        /// new target position. When positionOverride is given, it replaces both the facing
        /// position and the computed target position.
        /// </summary>
        public static void UpdateIntentOnAllyKilled(
            EntityHandle entHandle,
            EntityHandle entityToFaceHandle,            
            WorldEngine worldEngine,
            WorldState worldState,
            WorldStateNavigation.IReadonly navigationRo,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            FixVec2? positionOverride = null)
        {
            WorldBoardDB.IReadonly worldBoardDb = worldState.GetWorldBoardDBRo();  
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            AIActionIntentDB aIActionIntentDb = worldState.GetAIActionIntentDB();
            TotemDB.IReadonly totemDb = worldState.GetTotemDBRo();

            // Both units must be present in the combat DB. If either is missing, nothing changes.
            if (!unitCombatDb.GetHasEntity(entityToFaceHandle) || !unitCombatDb.GetHasEntity(entHandle))
            {
                return;
            }
            if (unitCombatDb.GetIsDead(entityToFaceHandle))
            {
                return;
            }

            Team entityToFaceHandleTeam = unitCombatDb.GetTeam(entityToFaceHandle);
            Team entHandleTeam = unitCombatDb.GetTeam(entHandle);
            // Continues only for Opponent. For example, two units on the same team return here
            // without touching any intent.
            TeamAlignment teamAlignment = TeamAlignmentHelper.GetTeamAlignment(entHandleTeam, entityToFaceHandleTeam);
            if (teamAlignment != TeamAlignment.Opponent)
            {
                return;
            }

            FixVec2 entityToFacePosition = worldBoardDb.GetEntityPosition(entityToFaceHandle);
            if (positionOverride.HasValue)
            {
                entityToFacePosition = positionOverride.Value;
            }

            // For now, we are letting direct attack intent units retarget to whoever is dying, they will hunt them down til they are dead
            if (aIActionIntentDb.IntentIsDirectAttack(entHandle))
            {
                // Only the direct-target handle changes on this path. No entry is added to
                // worldStateChanges and no rotation is requested.
                unitCombatDb.SetDirectTargetEntityHandle(entHandle, entityToFaceHandle);
            }
            else if (aIActionIntentDb.TryGetIntent(
                entHandle,
                out AIActionTimingType retargetIntentTiming,
                out AIActionIntentTargetOnHitBehavior retargetIntentTargetOnHitBehavior,
                out AIActionIntentType retargetInventVisibility,
                out string retargetAbilityDataGuid,
                out FixVec2 retargetTargetWorldPos,
                out bool retargetPlayAnimationIfNoTargetsHit,
                out string retargetItemDataGuid,
                out int retargetItemTrackStartIndex,
                out bool retargetAimAtAttackerOnAllyKilled
                ))
            {
                // Bail out if the target is not opponent
                if (assetLibrary.TryGetData(retargetAbilityDataGuid, out AbilityData retargetAbilityData))
                {
                    TargetInfo.IReadonly now = retargetAbilityData.GetTargetInfo();
                    // teamAlignment is Opponent at this point, so the mask keeps only the
                    // ability's opponent bit. For example, an ally-only ability masks to a
                    // different value and the stored intent is left as it was.
                    if ((now.GetTeamAlignment() & teamAlignment) != TeamAlignment.Opponent)
                    {
                        return;
                    }

                    // An override wins outright. Otherwise TargetSelector derives a position from
                    // the ability's target info around the faced unit's board position.
                    FixVec2 targetWorldPos = positionOverride ?? TargetSelector.FindTargetPosition(
                        entHandle,
                        retargetAbilityData.GetTargetInfo(),                        
                        entityToFacePosition,
                        worldState,
                        worldBoardDb,
                        totemDb
                        );
                    // Re-storing through SetAiIntent keeps the old timing, on-hit behavior,
                    // visibility and flags, and replaces only the target position. It also repeats
                    // the dead-unit check and may add a rotation and an intent-set change.
                    SetAiIntent(
                        entHandle,
                        retargetIntentTiming,
                        retargetIntentTargetOnHitBehavior,
                        retargetInventVisibility,
                        retargetAbilityData,
                        targetWorldPos,
                        retargetPlayAnimationIfNoTargetsHit,
                        retargetAimAtAttackerOnAllyKilled,
                        aIActionIntentDb,
                        unitCombatDb,
                        worldState,
                        worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Aims the unit's stored regular intent at the closest opponent. If there is no intent,
        /// the ability asset is not found, or PickAbilityTarget fails, the intent stays as it was.
        /// </summary>
        public static void RetargetAIIntent(            
            EntityHandle entHandle,            
            WorldEngine worldEngine,
            WorldState worldState,
            WorldStateNavigation.IReadonly navigationRo,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            if (worldState.GetAIActionIntentDB().TryGetIntent(
                entHandle,
                out AIActionTimingType retargetIntentTiming,
                out AIActionIntentTargetOnHitBehavior retargetIntentTargetOnHitBehavior,
                out AIActionIntentType retargetInventVisibility,
                out string retargetAbilityDataGuid,
                out FixVec2 retargetTargetWorldPos,
                out bool retargetPlayAnimationIfNoTargetsHit,
                out string retargetItemDataGuid,
                out int retargetItemTrackStartIndex,
                out bool retargetAimAtAttackerOnAllyKilled
                ))
            {
                WorldBoardDB.IReadonly worldBoardDb = worldState.GetWorldBoardDBRo();
                UnitCombatDB.IReadonly unitCombatDb = worldState.GetUnitCombatDBRo();
                AIActionIntentDB aIActionIntentDb = worldState.GetAIActionIntentDB();

                if (assetLibrary.TryGetData(retargetAbilityDataGuid, out AbilityData retargetAbilityData))
                {
                    FixVec2 entityPosition = worldBoardDb.GetEntityPosition(entHandle);

                    // Retarget
                    EntityHandle combatZoneHandle = unitCombatDb.GetCombatZoneEntityHandle(entHandle);
                    Team entityTeam = unitCombatDb.GetTeam(entHandle);
                    // The previously stored position is ignored. The new target is searched among
                    // opponents, with the closest filter, using the unit's combat zone, team and
                    // current board position. The change list is also passed to PickAbilityTarget.
                    if (CombatEngineHelper.PickAbilityTarget(
                        entHandle,
                        TeamAlignment.Opponent,
                        TargetFilterMode.Closest,
                        retargetAbilityData,
                        false,
                        retargetIntentTiming,
                        combatZoneHandle,
                        entityTeam,
                        entityPosition,
                        true,
                        worldEngine,
                        assetLibrary,
                        worldState,
                        worldStateChanges,
                        out EntityHandle chosenTarget,
                        out FixVec2 chosenTargetPosition,
                        out bool hasUnitTarget))
                    {
                        // Only the chosen target's position goes into the intent. The timing,
                        // behavior and flags are copied from the intent just read.
                        SetAiIntent(
                            entHandle,
                            retargetIntentTiming,
                            retargetIntentTargetOnHitBehavior,
                            retargetInventVisibility,
                            retargetAbilityData,
                            chosenTargetPosition,
                            retargetPlayAnimationIfNoTargetsHit,
                            retargetAimAtAttackerOnAllyKilled,
                            aIActionIntentDb,
                            unitCombatDb,
                            worldState,
                            worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Shifts a stored regular intent's target position by translation. For example, a target
        /// at (3,4) with translation (1,-2) becomes (4,2). If the unit has no intent or the ability
        /// asset is not found, nothing changes.
        /// </summary>
        public static void TranslateAIIntent(            
            EntityHandle entHandle,
            FixVec2 translation,
            WorldState worldState,           
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            if (worldState.GetAIActionIntentDB().TryGetIntent(
                entHandle,
                out AIActionTimingType retargetIntentTiming,
                out AIActionIntentTargetOnHitBehavior retargetIntentTargetOnHitBehavior,
                out AIActionIntentType retargetInventVisibility,
                out string retargetAbilityDataGuid,
                out FixVec2 retargetTargetWorldPos,
                out bool retargetPlayAnimationIfNoTargetsHit,
                out string retargetItemDataGuid,
                out int retargetItemTrackStartIndex,
                out bool retargetAimAtAttackerOnAllyKilled
                ))
            {
                UnitCombatDB.IReadonly unitCombatDb = worldState.GetUnitCombatDBRo();
                AIActionIntentDB aIActionIntentDb = worldState.GetAIActionIntentDB();

                if (assetLibrary.TryGetData(retargetAbilityDataGuid, out AbilityData retargetAbilityData))
                {
                    RangeMode retargetRangeMode = retargetAbilityData.GetTargetInfo().GetRangeMode();
                    // Unit-based range modes (DirectUnit, EnemyRadialDistance, SelectUnit) keep
                    // their stored position. The intent is re-stored in every case, so
                    // SetAiIntent's checks, any rotation and the intent-set change happen either
                    // way.
                    if (retargetRangeMode != RangeMode.DirectUnit &&
                        retargetRangeMode != RangeMode.EnemyRadialDistance &&
                        retargetRangeMode != RangeMode.SelectUnit)
                    {
                        retargetTargetWorldPos = retargetTargetWorldPos + translation;
                    }

                    SetAiIntent(
                        entHandle,
                        retargetIntentTiming,
                        retargetIntentTargetOnHitBehavior,
                        retargetInventVisibility,
                        retargetAbilityData,
                        retargetTargetWorldPos,
                        retargetPlayAnimationIfNoTargetsHit,
                        retargetAimAtAttackerOnAllyKilled,
                        aIActionIntentDb,
                        unitCombatDb,
                        worldState,
                        worldStateChanges);
                }
            }
        }
    }
}
