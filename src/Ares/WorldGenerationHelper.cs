/*
 * Runs stage-level world generation on top of WorldGenerationDB: it answers questions about the
 * current stage and run type, switches stages, grows the board chunk by chunk, and trims old
 * chunks. ChangeStage either builds a fresh stage (seed, stage details, villain, setup commands,
 * mutators) or clears the previous stage, moves the tier forward and pulls the players to the new
 * spawn. A chunk unlock goes through CreateBridgeIfNecessaryAndUnlockChunk, which picks an exit
 * stitch, unlocks a bridge and then the chunk through UnlockChunk, and calls PruneChunks. All of
 * these share state through WorldGenerationDB: its RNG, the last unlocked standard chunk, the
 * layer counters and the pending chunk choices.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.Ares.WorldHandle;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Every member is static and many are extension methods on WorldGenerationDB.IReadonly or
    /// WorldState.IReadonly, so callers can write worldGenerationDbRo.IsCurrentWorldHub() as well
    /// as the static form.
    /// </summary>
    public static class WorldGenerationHelper
    {
        /// <summary>
        /// Gap in world units between a chunk and the next non-bridge chunk. A bridge sits at half
        /// of it, 10 / 2 = 5 units past the exit stitch, which puts it midway in the gap. The
        /// halving is integer division done before the cast to Fix, so an odd value would lose its
        /// remainder.
        /// </summary>
        private const int paddingBetweenChunks = 10;

        /// <summary>
        /// The hub is known only by comparing the stored stage guid with this fixed literal. The
        /// hub check gates IsSinglePlayerRun, CanShowRunStartScreen,
        /// IsTrueBossAllowedForCurrentRunType, ShouldMoveToNarrativeStage and villain randomization
        /// in ChangeStage.
        /// </summary>
        public static bool IsCurrentWorldHub(this WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            return worldGenerationDbRo.GetStageGuid() == "r3xJS9yy";
        }

        /// <summary>
        /// True when the stored stage guid equals the guid of the first-run stage held in
        /// GlobalGameData. ShouldUseFirstRunMutators, ChangeStage and the true boss checks all
        /// exclude this stage.
        /// </summary>
        public static bool IsCurrentWorldIntroStage(this WorldGenerationDB.IReadonly worldGenerationDbRo, GlobalGameData globalGameData)
        {
            return worldGenerationDbRo.GetStageGuid() == globalGameData.GetWorldGenFirstRunStage().Guid;
        }
        
        /// <summary>
        /// Picks which run configuration governs the run. The ranked flag is checked first, so a
        /// run flagged both ranked and daily challenge gets the ranked configuration. GetRunType
        /// uses the same order. Tier scaling, book lists, villain lists and interstitial stages all
        /// come from the returned object.
        /// </summary>
        public static RunConfigurationData CurrentRunConfigurationData(this WorldGenerationDB.IReadonly worldGenerationDbRo, GlobalGameData globalGameData)
        {
            bool isRankedRun = worldGenerationDbRo.GetIsRankedRun();
            bool isDailyChallenge = worldGenerationDbRo.GetIsDailyChallenge();

            if (isRankedRun)
                return globalGameData.GetRankedRunConfigurationData();
            if (isDailyChallenge)
                return globalGameData.GetDailyChallengeRunConfigurationData();
            return globalGameData.GetStandardRunConfigurationData();
        }

        public static bool IsCurrentStageInterstitial(this WorldGenerationDB.IReadonly worldGenerationDbRo, GlobalGameData globalGameData)
        {
            string stageGuid = worldGenerationDbRo.GetStageGuid();
            // Interstitial status is judged by the configuration for the current run type, so the
            // same stage guid can count as interstitial in one run type and not in another.
            return worldGenerationDbRo.CurrentRunConfigurationData(globalGameData).IsStageInterstitialStage(stageGuid);
        }
        
        public static bool IsCurrentStageVillainEncounter(this WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            string stageGuid = worldGenerationDbRo.GetStageGuid();
            string villainGuid = worldGenerationDbRo.GetVillainGuid();
            // An empty villain guid, meaning no villain has been chosen yet, gives false without
            // touching the asset library. An unknown villain guid also gives false.
            if (!string.IsNullOrEmpty(villainGuid) && assetLibrary.TryGetData(villainGuid, out VillainData foundVillain))
            {
                return stageGuid == foundVillain.Stage.Guid;
            }
            return false;
        }
        
        /// <summary>
        /// Decides whether the next transition should lead to the villain; DetermineNextStage
        /// relies on it. Example: with NumBooksPerRun 3 and InterstitialBeforeVillain set, a book
        /// stage at tier 3 gives false and the interstitial at tier 3 gives true. Without the flag,
        /// any stage at tier 3 gives true.
        /// </summary>
        public static bool IsCurrentStageDirectlyBeforeVillainEncounter(this WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            RunConfigurationData runConfigurationData = worldGenerationDbRo.CurrentRunConfigurationData(globalGameData);
            int currentTier = worldGenerationDbRo.GetCurrentTier();

            if (runConfigurationData.InterstitialBeforeVillain)
            {
                return worldGenerationDbRo.IsCurrentStageInterstitial(globalGameData) && 
                       currentTier == runConfigurationData.NumBooksPerRun;
            }
            else
            {
                return currentTier == runConfigurationData.NumBooksPerRun;
            }
        }
        
        public static bool IsSinglePlayerRun(this WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            // The hub is excluded even when its max player count is 1, so this only reports
            // single-player runs outside the hub.
            return !WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRo) && worldGenerationDbRo.GetMaxPlayerCount() == 1;
        }

        /// <summary>
        /// Turns the stage mutator's TargetDifficultyMultiplier percent into a whole-number factor
        /// of 1 + percent / 100, computed in fixed point. Example: 100 gives 1 + 1 = 2, and 0 gives
        /// 1. A percent that is not a multiple of 100 gives a fractional Fix that ToInt has to
        /// reduce to a whole number.
        /// </summary>
        public static int GetStageTargetDifficultyMultiplier(StageProgressionDefinition stageProgressionDefinition)
        {
            int targetDifficultyMultiplierPercent = stageProgressionDefinition.StageMutatorConfiguration.TargetDifficultyMultiplier;
            return (Fix.One + Fix.Ratio(targetDifficultyMultiplierPercent,100)).ToInt();
        }
        
        /// <summary>
        /// Multiplies the base difficulty for the stored challenge rating by the stage's difficulty
        /// multiplier.
        /// </summary>
        public static int CalculateStageDifficulty(StageProgressionDefinition stageProgressionDefinition, GlobalGameData globalGameData, WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            // The challenge rating read here is the one SetStageDetails stored when the stage was
            // built, and it is never below 1.
            int challengeRating = worldGenerationDbRo.GetStageChallengeRating();
            ChallengeRatingStageDifficultyMap challengeRatingMap = globalGameData.GetChallengeRatingStageDifficultyMap();
            // Example: if the map returns 40 for the stored rating and the mutator percent is 100,
            // the stage difficulty is 40 * 2 = 80.
            return challengeRatingMap.StageDifficultyForChallengeRating(challengeRating) * 
                   GetStageTargetDifficultyMultiplier(stageProgressionDefinition);
        }
        
        public static BiomeType GetCurrentBiomeType(this WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            string stageGuid = worldGenerationDbRo.GetStageGuid();
            if (assetLibrary.TryGetData(stageGuid, out LansaLix.Ares.SharedSOs.WorldGen.Stage stage, false))
            {
                return stage.BiomeType;
            }
            
            // A missing stage is only logged, and the method then returns Forest so callers always
            // get a biome.
            Log.Error(LogGroups.Gameplay, "Could not get biome for stage " + stageGuid);
            
            // Default to something.
            return BiomeType.Forest;
        }
        
        /// <summary>
        /// Switches the world to a new stage. With continueFromPreviousStage false it builds a
        /// stage from scratch: seed, stage details, tier, optional random villain, setup commands
        /// and mutators. With true it removes everything from the previous stage except the
        /// players, may advance the tier, resets the spawn counters, runs the setup commands and
        /// teleports the players to the new spawn. Both paths first queue the stage-changed event
        /// and record the visit, and both finish by updating player records and cosmetic vault
        /// state.
        /// </summary>
        public static void ChangeStage(bool continueFromPreviousStage, string stageGuid, string stageMutatorGuid, int maxPlayerCount, int challengeRating, int seed, int tier, bool isFromVote, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            
            // This RNG is used later for the villain pick and for the setup world commands in both
            // branches.
            RNG rng = worldGenerationDB.GetRNG();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            RunConfigurationData runConfigurationData = worldGenerationDB.CurrentRunConfigurationData(globalGameData);
            
            // The same parameters are used for seed selection on the initial path and for
            // EstablishInitialWorld on both paths.
            StageGenerationParameters generationParameters = new StageGenerationParameters
            {
                stageGuid = stageGuid,
                seed = seed,
                challengeRating = challengeRating
            };
            
            // Handle stage change specific state changes.
            worldStateChanges.Add(new WorldStateChangeStageChanged(stageGuid, isFromVote), skipLogging: false);
            // After the stage-changed event is queued, the used-gameplay-tag list is emptied so
            // the new stage starts its tag bookkeeping fresh. The visit is recorded before any
            // branch runs; GetIthStageBookUsedThisRun later walks this visited list in order.
            worldGenerationDB.ClearUsedGameplayTags();
            worldGenerationDB.AddVisitedStage(stageGuid);
            
            // A chosen mutator is written to two lists: the selected visited list, which
            // GetIthBookMutator indexes, and the current stage mutator list.
            if (!string.IsNullOrEmpty(stageMutatorGuid))
            {
                worldGenerationDB.AddSelectedVisitedStageMutator(stageMutatorGuid);
                Log.Info(LogGroups.Gameplay, "Adding stage mutator: " + stageMutatorGuid);
                worldState.GetWorldGenerationDB().AddStageMutatorsGuid(stageMutatorGuid);
            }

            // Initial path. The tier used for the spawn counters is the one passed in, because the
            // DB tier is only set further down.
            if (!continueFromPreviousStage) // Setup initial stage.
            {
                // Max and min encounter counts for random unit spawns come from the tier's
                // difficulty scaling data. SetStageDetails stores them and zeroes the spawn count.
                CombatEncounterRandomUnitSpawnData encounterSpawnData = runConfigurationData.GetDifficultyScalingDataForTier(tier).EncounterRandomUnitSpawnData;
                int encountersUntilForcedSpawn = encounterSpawnData.MaxCombatEncountersUntilForcedSpawn;
                int encountersUntilAllowSpawn = encounterSpawnData.MinCombatEncountersUntilAllowedToSpawn;
                // The final seed is stored before EstablishInitialWorld reads GetRNG, so
                // generation uses the new seed and not the RNG state of an earlier stage.
                int finalSeed = StageGenerator.DetermineRNGSeed(worldGenerationDB, generationParameters);
                worldGenerationDB.SetRNGSeed(finalSeed);
                
                // SetStageMutators replaces the current mutator list with the one the generator
                // produced. ApplyStageMutators applies those same entries after the setup
                // commands.
                GeneratedWorldData generatedWorldData = StageGenerator.EstablishInitialWorld(generationParameters, assetLibrary, worldGenerationDB.GetRNG());
                worldState.GetWorldGenerationDB().SetStageMutators(generatedWorldData.mutators);
                worldGenerationDB.SetCurrentTier(tier);

                // The stage guid stored comes from the generated world data, not from the
                // stageGuid argument.
                SetStageDetails(worldGenerationDB, generatedWorldData.stage.Guid, maxPlayerCount, challengeRating,
                    encountersUntilForcedSpawn, encountersUntilAllowSpawn);
                
                // This must come after SetStageDetails: both checks read the stage guid from the
                // DB, and before that call it would still hold the previous stage.
                if (!IsCurrentWorldHub(worldGenerationDB) && !IsCurrentWorldIntroStage(worldGenerationDB, globalGameData))
                {
                    RunConfigurationData runConfigData = worldGenerationDB.CurrentRunConfigurationData(globalGameData);
                    // TryGetRandomElement fails on an empty villain list, and then no villain is
                    // set. SetVillainForRun also ignores the call if a villain guid is already
                    // stored, so the first choice for the run wins.
                    if (runConfigData.RandomizeVillainAndRunQuest && runConfigData.AvailableVillains.TryGetRandomElement(rng, out VillainData randomVillain, out _))
                        SetVillainForRun(randomVillain.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                
                // The pooled list goes back to its pool when the using block ends. The commands
                // are resolved in the order the generator added them.
                using (GenericPools.GetList(out List<WorldCommand> worldCommands))
                {
                    StageGenerator.GenerateInitialStageSetupWorldCommands(generatedWorldData, rng, assetLibrary, worldCommands);
                    foreach (WorldCommand worldCommand in worldCommands)
                    {
                        worldEngine.ResolveWorldCommand(worldCommand, worldState, worldStateChanges);
                    }
                    
                    // Mutators are applied only after every setup command has been resolved. The
                    // first-run mutator comes last, so it is appended on top of the generated
                    // ones.
                    ApplyStageMutators(generatedWorldData.mutators, worldEngine, worldState, assetLibrary, worldStateChanges);
                    AppendFirstRunStageMutatorIfNecessary(worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
            else // Setup post-boss stage.
            {
                // Post-boss path. Every non-player entity with a board position is removed and all
                // navmeshes are unloaded before anything of the new stage is built.
                CleanupPreviousStage(worldEngine, worldState, assetLibrary, worldStateChanges);

                // Interstitial stages do not advance the tier. Example: at tier 2, entering a book
                // stage moves to tier 3, while entering an interstitial keeps tier 2.
                if (!runConfigurationData.IsStageInterstitialStage(stageGuid))
                {
                    worldGenerationDB.IncrementCurrentTier();
                }
                
                // Reset database values.
                worldGenerationDB.SetLastUnlockedChunk(EntityHandle.InvalidEntity);
                // The last unlocked chunk was just set invalid, so the chunk-choice lock and
                // unlock helpers do nothing until the new stage unlocks a standard chunk. The tier
                // is read after the possible increment, so the spawn counters follow the new tier.
                int currentTier = worldGenerationDB.GetCurrentTier();
                CombatEncounterRandomUnitSpawnData encounterSpawnData = runConfigurationData.GetDifficultyScalingDataForTier(currentTier).EncounterRandomUnitSpawnData;
                int encountersUntilForcedSpawn = encounterSpawnData.MaxCombatEncountersUntilForcedSpawn;
                worldGenerationDB.SetEncounterCountUntilForcedRandomUnitSpawn(encountersUntilForcedSpawn);
                int encountersUntilAllowSpawn = encounterSpawnData.MinCombatEncountersUntilAllowedToSpawn;
                worldGenerationDB.SetEncounterCountUntilAllowRandomUnitSpawn(encountersUntilAllowSpawn);
                // Same reset that SetStageDetails does on the initial path. Max player count and
                // challenge rating are left as they were on this path.
                worldGenerationDB.SetCurrentRandomUnitSpawnCount(0);
                
                // Setup world.
                GeneratedWorldData generatedWorldData = StageGenerator.EstablishInitialWorld(generationParameters, assetLibrary, worldGenerationDB.GetRNG());
                
                // No new seed is chosen on this path, so generation continues the existing RNG
                // sequence. The stage guid is stored only after EstablishInitialWorld has run.
                worldGenerationDB.SetStageGuid(stageGuid);

                using (GenericPools.GetList(out List<WorldCommand> worldCommands))
                {
                    StageGenerator.GenerateInitialStageSetupWorldCommands(generatedWorldData, rng, assetLibrary, worldCommands);
                    foreach (WorldCommand worldCommand in worldCommands)
                    {
                        worldEngine.ResolveWorldCommand(worldCommand, worldState, worldStateChanges);
                    }

                    // Players are moved after the setup commands have resolved, to whatever spawn
                    // position the DB holds at that point.
                    PullPlayersToNewSpawnPosition(worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    // Some quest objectives are completed on stage change or on entering a new stage.
                    // Reset those that were incomplete at the end of the previous stage. We keep track of per-stage
                    // progress on previous stages to handle cases where an objective was completed at the top of the screen.
                    // E.g. A player last interacts with a mimic at the end of beast fight stage and then stairwell into Stormsoot Storage.
                    // The 'Staff' quest objective is updated to complete, but the player is visible in a top-rack chunk.
                    // Whenever they reveal the chunk, their progress for one of the two stairwell gameplay tags will reset, which
                    // would completely reset the objective. This prevents that from happening.
                    QuestHelper.ClearIncompleteQuestProgressWithLifetimeAllPlayers(QuestSubObjectiveProgressLifetime.Stage, worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    // Does nothing for an empty or unknown mutator guid.
                    AppendStageMutator(stageMutatorGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    // Re-append first run mutator if this is first run, as the previous stage and its mutators have been cleared.
                    AppendFirstRunStageMutatorIfNecessary(worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            // Update player record variables.
            PlayerRecordHelper.UpdateStageEntryPlayerRecordsForAllPlayersInRun(stageGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // Runs after either branch, once the new stage is in place.
            CosmeticVaultHelper.HandleStageChanged(worldEngine, worldState, assetLibrary, worldStateChanges);

            // Summary log that reads the values back from the DB, so it shows what was actually
            // stored.
            Log.Info(LogGroups.Gameplay, string.Format("Stage changed - Stage {0}:Tier {1}:MaxPlayerCount {2}:Villain {3}", 
                worldGenerationDB.GetStageGuid(), 
                worldGenerationDB.GetCurrentTier(),
                worldGenerationDB.GetMaxPlayerCount(),
                worldGenerationDB.GetVillainGuid()), 
                LogOptions.Summary);
        }
        
        /// <summary>
        /// True only when every condition holds: not a daily challenge, max player count 1, not the
        /// intro stage, exactly one run player found, that handle valid, and that player's record
        /// variable equal to 0. Any other case, including two players found or an invalid handle,
        /// gives false.
        /// </summary>
        public static bool ShouldUseFirstRunMutators(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            if (worldGenerationDbRo.GetIsDailyChallenge())
            {
                return false;
            }
            
            if (worldGenerationDbRo.GetMaxPlayerCount() == 1 && !worldGenerationDbRo.IsCurrentWorldIntroStage(assetLibrary.GetOrLoadGlobalGameData()))
            {
                using (GenericPools.GetList(out List<EntityHandle> playerHandles))
                {
                    PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playerHandles);
                    if (playerHandles.Count == 1)
                    {
                        var player = playerHandles[0];
                        if (player.IsValid)
                        {
                            // The record variable guid is a fixed literal; its value for the only
                            // player decides the result.
                            var playerVariable = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(player, "19qMMUtK", worldEngineRo, worldStateRo, assetLibrary);
                            return (playerVariable.GetInt() == 0);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlocks the next chunk with no player vote. It reseeds the world generation context,
        /// picks a random gameplay tag allowed at the next layer, lets StageGenerator create a
        /// pending chunk choice for it, then unlocks the first pending choice from the last
        /// unlocked chunk. Example: if the last unlocked chunk is at relative layer 2, tags are
        /// gathered for layer 3. It returns early when the stage is unknown, when no tags are
        /// possible, or when no pending choice was created.
        /// </summary>
        public static void AdvanceToNextChunkAutomatically(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) 
        {
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            RNG rng = worldGenerationDB.GetRNG();
            assetLibrary.GetOrLoadGlobalGameData();
            
            // Reseeding before any roll ties the tag and chunk picks below to the state the reseed
            // sets up, not to rolls made earlier.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.WorldGeneration, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);
            
            string stageGuid = worldGenerationDB.GetStageGuid();

            EntityHandle lastUnlockedChunk = worldGenerationDB.GetLastUnlockedChunk();
            int incomingChunkLayer = worldGenerationDB.GetChunkLayerRelativeToStageStart(lastUnlockedChunk) + 1;
            
            if (!assetLibrary.TryGetData(stageGuid, out LansaLix.Ares.SharedSOs.WorldGen.Stage stage))
            {
                return;
            }

            // Pooled scratch lists. usedRewardCombos holds inner pooled lists. Using blocks
            // dispose in reverse order, so the ScopedFinally runs first and releases each inner
            // list while the outer list still holds them, and only then is the outer list
            // released.
            using (GenericPools.GetList(out List<String> possibleGameplayTagsToUse))
            using (GenericPools.GetList(out List<String> gameplayTagsRolledTemp)) // Shallow List needed as Deep List in PossibleGameplayTags to avoid Chunk repeat
            using (GenericPools.GetList(out List<LansaLix.Ares.SharedSOs.WorldGen.Chunk> chunksRolledTemp))
            using (GenericPools.GetList(out List<List<String>> usedRewardCombos))
            using (ScopedFinally.Create(() =>
            {
                foreach (List<String> usedRewardCombo in usedRewardCombos)
                {
                    GenericPools.Release(usedRewardCombo);
                }
            }))
            {
                // Tags rolled so far go into gameplayTagsRolledTemp and the candidates for this
                // layer into possibleGameplayTagsToUse.
                StageGenerator.GetPossibleGameplayTags(WorldGenerationHelper.CurrentCommandSet(worldGenerationDB, assetLibrary), worldGenerationDB, incomingChunkLayer, 0, true, gameplayTagsRolledTemp, possibleGameplayTagsToUse);
                if (possibleGameplayTagsToUse.Count < 1)
                {
                    return;
                }
                // Exactly one tag is used, even when several were possible.
                String chosenGameplayTag = possibleGameplayTagsToUse.RandomElement(rng, out int _);
                // The out chunk and the bool result are not read. The code reads the pending chunk
                // choice list in the DB instead.
                StageGenerator.TryPickPendingChunkForGameplayTag(stage, chosenGameplayTag, incomingChunkLayer, worldEngine, worldState, assetLibrary, chunksRolledTemp, usedRewardCombos, out LansaLix.Ares.SharedSOs.WorldGen.Chunk result);
                
                // Only the first pending choice is used. The list is cleared after the unlock,
                // which also drops any other entries.
                if (worldGenerationDB.GetPendingChunkChoices().Count == 0) return;
                PendingChunkChoice.IReadonly chunkChoice = worldGenerationDB.GetPendingChunkChoices()[0];

                // The last unlocked chunk is the incoming chunk, so the new chunk attaches to one
                // of its exit stitches when a compatible one exists.
                WorldGenerationHelper.CreateBridgeIfNecessaryAndUnlockChunk(chunkChoice.GetGameplayTag(), chunkChoice.GetChunkGuid(), chunkChoice.GetCombatRewardInteractables(),
                    lastUnlockedChunk, worldEngine, worldState, assetLibrary, worldStateChanges);
                // Clearing comes after the unlock, because UnlockChunk binds interactables to the
                // pending choices while they are still listed.
                worldGenerationDB.ClearPendingChunkChoices();
            }
        }

        /// <summary>
        /// Unlocks chunkGuid next to incomingChunkHandle. When the incoming chunk is valid and a
        /// compatible exit stitch is found, it despawns the current loot, unlocks a bridge and then
        /// the chunk on that same stitch, and prunes old chunks. Otherwise it unlocks the chunk
        /// with no stitch, which places it at the origin. Either way it then handles the art
        /// evaluation stage, logs, and fires OnChunkUnlocked status effect procs on every friendly
        /// unit.
        /// </summary>
        public static void CreateBridgeIfNecessaryAndUnlockChunk(string gameplayTag, string chunkGuid, IEnumerable<String> combatRewardInteractables, EntityHandle incomingChunkHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            RNG rng = worldGenerationDB.GetRNG();

            string stageGuid = worldGenerationDB.GetStageGuid();
            // The result is not checked; stage is only used by DetermineBridgeGuid on the bridge
            // path.
            assetLibrary.TryGetData(stageGuid, out LansaLix.Ares.SharedSOs.WorldGen.Stage stage);

            // Find a valid exit stitch on incoming chunk and chunk being unlocked.
            // If a valid exit stitch can be found, unlock the bridge chunk before unlocking the chunk being unlocked.
            // Otherwise, just unlock the chunk being unlocked.
            // We expect a valid exit stitch to always be found to prevent a dead end condition. If this does happen, we fall back to regular unlocking.
            // This should also be impossible if stage editors are used appropriately with zero area out-bound stitches.
            if (incomingChunkHandle.IsValid &&
                scriptableObjectDbRo.TryGetGuid(incomingChunkHandle, out var incomingChunkGuid) &&
                assetLibrary.TryGetData(incomingChunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk incomingChunk) &&
                WorldGenerationHelper.PickValidExitStitch(incomingChunkHandle, chunkGuid, scriptableObjectDbRo, assetLibrary, rng, out ChunkStitch incomingChunkValidExitStitch))
            {
                // The bridge and the chunk are placed from this one stitch.
                // DetermineFinalChunkPosition puts the bridge at half the padding and the chunk at
                // the full padding beyond the stitch.
                ChunkStitch.ChunkStitchDirection incomingStitchDirection = incomingChunkValidExitStitch.direction;
                
                // Since this the result of the advance button, the loot on the entrance of the chunk should despawn
                WorldGenerationHelper.DespawnExistingLoot(worldEngine, worldState, assetLibrary, worldStateChanges);

                // Generate bridge chunk.
                String bridgeGuid = DetermineBridgeGuid(stage, incomingStitchDirection);
                
                // A bridge gets an empty gameplay tag and no combat rewards. Bridges do not become
                // the last unlocked chunk, so the second call below still sees the same previous
                // chunk as the incumbent.
                WorldGenerationHelper.UnlockChunk(string.Empty, bridgeGuid, Array.Empty<String>(), incomingChunkHandle, incomingChunkValidExitStitch,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
                
                // Generate chunk being unlocked.
                
                WorldGenerationHelper.UnlockChunk(gameplayTag, chunkGuid, combatRewardInteractables, incomingChunkHandle, incomingChunkValidExitStitch,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
                
                // Pruning runs only on the bridge path, after both the bridge and the chunk exist,
                // so the newest chunks count toward the standard chunks PruneChunks keeps.
                WorldGenerationHelper.PruneChunks(worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            else
            {
                // With a null stitch the chunk lands at the origin, and EstablishChunkConnections
                // records no link. For the first chunk of a stage, where the incoming handle is
                // invalid, this is the normal path.
                WorldGenerationHelper.UnlockChunk(gameplayTag, chunkGuid, combatRewardInteractables, incomingChunkHandle, null,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            // Does nothing outside art evaluation stages.
            WorldGenerationHelper.UnlockAllBridgesForDebugStageIfNecessary(worldEngine, worldState, assetLibrary, worldStateChanges);
            
            Log.Info(LogGroups.Gameflow, "Unlock chunk - Tag " + gameplayTag + ":Chunk " + chunkGuid, LogOptions.Summary);

            // Procs fire only when the unlocked chunk's data resolves, which matches UnlockChunk
            // bailing out on unknown chunk data. The chunk asset is passed in the proc context.
            if (assetLibrary.TryGetData(chunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk chunkPlusStatus))
            {
                // Every unit on the friendly team gets the proc, not only players found through
                // player records.
                var allPlayerHandles = unitCombatDbRo.GetUnitsOnTeam(Team.Friendly);
                foreach (var playerHandle in allPlayerHandles)
                {
                    CombatEngineHelper.ProcAllStatusEffects(
                                    playerHandle,
                                    playerHandle,
                                    ProcType.OnChunkUnlocked,
                                    0,
                                    null,
                                    FixVec2.Zero,
                                    FixVec2.Zero,
                                    null,
                                    null,
                                    chunkPlusStatus,
                                    null,
                                    true,
                                    worldEngine,
                                    worldState,
                                    assetLibrary,
                                    worldStateChanges,
                                    null);
                }
            }
        }

        /// <summary>
        /// On art evaluation stages only, unlocks a bridge on every stitch of the last unlocked
        /// chunk so all directions can be viewed. Unlike PickValidExitStitch, this includes South
        /// and West stitches and picks nothing at random.
        /// </summary>
        private static void UnlockAllBridgesForDebugStageIfNecessary(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            
            string stageGuid = worldGenerationDB.GetStageGuid();
            if (!(assetLibrary.TryGetData(stageGuid, out LansaLix.Ares.SharedSOs.WorldGen.Stage stage) && stage.IsArtEvaluationStage))
            {
                return;
            }

            EntityHandle lastUnlockedChunk = worldGenerationDB.GetLastUnlockedChunk();
            // Nothing happens when the last unlocked chunk is invalid or its data cannot be
            // resolved.
            if (!(scriptableObjectDbRo.TryGetGuid(lastUnlockedChunk, out var chunkGuid) &&
                  assetLibrary.TryGetData(chunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk chunk)))
            {
                return;
            }

            foreach (ChunkStitch chunkStitch in chunk.stitches)
            {
                ChunkStitch.ChunkStitchDirection incomingStitchDirection = chunkStitch.direction;

                // Generate bridge chunk.
                String bridgeGuid = DetermineBridgeGuid(stage, incomingStitchDirection);

                // Every bridge uses the last unlocked chunk as its incoming chunk, so each one is
                // placed half the padding beyond its own stitch.
                WorldGenerationHelper.UnlockChunk(string.Empty, bridgeGuid, Array.Empty<String>(), lastUnlockedChunk, chunkStitch,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
            }

        }

        /// <summary>
        /// Only two exit directions are considered: North on the incoming chunk paired with South
        /// on the target, and East paired with West. So chunks grow only upward or rightward. For
        /// each direction that fits, one stitch of that direction is picked at random from the
        /// incoming chunk, and then one candidate is picked at random. Example: incoming has North
        /// and East stitches and the target has only West, so the East stitch is the only
        /// candidate. It returns false with a null result when no pair fits or any lookup fails.
        /// </summary>
        private static bool PickValidExitStitch(EntityHandle incomingChunk, String chunkGuid, ScriptableObjectDB.IReadonly scriptableObjectDbRo, AssetLibrary assetLibrary, RNG rng, out ChunkStitch result)
        {
            if (scriptableObjectDbRo.TryGetGuid(incomingChunk, out var incomingChunkGuid) &&
                assetLibrary.TryGetData(incomingChunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk incomingChunkData) &&
                assetLibrary.TryGetData(chunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk chunk))
            {
                using (GenericPools.GetList(out List<ChunkStitch> compatibleExitStitches))
                {
                    // North is checked before East, so candidates enter the list in that order
                    // before the final random pick.
                    if (StitchExistsForDirection(incomingChunkData, ChunkStitch.ChunkStitchDirection.North) &&
                        StitchExistsForDirection(chunk, ChunkStitch.ChunkStitchDirection.South))
                    {
                        compatibleExitStitches.Add(RandomChunkStitchForDirection(incomingChunkData, ChunkStitch.ChunkStitchDirection.North, rng));
                    }

                    if (StitchExistsForDirection(incomingChunkData, ChunkStitch.ChunkStitchDirection.East) &&
                        StitchExistsForDirection(chunk, ChunkStitch.ChunkStitchDirection.West))
                    {
                        compatibleExitStitches.Add(RandomChunkStitchForDirection(incomingChunkData, ChunkStitch.ChunkStitchDirection.East, rng));
                    }

                    if (compatibleExitStitches.Count != 0)
                    {
                        result = compatibleExitStitches.RandomElement(rng, out _);
                        return true;
                    }

                    result = null;
                    return false;
                }
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// A command set defined on the stage takes precedence. Otherwise the set comes from the
        /// run configuration's scaling data for the current tier.
        /// </summary>
        public static LansaLix.Ares.SharedSOs.WorldGen.StageCommandSet CurrentCommandSet(WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            // explicitly defined in stage
            string stageGuid = worldGenerationDbRo.GetStageGuid();
            if (assetLibrary.TryGetData(stageGuid, out LansaLix.Ares.SharedSOs.WorldGen.Stage foundStage) && foundStage.StageCommandSet != null)
            {
                return foundStage.StageCommandSet;
            }
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            // explicitly defined in run configuration
            return worldGenerationDbRo.CurrentRunConfigurationData(assetLibrary.GetOrLoadGlobalGameData()).GetDifficultyScalingDataForTier(currentTier).StageCommandSet;
        }

        /// <summary>
        /// Unlocks the stage's post-boss chunk once the current chunk sits one layer past the last
        /// tag choice. Example: with 3 tag choices in the command set, it triggers at relative
        /// layer 3 + 1 = 4. The unlock goes through a world command rather than UnlockChunk
        /// directly. Nothing happens when the stage is unknown or has no post-boss chunk.
        /// </summary>
        public static void SpawnPostBossChunkIfNecessary(WorldGenerationDB.IReadonly worldGenerationDbRo, EntityHandle currentChunk, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            int currentLayer = worldGenerationDbRo.GetChunkLayerRelativeToStageStart(currentChunk);
            string stageGuid = worldGenerationDbRo.GetStageGuid();
            LansaLix.Ares.SharedSOs.WorldGen.StageCommandSet commandSet = WorldGenerationHelper.CurrentCommandSet(worldGenerationDbRo, assetLibrary);

            if (assetLibrary.TryGetData(stageGuid, out LansaLix.Ares.SharedSOs.WorldGen.Stage stage) && currentLayer == commandSet.TagChoices.Count + 1 && stage.PostBossChunk != null)
            {
                WorldCommandUnlockChunk command = new WorldCommandUnlockChunk(stage.PostBossChunk.Guid);
                worldEngine.ResolveWorldCommand(command, worldState, worldStateChanges);
            }
        }
        
        /// <summary>
        /// East and West use the EW bridge. North, South and any other value use the NS bridge.
        /// </summary>
        private static string DetermineBridgeGuid(LansaLix.Ares.SharedSOs.WorldGen.Stage stage, ChunkStitch.ChunkStitchDirection direction)
        {
            if (direction == ChunkStitch.ChunkStitchDirection.East || direction == ChunkStitch.ChunkStitchDirection.West)
            {
                return stage.BridgeEWChunk.Guid;
            }
            else
            {
                return stage.BridgeNSChunk.Guid;
            }
        }
        
        /// <summary>
        /// Builds one chunk or bridge on the board. In order: it reseeds both RNG contexts,
        /// restarts the interactable local-id counter, and locks the choice interactables of the
        /// previous last unlocked chunk. Then it creates and registers the chunk entity, positions
        /// it, loads its navmesh, sets tag and layers, and generates its contents and encounters.
        /// For standard chunks it also advances the last unlocked chunk and the absolute layer.
        /// Finally it binds pending chunk choices, records the connection and opens the new chunk's
        /// choice interactables.
        /// </summary>
        private static void UnlockChunk(String gameplayTag, string chunkGuid, IEnumerable<String> combatRewardInteractables, EntityHandle incomingChunkHandle, ChunkStitch exitStitch,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Convenience References.
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            RNG worldGenerationRng = worldState.GetWorldGenerationDB().GetRNG();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            ScriptableObjectDB scriptableObjectDB = worldState.GetScriptableObjectDB();
            EntityDB entityDB = worldState.GetEntityDB();
            WorldStateNavigation worldStateNavigation = worldEngine.GetNavigation();
            InteractableDB interactableDB = worldState.GetInteractableDB();
            
            // Both contexts are reseeded at the start of every unlock, bridges included, before
            // any roll below.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.WorldGeneration, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);
            // Local identifiers on interactables restart for each chunk.
            interactableDB.ClearChunkLocalIdentifierCounter();

            // Convenience Data References.
            assetLibrary.TryGetData(worldGenerationDB.GetStageGuid(),           out LansaLix.Ares.SharedSOs.WorldGen.Stage    stageData);
            
            // All Given-type chunks have their interactables locked at the moment they are unlocked, since this presents no conflict with the below SingleSelect-type stuffs.
            WorldGenerationHelper.LockChunkChoiceInteractables(worldState, assetLibrary, worldStateChanges);
            
            // Create our chunk. Nothing that's temporary and has not yet been interacted with should not be placed on or verified in this chunk until after its spawned below.
            if (!assetLibrary.TryGetData(chunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk chunkData))
            {
                // Returning here leaves the reseed and the lock of the previous chunk's choices in
                // place, but no chunk entity is created.
                return;
            }

            // Create Stage Chunk
            EntityHandle chunkHandle = entityDB.AddEntity(EntityType.StageChunk);
            // The chunk entity must be registered in the world generation, scriptable object and
            // board DBs before positioning, since later steps look it up in each of them.
            worldGenerationDB.RegisterEntity(chunkHandle);
            scriptableObjectDB.RegisterEntity(chunkHandle);
            scriptableObjectDB.SetGuid(chunkHandle, chunkData.Guid);
            worldBoardDB.RegisterEntity(chunkHandle);

            // Determine position
            FixVec2 chunkPosition = DetermineFinalChunkPosition(chunkHandle, chunkData.Guid, incomingChunkHandle, exitStitch, worldBoardDB, worldGenerationDB, scriptableObjectDB, worldGenerationRng, assetLibrary);
            // The position comes from the incoming chunk and exit stitch. The first chunk, with an
            // invalid incoming handle, is placed at the origin.
            worldBoardDB.SetEntityPosition(chunkHandle, chunkPosition);
            
            // Create Navigation Instance
            FixVec2 createNavPosition = worldBoardDB.GetEntityPosition(chunkHandle);
            // The navmesh is loaded at the chunk's board position lifted to 3D, then enabled right
            // after the chunk is marked unlocked.
            worldStateNavigation.LoadNavMeshAsset(chunkData.Guid, chunkHandle, createNavPosition.ToFixVec3(), false);
            worldGenerationDB.SetChunkIsUnlocked(chunkHandle, true);
            worldStateNavigation.EnableNavMeshInstance(chunkHandle, true);

            // Bridges store the empty tag passed by their callers.
            worldGenerationDB.SetChunkGameplayTag(chunkHandle, gameplayTag);
            
            worldGenerationDB.AddUsedChunk(chunkData.Guid);
            // The absolute layer counter advances only for standard chunks. Example: with the
            // counter at 4, a bridge gets 4, the standard chunk unlocked after it also gets 4, and
            // the counter then becomes 5.
            worldGenerationDB.SetChunkLayerAbsolute(chunkHandle, worldGenerationDB.GetAbsoluteLayerCounter());
            
            // Update chunk walk db relative to last visited chunk.
            if (incomingChunkHandle.IsValid)
            {
                // A bridge and its chunk share the same incoming handle, so both get the incoming
                // layer + 1.
                int incomingChunkLayer = worldGenerationDB.GetChunkLayerRelativeToStageStart(incomingChunkHandle);
                worldGenerationDB.SetChunkLayerRelativeToStageStart(chunkHandle, incomingChunkLayer + 1);
            }
            else
            {
                // First chunk.
                worldGenerationDB.SetChunkLayerRelativeToStageStart(chunkHandle, 0);
                // Only the first chunk of a stage, with no incoming chunk, gets relative layer 0
                // and resets the encounters-completed count.
                worldGenerationDB.ResetNumEncountersCompletedThisStage();
            }

            // Contents are generated after the navmesh is enabled, and the navigation object is
            // passed in along with the chunk handle.
            GeneratedWorldData generatedWorldData = StageGenerator.GenerateChunkContents(worldEngine, worldState, assetLibrary, stageData, chunkHandle, worldGenerationRng, worldStateNavigation);
            List<WorldCommand> worldCommands = new List<WorldCommand>();
            StageGeneratorEncounterHelper.GenerateEncounterWorldCommands(generatedWorldData, assetLibrary, worldCommands);
            foreach (WorldCommand worldCommand in worldCommands)
            {
                worldEngine.ResolveWorldCommand(worldCommand, worldState, worldStateChanges);
            }
            
            // The used socket contents and encounters from this generation are written into the
            // DB, with socket contents converted to UsedSocketContent first.
            worldGenerationDB.SetUsedSocketContents(ConvertSocketContentConnectionDescriptorPairList(generatedWorldData.usedSocketContents));
            worldGenerationDB.SetUsedEncounters(generatedWorldData.usedEncounters);

            // Only standard chunks become the last unlocked chunk. Bridges and other types, such
            // as the Lighting chunk that PruneChunks expects first, leave it unchanged.
            if (chunkData.chunkType == ChunkType.Standard)
            {
                worldGenerationDB.SetLastUnlockedChunk(chunkHandle);
                
                // Update the layer counter
                worldGenerationDB.IncrementAbsoluteLayerCounter();
            }
            
            // Add to player records
            if (chunkData.playerRecordUpdatesOnUnlock != null)
            {
                // Each listed record variable is added for all players in the run when the chunk
                // is unlocked.
                foreach (PlayerRecordVariableData playerRecordVariableData in chunkData.playerRecordUpdatesOnUnlock)
                {
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun(playerRecordVariableData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            // Combat rewards are moved into combat zones only for standard chunks, so the empty
            // reward list passed with bridges has no effect here.
            if (chunkData.chunkType == ChunkType.Standard)
            {
                // Set level of current combat encounter, or migrate combat rewards from Pending Chunk Choice to Combat Zone, which is done in some instances
                WorldGenerationHelper.MigrateCombatRewardsFromPendingChunkChoiceToCombatZone(chunkHandle, combatRewardInteractables, worldState, assetLibrary);
            }
            
            // Bind pending chunk choices to interactables.
            WorldGenerationHelper.BindPendingChunkChoicesToInteractables(chunkHandle, worldState, assetLibrary);
            
            // Establish chunk connections.
            EstablishChunkConnections(chunkData, incomingChunkHandle, chunkHandle, exitStitch, worldGenerationDB);
            
            // Unlock chunk choice exits
            WorldGenerationHelper.UnlockChunkChoiceInteractablesIfNecessary(worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // Runs for every unlock, bridges included.
            DailyChallengeHelper.SetupDailyChallengeXpBoostIfNecessary(worldEngine, worldState, assetLibrary, worldStateChanges);

            // Send event regardless to allow lighting changes for both Bridge and Chunk unlock
            worldStateChanges.Add(new WorldStateChangeStageChunkUnlocked());
        }

        /// @notes
        ///   As Combat Rewards are an in-fight system designed for infinite-loop territory, it doesn't make sense to store them as
        ///   unidirectional entities like Encounters to fill a space prior to its reveal. Instead, we spawn them when combat begins
        ///   regardless of if the chunk has been loaded or not. This means, unlike encounters and all other ChunkContent type stuff,
        ///   they need to not only be generated for, but also migrated to, their hosting Combat Zone.
        private static void MigrateCombatRewardsFromPendingChunkChoiceToCombatZone(EntityHandle chunkHandle, IEnumerable<String> combatRewardInteractables, WorldState worldState, AssetLibrary assetLibrary)
        {
            CombatZoneDB combatZoneDB = worldState.GetCombatZoneDB();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            WorldGenerationDB.IReadonly worldGenerationDBRo = worldState.GetWorldGenerationDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDBRo = worldState.GetScriptableObjectDBRo();

            // Every combat zone whose position lies inside this chunk receives the full reward
            // list. Example: with two zones in the chunk and rewards A and B, both zones get A and
            // B. Zones elsewhere are untouched.
            foreach (EntityHandle combatZoneHandle in combatZoneDB.GetCombatZones())
            {
                EntityHandle chunkContainingCombatZone = ChunkHelper.ChunkContainingPosition(worldBoardDB.GetEntityPosition(combatZoneHandle), worldGenerationDBRo, worldBoardDB, scriptableObjectDBRo, assetLibrary);
                if (chunkHandle == chunkContainingCombatZone)
                {
                    foreach (String rewardInteractableClass in combatRewardInteractables)
                    {
                        combatZoneDB.AddInteractableToSpawnOnVcitory(combatZoneHandle, rewardInteractableClass);
                    }
                }
            }
        }

        /// <summary>
        /// Binds each chunk-choice interactable on the new chunk to one unbound pending chunk
        /// choice. Each interactable first searches for a choice whose chunk override lists its
        /// class; only if none fits does it search by gameplay tag. The first fitting choice wins.
        /// Since bound choices are skipped, two interactables with the same tag take two different
        /// choices in list order. An interactable with no fitting choice is logged and left
        /// unbound.
        /// </summary>
        private static void BindPendingChunkChoicesToInteractables(EntityHandle chunkHandle, WorldState worldState, AssetLibrary assetLibrary)
        {
            InteractableDB interactableDB = worldState.GetInteractableDB();
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            
            // Make sure interactables are bound to the pending chunk choices.
            // For each interactable on chunk, find a pending chunk choice that it is valid for.
            // Interactable can be valid for an entire gameplay tag or they can be called out by override.
            using (GenericPools.GetList(out List<EntityHandle> interactableHandles))
            {
                ChunkHelper.GetChunkChoiceInteractablesOnChunk(chunkHandle, 
                    worldState.GetWorldGenerationDBRo(),
                    worldState.GetWorldBoardDBRo(),
                    worldState.GetScriptableObjectDBRo(),
                    worldState.GetInteractableDBRo(),
                    assetLibrary,
                    interactableHandles);
                
                foreach (EntityHandle interactableHandle in interactableHandles)
                {
                    bool didFindValidPendingChunkChoice = false;

                    // Always first check for an interactable-specific override.
                    foreach (PendingChunkChoice pendingChunkChoice in worldGenerationDB.GetPendingChunkChoices())
                    {
                        // First pass, overrides only.
                        if (IsPendingChunkChoiceValidForInteractable(interactableHandle, pendingChunkChoice, true, interactableDB, assetLibrary) &&
                            assetLibrary.TryGetData(pendingChunkChoice.GetChunkGuid(), out LansaLix.Ares.SharedSOs.WorldGen.Chunk pendingChunk))
                        {
                            worldGenerationDB.SetInteractableForPendingChunkChoice(pendingChunkChoice.GetChunkGuid(), interactableHandle);
                            didFindValidPendingChunkChoice = true;
                            break;
                        }
                    }
                    
                    // If no override, try gameplay tag.
                    if (!didFindValidPendingChunkChoice)
                    {
                        foreach (PendingChunkChoice pendingChunkChoice in worldGenerationDB.GetPendingChunkChoices())
                        {
                            // Second pass, tag matching allowed.
                            if (IsPendingChunkChoiceValidForInteractable(interactableHandle, pendingChunkChoice, false, interactableDB, assetLibrary) &&
                                    assetLibrary.TryGetData(pendingChunkChoice.GetChunkGuid(), out LansaLix.Ares.SharedSOs.WorldGen.Chunk pendingChunk))
                            {
                                worldGenerationDB.SetInteractableForPendingChunkChoice(pendingChunkChoice.GetChunkGuid(), interactableHandle);
                                didFindValidPendingChunkChoice = true;
                                break;
                            }
                        }
                    }
                    
                    // We 'should' always find a pending chunk choice for an interactable. Something failed if we didn't.
                    if (!didFindValidPendingChunkChoice)
                    {
                        // Logged but not fatal; the interactable stays without a pending choice.
                        Log.Error(LogGroups.Gameplay, string.Format("Could not bind interactable {0} to one of the pending chunk choices.", interactableHandle));
                    }
                }
            }
        }
        
        /// <summary>
        /// A choice already bound to an interactable never matches again, which keeps the binding
        /// one-to-one. If the pending chunk has an override, only an entity class match against the
        /// override can succeed, even when tag matching is allowed, because of the else-if. Without
        /// an override, the tag must equal the interactable's GameplayTagForChunkSelection, and
        /// only when onlyConsiderOverrides is false. Failed lookups give false.
        /// </summary>
        private static bool IsPendingChunkChoiceValidForInteractable(EntityHandle interactableHandle, PendingChunkChoice pendingChunkChoice, bool onlyConsiderOverrides, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary)
        {
            if (pendingChunkChoice.GetInteractableHandle().IsValid)
            {
                // Most PCC's will already be valid.
                // We don't need to consider them for as a context to check if the interactable instance is valid for.
                return false;
            }

            string interactableDataGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            
            if (assetLibrary.TryGetData(interactableDataGuid, out InteractableData foundInteractableData) && 
                assetLibrary.TryGetData(pendingChunkChoice.GetChunkGuid(), out LansaLix.Ares.SharedSOs.WorldGen.Chunk pendingChunkData))
            {
                // Always consider overrides first.
                if (pendingChunkData.socketContentLeadingToChunkOverride != null)
                {
                    // The override's entity class ids are compared with the interactable data
                    // guid.
                    foreach (WorldEntity worldEntity in pendingChunkData.socketContentLeadingToChunkOverride.entities)
                    {
                        if (worldEntity.entityClassId == foundInteractableData.Guid)
                        {
                            return true;
                        }
                    }
                }
                // Check gameplay tag if allowed.
                else if (!onlyConsiderOverrides && pendingChunkChoice.GetGameplayTag() == foundInteractableData.GameplayTagForChunkSelection)
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Records a link from the incoming chunk to the new one in the exit stitch's direction, as
        /// a bridge link or a chunk link depending on the new chunk's type. Nothing is recorded for
        /// the first chunk or when no stitch was chosen.
        /// </summary>
        private static void EstablishChunkConnections(LansaLix.Ares.SharedSOs.WorldGen.Chunk chunk, EntityHandle incomingChunkHandle, EntityHandle chunkHandle, ChunkStitch stitch, WorldGenerationDB worldGenerationDB)
        {
            if (incomingChunkHandle.IsValid)
            {
                if (stitch == null)
                {
                    return;
                }
                
                if (chunk.chunkType == LansaLix.Ares.SharedSOs.WorldGen.ChunkType.Bridge)
                {
                    worldGenerationDB.AddOutgoingBridgeToChunk(incomingChunkHandle, chunkHandle, ChunkStitchDirectionToStageWalkDirection(stitch.direction));
                }
                else
                {
                    worldGenerationDB.AddOutgoingChunkToChunk(incomingChunkHandle, chunkHandle, ChunkStitchDirectionToStageWalkDirection(stitch.direction));
                }
            }
        }
        
        /// <summary>
        /// Marks the choice as made on the last unlocked chunk, queues an unavailable change for
        /// each of its chunk-choice interactables, and ends channeling for all players. It does
        /// nothing when no chunk has been unlocked yet this stage, for example right after
        /// ChangeStage resets the last unlocked chunk. UnlockChunk calls it before creating the new
        /// chunk, so it acts on the previous standard chunk.
        /// </summary>
        public static void LockChunkChoiceInteractables(WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Convenience References.
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDBRo = worldState.GetScriptableObjectDBRo();
            InteractableDB interactableDB = worldState.GetInteractableDB();
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();
            
            // Lock Interactables on incumbent chunk.
            EntityHandle lastUnlockedChunk = worldGenerationDB.GetLastUnlockedChunk();
            if (lastUnlockedChunk.IsInvalid)
            {
                return;
            }
            
            // This flag makes UnlockChunkChoiceInteractablesIfNecessary return early for this
            // chunk from now on.
            worldGenerationDB.SetChunkChoiceMadeOnChunk(lastUnlockedChunk,  true);

            using (GenericPools.GetList(out List<EntityHandle> spawn))
            {
                ChunkHelper.GetChunkChoiceInteractablesOnChunk(lastUnlockedChunk,
                    worldGenerationDB, worldBoardDBRo, scriptableObjectDBRo, interactableDB, assetLibrary, spawn);
                foreach (EntityHandle interactableHandle in spawn)
                {
                    worldStateChanges.Add(new WorldStateChangeChunkChoiceUnavailable(interactableHandle));
                }
                // Called once after all changes are queued, even when the chunk has no choice
                // interactables.
                PlayerVotingHelper.EndChannelingForAllPlayersInRun(worldState, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Opens the chunk-choice interactables on the last unlocked chunk for voting. It does
        /// nothing if there is no such chunk or a choice was already made there. It also waits
        /// while the chunk has an active combat zone, unless the DB reports all chunk choices
        /// unlocked. Each interactable is moved, per player, along its VoteChoiceChunkAvailable
        /// transition when its current state defines one.
        /// </summary>
        public static void UnlockChunkChoiceInteractablesIfNecessary(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Convenience References.
            WorldGenerationDB.IReadonly worldGenerationDBRo = worldState.GetWorldGenerationDBRo();
            WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDBRo = worldState.GetScriptableObjectDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = worldState.GetCombatZoneDBRo();
            InteractableDB interactableDB = worldState.GetInteractableDB();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            
            // End any incomplete player votes, and close chunk choice option.
            EntityHandle lastUnlockedChunk = worldGenerationDBRo.GetLastUnlockedChunk();
            if (lastUnlockedChunk.IsInvalid)
            {
                return;
            }
            if(worldGenerationDBRo.GetChunkChoiceMadeOnChunk(lastUnlockedChunk))
            {
                return;
            }
            
            // Only players found in the run records get interaction state changes; other friendly
            // units are not considered.
            using (GenericPools.GetList(out List<EntityHandle> playerHandles))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playerHandles);

                // Determine if our incoming chunk contains a combat zone or not.
                if (ChunkHelper.NumActiveCombatZonesWithinChunk(lastUnlockedChunk,
                        worldGenerationDBRo, worldBoardDBRo,
                        scriptableObjectDBRo, combatZoneDBRo, assetLibrary) == 0 ||
                    worldGenerationDBRo.GetAllChunkChoicesUnlocked())
                {
                    // Open interactables on incumbent chunk.
                    using (GenericPools.GetList(out List<EntityHandle> unlock))
                    {
                        ChunkHelper.GetChunkChoiceInteractablesOnChunk(lastUnlockedChunk,
                            worldGenerationDBRo, worldBoardDBRo, scriptableObjectDBRo, interactableDB, assetLibrary,
                            unlock);

                        using (GenericPools.GetList(out List<String> optionTags))
                        {
                            foreach (EntityHandle interactableHandle in unlock)
                            {
                                string interactableDataGuid = interactableDB.GetInteractableDataGuid(interactableHandle);
                                if (assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
                                {
                                    // The tag is collected for analytics whether or not any player
                                    // transition happens.
                                    optionTags.Add(interactableData.GameplayTagForChunkSelection);

                                    foreach (EntityHandle playerHandle in playerHandles)
                                    {
                                        // Interaction state is kept per player, so each player's
                                        // current state is looked up and moved on its own. A
                                        // player whose state has no such transition is left as is.
                                        if (InteractableHelper.TryGetCurrentInteractionStateHandle(interactableData, interactableHandle, playerHandle, interactableDB, out var currentInteractionStateHandle) &&
                                            InteractableHelper.TryGetInteractionStateTransition(interactableHandle, InteractionStateTransitionTrigger.VoteChoiceChunkAvailable, currentInteractionStateHandle,
                                                interactableDB, assetLibrary,
                                                out InteractionStateMachine _, out InteractionStateTransition transitionData))
                                        {
                                            // The state is written before the change is queued,
                                            // and the change carries the old and new state handles
                                            // along with an id built from the interactable handle.
                                            InteractableHelper.SetCurrentInteractionStateHandle(interactableData, interactableHandle, playerHandle, transitionData.GetStateHandleTo(), interactableDB);
                                            worldStateChanges.Add(new WorldStateChangeEntityInteractionState(playerHandle, interactableHandle,
                                                  transitionData.GetTransitionHandle(), currentInteractionStateHandle,
                                                  transitionData.GetStateHandleTo(), InteractionStateMachine.SynchronizationMode.InstancedForLocalClient, 
                                                  worldEngine.CreateWscId(typeof(WorldStateChangeEntityInteractionState), interactableHandle.Handle.ToString())));
                                        }
                                    }
                                }
                            }

                            // Sanity check before sending off analytics.
                            if (unlock.Count > 1)
                            {
                                // Sent only when more than one interactable was opened. At most
                                // three options are reported; a fourth tag is dropped, and missing
                                // slots get empty strings. The amount field is the chunk's
                                // relative layer.
                                Analytics.QueuePending(new AnalyticsTracking.AnalyticsEvent.StageChoiceEvent
                                {
                                    isRanked = worldGenerationDBRo.GetIsRankedRun(),
                                    difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenerationDBRo.GetRunDifficultyLevel()),
                                    runType = WorldGenerationHelper.GetRunType(worldGenerationDBRo).ToString(),
                                    stageGuid = worldGenerationDBRo.GetStageGuid(),
                                    option1 = optionTags.Count > 0 ? optionTags[0] : "",
                                    option2 = optionTags.Count > 1 ? optionTags[1] : "",
                                    option3 = optionTags.Count > 2 ? optionTags[2] : "",
                                    amount = worldGenerationDBRo.GetChunkLayerRelativeToStageStart(lastUnlockedChunk)
                                }, worldEngine.AnalyticsIdentity, AnalyticsTracking.AnalyticsEvent.ProducerType.Server);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a new list of UsedSocketContent, one per pair, keeping each socket content's guid
        /// and its connection descriptor.
        /// </summary>
        private static List<UsedSocketContent> ConvertSocketContentConnectionDescriptorPairList(List<LansaLix.Ares.WorldGenRuntime.SocketContentConnectionDescriptorPair> pairList)
        {
            List<UsedSocketContent> usedSocketContentList = new List<UsedSocketContent>();
            
            foreach (var pair in pairList)
            {
                UsedSocketContent newUsedContent = new UsedSocketContent(pair.socketContent.Guid, pair.connectionDescriptor);
                usedSocketContentList.Add(newUsedContent);
            }
            
            return usedSocketContentList;
        }

        /// <summary>
        /// Computes the board position of a new chunk. Example for a standard chunk: incoming at
        /// (100, 0), East exit stitch at local (20, 5), so the stitch is at (120, 5). A random West
        /// stitch on the new chunk at local (0, 8) gives (120, 5) - (0, 8) + (10, 0) = (130, -3),
        /// which puts the new West stitch 10 units right of the exit. A bridge instead goes to
        /// (120, 5) + (5, 0) = (125, 5). An invalid incoming handle gives the origin without
        /// logging; every other failed lookup or a null stitch logs and also gives the origin.
        /// </summary>
        private static FixVec2 DetermineFinalChunkPosition(EntityHandle chunkHandle, string chunkGuid, EntityHandle incomingChunkHandle, ChunkStitch exitStitch, WorldBoardDB.IReadonly worldBoardDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo, RNG rng, AssetLibrary assetLibrary)
        {
            if (incomingChunkHandle.IsInvalid)
            {
                return FixVec2.Zero;
            }

            if (!assetLibrary.TryGetData(chunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk chunk))
            {
                Log.Error(LogGroups.Gameplay, $"Could not get data for chunk {chunkGuid}");
                return FixVec2.Zero;
            }
            
            if (!scriptableObjectDbRo.TryGetGuid(incomingChunkHandle, out string incomingChunkGuid))
            {
                Log.Error(LogGroups.Gameplay, $"Could not get guid for chunk {incomingChunkHandle}");
                return FixVec2.Zero;
            }
            
            if (!assetLibrary.TryGetData(incomingChunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk incomingChunk))
            {
                Log.Error(LogGroups.Gameplay, $"Could not get data for chunk {incomingChunkGuid}");
                return FixVec2.Zero;
            }

            if (exitStitch == null)
            {
                Log.Error(LogGroups.Gameplay, "No valid exit stitch.");
                return FixVec2.Zero;
            }
            
            bool isBridge = chunk.chunkType == LansaLix.Ares.SharedSOs.WorldGen.ChunkType.Bridge;
            
            FixVec2 incomingChunkPosition = worldBoardDbRo.GetEntityPosition(incomingChunkHandle);

            // If bridge, place adjacent to exit stitch.
            FixVec2 exitPosition = FixVec2.Zero;
            // A bridge's position is the exit stitch point pushed half the padding outward; no
            // stitch on the bridge itself is used.
            if (isBridge)
            {
                // Position of exit stitch on incoming chunk.
                FixVec2 incomingChunkExitStitchPosition = exitStitch.position.ToFixVec2() + incomingChunkPosition;
                exitPosition += incomingChunkExitStitchPosition;
                if (exitStitch.direction == ChunkStitch.ChunkStitchDirection.East)
                {
                    // paddingBetweenChunks / 2 is evaluated as an int, giving 5, before the cast
                    // to Fix.
                    exitPosition += new FixVec2(Fix.One, Fix.Zero) * (Fix)(paddingBetweenChunks / 2);
                }
                else if (exitStitch.direction == ChunkStitch.ChunkStitchDirection.West)
                {
                    // Unary minus binds first, so this is -10 / 2 = -5.
                    exitPosition += new FixVec2(Fix.One, Fix.Zero) * (Fix)(-paddingBetweenChunks / 2);
                }
                else if (exitStitch.direction == ChunkStitch.ChunkStitchDirection.North)
                {
                    exitPosition += new FixVec2(Fix.Zero, Fix.One) * (Fix)(paddingBetweenChunks / 2);
                }
                else
                {
                    exitPosition += new FixVec2(Fix.Zero, Fix.One) * (Fix)(-paddingBetweenChunks / 2);
                }
                // A bridge returns here and skips the full-padding offset below.
                return exitPosition;
            }
            
            // The new chunk must have a stitch facing back toward the exit, for example West for
            // an East exit. The pick is random among such stitches.
            ChunkStitch incomingStitch = RandomChunkStitchForDirection(chunk, OppositeDirection(exitStitch.direction), rng);

            FixVec2 matchingStitchPosition = exitStitch.position.ToFixVec2() + incomingChunkPosition;
            // Subtracting the new chunk's local stitch offset makes that stitch line up with the
            // exit stitch before padding is added.
            FixVec2 incomingStitchPosition = -incomingStitch.position.ToFixVec2();

            exitPosition += incomingStitchPosition;
            exitPosition += matchingStitchPosition;

            // Move away by chunk padding.
            if (exitStitch.direction == ChunkStitch.ChunkStitchDirection.East)
            {
                // Full padding along the exit direction: +10 on x for East, -10 on x for West, +10
                // on y for North, -10 on y for South.
                exitPosition += new FixVec2(Fix.One, Fix.Zero) * (Fix)paddingBetweenChunks;
            }
            else if (exitStitch.direction == ChunkStitch.ChunkStitchDirection.West)
            {
                exitPosition += new FixVec2(Fix.One, Fix.Zero) * (Fix)(-paddingBetweenChunks);
            }
            else if (exitStitch.direction == ChunkStitch.ChunkStitchDirection.North)
            {
                exitPosition += new FixVec2(Fix.Zero, Fix.One) * (Fix)paddingBetweenChunks;
            }
            else
            {
                exitPosition += new FixVec2(Fix.Zero, Fix.One) * (Fix)(-paddingBetweenChunks);
            }
            
            return exitPosition;
        }

        /// <summary>
        /// Collects the chunk's North and East stitches and returns one at random. An empty list is
        /// logged before the pick.
        /// </summary>
        private static ChunkStitch RandomExitStitch(LansaLix.Ares.SharedSOs.WorldGen.Chunk chunk, RNG rng)
        {
            using (GenericPools.GetList(out List<ChunkStitch> compatibleExitStitches))
            {
                foreach (ChunkStitch chunkStitch in chunk.stitches)
                {
                    if (chunkStitch.direction == ChunkStitch.ChunkStitchDirection.North ||
                        chunkStitch.direction == ChunkStitch.ChunkStitchDirection.East)
                    {
                        compatibleExitStitches.Add(chunkStitch);
                    }
                }

                if (compatibleExitStitches.Count == 0)
                {
                    Log.Error(LogGroups.Gameplay, "Could not find appropriate exit stitch on chunk " + chunk.name + "-" + chunk.Guid);
                }
                return compatibleExitStitches.RandomElement(rng, out _);
            }
        }
        
        /// <summary>
        /// Linear scan; true as soon as any stitch has the given direction.
        /// </summary>
        private static bool StitchExistsForDirection(LansaLix.Ares.SharedSOs.WorldGen.Chunk chunk, ChunkStitch.ChunkStitchDirection direction)
        {
            foreach (ChunkStitch chunkStitch in chunk.stitches)
            {
                if (chunkStitch.direction == direction)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Picks at random among the chunk's stitches with the given direction. If there are none,
        /// it logs an error and still calls RandomElement on the empty list.
        /// </summary>
        private static ChunkStitch RandomChunkStitchForDirection(LansaLix.Ares.SharedSOs.WorldGen.Chunk chunk, ChunkStitch.ChunkStitchDirection direction, RNG rng)
        {
            using (GenericPools.GetList(out List<ChunkStitch> compatibleExitStitches))
            {
                foreach (ChunkStitch chunkStitch in chunk.stitches)
                {
                    if (chunkStitch.direction == direction)
                    {
                        compatibleExitStitches.Add(chunkStitch);
                    }
                }

                if (compatibleExitStitches.Count == 0)
                {
                    Log.Error(LogGroups.Gameplay, $"Could not find stitch for direction {direction} on chunk {chunk.name}-{chunk.Guid}");
                }
                return compatibleExitStitches.RandomElement(rng, out _);
            }
        }
        
        /// <summary>
        /// Clears the board for a post-boss stage change. Entities without a board entry and player
        /// units are kept. Units and interactables go through their own removal helpers, and
        /// anything else through generic entity removal. All navmeshes are unloaded afterward.
        /// </summary>
        private static void CleanupPreviousStage(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Convenience References.
            EntityDB.IReadonly entityDbRo = worldState.GetEntityDBRo();
            
            using (GenericPools.GetList(out List<EntityHandle> entityHandles, entityDbRo.GetActiveEntities()))
            {
                // Remove everything.
                foreach (EntityHandle entityHandle in entityHandles)
                {
                    // Player units are skipped so they carry over into the next stage.
                    if (worldState.GetWorldBoardDB().GetHasEntity(entityHandle) &&
                        !UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), entityHandle))
                    {
                        EntityType entityType = entityDbRo.GetEntityType(entityHandle);
                        switch (entityType)
                        {
                            case EntityType.Unit:
                                SpawnUnitHelper.RemoveUnit(entityHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                                break;
                            case EntityType.Interactable:
                                InteractableHelper.RemoveInteractable(entityHandle, worldState, worldStateChanges);
                                break;
                            default:
                                EntityDBHelpers.RemoveEntity(worldState, entityHandle);
                                break;
                        }
                    }
                }
                
                // Remove all navs from previous stage.
                worldEngine.GetNavigation().UnloadNavMeshAssetAll();
            }
        }

        /// <summary>
        /// Moves every run player to the DB's spawn position plus a party offset chosen by party
        /// size and the player's index. Example: with 3 players, index 1 gets the offset for (3, 1)
        /// if one is defined, and otherwise the bare spawn point. Each player has its movement
        /// stopped, its goal cleared and a StageChanging movement lock added before the teleport;
        /// the lock is not removed here.
        /// </summary>
        private static void PullPlayersToNewSpawnPosition(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Convenience References.
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            
            FixVec2 newSpawnPosition = worldGenerationDbRo.GetSpawnPosition();
            
            using (GenericPools.GetList(out List<EntityHandle> playerHandles))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDB, playerHandles);
                for (int i = 0; i < playerHandles.Count; i++)
                {
                    var playerHandle = playerHandles[i];
                    FixVec2 unitSpawnPosition = newSpawnPosition;
                    // Without an offset for this size and index, the player lands on the bare
                    // spawn point, so players can overlap.
                    if (globalGameData.PartySpawnPositionsData.TryGetPartyUnitSpawnPositionOffset(playerHandles.Count, i, out FixVec2 partySpawnPositionOffset))
                    {
                        unitSpawnPosition += partySpawnPositionOffset;
                    }

                    worldBoardDB.SetEntityIsMoving(playerHandle, false);
                    worldBoardDB.SetEntityGoalPosition(playerHandle, false, default);
                    unitCombatDB.AddMovementLock(playerHandle, UnitMovementLock.StageChanging);
                    AIMoveHelper.Teleport(playerHandle, unitSpawnPosition, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
        
        /// <summary>
        /// Writes the initial stage details and resets the random unit spawn bookkeeping. A
        /// challenge rating below 1 is raised to 1, so 0 or -3 become 1, which keeps the difficulty
        /// map lookup at rating 1 or above.
        /// </summary>
        private static void SetStageDetails(WorldGenerationDB worldGenerationDb, String stageGuid, int maxPlayerCount, int challengeRating, int encounterCountUntilForcedRandomUnitSpawn, int encounterCountUntilAllowRandomUnitSpawn)
        {
            if (challengeRating < 1)
            {
                challengeRating = 1;
            }
            
            // Set new stage details.
            worldGenerationDb.SetStageGuid(stageGuid);
            worldGenerationDb.SetMaxPlayerCount(maxPlayerCount);
            worldGenerationDb.SetStageChallengeRating(challengeRating);
            worldGenerationDb.SetEncounterCountUntilForcedRandomUnitSpawn(encounterCountUntilForcedRandomUnitSpawn);
            worldGenerationDb.SetEncounterCountUntilAllowRandomUnitSpawn(encounterCountUntilAllowRandomUnitSpawn);
            worldGenerationDb.SetCurrentRandomUnitSpawnCount(0);
        }

        /// <summary>
        /// Applies the already stored stage mutators for a new stage. Unknown guids are skipped.
        /// The guids are not added to the DB here, because ChangeStage already stored them with
        /// SetStageMutators. The flag passed to the helpers and the artifact change is false, where
        /// AppendStageMutator passes true.
        /// </summary>
        private static void ApplyStageMutators(List<string> stageMutators, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            foreach (string stageMutator in stageMutators)
            {
                if (!assetLibrary.TryGetData(stageMutator, out StageMutatorData stageMutatorData))
                    continue;
                
                // Add enemy and status effect changes.
                StatusEffectHelper.ApplyStageMutator(stageMutatorData, false, assetLibrary, worldEngine, worldState, worldStateChanges);
                InventoryDBHelper.ApplyStageMutator(stageMutatorData, false, assetLibrary, worldEngine, worldState, worldStateChanges);
                worldStateChanges.Add(new WorldStateChangeArtifactAdded(stageMutatorData,false));

                Log.Info(LogGroups.Gameplay, "Adding stage mutator: " + stageMutatorData.DebugName);
            }
        }
        
        /// <summary>
        /// Revokes mutators from one unit through the status effect helper first, then the
        /// inventory helper.
        /// </summary>
        public static void RevokeAllMutatorsFromUnit(EntityHandle unitEntHandle, AssetLibrary assetLibrary,WorldEngine worldEngine, WorldState worldState,  WorldStateChanges worldStateChanges)
        {
            StatusEffectHelper.RevokeAllMutatorsFromUnit(unitEntHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
            InventoryDBHelper.RevokeAllMutatorsFromUnit(unitEntHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
        }
        
        /// <summary>
        /// Applies all mutators to one unit through the status effect helper first, then the
        /// inventory helper; the order mirrors RevokeAllMutatorsFromUnit.
        /// </summary>
        public static void ApplyAllMutatorsToUnit(EntityHandle unitEntHandle, AssetLibrary assetLibrary,WorldEngine worldEngine, WorldState worldState,  WorldStateChanges worldStateChanges)
        {
            StatusEffectHelper.ApplyAllMutatorsToUnit(unitEntHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
            InventoryDBHelper.ApplyAllMutatorsToUnit(unitEntHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
        }

        /// <summary>
        /// Forwards straight to AbilityDraftHelper for the one-time mutator effects on a player
        /// unit.
        /// </summary>
        public static void ApplyAllOneTimeMutatorEffectsToPlayerUnit(EntityHandle unitHandle,  WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDraftHelper.ApplyAllMutatorsToPlayerUnit(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Unlike the string overload used by ChangeStage, this also records the mutator as a
        /// selected visited mutator, so GetIthBookMutator can return it.
        /// </summary>
        public static void CheatAppendStageMutator(StageMutatorData stageMutatorData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetWorldGenerationDB().AddSelectedVisitedStageMutator(stageMutatorData.Guid);
            AppendStageMutator(stageMutatorData, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        private static void AppendStageMutator(string newStageMutator, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Empty or unknown guids are ignored without logging.
            if (!string.IsNullOrEmpty(newStageMutator) && assetLibrary.TryGetData(newStageMutator, out StageMutatorData stageMutatorData))
            {
                AppendStageMutator(stageMutatorData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Adds the guid to the stage mutator list, applies the mutator through both helpers with
        /// the flag set to true, and queues an artifact-added change.
        /// </summary>
        private static void AppendStageMutator(StageMutatorData newStageMutatorData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetWorldGenerationDB().AddStageMutatorsGuid(newStageMutatorData.Guid);
            StatusEffectHelper.ApplyStageMutator(newStageMutatorData, true, assetLibrary, worldEngine, worldState, worldStateChanges);
            InventoryDBHelper.ApplyStageMutator(newStageMutatorData, true, assetLibrary, worldEngine, worldState, worldStateChanges);
            worldStateChanges.Add(new WorldStateChangeArtifactAdded(newStageMutatorData, true));

            Log.Info(LogGroups.Gameplay, "Adding stage mutator: " + newStageMutatorData.DebugName);
        }
        
        /// <summary>
        /// Appends the current tier's first-run mutator only when ShouldUseFirstRunMutators holds
        /// and the current stage is not interstitial. Nothing is added when the tier defines no
        /// first-run mutator. ChangeStage calls it on both paths, because the post-boss path has
        /// cleared the previous stage.
        /// </summary>
        private static void AppendFirstRunStageMutatorIfNecessary(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (ShouldUseFirstRunMutators(worldEngine, worldState, assetLibrary) && 
                !worldState.GetWorldGenerationDBRo().IsCurrentStageInterstitial(assetLibrary.GetOrLoadGlobalGameData()))
            {
                int currentTier = worldState.GetWorldGenerationDBRo().GetCurrentTier();
                StageGenerationDifficultyScalingData tierScalingData = worldState.GetWorldGenerationDBRo().CurrentRunConfigurationData(assetLibrary.GetOrLoadGlobalGameData()).GetDifficultyScalingDataForTier(currentTier);
                if (tierScalingData.FirstRunMutator != null)
                {
                    Log.Info(LogGroups.Gameplay, "Adding stage mutator: " + tierScalingData.FirstRunMutator.DebugName);
                    
                    AppendStageMutator(tierScalingData.FirstRunMutator.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// The loot filter comes from the run configuration's scaling data for the current tier, so
        /// it changes only when the tier does.
        /// </summary>
        public static LootFilterData GetLootFilterDataForCurrentStage(WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            return worldGenerationDbRo.CurrentRunConfigurationData(assetLibrary.GetOrLoadGlobalGameData()).GetDifficultyScalingDataForTier(currentTier).LootFilterData;
        }
        
        /// <summary>
        /// Maps each direction to its opposite; any other value maps to North.
        /// </summary>
        private static ChunkStitch.ChunkStitchDirection OppositeDirection(ChunkStitch.ChunkStitchDirection direction)
        {
            switch (direction)
            {
                case ChunkStitch.ChunkStitchDirection.East: return ChunkStitch.ChunkStitchDirection.West;
                case ChunkStitch.ChunkStitchDirection.West: return ChunkStitch.ChunkStitchDirection.East;
                case ChunkStitch.ChunkStitchDirection.North: return ChunkStitch.ChunkStitchDirection.South;
                case ChunkStitch.ChunkStitchDirection.South: return ChunkStitch.ChunkStitchDirection.North;
                default: return ChunkStitch.ChunkStitchDirection.North;
            }
        }

        /// <summary>
        /// One-to-one mapping between the two enums; any other value maps to North.
        /// </summary>
        private static StageWalkDirection ChunkStitchDirectionToStageWalkDirection(ChunkStitch.ChunkStitchDirection direction)
        {
            switch (direction)
            {
                case ChunkStitch.ChunkStitchDirection.East: return StageWalkDirection.East;
                case ChunkStitch.ChunkStitchDirection.West: return StageWalkDirection.West;
                case ChunkStitch.ChunkStitchDirection.North: return StageWalkDirection.North;
                case ChunkStitch.ChunkStitchDirection.South: return StageWalkDirection.South;
                default: return StageWalkDirection.North;
            }
        }
        
        /// <summary>
        /// Chooses where a transition leads, in priority order. First comes the stage set on the
        /// interactable's data, together with the mutator and book whose guids sit in the
        /// interactable's aux slots; an unknown guid gives null. Next, if the current stage is
        /// directly before the villain and the villain guid resolves, the villain's stage with no
        /// mutator or book. Otherwise the current tier's interstitial stage.
        /// </summary>
        public static (LansaLix.Ares.SharedSOs.WorldGen.Stage stageToTransitionTo, StageMutatorData stageMutatorData, StageBookData stageBookData) DetermineNextStage(EntityHandle interactableHandle, InteractableData interactableData, WorldGenerationDB.IReadonly worldGenerationDbRo, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary)
        {
            
            if (interactableData != null && interactableData.StageToTransitionTo != null)
            {
                string stageMutatorGuid = interactableDbRo.GetAuxDataGuid(interactableHandle);                
                StageMutatorData stageMutatorData = assetLibrary.TryGetData(stageMutatorGuid, out StageMutatorData foundstageMutatorData, false) ? foundstageMutatorData : null;
                
                string stageBookGuid = interactableDbRo.GetAux2DataGuid(interactableHandle);                
                StageBookData stageMBookData = assetLibrary.TryGetData(stageBookGuid, out StageBookData foundstageBookData, false) ? foundstageBookData : null;
                
                return (interactableData.StageToTransitionTo, stageMutatorData, stageMBookData);
            }
            
            RunConfigurationData runConfigurationData = worldGenerationDbRo.CurrentRunConfigurationData(assetLibrary.GetOrLoadGlobalGameData());
            string villainGuid = worldGenerationDbRo.GetVillainGuid();
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            // Villain
            if (worldGenerationDbRo.IsCurrentStageDirectlyBeforeVillainEncounter(assetLibrary) && assetLibrary.TryGetData(villainGuid, out VillainData villainData))
            {
                return (villainData.Stage, null, null);
            }
                
            // Interstitial
            return (runConfigurationData.GetDifficultyScalingDataForTier(currentTier).InterstitialStage, null, null);
        }
        
        /// <summary>
        /// The first villain chosen for a run sticks; later calls return without changes while a
        /// guid is stored. Setting it queues a villain-vote-finished change and clears the pending
        /// villain list.
        /// </summary>
        public static void SetVillainForRun(string villainGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            if (!string.IsNullOrEmpty(worldGenerationDb.GetVillainGuid()))
            {
                // If we have already determined our villain, don't do it again.
                return;
            }

            using (GenericPools.GetList(out List<EntityHandle> playerHandles))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playerHandles);
            
                worldGenerationDb.SetVillainGuid(villainGuid);
                worldStateChanges.Add(new WorldStateChangeVillainVoteFinished(villainGuid));
                worldGenerationDb.ClearPendingVillains();
            }
        }

        /// <summary>
        /// True as soon as one interactable whose data has a DailyChallengeClass can be interacted
        /// with in its current state, checked with an invalid player handle. False when none
        /// qualifies or every state check fails.
        /// </summary>
        public static bool AreAnyClassSelectionInteractablesActive(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();
            foreach (EntityHandle potentialClassSelectionHandle in interactableDbRo.GetInteractables())
            {
                string classSelectionGuid = interactableDbRo.GetInteractableDataGuid(potentialClassSelectionHandle);
                if (assetLibrary.TryGetData(classSelectionGuid, out InteractableData potentialClassSelectionInteractable) &&
                    potentialClassSelectionInteractable.DailyChallengeClass != null)
                {
                    if (InteractableHelper.TryGetCanInteractInCurrentState(potentialClassSelectionInteractable, potentialClassSelectionHandle, EntityHandle.InvalidEntity,
                            interactableDbRo, out bool canInteract) && canInteract)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only enemy units get the tier's status effects. Each entry is added with its stack
        /// count, no source unit, and the current turn of the combat zone, or turn 0 when the zone
        /// has no combat state. Friendly units are left unchanged.
        /// </summary>
        public static void ApplyTieredStatusEffectsToNewlySpawnedUnits(EntityHandle unitEntHandle, EntityHandle combatZoneHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();

            RunConfigurationData runConfigurationData = worldGenerationDbRo.CurrentRunConfigurationData(assetLibrary.GetOrLoadGlobalGameData());
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            StageGenerationDifficultyScalingData tierScalingData = runConfigurationData.GetDifficultyScalingDataForTier(currentTier);
            
            int currentCombatTurnNumber = 0;
            if (combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatZoneDbH))
            {
                currentCombatTurnNumber = combatZoneDbH.GetTurnPhaseStateMachineRo().GetCurrentTurn();
            }

            if (unitCombatDbRo.GetTeam(unitEntHandle) == Team.Enemy)
            {
                foreach (var statusEffectStackPair in tierScalingData.StatusEffectsToApplyToEnemies)
                {
                    StatusEffectHelper.AddStatusEffect(
                        EntityHandle.InvalidEntity,
                        unitEntHandle,
                        statusEffectStackPair.Stacks,
                        currentCombatTurnNumber,
                        combatZoneHandle,
                        statusEffectStackPair.StatusEffectData,
                        null,
                        worldEngine,
                        worldState,
                        assetLibrary,
                        worldStateChanges, 
                        true);
                }
            }
        }

        /// <summary>
        /// Never shown in the hub. Elsewhere it is shown only for ranked or daily challenge runs.
        /// </summary>
        public static bool CanShowRunStartScreen(this WorldState.IReadonly worldState)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            if (worldGenerationDbRo.IsCurrentWorldHub())
            {
                return false;
            }
            
            return worldGenerationDbRo.GetIsRankedRun() || worldGenerationDbRo.GetIsDailyChallenge();
        }
        
        /// <summary>
        /// Clears loot before a bridge is built. Currency and health pod loot is offered to each
        /// friendly unit that can see it. Any loot not picked up, including loot with no item id or
        /// of another kind, is removed and a loot-removed change is queued.
        /// </summary>
        private static void DespawnExistingLoot(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            LootDB.IReadonly lootDbRo = worldState.GetLootDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();

            using (GenericPools.GetList(out List<EntityHandle> lootHandles, lootDbRo.GetLootContexts()))
            {
                foreach (EntityHandle lootHandle in lootHandles)
                {
                    bool wasLootPickedUp = false;
                    string lootId = lootDbRo.GetItemDataId(lootHandle, false);
                    if (lootId != null)
                    {
                        bool isCurrencyData = assetLibrary.TryGetData(lootId, out CurrencyData _, false);
                        bool isHealthPodData = assetLibrary.TryGetData(lootId, out HealthPodData _, false);
                        if (isCurrencyData || isHealthPodData)
                        {
                            // Give it to each player if they can see it
                            foreach (var playerHandle in unitCombatDbRo.GetUnitsOnTeam(Team.Friendly))
                            {
                                // The flag keeps the result of the most recent pickup call, so it
                                // reflects the last visible unit that tried.
                                if (LootFilterHelper.ShouldLootBeVisibleToPlayer(playerHandle, lootHandle, worldEngine, worldState, assetLibrary))
                                {
                                    Log.Info(LogGroups.Engine, $"[InteractableSystem] Trigger Loot {lootHandle} picked up by Player {playerHandle}");
                                    // Give to player
                                    wasLootPickedUp = InventoryDBHelper.PickUpLoot(playerHandle, lootHandle, 0, out _, worldEngine,
                                        worldState, assetLibrary, worldStateChanges);
                                }
                            }
                        }
                    }
                    
                    if (!wasLootPickedUp)
                    {
                        EntityDBHelpers.RemoveEntity(worldState, lootHandle);
                        worldStateChanges.Add(new WorldStateChangeLootRemoved(lootHandle));
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes the oldest chunks so that only the three newest standard chunks and what lies
        /// between them remain. Example: with active chunks [Lighting, S1, B2, S3, B4, S5], the
        /// backward scan stops at index 1 (the third standard chunk from the end). S1 and B2 are
        /// pruned, every non-player board entity created from S1 up to but not including S3 is
        /// removed, and [Lighting, S3, B4, S5] are left. Any unexpected layout logs an error and
        /// prunes nothing.
        /// </summary>
        private static void PruneChunks(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EntityDB.IReadonly entityDbRo = worldState.GetEntityDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            WorldStateNavigation navigation = worldEngine.GetNavigation();
            
            // Active stage chunks are expected in ascending handle order, which the assert below
            // checks.
            using (GenericPools.GetList(out List<EntityHandle> chunkHandles, worldGenerationDbRo.GetActiveStageChunks()))
            using (GenericPools.GetList(out List<LansaLix.Ares.SharedSOs.WorldGen.Chunk> chunks))
            {
                EntityHandle prevHandle = EntityHandle.InvalidEntity;
                foreach (EntityHandle chunkHandle in chunkHandles)
                {
                    Log.Assert(LogGroups.Engine, chunkHandle.Handle > prevHandle.Handle);
                    
                    if (scriptableObjectDbRo.TryGetGuid(chunkHandle, out string chunkGuid) && assetLibrary.TryGetData(chunkGuid, out LansaLix.Ares.SharedSOs.WorldGen.Chunk chunkData, false))
                    {
                        chunks.Add(chunkData);
                    }
                    else
                    {
                        Log.Error(LogGroups.Engine, $"PruneChunks: Chunk data not found for chunk handle {chunkHandle}");
                        // One unresolved chunk stops the whole prune before anything is removed.
                        return;
                    }

                    prevHandle = chunkHandle;
                }

                // lastBridgeIdx ends up holding the index of the third standard chunk counted from
                // the newest; it stays -1 when there are fewer than three standard chunks.
                int lastBridgeIdx = -1;
                int numNormalChunksSinceLastBridge = 0;
                for (int i = chunks.Count - 1; i >= 0; i--)
                {
                    if (chunks[i].chunkType == LansaLix.Ares.SharedSOs.WorldGen.ChunkType.Standard)
                    {
                        numNormalChunksSinceLastBridge++;
                        if (numNormalChunksSinceLastBridge > 2)
                        {
                            lastBridgeIdx = i;
                            break;
                        }
                    }
                }

                if (lastBridgeIdx < 0)
                {
                    // Nothing to prune, less than two chunk layers since the last bridge.
                    return;
                }
                
                // Check chunk types in expected format
                if (chunks[0].chunkType != LansaLix.Ares.SharedSOs.WorldGen.ChunkType.Lighting)
                {
                    Log.Error(LogGroups.Engine, $"PruneChunks: Expected the first chunk to be a lighting chunk but it's type {chunks[0].chunkType}");
                    return;
                }

                // The prunable run starts at index 1 and ends at the bridge right after the chunk
                // found above.
                int firstChunkToDestroy = 1;
                int lastChunkToDestroy = lastBridgeIdx + 1;

                // Verify that the chunks are Normal/Bridge in the expected order for prunable chunks
                for (int i = firstChunkToDestroy; i <= lastChunkToDestroy; i++)
                {
                    // Prunable chunks must alternate Standard, Bridge, Standard, ... starting at
                    // index 1. Example: indices 1 and 2 must be Standard and Bridge.
                    LansaLix.Ares.SharedSOs.WorldGen.ChunkType expectedChunkType = (i - firstChunkToDestroy) % 2 == 0
                        ? LansaLix.Ares.SharedSOs.WorldGen.ChunkType.Standard
                        : LansaLix.Ares.SharedSOs.WorldGen.ChunkType.Bridge;
                    if (chunks[i].chunkType != expectedChunkType)
                    {
                        Log.Error(LogGroups.Engine, $"PruneChunks: The next chunk is not the expected type [DDI] index {i}, actual {chunks[i].chunkType}, expected {expectedChunkType}");
                        return;
                    }
                }

                EntityHandle chunkHandleOfFirstChunkToDestroy = chunkHandles[firstChunkToDestroy];
                // This handle belongs to the first kept chunk and is the exclusive upper bound for
                // entity handles to remove.
                EntityHandle chunkHandleOfLastChunkToDestroy = chunkHandles[lastChunkToDestroy + 1]; // second chunk is a bridge
                
                using (GenericPools.GetList(out List<EntityHandle> entityHandles, entityDbRo.GetActiveEntities()))
                {
                    prevHandle = EntityHandle.InvalidEntity;
                    foreach (EntityHandle entityHandle in entityHandles)
                    {
                        Log.Assert(LogGroups.Engine, entityHandle.Handle > prevHandle.Handle);
                        
                        // Players and entities with no board entry are kept. Every other entity is
                        // judged by handle order, except loot, which is judged by the navmesh
                        // under it.
                        if (worldBoardDbRo.GetHasEntity(entityHandle) && !UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, entityHandle))
                        {
                            // Some entities don't have a parent chunk at all, notably the dungeon room
                            // portals, which is parented to the dungeon room chunk they are made from,
                            // and also the bosses, which are local to a battle zone and don't depend 
                            // on the world generation. For these, we need to query the nav mesh to find 
                            // the nav mesh chunk that they exist within.
                            
                            EntityType entityType = entityDbRo.GetEntityType(entityHandle);
                            // For loot, the handle of the navmesh instance containing its position
                            // is compared with the chunk handle bounds, since loot may sit in a
                            // chunk other than the one it was created with.
                            if (entityType == EntityType.Loot)
                            {
                                // A bit hacky requirement, but currently "Loot" does not initialize position
                                // on the worldBoardDb side. Normally we want to be precise about the list
                                // of things that we expect to spawn in and just crash if any are missing.
                                // This could be improved by making Loot initialize it's own position
                                // to an empty optional, which would be better for signaling that it
                                // does not intent to have a position all and does not require one
                                
                                FixVec2 entityPosition = worldBoardDbRo.GetEntityPosition(entityHandle);
                                if (navigation.TryGetNavMeshInstanceWithPointInBounds(entityPosition, out EntityHandle navMeshHandle))
                                {
                                    // Most entities belong to a particular chunk, but not all
                                    if (navMeshHandle.Handle < chunkHandleOfFirstChunkToDestroy.Handle) 
                                    {
                                        // Loot has spawned in a chunk prior to the spawn chunk 
                                        // (don't force remove this, this can legitimately happen 
                                        // if loot has been dropped on the ground at the end of a prior chunk after 
                                        // picking it up
                                        continue;
                                    }
                                    else if (navMeshHandle.Handle < chunkHandleOfLastChunkToDestroy.Handle)
                                    {
                                        // Within the prunable area
                                    }
                                    else
                                    {
                                        // This entity belongs to a chunk later than the one we are about to prune
                                        // and the code can stop checking through all chunkHandles at this point
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Loot outside every navmesh is kept and only warned about.
                                    Log.Warning(LogGroups.Engine, $"PruneChunks: No NavMesh found for loot [DDI] {entityHandle}, {entityPosition}");
                                    continue;
                                }
                            }
                            else
                            {
                                // Note that this could only happen by bad placement within a chunk, such as placing something in the prior chunk within 50 units of the border,
                                // so it would be pruned on the next generation after being visible, or 
                                // by loot potentially generating on the very first chunk boudary (chunk one)
                                if (entityHandle.Handle < chunkHandleOfFirstChunkToDestroy.Handle)
                                {
                                    // This entity is already visible on the screen and spawned before the first chunk to destroy
                                    continue;
                                }
                                else if (entityHandle.Handle < chunkHandleOfLastChunkToDestroy.Handle)
                                {
                                    // This entity resides in the part of the board that we need to prune
                                }
                                else
                                {
                                    // This entity is not yet revealed and it is in a chunk we cannot prune
                                    continue;
                                }
                            }

                            // Removal follows the same per-type dispatch as CleanupPreviousStage.
                            if (entityType == EntityType.Unit)
                            {
                                SpawnUnitHelper.RemoveUnit(entityHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                            else if (entityType == EntityType.Interactable)
                            {
                                InteractableHelper.RemoveInteractable(entityHandle, worldState, worldStateChanges);
                            }
                            else 
                            {
                                // as-is
                                EntityDBHelpers.RemoveEntity(worldState, entityHandle);
                            }

                            prevHandle = entityHandle;
                        }
                    }
                    
                    // Navmeshes for every pruned chunk, bridges included, are unloaded, and each
                    // gets a pruned change carrying its chunk guid.
                    for (int i = firstChunkToDestroy; i <= lastChunkToDestroy; i++)
                    {
                        navigation.UnloadNavMeshAsset(chunkHandles[i]);
                        worldStateChanges.Add(new WorldStateChangeChunkPruned(chunks[i].Guid));
                    }
                }
            }
        }
        
        // Indexes from 0 to num books completed
        public static string GetIthStageBookUsedThisRun(int ith, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            // Walks the visited stages in visit order and counts those that are the target of an
            // available book. It returns the guid of the match numbered ith. Example: visited [X,
            // A, I, B] with books targeting A and B gives the book for A at 0 and the book for B
            // at 1. Out-of-range ith gives an empty string. When several books target one stage,
            // the first in the list is used.
            List<StageBookData> availableBooks = worldGenerationDbRo.CurrentRunConfigurationData(assetLibrary.GetOrLoadGlobalGameData()).AvailableBooks;

            int currentStageBookIdx = 0;
            foreach (string visitedStageGuid in worldGenerationDbRo.GetVisitedStages())
            {
                StageBookData foundBook = null;
                foreach (var book in availableBooks)
                {
                    if (book.TargetStage.Guid == visitedStageGuid)
                    {
                        foundBook = book;
                        break;
                    }
                }

                if (foundBook != null)
                {
                    if (currentStageBookIdx == ith)
                    {
                        return foundBook.Guid;
                    }
                    currentStageBookIdx++;
                }
            }
            
            return string.Empty;
        }
        
        // Indexes from 0 to num books completed
        public static string GetIthBookMutator(int ith, WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            // Only ranked runs report book mutators; other run types always get an empty string.
            if (!worldGenerationDbRo.GetIsRankedRun())
            {
                return string.Empty;
            }
            
            IReadOnlyList<String> mutators = worldGenerationDbRo.GetSelectedVisitedStageMutators();
            // Bounds-checked index into the selected visited mutators, which ChangeStage and
            // CheatAppendStageMutator append to in order. Negative or too large ith gives an empty
            // string.
            if (ith >= 0 && ith < mutators.Count)
            {
                return mutators[ith];
            }
            return string.Empty;
        }

        /// <summary>
        /// Same precedence as CurrentRunConfigurationData: ranked first, then daily challenge,
        /// otherwise unranked.
        /// </summary>
        public static RunType GetRunType(WorldGenerationDB.IReadonly worldGenerationdDbRo)
        {
            if (worldGenerationdDbRo.GetIsRankedRun())
            {
                return RunType.Ranked;
            }
            
            if (worldGenerationdDbRo.GetIsDailyChallenge())
            {
                return RunType.DailyChallenge;
            }

            return RunType.Unranked;
        }

        /// <summary>
        /// A daily challenge counts as started once the absolute layer counter exceeds 1. Since
        /// only standard chunk unlocks advance that counter, bridges do not count toward it. Other
        /// run types always give false.
        /// </summary>
        public static bool IsCurrentRunDailyChallengeThatCountsAsStarted(this WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            if (worldGenerationDbRo.GetIsDailyChallenge())
            {
                return worldGenerationDbRo.GetAbsoluteLayerCounter() > 1;
            }
            
            return false;
        }

        public static string ConstructWorldGenPartyInformationJson(String partyId, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Gathers, without duplicates, the party's class guids, equipped trinket guids, the
            // guids of book-unlocking status effects found on party members, and the guids of
            // excluded books. The result is serialized as JSON.
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
            
            using (GenericPools.GetList(out List<String> currentPartyClasses))
            using (GenericPools.GetList(out List<String> currentPartyGlobalPerks))
            using (GenericPools.GetList(out List<String> currentPartyUnlockedBooks))
            using (GenericPools.GetList(out List<TrinketData> currentPartyEquippedTrinkets))
            using (GenericPools.GetList(out List<String> currentPartyExcludedBooks))
            {
                // Each party member adds its class if known, its trinkets for the current class,
                // and any book unlock it holds.
                foreach (EntityHandle playerHandle in unitCombatDbRo.GetUnitsInParty(partyId))
                {
                    // Add current party unit's class if acceptable.
                    if (CharacterClassDBHelper.TryGetCharacterClassData(playerHandle, characterClassDbRo, assetLibrary, out CharacterClassData characterClassData) 
                        && !currentPartyClasses.Contains(characterClassData.Guid))
                    {
                        currentPartyClasses.Add(characterClassData.Guid);
                    }
                    
                    // Add current party unit's equipped trinkets.
                    if (TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(playerHandle, currentPartyEquippedTrinkets, worldStateRo, assetLibrary))
                    {
                        foreach (var trinketData in currentPartyEquippedTrinkets)
                        {
                            if (!currentPartyGlobalPerks.Contains(trinketData.Guid))
                            {
                                currentPartyGlobalPerks.Add(trinketData.Guid);
                            }
                        }
                    }
                    
                    // Determine unlocked books.
                    foreach (RunConfigurationData runConfigurationData in assetLibrary.GetDataList<RunConfigurationData>())
                    {
                        // Book overrides from every run configuration in the asset library are
                        // checked, not only the current one. The status effect guid, not a book
                        // guid, is what gets recorded.
                        foreach (BookOverride bookOverride in runConfigurationData.BookOverrides)
                        {
                            if (statusEffectDbRo.TryFindStatusEffectInstanceHandle(playerHandle, bookOverride.UnlockedByStatusEffect.Guid, out var statusHandle))
                            {
                                // Player has unlock in their created status effects, add as unlocked globally.
                                if (!currentPartyUnlockedBooks.Contains(bookOverride.UnlockedByStatusEffect.Guid))
                                {
                                    currentPartyUnlockedBooks.Add(bookOverride.UnlockedByStatusEffect.Guid);
                                }
                            }
                        }
                    }
                }

                // A book is excluded when no party member meets all of its player record
                // conditions.
                foreach (StageBookData stageBookData in assetLibrary.GetDataList<StageBookData>())
                {
                    if (!PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrueForAnyPlayer(unitCombatDbRo.GetUnitsInParty(partyId), stageBookData.PlayerRecordConditions, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        currentPartyExcludedBooks.Add(stageBookData.Guid);
                    }
                }
                WorldGenPartyInformation worldGenPartyInformation = new WorldGenPartyInformation(currentPartyClasses, currentPartyGlobalPerks, currentPartyUnlockedBooks, currentPartyExcludedBooks);
                return JsonSerializerShared.Serialize(worldGenPartyInformation);
            }
        }

        // === TrueBoss Methods ===
        
        public static bool IsTrueBossAllowedForCurrentRunType(WorldGenerationDB.IReadonly worldGenerationDbRo, GlobalGameData globalGameData)
        {
            // The true boss is ruled out in daily challenges, the intro stage, the hub, and while
            // already on the true boss stage; every other case allows it.
            if (worldGenerationDbRo.GetIsDailyChallenge())
            {
                // TrueBoss cannot appear in DailyChallenge.
                return false;
            }

            if (worldGenerationDbRo.IsCurrentWorldIntroStage(globalGameData))
            {
                return false;
            }
            
            if (worldGenerationDbRo.IsCurrentWorldHub())
            {
                return false;
            }

            if (worldGenerationDbRo.IsCurrentWorldTrueBoss(globalGameData))
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// The portal shows only when the run type allows the true boss and every final-villain
        /// condition holds for at least one friendly unit. Example: conditions C1 and C2 pass if
        /// one unit meets C1 and another meets C2. An empty condition list gives true.
        /// </summary>
        public static bool ShouldShowTrueBossPortal(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            if (!WorldGenerationHelper.IsTrueBossAllowedForCurrentRunType(worldStateRo.GetWorldGenerationDBRo(), globalGameData))
            {
                return false;
            }
            
            FinalVillainConfigurationData finalVillainData = globalGameData.GetFinalVillainConfigurationData();
            
            // Check that all conditions to face the final villain have been met.
            bool allRequiredConditionsMet = true;
            foreach (PlayerRecordCondition playerRecordCondition in finalVillainData.ConditionsToFaceFinalVillain)
            {
                bool conditionMet = false;
                foreach (EntityHandle playerHandle in worldStateRo.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly))
                {
                    // Every friendly unit is queried even after one has already met the condition.
                    conditionMet |= PlayerRecordQuerySystem.MakeConditionQuery(playerHandle, playerRecordCondition, worldEngineRo, worldStateRo, assetLibrary);
                }
                // The first condition no unit meets stops the outer loop.
                if (!conditionMet)
                {
                    allRequiredConditionsMet = false;
                    break;
                }
            }

            return allRequiredConditionsMet;
        }

        public static bool IsCurrentWorldTrueBoss(this WorldGenerationDB.IReadonly worldGenerationDbRo, GlobalGameData globalGameData)
        {
            RunConfigurationData runConfigurationData = worldGenerationDbRo.CurrentRunConfigurationData(globalGameData);
            // Compares the current stage with the true villain stage of the active run
            // configuration.
            return worldGenerationDbRo.GetStageGuid() == runConfigurationData.TrueVillainStage.Guid;
        }
        
        // === Narrative Stage Exists Here ===
        public static bool ShouldMoveToNarrativeStage(EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Only players in the hub can be moved. The first transport condition set whose entry
            // conditions all hold is accepted, unless its preventing conditions also all hold.
            // Example: preventing [X, Y] with X true and Y false does not block entry.
            NarrativeStageTransportData narrativeStageTransportData = assetLibrary.GetOrLoadGlobalGameData().GetNarrativeStageTransportData();
            if (!worldStateRo.GetWorldGenerationDBRo().IsCurrentWorldHub())
            {
                return false;
            }
            
            foreach (var narrativeStageTransportDataCondition in narrativeStageTransportData.TransportConditions)
            {
                if (PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerHandle, narrativeStageTransportDataCondition.ConditionsToEnterStage, worldEngineRo, worldStateRo, assetLibrary))
                {
                    if (narrativeStageTransportDataCondition.ConditionsPreventingStageEntry.Count == 0 || !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerHandle, narrativeStageTransportDataCondition.ConditionsPreventingStageEntry, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        // Either there are no conditions preventing stage entry or they're all not true
                        return true;
                    }
                }
            }
            
            return false;
        }
        
        public static void MoveToNarrativeStage(EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Only the first decoration tagged as the narrative entrance is used. With none, the
            // player stays put and the mode is not changed.
            using (GenericPools.GetList(out List<EntityHandle> decorationHandles))
            {
                DecorationHelper.FindDecorationsWithTag(DecorationTag.NarrativeStageEntranceLocation, worldState.GetDecorationDBRo(), worldState.GetScriptableObjectDBRo(), assetLibrary, decorationHandles);
                if (decorationHandles.Count > 0)
                {
                    FixVec2 spawnPosition = worldState.GetWorldBoardDB().GetEntityPosition(decorationHandles[0]);
                    AIMoveHelper.Teleport(playerHandle, spawnPosition, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                    // Narrative mode is switched on after the teleport is queued.
                    worldStateChanges.Add(new WorldStateChangeSetNarrativeStageMode(playerHandle, true));
                }
            }
        }
        
        public static void ExitNarrativeStage(EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Mirror of MoveToNarrativeStage, but the mode-off change is queued before the
            // teleport. Without an exit decoration nothing happens and the player stays in
            // narrative mode.
            using (GenericPools.GetList(out List<EntityHandle> decorationHandles))
            {
                DecorationHelper.FindDecorationsWithTag(DecorationTag.NarrativeStageExitLocation, worldState.GetDecorationDBRo(), worldState.GetScriptableObjectDBRo(), assetLibrary, decorationHandles);
                if (decorationHandles.Count > 0)
                {
                    worldStateChanges.Add(new WorldStateChangeSetNarrativeStageMode(playerHandle, false));
                    FixVec2 spawnPosition = worldState.GetWorldBoardDB().GetEntityPosition(decorationHandles[0]);
                    AIMoveHelper.Teleport(playerHandle, spawnPosition, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
    }
}
