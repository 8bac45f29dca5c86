/*
 * Moves and turns combat units on the world board and records each move as a world-state change.
 * MovePath checks a multi-point path against the unit's move range, the turn phase and the
 * combat-zone fence, places the unit at the last node and records a move change; RotateUnit does
 * the same for facing. Teleport and TranslateUnit share TranslateImpl. TranslateImpl passes the
 * target through Teleport_CheckMoveToPosition, which handles collision, recursive push-back via
 * FindClosestValidPosition and navmesh snapping, and then clamps the result inside the fence. Each
 * committing method writes board state before it adds a change or runs status-effect or
 * action-stack resolution.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
    public static class AIMoveHelper {
        /// <summary>
        /// Max straight-line move distance is the unit's functional move-speed stat times the
        /// global distance per movement point. For example, a speed of 5 with 2 units per point
        /// gives 10. MovePath compares each path node against this value.
        /// </summary>
        public static Fix GetUnitMaxMoveDistance(EntityHandle unitHandle, UnitCombatDB.IReadonly unitCombatDbRo, GlobalGameData globalGameData) {
            Fix moveSpeed = unitCombatDbRo.GetFunctionalStat(unitHandle, StatIds.MOVE_SPEED);
            Fix distanceEnemyUnitsPerMovementPoint = globalGameData.DistanceEnemyUnitsPerMovementPoint;
            return moveSpeed * distanceEnemyUnitsPerMovementPoint;
        }

        public static void RotateUnit(EntityHandle entityHandle, FixVec2 turnToFaceTargetPos, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges) {
            WorldBoardDB boardDb = worldState.GetWorldBoardDB();
            FixVec2 attackerPostion = boardDb.GetEntityPosition(entityHandle);

            FixVec2 vectorToTarget = turnToFaceTargetPos - attackerPostion;
            // A zero vector means the target sits exactly on the unit, where no angle can be
            // derived. The unit keeps its facing and no change is recorded.
            if (vectorToTarget == FixVec2.Zero) {
                return;
            }

            Fix targetAngle = FixMath.CombatZoneAngle(vectorToTarget);
            // The board rotation is written immediately, while the recorded change carries the
            // target position rather than the computed angle.
            boardDb.SetEntityRotation(entityHandle, targetAngle);

            // add the rotation change to the world state and trigger action stack resolution
            WorldStateChangeRotateUnit rotateUnit = WorldStateChangeRotateUnit.CreateInCombat(entityHandle, turnToFaceTargetPos);
            worldStateChanges.Add(rotateUnit);
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.RotateUnit, worldState, worldStateChanges);
        }

        /// <summary>
        /// Generates WorldStateChange to move the given unit to movePathPosition
        /// </summary>
        /// <param name="movePath">Movement path, does not require current position to be the first point</param>
        public static void MovePath(
            EntityHandle entityHandle,
            IList<FixVec2> movePath,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            bool isCustomMoveToBehavior = false,
            Fix? finalMoveFacingArc = null,
			bool teamOverride = false) {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected setEntHandle to be valid");
            // The last node is where the unit ends up, so a path needs at least one node before
            // that destination.
            Log.Assert(LogGroups.Gameplay, movePath.Count >= 2, "Expected setMovePath to have at least two entries");
            Log.Info(LogGroups.Gameplay, $"MovePath: UnitEntityHandle:{entityHandle}-MovePath.Count:{movePath.Count}-MovePath[0]:{movePath[0]}-MovePath[LastIndex]:{movePath[movePath.Count - 1]}");
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = worldState.GetCombatZoneDBRo();
            WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();
            AIActionIntentDB.IReadonly worldStateAIActionIntentDbRo = worldState.GetAIActionIntentDBRo();
            GlobalGameData worldStateGlobalGameData = assetLibrary.GetOrLoadGlobalGameData();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            EntityHandle combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(entityHandle);
            // Without a valid combat zone or a readable combat state, nothing is moved and no
            // change is recorded; the attempt is only logged as an error.
            if (combatZoneHandle.IsInvalid) {
                Log.Error(LogGroups.Gameplay, $"Combat zone for entity was invalid while resolving move command");
                return;
            }
            bool success = combatZoneDBRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatState);
            if (!success) {
                Log.Error(LogGroups.Gameplay, $"Failed to get combat state while resolving move command");
                return;
            }
            bool isBoss = unitCombatDbRo.GetIsBoss(entityHandle);
            Team moveEntityTeam = unitCombatDbRo.GetTeam(entityHandle);
            TurnPhase turnPhase = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
            // Unless teamOverride is set, friendly units may move only during PlayerTurn, and
            // enemy units only during EnemyTurn or StartEnemyTurn. Because && binds tighter than
            // ||, each team is tested only against its own phases. Units of any other team pass
            // this check.
            if (!teamOverride) {
                if ( moveEntityTeam == Team.Friendly && turnPhase != TurnPhase.PlayerTurn ||
                moveEntityTeam == Team.Enemy && turnPhase != TurnPhase.EnemyTurn && turnPhase != TurnPhase.StartEnemyTurn) {
                Log.Error(LogGroups.Gameplay, $"Attempted to resolve move command during turn wrong combat turn phase - moving entity team: {moveEntityTeam} - current turn phase: {turnPhase}");
                return;
                }
            }

            FixVec2 entityCurrentPosition = worldBoardDBRo.GetEntityPosition(entityHandle);

            // Each node is measured in a straight line from the unit's current position, not along
            // the path, so path length is never summed. Only an out-of-range first or last node
            // rejects the move; an intermediate node only logs a warning. Example: with a max of
            // 10, a middle node 12 away warns, while a last node 12 away rejects the move. Custom
            // move-to behavior skips this check entirely.
            Fix maxMoveDistance = GetUnitMaxMoveDistance(entityHandle, unitCombatDbRo, worldStateGlobalGameData);
            bool anyMovePathNodesAreOutsideMaxMovementDistance = false;
            int indexIntoMovePath = 0;
            foreach (FixVec2 movePathNode in movePath) {
                Fix moveDistance = (movePathNode - entityCurrentPosition).GetMagnitude();
                if (!isCustomMoveToBehavior && moveDistance > maxMoveDistance) {
                    if (indexIntoMovePath == 0 || indexIntoMovePath == movePath.Count - 1) {
                        string errorMessageTemplate = $"Move path command for entity {entityHandle} contains node that is outside allowed movement distance[DDI]";
                        Log.Error(LogGroups.Gameplay, $"{errorMessageTemplate}: {movePathNode} at index {indexIntoMovePath} - path node count: {movePath.Count} - starting position: {entityCurrentPosition} - max movement speed: {maxMoveDistance} - node distance from starting position: {moveDistance}");
                        anyMovePathNodesAreOutsideMaxMovementDistance = true;
                    } else {
                        Log.Warning(LogGroups.Gameplay, $"Move path command for entity {entityHandle} contains node that is outside allowed movement distance: {movePathNode} at index {indexIntoMovePath} - path node count: {movePath.Count} - starting position: {entityCurrentPosition} - max movement speed: {maxMoveDistance} - node distance from starting position: {moveDistance}");
                    }
                }
                indexIntoMovePath++;
            }

            // The combat zone entity doubles as the fence, so its board position is the fence
            // center. Nodes beyond the fence radius are projected onto the circle and written back
            // into the caller's list, which the recorded change then carries. Bosses and custom
            // move-to behavior are exempt. Example: center (0,0), radius 10, node (20,0) becomes
            // (10,0).
            EntityHandle fenceHandle = combatZoneHandle;
            FixVec2 fencePosition = worldBoardDBRo.GetEntityPosition(fenceHandle);
            Fix fenceRadius = combatZoneDBRo.GetFenceRadius(fenceHandle);
            for (int i = 0; i < movePath.Count; i++) {
                FixVec2 movePathNode = movePath[i];
                FixVec2 diff = movePathNode - fencePosition;
                Fix diffMagnitude = diff.GetMagnitude();
                if (!isCustomMoveToBehavior && diffMagnitude > fenceRadius && !isBoss) {
                    FixVec2 newTileDir = diff.Normalize();
                    FixVec2 closestPointOnFence = fencePosition + newTileDir * fenceRadius;
                    movePath[i] = closestPointOnFence;
                    Log.Warning(LogGroups.Gameplay, $"Move path command for entity {entityHandle} contains node that is outside combat zone radius [DDI]: {movePathNode} at index {i} - path node count: {movePath.Count} - combat zone origin: {fencePosition} - combat zone radius: {fenceRadius} - node distance from combat zone origin: {diffMagnitude}", LogOptions.ReduceDuplicates);
                }
            }

            // The range rejection is applied only after the fence clamp. A rejected path still
            // leaves the caller's list clamped, but the unit stays in place and nothing is
            // recorded.
            if (anyMovePathNodesAreOutsideMaxMovementDistance) {
                return;
            }

            // The unit's board position jumps straight to the final node; the intermediate nodes
            // live only in the recorded change. The last in-combat world position is kept in step
            // with the board.
            FixVec2 teleportToPosition = movePath[movePath.Count - 1];

            worldBoardDB.SetEntityPosition(entityHandle, teleportToPosition);
            unitCombatDB.SetLastWorldPositionInCombat(entityHandle, teleportToPosition);

            // OnMoved status effects proc after the position update, so they act at the
            // destination. They run before the move change is added, so any changes they append
            // come earlier in worldStateChanges.
            CombatEngineHelper.ProcAllStatusEffects(entityHandle, entityHandle, ProcType.OnMoved, 0, (IReadOnlyList<ActionTagData>)null, false, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Playback velocity defaults to the client-only global value. It is replaced by the
            // unit's own value when the unit's override flag is set.
            Fix movePathVelocity = worldStateGlobalGameData.GetClientOnlyPropertiesData().MovePathVelocity;
            if (unitCombatDbRo.GetOverrideGlobalMovePathVelocity(entityHandle)) {
                movePathVelocity = unitCombatDbRo.GetUnitMovePathVelocity(entityHandle);
            }
            
            // The final facing target is chosen in this order. First, an explicit arc clamped to
            // the 0 to 360 range. Otherwise, the unit's AI intent target position. Otherwise, the
            // nearest friendly unit with a player id to the final node.
            FixVec2? finalMovementFacePos = null;
            if (finalMoveFacingArc != null) {
                Fix clampedFacingArc = FixMath.Clamp(finalMoveFacingArc.Value, Fix.Zero, (Fix)360);
                finalMovementFacePos = CombatEngineHelper.TryGetArcToFacingPosition(worldState, entityHandle, clampedFacingArc);
            } else {
                finalMovementFacePos = worldStateAIActionIntentDbRo.TryGetIntentTargetPos(entityHandle, out FixVec2 targetPos) ? targetPos : null;
                if (finalMovementFacePos == null && movePath.Count > 0) {
                    FixVec2 finalMovementPos = movePath[movePath.Count - 1];
                    // (Fix)524287 is the starting squared-distance bound, so only units strictly
                    // closer than it in squared distance can be chosen. If none qualifies, the
                    // facing target is FixVec2.Zero rather than null.
                    finalMovementFacePos = GetClosestUnitPosition(entityHandle, Team.Friendly, finalMovementPos, (Fix)524287, worldState);
                }
            }

            // add the move change to the world state and trigger action stack resolution
            WorldStateChangeMoveUnit moveUnit = WorldStateChangeMoveUnit.CreateInCombat(entityHandle, movePath,
                movePathVelocity, finalMovementFacePos);
            worldStateChanges.Add(moveUnit);
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.MoveUnit, worldState, worldStateChanges);
        }

        /// <summary>
        /// Scans units of the given team in the mover's combat zone and keeps the one with the
        /// smallest squared distance to finalMovementPos below the closestDistanceSqr bound.
        /// Squared distances avoid a square root. Units with a null or empty player id are skipped.
        /// Returns FixVec2.Zero when nothing qualifies, which looks the same as a unit at the
        /// origin. Example: with bound 100, units at squared distances 49 and 9 yield the second.
        /// </summary>
        public static FixVec2 GetClosestUnitPosition(EntityHandle entityHandle, Team team, FixVec2 finalMovementPos, Fix closestDistanceSqr, WorldState.IReadonly worldStateRo) {
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            WorldBoardDB.IReadonly boardDbRo = worldStateRo.GetWorldBoardDBRo();

            FixVec2 closestPosition = FixVec2.Zero;
            EntityHandle combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(entityHandle);
            foreach (EntityHandle ent in unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle, team)) {
                if (string.IsNullOrEmpty(unitCombatDbRo.GetPlayerId(ent))) {
                    continue;
                }
                FixVec2 unitPosition = boardDbRo.GetEntityPosition(ent);
                Fix sqrDistance = (finalMovementPos - unitPosition).GetSqrMagnitude();
                if (sqrDistance < closestDistanceSqr) {
                    closestDistanceSqr = sqrDistance;
                    closestPosition = unitPosition;
                }
            }
            return closestPosition;
        }
        
        /// <summary>
        /// Generates WorldStateChange to teleport the given unit to moveToPosition
        /// </summary>
        public static void Teleport(EntityHandle unitHandle, FixVec2 moveToPosition, bool checkPath, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, Fix? bufferRadius = null) {
            // Passes triggerWorldStateChange as true, so a WorldStateChangeTeleportUnit is
            // recorded. The adjusted position is discarded and collision is never ignored.
            TranslateImpl(unitHandle, moveToPosition, true, checkPath, out _, worldEngine, worldState, assetLibrary, worldStateChanges, bufferRadius: bufferRadius);
        }

        /// <summary>
        /// Computes where a translation would land without setting the unit's position or recording
        /// a change. The target is first clamped to 0.1 inside the fence, then run through the
        /// collision and navmesh checks. TranslateImpl applies these two steps in the opposite
        /// order, so the results can differ. Example: center (0,0), radius 10, target (15,0)
        /// becomes (9.9,0) before the checks.
        /// </summary>
        public static FixVec2 GetTranslateUnitModifiedPosition(EntityHandle unitHandle, FixVec2 moveToPosition, bool checkPath, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool ignoreCollision = false) {
            WorldStateNavigation.IReadonly navigationRo = worldEngine.GetNavigationRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            EntityHandle combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(unitHandle);
            Team team = unitCombatDbRo.GetTeam(unitHandle);
            if (!combatZoneHandle.IsInvalid) {
                FixVec2 combatZoneCenter = worldState.GetWorldBoardDBRo().GetEntityPosition(combatZoneHandle);
                Fix combatZoneRadius = worldState.GetCombatZoneDBRo().GetFenceRadius(combatZoneHandle);
                Fix minDistance = combatZoneRadius;
                // The >= test pulls in a point lying exactly on the fence as well as points
                // outside it.
                if ((moveToPosition - combatZoneCenter).GetMagnitude() >= minDistance) {
                    FixVec2 dir = (moveToPosition - combatZoneCenter).Normalize();
                    moveToPosition = combatZoneCenter + dir * (combatZoneRadius - Fix.Ratio(1, 10));
                }
            }
            FixVec2 movingUnitPostion = worldState.GetWorldBoardDBRo().GetEntityPosition(unitHandle);
            // Passing team == Friendly as ignorePickups means friendly units are not blocked by
            // pickups at the destination.
            return Teleport_CheckMoveToPosition(unitHandle, navigationRo, worldState, assetLibrary, movingUnitPostion, moveToPosition, team == Team.Friendly, checkPath, ignoreCollision);
        }

        /// <summary>
        /// Writes the given position directly, with no collision, navmesh or fence adjustment; dead
        /// units are left untouched. The movement context is incremented as in TranslateImpl, and
        /// OnMoved effects proc after the optional change is recorded.
        /// </summary>
        public static void ForceSetTranslation(EntityHandle translatingUnitEntityHandle, FixVec2 moveToPosition, bool triggerWorldStateChange, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            if (unitCombatDb.GetIsDead(translatingUnitEntityHandle)) {
                return;
            }
            worldState.GetWorldBoardDB().SetEntityPosition(translatingUnitEntityHandle, moveToPosition);
            unitCombatDb.SetLastWorldPositionInCombat(translatingUnitEntityHandle, moveToPosition);
            unitCombatDb.IncrementMovementContext(translatingUnitEntityHandle);
            if (triggerWorldStateChange) {
                WorldStateChangeTeleportUnit teleportUnitChange = new(translatingUnitEntityHandle, moveToPosition);
                worldStateChanges.Add(teleportUnitChange);
            }
            
            CombatEngineHelper.ProcAllStatusEffects(translatingUnitEntityHandle, translatingUnitEntityHandle, ProcType.OnMoved, 0, (IReadOnlyList<ActionTagData>)null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Generates WorldStateChange to translate the given unit to moveToPosition
        /// </summary>
        /// <param name="checkPath">If true, the way from the current position is raycast against the navigation mesh; if false, the destination is only snapped to the closest point on the navigation mesh.</param>
        public static void TranslateUnit(EntityHandle unitHandle, FixVec2 moveToPosition, out FixVec2 modifiedMoveToPosition, bool checkPath, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool ignoreCollision = false, Fix? bufferRadius = null) {
            // No teleport change is recorded here. modifiedMoveToPosition returns the position
            // actually stored, or the current position for a dead unit.
            TranslateImpl(unitHandle, moveToPosition, false, checkPath, out modifiedMoveToPosition, worldEngine, worldState, assetLibrary, worldStateChanges, ignoreCollision, bufferRadius);
        }

        private static void TranslateImpl(
            EntityHandle teleportingUnitEntityHandle,
            FixVec2 moveToPosition,
            bool triggerWorldStateChange,
            bool checkPath,
            out FixVec2 modifiedMoveToPosition,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            bool ignoreCollision = false,
            Fix? bufferRadius = null) {
            WorldBoardDB.IReadonly boardDbRo = worldState.GetWorldBoardDBRo();
            FixVec2 entityCurrentPosition = boardDbRo.GetEntityPosition(teleportingUnitEntityHandle);
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            // A dead unit is neither moved nor procced; the out value reports its current
            // position.
            if (unitCombatDbRo.GetIsDead(teleportingUnitEntityHandle)) {
                modifiedMoveToPosition = entityCurrentPosition;
                return;
            }
            EntityHandle combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(teleportingUnitEntityHandle);
            Team team = unitCombatDbRo.GetTeam(teleportingUnitEntityHandle);
            // Navigation and collision checks run first and the fence clamp second. The clamped
            // point is stored without being re-checked against the navmesh or colliders.
            moveToPosition = Teleport_CheckMoveToPosition(teleportingUnitEntityHandle, worldEngine.GetNavigationRo(), worldState, assetLibrary, entityCurrentPosition, moveToPosition, team == Team.Friendly, checkPath, ignoreCollision, bufferRadius);

            if (!combatZoneHandle.IsInvalid) {
                FixVec2 combatZoneCenter = worldState.GetWorldBoardDBRo().GetEntityPosition(combatZoneHandle);
                Fix combatZoneRadius = worldState.GetCombatZoneDBRo().GetFenceRadius(combatZoneHandle);
                // A target at or beyond the fence radius is pulled back along the line from the
                // center to 0.1 inside the fence.
                if ((moveToPosition - combatZoneCenter).GetMagnitude() >= combatZoneRadius) {
                    FixVec2 dir = (moveToPosition - combatZoneCenter).Normalize();
                    moveToPosition = combatZoneCenter + dir * (combatZoneRadius - Fix.Ratio(1, 10));
                }
            }

            worldState.GetWorldBoardDB().SetEntityPosition(teleportingUnitEntityHandle, moveToPosition);
            worldState.GetUnitCombatDB().SetLastWorldPositionInCombat(teleportingUnitEntityHandle, moveToPosition);
            // The movement context is incremented on every translate, whether or not a change is
            // recorded.
            worldState.GetUnitCombatDB().IncrementMovementContext(teleportingUnitEntityHandle);
            if (triggerWorldStateChange) {
                WorldStateChangeTeleportUnit teleportUnitChange = new(teleportingUnitEntityHandle, moveToPosition);
                worldStateChanges.Add(teleportUnitChange);
            }
            
            // Unlike MovePath, this proc passes true for its flag. It runs after the position and
            // any teleport change are recorded.
            CombatEngineHelper.ProcAllStatusEffects(teleportingUnitEntityHandle, teleportingUnitEntityHandle, ProcType.OnMoved, 0, (IReadOnlyList<ActionTagData>)null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            modifiedMoveToPosition = moveToPosition;
        }

        /// <summary>
        /// Adjusts a requested destination in three stages: a collision test at the target, an
        /// optional push-back out of overlapping units, and a navmesh check. Returns prevPosition
        /// unchanged when checkPath is false and no navmesh point is in range.
        /// </summary>
        public static FixVec2 Teleport_CheckMoveToPosition(
            EntityHandle entityHandle,
            WorldStateNavigation.IReadonly navigationRo,
            WorldState worldState,
            AssetLibrary assetLibrary,
            FixVec2 prevPosition,
            FixVec2 moveToPosition,
            bool ignorePickups,
            bool checkPath = true,
            bool ignoreCollision = false,
            Fix? bufferRadius = null) {
            WorldBoardDB.IReadonly boardDbRo = worldState.GetWorldBoardDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            TotemDB.IReadonly totemDbRo = worldState.GetTotemDBRo();
            WorldBoardDB boardDb = worldState.GetWorldBoardDB();
            PickupDB.IReadonly pickupDbRo = worldState.GetPickupDBRo();
            
            // Totems and friendly units count as friendly and use their physics collision radius;
            // all other units use their targeting radius. bufferRadius widens this radius for the
            // distance pass and the push-back below.
            bool teleportingFriendly = totemDbRo.GetHasEntity(entityHandle) || (unitCombatDbRo.GetHasEntity(entityHandle) && unitCombatDbRo.GetTeam(entityHandle) == Team.Friendly);
            Fix entCollRadius = teleportingFriendly ? worldState.GetPhysicsRo().GetEntityCollisionRadius(entityHandle) : unitCombatDbRo.GetTargetingRadius(entityHandle);
            if (bufferRadius.HasValue) {
                entCollRadius += bufferRadius.Value;
            }
            
            // Potential Destination may have an existing collider on that point, we want to find empty space
            List<EntityHandle> overlapCollidersResult = new();
            // An overlap counts as a collision only when the collider's filter flags can be read,
            // are not Disabled, and the board lets it collide with the mover. Pickups (when
            // ignored) and ground gunk never block.
            worldState.GetPhysicsRo().OverlapEntityCollision2DAtPosition(entityHandle, moveToPosition, overlapCollidersResult);
            bool collisionAtDestination = false;
            foreach (EntityHandle e in overlapCollidersResult) {
                if (worldState.GetPhysics().TryGetEntityCollisionFilterFlags(e, out CollisionFilterFlags flags) && flags.HasFlag(CollisionFilterFlags.Disabled) == false && boardDb.CanCollideWithEntity(entityHandle, e)) {
                    bool isPickup = pickupDbRo.GetHasEntity(e);
                    if (ignorePickups && isPickup) {
                        continue;
                    }
                    
                    // Stop colliding against ground gunk (typically blight), we don't want to block there
                    if (!isPickup && BlightHelper.IsGroundGunk(e, worldState, assetLibrary)) {
                        continue;
                    }

                    collisionAtDestination = true;
                }
            }
            // A totem's combat zone comes from the totem DB; every other entity's comes from the
            // unit combat DB.
            EntityHandle combatZoneHandle = teleportingFriendly && totemDbRo.TryGetCombatZoneHandle(entityHandle, out EntityHandle totemCombatZoneHandle) ? totemCombatZoneHandle : unitCombatDbRo.GetCombatZoneEntityHandle(entityHandle);
            // This pass runs only when a buffer is given, no overlap was found yet, and the zone
            // is valid. Any zone unit whose center is closer than the buffered radius counts as a
            // collision. Unlike the overlap pass, an entity whose flags cannot be read is still
            // tested. Example: radius 1 plus buffer 0.5 flags a unit 1.2 away.
            if (bufferRadius.HasValue && !collisionAtDestination && combatZoneHandle.IsValid) {
                using (GenericPools.GetList<EntityHandle>(out var combatUnits, unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle))) {
                    foreach (var possibleConflictEntity in combatUnits) {
                        if (worldState.GetPhysics().TryGetEntityCollisionFilterFlags(possibleConflictEntity, out CollisionFilterFlags flags) && flags.HasFlag(CollisionFilterFlags.Disabled)) {
                            continue;
                        }

                        Fix distance = (boardDbRo.GetEntityPosition(possibleConflictEntity) - moveToPosition).GetMagnitude();
                        bool isPickup = pickupDbRo.GetHasEntity(possibleConflictEntity);
                        if (ignorePickups && isPickup) {
                            continue;
                        }
                        
                        // Stop colliding against ground gunk (typically blight), we don't want to block there
                        if (!isPickup && BlightHelper.IsGroundGunk(possibleConflictEntity, worldState, assetLibrary)) {
                            continue;
                        }

                        if (distance < entCollRadius) {
                            collisionAtDestination = true;
                            break;
                        }
                    }
                }
            }

            if (!ignoreCollision && collisionAtDestination) {
                // Dead units are included in this list but are filtered out inside
                // FindClosestValidPosition. The search overwrites moveToPosition with the
                // pushed-back point.
                var units = unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle, includingDead: true);
                var numValidityChecks = 0;
                FindClosestValidPosition(entityHandle, numValidityChecks, prevPosition, moveToPosition, ignorePickups, units, teleportingFriendly, entCollRadius, worldState, out moveToPosition);
            }

            RaycastResult raycastResult = new RaycastResult();
            // Half the straight move distance is the snap search radius, so a move of 8 searches
            // within 4 of the target.
            Fix moveDistance = (moveToPosition - prevPosition).GetMagnitude();
            if (checkPath) {
                // With checkPath, the destination changes only when the ray from prevPosition
                // reports a hit. It then snaps to the nearest navmesh point in range, or falls
                // back to the ray's hit position.
                if (navigationRo.Raycast(prevPosition, moveToPosition, ref raycastResult) && raycastResult.Hit) {
                    if (navigationRo.GetClosestPointOnNavMesh(moveToPosition, moveDistance / 2, out FixVec2 closestPointOnNavMesh)) {
                        moveToPosition = closestPointOnNavMesh;
                    }
                    else {
                        moveToPosition = raycastResult.Position;
                    }
                }
            } else {
                // Without checkPath the destination always snaps to the navmesh. If no point is in
                // range, the unit stays at prevPosition.
                if (navigationRo.GetClosestPointOnNavMesh(moveToPosition, moveDistance / 2, out FixVec2 closestPointOnNavMesh)) {
                    moveToPosition = closestPointOnNavMesh;
                } else {
                    Log.Warning(LogGroups.Gameflow, $"Teleport_CheckMoveToPosition: Couldn't find a point on the navmesh for entity [DDI] {entityHandle}");
                    return prevPosition;
                }
            }

            return moveToPosition;
        }
        
        // Returns True once we found a valid position
        private static bool FindClosestValidPosition(
            EntityHandle entityHandle,
            int numValidityChecks,
            FixVec2 prevPosition,
            FixVec2 moveToPosition,
            bool ignorePickups,
            IEnumerable<EntityHandle> combatUnits,
            bool isPlayer,
            Fix entCollRadius,
            WorldState worldState,
            out FixVec2 adjustedPosition) {
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            PickupDB.IReadonly pickupDbRo = worldState.GetPickupDBRo();
            WorldBoardDB.IReadonly boardDbRo = worldState.GetWorldBoardDBRo();
            EntityHandle closestEntityHandle = EntityHandle.InvalidEntity;
            Fix closestDistance = Fix.MaxInteger;
            
            foreach (EntityHandle e in combatUnits) {
                if (unitCombatDbRo.GetIsDead(e)) {
                    continue;
                }
                
                if (e == entityHandle) {
                    continue;
                }
                
                if (worldState.GetPhysics().TryGetEntityCollisionFilterFlags(e, out CollisionFilterFlags flags) && flags.HasFlag(CollisionFilterFlags.Disabled)) {
                    continue;
                }
                if (!boardDbRo.CanCollideWithEntity(entityHandle, e)) {
                    continue;
                }
                FixVec2 structurePosition = worldState.GetWorldBoardDBRo().GetEntityPosition(e);
                bool isPickup = pickupDbRo.GetHasEntity(e);
                if (ignorePickups && isPickup) {
                    continue;
                }
                
                // The overlap test uses the physics radius for players and the targeting radius
                // otherwise. The push distance below always uses the blocker's physics radius.
                Fix otherCollisionRadius = isPlayer ? worldState.GetPhysicsRo().GetEntityCollisionRadius(e) : unitCombatDbRo.GetTargetingRadius(e); 
                Fix distance = (structurePosition - moveToPosition).GetMagnitude();
                bool overlappingCombatUnit = distance < otherCollisionRadius || distance < entCollRadius;
                Fix distanceFromPrevPosition = (structurePosition - prevPosition).GetMagnitude();
                if (otherCollisionRadius > 0 && overlappingCombatUnit && distanceFromPrevPosition < closestDistance) {
                    closestEntityHandle = e;
                    closestDistance = distanceFromPrevPosition;
                }
            }
            // find radius, move position in that direction separating them
            if (closestEntityHandle != EntityHandle.InvalidEntity) {
                var oppositeWalkDir = (prevPosition - moveToPosition).Normalize();
                Fix closestEntityCollisionRadius = worldState.GetPhysicsRo().GetEntityCollisionRadius(closestEntityHandle);
                // Example: prev (0,0), target (10,0), blocker radius 1 and own radius 0.5 give
                // (8.5,0), which the next recursion tests again.
                adjustedPosition = moveToPosition + oppositeWalkDir * (closestEntityCollisionRadius + entCollRadius);
                numValidityChecks++;
                // numValidityChecks is passed by value and grows by one per recursion, capping the
                // depth. When it reaches 20, the freshly pushed point is dropped and this level's
                // input is returned, so at most 19 pushes take effect.
                if (numValidityChecks < 20) {
                    return FindClosestValidPosition(entityHandle, numValidityChecks, prevPosition, adjustedPosition, ignorePickups, combatUnits, isPlayer, entCollRadius, worldState, out adjustedPosition);
                }
            }

            // Reached when no unit overlaps the current point or when the recursion cap is hit.
            adjustedPosition = moveToPosition;
            return true;
        }
    }
}
