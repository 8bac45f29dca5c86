/*
 * Drives one AI unit's turn step: playing a chosen ability, carrying out a chosen movement, and
 * choosing the unit or point an ability aims at. AIPlayAbility branches on the ability's timing.
 * It plays Immediate abilities at once, stores OnNextTurn abilities as a positional intent, and
 * stores OnNextTurnDirectAttack abilities as a unit-tracking intent whose reach includes the
 * unit's movement. Each branch calls PickAbilityTarget, which scans every unit in the owner's
 * combat zone. That method also reads, clears or writes the owner's stored direct target in
 * UnitCombatDB, so the order of these calls matters. The shared occupied-space lists passed in are
 * appended to as threats are placed, so later units in the same evaluation see them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static partial class CombatEngineHelper
    {
        /// <summary>
        /// Returns true when the ability was played or an intent was stored; only then is the
        /// action stack resolved. The OnNextTurnDirectAttack branch reports success even when no
        /// target is found. transitionAlreadyTriggered is set to true whenever this call issues or
        /// queues a state change, so later calls sharing the same ref see it.
        /// existingOccupiedTargets may be null, in which case no threat space is recorded.
        /// </summary>
        public static bool AIPlayAbility(EntityHandle abilityOwnerEntHandle, FixVec2 pos, UnitData unitData, AIActionDataWrapper selectedAction, AIAbilityData selectedAbility,
            int currentEvaluationBlockIndex, int selectedActionIndex, ref string transitionToStateName, ref bool transitionAlreadyTriggered, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, List<UnitOccupiedSpace> existingOccupiedTargets = null)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            AIActionIntentDB aIActionIntentDb = worldState.GetAIActionIntentDB();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            bool successfullyTriggered = false;
            AbilityData selectedSOAbilityData = selectedAbility.GetAbility();
            AIActionTimingType selectedAbilityTiming = selectedAbility.GetTiming();
            EntityHandle abilityOwnerCombatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(abilityOwnerEntHandle);
            Team abilityOwnerTeam = unitCombatDb.GetTeam(abilityOwnerEntHandle);
            TargetInfo.IReadonly selectedAbilityTargetInfo = selectedSOAbilityData.GetTargetInfo();
            RangeMode selectedAbilityRangeMode = selectedAbilityTargetInfo.GetRangeMode();
            // A direct-attack intent is logged as an error when the range mode is not
            // DirectUnitIgnoreRange, but execution still continues into the switch below.
            if (selectedAbilityTiming == AIActionTimingType.OnNextTurnDirectAttack && selectedAbilityRangeMode != RangeMode.DirectUnitIgnoreRange)
            {
                string unitName = unitCombatDb.GetHasEntity(abilityOwnerEntHandle) ? unitCombatDb.GetDisplayName(abilityOwnerEntHandle) : String.Empty;
                Log.Error(LogGroups.Gameplay, $"OnNextTurnDirectAttack intention requires DirectUnitIgnoreRange range mode - {unitName} {abilityOwnerEntHandle} - {selectedSOAbilityData.DebugName}");
            }
            switch (selectedAbilityTiming)
            {
                case AIActionTimingType.Immediate:
                {
                    // The behaviour flag drives both the avoidance scoring inside
                    // PickAbilityTarget and whether a threat space is recorded below.
                    AIStateTargetBehaviorFlag behaviorFlag = selectedAbility.GetAIStateTargetBehaviorFlag();
                    if (PickAbilityTarget(abilityOwnerEntHandle, selectedAction, selectedAbility, selectedAbilityTiming, abilityOwnerCombatZoneEntityHandle, abilityOwnerTeam, pos,
                        worldEngine, assetLibrary, worldState, worldStateChanges, out EntityHandle target, out FixVec2 targetPos, out bool isMultiTarget, behaviorFlag, existingOccupiedTargets))
                    {
                        // A multi-target pick passes no single unit, so the ability is played at
                        // targetPos only.
                        EntityHandle? possibleTarget = !isMultiTarget ? target : (EntityHandle?)null;
                        // Only the AvoidThreat flag records the new threat area here, whereas the
                        // OnNextTurn branch records it for any flag.
                        if (existingOccupiedTargets != null && behaviorFlag == AIStateTargetBehaviorFlag.AvoidThreat && TryGetOccupiedSpaceForThreat(abilityOwnerEntHandle, selectedAbility.GetAbility(), pos, targetPos, out var occupiedSpaceForThreat, worldState, assetLibrary))
                        {
                            existingOccupiedTargets.Add(occupiedSpaceForThreat);
                        }
                        // Asserts that the world command queue is empty before this ability adds
                        // to it; the queue is resolved once, at the end of the method.
                        Log.Assert(LogGroups.Gameplay, worldEngine.IsWorldCommandQueueEmpty());
                        if(CanTriggerAIStateTransition(abilityOwnerEntHandle, selectedAction, transitionAlreadyTriggered, transitionToStateName, currentEvaluationBlockIndex, selectedActionIndex, out string newState))
                        {
                           // The immediate state change is applied before the ability is played,
                           // unlike the intent branches, which only queue it in AIActionIntentDB.
                           TransitionToNewAIStateImmediately(abilityOwnerEntHandle, unitData, newState, $"Immediate attack triggered: {selectedSOAbilityData.DebugName}", unitCombatDb, worldStateChanges); 
                           transitionAlreadyTriggered = true;
                        }
                        AbilityDBHelper.PlayAbilityWithoutCost(abilityOwnerEntHandle, selectedSOAbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid,
                            null, null, targetPos, possibleTarget, selectedAbility.GetPlayAnimationIfNoTargetsHit(), false, worldEngine, worldState, assetLibrary, worldStateChanges);
                        successfullyTriggered = true;
                    }
                    else
                    {
                        Log.Info(LogGroups.Gameplay, $"AI (UnitEntityHandle: {abilityOwnerEntHandle}) was unable to pick a target when triggering ability: {selectedSOAbilityData.DebugName}");
                    }
                }
                    break;
                // Stores a positional intent instead of playing the ability; the target position
                // is fixed now and not re-tracked later.
                case AIActionTimingType.OnNextTurn:
                {
                    if (PickAbilityTarget(abilityOwnerEntHandle, selectedAction, selectedAbility, selectedAbilityTiming, abilityOwnerCombatZoneEntityHandle, abilityOwnerTeam, pos,
                        worldEngine, assetLibrary, worldState, worldStateChanges, out _, out FixVec2 targetPos, out bool isMultiTarget, selectedAbility.GetAIStateTargetBehaviorFlag(), existingOccupiedTargets))
                    {
                        AIActionIntentTargetOnHitBehavior intentTargetOnHitBehavior = selectedAbility.GetIntentTargetOnHitBehavior();
                        AIActionIntentType intentType = selectedAbility.GetIntent();
                        bool playAnimIfNoTargetHit = selectedAbility.GetPlayAnimationIfNoTargetsHit();
                        Log.Assert(LogGroups.Gameplay, worldEngine.IsWorldCommandQueueEmpty());
                        AIActionIntentDBHelper.SetAiIntent(abilityOwnerEntHandle, selectedAbilityTiming, intentTargetOnHitBehavior, intentType, selectedSOAbilityData, 
                            targetPos, playAnimIfNoTargetHit, selectedAbility.AimAtAttackerOnAllyKilled, aIActionIntentDb, unitCombatDb, worldState, worldStateChanges);
                        // Unlike the Immediate branch, the threat area is recorded whatever the
                        // behaviour flag is, as long as a list was supplied.
                        if (existingOccupiedTargets != null && TryGetOccupiedSpaceForThreat(abilityOwnerEntHandle, selectedAbility.GetAbility(), pos, targetPos, out var occupiedSpaceForThreat, worldState, assetLibrary))
                        {
                            existingOccupiedTargets.Add(occupiedSpaceForThreat);
                        }
                        // The countdown status effect is only applied once a target was found and
                        // the intent stored.
                        SetAbilityCountdownStatusEffect(selectedAbility, abilityOwnerEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                        if(CanTriggerAIStateTransition(abilityOwnerEntHandle, selectedAction, transitionAlreadyTriggered, transitionToStateName, currentEvaluationBlockIndex, selectedActionIndex, out string newState))
                        {
                            Log.Info(LogGroups.Gameplay, $"Unit has queued state transition for intent. Context: Intent set: {selectedSOAbilityData.DebugName}. Intent Type: {selectedAbilityTiming} - Target State: {newState} - UnitHandle - {abilityOwnerEntHandle} - UnitData: {unitData.DebugName}");
                            // The transition is stored on the intent and not applied now, so it
                            // takes effect together with the pending ability.
                            aIActionIntentDb.SetAIStateTransitionIntent(abilityOwnerEntHandle, newState);
                            transitionAlreadyTriggered = true;
                        }
                        successfullyTriggered = true;
                    }
                    else
                    {
                        Log.Info(LogGroups.Gameplay, $"AI (UnitEntityHandle: {abilityOwnerEntHandle}) was unable to pick a target when setting intent for ability: {selectedSOAbilityData.DebugName}");
                    }
                }
                    break;
                // Stores an intent that follows a unit, not a point. The countdown is applied
                // first and this branch never fails, even when no target is found.
                case AIActionTimingType.OnNextTurnDirectAttack:
                {
                    SetAbilityCountdownStatusEffect(selectedAbility, abilityOwnerEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                    AIActionIntentType intentType = selectedAbility.GetIntent();
                    bool playAnimIfNoTargetHit = selectedAbility.GetPlayAnimationIfNoTargetsHit();
                    // maxRangeFix becomes the attack range extended by movement.
                    // maxMoveDistanceFix keeps the ability's bare max range and is passed
                    // separately.
                    Fix maxRangeFix = selectedAbilityTargetInfo.GetRangeRo().GetMaxRange();
                    Fix maxMoveDistanceFix = maxRangeFix;
                    Fix moveDistance = AIMoveHelper.GetUnitMaxMoveDistance(abilityOwnerEntHandle, unitCombatDb, globalGameData);
                    Fix preferredDistance = Fix.Zero;
                    // Defaults apply when the action has no direct-attack movement data: preferred
                    // distance zero, and the unit may move to reach its target.
                    bool moveToAttack = true;
                    if (selectedAction.TryGetDirectAttackMovementData(out AIMovementData directAttackMovementData))
                    {
                        preferredDistance = directAttackMovementData.GetPreferredDistance();
                        moveToAttack = directAttackMovementData.GetCanMoveToReachTarget();
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, "Failed to get movement data for direct attack intent ability: " + selectedSOAbilityData.DebugName);
                    }
                    Fix maxMovementDistanceCap = directAttackMovementData.GetMovementDistanceCap();
                    if (moveToAttack)
                    {
                        // A positive cap that is smaller than the unit's move distance limits the
                        // extension. For example, with range 3 and move distance 5: a cap of 2
                        // gives 5, a cap of 0 gives 8, and a cap of 7 gives 8.
                        if (maxMovementDistanceCap > Fix.Zero && maxMovementDistanceCap < moveDistance)
                        {
                            maxRangeFix += maxMovementDistanceCap;
                        }
                        else
                        {
                            maxRangeFix += moveDistance;
                        }
                    }

                    Log.Assert(LogGroups.Gameplay, worldEngine.IsWorldCommandQueueEmpty());
                    // Both the extended range and the bare range go into the intent, along with
                    // the action's team and position filters, so the target can be picked again
                    // later with the same rules.
                    AIActionIntentDBHelper.SetAiDirectAttackIntent(abilityOwnerEntHandle, intentType, selectedSOAbilityData, selectedAction.GetTargetUnitTeamFilter(), selectedAction.GetTargetUnitPositionFilter(), 
                        selectedAbility.GetAbilityMustReachTarget(), playAnimIfNoTargetHit, maxRangeFix, maxMoveDistanceFix, preferredDistance, maxMovementDistanceCap, moveToAttack,
                        selectedAbility.AimAtAttackerOnAllyKilled, worldEngine, assetLibrary, worldState, worldStateChanges);
                    // The boolean result and the position are discarded. The call is made for its
                    // effects: on the direct-attack path it stores the chosen unit as the owner's
                    // direct target and turns the owner to face it.
                    PickAbilityTarget(abilityOwnerEntHandle, selectedAction, selectedAbility, selectedAbilityTiming, abilityOwnerCombatZoneEntityHandle, abilityOwnerTeam, pos,
                        worldEngine, assetLibrary, worldState, worldStateChanges, out EntityHandle target, out _, out _);
                    if(CanTriggerAIStateTransition(abilityOwnerEntHandle, selectedAction, transitionAlreadyTriggered, transitionToStateName, currentEvaluationBlockIndex, selectedActionIndex, out string newState))
                    {
                        Log.Info(LogGroups.Gameplay, $"Unit has queued state transition for direct attack intent. Context: Direct Attack Intent set: {selectedSOAbilityData.DebugName}. Target State: {newState} - UnitHandle - {abilityOwnerEntHandle} - UnitData: {unitData.DebugName}");
                        // Queued through the direct-attack slot of AIActionIntentDB, separate from
                        // the positional intent transition used above.
                        aIActionIntentDb.SetAIStateTransitionDirectAttackIntent(abilityOwnerEntHandle, newState);
                        transitionAlreadyTriggered = true;
                    }
                    successfullyTriggered = true;
                }
                    break;
                default:
                    Log.Assert(LogGroups.Gameplay, false, $"Invalid ability timing value when triggering AI ability: {Enum.GetName(typeof(AIActionTimingType), selectedAbilityTiming)}");
                    break;
            }
            
            if (successfullyTriggered)
            {
                // Processes everything queued by the branch above in one pass, tagged with the
                // AIPlayAbility trigger.
                worldEngine.ResolveActionStack(ActionStackResolutionTrigger.AIPlayAbility, worldState, worldStateChanges);
            }
            return successfullyTriggered;
        }

        /// <summary>
        /// Returns true only when a move path was issued. When target picking succeeds but produces
        /// an empty path, the unit only turns toward the closest unit of the opposite team, and the
        /// method returns false. teamOverride is passed through unchanged to every MovePath call.
        /// </summary>
        public static bool AIPlayMovement(EntityHandle movingUnitEntHandle, FixVec2 movingUnitCurrentPos, Fix unitCollisionRadius, AIMovementBehavior unitMovementBehavior, bool canFlee, FixVec2 combatZonePosition,
            Fix combatZoneRadius, AIActionDataWrapper selectedAction, AIMovementData selectedMovement, List<UnitOccupiedSpace> existingUnitOccupiedSpaces, List<UnitOccupiedSpace> existingThreatOccupiedSpaces, List<UnitOccupiedSpace> completedTurnOccupiedSpaces, GlobalGameData globalGameData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool teamOverride = false)
        {
            UnitCombatDB.IReadonly unitCombatDB = worldState.GetUnitCombatDBRo();
            WorldBoardDB.IReadonly worldBoardDB = worldState.GetWorldBoardDBRo();
            bool movementTriggered = false;
            Team movingUnitTeam = unitCombatDB.GetTeam(movingUnitEntHandle);

            using UsingGenericPoolObject<List<FixVec2>> _ = GenericPools.GetList<FixVec2>(out var movePath);
            // A custom move-to behaviour bypasses target scoring entirely when its arc and percent
            // resolve to a world position. If they do not resolve, control falls through to
            // PickMovementTarget.
            if (selectedMovement.IsCustomMoveToBehavior() && TryGetArcToWorldPosition(worldState, movingUnitEntHandle, selectedMovement.GetCustomMoveToArc(), selectedMovement.GetCustomMoveToPercent(), out FixVec2 targetPos))
            {
                // The path starts at the board's stored entity position rather than the
                // movingUnitCurrentPos argument, so it is a two-point straight line.
                movePath.Add(worldBoardDB.GetEntityPosition(movingUnitEntHandle));
                movePath.Add(targetPos);
                
                // A custom facing arc is passed only when the movement asks for custom facing;
                // null leaves the facing to MovePath.
                Fix? customFacingAngle = selectedMovement.GetIsCustomMoveToFacingBehavior() ? selectedMovement.GetCustomMoveToFacingArc() : (Fix?)null;
                AIMoveHelper.MovePath(movingUnitEntHandle, movePath, worldEngine, worldState, assetLibrary, worldStateChanges, true, customFacingAngle, teamOverride);
                movementTriggered = true;
            }
            else if (PickMovementTarget(movingUnitEntHandle, selectedAction, selectedMovement, unitMovementBehavior, canFlee, movingUnitTeam, movingUnitCurrentPos, unitCollisionRadius,
                combatZonePosition, combatZoneRadius, existingUnitOccupiedSpaces, existingThreatOccupiedSpaces, completedTurnOccupiedSpaces, worldEngine, worldState, assetLibrary, movePath))
            {
                if (movePath.Count > 0)
                {
                    // The false and null arguments are the non-custom counterparts of the custom
                    // branch's true and facing angle.
                    AIMoveHelper.MovePath(movingUnitEntHandle, movePath, worldEngine, worldState, assetLibrary, worldStateChanges, false, null, teamOverride);
                    movementTriggered = true;
                }
                else
                {
                    // Fix.MaxInteger is used as the search distance so that any opposite-team unit
                    // in the world can be chosen, however far it is.
                    FixVec2 closestEnemyPosition = AIMoveHelper.GetClosestUnitPosition(movingUnitEntHandle, TeamHelper.GetOppositeTeam(movingUnitTeam), movingUnitCurrentPos, Fix.MaxInteger, worldState);
                    AIMoveHelper.RotateUnit(movingUnitEntHandle, closestEnemyPosition, worldEngine, worldState, worldStateChanges);
                }
            }
            else
            {
                Log.Info(LogGroups.Gameplay, $"AI (UnitEntityHandle: {movingUnitEntHandle}) was unable to pick a target when triggering movement");
            }
            return movementTriggered;
        }
        
        /// <summary>
        /// Adapter that unpacks the action and ability data into the full overload.
        /// canMoveToReachTarget is null when the action has no direct-attack movement data, and in
        /// that case the range is not extended by movement. The timing forwarded is the one read
        /// from selectedAbility, and the threat avoidance weight and radius are always supplied, so
        /// avoidance depends only on the flag and the list.
        /// </summary>
        public static bool PickAbilityTarget(EntityHandle abilityOwnerEntHandle, AIActionDataWrapper selectedAction,
            AIAbilityData selectedAbility,
            AIActionTimingType selectedAbilityTiming,
            EntityHandle abilityOwnerCombatZoneEntityHandle, Team abilityOwnerTeam, FixVec2 abilityOwnerPos,
            WorldEngine worldEngine, AssetLibrary assetLibrary, WorldState worldState, WorldStateChanges worldStateChanges,
            out EntityHandle targetUnitEntityHandle, out FixVec2 targetPos, out bool isMultiTarget,
            AIStateTargetBehaviorFlag targetBehaviorFlag = AIStateTargetBehaviorFlag.None,
            List<UnitOccupiedSpace> existingOccupiedTargets = null)
        {
            bool? canMoveToReachTarget = selectedAction.TryGetDirectAttackMovementData(out AIMovementData directAttackMovementData)
                ? directAttackMovementData.GetCanMoveToReachTarget() : (bool?)null;
            return PickAbilityTarget(abilityOwnerEntHandle, selectedAction.GetTargetUnitTeamFilter(), selectedAction.GetTargetUnitPositionFilter(), selectedAbility.GetAbility(), selectedAbility.GetAbilityMustReachTarget(),
                selectedAbility.GetTiming(), abilityOwnerCombatZoneEntityHandle, abilityOwnerTeam, abilityOwnerPos, canMoveToReachTarget, worldEngine, assetLibrary, worldState, worldStateChanges,
                out targetUnitEntityHandle, out targetPos, out isMultiTarget, targetBehaviorFlag, existingOccupiedTargets, selectedAbility.GetThreatOverlapAvoidanceWeight(),
                selectedAbility.GetThreatOverlapRadius());
        }
        
        
        /// <summary>
        /// Picks a target in stages: a fixed-rotation early exit, the stored direct target, a scan
        /// of every unit in the owner's combat zone, a random offset, a position filter, and
        /// optional threat-avoidance scoring. Returns true with a unit and a position, or false
        /// with targetPos left at zero. For direct-attack timing it also writes the owner's direct
        /// target and turns the owner to face it.
        /// </summary>
        public static bool PickAbilityTarget(EntityHandle abilityOwnerEntHandle, TeamAlignment targetUnitTeamFilter, TargetFilterMode targetUnitPositionFilter,
            AbilityData abilityData, bool abilityMustReachTarget, AIActionTimingType selectedAbilityTiming,
            EntityHandle abilityOwnerCombatZoneEntityHandle, Team abilityOwnerTeam, FixVec2 abilityOwnerPos, bool? canMoveToReachTarget,
            WorldEngine worldEngine, AssetLibrary assetLibrary, WorldState worldState, WorldStateChanges worldStateChanges,
            out EntityHandle targetUnitEntityHandle, out FixVec2 targetPos, out bool isMultiTarget,
            AIStateTargetBehaviorFlag targetBehaviorFlag = AIStateTargetBehaviorFlag.None,
            List<UnitOccupiedSpace> existingOccupiedTargets = null, Fix? targetAvoidanceWeight = null, Fix? targetAvoidanceRadius = null)
        {
            bool foundTarget = false;
            targetUnitEntityHandle = EntityHandle.InvalidEntity;
            targetPos = FixVec2.Zero;
            isMultiTarget = false;
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            // Each call advances the owner's personal RNG seed, so repeated picks for the same
            // unit draw different offsets and tie-breaks while staying deterministic from the
            // stored state.
            RNG rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(abilityOwnerEntHandle, true));
            WorldBoardDB.IReadonly worldBoardDBIReadonly = worldState.GetWorldBoardDBRo();
            TotemDB.IReadonly totemDBIReadonly = worldState.GetTotemDBRo();
            WorldStatePhysics.IReadonly worldStatePhysics = worldState.GetPhysicsRo();
            WorldBoardDB.IReadonly worldBoardDBReadonly = worldState.GetWorldBoardDBRo();
            
            TargetInfo.IReadonly selectedAbilityTargetInfo = abilityData.GetTargetInfo();
            
            bool rangeValid;
            WorldStateNavigation.IReadonly navigationWorldState = worldEngine.GetNavigationRo();

            // Abilities with a fixed rotation skip the unit scan entirely: the position comes
            // straight from TargetSelector, and the target handle stays invalid.
            if (selectedAbilityTargetInfo.FixedRotation)
            {
                targetPos = TargetSelector.FindTargetPosition(abilityOwnerEntHandle, selectedAbilityTargetInfo,
                    abilityOwnerPos, worldState, worldBoardDBIReadonly, totemDBIReadonly);
                return true;
            }

            switch (selectedAbilityTargetInfo.GetRangeMode())
            {
                // Self and team modes preset the owner as the target, but foundTarget stays false
                // and the unit scan below still runs. The filtered search then assigns the handle
                // and position through its out parameters, so only isMultiTarget outlasts it.
                case RangeMode.SelfImmediate:
                    rangeValid = true;
                    targetUnitEntityHandle = abilityOwnerEntHandle;
                    targetPos = worldBoardDBIReadonly.GetEntityPosition(abilityOwnerEntHandle);
                    foundTarget = false;
                    break;
                case RangeMode.TeamImmediate:
                    rangeValid = true;
                    targetUnitEntityHandle = abilityOwnerEntHandle;
                    targetPos = worldBoardDBIReadonly.GetEntityPosition(abilityOwnerEntHandle);
                    isMultiTarget = true;
                    foundTarget = false;
                    break;
                case RangeMode.RadialDistance:
                case RangeMode.PathDistance:
                case RangeMode.DirectUnit:
                case RangeMode.Cone:
                case RangeMode.StraightLine:
                case RangeMode.SkillShot:
                case RangeMode.DirectUnitIgnoreRange:
                case RangeMode.EnemyRadialDistance:
                case RangeMode.TotemRadialDistance:
                case RangeMode.SelectUnit:
                case RangeMode.StraightLineVariableRange:
                case RangeMode.DynamicTorus:
                case RangeMode.DynamicStraightLine:
                case RangeMode.DynamicCone:
                case RangeMode.DynamicEnemyRadialDistance:
                case RangeMode.RuhnstoneStraightLineTargetLimit:
                case RangeMode.ScaledRadialDistance:
                case RangeMode.Bounce_PlayerOnly:
                case RangeMode.Spread_PlayerOnly:
                {
                    rangeValid = true;
                }
                    break;
                // An unknown range mode leaves rangeValid false, so the method returns false with
                // the default outputs.
                default:
                    rangeValid = false;
                    Log.Assert(LogGroups.Gameplay, false, "Unknown target range mode when trying to pick target position for AI ability: " + Enum.GetName(typeof(RangeMode), selectedAbilityTargetInfo.GetRangeMode()));
                    break;

            }
            if(rangeValid)
            {
                // Two candidate lists, each sized to the unit count: units within reach, and
                // direct-attack units beyond reach that are used only as a fallback.
                List<Target> possibleTargetsUnits = new List<Target>(unitCombatDB.GetNumUnits());
                List<Target> possibleDirectAttackTargetsUnits = new List<Target>(unitCombatDB.GetNumUnits());

                GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                // Decides below whether units that are dead but not permanently dead can still be
                // targeted.
                bool anyPlayersAliveInCombatZone = UnitCombatDBHelper.AreAnyPlayersAliveInCombatZone(unitCombatDB, abilityOwnerCombatZoneEntityHandle);
                EntityHandle directTargetEntityHandle = unitCombatDB.GetDirectTargetEntityHandle(abilityOwnerEntHandle);
                bool directTargetIsLocked = unitCombatDB.GetDirectTargetIsLocked(abilityOwnerEntHandle);
                Fix maxRange = selectedAbilityTargetInfo.GetRangeRo().GetMaxRange();
                Fix moveDistance = AIMoveHelper.GetUnitMaxMoveDistance(abilityOwnerEntHandle, unitCombatDB, globalGameData);
                // Only an explicit true extends the range. For example, a max range of 4 plus a
                // move distance of 3 gives a reach of 7.
                if (canMoveToReachTarget.HasValue && canMoveToReachTarget.Value)
                {
                    maxRange += moveDistance;
                }

                // The stored direct target is kept only for direct-attack timing. Any other timing
                // clears it, which also disables the fallback further below.
                if (selectedAbilityTiming == AIActionTimingType.OnNextTurnDirectAttack)
                {
                    if (directTargetEntityHandle.IsValid)
                    {
                        FixVec2 directTargetPosition = worldBoardDBIReadonly.GetEntityPosition(directTargetEntityHandle);
                        Fix directTargetDistanceSquared = (directTargetPosition - abilityOwnerPos).GetSqrMagnitude();

                        // Distances are compared squared to avoid a square root. With a reach of
                        // 7, a target at an offset of (5,5) has a squared distance of 50, which is
                        // more than 49, so it is kept only if the lock is set. A dead direct
                        // target is never returned here.
                        if (!unitCombatDB.GetIsDead(directTargetEntityHandle) && (directTargetIsLocked || directTargetDistanceSquared <= FixMath.Square(maxRange)))
                        {
                            targetUnitEntityHandle = directTargetEntityHandle;
                            targetPos = directTargetPosition;
                            return true;
                        }
                    }
                }
                else
                {
                    unitCombatDB.SetDirectTargetEntityHandle(abilityOwnerEntHandle, EntityHandle.InvalidEntity);
                    directTargetEntityHandle = EntityHandle.InvalidEntity;
                }

                // Each unit in the combat DB is checked against the spawn state, death state,
                // combat zone and team filters before any range test.
                foreach (var possibleTargetEntHandle in unitCombatDB.GetUnits())
                {
                    if(unitCombatDB.IsPreSpawned(possibleTargetEntHandle))
                    {
                        continue;
                    }
                    // While any player is alive in the zone, every dead unit is skipped; otherwise
                    // only permanently dead units are skipped.
                    if(anyPlayersAliveInCombatZone)
                    {
                        if(unitCombatDB.GetIsDead(possibleTargetEntHandle))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // All players are dead, target dead enemies
                        if (unitCombatDB.IsPermanentlyDead(possibleTargetEntHandle))
                        {
                            continue;
                        }
                    }
                    // The team test is a bitmask overlap, so a filter that includes several
                    // alignments accepts any of them.
                    if (abilityOwnerCombatZoneEntityHandle == unitCombatDB.GetCombatZoneEntityHandle(possibleTargetEntHandle) && (TeamAlignmentHelper.GetTeamAlignment(abilityOwnerTeam, unitCombatDB.GetTeam(possibleTargetEntHandle)) & targetUnitTeamFilter) != 0)
                    {
                        FixVec2 possibleTargetPos = worldBoardDBIReadonly.GetEntityPosition(possibleTargetEntHandle);
                        Fix possibleTargetDistanceSquared = (possibleTargetPos - abilityOwnerPos).GetSqrMagnitude();
                        FixVec2 checkTargetPosition = possibleTargetPos;
                        bool containsTarget = false;
                        // Direct attacks test plain radial reach. Other timings use
                        // TargetSelector, which may also move checkTargetPosition to the point the
                        // ability would actually hit.
                        if (selectedAbilityTiming == AIActionTimingType.OnNextTurnDirectAttack)
                        {
                            containsTarget = possibleTargetDistanceSquared <= FixMath.Square(maxRange);
                        }
                        else if (TargetSelector.ContainsTarget(abilityOwnerEntHandle, abilityOwnerTeam, possibleTargetEntHandle, selectedAbilityTargetInfo, false, possibleTargetPos, out checkTargetPosition, worldState))
                        {
                            containsTarget = true;
                        }
                        else
                        {
                            // When the ability need not reach its target, out-of-range units still
                            // count as valid candidates.
                            if(!abilityMustReachTarget)
                            {
                                containsTarget = true;
                            }
                        }

                        // For direct-attack timing every unit that passes the filters enters this
                        // block; out-of-reach ones go to the fallback list.
                        if (selectedAbilityTiming == AIActionTimingType.OnNextTurnDirectAttack || containsTarget)
                        {
                            // The offset bounds are clamped so that 0 ≤ min ≤ max. For example,
                            // min -1 and max 0.5 become 0 and 0.5. A max of zero disables the
                            // offset entirely.
                            Fix minTargetOffsetFix = FixMath.Max(Fix.Zero, selectedAbilityTargetInfo.GetMinRandomOffset());
                            Fix maxTargetOffsetFix = FixMath.Max(minTargetOffsetFix, selectedAbilityTargetInfo.GetMaxRandomOffset());
                            if (RangeModeExtensions.IsAITargetRandomizationSupported(selectedAbilityTargetInfo.GetRangeMode()) && maxTargetOffsetFix > Fix.Zero)
                            {
                                // The offset point is chosen by the seeded RNG within the min and
                                // max distance of the candidate's position.
                                checkTargetPosition = RandomPositionHelper.RandomNavigablePointInCircle("Pick Ability Target Random Offset", checkTargetPosition, minTargetOffsetFix, maxTargetOffsetFix, Fix.Zero, false, rng, worldStatePhysics, navigationWorldState, false);
                            }

                            if (containsTarget)
                            {
                                possibleTargetsUnits.Add(new Target { unitEntityHandle = possibleTargetEntHandle, position = checkTargetPosition, distanceSquared = possibleTargetDistanceSquared });
                            }
                            else if (selectedAbilityTiming == AIActionTimingType.OnNextTurnDirectAttack)
                            {
                                possibleDirectAttackTargetsUnits.Add(new Target { unitEntityHandle = possibleTargetEntHandle, position = checkTargetPosition, distanceSquared = possibleTargetDistanceSquared });
                            }
                        }
                    }
                }

                // With nothing in reach, a stored direct target wins over the fallback list, and
                // the owner is not turned toward it. Because other timings cleared the stored
                // target above, this path only applies to direct-attack timing.
                if(possibleTargetsUnits.Count == 0 && directTargetEntityHandle.IsValid)
                {
                    // Prefer to attack the direct target unit even if we can't reach it, but don't move.
                    targetUnitEntityHandle = directTargetEntityHandle;
                    targetPos = worldBoardDBIReadonly.GetEntityPosition(directTargetEntityHandle);
                    return true;
                }
                
                // The position filter chooses one candidate from the in-reach list, using the same
                // RNG for any random choice.
                if (GetFilteredTarget(targetUnitPositionFilter, possibleTargetsUnits, rng, out targetUnitEntityHandle, out targetPos))
                {
                    foundTarget = true;
                    // The candidate position is refined by TargetSelector into the point the
                    // ability is aimed at, before any avoidance scoring.
                    targetPos = TargetSelector.FindTargetPosition(abilityOwnerEntHandle, selectedAbilityTargetInfo, targetPos, worldState, worldBoardDBIReadonly, totemDBIReadonly);
                    // Avoidance scoring needs all four inputs: a behaviour flag, the occupied
                    // list, and both the weight and the radius. If any is missing, the refined
                    // position is kept.
                    if (targetBehaviorFlag != AIStateTargetBehaviorFlag.None && existingOccupiedTargets != null && targetAvoidanceWeight.HasValue && targetAvoidanceRadius.HasValue)
                    {
                        Fix combatZoneFenceRadius = worldState.GetCombatZoneDBRo().GetFenceRadius(abilityOwnerCombatZoneEntityHandle);
                        // The search bound passed to scoring is twice the fence radius; for
                        // example, a fence radius of 10 gives 20.
                        Fix max = combatZoneFenceRadius * 2;
                        FixVec2 combatZonePosition = worldBoardDBReadonly.GetEntityPosition(abilityOwnerCombatZoneEntityHandle);
                        Fix inverseCombatZoneBlightRadius = BlightHelper.GetInverseCombatZoneBlightRadius(unitCombatDB.GetUnits(), worldState, assetLibrary);
                        if(GetHighestScoringTargetPosition(abilityOwnerEntHandle, abilityOwnerPos, targetPos, max, combatZonePosition, combatZoneFenceRadius, existingOccupiedTargets, inverseCombatZoneBlightRadius, worldEngine, worldState, assetLibrary, abilityData, targetBehaviorFlag, targetAvoidanceWeight.Value, targetAvoidanceRadius.Value, out var foundTargetPosition))
                        {
                            // The scored position replaces the target position only when scoring
                            // finds one; otherwise the refined position stands.
                            targetPos = foundTargetPosition;
                        }
                    }
                    
                    if (selectedAbilityTiming == AIActionTimingType.OnNextTurnDirectAttack)
                    {
                        // Remembering the chosen unit lets the next direct-attack pick reuse it
                        // through the early return above.
                        unitCombatDB.SetDirectTargetEntityHandle(abilityOwnerEntHandle, targetUnitEntityHandle);
                        AIMoveHelper.RotateUnit(abilityOwnerEntHandle, worldBoardDBReadonly.GetEntityPosition(targetUnitEntityHandle), worldEngine, worldState, worldStateChanges);
                    }
                }
                else if (GetFilteredTarget(targetUnitPositionFilter, possibleDirectAttackTargetsUnits, rng, out targetUnitEntityHandle, out targetPos))
                {
                    foundTarget = true;
                    targetPos = TargetSelector.FindTargetPosition(abilityOwnerEntHandle, selectedAbilityTargetInfo, targetPos, worldState, worldBoardDBIReadonly, totemDBIReadonly);
                    unitCombatDB.SetDirectTargetEntityHandle(abilityOwnerEntHandle, targetUnitEntityHandle);
                    AIMoveHelper.RotateUnit(abilityOwnerEntHandle, worldBoardDBReadonly.GetEntityPosition(targetUnitEntityHandle), worldEngine, worldState, worldStateChanges);
                }
            }
            return foundTarget;
        }
    }
}
