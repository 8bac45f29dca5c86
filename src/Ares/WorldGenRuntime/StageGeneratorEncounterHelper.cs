/*
 * Builds the combat encounters for one chunk during stage generation, and later turns the finished
 * data into world commands. GenerateEncountersForChunk empties the working data's queue of combat
 * sockets. For each socket it filters the stage's encounter pool by tier, layer, rank, challenge
 * type, connection descriptors, tags and earlier use, then makes a weighted random pick.
 * SpawnEncounter turns that pick into a GeneratedCombatEncounterData: it rolls group suffixes,
 * places the initial groups, an optional bonus unit, the waves and the chunk's own units, and
 * totals the win-condition value. Each unit's position is sampled at random inside the spawn
 * radius until it passes spacing, formation and navmesh checks. The usedEncounters list and the
 * random-spawn counters in WorldGenerationDB persist between calls and steer later picks, and
 * GenerateEncounterWorldCommands converts the accumulated data into combat-zone and unit-spawn
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.WorldGenRuntime
{
    /// <summary>
    /// Stateless helpers; all shared state comes in through the working data, the databases and the
    /// RNG, so the order of calls on one RNG decides the generated layout.
    /// </summary>
    public static class StageGeneratorEncounterHelper
    {
        /// <summary>
        /// Consumes every socket in workingData.activeCombatSockets, leaving the list empty, and
        /// appends one entry to workingData.combatEncounterData for each encounter that spawns
        /// successfully. maxPlayerCount is accepted but not read here.
        /// </summary>
        public static void GenerateEncountersForChunk(Chunk chunk, EntityHandle chunkHandle, Stage stage, int maxPlayerCount, int chunkLayer, AssetLibrary assetLibrary, 
            WorldGenerationDB worldGenerationDb, UnitCombatDB.IReadonly unitCombatDbRo, StatusEffectDB.IReadonly statusEffectDbRo, PlayerRecordDBV2.IReadonly playerRecordDbRo, WorldStateNavigation.IReadonly navigationRo, RNG rng, StageGenerator.StageGenerationWorkingData workingData)
        {
            // This is the working data's own list, not a copy, so encounters marked used here stay
            // excluded for later chunks that share the same working data.
            List<CombatEncounter> usedEncounters = workingData.usedEncounters;
            // Adds the encounters the database already records as used; GUIDs that don't resolve
            // to a CombatEncounter are skipped.
            UpdateUsedEncounterSet(usedEncounters, worldGenerationDb, assetLibrary);

            assetLibrary.GetOrLoadGlobalGameData(); //Make sure the GlobalGameData is loaded
        
            // The stage rating goes to SpawnEncounter as the challenge rating, while the run
            // difficulty level (zero outside ranked runs) filters the encounter pool by rank.
            int stageChallengeRating = worldGenerationDb.GetStageChallengeRating();
            int currentTier = worldGenerationDb.GetCurrentTier();
            int currentChallengeRating = worldGenerationDb.GetIsRankedRun() ? worldGenerationDb.GetRunDifficultyLevel() : 0;
            string chunkConnectionDescriptorGuid = worldGenerationDb.GetChunkGameplayTag(chunkHandle);

            CombatEncounterChallengeType challengeType = CombatEncounterChallengeType.None;
            ConnectionDescriptor connectionDescriptor = StageGeneratorConnectionDescriptorHelper.ConnectionDescriptorWithGuid(chunkConnectionDescriptorGuid, assetLibrary);
            // A challenge type is taken only when the chunk's tag resolves to a descriptor with
            // stage gameplay tag data and the testing switch is off; otherwise it stays None,
            // which disables challenge-type filtering in both AvailableEncountersForSocket and
            // TryCycleUsedEncountersBackIn.
            if (connectionDescriptor != null && connectionDescriptor.StageGameplayTagData != null && !stage.DisableChallengeTypeMatchingForTesting)
            {
                challengeType = connectionDescriptor.StageGameplayTagData.EncounterChallengeType;
            }

            // Marks the first socket processed in this call, the only one that can get the bonus
            // enemy roll.
            bool isFirstCombat = true;
            while (workingData.activeCombatSockets.Count > 0)
            {
                // Sockets are taken from the front, so they are processed in queue order; each is
                // removed before it is handled, so a socket with no usable encounter is still
                // dropped.
                CombatSocket socket = workingData.activeCombatSockets[0];
                workingData.activeCombatSockets.RemoveAt(0);

                // Recomputed for every socket because usedEncounters grows after each spawn.
                List<CombatEncounterWithWeight> availableEncounters = AvailableEncountersForSocket(socket, stage, usedEncounters, currentTier, chunkLayer, currentChallengeRating, challengeType);
                bool doRollToAddBonusTreasureEnemySpawn = false;
                // The bonus roll needs all of these: the current stage is not a villain encounter,
                // this is the first socket, the chunk tag differs from that one GUID, and at least
                // one player has finished the intro run.
                if (!WorldGenerationHelper.IsCurrentStageVillainEncounter(worldGenerationDb, assetLibrary) && isFirstCombat 
                    && chunkConnectionDescriptorGuid != "NN2sVTju" 
                    && playerRecordDbRo.GetIntroRunCompletedForAnyPlayer())
                {
                    doRollToAddBonusTreasureEnemySpawn = true;
                }
                // Cleared whether or not the socket goes on to spawn anything.
                isFirstCombat = false;

                if (availableEncounters.Count == 0)
                {
                    // When the pool is empty, the used encounters this socket could take are made
                    // eligible again and the query is run once more; if it is still empty, the
                    // error below is logged and the socket gets nothing.
                    TryCycleUsedEncountersBackIn(socket, challengeType, usedEncounters);
                    availableEncounters = AvailableEncountersForSocket(socket, stage, usedEncounters, currentTier, chunkLayer, currentChallengeRating, challengeType);
                }

                if (availableEncounters.Count > 0)
                {
                    // The weights are summed so the draw below can cover the whole range; entries
                    // with weight zero add nothing and can never be picked.
                    int weightSum = 0;
                    foreach (CombatEncounterWithWeight weightedEncounter in availableEncounters)
                    {
                        weightSum += weightedEncounter.ChoiceWeight;
                    }

                    // Picks by cumulative weight. For example, with weights 3, 0 and 5 (sum 8) and
                    // a draw of 4: the first weight, 3, isn't greater than 4, so the index drops
                    // to 1; the zero weight is skipped; then 5 > 1 selects the third encounter.
                    int encounterIndex = rng.Range(0, weightSum);
                    CombatEncounter encounterToSpawn = null;
                    foreach (CombatEncounterWithWeight weightedEncounter in availableEncounters)
                    {
                        // Skipping zero weights keeps an entry with nothing to subtract from
                        // winning when the remaining index is zero.
                        if (weightedEncounter.ChoiceWeight == 0) continue;
                    
                        if (weightedEncounter.ChoiceWeight > encounterIndex)
                        {
                            encounterToSpawn = weightedEncounter.CombatEncounter;
                            break;
                        }

                        encounterIndex -= weightedEncounter.ChoiceWeight;
                    }

                    if (encounterToSpawn != null)
                    {                        
                        SpawnEncounter(chunk, chunkLayer, encounterToSpawn, socket, stageChallengeRating, currentTier, doRollToAddBonusTreasureEnemySpawn, worldGenerationDb, unitCombatDbRo, statusEffectDbRo,  assetLibrary, navigationRo, rng, workingData);
                        // The encounter is recorded as used after SpawnEncounter returns, whether
                        // or not SpawnEncounter produced data for it, so later sockets skip it
                        // until TryCycleUsedEncountersBackIn frees it.
                        usedEncounters.Add(encounterToSpawn);
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Error in world generation: the weighted encounter selection broke for some reason. {socket} {chunk} {stage}");
                    }
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Error in world generation: there are no available encounters. {socket} {chunk} {stage}");
                }
            }
        }

        /// <summary>
        /// Appends to the list and never clears it.
        /// </summary>
        private static void UpdateUsedEncounterSet(List<CombatEncounter> usedEncounters, WorldGenerationDB.IReadonly worldGenerationdDB, AssetLibrary assetLibrary)
        {
            IReadOnlyList<string> usedEncounterGuids = worldGenerationdDB.GetUsedEncounters();
            foreach (string guid in usedEncounterGuids)
            {
                // Only GUIDs that load as CombatEncounter assets are added; the rest are ignored
                // without logging.
                if (assetLibrary.TryGetData(guid, out CombatEncounter usedEncounter))
                {
                    usedEncounters.Add(usedEncounter);
                }
            }
        }

        /// <summary>
        /// The steps run in a fixed order: descriptor checks, the base data, the bonus roll, suffix
        /// selection, the initial groups, then either the eager single wave or the normal waves,
        /// then the chunk units. Each unit placed adds to enemyValueWinCondition, so the wave
        /// thresholds depend on what was spawned before them.
        /// </summary>
        private static void SpawnEncounter(Chunk chunk, int chunkLayer, CombatEncounter encounter, CombatSocket spawnSocket, int challengeRating, 
            int currentTier, bool doRollToAddBonusTreasureEnemySpawn, WorldGenerationDB worldGenerationDb, UnitCombatDB.IReadonly unitCombatDbRo , StatusEffectDB.IReadonly statusEffectDbRo, AssetLibrary assetLibrary, 
            WorldStateNavigation.IReadonly navigationRo, RNG rng, StageGenerator.StageGenerationWorkingData workingData)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            Log.Debug(LogGroups.Gameplay, $"Spawning encounter: {encounter.DebugName} in combat socket for chunk: {chunk}. Wave count: {encounter.enemyWaves.waves.Length}");

            // Stops before anything is spawned when the encounter and socket share no descriptor.
            ConnectionDescriptor connectionDescriptor = MatchingConnectionDescriptorForCombat(encounter, spawnSocket, assetLibrary);
            if (connectionDescriptor == null)
            {
                Log.Error(LogGroups.Gameplay, "Can't spawn an encounter because it has no Connection Descriptors with size information.");
                return;
            }


            // A zero fence radius also aborts, so nothing is added to combatEncounterData for this
            // socket.
            if (connectionDescriptor.FenceRadius.ToFix() == Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay, "The connection descriptor being used for combat does not have any size information. " + connectionDescriptor.Name + " " + connectionDescriptor.Guid);
                return;
            }

            bool isRankedRun = worldGenerationDb.GetIsRankedRun();

            // Caps the placement radius at the global maximum. For example, a descriptor radius of
            // 12 with a maximum of 8 gives 8. The bonus enemy below is placed with the uncapped
            // radius instead.
            Fix spawnRadius = FixMath.Min(connectionDescriptor.SpawnRadius.ToFix(), globalGameData.EnemyBalanceData.SpawnDistanceMaxAllowedFromCenter);
            GeneratedCombatEncounterData genEncounterData = new GeneratedCombatEncounterData()
            {
                guid = encounter.Guid,
                fenceRadius = connectionDescriptor.FenceRadius.ToFix(),
                triggerRadius = connectionDescriptor.TriggerRadius.ToFix(),
                enemyValueWinCondition = 0,
                enemyWaves = new List<GeneratedCombatEncounterEnemyWaveData>(),
                position = spawnSocket.worldTransform.GetPosition(),
                stageRecordUpdates = encounter.stageRecordUpdates,
                playerRecordUpdates = encounter.playerRecordUpdates,
                playerRecordUpdatesOnLoss = encounter.playerRecordUpdatesOnLoss,
                interactablesToSpawnOnVictory = new List<InteractableData>(),
                combatZoneRingType = encounter.combatZoneRingType,
            };
            if(encounter.interactableToSpawnOnVictory != null) 
            {
                genEncounterData.interactablesToSpawnOnVictory.Add(encounter.interactableToSpawnOnVictory);
            }
            genEncounterData.lootToSpawnOnVictory = encounter.lootToSpawnOnVictory;
            genEncounterData.blightData = encounter.blightData;
            // This must be set before SelectEnemiesToRecieveSuffixes runs, because that method
            // reads runDifficultyLevel to choose the difficulty tier; SpawnEnemyGroups also reads
            // it for rank filtering.
            genEncounterData.runDifficultyLevel = isRankedRun ? worldGenerationDb.GetRunDifficultyLevel() : 0;
            genEncounterData.isRanked = isRankedRun;

            // The bonus unit is added to workingData.entities along with the initial groups, and
            // counts toward the win condition if it is an objective.
            if (doRollToAddBonusTreasureEnemySpawn)
            {
                RollAndPossiblySpawnRandomEnemy(chunkLayer, spawnSocket.worldTransform, spawnSocket.rotation.ToFix(), connectionDescriptor.SpawnRadius.ToFix(), 
                    currentTier, worldGenerationDb, assetLibrary, navigationRo, rng, globalGameData, ref genEncounterData, workingData.entities);
            }

            // The pooled lists are scoped to this block. The two suffix lists are filled in
            // parallel, entry i of one pairing with entry i of the other, and every spawn call
            // below reads them.
            using (GenericPools.GetList<string>(out List<string> unitTypesToRecieveSuffixes))
            using (GenericPools.GetList<int>(out List<int> selectedSuffixIndices))
            using (GenericPools.GetDictionary<string, CombatEncounterEnemyConfiguration>(out Dictionary<string, CombatEncounterEnemyConfiguration> allCombatEnemies))
            {
                // Suffixes must be chosen before any group spawns, so the spawned entities carry
                // their group suffix index.
                GetAllCombatEnemyTypes(encounter, allCombatEnemies);
                SelectEnemiesToRecieveSuffixes(unitTypesToRecieveSuffixes, selectedSuffixIndices, chunkLayer, challengeRating, allCombatEnemies, genEncounterData, rng, worldGenerationDb, assetLibrary);

                // The initial groups go into the stage-wide entity list, so their spacing is
                // checked against everything placed so far.
                SpawnEnemyGroups(chunkLayer, spawnSocket.worldTransform, spawnSocket.rotation.ToFix(), spawnRadius, challengeRating, false, encounter.enemies, 
                    assetLibrary, navigationRo, rng, globalGameData, ref genEncounterData, workingData.entities, unitTypesToRecieveSuffixes, selectedSuffixIndices);

                // Only a one-wave encounter is affected. Its single wave is placed at generation
                // time as ordinary units, and no wave data is recorded, so enemyWaves stays empty.
                if (encounter.enemyWaves.waves.Length == 1 && StatusEffectHelper.GetAnyPlayerHasAnyStatusEffectInstance(
                        new[] {globalGameData.GetKnownStatusEffectsData().SpawnLastTwoWavesTogetherStatusEffectDataId},
                        unitCombatDbRo, statusEffectDbRo))
                {
                    //Handle a rare edge case:  unit wants to spawn a combat encounter with only one wave, but the player has a setting enabled to spawn a second wave early while generating the world. 
                    Log.Debug(LogGroups.Gameplay, "Spawning enemy waves early while generating encounter, due to Eager Enemies mutator");
                    // A fresh random rotation for the early wave changes the formation planes used
                    // by PositionValid.
                    Fix spawnRotation = (Fix)(rng.Next(0, 360));
                    SpawnEnemyGroups(chunkLayer, spawnSocket.worldTransform, spawnRotation, spawnRadius, challengeRating, false, encounter.enemyWaves.waves[0].enemies, 
                        assetLibrary, navigationRo, rng, globalGameData, ref genEncounterData, workingData.entities, unitTypesToRecieveSuffixes, selectedSuffixIndices);
                }
                else
                {
                    Log.Debug(LogGroups.Gameplay, "Spawning enemy waves normally while generating encounter");
                    // Everything spawned so far (the bonus unit and the initial groups) sets the
                    // baseline that SpawnEnemyWave uses for the first wave's threshold.
                    int enemyValueInitiallySpawned = genEncounterData.enemyValueWinCondition;
                    foreach (CombatEncounterEnemyWave wave in encounter.enemyWaves.waves)
                    {
                        // Waves are processed in order, because each wave's threshold sums the
                        // values of the waves recorded before it.
                        SpawnEnemyWave(wave, enemyValueInitiallySpawned, chunkLayer, spawnSocket.worldTransform, spawnRadius, challengeRating, 
                            assetLibrary, navigationRo, rng, globalGameData, ref genEncounterData, unitTypesToRecieveSuffixes, selectedSuffixIndices);
                    }
                }

                // The chunk's own unit set is placed after the waves with no suffix and no
                // formation role; objective units among them still raise enemyValueWinCondition,
                // which already fixed the wave thresholds computed above.
                if (chunk.chunkEncounterData != null && chunk.chunkEncounterData.ChunkUnitSet != null)
                {
                    foreach (var unit in chunk.chunkEncounterData.ChunkUnitSet.Units)
                    {
                        SpawnEnemy(CombatEncounterFormationRole.NONE, unit.Guid, spawnSocket.worldTransform, spawnSocket.rotation.ToFix(), spawnRadius, CombatEncounterEnemyScalingModel.GeneralEnemy, 
                            chunkLayer, -1, false, assetLibrary, navigationRo, rng, globalGameData, ref genEncounterData, workingData.entities);
                    }
                }

                // Adds the completed data, including the wave entity lists;
                // GenerateEncounterWorldCommands later reads it back from the generated world.
                workingData.combatEncounterData.Add(genEncounterData);
            }
        }

        /// <summary>
        /// Each configuration is keyed by the unit id of its first potential enemy. A configuration
        /// with no candidates is skipped, and when two configurations share a key, the first one
        /// found (initial groups before waves) is kept.
        /// </summary>
        private static void GetAllCombatEnemyTypes(CombatEncounter encounter, Dictionary<string, CombatEncounterEnemyConfiguration> allCombatEnemies)
        {
            foreach(var enemyConfiguration in encounter.enemies)
            {
                if(enemyConfiguration.potentialEnemies.Count > 0 && !allCombatEnemies.ContainsKey(enemyConfiguration.potentialEnemies[0].enemyUnitDataId))
                {
                    allCombatEnemies.Add(enemyConfiguration.potentialEnemies[0].enemyUnitDataId, enemyConfiguration);
                }
            }
            foreach(var enemyWave in encounter.enemyWaves.waves)
            {
                foreach (var enemyConfiguration in enemyWave.enemies)
                {
                    if (enemyConfiguration.potentialEnemies.Count > 0 && !allCombatEnemies.ContainsKey(enemyConfiguration.potentialEnemies[0].enemyUnitDataId))
                    {
                        allCombatEnemies.Add(enemyConfiguration.potentialEnemies[0].enemyUnitDataId, enemyConfiguration);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first encounter descriptor, in the encounter's own order, that the socket
        /// also lists. For example, an encounter listing A and B with a socket listing B and A
        /// resolves A. Returns null when none match.
        /// </summary>
        private static ConnectionDescriptor MatchingConnectionDescriptorForCombat(CombatEncounter encounter, CombatSocket socket, AssetLibrary assetLibrary)
        {
            foreach(string encounterConnectionDescriptorGuid in encounter.connectionDescriptors)
            {
                foreach(string socketConnectionDescriptorGuid in socket.connectionDescriptors)
                {
                    if(encounterConnectionDescriptorGuid == socketConnectionDescriptorGuid)
                    {
                        return StageGeneratorConnectionDescriptorHelper.ConnectionDescriptorWithGuid(encounterConnectionDescriptorGuid, assetLibrary);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses counters stored in WorldGenerationDB, so the state carries across encounters and
        /// chunks. There are two countdowns: one until spawning is allowed, and one that narrows
        /// the roll until a spawn happens.
        /// </summary>
        private static void RollAndPossiblySpawnRandomEnemy(int chunkLayer, FixTrans2 baseWorldTransform, Fix baseRotation, Fix spawnRadius, int currentTier, WorldGenerationDB worldGenerationDb,
            AssetLibrary assetLibrary, WorldStateNavigation.IReadonly navigationRo, RNG rng, GlobalGameData globalGameData, ref GeneratedCombatEncounterData data, 
            List<WorldEntity> entities)
        {
            //Random enemy spawn logic
            CombatEncounterRandomUnitSpawnData randomUnitSpawnData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDb, assetLibrary.GetOrLoadGlobalGameData())
                .GetDifficultyScalingDataForTier(currentTier).EncounterRandomUnitSpawnData;
            int currentCountOfRandomUnitSpawns = worldGenerationDb.GetCurrentRandomUnitSpawnCount();
            // Once the per-segment maximum is reached, the method does nothing, not even
            // decrementing a counter.
            if (currentCountOfRandomUnitSpawns < randomUnitSpawnData.MaxRandomSpawnsPerSegment)
            {
                int remainingEncounterCountUntilAllowRandomSpawn = worldGenerationDb.GetEncounterCountUntilAllowRandomUnitSpawn();
                // While the allow countdown is 1 or more, each encounter only decrements it;
                // rolling starts when it reaches zero or below.
                if (remainingEncounterCountUntilAllowRandomSpawn < 1)
                {
                    int encounterCountUntilRandomUnitSpawnIsForced = worldGenerationDb.GetEncounterCountUntilForcedRandomUnitSpawn();
                    // A forced countdown of zero or less stops rolling until it is set again.
                    if (encounterCountUntilRandomUnitSpawnIsForced > 0)
                    {
                        // A hit needs a draw of zero from rng.Next(n), and each miss lowers n by
                        // one. For example, with n = 3 a miss leaves 2 for the next encounter.
                        if (rng.Next(encounterCountUntilRandomUnitSpawnIsForced) == 0)
                        {
                            SpawnEnemy(CombatEncounterFormationRole.NONE, randomUnitSpawnData.UnitToSpawn.Guid, baseWorldTransform, baseRotation,
                                spawnRadius, CombatEncounterEnemyScalingModel.GeneralEnemy, chunkLayer, -1, false, assetLibrary, navigationRo, rng, globalGameData, ref data, entities);
                            // After a spawn, the forced countdown resets to the tier's maximum and
                            // the spawn count goes up; the allow countdown is not reset here.
                            worldGenerationDb.SetEncounterCountUntilForcedRandomUnitSpawn(randomUnitSpawnData.MaxCombatEncountersUntilForcedSpawn);
                            worldGenerationDb.SetCurrentRandomUnitSpawnCount(currentCountOfRandomUnitSpawns + 1);
                        }
                        else
                        {
                            worldGenerationDb.SetEncounterCountUntilForcedRandomUnitSpawn(encounterCountUntilRandomUnitSpawnIsForced - 1);
                        }
                    }
                }
                else
                {
                    // The countdown lowers only while the spawn count is under the maximum.
                    worldGenerationDb.SetEncounterCountUntilAllowRandomUnitSpawn(remainingEncounterCountUntilAllowRandomSpawn - 1);
                }
            }
        }

        /// <summary>
        /// Fills two parallel output lists: a unit GUID and the suffix index chosen for it. Because
        /// the index list is read back as a filter, no suffix index is given to two unit types in
        /// the same encounter.
        /// </summary>
        private static void SelectEnemiesToRecieveSuffixes(List<string> unitTypesToRecieveSuffixResults, List<int> selectedSuffixIndexResults, int chunkLayer, int challengeRating, Dictionary<string, CombatEncounterEnemyConfiguration> encounterEnemies, GeneratedCombatEncounterData combatEncounterData, RNG rng, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            // The difficulty tier comes from the run difficulty level already stored on the
            // encounter data; a challenge run's data, when present, overrides the tier's suffix
            // list.
            var difficultyTierData = DifficultyHelper.GetDifficultyTierData(globalGameData, combatEncounterData.runDifficultyLevel, out _);
            var challengeRunData = DifficultyHelper.GetChallengeRunData(worldGenerationDbRo.GetChallengeRunDataGuid(), assetLibrary);

            using (GenericPools.GetList<string>(out List<string> enemyUnitTypesWithSuffixes))
            {
                RollEnemyUnitTypesWithSuffixes(enemyUnitTypesWithSuffixes, chunkLayer, challengeRating, encounterEnemies, rng, difficultyTierData, challengeRunData, assetLibrary, globalGameData);

                // Unit types that don't load as UnitData are skipped with no output and no
                // warning.
                foreach (var unitType in enemyUnitTypesWithSuffixes)
                {
                    if (assetLibrary.TryGetData(unitType, out UnitData unitData))
                    {
                        using (GenericPools.GetList<(string statusEffectDataId, int suffixIndex)>(out var allValidSuffixes))
                        {
                            // Candidates are pairs of a status effect id and its position in the
                            // source list, so that position survives the filtering below.
                            var groupSuffixes = challengeRunData?.GetGroupSuffixes() ?? difficultyTierData.GetGroupSuffixes();
                            for (int suffixIndex = 0; suffixIndex < groupSuffixes.Count; suffixIndex++)
                            {
                                allValidSuffixes.Add((groupSuffixes[suffixIndex].StatusEffectDataId, suffixIndex));
                            }

                            // The allow list applies only when the unit has entries in it;
                            // otherwise every suffix passes this step.
                            if (unitData.HasAnyChallengeBuffAllowListEntries)
                            {
                                for (int i = allValidSuffixes.Count - 1; i >= 0; i--)
                                {
                                    var suffix = allValidSuffixes[i];
                                    if (!unitData.ChallengeBuffAllowList.Contains(suffix.statusEffectDataId))
                                    {
                                        allValidSuffixes.RemoveAt(i);
                                    }
                                }
                            }
                            // The deny list always applies. The lists are walked backwards so
                            // RemoveAt doesn't shift entries that haven't been checked yet.
                            for (int i = allValidSuffixes.Count - 1; i >= 0; i--)
                            {
                                var suffix = allValidSuffixes[i];
                                if (unitData.ChallengeBuffDenyList.Contains(suffix.statusEffectDataId))
                                {
                                    allValidSuffixes.RemoveAt(i);
                                }
                            }

                            // Removes suffixes already given to earlier unit types in this
                            // encounter. For example, with suffixes 0 to 2 and index 1 taken, only
                            // 0 and 2 remain.
                            for (int i = allValidSuffixes.Count - 1; i >= 0; i--)
                            {
                                foreach (var existingSuffixIndex in selectedSuffixIndexResults)
                                {
                                    var suffix = allValidSuffixes[i];
                                    if (suffix.suffixIndex == existingSuffixIndex)
                                    {
                                        allValidSuffixes.RemoveAt(i);
                                        break;
                                    }
                                }
                            }

                            // The roll returns a position in the filtered list, not in the source
                            // list; an empty list gives -1 and a warning.
                            var suffixToApply = allValidSuffixes.Count > 0 ? StatusEffectHelper.RollRandomSuffix(allValidSuffixes.Count, null, rng) : -1;

                            if (suffixToApply >= 0)
                            {
                                // Maps back to the source index, which is what entities store. For
                                // example, filtered candidates (S0,0) and (S2,2) with a roll of 1
                                // give 2.
                                var selectedSuffixIndex = allValidSuffixes[suffixToApply].suffixIndex;
                                var suffixToApplyEffect = challengeRunData?.GetGroupSuffixes()[selectedSuffixIndex].StatusEffectData ?? difficultyTierData.GetGroupSuffixes()[selectedSuffixIndex].StatusEffectData;
                                Log.Info(LogGroups.GameData, "Rolled enemy group suffix: " + unitData.DebugName + ": (" + suffixToApplyEffect.DebugName + ")");
                                // Adding the unit and its suffix together keeps both lists the
                                // same length.
                                unitTypesToRecieveSuffixResults.Add(unitData.Guid);
                                selectedSuffixIndexResults.Add(selectedSuffixIndex);
                            }
                            else
                            {
                                Log.Warning(LogGroups.GameData, "Failed to find valid suffix for enemy group: " + unitData.DebugName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns one wave into its own entity list and records two values: the wave's total enemy
        /// value, and the threshold at which it should spawn.
        /// </summary>
        private static void SpawnEnemyWave(CombatEncounterEnemyWave enemyWave, int enemyValueInitiallySpawned, int chunkLayer, FixTrans2 baseWorldTransform, Fix spawnGroupSize, int challengeRating, AssetLibrary assetLibrary,
            WorldStateNavigation.IReadonly navigationRo, RNG rng, GlobalGameData globalGameData, ref GeneratedCombatEncounterData genEncounterData, 
            List<string> unitTypesToRecieveSuffixes, List<int> selectedSuffixIndices)
        {
            // Taking the index before Add makes this the count of waves already recorded.
            int enemyWaveIndex = genEncounterData.enemyWaves.Count;

            //Add enemy wave definition to genEncounterData
            var genEnemyWaveDatum = new GeneratedCombatEncounterEnemyWaveData();
            // The wave's value is the difference in the encounter total across the spawn call.
            int preWaveWinConditionEnemyValue = genEncounterData.enemyValueWinCondition;

            // The rotation is drawn separately for each wave, so each wave's formation planes face
            // a new direction.
            Fix spawnRotation = (Fix)(rng.Next(0, 360)); //Random rotation for each subsequent wave

            // Spacing is checked only against this wave's own entities, not against the stage-wide
            // list.
            SpawnEnemyGroups(chunkLayer, baseWorldTransform, spawnRotation, spawnGroupSize, challengeRating, true, enemyWave.enemies, assetLibrary, navigationRo, rng, globalGameData, ref genEncounterData,
                genEnemyWaveDatum.entities, unitTypesToRecieveSuffixes, selectedSuffixIndices);
            // An assert follows because a wave with no objective units adds nothing here.
            genEnemyWaveDatum.enemyValueOfWave = genEncounterData.enemyValueWinCondition - preWaveWinConditionEnemyValue;

            Log.Assert(LogGroups.Gameplay, genEnemyWaveDatum.enemyValueOfWave > 0);
            genEnemyWaveDatum.enemyValueToSpawnWave = 0;
            // The threshold is the full initial value plus the value of every earlier wave except
            // the one just before, which counts only as the configured fraction. For example, with
            // an initial value of 10, a first wave worth 6 and a fraction of 0.5: wave 0 gets
            // floor(10×0.5) = 5, and wave 1 gets 10 + floor(6×0.5) = 13.
            for (int curWaveIndex = -1; curWaveIndex < enemyWaveIndex; curWaveIndex++)
            {
                // Index -1 stands for the initially spawned enemies.
                int valueOfTargetWave = curWaveIndex < 0 ? enemyValueInitiallySpawned : genEncounterData.enemyWaves[curWaveIndex].enemyValueOfWave;
                if (curWaveIndex == enemyWaveIndex - 1)
                {
                    //Spawn this wave when the value remaining drops to the configured percentage of the previous wave.
                    valueOfTargetWave = (int)FixMath.Floor(valueOfTargetWave * globalGameData.GetEnemySpawnWaveWhenPrevWavePercent());
                }

                genEnemyWaveDatum.enemyValueToSpawnWave += valueOfTargetWave;
            }

            genEncounterData.enemyWaves.Add(genEnemyWaveDatum);
        }
        
        /// <summary>
        /// For each group, picks one unit type from the candidates allowed by rank and spawns its
        /// count of copies, all sharing the group's role, scaling model and suffix. challengeRating
        /// is accepted but not read.
        /// </summary>
        private static void SpawnEnemyGroups(int chunkLayer, FixTrans2 baseWorldTransform, Fix baseRotation, Fix spawnGroupSize, int challengeRating, bool waveReinforcement, 
            CombatEncounterEnemyConfiguration[] enemies, AssetLibrary assetLibrary, WorldStateNavigation.IReadonly navigationRo, RNG rng, GlobalGameData globalGameData, ref GeneratedCombatEncounterData data, 
            List<WorldEntity> entities, List<string> unitTypesToRecieveSuffixes, List<int> selectedSuffixIndices)
        {
            //Enemy spawning
            foreach (CombatEncounterEnemyConfiguration enemyGroup in enemies)
            {
                // The candidates are rebuilt for each group from a pooled list.
                using (GenericPools.GetList<CombatEncounterEnemyData>(out List<CombatEncounterEnemyData> candidateRandomEnemies))
                {
                    foreach (CombatEncounterEnemyData potentialEnemy in enemyGroup.potentialEnemies)
                    {
                        // The rank bounds are inclusive: with minRank 2 and maxRank 4, a run level
                        // of 3 qualifies, and so do 2 and 4. Unfiltered candidates always qualify.
                        if (!potentialEnemy.rankFilter.filterByRank || (data.runDifficultyLevel >= potentialEnemy.rankFilter.minRank &&
                                                                        data.runDifficultyLevel <= potentialEnemy.rankFilter.maxRank))
                        {
                            candidateRandomEnemies.Add(potentialEnemy);
                        }
                    }
                    
                    Log.Assert(LogGroups.Gameplay, candidateRandomEnemies.Count > 0, "Unable to find enemy of valid rank for encounter " + data.guid);

                    // The pick happens even if the assert above fails, which leaves its behaviour
                    // on an empty list to RandomElement.
                    CombatEncounterEnemyData enemyData = candidateRandomEnemies.RandomElement(rng, out int index);
                    string unitDataGuid = enemyData.enemyUnitDataId;
                    // Looks up the suffix by unit GUID; IndexOf takes the first match, and -1
                    // means no suffix.
                    int unitTypeIndexInUnitTypesToRecieveSuffixes = unitTypesToRecieveSuffixes.IndexOf(unitDataGuid);
                    int groupSuffixIndex = unitTypeIndexInUnitTypesToRecieveSuffixes >= 0 ? selectedSuffixIndices[unitTypeIndexInUnitTypesToRecieveSuffixes] : -1;
                    // GeneralEnemy counts are floored before the cast; other scaling models use
                    // enemyCount directly as the count.
                    int realisticEnemyCount = enemyGroup.scalingModel == CombatEncounterEnemyScalingModel.GeneralEnemy ? (int)FixMath.Floor(enemyData.enemyCount) : enemyData.enemyCount;
                    for (int enemyaIndex = 0; enemyaIndex < realisticEnemyCount; enemyaIndex++)
                    {
                        SpawnEnemy(enemyGroup.formationRole, unitDataGuid, baseWorldTransform, baseRotation, spawnGroupSize, enemyGroup.scalingModel, chunkLayer, groupSuffixIndex, waveReinforcement, 
                            assetLibrary, navigationRo, rng, globalGameData, ref data, entities);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which unit types in the encounter get a group suffix. Each early return leaves
        /// the output empty, so no suffixes are assigned.
        /// </summary>
        private static void RollEnemyUnitTypesWithSuffixes(List<string> enemyUnitTypesWithSuffixes, int chunkLayer, int challengeRating, Dictionary<string, CombatEncounterEnemyConfiguration> enemyGroups, RNG rng, DifficultyTierData difficultyTierData, ChallengeRunData challengeRunData, AssetLibrary assetLibrary, GlobalGameData globalGameData)
        {
            enemyUnitTypesWithSuffixes.Clear();

            // Chunks before the configured layer never get suffixes.
            if (chunkLayer < globalGameData.GetLayerSuffixesStartBeingAdded())
            {
                Log.Info(LogGroups.GameData, $"Rolled num enemy groups to have suffixes: 0 (Because chunk layer {chunkLayer} is earlier than {globalGameData.GetLayerSuffixesStartBeingAdded()})");
                return;
            }

            // A challenge run's suffix pool takes precedence over the difficulty tier's pool.
            IReadOnlyCollection<StatusEffectEntryData> potentialEnemySuffixes = challengeRunData?.GetGroupSuffixes();
            if (potentialEnemySuffixes == null)
            {
                potentialEnemySuffixes = difficultyTierData.GetGroupSuffixes();
            }

            if (potentialEnemySuffixes.Count == 0)
            {
                Log.Info(LogGroups.GameData, "Rolled num enemy groups to have suffixes: 0 (Because there're no enemy group suffix status effects in GlobalGameData to give them)");
                return;
            }

            // The challenge rating is used here only to check that balance data exists for that
            // level.
            if (globalGameData.EnemyBalanceData.BalanceDataForLevel(challengeRating) == null)
            {
                Log.Info(LogGroups.GameData, $"Rolled num enemy groups to have suffixes: 0 (Because there's no EnemyBalanceData for challenge rating {challengeRating})");
                return;
            }

            using (GenericPools.GetList<string>(out List<string> availableEnemyUnitTypes))
            {
                //Collect enemy types
                foreach (KeyValuePair<string, CombatEncounterEnemyConfiguration> pair in enemyGroups)
                {
                    // Only GeneralEnemy groups qualify, but every candidate in each group is
                    // considered, not just the first one that keys the dictionary.
                    if (pair.Value.scalingModel == CombatEncounterEnemyScalingModel.GeneralEnemy)
                    {
                        foreach (var enemy in pair.Value.potentialEnemies)
                        {
                            //We check for and filter duplicates since one of the UnitType enemy groups can reference the same class multiple times for more candidate variety.
                            if (!availableEnemyUnitTypes.Contains(enemy.enemyUnitDataId))
                            {
                                // Unit ids that don't load are kept as candidates; only loaded
                                // units flagged to disallow all challenge buffs are excluded.
                                if (!assetLibrary.TryGetData(enemy.enemyUnitDataId, out UnitData unitData) || !unitData.DisallowAllChallengeBuffs)
                                {
                                    availableEnemyUnitTypes.Add(enemy.enemyUnitDataId);
                                }                                
                            }
                        }
                    }
                }

                if (availableEnemyUnitTypes.Count == 0)
                {
                    Log.Info(LogGroups.GameData,  "Rolled num enemy groups to have suffixes: 0 (Because there're no GeneralEnemy groups to choose from)");
                    return;
                }

                // The configured count is clamped to the number of candidates. For example, 3
                // requested with 2 available gives 2.
                int numEnemiesWithSuffixes = challengeRunData?.GetEnemyUnitTypeSuffixCountToApply() ?? difficultyTierData.GetEnemyUnitTypeSuffixCountToApply();
                int numEnemiesWithSuffixesToUse = Math.Min(numEnemiesWithSuffixes, availableEnemyUnitTypes.Count);
                Log.Info(LogGroups.GameData, $"Num enemy group types to have suffixes: {numEnemiesWithSuffixesToUse} using rate {numEnemiesWithSuffixes} (num enemy groups: {availableEnemyUnitTypes.Count})");
                using (GenericPools.GetList<int>(out List<int> suffixPotentiallyAlreadyUsed))
                {
                    // Each roll takes an index into the candidates through the same helper used
                    // for suffixes, sharing one pooled list across the rolls.
                    for (int i = 0; i < numEnemiesWithSuffixesToUse; i++)
                    {
                        int unitTypeIndex = StatusEffectHelper.RollRandomSuffix(availableEnemyUnitTypes.Count, suffixPotentiallyAlreadyUsed, rng);
                        enemyUnitTypesWithSuffixes.Add(availableEnemyUnitTypes[unitTypeIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// Places one unit and appends it to the given entity list; objective units also add their
        /// win value to the encounter total.
        /// </summary>
        private static void SpawnEnemy(CombatEncounterFormationRole formationRole, string classId, FixTrans2 baseWorldTransform, Fix baseRotation, 
            Fix spawnRadius, CombatEncounterEnemyScalingModel scalingModel, int chunkLayer, int groupSuffixIndex, bool waveReinforcement, AssetLibrary assetLibrary, 
            WorldStateNavigation.IReadonly navigationRo, RNG rng, GlobalGameData globalGameData, ref GeneratedCombatEncounterData genEncounterData, List<WorldEntity> entities)
        {
            //PosRotScale

            int spawnSearchIterations = 0;
            // After this many failed tries, the last sampled point is used even though it didn't
            // pass the checks.
            int maxTotalSpawnSearchIterations = 5000;
            // Used by PositionValid as squared distance, so two units are kept at least 1.3 units
            // apart.
            Fix minDistance = FixedPointyExtensions.FloatToFix(1.3f);
            FixVec2 worldPos;

            // Units with a configured offset arc or distance get a fixed position from the spawn
            // transform and the radius, and skip the spacing, formation and navmesh checks.
            if (assetLibrary.TryGetData(classId, out UnitData unitData, false) && 
                (unitData.SpawnOffsetArc != Fix.Zero || unitData.SpawnOffsetDistance != Fix.Zero))
            {
                var arcToWorldPosition = CombatEngineHelper.GetArcToWorldPosition(unitData.SpawnOffsetArc, unitData.SpawnOffsetDistance, spawnRadius);
                worldPos = (baseWorldTransform.Translate(arcToWorldPosition)) * FixVec2.One;
            }
            else
            {
                // Samples are taken in the spawn transform's local space and transformed to world
                // space.
                worldPos = baseWorldTransform * RandomPointInCircle(rng, spawnRadius);

                // The positions are read lazily, so each validity check sees every entity already
                // in the list, including ones added by earlier calls.
                IEnumerable<FixVec2> ExistingEntityPositions()
                {
                    foreach (WorldEntity spawnedEntity in entities)
                    {
                        yield return spawnedEntity.position.ToFixVec2();
                    }
                }

                // Sampling repeats until a point is valid or the iteration limit is reached.
                while (!PositionValid(formationRole, baseWorldTransform, baseRotation, spawnRadius, worldPos, minDistance, ExistingEntityPositions(), navigationRo, globalGameData) && 
                       spawnSearchIterations < maxTotalSpawnSearchIterations)
                {
                    worldPos = baseWorldTransform * RandomPointInCircle(rng, spawnRadius);
                    spawnSearchIterations++;
                }
            }
            
            // A unit whose data can't be loaded is treated as an objective.
            bool objectiveValue = unitData == null || !unitData.IsNotObjective;

            if (objectiveValue) //Parse win condition from unit definitions
            {
                genEncounterData.enemyValueWinCondition += GetEnemyWinValue(classId, assetLibrary);
            }

            // The suffix index and the reinforcement flag travel on the entity, so
            // GenerateEnemyWaves and TryGenerateSpawnEntityWorldCommand can use them later.
            WorldEntity enemyUnitWorldState = new WorldEntity(classId, objectiveValue, new FixVec2Wrapper(worldPos),
                                                                        new FixWrapper(baseRotation), new FixVec3Wrapper(FixVec3.One), scalingModel, chunkLayer, groupSuffixIndex, waveReinforcement);
            
            // Sets the transform with the final position, unit scale and the formation's rotation.
            enemyUnitWorldState.worldTransform = new FixTrans2(worldPos, FixVec2.One, baseRotation);
            
            entities.Add(enemyUnitWorldState);
        }

        /// <summary>
        /// Returns a point in a disk of the given radius around the origin. Taking the square root
        /// of the radial sample pushes points outward, which, for a uniform sample between 0 and 1,
        /// spreads them evenly over the disk's area instead of bunching them at the centre.
        /// </summary>
        public static FixVec2 RandomPointInCircle(RNG rng, Fix radius)
        {
            // A radial sample of 0.25 becomes 0.5 of the radius.
            Fix randomRadius = FixMath.Sqrt(rng.NextFix());
            // An integer from rng.Next(0, 360) is passed straight to Cos and Sin as the angle.
            Fix randomAngle = (Fix)rng.Next(0, 360);
            Fix x = FixMath.Cos(randomAngle) * randomRadius * radius;
            Fix y = FixMath.Sin(randomAngle) * randomRadius * radius;
            return new FixVec2(x, y);
        }

        /// <summary>
        /// Rejects a point that is too close to an existing entity, lies outside its formation
        /// role's region, or has no closest navmesh point.
        /// </summary>
        private static bool PositionValid(CombatEncounterFormationRole formationRole, FixTrans2 baseWorldTransform, Fix formationRotationDegrees, Fix formationRadius, FixVec2 worldPos, Fix minDistance, 
            IEnumerable<FixVec2> existingPositions, WorldStateNavigation.IReadonly navigationRo, GlobalGameData globalGameData)
        {
            // Comparing squared distances avoids a square root; with a minimum of 1.3, any squared
            // distance under about 1.69 fails.
            var minDistanceSquare = FixMath.Square(minDistance);
            foreach (FixVec2 existingPos in existingPositions)
            {
                var fixVec2Delta = existingPos - worldPos;
                Fix distanceSquare = fixVec2Delta.X * fixVec2Delta.X + fixVec2Delta.Y * fixVec2Delta.Y;
                if (distanceSquare >= Fix.Zero && distanceSquare < minDistanceSquare)
                {
                    return false;
                }
            }

            Fix frontPlaneNormalized = globalGameData.GetEnemyFormationFrontPlane();
            Fix rearPlaneNormalized = globalGameData.GetEnemyFormationRearPlane();
            Fix leftFlankPlaneNormalized = globalGameData.GetEnemyFormationLeftFlankPlane();
            Fix rightFlankPlaneNormalized = globalGameData.GetEnemyFormationRightFlankPlane();
            // Rotates the offset from the formation centre by the negative rotation, so Y runs
            // along the formation's front-back axis and X across it. Each plane is a fraction of
            // the radius.
            FixVec2 localPos = FixTrans2.MakeRotation(-formationRotationDegrees) * (worldPos - baseWorldTransform.GetPosition());

            switch (formationRole)
            {
                // Vanguard points must lie at or beyond the front plane (Y ≥ front × radius).
                case CombatEncounterFormationRole.Vanguard:
                    if (Fix.Zero - (localPos.Y - frontPlaneNormalized * formationRadius) > Fix.Zero)
                    {
                        return false;
                    }

                    break;
                // Front points must lie in the box between the rear and front planes and between
                // the left and right flank planes.
                case CombatEncounterFormationRole.Front:
                    if (Fix.Zero - (localPos.Y - rearPlaneNormalized * formationRadius) > Fix.Zero)
                    {
                        return false;
                    }

                    if (localPos.Y - frontPlaneNormalized * formationRadius > Fix.Zero)
                    {
                        return false;
                    }

                    if (Fix.Zero - (localPos.X - leftFlankPlaneNormalized * formationRadius) > Fix.Zero)
                    {
                        return false;
                    }

                    if (localPos.X - rightFlankPlaneNormalized * formationRadius > Fix.Zero)
                    {
                        return false;
                    }

                    break;
                // Flank points must lie between the rear and front planes but outside the centre
                // band.
                case CombatEncounterFormationRole.Flank:
                    if (Fix.Zero - (localPos.Y - rearPlaneNormalized * formationRadius) > Fix.Zero)
                    {
                        return false;
                    }

                    if (Fix.Zero - (localPos.Y - frontPlaneNormalized * formationRadius) < Fix.Zero)
                    {
                        return false;
                    }

                    // A point fails only when it is both right of the left plane and left of the
                    // right plane, that is, strictly inside the band. For example, with planes at
                    // -0.3 and 0.3 and a radius of 10, X = 1 fails while X = 5 passes.
                    Fix leftFlankEval = Fix.Zero - (localPos.X - leftFlankPlaneNormalized * formationRadius);
                    Fix rightFLankEval = localPos.X - rightFlankPlaneNormalized * formationRadius;
                    if (leftFlankEval < Fix.Zero && rightFLankEval < Fix.Zero)
                    {
                        return false;
                    }

                    break;
                // Rear points must lie at or behind the rear plane (Y ≤ rear × radius); any other
                // role, including NONE, has no region constraint.
                case CombatEncounterFormationRole.Rear:
                    if (Fix.Zero - (localPos.Y - rearPlaneNormalized * formationRadius) < Fix.Zero)
                    {
                        return false;
                    }

                    break;
            }

            // Only the success of the navmesh query is used; the snapped point is ignored.
            if (navigationRo.GetClosestPointOnNavMesh(worldPos, Fix.Zero, out FixVec2 navmeshPos) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the value of the first stat entry with that GUID, or 0 when the unit doesn't
        /// load or has no such entry.
        /// </summary>
        private static int GetEnemyWinValue(string unitDataId, AssetLibrary assetLibrary)
        {
            int winValue = 0;
            if (assetLibrary.TryGetData(unitDataId, out UnitData unit, true))
            {
                foreach (StatEntryData statEntry in unit.StatEntries.StatEntries)
                {
                    if (statEntry.StatData.Guid == "713brG5P")
                    {
                        //Magic number is the guid for WinConditionValue
                        winValue = statEntry.Value;
                        break;
                    }
                }
            }

            return winValue;
        }

        /// <summary>
        /// Removes from the used list every encounter that fits this socket's descriptors and
        /// challenge-type rule, so the next availability query can pick it again.
        /// </summary>
        private static void TryCycleUsedEncountersBackIn(CombatSocket socket, CombatEncounterChallengeType challengeType, List<CombatEncounter> usedEncounters)
        {
            // This check runs against the used encounters themselves, not the stage pool as in
            // AvailableEncountersForSocket.
            bool anyEncountersWithMatchingChallengeType = AnyEncountersWithMatchingChallengeType(usedEncounters, challengeType);

            var encountersToRemove = new List<CombatEncounter>();
            foreach (CombatEncounter encounter in usedEncounters)
            {
                // None accepts everything. Otherwise, if any used encounter has the requested
                // type, only that type is freed; if none does, Normal and None encounters are
                // freed instead.
                bool matchesChallengeType = challengeType == CombatEncounterChallengeType.None || (
                    anyEncountersWithMatchingChallengeType ? encounter.challengeType == challengeType :
                    encounter.challengeType == CombatEncounterChallengeType.Normal || encounter.challengeType == CombatEncounterChallengeType.None
                );

                // Candidates are collected first and removed afterwards, because removing during
                // the foreach would invalidate the enumerator.
                if (StageGeneratorConnectionDescriptorHelper.AnyConnectionDescriptorsMatch(socket.connectionDescriptors, encounter.connectionDescriptors) && matchesChallengeType)
                {
                    encountersToRemove.Add(encounter);
                }
            }

            // List.Remove removes the first equal entry, so one call per candidate handles
            // duplicates one at a time.
            foreach (CombatEncounter encounterToRemove in encountersToRemove)
            {
                usedEncounters.Remove(encounterToRemove);
            }
        }

        /// <summary>
        /// Returns false for an empty sequence; the loop runs to the end even after a match, which
        /// doesn't change the result.
        /// </summary>
        private static bool AnyEncountersWithMatchingChallengeType(IEnumerable<CombatEncounter> encounters, CombatEncounterChallengeType challengeType)
        {
            bool anyEncountersWithMatchingChallengeType = false;
            foreach (CombatEncounter encounter in encounters)
            {
                if (encounter.challengeType == challengeType)
                {
                    anyEncountersWithMatchingChallengeType = true;
                }
            }

            return anyEncountersWithMatchingChallengeType;
        }

        /// <summary>
        /// Returns the weighted encounters for this socket that pass every filter, in the order the
        /// stage supplies them, which is the order the weighted pick walks.
        /// </summary>
        private static List<CombatEncounterWithWeight> AvailableEncountersForSocket(CombatSocket socket, Stage stage, List<CombatEncounter> usedEncounters, int tier, int chunkLayer, 
            int runDifficultyLevel, CombatEncounterChallengeType challengeType)
        {
            var output = new List<CombatEncounterWithWeight>();
            // This unweighted list is used only to decide whether the requested challenge type
            // exists in the pool.
            var encountersMatchingTierAndLayerAndRank = stage.GetCombatEncountersMatchingTierAndLayerAndRank(tier, chunkLayer, runDifficultyLevel);
            bool anyEncountersWithMatchingChallengeType = AnyEncountersWithMatchingChallengeType(encountersMatchingTierAndLayerAndRank, challengeType);
            foreach (CombatEncounterWithWeight combatEncounter in stage.GetCombatEncountersWithWeightMatchingTierAndLayerAndRank(tier, chunkLayer, runDifficultyLevel))
            {
                // The same three-way rule as in TryCycleUsedEncountersBackIn: None accepts all;
                // otherwise the exact type if the pool has it, else Normal or None.
                bool matchesChallengeType = challengeType == CombatEncounterChallengeType.None || (
                    anyEncountersWithMatchingChallengeType? combatEncounter.CombatEncounter.challengeType == challengeType :
                    combatEncounter.CombatEncounter.challengeType == CombatEncounterChallengeType.Normal || combatEncounter.CombatEncounter.challengeType == CombatEncounterChallengeType.None
                );

                // An encounter also needs to be unused and to share at least one connection
                // descriptor with the socket.
                if (matchesChallengeType && 
                    usedEncounters.Contains(combatEncounter.CombatEncounter) == false && 
                    StageGeneratorConnectionDescriptorHelper.AnyConnectionDescriptorsMatch(socket.connectionDescriptors, combatEncounter.CombatEncounter.connectionDescriptors))
                {
                    output.Add(combatEncounter);
                }
            }

            // A tagged socket keeps only encounters sharing at least one tag, using the same
            // matching helper as for descriptors; an untagged socket keeps everything.
            if(socket.tags.Length > 0)
            {
                for (int i = output.Count - 1; i >= 0; i--)
                {
                    CombatEncounter combatEncounter = output[i].CombatEncounter;
                    if (StageGeneratorConnectionDescriptorHelper.AnyConnectionDescriptorsMatch(socket.tags, combatEncounter.tags) == false)
                    {
                        output.RemoveAt(i);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Appends one combat-zone command for each generated encounter, then spawn commands for
        /// the world's entities, in that order. Entities that produce no command are dropped.
        /// </summary>
        public static void GenerateEncounterWorldCommands(GeneratedWorldData generatedWorld, AssetLibrary assetLibrary, List<WorldCommand> results)
        {
            foreach(GeneratedCombatEncounterData combat in generatedWorld.combatEncounterData)
            {
                WorldCommandAddCombatZone zone = new WorldCommandAddCombatZone(
                                                    combat.guid, 
                                                    combat.position, 
                                                    combat.triggerRadius,
                                                    combat.fenceRadius,
                                                    combat.enemyValueWinCondition,
                                                    setEnemyWaves: GenerateEnemyWaves(combat.enemyWaves, assetLibrary),
                                                    combat.stageRecordUpdates,
                                                    combat.playerRecordUpdates.ConvertAll<string>(i => i.Guid),
                                                    combat.playerRecordUpdatesOnLoss.ConvertAll<string>(i => i.Guid),
                                                    combat.interactablesToSpawnOnVictory.ConvertAll<string>(i => i.Guid), 
                                                    combat.lootToSpawnOnVictory != null ? combat.lootToSpawnOnVictory.Guid : string.Empty,
                                                    combat.blightData != null ? combat.blightData.Guid : string.Empty,
                                                    setCombatZoneRingType: combat.combatZoneRingType
                                                );
                
                results.Add(zone);
            }

            // Wave entities are not in this list; they reach the world through the wave commands
            // built by GenerateEnemyWaves.
            foreach (var entity in generatedWorld.entities)
            {
                if (StageGenerator.TryGenerateSpawnEntityWorldCommand(entity, assetLibrary, out WorldCommand worldCommand))
                {
                    results.Add(worldCommand);
                }
            }
        }

        /// <summary>
        /// Each wave becomes its threshold value paired with spawn commands for its units, keeping
        /// the order in which waves were recorded.
        /// </summary>
        private static List<CombatEncounterEnemyWaveGenerated> GenerateEnemyWaves(List<GeneratedCombatEncounterEnemyWaveData> enemyWaves, AssetLibrary assetLibrary)
        {
            List<CombatEncounterEnemyWaveGenerated> enemyWavesOut = new List<CombatEncounterEnemyWaveGenerated>();

            foreach (GeneratedCombatEncounterEnemyWaveData enemyWaveDatum in enemyWaves)
            {
                List<WorldCommandSpawnUnit> enemyWaveCommands = new List<WorldCommandSpawnUnit>();
                foreach(WorldEntity entity in enemyWaveDatum.entities)
                {
                    if (StageGenerator.TryGenerateSpawnEntityWorldCommand(entity, assetLibrary, out WorldCommand worldCommand))
                    {
                        // Commands that aren't unit spawns trigger the assert and are then left
                        // out of the wave.
                        Log.Assert(LogGroups.Gameplay, worldCommand is WorldCommandSpawnUnit, worldCommand.GetType().Name);
                        if (worldCommand is WorldCommandSpawnUnit spawnCommand)
                        { 
                            enemyWaveCommands.Add(spawnCommand);
                        }
                    }
                }

                // Waves whose entities produce no commands still keep their place, with an empty
                // command list.
                enemyWavesOut.Add(new CombatEncounterEnemyWaveGenerated(enemyWaveDatum.enemyValueToSpawnWave, enemyWaveCommands));
            }

            return enemyWavesOut;
        }
    }
}
