/*
 * Creates, re-initialises and removes combat units in the world state. SpawnUnitOrSwappedUnits
 * first checks stage mutator swaps. SpawnUnit then picks a free position with
 * FindValidSpawnPosition, turns the unit toward the active combat zone, adds its rows and stores
 * its combat metadata. It hands the unit to SetupUnitWhenSpawning, which applies enemy scaling,
 * difficulty suffixes, mutators and status effects and queues the change for the client.
 * ClearUnitForRespawn resets an existing unit and fills a list of removed status effects of the
 * type SetupUnitWhenSpawning takes for re-adding them when isRespawning is set. Every mutation
 * goes through the passed WorldState, and every client-visible result is appended to the passed
 * WorldStateChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix.Ares
{
    /// <summary>
    /// The class holds no fields of its own; each method works only on the WorldState, AssetLibrary
    /// and WorldStateChanges it is given, so the caller decides which world instance is changed.
    /// </summary>
    public static class SpawnUnitHelper
    {
        /// <summary>
        /// Spawns either the requested unit or, when a stage mutator swaps its guid, every
        /// replacement from the swap list instead; in the swap case the requested guid itself is
        /// never spawned. Each replacement is spawned EnemyCount times at the same worldPosition,
        /// and SpawnUnit's position search moves them apart only when findValidSpawnPosition is
        /// set. Only the last handle is returned: a swap to 2×A then 3×B returns the third B.
        /// </summary>
        public static EntityHandle SpawnUnitOrSwappedUnits(FixVec2 worldPositionOrigin, FixVec2 worldPosition,
            Fix rotation, Team team, string scriptableObjectGuid, bool isSpawningInBattle, CombatEncounterEnemyScalingModel scalingModel,
            int chunkLayerOfUnit, int groupSuffixIndex, bool isInitialWave, bool prespawn, bool findValidSpawnPosition, bool executeSpawnAIBlock,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges,
            bool wasSpawnedFromAbility = false)
        {
            // Stays invalid when the swap branch spawns nothing, e.g. an empty swap list or every
            // EnemyCount at zero.
            EntityHandle spawnedUnit = EntityHandle.InvalidEntity;
            if (StageMutatorHelper.TrySwapMutatorUnit(scriptableObjectGuid, out IReadOnlyList<StageMutatorUnitSwapData> swappedEnemyData, worldState, assetLibrary))
            {
                foreach (StageMutatorUnitSwapData swapData in swappedEnemyData)
                {
                    for (int i = 0; i < swapData.EnemyCount; i++)
                    {
                        spawnedUnit = SpawnUnit(worldPositionOrigin, worldPosition, rotation, team, swapData.ReplacementEnemyDataId, isSpawningInBattle, scalingModel,
                            chunkLayerOfUnit, groupSuffixIndex, isInitialWave, prespawn, findValidSpawnPosition, executeSpawnAIBlock, worldEngine, worldState, assetLibrary, worldStateChanges, wasSpawnedFromAbility);
                    }
                }

                // Returning inside the swap branch is what keeps the original guid from also being
                // spawned below.
                return spawnedUnit;
            }

            spawnedUnit = SpawnUnit(worldPositionOrigin, worldPosition, rotation, team, scriptableObjectGuid, isSpawningInBattle, scalingModel,
                chunkLayerOfUnit, groupSuffixIndex, isInitialWave, prespawn, findValidSpawnPosition, executeSpawnAIBlock, worldEngine, worldState, assetLibrary, worldStateChanges, wasSpawnedFromAbility);

            return spawnedUnit;
        }
        
        /// <summary>
        /// Spawns one unit of the given unit-data guid and returns its handle. The steps must run
        /// in this order. The position is settled first, because the rotation is derived from it.
        /// AddUnit then creates the rows, and the four combat values are written. Only after that
        /// does SetupUnitWhenSpawning run, with isRespawning false and no removed effects to
        /// restore.
        /// </summary>
        public static EntityHandle SpawnUnit(FixVec2 worldPositionOrigin, FixVec2 worldPosition, Fix rotation, Team team,
            string scriptableObjectGuid, bool isSpawningInBattle, CombatEncounterEnemyScalingModel scalingModel, int chunkLayerOfUnit, int groupSuffixIndex, bool isInitialWave, bool prespawn,
            bool findValidSpawnPosition, bool executeSpawnAIBlock, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool wasSpawnedFromAbility = false)
        {
            //Find a valid spawning position for the new unit and set its position appropriately. 
            if (findValidSpawnPosition)
            {
                // Multiplier on the unit radius that bounds the second, nearby stage of
                // FindValidSpawnPosition; with a unit radius of 2 that stage samples points up to
                // 8 away from the requested position.
                int spawnRadiusBufferForAffordanceTryIndex = 4;
                // The world RNG is handed in, so every candidate the search samples advances the
                // shared random sequence, successful or not.
                worldPosition = FindValidSpawnPosition(worldPosition, scriptableObjectGuid, (Fix)spawnRadiusBufferForAffordanceTryIndex, worldState.GetRNG(),
                    worldEngine.GetNavigationRo(), worldState, assetLibrary);
            }

            //If rotation value is 0, we want to calculate the rotation towards the CombatZone if they are spawning during combat. 
            if (isSpawningInBattle && !prespawn && rotation == Fix.Zero)
            {
                // Only the first active combat zone is used; with none, the rotation stays at
                // zero.
                EntityHandle combatZone = worldState.GetCombatZoneDBRo().GetFirstActiveCombatZone();
                if (combatZone.IsValid)
                {
                    // The reference point is a random player position inside the zone, not its
                    // center, so units spawned one after another can face slightly different
                    // points.
                    FixVec2 combatZonePosition = WorldBoardHelper.GetRandomPlayerPositionInCombatZone(combatZone, worldState);
                    // Vector from that player position to the spawn point; when the two coincide
                    // it is zero and the angle step is skipped, leaving the rotation at zero.
                    FixVec2 direction = worldPosition - combatZonePosition;
                    if (direction != FixVec2.Zero)
                    {
                        rotation = FixMath.CombatZoneAngle(direction);
                    }
                }
            }

            // This is the main entry point for spawning units.
            // AddUnit will read the data from assetLibrary, set the necessary db rows, and return the created EntityHandle and UnitData
            EntityHandle spawnedUnit = EntityDBHelpers.AddUnit(worldEngine, worldState, assetLibrary, worldPositionOrigin, worldPosition, rotation, team, scriptableObjectGuid, worldStateChanges, out UnitData unitData);

            //Set whether the unit was spawned during combat
            worldState.GetUnitCombatDB().SetWasSpawnedDuringCombat(spawnedUnit, isSpawningInBattle);
            // These writes have to come before SetupUnitWhenSpawning, which reads the scaling
            // model, chunk layer and group suffix index back out of UnitCombatDB to choose the
            // enemy scaling and suffix effects.
            worldState.GetUnitCombatDB().SetScalingModel(spawnedUnit, scalingModel);
            worldState.GetUnitCombatDB().SetChunkLayer(spawnedUnit, chunkLayerOfUnit);
            worldState.GetUnitCombatDB().SetGroupSuffixIndex(spawnedUnit, groupSuffixIndex);
            
            //Sets up the newly spawned unit's stat block, enemy scaling, combatzone, and sends the worldstatechange to the UI
            SetupUnitWhenSpawning(spawnedUnit, worldPosition, worldPositionOrigin, rotation, false, isSpawningInBattle, isInitialWave, prespawn, executeSpawnAIBlock, null, worldEngine, worldState,
                assetLibrary, worldStateChanges, wasSpawnedFromAbility);
            return spawnedUnit;
        }

        /// <summary>
        /// Puts an existing unit back into its starting state for a respawn at spawnPosition
        /// without creating a new entity. It does nothing when the unit has no unit-data guid or
        /// the asset library has no data for it. Removed status effects are appended to
        /// removedStatusEffectsToRespawnOut. Stats are rebuilt from the unit data only, so anything
        /// equipment or trinkets granted is not part of the result.
        /// </summary>
        public static void ClearUnitForRespawn(EntityHandle entityHandle, FixVec2 spawnPosition, List<RemovedStatusEffectInfo> removedStatusEffectsToRespawnOut,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            WorldBoardDB worldBoardDb = worldState.GetWorldBoardDB();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            CharacterClassDB characterClassDb = worldState.GetCharacterClassDB();

            if (! worldState.GetScriptableObjectDBRo().TryGetGuid(entityHandle, out string unitDataGuid))
            {
                return;
            }    
            
            if (!assetLibrary.TryGetData(unitDataGuid, out UnitData unitData))
            {
                return;
            }
            
            // The new zone is the one whose trigger radius contains the spawn point; an invalid
            // handle means the unit respawns outside any zone, which also clears the in-combat
            // collision flag two lines below.
            EntityHandle combatZoneEntityHandle = WorldEngineHelper.GetCombatZoneContainingPoint(spawnPosition, combatZoneDbRo, worldBoardDb, CombatZone.CombatZoneRadius.TriggerRadius);

            unitCombatDb.SetCombatZoneEntityHandle(entityHandle, combatZoneEntityHandle);
            unitCombatDb.SetHasTriggeredDeathEffects(entityHandle, false);
            unitCombatDb.SetHasRespawnOrb(entityHandle, false);
            unitCombatDb.ClearActionThatCausedDeath(entityHandle);
            
            worldBoardDb.SetEntityCollisionFilterFlag(entityHandle, CollisionFilterFlags.InCombat, combatZoneEntityHandle.IsValid);
            
            Team team = unitCombatDb.GetTeam(entityHandle);

            bool isFriendly = team.HasFlag(Team.Friendly);
            // Enemies are always moved back to the spawn point; a friendly unit is moved only when
            // it is dead, so a living friendly keeps its current position and rotation.
            bool needsReset = !isFriendly || unitCombatDb.GetIsDead(entityHandle);
            if (needsReset)
            {
                // Every reset unit gets the single world-generation spawn rotation, not a rotation
                // of its own.
                Fix defaultSpawnRotation = worldState.GetWorldGenerationDBRo().GetSpawnRotation(); 
                worldBoardDb.SetEntityPosition(entityHandle, spawnPosition);
                worldBoardDb.SetEntityRotation(entityHandle, defaultSpawnRotation);
                // The last combat position is reset together with the board position so both agree
                // on the respawn point.
                unitCombatDb.SetLastWorldPositionInCombat(entityHandle, spawnPosition);
            }

            // The collision shape is restored from unit data for every unit, whether or not its
            // position was reset.
            worldBoardDb.SetEntityCollision(entityHandle, unitData.GetCollisionData());

            const GameplayChangeContext respawnContext = GameplayChangeContext.Respawn;
            UnitResourceDB unitResourceDb = worldState.GetUnitResourceDB();
            // Every resource type except NONE is set to zero under the Respawn context, with
            // worldStateChanges passed along so each change can be reported.
            foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
            {
                if (resourceType == ResourceType.NONE)
                {
                    continue;
                }

                UnitResourceDBHelper.SetResource(unitResourceDb, unitCombatDb, entityHandle, resourceType,
                    0, true, respawnContext, worldStateChanges);
            }

            assetLibrary.GetOrLoadGlobalGameData();
            // Effects are removed before the stats are cleared; each removal is recorded in the
            // caller's list for later re-adding.
            StatusEffectHelper.RemoveAllStatusEffects(entityHandle, removedStatusEffectsToRespawnOut, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Stats are wiped and rebuilt from the unit data's StatEntries only;
            // SetupUnitWhenSpawning's respawn branch adds equipment and trinket stats back on top.
            unitCombatDb.ClearStats(entityHandle, false);

            unitCombatDb.SetInitialStats(entityHandle, unitData.StatEntries, false);
            
            // Max health is computed from the freshly set stats and written into the stat keyed
            // "nJj1wHLS"; the stat keyed "A3xbQ1as" is then set to zero.
            int newUnitMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDb);
            unitCombatDb.SetStat(entityHandle, "nJj1wHLS", newUnitMaxHealth);
            unitCombatDb.SetStat(entityHandle, "A3xbQ1as", 0);
            
            // Default status effects from the unit data are added with the unit as both caster and
            // target, and the enemy-team check is passed as the last argument.
            bool isEnemyUnit = team.HasFlag(Team.Enemy);
            foreach (StatusEffectEntryData statusEffect in unitData.GetDefaultStatusEffects())
            {
                StatusEffectHelper.AddStatusEffect(
                    entityHandle,
                    entityHandle,
                    statusEffect.StackCount,
                    -1,
                    EntityHandle.InvalidEntity,
                    statusEffect.StatusEffectData,
                    null,
                    worldEngine,
                    worldState,
                    assetLibrary,
                    worldStateChanges,
                    isEnemyUnit);
            }
            //We can do a get since there should be an entity
            if (characterClassDb.GetHasEntity(entityHandle))
            {
                // Class setup comes last, after stats and default effects are in place.
                CharacterClassDBHelper.SetupUnitFromCharacterClass(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        /// <summary>
        /// Finishes a freshly added or respawned unit and queues its client change. The steps run
        /// in this order: enemy-only scaling, the added or respawned change, the optional spawn AI
        /// block, then mutators, blight and tiered effects. After those come the ability-spawn
        /// marker, re-added status effects, equipment and trinket stats on respawn, player-record
        /// stacks and starting currency. Last come the prespawn flags and the ability-spawn proc.
        /// If the unit's guid has no unit data, it returns before any of this, and no change is
        /// queued.
        /// </summary>
        public static void SetupUnitWhenSpawning(
            EntityHandle entUnitHandle,
            FixVec2 spawnPosition, FixVec2 initialPosition,
            Fix rotation, bool isRespawning, bool isSpawningInBattle, bool isInitialWave, bool prespawn, bool executeSpawnAIBlock,
            List<RemovedStatusEffectInfo> removedStatusEffectsToRespawn, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool wasSpawnedFromAbility = false)
        {
            using ProfilingUtils.Sample profilingSample = new ProfilingUtils.Sample("SetupUnitWhenSpawning");

            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            CombatZoneDB combatZoneDb = worldState.GetCombatZoneDB();
            WorldBoardDB worldBoardDb = worldState.GetWorldBoardDB();
            AIActionCooldownDB aIActionCooldownDB = worldState.GetAIActionCooldownDB();
            StatusEffectDB statusEffectDb = worldState.GetStatusEffectDB();
            AIActionIntentDB aIActionIntentDb = worldState.GetAIActionIntentDB();
            InventoryDB inventoryDb = worldState.GetInventoryDB();
            RNG rng = worldState.GetRNG();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            WorldGenerationDB.IReadonly worldGenerationDBRo = worldState.GetWorldGenerationDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
            EquipmentDB.IReadonly equipmentDbRo = worldState.GetEquipmentDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            Team team = unitCombatDb.GetTeam(entUnitHandle);
            EntityHandle combatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(entUnitHandle);
            // Worked out before any effects are added, and sent only in the respawned change.
            bool isEnemyInCombat = CombatZoneDBHelper.IsInActiveCombat(entUnitHandle, unitCombatDb, combatZoneDb);
            
            // These were written by SpawnUnit just before this call for a new spawn.
            CombatEncounterEnemyScalingModel scalingModel = unitCombatDb.GetScalingModel(entUnitHandle);
            
            int chunkLayerOfUnit = unitCombatDb.GetChunkLayer(entUnitHandle);
            int groupSuffixIndex = unitCombatDb.GetGroupSuffixIndex(entUnitHandle);
            Fix targetingRadius = unitCombatDb.GetTargetingRadius(entUnitHandle);
            Fix movementRadius = unitCombatDb.GetMovementRadius(entUnitHandle);

            string debugName;
            debugName = scriptableObjectDbRo.TryGetGuid(entUnitHandle, out debugName, false) ? debugName : string.Empty;
            // Without unit data for the unit's guid the method stops here, so no added or
            // respawned change is queued and none of the later effects are applied.
            if (!assetLibrary.TryGetData(debugName, out UnitData unitData))
            {
                return;
            }

            if (prespawn)
            {
                // A prespawned unit is kept out of collision until EndPreSpawningInCombatZone
                // clears this same flag.
                worldBoardDb.SetEntityCollisionFilterFlag(entUnitHandle, CollisionFilterFlags.Disabled, true);
            }
            
            
            bool isEnemyUnit = team.HasFlag(Team.Enemy);
            string currentStageGuid = worldGenerationDBRo.GetStageGuid();
            // Enemy scaling runs in a fixed order: challenge rating, then difficulty effects, then
            // player-count scaling, then suffix effects. ApplyStatMultiplier reads the current raw
            // stat, so the multipliers compound. For example, a raw 100 scaled by 1.5 for
            // challenge rating becomes 150, and a player-count scale of 1.2 then makes it 180.
            if (entUnitHandle.IsValid && isEnemyUnit)
            {
                int stageChallengeRating = worldGenerationDBRo.GetStageChallengeRating();
                ApplyChallengeRating(entUnitHandle, stageChallengeRating, worldEngine, worldState, assetLibrary, worldStateChanges);
                
                DifficultyHelper.AddEnemyDifficultyStatusEffects(entUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                
                int maxPlayerCount = worldGenerationDBRo.GetMaxPlayerCount();
                ApplyPlayerCountBalanceScaling(entUnitHandle, maxPlayerCount, currentStageGuid, scalingModel, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Both the tier data and the optional challenge run data are fetched; inside the
                // suffix step the run's lists take precedence whenever the run data exists and
                // returns a non-null list.
                DifficultyTierData difficultyTierData = DifficultyHelper.GetDifficultyTierData(globalGameData, worldGenerationDBRo.GetRunDifficultyLevel(), out int difficultyIndex);
                var challengeRunData = DifficultyHelper.GetChallengeRunData(worldGenerationDBRo.GetChallengeRunDataGuid(), assetLibrary);
                ApplyChallengeRatingSuffixStatusEffects(entUnitHandle, stageChallengeRating, chunkLayerOfUnit, scalingModel, groupSuffixIndex, unitData.IsAffixBoss(), difficultyTierData, challengeRunData, globalGameData, rng,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            HpEnergyShield hpEnergyShieldStat = UnitCombatDBHelper.GetHpEnergyShieldStats(entUnitHandle, unitCombatDb);
            // Asserts that no energy shield exists at this point; the value read here is sent as
            // is in the change below.
            Log.Assert(LogGroups.Gameplay, hpEnergyShieldStat.energyShield == 0);
            
            CharacterClassType heroType = CharacterClassDBHelper.GetCharacterClassType(entUnitHandle, characterClassDbRo, assetLibrary, false);
            string currentAiState = unitCombatDb.GetCurrentAIState(entUnitHandle);
                    
            FixColor3 bodyTint = CharacterAppearanceHelper.GetCharacterBodyTint(entUnitHandle, inventoryDb, globalGameData);
            HairTints hairTints = CharacterAppearanceHelper.GetCharacterHairTints(entUnitHandle, inventoryDb, globalGameData);
            IEnumerable<CharacterFaceDecalPlacement> characterFaceDecalPlacements = CharacterAppearanceHelper.GetCharacterFaceDecals(entUnitHandle, inventoryDb, globalGameData);

            // Exactly one of the two changes is queued, and before the AI block and later effects,
            // so any changes those produce follow it in worldStateChanges.
            if (isRespawning)
            {
                var respawnChange = new WorldStateChangeUnitRespawned(entUnitHandle, combatZoneEntityHandle, team, isEnemyInCombat, heroType,
                    currentAiState,
                    hpEnergyShieldStat, GameplayChangeContext.Respawn);
                worldStateChanges.Add(respawnChange);
            }
            else
            {
                var unitAddedChange = new WorldStateChangeUnitAdded(
                    unitData,
                    entUnitHandle,
                    combatZoneEntityHandle,
                    heroType,
                    team,
                    spawnPosition,
                    initialPosition,
                    rotation,
                    targetingRadius,
                    movementRadius,
                    currentAiState,
                    hpEnergyShieldStat,
                    bodyTint,
                    hairTints,
                    characterFaceDecalPlacements,
                    isInitialWave,
                    prespawn,
                    false,
                    false);
                
                worldStateChanges.Add(unitAddedChange);
            }

            // The caller's executeSpawnAIBlock survives only in the player turn phases. In the
            // enemy turn it is replaced by the unit data's
            // AllowEnemyTurnImmediateIntentForGroundGunk. In any other phase, outside a valid
            // zone, or without a readable combat state, it is forced off. For example, a caller
            // passing true during EnemyTurn gets false unless that unit-data flag is set.
            if (combatZoneEntityHandle.IsValid && combatZoneDb.TryGetCombatStateRo(combatZoneEntityHandle, out CombatState.IReadonly combatStateRo))
            {
                TurnPhase turnPhase = combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
                switch (turnPhase)
                {
                    case TurnPhase.PlayerTurn:
                    case TurnPhase.StartPlayerTurn:
                    {
                        break;
                    }
                    case TurnPhase.EnemyTurn:
                    {
                        executeSpawnAIBlock = unitData.AllowEnemyTurnImmediateIntentForGroundGunk;
                        break;
                    }
                    default:
                    {
                        executeSpawnAIBlock = false;
                        break;
                    }
                }
            }
            else // not currently in combat
            {
                executeSpawnAIBlock = false;
            }

            // Execute Spawn AI Block
            if (executeSpawnAIBlock && entUnitHandle.IsValid)
            {
                // The zone center, fence radius and currently occupied spaces bound where the
                // spawn blocks may place or move the unit; the pooled list goes back to the pool
                // when this block ends.
                FixVec2 combatZonePosition = worldBoardDb.GetEntityPosition(combatZoneEntityHandle);
                Fix fenceRadius = combatZoneDb.GetFenceRadius(combatZoneEntityHandle);
                
                using UsingGenericPoolObject<List<UnitOccupiedSpace>> _ = GenericPools.GetList(out List<UnitOccupiedSpace> occupiedSpaces);
                CombatEngineHelper.GetOccupiedSpaces(combatZoneEntityHandle, occupiedSpaces, worldState, assetLibrary);
                
                AIMovementBehavior aiMovementBehavior = unitData.GetAIMovementBehavior(entUnitHandle, worldState, globalGameData);
                // Only the unit's mid-turn spawn evaluation blocks are executed here, not its
                // regular turn blocks.
                IReadOnlyList<AIEvaluationBlock> spawnEvaluationBlocks = unitData.GetMidTurnSpawnEvaluationBlocks(entUnitHandle, worldState);

                CombatEngineHelper.ExecuteEvaluationBlocks(
                    entUnitHandle,
                    unitData,
                    aiMovementBehavior,
                    spawnEvaluationBlocks,
                    0,
                    true,
                    combatZonePosition,
                    fenceRadius,
                    occupiedSpaces,
                    null,
                    null,
                    unitCombatDb,
                    aIActionCooldownDB,
                    aIActionIntentDb,
                    worldBoardDb,
                    worldEngine,
                    worldState,
                    assetLibrary,
                    globalGameData,
                    worldStateChanges);
            }

            // Mutators are applied unless the team is exactly Team.Friendly; this is an equality
            // test, so a team value that combines Friendly with other flags still receives them.
            if (unitCombatDb.GetTeam(entUnitHandle) != Team.Friendly)
            {
                WorldGenerationHelper.ApplyAllMutatorsToUnit(entUnitHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
            }
            
            // Blight and tiered status effects are called for every unit, whatever its team and
            // whether it is new or respawning.
            BlightHelper.ApplyBlightToNewlySpawnedUnit(entUnitHandle, combatZoneEntityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

            WorldGenerationHelper.ApplyTieredStatusEffectsToNewlySpawnedUnits(entUnitHandle, combatZoneEntityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Marker effect for ability-spawned units; when the asset cannot be found it is
            // skipped without logging.
            if (wasSpawnedFromAbility && assetLibrary.TryGetData(
                    globalGameData.GetKnownStatusEffectsData().UnitWasSpawnedFromAbilityStatusEffectDataId,
                    out StatusEffectData statusEffectData))
            {
                StatusEffectHelper.AddStatusEffect(entUnitHandle, entUnitHandle, 1, -1,
                    EntityHandle.InvalidEntity, statusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // Re-apply status effects to respawned unit after clearing
            if (removedStatusEffectsToRespawn != null)
            {
                foreach (RemovedStatusEffectInfo removedStatusEffectToRespawn in removedStatusEffectsToRespawn)
                {
                    // A null state trips the assert but is also skipped by the check below, so one
                    // bad entry does not stop the rest from being restored.
                    Log.Assert(LogGroups.Gameflow, removedStatusEffectToRespawn.statusEffectState != null);
                    
                    if (removedStatusEffectToRespawn.statusEffectState != null &&
                        assetLibrary.TryGetData(removedStatusEffectToRespawn.statusEffectState.StatusDataId, out StatusEffectData respawnStatusEffectData))
                    {
                        // Effects that came from an item are re-added through the equipment path
                        // with that same item handle; all others use the generic overload below.
                        EntityHandle equipmentEntityHandle = removedStatusEffectToRespawn.statusEffectState.ContextEquipmentHandle;
                        if (equipmentEntityHandle.IsValid)
                        {
                            StatusEffectHelper.AddStatusEffectForEquipment(
                                setCasterEntityHandle: entUnitHandle,
                                setTargetAttachedUnitHandle: entUnitHandle,
                                sourceEquipmentHandle: equipmentEntityHandle,
                                removedStatusEffectToRespawn.stacksRemoved,
                                -1,
                                EntityHandle.InvalidEntity,
                                respawnStatusEffectData,
                                null,
                                worldEngine,
                                worldState,
                                assetLibrary,
                                worldStateChanges);
                        }
                        else
                        {
                            // This overload takes the status data id and yields the new instance
                            // handle, which the dynamic-stat branch needs in order to attach stats
                            // to it.
                            StatusEffectHelper.AddStatusEffect(
                                entUnitHandle,
                                entUnitHandle,
                                removedStatusEffectToRespawn.stacksRemoved,
                                removedStatusEffectToRespawn.statusEffectState.StatusDataId,
                                null,
                                out Handle<StatusEffect> statusEffectHandle,
                                out _,
                                out _,
                                worldEngine,
                                worldState,
                                assetLibrary,
                                worldStateChanges,
                                null);

                            // Applies the dynamic stats to the unit
                            if (removedStatusEffectToRespawn.statusEffectState.StatusDataId == globalGameData.DynamicStatStatusEffectGuid)
                            {
                                // The new instance starts without dynamic stats, so each saved one
                                // is recorded on it and also applied to the unit as a delta; a
                                // saved entry of +5 adds 5 to that stat again.
                                foreach (StatusEffectDynamicStat removedDynamicStat in removedStatusEffectToRespawn.statusEffectState.DynamicStats)
                                {
                                    // Add dynamic stat to the status effect
                                    statusEffectDb.AddDynamicStatToStatusEffect(entUnitHandle, statusEffectHandle, new StatusEffectDynamicStat(removedDynamicStat.StatValue, removedDynamicStat.StatDataGuid));
                                    
                                    // Actually apply the stats to the unit for real
                                    StatHelper.ModifyStatDelta(entUnitHandle, removedDynamicStat.StatDataGuid, removedDynamicStat.StatValue, GameplayChangeContext.StatusEffectAdded, worldEngine, worldState, assetLibrary, worldStateChanges);
                                }
                            }
                        }
                    }
                }
            }
            
            // Equipment stats are re-added because ClearUnitForRespawn rebuilt stats from unit
            // data only. Only inventory slots whose location type is an active equipment location
            // count, and items without an equipment row are skipped.
            if (isRespawning)
            {
                IEnumerable<StatEntryState.IReadonly> equipmentStats = null;
                
                foreach (Handle<Inventory> inventoryState in inventoryDb.GetInventoryStates(entUnitHandle))
                {
                    if (!InventoryLocationTypeHelper.IsActiveEquipmentLocation(inventoryDb.GetInventoryLocation(entUnitHandle, inventoryState).Type))
                    {
                        continue;
                    }
                    
                    EntityHandle itemHandle = inventoryDb.GetItemEntityHandle(entUnitHandle, inventoryState, true);
                    if (equipmentDbRo.GetHasEntity(itemHandle))
                    {
                        // Both the item's base stat entries and its dynamic stats are added as
                        // deltas under the Respawn context.
                        equipmentStats = equipmentDbRo.GetStatEntryListState(itemHandle).GetStatEntriesEnumerableRo();
                        foreach (StatEntryState.IReadonly baseStat in equipmentStats)
                        {
                            StatHelper.ModifyStatDelta(entUnitHandle, baseStat.StatDataGuid, baseStat.StatValue, GameplayChangeContext.Respawn, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }

                        IEnumerable<EquipmentDynamicStat.IReadonly> dynamicStats = equipmentDbRo.GetEquipmentDynamicStats(itemHandle).GetDynamicStatsRo();
                        foreach (EquipmentDynamicStat.IReadonly dynamicStat in dynamicStats)
                        {
                            StatHelper.ModifyStatDelta(entUnitHandle, dynamicStat.StatDataGuid, dynamicStat.StatValue, GameplayChangeContext.Respawn, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }

                // Trinket stats are restored after equipment stats.
                TrinketsHelper.RestoreTrinketStatsOnRespawn(entUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // Only units linked to a player record receive the stacks from all player records.
            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDb, entUnitHandle, out string playerRecordId))
            {
                StatusEffectHelper.ApplyAllStatusEffectStacksForAllPlayerRecords(entUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            // Uses HasFlag, unlike the mutator check above, so any team value that includes
            // Friendly counts.
            bool isPlayerOrAllyUnit = team.HasFlag(Team.Friendly);
            // Compares the stage guid with a fixed guid; no starting currency is granted on that
            // stage.
            bool isFinalStage = currentStageGuid == "r3xJS9yy";
            
            // Set the starting currency amounts for newly spawned players outside the final stage
            if (!isRespawning && isPlayerOrAllyUnit && !isFinalStage)
            {
                // Only first spawns of friendly units reach here; respawns keep whatever currency
                // they hold.
                int runDifficultyLevel = worldGenerationDBRo.GetRunDifficultyLevel();
                bool isRankedRun = worldGenerationDBRo.GetIsRankedRun();

                DifficultyTierData difficultyTierData = DifficultyHelper.GetDifficultyTierData(
                    assetLibrary.GetOrLoadGlobalGameData(), runDifficultyLevel, out _);
                
                // Challenge run amounts replace the tier's whenever the run data exists and its
                // list is non-null; otherwise the tier's list for the run's difficulty level is
                // used.
                IReadOnlyList<CurrencyAmount> startingCurrencyAmounts =
                    DifficultyHelper.GetChallengeRunData(worldGenerationDBRo.GetChallengeRunDataGuid(), assetLibrary)?.StartingPlayerCurrencyAmounts ?? difficultyTierData.StartingPlayerCurrencyAmounts;
                // Amounts are set, not added, so each listed currency overwrites what the unit
                // had; currencies not in the list are left untouched.
                foreach (CurrencyAmount currencyAmount in startingCurrencyAmounts)
                {
                    inventoryDb.SetCurrencyAmount(entUnitHandle, currencyAmount.CurrencyType, currencyAmount.Amount);
                }
            }
            
            // The prespawn and initial-wave flags are written after every effect above, so they
            // always end up holding the values passed to this call, respawns included.
            unitCombatDb.SetIsPreSpawned(entUnitHandle, prespawn);
            unitCombatDb.SetIsInitialWave(entUnitHandle, isInitialWave);
            
            // The OnUnitSpawnedFromAbility proc runs last, so every effect added above, including
            // the ability marker, is present when it fires.
            if (wasSpawnedFromAbility)
            {
                CombatEngineHelper.ProcAllStatusEffects(
                    entUnitHandle,
                    entUnitHandle,
                    ProcType.OnUnitSpawnedFromAbility,
                    0,
                    (IReadOnlyList<ActionTagData>)null,
                    true,
                    worldEngine,
                    worldState,
                    assetLibrary,
                    worldStateChanges);
            }
        }

        /// <summary>
        /// Writes the stage challenge rating onto an enemy and, when EnemyBalanceData has an entry
        /// for that level, scales its stats by that entry. Health scaling comes first.
        /// HealUnitToFull follows so current health matches the new maximum. The attack multiplier
        /// is applied last.
        /// </summary>
        private static void ApplyChallengeRating(
            EntityHandle unitHandle,
            int challengeRating,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            EnemyBalanceData.EnemyBalanceDataEntry balanceData = globalGameData.EnemyBalanceData.BalanceDataForLevel(challengeRating);
            
            // always set the challenge rating stat, even without balance data
            StatHelper.ModifyStatAbsolute(unitHandle, "kXTcKnyV", challengeRating, GameplayChangeContext.Initialization,  worldEngine, worldState, assetLibrary, worldStateChanges);

            if (balanceData == null)
            {
                // No need to apply balance stat modifications
                return;
            }

            Log.Info(LogGroups.GameData, $"Scaling newly spawned enemy unit off challenge rating: {challengeRating}");
            
            // The two health scales are applied one after the other: a raw 100 scaled by 1.5
            // becomes 150, and a second scale of 1.2 then reads that 150 and gives 180.
            ApplyStatMultiplier(unitHandle, "VOj3zfre", balanceData.GetEnemyMaxHealthScale(), worldEngine, worldState, assetLibrary, worldStateChanges);
            ApplyStatMultiplier(unitHandle, "ogsnL3Pq", balanceData.GetEnemyMaxHealthMultiplierScale(), worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // This heal uses the Respawn context, while the heals in the player-count scaling use
            // Initialization.
            DamageHelper.HealUnitToFull(unitHandle, GameplayChangeContext.Respawn, worldEngine, worldState, assetLibrary, worldStateChanges, true, false);
            
            ApplyStatMultiplier(unitHandle, "SF1ScOK9", balanceData.GetEnemyAttackMultiplier(), worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Scales an enemy by the run's maximum player count according to its scaling model.
        /// GeneralEnemy and Support share the enemy curves. Boss picks the villain or boss curves
        /// by the unit's villain flag and also sets the stat keyed "IkvTI2Oq" to 1. Any other model
        /// logs an error and leaves the unit unscaled. Every branch heals to full right after its
        /// health multiplier.
        /// </summary>
        private static void ApplyPlayerCountBalanceScaling(
            EntityHandle unitHandle,
            int maxPlayerCount,
            string currentStageGuid,
            CombatEncounterEnemyScalingModel scalingModel,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB.IReadonly worldGenerationDB = worldState.GetWorldGenerationDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // The villain flag only matters in the Boss branch.
            bool unitIsVillain = worldState.GetUnitCombatDBRo().GetIsVillain(unitHandle);

            Log.Info(LogGroups.GameData, $"Scaling newly spawned enemy unit off player count: {maxPlayerCount} - using scaling model: {Enum.GetName(typeof(CombatEncounterEnemyScalingModel), scalingModel)}");

            switch (scalingModel)
            {
                case CombatEncounterEnemyScalingModel.GeneralEnemy:
                case CombatEncounterEnemyScalingModel.Support:
                {
                    ApplyStatMultiplier(unitHandle, "VOj3zfre",
                        DifficultyHelper.GetEnemyMaxHealthScale(assetLibrary, worldGenerationDB.GetRunDifficultyLevel(), worldGenerationDB.GetChallengeRunDataGuid(), maxPlayerCount),
                        worldEngine, worldState, assetLibrary, worldStateChanges);

                    // Healing between the health and attack multipliers keeps current health equal
                    // to the raised maximum.
                    DamageHelper.HealUnitToFull(unitHandle, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, true, false);
                    
                    ApplyStatMultiplier(unitHandle, "SF1ScOK9",
                        DifficultyHelper.GetEnemyAttackMultiplier(assetLibrary, worldGenerationDB.GetRunDifficultyLevel(), worldGenerationDB.GetChallengeRunDataGuid(), maxPlayerCount),
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
                }
                case CombatEncounterEnemyScalingModel.Boss:
                {
                    if (unitIsVillain)
                    {
                        ApplyStatMultiplier(unitHandle, "VOj3zfre", DifficultyHelper.GetVillainMaxHealthScale(
                            assetLibrary, worldGenerationDB.GetRunDifficultyLevel(), worldGenerationDB.GetChallengeRunDataGuid(), maxPlayerCount), worldEngine, worldState, assetLibrary, worldStateChanges);

                        ApplyStatMultiplier(unitHandle, "SF1ScOK9", DifficultyHelper.GetVillainAttackMultiplier(
                            assetLibrary, worldGenerationDB.GetRunDifficultyLevel(), worldGenerationDB.GetChallengeRunDataGuid(), maxPlayerCount), worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    else // regular boss
                    {
                        ApplyStatMultiplier(unitHandle, "VOj3zfre", DifficultyHelper.GetBossMaxHealthScale(
                            assetLibrary, worldGenerationDB.GetRunDifficultyLevel(), worldGenerationDB.GetChallengeRunDataGuid(), maxPlayerCount), worldEngine, worldState, assetLibrary, worldStateChanges);

                        ApplyStatMultiplier(unitHandle, "SF1ScOK9", DifficultyHelper.GetBossAttackMultiplier(
                            assetLibrary, worldGenerationDB.GetRunDifficultyLevel(), worldGenerationDB.GetChallengeRunDataGuid(), maxPlayerCount), worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    
                    DamageHelper.HealUnitToFull(unitHandle, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, true, false);
                    
                    StatHelper.ModifyStatAbsolute(unitHandle, "IkvTI2Oq", 1, GameplayChangeContext.Initialization,
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    break;
                }
                default:
                {
                    Log.Error(LogGroups.GameData, $"Need to implement ApplyPlayerCountBalanceScaling handler for newly added scaling model: {Enum.GetName(typeof(CombatEncounterEnemyScalingModel), scalingModel)}");
                    break;
                }
            }
        }

        /// <summary>
        /// Multiplies the raw value of one stat and applies the difference as a delta under the
        /// Initialization context. The multiplier is turned into an integer percentage first, so
        /// any precision finer than 0.01 is lost.
        /// </summary>
        private static void ApplyStatMultiplier(EntityHandle unitId, string stat, Fix multiplier, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            int baseStatValue = worldState.GetUnitCombatDBRo().GetRawStat(unitId, stat);
            // A multiplier of 1.25 becomes 125 here.
            int multiplierInt = (int)FixMath.Round(multiplier * 100, true);
            int multipliedStatValue = baseStatValue * multiplierInt;
            
            int rem;
            // The remainder check detects a fractional result before the integer division below
            // truncates it.
            if (multipliedStatValue % 100 == 0)
            {
                rem = 0;
            }
            else
            {
                rem = 1;
            }
            
            multipliedStatValue /= 100;

            // Fractions round up only for multipliers above 1 and truncate otherwise. Base 150 at
            // 1.25 gives 18750, so 187 becomes 188 and the delta is +38. Base 7 at 0.85 gives 595,
            // which truncates to 5, a delta of -2.
            if (rem != 0 && multiplier > 1)
            {
                multipliedStatValue++;
            }

            int deltaValue = multipliedStatValue - baseStatValue;
            StatHelper.ModifyStatDelta(unitId, stat, deltaValue, GameplayChangeContext.Initialization, worldEngine,
                worldState, assetLibrary, worldStateChanges);
        }

        
       /// <summary>
       /// Adds the difficulty suffix status effects to an enemy. Units whose data sets
       /// IgnoresMutators get nothing, and neither do challenge ratings without a balance entry.
       /// General enemies get the group suffix at groupSuffixIndex plus the group buff. Affix
       /// bosses get at most one affix, at most one suffix and a rolled number of bonuses. Support
       /// units and non-affix bosses fall through without any effect.
       /// </summary>
       private static void ApplyChallengeRatingSuffixStatusEffects(EntityHandle unitHandle, int challengeRating, int chunkLayerOfUnit, CombatEncounterEnemyScalingModel scalingModel, int groupSuffixIndex, bool isAffixBoss, 
           DifficultyTierData difficultyData, ChallengeRunData challengeRunData, GlobalGameData globalGameData, RNG rng, WorldEngine worldEngine, 
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EnemyBalanceData.EnemyBalanceDataEntry balanceData = globalGameData.EnemyBalanceData.BalanceDataForLevel(challengeRating);

            ScriptableObjectDB.IReadonly scriptableObjectDb = worldState.GetScriptableObjectDBRo();
            
            // When the unit data cannot be found this test is false and processing continues.
            if (CombatEngineHelper.TryGetUnitData(unitHandle, scriptableObjectDb, assetLibrary, out UnitData unitData, true) &&
                unitData.IgnoresMutators)
            {
                // ignore difficulty mutators if spawn data says so
                return;
            }
            
            if (balanceData == null)
            {
                // No need to apply balance stat modifications
                return;
            }

            switch (scalingModel)
            {
                case CombatEncounterEnemyScalingModel.GeneralEnemy:
                {
                    // The challenge run's list is used when the run data exists and returns one;
                    // otherwise the tier's list is used.
                    IReadOnlyList<StatusEffectEntryData> suffixes = challengeRunData?.GetGroupSuffixes() ?? difficultyData.GetGroupSuffixes();
                    
                    // A negative index means the group has no suffix and passes the assert; a
                    // non-negative index outside the list trips the assert and is then skipped by
                    // the check below.
                    Log.Assert(LogGroups.Gameplay, groupSuffixIndex < 0 || IEnumerableUtility.HasIndex(suffixes, groupSuffixIndex));
                    if (IEnumerableUtility.HasIndex(suffixes, groupSuffixIndex))
                    {
                        StatusEffectEntryData groupSuffix = suffixes[groupSuffixIndex];
                        Log.Info(LogGroups.GameData, $"WorldCommandSpawnUnit {unitHandle}: groupSuffixIndex {groupSuffixIndex} ({groupSuffix.StatusEffectData.name})");
                        StatusEffectHelper.AddStatusEffect(unitHandle, unitHandle, groupSuffix.StackCount, -1, EntityHandle.InvalidEntity, groupSuffix.StatusEffectData, null,
                            worldEngine, worldState, assetLibrary, worldStateChanges, true);
                        
                        // The group buff is added only inside this branch, so a negative index
                        // skips the buff as well; unlike the suffix entry, the buff entry and its
                        // data are null-checked.
                        groupSuffix = challengeRunData?.GetGroupBuff() ?? difficultyData.GetGroupBuff();
                        if (groupSuffix != null && groupSuffix.StatusEffectData != null)
                        {
                            Log.Info(LogGroups.GameData, $"WorldCommandSpawnUnit {unitHandle}: adding group buff ({groupSuffix.StatusEffectData.name})");
                            StatusEffectHelper.AddStatusEffect(unitHandle, unitHandle, groupSuffix.StackCount, -1, EntityHandle.InvalidEntity, groupSuffix.StatusEffectData, null,
                                worldEngine, worldState, assetLibrary, worldStateChanges, true);
                        }
                    }
                    break;
                }
                case CombatEncounterEnemyScalingModel.Boss:
                {
                    if (isAffixBoss)
                    {
                        // The affix list and the suffix list are each filtered by the unit's allow
                        // and deny lists, and each contributes at most one entry chosen by
                        // TryGetBossChallengeBuff.
                        AddBossChallengeBuffs(unitHandle, rng, worldEngine, worldState, assetLibrary, worldStateChanges, unitData, challengeRunData?.GetBossAffixes() ?? difficultyData.GetBossAffixes());
                        AddBossChallengeBuffs(unitHandle, rng, worldEngine, worldState, assetLibrary, worldStateChanges, unitData, challengeRunData?.GetBossSuffixes() ?? difficultyData.GetBossSuffixes());

                        IReadOnlyList<StatusEffectEntryData> bossBonuses = challengeRunData?.GetBossBonuses() ?? difficultyData.GetBossBonuses();
                        
                        // The count comes from the balance entry's boss bonus rate and the shared
                        // RNG; with an empty bonus list nothing is added, whatever count was
                        // rolled.
                        int numBonusesToApply = StatusEffectHelper.RollNumSuffixesToApply(balanceData.GetBossBonusRate(), rng);
                        Log.Info(LogGroups.GameData, $"WorldCommandSpawnUnit affix boss {unitHandle} rolled num bonuses: {numBonusesToApply} using boss bonus rate {balanceData.GetBossBonusRate()}");
                        if (bossBonuses.Count > 0)
                        {
                            using UsingGenericPoolObject<List<int>> _ = GenericPools.GetList(out List<int> usedRolls);
                            for (int i = 0; i < numBonusesToApply; i++)
                            {
                                int bonusRoll = StatusEffectHelper.RollRandomSuffix(bossBonuses.Count, usedRolls, rng);
                                StatusEffectEntryData patternSuffix = bossBonuses[bonusRoll];
                                Log.Info(LogGroups.GameData, $"WorldCommandSpawnUnit affix boss {unitHandle} rolled bonus: {bonusRoll} ({patternSuffix.StatusEffectData.name})");
                                StatusEffectHelper.AddStatusEffect(unitHandle, unitHandle, patternSuffix.StackCount, -1, EntityHandle.InvalidEntity, patternSuffix.StatusEffectData, null,
                                    worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Appends challengeBuffs to validChallengeBuffs and then filters the whole list. The list
        /// is not cleared first, so entries already in it are filtered too. With
        /// DisallowAllChallengeBuffs nothing is added. The allow list applies only when the unit
        /// has entries in it, and the deny list applies after it. Example: buffs A, B, C with allow
        /// list A, C and deny list C leave only A.
        /// </summary>
        public static void GetApplicableChallengeBuffs(UnitData unitData, IReadOnlyList<StatusEffectEntryData> challengeBuffs, ref List<StatusEffectEntryData> validChallengeBuffs)
        {
            if (unitData.DisallowAllChallengeBuffs)
            {
                return;   
            }
            
            foreach (StatusEffectEntryData challengeBuff in challengeBuffs)
            {
                validChallengeBuffs.Add(challengeBuff);
            }

            if (validChallengeBuffs.Count > 0)
            {
                if (unitData.HasAnyChallengeBuffAllowListEntries)
                {
                    // Walks backwards so RemoveAt never shifts an entry that has not been checked
                    // yet; the deny-list loop below does the same.
                    for (int i = validChallengeBuffs.Count - 1; i >= 0; i--)
                    {
                        if (!unitData.ChallengeBuffAllowList.Contains(validChallengeBuffs[i].StatusEffectDataId))
                        {
                            validChallengeBuffs.RemoveAt(i);
                        }
                    }
                }

                for (int i = validChallengeBuffs.Count - 1; i >= 0; i--)
                {
                    if (unitData.ChallengeBuffDenyList.Contains(validChallengeBuffs[i].StatusEffectDataId))
                    {
                        validChallengeBuffs.RemoveAt(i);
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds the chosen buff with the unit as both caster and target; when no buff survives
        /// filtering, nothing is added or logged.
        /// </summary>
        private static void AddBossChallengeBuffs(
            EntityHandle unitHandle, RNG rng, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges,
            UnitData unitData, IReadOnlyList<StatusEffectEntryData> challengeBuffs)
        {
            if (TryGetBossChallengeBuff(unitData, challengeBuffs, worldState, out var challengeBuff))
            {
                Log.Info(
                    LogGroups.GameData,
                    "WorldCommandSpawnUnit Villain " + unitData.DebugName + " rolled Challenge Buff: " +
                    challengeBuff.StatusEffectData.name);

                StatusEffectHelper.AddStatusEffect(
                    unitHandle, unitHandle, challengeBuff.StackCount,
                    -1, EntityHandle.InvalidEntity,
                    challengeBuff.StatusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Picks one applicable buff for a boss, or returns false with a null result when filtering
        /// leaves none. The pick uses a new RNG seeded from the world-generation seed, a constant
        /// and a hash of the unit's DebugName. It does not use the shared world RNG, so it does not
        /// advance that sequence and depends only on the seed, the name and the filtered list.
        /// </summary>
        public static bool TryGetBossChallengeBuff(UnitData unitData, IReadOnlyList<StatusEffectEntryData> challengeBuffs, WorldState.IReadonly worldStateRo, out StatusEffectEntryData challengeBuff)
        {
            challengeBuff = null;
            
            WorldGenerationDB.IReadonly worldGenDbRo = worldStateRo.GetWorldGenerationDBRo();
            
            using UsingGenericPoolObject<List<StatusEffectEntryData>> _ =
                GenericPools.GetList(out List<StatusEffectEntryData> validChallengeBuffs);
            
            GetApplicableChallengeBuffs(unitData, challengeBuffs, ref validChallengeBuffs);

            if (validChallengeBuffs.Count > 0)
            {
                // per-boss rng keyed off the world generation seed and the unit's name
                RNG bossRng = new RNG(worldGenDbRo.GetRNGSeed() * 17321 * ConsistentHash.GetHash(unitData.DebugName));
                int rolledIndex = bossRng.Next(validChallengeBuffs.Count);
                challengeBuff = validChallengeBuffs[rolledIndex];
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns a spawn point near spawnPositionInitialTry. Four candidate generators are tried
        /// in turn, each checked by TryToFindAUnitSpawnPosition for a path to the point and no
        /// physics overlap. First comes the exact point once. Next, numInitialTries random points
        /// within unitRadius × randomUnitRadiusBuffer of it. Then 10 points within the max spawn
        /// distance of the zone center, then 10 within the fence radius. If every stage fails, or
        /// the unit data is unknown, the requested point comes back unchanged.
        /// </summary>
        public static FixVec2 FindValidSpawnPosition(FixVec2 spawnPositionInitialTry, string unitDataId, Fix randomUnitRadiusBuffer, RNG rng, WorldStateNavigation.IReadonly navigationRo, WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary, int numInitialTries = 10, EntityHandle? spawningEntityHandle = null)
        {
            WorldBoardDB.IReadonly worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
            CombatZoneDB.IReadonly combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // The zone is the one whose trigger radius contains the requested point; its center
            // and fence radius drive the last two stages.
            EntityHandle combatZoneEntityCandidate = WorldEngineHelper.GetCombatZoneContainingPoint(spawnPositionInitialTry, combatZoneDbRo, worldBoardDbRo, CombatZone.CombatZoneRadius.TriggerRadius);

            FixVec2 combatZoneCenter = worldBoardDbRo.GetEntityPosition(combatZoneEntityCandidate);
            Fix combatZoneRadius = combatZoneDbRo.GetFenceRadius(combatZoneEntityCandidate);

            if (!assetLibrary.TryGetData(unitDataId, out UnitData unitData))
            {
                return spawnPositionInitialTry;
            }
            // The unit radius is the length of the collision extents plus a global buffer. Extents
            // of length 1.5 and a buffer of 0.5 give 2, and SpawnUnit's buffer of 4 then lets
            // nearby candidates lie up to 8 away.
            Fix unitRadius = unitData.GetCollisionData().Extents.ToFixVec3().GetMagnitude() + globalGameData.SpawnUnitBufferRadius;

            // Try to spawn at initial point if it is valid 
            if (WorldEngineHelper.TryToFindAUnitSpawnPosition(out FixVec2 validSpawnPosition, unitRadius, combatZoneEntityCandidate, 1, navigationRo, worldStateRo, assetLibrary,
                (int tryIndex) =>
                {
                    // The single try always returns the requested point, so this stage only checks
                    // whether that point is usable; it ignores the max distance from the combat
                    // center.
                    return spawnPositionInitialTry; // Just try to spawn at initial requested position 
                },
                mustBeAbleToPathToPoint: true, mustNotCollideWithAnyPhysics: true, respectMaxDistanceFromCombatCenter: false, spawningEntityHandle))
            {
                return validSpawnPosition;
            }

            // Define minimum safe buffer to use as nearby distance to try for valid spawn
            Fix nearbyDist = unitRadius * randomUnitRadiusBuffer;

            // Try to spawn nearby in close indices
            if (WorldEngineHelper.TryToFindAUnitSpawnPosition(out validSpawnPosition, unitRadius, combatZoneEntityCandidate, numInitialTries, navigationRo, worldStateRo, assetLibrary,
                (int tryIndex) =>
                {
                    // Each try draws a direction and a random fraction from rng, so failed tries
                    // still consume values from the caller's generator.
                    FixVec2 direction = rng.NextFixVec2();
                    Fix amount = rng.NextFix() * nearbyDist;
                    return spawnPositionInitialTry + direction * amount;
                },
                mustBeAbleToPathToPoint: true, mustNotCollideWithAnyPhysics: true, respectMaxDistanceFromCombatCenter: true, spawningEntityHandle))
            {
                Log.Info(LogGroups.Gameplay, $"FindValidSpawnPosition: {spawnPositionInitialTry} {unitDataId} found a spawn position nearby ({validSpawnPosition})");
                return validSpawnPosition;
            }

            //find max distance from center
            Fix maxDistanceFromCenter = globalGameData.EnemyBalanceData.SpawnDistanceMaxAllowedFromCenter;

            // Try to spawn within radius from combat zone center
            if (WorldEngineHelper.TryToFindAUnitSpawnPosition(out validSpawnPosition, unitRadius, combatZoneEntityCandidate, 10, navigationRo, worldStateRo, assetLibrary,
                (int tryIndex) =>
                {
                    FixVec2 direction = rng.NextFixVec2();
                    Fix amount = rng.NextFix() * maxDistanceFromCenter;
                    return combatZoneCenter + direction * amount;
                },
                mustBeAbleToPathToPoint: true, mustNotCollideWithAnyPhysics: true, respectMaxDistanceFromCombatCenter: true, spawningEntityHandle))
            {
                Log.Info(LogGroups.Gameplay, $"FindValidSpawnPosition: {spawnPositionInitialTry} {unitDataId} found a spawn position in the combat zone within the max spawn distance radius ({validSpawnPosition})");
                return validSpawnPosition;
            }
            
            // Try to spawn within combat zone
            if (WorldEngineHelper.TryToFindAUnitSpawnPosition(out validSpawnPosition, unitRadius, combatZoneEntityCandidate, 10, navigationRo, worldStateRo, assetLibrary,
                (int tryIndex) =>
                {
                    // The last stage samples the whole fence radius and drops the max-distance
                    // rule, so it can accept points the previous stage had to reject.
                    FixVec2 direction = rng.NextFixVec2();
                    Fix amount = rng.NextFix() * combatZoneRadius;
                    return combatZoneCenter + direction * amount;
                },
                mustBeAbleToPathToPoint: true, mustNotCollideWithAnyPhysics: true, respectMaxDistanceFromCombatCenter: false, spawningEntityHandle))
            {
                Log.Info(LogGroups.Gameplay, $"FindValidSpawnPosition: {spawnPositionInitialTry} {unitDataId} found a spawn position in the combat zone ({validSpawnPosition})");
                return validSpawnPosition;
            }
            
            // Nothing found. Use initial attempted position and allow for hitch
            Log.Info(LogGroups.Gameplay, $"FindValidSpawnPosition: {spawnPositionInitialTry} {unitDataId} failed to find a valid spawn position.  Using spawnPositionInitialTry ({spawnPositionInitialTry})");
            // Returning the unchecked point keeps the spawn going even when that point overlaps
            // something or cannot be reached.
            return spawnPositionInitialTry;
       }

        /// <summary>
        /// Ends the pre-spawning of the zone's pre-spawned enemies: they take part in the combat
        /// from here on, and the client plays their spawn with the status effects they got while
        /// pre-spawned.
        /// </summary>
        public static void EndPreSpawningInCombatZone(EntityHandle combatZoneHandle, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            // Copies the zone's enemy units into a pooled list, so the loop works on that copy
            // while it writes to UnitCombatDB and the board.
            using var _ = GenericPools.GetList(out List<EntityHandle> unitHandles, unitCombatDb.GetUnitsInCombatZone(combatZoneHandle, Team.Enemy, false, true));
            // Only units still flagged as prespawned are processed; calling this again for the
            // same zone finds none.
            foreach (EntityHandle unitHandle in unitHandles.Where(unitCombatDb.IsPreSpawned))
            {
                unitCombatDb.SetIsPreSpawned(unitHandle, false);
                worldState.GetWorldBoardDB().SetEntityCollisionFilterFlag(unitHandle, CollisionFilterFlags.Disabled, false);
                // Snapshot of the instance handles of every status effect on the unit at this
                // moment, sent with the done change.
                List<Handle<StatusEffect>> prespawnAppliedStatusEffects = worldState.GetStatusEffectDBRo().GetStatusEffects(unitHandle).Select(statusEffect => statusEffect.InstanceHandle).ToList();
                worldStateChanges.Add(new WorldStateChangeUnitPreSpawningDone(unitHandle, prespawnAppliedStatusEffects));
            }
        }

        /// <summary>
        /// Deletes a unit's entity and queues its removal and a save-disable change. A unit that no
        /// longer has an entity is skipped with no changes queued. When evaluateCombatZoneTurnEnd
        /// is set, the unit's combat zone is read before RemoveEntity deletes the entity. That zone
        /// is then re-evaluated as after a player removal.
        /// </summary>
        public static void RemoveUnit(EntityHandle unitHandle, bool evaluateCombatZoneTurnEnd, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, $"Expected unitHandle to be valid");

            EntityDB entityDb = worldState.GetEntityDB();
            if (!entityDb.GetHasEntity(unitHandle))
            {
                return;
            }

            EntityHandle combatZoneHandle = evaluateCombatZoneTurnEnd ? worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(unitHandle) : EntityHandle.InvalidEntity;
            EntityDBHelpers.RemoveEntity(worldState, unitHandle);

            if (evaluateCombatZoneTurnEnd)
            {
                WorldEngineHelper.EvalCombatZoneAfterPlayerRemoved(combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            // Both changes are queued after the zone evaluation, so any changes that evaluation
            // adds come before them.
            WorldStateChange unitRemovedChange = new WorldStateChangeUnitRemoved(unitHandle);
            worldStateChanges.Add(unitRemovedChange);
            
            worldStateChanges.Add(new WorldStateChangePlayerSaveDisable(unitHandle));
        }

        /// <summary>
        /// Kills a unit by zeroing the stat keyed "nJj1wHLS" and recording the unit as its own most
        /// recent attacker. When skipDeathEffects is false, those two writes are all this method
        /// does. When it is true, the dying-unit cleanup runs at once against the units of both
        /// teams in its combat zone, and the unit is marked as having triggered its death effects.
        /// </summary>
        public static void DestroyUnit(EntityHandle entityHandle, bool skipDeathEffects, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            CombatZoneDB.IReadonly combatZoneDb = worldState.GetCombatZoneDBRo();

            unitCombatDb.SetStat(entityHandle, "nJj1wHLS", 0);
            unitCombatDb.SetMostRecentAttackerHandle(entityHandle, entityHandle);

            if (skipDeathEffects)
            {
                EntityHandle combatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(entityHandle);
                // Friendly and Enemy together collect the units of both teams in the unit's zone.
                IEnumerable<EntityHandle> itemsInCombatZone = unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly | Team.Enemy, false, false);
                bool isEnemyInCombat = CombatZoneDBHelper.IsInActiveCombat(entityHandle, unitCombatDb, combatZoneDb);
            
                WorldEngineHelper.CleanupDyingUnit(entityHandle, itemsInCombatZone, isEnemyInCombat, skipDeathEffects, 
                    worldEngine, worldState, assetLibrary, worldStateChanges);
                
                unitCombatDb.SetHasTriggeredDeathEffects(entityHandle, true);
            }
        }

        // when end of combat zone is reached (death effects are skipped)
        public static void DespawnUnit(EntityHandle entityHandle, bool skipDeathEffects, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();

            // The functional value of the stat keyed "nJj1wHLS" is copied into the stat keyed
            // "m9SkooKD" before DestroyUnit sets the former to zero; in the other order the copy
            // would always be 0.
            int currentHealth = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
            unitCombatDb.SetStat(entityHandle, "m9SkooKD", currentHealth);
            
            //We want to mark our unit as despawned to skip all the effects on "death", were just quietly removing it from the encounter
            unitCombatDb.SetIsDespawned(entityHandle, true);

            // skipDeathEffects is forwarded as given; the cleanup inside DestroyUnit runs only
            // when it is true.
            DestroyUnit(entityHandle, skipDeathEffects, worldEngine, worldState, assetLibrary, worldStateChanges);
        }
    }
}
