/*
 * Creates and destroys world entities. Each creator allocates a handle in the entity database,
 * registers that handle with each per-aspect database it needs, and fills those databases from
 * asset data looked up by guid or passed in directly. The aspects include scriptable-object guid,
 * board placement and collision, combat stats, AI cooldowns, loot and interactables. Creators
 * signal a failed lookup or validation by returning EntityHandle.InvalidEntity, so callers must
 * check IsValid before using the result. Several paths draw from the shared world RNG, so the
 * order in which entities are created changes the values later consumers receive. RemoveEntity
 * unregisters a handle from a broad set of databases, and IsDeadOrRemoved tells whether a handle
 * still stands for a live entity.
 */
using System.Linq;
using System;
using FixedPointy;
using LansaLix.SharedDataLoader;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    public static class EntityDBHelpers {
        /// <summary>
        /// Builds a unit from the UnitData stored under the guid. It fills combat stats, AI state
        /// and cooldown blocks, default status effects and board placement, then registers the
        /// handle with the general per-unit databases. Friendly units also join the player-only
        /// databases. It returns InvalidEntity when the asset is missing or has no stat entries.
        /// originPosition is stored as the initial position and atPosition as the current one.
        /// </summary>
        public static EntityHandle AddUnit(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, FixVec2 originPosition, FixVec2 atPosition,
            Fix rotation, Team team, string scriptableObjectGuid, WorldStateChanges worldStateChanges, out UnitData unitData) {
            // The sample is disposed when the using block exits, so it also closes on the early
            // returns below.
            using (new ProfilingUtils.Sample("EntityDBHelpers.AddUnit")) {
                var entHandle = worldState.GetEntityDB().AddEntity(EntityType.Unit);

                if (!assetLibrary.TryGetData(scriptableObjectGuid, out unitData)) {
                    Log.Error(LogGroups.Gameplay, $"Could not find the unit data for {scriptableObjectGuid}");
                    return EntityHandle.InvalidEntity;
                }

                // Stat entries are required because the initial stats and the maximum health
                // derived from them come from this list.
                if (unitData.StatEntries == null) {
                    Log.Error(LogGroups.Gameplay, $"StatEntries is null for UnitData {unitData.name} ({unitData.Guid})");
                    return EntityHandle.InvalidEntity;
                }

                var scriptableObjectDB = worldState.GetScriptableObjectDB();
                scriptableObjectDB.RegisterEntity(entHandle);
                scriptableObjectDB.SetGuid(entHandle, scriptableObjectGuid);
                
                var unitCombatDB = worldState.GetUnitCombatDB();
                var rng = worldState.GetRNG();
                unitCombatDB.RegisterEntity(entHandle);
                // Initial stats must be set before GetUnitMaxHealth reads them. Current health is
                // then set to that maximum, so every unit created here starts at full health.
                unitCombatDB.SetInitialStats(entHandle, unitData.StatEntries, true);
                int healthToSet = UnitCombatDBHelper.GetUnitMaxHealth(entHandle, unitCombatDB);
                unitCombatDB.SetStat(entHandle, "nJj1wHLS" /*StatIds.HealthCurrent*/, healthToSet);
                unitCombatDB.SetTeam(entHandle, team);
                unitCombatDB.SetTargetingRadius(entHandle, unitData.GetTargetingRadius());
                unitCombatDB.SetMovementRadius(entHandle, unitData.GetMovementRadius());
                unitCombatDB.SetInitiative(entHandle, unitData.GetInitiative());
                unitCombatDB.SetInvulnerable(entHandle, unitData.GetInvulnerable());
                unitCombatDB.SetSkipsPauseOnAction(entHandle, unitData.GetSkipsPauseOnAction());
                unitCombatDB.SetIsImmobile(entHandle, unitData.GetIsImmobile());
                unitCombatDB.SetOverrideGlobalPauseOnAction(entHandle, unitData.GetOverrideGlobalPauseOnAction());
                unitCombatDB.SetUnitPauseOnActionDuration(entHandle, unitData.GetUnitPauseOnActionDuration());
                unitCombatDB.SetOverrideGlobalMovePathVelocity(entHandle, unitData.GetOverrideGlobalMovePathVelocity());
                unitCombatDB.SetUnitMovePathVelocity(entHandle, unitData.GetUnitMovePathVelocity());
                unitCombatDB.SetCurrentAIState(entHandle, unitData.GetAIDefaultState(entHandle, worldState));
                unitCombatDB.InitializePersonalRngSeed(entHandle, rng.Next(0, int.MaxValue)); // Initialize with a random personal seed based off the shared gameplay RNG
                // The boss and villain flags are stored as stat values of 1 or 0, so other code
                // can read them through the stat system like any other stat.
                unitCombatDB.ModifyStat(entHandle, "IkvTI2Oq" /*CharacterSheetHelper.BossStatId*/, unitData.IsBoss ? 1 : 0); 
                unitCombatDB.ModifyStat(entHandle, "8WFFkqUP" /*CharacterSheetHelper.VillainStatId*/, unitData.IsVillain ? 1 : 0); 
                var combatZoneDbRO = worldState.GetCombatZoneDBRo();
                var worldBoardRo = worldState.GetWorldBoardDBRo();
                // Looks for a combat zone whose fence radius contains the spawn point. The result
                // is invalid when the point lies in no zone. The same handle drives the starting
                // turn count, the InCombat collision flag and every default status effect added
                // below.
                var initialCombatZone = WorldEngineHelper.GetCombatZoneContainingPoint(atPosition, combatZoneDbRO, worldBoardRo, CombatZone.CombatZoneRadius.FenceRadius);
                unitCombatDB.SetCombatZoneEntityHandle(entHandle, initialCombatZone);

                // -1 marks "no current turn". It stays -1 when the unit spawns outside a zone or
                // when the zone has no combat state, and it is passed to each default status
                // effect as the turn it was applied on.
                var initialTurnCount = -1;
                if (initialCombatZone.IsValid &&
                    combatZoneDbRO.TryGetCombatStateRo(initialCombatZone, out var combatState)) {
                    initialTurnCount = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn();
                }

                var statusEffectDB = worldState.GetStatusEffectDB();
                // The status effect database must know the handle before the default effects are
                // added in the loop below.
                statusEffectDB.RegisterEntity(entHandle);

                // Team is tested as a flag set here, so any value carrying the Enemy bit counts.
                // The friendly checks further down use exact equality instead.
                var isEnemyFacingUnit = team.HasFlag(Team.Enemy);

                foreach (var statusEntry in unitData.GetDefaultStatusEffects())
                {
                    // The unit is both the source and the target of its own default effects, and
                    // each entry's stack count is applied as given.
                    StatusEffectHelper.AddStatusEffect(entHandle, entHandle, statusEntry.StackCount, initialTurnCount, initialCombatZone,
                        statusEntry.StatusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges, isEnemyFacingUnit);
                }
                
                var worldBoardDB = worldState.GetWorldBoardDB();
                worldBoardDB.RegisterEntity(entHandle);
                // The selection shape override is written before position, rotation and collision,
                // in the same call order used for interactables.
                worldBoardDB.SetEntityOverrideShape(entHandle, unitData.GetUseOverrideSelectionShape(), unitData.GetSelectionShapeOverride());
                worldBoardDB.SetEntityInitialPosition(entHandle, originPosition);
                worldBoardDB.SetEntityPosition(entHandle, atPosition);
                worldBoardDB.SetEntityRotation(entHandle, rotation);
                // The Player collision flag is set only when team equals Team.Friendly exactly.
                // InCombat is set when the spawn point fell inside a combat zone.
                worldBoardDB.SetEntityCollisionFilterFlag(entHandle, CollisionFilterFlags.Player, team == Team.Friendly);
                worldBoardDB.SetEntityCollisionFilterFlag(entHandle, CollisionFilterFlags.InCombat, initialCombatZone.IsValid);
                worldBoardDB.SetEntityCollision(entHandle, unitData.GetCollisionData());
                worldBoardDB.SetEntityScale(entHandle, FixVec3.One);
                worldState.GetInventoryDB().RegisterEntity(entHandle);
                worldState.GetUnitResourceDB().RegisterEntity(entHandle);
                worldState.GetAbilityDB().RegisterEntity(entHandle);
                worldState.GetPlayerPropertyDB().RegisterEntity(entHandle);
                worldState.GetQuestDB().RegisterEntity(entHandle);
                worldState.GetMemoriesDB().RegisterEntity(entHandle);

                var aiActionCooldownDB = worldState.GetAIActionCooldownDB();
                aiActionCooldownDB.RegisterEntity(entHandle);
                // Runs after the cooldown database registration on the line above, because each
                // block is added against this handle.
                AddEvaluationBlocks(unitData, aiActionCooldownDB, entHandle, worldState);
                
                // Add the DBs that only apply to Player Team Units
                if (team == Team.Friendly) {
                    // Player-only databases are registered only for units created on the friendly
                    // team. RemoveEntity unregisters these databases for every entity regardless
                    // of team.
                    worldState.GetPlayerRecordDB().RegisterEntity(entHandle);
                    worldState.GetSeasonDB().RegisterEntity(entHandle);
                    worldState.GetBoostedXpDB().RegisterEntity(entHandle);
                    worldState.GetItemDraftDB().RegisterEntity(entHandle);
                    worldState.GetRunTrackingDB().RegisterEntity(entHandle);
                    worldState.GetPlayerVotingDB().RegisterEntity(entHandle);
                    worldState.GetFriendshipDB().RegisterEntity(entHandle);
                    worldState.GetSuperlativeDB().RegisterEntity(entHandle);
                    worldState.GetCosmeticVaultDB().RegisterEntity(entHandle);
                }

                if (team == Team.Friendly) {
                    // Draft databases are also registered only for friendly units.
                    worldState.GetAbilityDraftDB().RegisterEntity(entHandle);
                    worldState.GetAbilityAscensionDraftDB().RegisterEntity(entHandle);
                }

                return entHandle;
            }
        }

        /// <summary>
        /// Loads every AI evaluation block for a new unit in a fixed order: mid-turn spawn blocks
        /// first, then the default states' blocks, then the blocks of every state in every phase.
        /// Each AddEvaluationBlock call receives the shared RNG, so changing this order changes
        /// which random values each block gets. ResetBehaviorData walks the same three groups, but
        /// reads them from behavior data chosen by index.
        /// </summary>
        static void AddEvaluationBlocks(UnitData unitData, AIActionCooldownDB aiActionCooldownDB, EntityHandle entHandle, WorldState worldState) {
            var rng = worldState.GetRNG();
            // Mid turn on spawn, separate from defaults
            foreach (var block in unitData.GetMidTurnSpawnEvaluationBlocks(entHandle, worldState)) {
                aiActionCooldownDB.AddEvaluationBlock(entHandle, block.GetActions(), rng);
            }

            // Default states, if any
            foreach (var defaultState in unitData.DefaultAIStatesRo(entHandle, worldState)) {
                foreach (var block in defaultState.EvaluationBlocks) {
                    aiActionCooldownDB.AddEvaluationBlock(entHandle, block.GetActions(), rng);
                }
            }

            // Finally, phases
            foreach (var phase in unitData.AIPhasesRo(entHandle, worldState)) {
                foreach (var state in phase.AiStatesRo) {
                    foreach (var block in state.EvaluationBlocks) {
                        aiActionCooldownDB.AddEvaluationBlock(entHandle, block.GetActions(), rng);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the unit's AI cooldowns and reloads the evaluation blocks from the behavior entry
        /// at the unit's stored behavior index. It uses the same three-group order as
        /// AddEvaluationBlocks. If the guid, the UnitData or the behavior entry cannot be found,
        /// the cooldowns stay cleared and no blocks are added.
        /// </summary>
        public static void ResetBehaviorData(EntityHandle entityHandle, WorldState worldState, AssetLibrary assetLibrary) {
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var scriptableObjectDB = worldState.GetScriptableObjectDBRo();
            
            // The index stored on the unit when this is called decides which behavior's blocks are
            // loaded, so it must be updated before this method runs.
            var nextBehaviorIndex = unitCombatDB.GetCurrentAIBehaviorIndex(entityHandle);
            var aiActionCooldown = worldState.GetAIActionCooldownDB();
            var rng = worldState.GetRNG();
            
            // Clearing happens before the lookups, so the previous blocks are gone even when the
            // lookups below fail.
            aiActionCooldown.ClearCooldowns(entityHandle);
            if (scriptableObjectDB.TryGetGuid(entityHandle, out var guid, false) 
                && assetLibrary.TryGetData(guid, out UnitData unitSharedDataReadOnly) 
                && unitSharedDataReadOnly.TryGetBehaviorDataByIndex(nextBehaviorIndex, out var aiBehaviorData)) {
                foreach (var block in aiBehaviorData.AIMidTurnOnSpawnEvaluationBlocksRo) {
                    aiActionCooldown.AddEvaluationBlock(entityHandle, block.GetActions(), rng);
                }

                foreach (var defaultState in aiBehaviorData.DefaultAIStatesRo) {
                    foreach (var block in defaultState.EvaluationBlocks) {
                        aiActionCooldown.AddEvaluationBlock(entityHandle, block.GetActions(), rng);
                    }
                }

                foreach (var phase in aiBehaviorData.AIPhasesRo) {
                    foreach (var state in phase.AiStatesRo) {
                        foreach (var block in state.EvaluationBlocks) {
                            aiActionCooldown.AddEvaluationBlock(entityHandle, block.GetActions(), rng);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a totem from TotemData, records the unit that created it, and records the combat
        /// zone that contains atPosition. The zone is also returned through combatZoneHandle. On a
        /// missing asset both the result and combatZoneHandle are InvalidEntity.
        /// </summary>
        public static EntityHandle AddTotem(EntityHandle creatorUnitHandle, FixVec2 originPosition, FixVec2 atPosition,
            Fix rotation, string scriptableObjectGuid, out TotemData totemData, out EntityHandle combatZoneHandle, 
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            var entityDB = worldState.GetEntityDB();
            var scriptableObjectDB = worldState.GetScriptableObjectDB();
            var totemDB = worldState.GetTotemDB();
            var worldBoardDB = worldState.GetWorldBoardDB();
            var combatZoneDbRO = worldState.GetCombatZoneDBRo();
            var entHandle = entityDB.AddEntity(EntityType.Totem);

            if (!assetLibrary.TryGetData(scriptableObjectGuid, out totemData)) {
                Log.Error(LogGroups.Gameplay, "Could not find the totem data for " + scriptableObjectGuid);
                combatZoneHandle = EntityHandle.InvalidEntity;
                return EntityHandle.InvalidEntity;
            }

            scriptableObjectDB.RegisterEntity(entHandle);
            scriptableObjectDB.SetGuid(entHandle, scriptableObjectGuid);
            
            totemDB.RegisterEntity(entHandle);
            // The zone lookup uses the same fence radius as units, so a totem placed outside every
            // zone gets an invalid zone handle.
            combatZoneHandle = WorldEngineHelper.GetCombatZoneContainingPoint(atPosition, combatZoneDbRO, worldBoardDB, CombatZone.CombatZoneRadius.FenceRadius);
            totemDB.SetTotemDataGuid(entHandle, scriptableObjectGuid);
            totemDB.SetCreatorUnitHandle(entHandle, creatorUnitHandle);
            totemDB.SetCombatZoneHandle(entHandle, combatZoneHandle);

            worldBoardDB.RegisterEntity(entHandle);
            worldBoardDB.SetEntityInitialPosition(entHandle, originPosition);
            worldBoardDB.SetEntityPosition(entHandle, atPosition);
            worldBoardDB.SetEntityRotation(entHandle, rotation);
            worldBoardDB.SetEntityCollision(entHandle, totemData.GetCollisionData());
            worldBoardDB.SetEntityScale(entHandle, FixVec3.One);
            
            return entHandle;
        }

        /// <summary>
        /// Creates an interactable, stores its data guid, the two auxiliary guids and the currency
        /// type, and sets up its interaction state and collision from the asset's state machine.
        /// Both asset checks run before a handle is allocated, so a failure leaves nothing
        /// registered. When the data has an item draft, a draft context entity is created as well.
        /// </summary>
        public static EntityHandle AddInteractable(WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary,
            FixVec2 atPosition, Fix rotation, string scriptableObjectGuid, string auxScriptableObjectGuid, string aux2ScriptableObjectGuid, CurrencyType currencyType,
            out InteractableData interactableData)
        {
            var entityDB = worldState.GetEntityDB();
            var scriptableObjectDB = worldState.GetScriptableObjectDB();
            var worldBoardDB = worldState.GetWorldBoardDB();
            var interactableDB = worldState.GetInteractableDB();
            var playerRecordDB = worldState.GetPlayerRecordDB();
            var unitCombatDBRo = worldState.GetUnitCombatDBRo();
            
            if (!assetLibrary.TryGetData(scriptableObjectGuid, out interactableData)) {
                Log.Error(LogGroups.Gameplay, "Could not find the specific interactable data for " + scriptableObjectGuid);
                return EntityHandle.InvalidEntity;
            }
            
            if (!interactableData.TryGetInteractionStateMachine(out var interactionStateMachine)) {
                Log.Error(LogGroups.Gameplay, "Interaction state machine was not set on interactable data " + interactableData.DebugName);
                return EntityHandle.InvalidEntity;
            }
            
            var entHandle = entityDB.AddEntity(EntityType.Interactable);
            scriptableObjectDB.RegisterEntity(entHandle);
            scriptableObjectDB.SetGuid(entHandle, scriptableObjectGuid);
            worldBoardDB.RegisterEntity(entHandle);
            worldBoardDB.SetEntityOverrideShape(entHandle, interactableData.GetUseOverrideSelectionShape(), interactableData.GetSelectionShapeOverride());
            worldBoardDB.SetEntityPosition(entHandle, atPosition);
            worldBoardDB.SetEntityRotation(entHandle, rotation);
            worldBoardDB.SetEntityScale(entHandle, FixVec3.One);
            
            interactableDB.RegisterEntity(entHandle);
            interactableDB.SetInteractableDataGuid(entHandle, interactableData.Guid);
            interactableDB.SetAuxDataGuid(entHandle, auxScriptableObjectGuid);
            interactableDB.SetAux2DataGuid(entHandle, aux2ScriptableObjectGuid);
            interactableDB.TrySetCurrencyType(entHandle, currencyType);
            interactableDB.AssignChunkLocalIdentifier(entHandle);
            
            // Interaction state and collision are set up only when the data has a default state.
            // Without one the entity has neither a shared state nor any collision.
            if (interactableData.TryGetDefaultInteractionStateHandle(out var defaultInteractionStateHandle)) {
                interactableDB.SetSharedInteractionStateHandle(entHandle, defaultInteractionStateHandle);
                worldBoardDB.SetEntityCollision(entHandle, interactableData.GetCollisionData());

                switch (interactionStateMachine.GetSynchronizationMode()) {
                    // Instanced mode gives each friendly unit its own initial state and filters
                    // collision per unit. A unit can collide with the interactable only while its
                    // own state allows collision.
                    case LansaLix.Ares.SharedSOs.InteractionStateMachine.SynchronizationMode.InstancedForLocalClient:
                        worldBoardDB.SetEntityCollisionIsFilteredPerUnit(entHandle, true);
                        
                        // Only friendly units present at this moment receive a per-unit state
                        // here. ToList takes a snapshot of them before the loop.
                        var units = unitCombatDBRo.GetUnitsOnTeam(Team.Friendly).ToList();
                        for (var unitIndex = 0; unitIndex < units.Count; ++unitIndex) {
                            var unitHandle = units[unitIndex];

                            // A unit for which no initial state can be found gets neither a
                            // per-unit state nor collision permission.
                            if (InteractableHelper.TryGetInitialInteractionStateHandle(interactableData, unitHandle, worldEngineRo, worldState,
                                    assetLibrary, out var unitInteractionStateHandle)) {
                                interactableDB.SetPerPlayerUnitInteractionStateHandle(entHandle, unitHandle, unitInteractionStateHandle);
                                if (interactionStateMachine.CanCollideInState(unitInteractionStateHandle)) {
                                    worldBoardDB.AddEntityCollisionAllowedForUnit(entHandle, unitHandle);
                                }
                            }
                        }
                        break;
                    // Shared mode uses the default state for everyone. The collision set at the
                    // top of this block is removed entirely when that state does not allow
                    // collision.
                    case LansaLix.Ares.SharedSOs.InteractionStateMachine.SynchronizationMode.SharedForAllClients:
                        worldBoardDB.SetEntityCollisionIsFilteredPerUnit(entHandle, false);
                        
                        if (!interactionStateMachine.CanCollideInState(defaultInteractionStateHandle)) {
                            worldBoardDB.RemoveEntityCollision(entHandle);
                        }
                        break;
                    // An unknown mode is only logged, so the collision set above stays in place.
                    default:
                        Log.Error(LogGroups.Gameplay, "Unhandled synchronization mode: " + Enum.GetName(typeof(LansaLix.Ares.SharedSOs.InteractionStateMachine.SynchronizationMode), interactionStateMachine.GetSynchronizationMode()));
                        break;
                }
            }

            // Every interactable that passes the asset checks marks the player record for a
            // dialogue reroll, including one without a default interaction state.
            playerRecordDB.SetShouldRerollDialogueEvents();

            if (interactableData.ItemDraftData != null) {
                // The interactable was registered above, so the draft context check passes. The
                // returned context handle is not kept here.
                AddDraftContextForInteractable(entHandle, worldState);
            }
                                
            return entHandle;
        }

        /// <summary>
        /// Creates a draft context tied to an existing interactable. It returns InvalidEntity,
        /// without allocating a handle, when the handle is not registered in the interactable
        /// database.
        /// </summary>
        public static EntityHandle AddDraftContextForInteractable(EntityHandle interactableHandle, WorldState worldState) {
            var entityDB = worldState.GetEntityDB();
            var draftContextDB = worldState.GetDraftContextDB();

            if (!worldState.GetInteractableDBRo().GetHasEntity(interactableHandle)) {
                Log.Error(LogGroups.Gameplay, $"Could not find the interactable for {interactableHandle}");
                return EntityHandle.InvalidEntity;
            }
            
            var entHandle = entityDB.AddEntity(EntityType.DraftContext);
            draftContextDB.RegisterEntity(entHandle);
            draftContextDB.InitWithInteractable(entHandle, interactableHandle);

            return entHandle;
        }
        
        /// <summary>
        /// Creates a draft context tied to a quest by its guid. No existence check is made, and
        /// questData is dereferenced directly.
        /// </summary>
        public static EntityHandle AddDraftContextForQuest(QuestData questData, WorldState worldState) {
            var entityDB = worldState.GetEntityDB();
            var draftContextDB = worldState.GetDraftContextDB();

            var entHandle = entityDB.AddEntity(EntityType.DraftContext);
            draftContextDB.RegisterEntity(entHandle);
            draftContextDB.InitWithQuest(entHandle, questData.Guid);
            return entHandle;
        }

        /// <summary>
        /// Creates a pickup from PickupData, recording its creator, containing combat zone, removal
        /// countdown and priority. On a missing asset both the result and combatZoneHandle are
        /// InvalidEntity.
        /// </summary>
        public static EntityHandle AddPickup(WorldState worldState, AssetLibrary assetLibrary, EntityHandle creatorUnitHandle, FixVec2 originPosition, FixVec2 atPosition, Fix rotation, string scriptableObjectGuid, out PickupData pickupData, out EntityHandle combatZoneHandle) {
            var entityDB = worldState.GetEntityDB();
            var scriptableObjectDB = worldState.GetScriptableObjectDB();
            var pickupDB = worldState.GetPickupDB();
            var worldBoardDB = worldState.GetWorldBoardDB();
            var combatZoneDbRO = worldState.GetCombatZoneDBRo();
            var entHandle = entityDB.AddEntity(EntityType.Pickup);

            if (!assetLibrary.TryGetData(scriptableObjectGuid, out pickupData)) {
                Log.Error(LogGroups.Gameplay, "Could not find the pickup data for " + scriptableObjectGuid);
                combatZoneHandle = EntityHandle.InvalidEntity;
                return EntityHandle.InvalidEntity;
            }

            scriptableObjectDB.RegisterEntity(entHandle);
            scriptableObjectDB.SetGuid(entHandle, scriptableObjectGuid);
            
            pickupDB.RegisterEntity(entHandle);
            combatZoneHandle = WorldEngineHelper.GetCombatZoneContainingPoint(atPosition, combatZoneDbRO, worldBoardDB, CombatZone.CombatZoneRadius.FenceRadius);
            pickupDB.SetPickupDataGuid(entHandle, scriptableObjectGuid);
            pickupDB.SetCreatorUnitHandle(entHandle, creatorUnitHandle);
            pickupDB.SetCombatZoneHandle(entHandle, combatZoneHandle);
            // The lifetime in turns and the priority are copied from the asset once. Later edits
            // to the asset do not reach an existing pickup.
            pickupDB.SetTurnCountUntilRemoved(entHandle, pickupData.TurnCountUntilRemoved);
            pickupDB.SetPickupPriority(entHandle, pickupData.PickupPriority);

            worldBoardDB.RegisterEntity(entHandle);
            worldBoardDB.SetEntityInitialPosition(entHandle, originPosition);
            worldBoardDB.SetEntityPosition(entHandle, atPosition);
            worldBoardDB.SetEntityRotation(entHandle, rotation);
            worldBoardDB.SetEntityCollision(entHandle, pickupData.GetCollisionData());
            worldBoardDB.SetEntityScale(entHandle, FixVec3.One);
            
            return entHandle;
        }
        
        /// <summary>
        /// Fresh loot: an item level of 0 means "derive from the unit". There are no existing rolls
        /// or stats and no draft notification. The loot is always exclusive to lootForUnitEntHandle
        /// and is not treated as dropped.
        /// </summary>
        public static EntityHandle AddLoot(WorldState worldState, GlobalGameData globalGameData, LootGenData lootGenData, EntityHandle lootForUnitEntHandle, FixVec2 originPosition, FixVec2 atPosition, ILootable lootableData) {
            return AddLootImpl(worldState, globalGameData, lootGenData, lootForUnitEntHandle, originPosition, atPosition, lootableData, 0, null, null, false, true, false);
        }
        
        /// <summary>
        /// Re-creates loot from an existing item, keeping its level, rolls and dynamic stats, and
        /// marks it as dropped. The previously-equipped flag is copied only when both handles are
        /// valid and the equipment database reports a value.
        /// </summary>
        public static EntityHandle AddDroppedLoot(WorldState worldState, GlobalGameData globalGameData, LootGenData lootGenData, EntityHandle lootForUnitEntHandle, FixVec2 originPosition, FixVec2 atPosition, ILootable lootableData, EntityHandle equipmentHandle, int existingItemLevel, EquipmentRolls existingEquipmentRolls, EquipmentDynamicStats existingEquipmentDynamicStats, bool willNotifyAsDraftOnPickup, bool isExclusiveForUnit) {
            var entHandle = AddLootImpl(worldState, globalGameData, lootGenData, lootForUnitEntHandle, originPosition, atPosition, lootableData, existingItemLevel, existingEquipmentRolls, existingEquipmentDynamicStats, willNotifyAsDraftOnPickup, isExclusiveForUnit, true);
            var lootDB = worldState.GetLootDB();
            var equipmentDBRo = worldState.GetEquipmentDBRo();
            if (equipmentHandle.IsValid &&
                entHandle.IsValid &&
                equipmentDBRo.TryGetWasPreviouslyEquipped(equipmentHandle, out var wasPreviouslyEquipped)) {
                lootDB.TrySetWasPreviouslyEquipped(entHandle, wasPreviouslyEquipped);
            }
            return entHandle;
        }

        /// <summary>
        /// Shared loot builder. It places the entity on the board, stores the item guid and flags,
        /// and, for equipment only, rolls stats and builds the stat and status effect lists. Loot
        /// whose data has no asset address is rejected before any handle is allocated.
        /// </summary>
        static EntityHandle AddLootImpl(WorldState worldState, GlobalGameData globalGameData, LootGenData lootGenData, EntityHandle lootForUnitEntHandle, FixVec2 originPosition, FixVec2 atPosition, ILootable lootableData, int existingItemLevel, EquipmentRolls existingEquipmentRolls, EquipmentDynamicStats existingEquipmentDynamicStats, bool willNotifyAsDraftOnPickup, bool isExclusiveForUnit, bool wasDropped) {
            var entityDB = worldState.GetEntityDB();
            var worldBoardDB = worldState.GetWorldBoardDB();
            var lootDB = worldState.GetLootDB();
            var rng = worldState.GetRNG();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            
            if (string.IsNullOrEmpty(lootableData.AssetAddressLoot)) {
                Log.Error(LogGroups.Gameplay, $"AddLoot: Failed to add loot.  Found data {lootableData} ({lootableData.GetType()}) but its AssetAddressLoot field isn't set");
                return EntityHandle.InvalidEntity;
            }

            var entHandle = entityDB.AddEntity(EntityType.Loot);

            worldBoardDB.RegisterEntity(entHandle);
            worldBoardDB.SetEntityInitialPosition(entHandle, originPosition);
            worldBoardDB.SetEntityPosition(entHandle, atPosition);
            worldBoardDB.SetEntityScale(entHandle, FixVec3.One);
            // Currency and health pod loot get no board collision. Every other lootable uses the
            // global default loot collision.
            if (!(lootableData is CurrencyData) && !(lootableData is HealthPodData)) {
                worldBoardDB.SetEntityCollision(entHandle, globalGameData.GetDefaultLootCollisionData());
            }

            lootDB.RegisterEntity(entHandle);
            lootDB.SetItemDataId(entHandle, lootableData.Guid);

            if (isExclusiveForUnit) {
                // The exclusive owner is stored as given, even when lootForUnitEntHandle is
                // invalid.
                lootDB.SetExclusiveForUnitEntHandle(entHandle, lootForUnitEntHandle);
            }
            
            if (willNotifyAsDraftOnPickup) {
                lootDB.SetWillNotifyAsDraftOnPickup(entHandle);
            }

            if (wasDropped) {
                // Dropped loot is flagged to bypass the player record filter.
                lootDB.TrySetIgnorePlayerRecordFilter(entHandle, true);
            }

            if (lootableData is EquipmentData equipmentData) {
                // Existing rolls are passed through for dropped items. Fresh loot passes null, and
                // the rolls are generated from the shared RNG and the loot generation data.
                var rolls = EquipmentDBHelper.RollEquipmentStats(equipmentData, existingEquipmentRolls, rng, lootGenData);
                // The level comes from the functional stat with the id shown, read from the loot
                // owner. It is 0 when the owner handle is invalid.
                var unitLevel = lootForUnitEntHandle.IsValid ? unitCombatDB.GetFunctionalStat(lootForUnitEntHandle, "2nWCUf5B") : 0;
                // Example: fresh loot for a unit whose stat reads 7 gives existingItemLevel 0 and
                // so itemLevel 7. Dropped loot with level 12 keeps 12. No valid owner and no
                // existing level gives 0, which the next line raises to 1.
                var itemLevel = existingItemLevel == 0 ? unitLevel : existingItemLevel;
                itemLevel = Math.Max(itemLevel, 1);
                EquipmentDBHelper.GetStatsAndStatusEffectsFromRolls(equipmentData, itemLevel, rolls, lootGenData, out var statModifierList, out var statusEffectList);
                // Dropped items keep their dynamic stats. Otherwise an empty set is created.
                var dynamicStats = existingEquipmentDynamicStats ?? new EquipmentDynamicStats();
                lootDB.SetItemEquipmentState(entHandle, rolls, statModifierList, dynamicStats, statusEffectList);
            }

            return entHandle;
        }

        /// <summary>
        /// Creates a decoration with an explicit scale and records a change entry. A static
        /// collision shape becomes a navigation obstacle instead of board collision. A missing
        /// asset returns InvalidEntity before any handle is allocated.
        /// </summary>
        public static EntityHandle AddDecoration(FixVec2 atPosition, Fix rotation, FixVec3 scale, string scriptableObjectGuid, WorldStateNavigation navigation, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            var decorationDB = worldState.GetDecorationDB();
            
            if (!assetLibrary.TryGetData(scriptableObjectGuid, out DecorationData decorationData)) {
                Log.Error(LogGroups.Gameplay, "Could not find the specific DecorationData for " + scriptableObjectGuid);
                return EntityHandle.InvalidEntity;
            }
            
            var entHandle = worldState.GetEntityDB().AddEntity(EntityType.Decoration);

            worldState.GetScriptableObjectDB().RegisterEntity(entHandle);
            worldState.GetScriptableObjectDB().SetGuid(entHandle, scriptableObjectGuid);
            
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            worldBoardDB.RegisterEntity(entHandle);
            worldBoardDB.SetEntityPosition(entHandle, atPosition);
            worldBoardDB.SetEntityRotation(entHandle, rotation);
            worldBoardDB.SetEntityScale(entHandle, scale);
            
            var collisionData = decorationData.GetCollisionData();
            // Static shapes go only to navigation, so the board entity has no collision. Any other
            // type is set as board collision and is not added to navigation.
            if (collisionData.Type == CollisionType.Static)
            {
                navigation.TryAddEntityObstacle(entHandle, atPosition, rotation, scale, decorationData.GetCollisionData());
            }
            else
            {
                worldBoardDB.SetEntityCollision(entHandle, collisionData);
            }
            
            decorationDB.RegisterEntity(entHandle);
            // The change record carries the transform so consumers of worldStateChanges can place
            // the decoration without reading the board.
            worldStateChanges.Add(new WorldStateChangeDecorationAdded(entHandle, atPosition, rotation, scale));
            
            return entHandle;
        }

        /// <summary>
        /// Creates a standalone equipment entity from state supplied by the caller. No asset lookup
        /// or RNG is involved; every value is passed straight to EquipmentDB.Setup.
        /// </summary>
        public static EntityHandle AddEquipment(WorldState worldState, EquipmentData equipmentData, int itemLevel, EquipmentRolls rolls, bool wasPreviouslyEquipped, StatEntryListState statEntries, EquipmentDynamicStats dynamicStats, StatusEffectEntryListState statusEffectEntries) {
            using (new ProfilingUtils.Sample("AddEquipment")) {
                var entityDB = worldState.GetEntityDB();
                var entHandle = entityDB.AddEntity(EntityType.Equipment);

                var equipmentDB = worldState.GetEquipmentDB();
                equipmentDB.RegisterEntity(entHandle);
                equipmentDB.Setup(entHandle, equipmentData, itemLevel, rolls, wasPreviouslyEquipped, statEntries, dynamicStats, statusEffectEntries);

                return entHandle;
            }
        }

        /// <summary>
        /// Creates a plain item entity that stores only the data guid. plainItemData is
        /// dereferenced directly.
        /// </summary>
        public static EntityHandle AddPlainItem(WorldState worldState, PlainItemData plainItemData) {
            var entityDB = worldState.GetEntityDB();
            var entHandle = entityDB.AddEntity(EntityType.PlainItem);
            var plainItemDB = worldState.GetPlainItemDB();
            plainItemDB.RegisterEntity(entHandle);
            plainItemDB.Setup(entHandle, plainItemData.Guid);
            return entHandle;
        }

        /// <summary>
        /// Creates a quest reward loot pack that stores the data guid and the loot level it was
        /// granted at.
        /// </summary>
        public static EntityHandle AddQuestRewardLootPack(WorldState worldState, QuestRewardLootPackData questRewardLootPackData, int lootLevel) {
            var entityDB = worldState.GetEntityDB();
            var entHandle = entityDB.AddEntity(EntityType.QuestRewardLootPack);
            var questRewardLootPackDB = worldState.GetQuestRewardLootPackDB();
            questRewardLootPackDB.RegisterEntity(entHandle);
            questRewardLootPackDB.Setup(entHandle, questRewardLootPackData.Guid, lootLevel);
            return entHandle;
        }

        /// <summary>
        /// Creates a player record loot pack that stores only the data guid.
        /// </summary>
        public static EntityHandle AddPlayerRecordLootPack(WorldState worldState, PlayerRecordLootPackData playerRecordLootPackData) {
            var entityDB = worldState.GetEntityDB();
            var entHandle = entityDB.AddEntity(EntityType.PlayerRecordLootPack);
            var playerRecordLootPackDB = worldState.GetPlayerRecordLootPackDB();
            playerRecordLootPackDB.RegisterEntity(entHandle);
            playerRecordLootPackDB.Setup(entHandle, playerRecordLootPackData.Guid);
            return entHandle;
        }

        /// <summary>
        /// Removes the handle from the entity database and then unregisters it from the listed
        /// databases. Every call runs whatever the entity's type, so a unit, loot or decoration
        /// handle goes through the same sequence.
        /// </summary>
        public static void RemoveEntity(WorldState worldState, EntityHandle entHandle) {
            using (new ProfilingUtils.Sample("EntityDBHelpers.RemoveEntity")) {
                worldState.GetEntityDB().RemoveEntity(entHandle);
                worldState.GetScriptableObjectDB().UnregisterEntity(entHandle);
                worldState.GetWorldBoardDB().UnregisterEntity(entHandle);
                worldState.GetUnitCombatDB().UnregisterEntity(entHandle);
                worldState.GetStatusEffectDB().UnregisterEntity(entHandle);
                worldState.GetCombatZoneDB().UnregisterEntity(entHandle);
                
                // Called while the owner is still registered in the inventory database, before the
                // next line unregisters it.
                InventoryDBHelper.UnregisterInventoryItems(entHandle, worldState);
                worldState.GetInventoryDB().UnregisterEntity(entHandle);

                worldState.GetUnitResourceDB().UnregisterEntity(entHandle);
                worldState.GetBoostedXpDB().UnregisterEntity(entHandle);
                worldState.GetAbilityDB().UnregisterEntity(entHandle);
                worldState.GetCharacterClassDB().UnregisterEntity(entHandle);
                worldState.GetEquipmentDB().UnregisterEntity(entHandle);
                worldState.GetInteractableDB().UnregisterEntity(entHandle);
                // The handle is also removed in its role as a player unit, which is the key that
                // SetPerPlayerUnitInteractionStateHandle used in AddInteractable.
                worldState.GetInteractableDB().UnregisterPlayerUnit(entHandle);
                worldState.GetAIActionCooldownDB().UnregisterEntity(entHandle);
                worldState.GetHealthOrbDB().UnregisterEntity(entHandle);
                worldState.GetTotemDB().UnregisterEntity(entHandle);
                worldState.GetPickupDB().UnregisterEntity(entHandle);
                worldState.GetDecorationDB().UnregisterEntity(entHandle);
                worldState.GetLootDB().UnregisterEntity(entHandle);
                worldState.GetStageRecordDB().UnregisterEntity(entHandle);
                worldState.GetPlainItemDB().UnregisterEntity(entHandle);
                worldState.GetQuestRewardLootPackDB().UnregisterEntity(entHandle);
                worldState.GetPlayerRecordLootPackDB().UnregisterEntity(entHandle);
                worldState.GetQuestDB().UnregisterEntity(entHandle);
                worldState.GetSuperlativeDB().UnregisterEntity(entHandle);
                worldState.GetFriendshipDB().UnregisterEntity(entHandle);
                worldState.GetMemoriesDB().UnregisterEntity(entHandle);
                worldState.GetPlayerPropertyDB().UnregisterEntity(entHandle);
                worldState.GetPlayerRecordDB().UnregisterEntity(entHandle);
                worldState.GetRespawnOrbDB().UnregisterEntity(entHandle);
                worldState.GetWorldGenerationDB().UnregisterEntity(entHandle);
                worldState.GetSeasonDB().UnregisterEntity(entHandle);
                worldState.GetItemDraftDB().UnregisterEntity(entHandle);
                worldState.GetAbilityDraftDB().UnregisterEntity(entHandle);
                worldState.GetAbilityAscensionDraftDB().UnregisterEntity(entHandle);
                worldState.GetDraftContextDB().UnregisterEntity(entHandle);
                worldState.GetRunTrackingDB().UnregisterEntity(entHandle);
                worldState.GetPlayerVotingDB().UnregisterEntity(entHandle);
                worldState.GetActionStackDB().UnregisterEntity(entHandle);
                worldState.GetFinishActionStackDB().UnregisterEntity(entHandle);
                worldState.GetCosmeticVaultDB().UnregisterEntity(entHandle);
            }
        }

        /// <summary>
        /// Returns true when the handle is no longer in the entity database. A unit counts when it
        /// is in the combat database and is dead. A pickup or totem counts when its database
        /// reports a removed flag of true. Every other type, and any case where the data is
        /// missing, returns false.
        /// </summary>
        public static bool IsDeadOrRemoved(WorldState.IReadonly worldState, EntityHandle entHandle) {
            var entityDBRo = worldState.GetEntityDBRo();
            if (entityDBRo.GetHasEntity(entHandle)) {
                var type = entityDBRo.GetEntityType(entHandle);
                switch (type) {
                    case EntityType.Unit:
                        var unitCombatDBRo = worldState.GetUnitCombatDBRo();
                        // A unit handle without a combat entry falls through to false, not true.
                        if (unitCombatDBRo.GetHasEntity(entHandle) && unitCombatDBRo.GetIsDead(entHandle)) {
                            return true;
                        }
                        break;
                    case EntityType.Pickup:
                        var pickupDBRo = worldState.GetPickupDBRo();
                        if (pickupDBRo.GetHasEntity(entHandle) && pickupDBRo.TryGetIsRemoved(entHandle, out var isPickupRemoved)) {
                            return isPickupRemoved;
                        }
                        break;
                    case EntityType.Totem:
                        var totemDBRo = worldState.GetTotemDBRo();
                        if (totemDBRo.GetHasEntity(entHandle) && totemDBRo.TryGetIsRemoved(entHandle, out var isTotemRemoved)) {
                            return isTotemRemoved;
                        }
                        break;
                }
                return false;
            }

            // A handle that is no longer present counts as removed.
            return true;
        }
    }
}
