/*
 * Spawns, moves, removes and queries totems, and keeps the status effects their auras place on
 * units in step with totem position, aura unlocks and team relations. SpawnTotem creates the
 * entity, records each aura its creator has unlocked, then calls ApplyTotemAurasInCombatZone,
 * which re-runs ApplyTotemAuras for every totem created by a unit in the zone. ApplyTotemAuras
 * adds or removes one stack per unit and stores the instance handle in TotemDB, and
 * RemoveTotemAuras uses those stored handles. MoveTotem repositions a totem and re-runs the zone
 * pass; the rest answer placement, ownership, targeting and usability questions.
 */
using System.Collections.Generic;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using Fix = FixedPointy.Fix;
using FixVec2 = FixedPointy.FixVec2;

namespace LansaLix.Ares {
    public static class TotemHelper {
        /// <summary>
        /// Creates the totem through EntityDBHelpers.AddTotem, which also yields its TotemData and
        /// combat zone, and queues the added change before any aura changes. Auras are recorded
        /// only when IsAuraUnlocked passes for the creator at spawn time. The final zone pass is
        /// what puts aura status effects on units in range, and it refreshes the zone's other
        /// totems as well.
        /// </summary>
        public static EntityHandle SpawnTotem(EntityHandle creatorUnitHandle, FixVec2 worldPositionOrigin, FixVec2 worldPosition, Fix rotation, string scriptableObjectGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            TotemDB totemDb = worldState.GetTotemDB();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            
            EntityHandle totemHandle = EntityDBHelpers.AddTotem(creatorUnitHandle, worldPositionOrigin, worldPosition, rotation, scriptableObjectGuid, out TotemData totemData, out EntityHandle combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            worldStateChanges.Add(new WorldStateChangeTotemAdded(totemData, totemHandle, combatZoneHandle, worldPosition, rotation), skipLogging: false);
            
            // Try to add the auras that this totem has
            foreach (TotemAuraData auraData in totemData.Auras) {
                if (IsAuraUnlocked(statusEffectDbRo, creatorUnitHandle, auraData)) {
                    totemDb.TryAddAura(totemHandle, auraData.Guid);
                    worldStateChanges.Add(new WorldStateChangeTotemAuraAdded(totemHandle, creatorUnitHandle, auraData), skipLogging: false);
                }
            }
            
            ApplyTotemAurasInCombatZone(combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            return totemHandle;
        }

        /// <summary>
        /// Removes a totem once: it must be known to TotemDB and not yet flagged removed, so a
        /// second call does nothing. Aura status effects are stripped before the removed flag is
        /// set and the change queued; the entity stays in TotemDB with its flag set.
        /// </summary>
        public static void RemoveTotem(EntityHandle totemHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            TotemDB totemDb = worldState.GetTotemDB();
            
            Log.Assert(LogGroups.Gameplay, totemHandle.IsValid, "Expected totemHandle to be valid");
            
            if (totemDb.GetHasEntity(totemHandle)
                && totemDb.TryGetIsRemoved(totemHandle, out bool isTotemRemoved) && !isTotemRemoved) {
                RemoveTotemAuras(totemHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                
                totemDb.SetIsRemoved(totemHandle, true);
                worldStateChanges.Add(new WorldStateChangeTotemRemoved(totemHandle), skipLogging: false);                
            }
        }
        
        /// <summary>
        /// Samples up to 20 points around targetPos at minRange plus NextFix times the span (min 2,
        /// max 5 and a draw of 1/2 give 3.5). Points off the navmesh or in another combat zone are
        /// discarded. Any other point becomes the result; sampling stops at the first one
        /// overlapping neither a friendly unit's occupied space nor a collider, so an overlapping
        /// point can still be returned. Returns false only if all 20 points were discarded.
        /// </summary>
        public static bool TryFindTotemSpawnPoint(Fix minRange, Fix maxRange, FixVec2 targetPos, Fix totemRadius, EntityHandle combatZoneHandle, RNG rng, UnitCombatDB.IReadonly unitCombatDbRo, WorldStateNavigation.IReadonly navigationRo, WorldStatePhysics.IReadonly physicsRo, CombatZoneDB.IReadonly combatZoneDbRo, WorldBoardDB.IReadonly worldBoardDbRo, out FixVec2 spawnPosResult) {
            bool foundPos = false;
            spawnPosResult = FixVec2.Zero;
            
            using (GenericPools.GetList(out List<UnitOccupiedSpace> occupiedUnitSpaces)) {
                // First get all occupied spaces for friendly units
                foreach (EntityHandle unitHandle in unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle, Team.Friendly)) {
                    Fix movementRadius = unitCombatDbRo.GetMovementRadius(unitHandle);
                    FixVec2 unitPos = worldBoardDbRo.GetEntityPosition(unitHandle);
                    UnitOccupiedSpace unitOccupiedSpace = new UnitOccupiedSpace(unitHandle, unitPos, movementRadius);
                    occupiedUnitSpaces.Add(unitOccupiedSpace);
                }
                
                // Attempt to find nearby spawn positions
                const int maxAttempts = 20;
                for (int attempt = 0; attempt < maxAttempts; attempt++) {
                    FixVec2 unitDir = rng.NextFixVec2();
                    Fix randDist = minRange + (rng.NextFix() * (maxRange - minRange));
                    FixVec2 candidatePos = targetPos + (unitDir * randDist);

                    // Point must be valid on navmesh
                    if (!navigationRo.GetClosestPointOnNavMesh(candidatePos, Fix.Zero, out _)) {
                        continue;
                    }
                    
                    // It also must be in the player's combat zone, not someone else's
                    EntityHandle targetCombatZone = WorldEngineHelper.GetCombatZoneContainingPoint(candidatePos, combatZoneDbRo, worldBoardDbRo, CombatZone.CombatZoneRadius.FenceRadius);
                    if (combatZoneHandle != targetCombatZone) {
                        continue;
                    }
                    
                    // And if it overlaps any occupied spot we lose
                    bool overlapsOccupiedUnitSpace = false;
                    foreach (UnitOccupiedSpace unitOccupiedSpace in occupiedUnitSpaces) {
                        if (unitOccupiedSpace.OverlapsUnit(candidatePos, totemRadius)) {
                            overlapsOccupiedUnitSpace = true;
                            break;
                        }
                    }

                    List<EntityHandle> collidingEntities = new List<EntityHandle>();
                    // Any collider within a radius of 1/2 of the candidate also marks it as
                    // occupied, independent of totemRadius.
                    physicsRo.OverlapSphereCollision2D(candidatePos, Fix.Ratio(1, 2), collidingEntities);
                    if (collidingEntities.Count > 0) {
                        overlapsOccupiedUnitSpace = true;
                    }
                    spawnPosResult = candidatePos;
                    foundPos = true;
                    if (!overlapsOccupiedUnitSpace) {
                        break;
                    }
                }
                
                // Return the last valid spawn point if nothing better was found
                return foundPos;
            }
        }

        /// <summary>
        /// Returns the first totem created by ownerUnitHandle whose data GUID equals
        /// totemTypeDataId, in the order TotemDB lists that creator's totems; with no match the
        /// handle is EntityHandle.InvalidEntity and the result false.
        /// </summary>
        public static bool FindTotemForOwner(EntityHandle ownerUnitHandle, string totemTypeDataId, TotemDB.IReadonly totemDbRo, out EntityHandle totemHandle) {
            bool foundTotem = false;
            totemHandle = EntityHandle.InvalidEntity;

            foreach (EntityHandle totemCandidateHandle in totemDbRo.GetTotemsWithCreator(ownerUnitHandle)) {
                if (totemDbRo.TryGetTotemDataGuid(totemCandidateHandle, out string candidateTotemType) 
                    && candidateTotemType == totemTypeDataId) {
                    
                    totemHandle = totemCandidateHandle;
                    foundTotem = true;
                    break;
                }
            }

            return foundTotem;
        }

        /// <summary>
        /// Resolves where a targeting action is cast from. Only a non-aura action with a cast-from
        /// totem type takes the totem path: its range mode must support totem types and the local
        /// player must own a totem of that type, otherwise false is returned with an invalid
        /// handle. Aura actions and actions without a totem type use the player's own unit.
        /// </summary>
        public static bool TryGetCasterOrTotemEntityHandle(TargetInfo.IReadonly targetInfo, EntityHandle localPlayerUnitHandle, TotemDB.IReadonly totemDbRo, out EntityHandle foundHandle) {
            foundHandle = EntityHandle.InvalidEntity;
            if (!targetInfo.IsTotemAura && targetInfo.TryGetCastFromTotemType(out TotemData totemData)) {
                // Cast from specific totem type, not aura, and could be nothing
                RangeMode rangeMode = targetInfo.GetRangeMode();
                if (rangeMode.IsTotemTypeSupported()) {
                    if (FindTotemForOwner(localPlayerUnitHandle, totemData.Guid, totemDbRo, out EntityHandle totemEntHandle)) {
                        // We found something to target from
                        foundHandle = totemEntHandle;
                        return true;
                    } else {
                        // This targeting action needs a totem, but none are available so no targeting possible
                        return false;
                    }
                } else {
                    // After logging, an unsupported range mode returns false instead of falling
                    // back to the player unit.
                    Log.Error(LogGroups.Gameplay, $"Invalid target range mode when targeting from totem: {rangeMode}. This should have been caught by a unit test");
                    return false;
                }
            }
            
            foundHandle = localPlayerUnitHandle;
            return true;
        }
        
        /// <summary>
        /// The destination is first pulled inside the fence of the totem's combat zone, then passed
        /// through Teleport_CheckMoveToPosition, which can change it again; only that result is
        /// written to the board and reported. The position before the move is captured first so the
        /// change carries both ends. Auras are re-run for the whole zone because the move changes
        /// which units are in range.
        /// </summary>
        public static void MoveTotem(EntityHandle totemHandle, FixVec2 targetWorldPosition, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            WorldBoardDB worldBoardDb = worldState.GetWorldBoardDB();
            TotemDB.IReadonly totemDbRo = worldState.GetTotemDBRo();
            WorldStateNavigation.IReadonly navigationRo = worldEngine.GetNavigationRo();
            
            if (!totemHandle.IsValid) {
                Log.Error(LogGroups.Gameplay, "Expected totemHandle to be valid");
                return;
            }
            
            // Clamp the destination to just inside the combat zone fence
            if (totemDbRo.TryGetCombatZoneHandle(totemHandle, out EntityHandle combatZoneHandle)) {
                FixVec2 combatZoneCenter = worldState.GetWorldBoardDBRo().GetEntityPosition(combatZoneHandle);
                Fix combatZoneFenceRadius = worldState.GetCombatZoneDBRo().GetFenceRadius(combatZoneHandle);
                FixVec2 startPosToCenter = targetWorldPosition - combatZoneCenter;
                // A target on or beyond the fence is placed 1/10 inside it along the line from the
                // centre: centre (0,0), fence radius 10 and target (20,0) give (9.9,0).
                if (startPosToCenter.GetMagnitude() >= combatZoneFenceRadius) {
                    FixVec2 dirToCenter = startPosToCenter.Normalize();
                    targetWorldPosition = combatZoneCenter + dirToCenter * (combatZoneFenceRadius - (Fix.Ratio(1 , 10)));
                }
            }

            FixVec2 originTeleportPosition = worldBoardDb.GetEntityPosition(totemHandle);
            
            targetWorldPosition = AIMoveHelper.Teleport_CheckMoveToPosition(totemHandle, navigationRo, worldState, assetLibrary, originTeleportPosition, targetWorldPosition, 
                                                                            ignorePickups: true, checkPath: true);

            worldBoardDb.SetEntityPosition(totemHandle, targetWorldPosition);
            
            if (totemDbRo.TryGetCombatZoneHandle(totemHandle, out EntityHandle totemCombatZone)) {
                ApplyTotemAurasInCombatZone(totemCombatZone, worldEngine, worldState, assetLibrary, worldStateChanges);                
            } else {
                // Without a combat zone the position still changes and the move is still reported;
                // only the aura refresh is skipped.
                Log.Error(LogGroups.Gameplay, $"Could not get combat zone for totem {totemHandle} when moving it. Cannot apply or remove aura status effects");
            }
            worldStateChanges.Add(new WorldStateChangeTotemMoved(totemHandle, targetWorldPosition, originTeleportPosition), skipLogging: false);
        }


        /// <summary>
        /// True only when the player unit and the totem both exist, the totem is not removed, both
        /// share a combat zone whose combat state exists and is in the PlayerTurn phase, and the
        /// player has not ended its turn; any failed lookup gives false.
        /// </summary>
        public static bool CanUseTotem(EntityHandle playerUnitHandle, EntityHandle totemHandle, TotemDB.IReadonly totemDbRo, UnitCombatDB.IReadonly unitCombatDbRo, CombatZoneDB.IReadonly combatZoneDbRo) {
            bool isPlayerTurnAndCombatInProgress = false;
            
            // Check if the the player has turns left, and combat is ongoing
            if (unitCombatDbRo.GetHasEntity(playerUnitHandle) && totemDbRo.GetHasEntity(totemHandle) 
                                                              && totemDbRo.TryGetIsRemoved(totemHandle, out bool isTotemRemoved) && !isTotemRemoved) {
                EntityHandle playerCombatZone = unitCombatDbRo.GetCombatZoneEntityHandle(playerUnitHandle);
                // As long as the totem and the player are in the same combat zone, we can use it
                if (totemDbRo.TryGetCombatZoneHandle(totemHandle, out EntityHandle totemCombatZone)  && playerCombatZone == totemCombatZone &&
                    combatZoneDbRo.TryGetCombatStateRo(playerCombatZone, out CombatState.IReadonly combatStateRo) && combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() == TurnPhase.PlayerTurn
                    && !unitCombatDbRo.GetHasEndedTurnState(playerUnitHandle)) {
                    isPlayerTurnAndCombatInProgress = true;
                }
            }

            return isPlayerTurnAndCombatInProgress;
        }


        /// <summary>
        /// Re-runs ApplyTotemAuras for every totem whose creator is among the units listed in the
        /// zone for Team.None, so one call refreshes all of those totems. Units gathered into the
        /// pooled list are skipped if UnitCombatDB no longer has them.
        /// </summary>
        public static void ApplyTotemAurasInCombatZone(EntityHandle combatZoneHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            TotemDB.IReadonly totemDbRo = worldState.GetTotemDBRo();
            UnitCombatDB.IReadonly unitDBRO = worldState.GetUnitCombatDBRo();

            using (GenericPools.GetList(out List<EntityHandle> unitsToAddAuras, unitDBRO.GetUnitsInCombatZone(combatZoneHandle, Team.None))) {
                foreach (EntityHandle unitHandle in unitsToAddAuras) {
                    if (unitDBRO.GetHasEntity(unitHandle)) {
                        foreach (EntityHandle totemHandle in totemDbRo.GetTotemsWithCreator(unitHandle)) {
                            ApplyTotemAuras(totemHandle, combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An aura with no unlocking status effect is always unlocked. Otherwise the creator must
        /// hold an instance of that status effect with at least one stack; an instance at zero
        /// stacks does not count.
        /// </summary>
        public static bool IsAuraUnlocked(StatusEffectDB.IReadonly statusEffectDbRo, EntityHandle totemCreatorUnitHandle, TotemAuraData totemAuraData) {
            bool isAuraUnlocked = true;

            if (totemAuraData.TryGetUnlockedByStatusEffect(out StatusEffectData unlockedByStatusEffect)) {
                isAuraUnlocked = false;
                foreach (StatusEffectState.IReadOnly unitStatusEffectInstance in statusEffectDbRo.GetStatusEffects(totemCreatorUnitHandle)) {
                    if (unitStatusEffectInstance.StatusDataId == unlockedByStatusEffect.Guid && unitStatusEffectInstance.Stacks > 0) {
                        isAuraUnlocked = true;
                        break;
                    }
                }
            }
            
            return isAuraUnlocked;
        }

        /// <summary>
        /// Brings each unit in the zone in line with every aura this totem holds. A unit should
        /// carry the aura's status effect when the aura is unlocked and the unit's edge is within
        /// AuraRange, measured as distance minus the unit's own targeting radius: distance 6,
        /// radius 1 and range 5 give 5 ≤ 5, in range. Missing totem data GUID, asset or creator
        /// makes the call do nothing, and a unit without unit data only skips that unit.
        /// </summary>
        public static void ApplyTotemAuras(EntityHandle totemHandle, EntityHandle combatZoneHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            TotemDB totemDb = worldState.GetTotemDB();
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDb = worldState.GetScriptableObjectDBRo();
            
            if (totemDb.TryGetTotemDataGuid(totemHandle, out string totemDataGuid) && assetLibrary.TryGetData(totemDataGuid, out TotemData totemData) 
                                                                                   && totemDb.TryGetCreatorUnitHandle(totemHandle, out EntityHandle creatorUnitHandle)) {
                FixVec2 totemWorldPos = worldBoardDbRo.GetEntityPosition(totemHandle);
                Team totemCreatorTeam = unitCombatDbRo.GetTeam(creatorUnitHandle);
                
                foreach (TotemAuraData totemAuraData in totemData.Auras) {
                    // Auras not recorded on the totem, or reported as absent, are skipped
                    // entirely.
                    if (totemDb.TryGetHasAura(totemHandle, totemAuraData.Guid, out bool totemHasAura)) {
                        if (totemHasAura) {
                            // Decide if this aura is unlocked or not
                            bool isAuraUnlocked = IsAuraUnlocked(statusEffectDbRo, creatorUnitHandle, totemAuraData);

                            foreach (EntityHandle unitInCombatZoneHandle in unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle, Team.None)) {
                                if (!scriptableObjectDb.TryGetGuid(unitInCombatZoneHandle, out string ownerGuid) || !assetLibrary.TryGetData(ownerGuid, out UnitData ownerUnitData)) {
                                    Log.Error(LogGroups.Gameplay, $"Failed to get unit data for unit {unitInCombatZoneHandle} while applying totem auras: {totemHandle}");
                                    continue;
                                }

                                Team unitInCombatZoneHandleTeam = unitCombatDbRo.GetTeam(unitInCombatZoneHandle);
                                
                                // Check if team alignment allows this aura on this unit
                                if ((totemAuraData.TeamAlignment & TeamAlignmentHelper.GetTeamAlignment(totemCreatorTeam, unitInCombatZoneHandleTeam)) == 0) {
                                    continue;
                                }

                                FixVec2 unitInCombatZoneHandleWorldPos = worldBoardDbRo.GetEntityPosition(unitInCombatZoneHandle);
                                Fix ownerUnitTargetingRadius = ownerUnitData.GetTargetingRadius();

                                bool unitInRangeOfTotem = ((unitInCombatZoneHandleWorldPos - totemWorldPos).GetMagnitude() - ownerUnitTargetingRadius) <= totemData.AuraRange;

                                bool shouldHaveAuraStatusEffectInstance = isAuraUnlocked && unitInRangeOfTotem;
                                
                                // Check if the unit actually has the aura status effect instance
                                bool doesUnitHaveAuraStatusEffectInstance;
                                // The stored handle is checked against the unit's current status
                                // effects, so a recorded instance that is gone counts as absent
                                // and a new one is added below.
                                if (totemDb.TryGetAuraStatusEffectInstance(totemHandle, totemAuraData.Guid, unitInCombatZoneHandle, out Handle<StatusEffect> statusEffectInstanceHandle)) {
                                    doesUnitHaveAuraStatusEffectInstance = StatusEffectHelper.GetHasStatusEffectInstance(unitInCombatZoneHandle, statusEffectInstanceHandle, statusEffectDbRo);
                                } else {
                                    doesUnitHaveAuraStatusEffectInstance = false;
                                }

                                if (shouldHaveAuraStatusEffectInstance) {
                                    // Add status effect
                                    if (!doesUnitHaveAuraStatusEffectInstance) {
                                        // Adds one stack with the creator as source and no source
                                        // action, then stores the new instance handle per totem,
                                        // aura and unit so later passes and RemoveTotemAuras can
                                        // find it.
                                        StatusEffectHelper.AddStatusEffect(creatorUnitHandle, unitInCombatZoneHandle, 1, totemAuraData.StatusEffect.Guid, 
                                                                           sourceActionDataId: null, out Handle<StatusEffect> addedStatusEffectInstanceHandle, 
                                                                           out _, out _, worldEngine, worldState, assetLibrary, worldStateChanges);                                            
                                        totemDb.TryAddAuraStatusEffectInstance(totemHandle, totemAuraData.Guid, unitInCombatZoneHandle, addedStatusEffectInstanceHandle);
                                    }
                                } else {
                                    // remove status effect
                                    
                                    // Check if we could potentially remove this aura unit had a lock but whatever is locking it just got removed
                                    if (doesUnitHaveAuraStatusEffectInstance) {
                                        StatusEffectHelper.RemoveStatusEffect(unitInCombatZoneHandle, 1, totemAuraData.StatusEffect.Guid, 
                                                                              statusEffectInstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                                    }
                                    // The record is cleared even when no live instance existed, so
                                    // a stale handle is dropped once the unit should no longer
                                    // have the aura.
                                    totemDb.TryClearAuraStatusEffectInstance(totemHandle, totemAuraData.Guid, unitInCombatZoneHandle);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes one stack from each status effect instance recorded for each aura of this totem;
        /// RemoveTotem calls it before setting the removed flag. Nothing happens if the totem's
        /// data GUID or asset cannot be found.
        /// </summary>
        private static void RemoveTotemAuras(EntityHandle totemHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            TotemDB totemDb = worldState.GetTotemDB();

            if (totemDb.TryGetTotemDataGuid(totemHandle, out string totemDataGuid) && assetLibrary.TryGetData(totemDataGuid, out TotemData totemData)) {
                foreach (TotemAuraData auraData in totemData.Auras) {
                    foreach (TotemAuraTargetState.IReadOnly auraTargetUnit in totemDb.GetAuraTargetStates(totemHandle, auraData.Guid)) {
                        StatusEffectHelper.RemoveStatusEffect(auraTargetUnit.TargetUnitHandle, 1, auraData.StatusEffect.Guid, 
                                                              auraTargetUnit.StatusEffectInstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }
    }
}
