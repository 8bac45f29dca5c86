/*
 * Builds the static contents of a stage and of each chunk loaded into it, and turns the generated
 * entities into world commands. A run first calls DetermineRNGSeed and EstablishInitialWorld,
 * whose result feeds GenerateInitialStageSetupWorldCommands. For each chunk, GenerateChunkContents
 * places the chunk's sockets in world space and fills them in a fixed series of passes: standard
 * content, then chunk choices, books, villains and classes. It then copies the chunk's entities
 * and combat sockets and adds encounters. The passes share one pooled StageGenerationWorkingData,
 * whose activeSockets list grows as spawned content adds child sockets, and they read and write
 * run-wide bookkeeping in WorldGenerationDB, such as seen stages, used chunks, tag counts and
 * pending chunk choices. TryGenerateSpawnEntityWorldCommand later maps each generated WorldEntity
 * to a spawn command, chosen by the kind of data its class guid resolves to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.AnalyticsTracking;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.WorldGenRuntime
{
    /// <summary>
    /// Holds no state of its own. Whatever must last between calls, such as the RNG, used chunks,
    /// used socket content, tag counts and pending choices, lives in WorldGenerationDB or in the
    /// working data passed between the passes.
    /// </summary>
    public static class StageGenerator // Generates initial static world based on Stage SOs (before it is baked into reality by WorldEngine)
    {
        /// <summary>
        /// Compared against socket connection descriptors. A socket carrying any of these four is
        /// skipped by the standard pass and is filled only by the pass that matches its descriptor.
        /// </summary>
        const string ConnectionDescriptorHash_chunk_choice = "wmmGqgHH";
        const string ConnectionDescriptorHash_chunk_book_choice = "oUyDBzJj";
        const string ConnectionDescriptorHash_chunk_villain_choice = "P5h7fIYb";
        const string ConnectionDescriptorHash_chunk_class_choice = "K6lGRY9m";
        /// <summary>
        /// The only tag offered once the chunk layer is past the command set's last TagChoices
        /// entry. It is exempt from max-count filtering and is routed to the stage's end chunk set
        /// rather than its regular chunk sets.
        /// </summary>
        const string GameplayTagHash_stage_end = "NN2sVTju";
        /// <summary>
        /// Asset key of the SocketContentSet that is searched for the content leading to a chosen
        /// gameplay tag in the chunk-choice pass.
        /// </summary>
        const string SocketContentSetHash_chunk_select = "d7B011gC";
        /// <summary>
        /// Upper bound on reward rolls per chunk choice in RollEncounterRewards. Once it is
        /// reached, a combination already offered this cycle is accepted.
        /// </summary>
        const int maxRewardPoolTries = 30;

        /// <summary>
        /// Picks the seed in three steps, where a later step overrides an earlier one: a positive
        /// seed from the parameters, otherwise a fresh random seed, and finally the active daily
        /// challenge's seed if there is one. So a seed of 0 or any negative value means random, and
        /// a daily challenge overrides even an explicit seed.
        /// </summary>
        public static int DetermineRNGSeed(WorldGenerationDB.IReadonly worldGenerationDbRo, StageGenerationParameters genParams)
        {
            int seed;

            if (genParams.seed > 0)
            {
                seed = genParams.seed;
            }
            else
            {
                seed = RNG.GetRandomSeed();
            }

            if(worldGenerationDbRo.TryGetCurrentDailyChallenge(out var activeDailyChallengeRO))
            {
                seed = activeDailyChallengeRO.GetSeed();
            }

            Log.Info(LogGroups.Gameplay, "Generating stage " + genParams.stageGuid + " with seed " + seed);

            return seed;
        }

        // Genernates data without ingesting it into the DataBase, which theoretically could invalidate the database
        public static GeneratedWorldData EstablishInitialWorld( StageGenerationParameters genParams, AssetLibrary assetLibrary, RNG rng)
        {
            string stageGuid = genParams.stageGuid;
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            List<StageMutatorData> mutators = new List<StageMutatorData>();

            // Only stage-level choices are made here: the stage's own mutators and at most one
            // objective. Chunk contents are produced later, per chunk, by GenerateChunkContents.
            assetLibrary.TryGetData(stageGuid, out Stage stage, true);

            // First add all special mutators that apply only to the stage
            if (stage.StageSpecificMutators != null && stage.StageSpecificMutators.StageMutators.Count > 0)
            {
                mutators.AddRange(stage.StageSpecificMutators.StageMutators);
            }

            // An objective is drawn only when the stage has an objective set with at least one
            // entry. Stages without one leave the RNG untouched at this point and end up with a
            // null stageObjective.
            var stageObjectiveMap = stage.ObjectiveSet;
            string stageObjectiveGuid = null;

            if (stageObjectiveMap != null &&
                stageObjectiveMap.StageObjectives.Count > 0 &&
                stageObjectiveMap.StageObjectives.TryGetRandomElement(rng, out var stageObjectiveMapGuid, out int index))
            {
                stageObjectiveGuid = stageObjectiveMapGuid;
            }

            StageObjective stageObjective = null;

            // An empty guid entry in the objective set is treated like having no objective, so no
            // asset lookup happens and stageObjective stays null.
            if (stageObjectiveGuid != null && !String.IsNullOrEmpty(stageObjectiveGuid))
            {
                assetLibrary.TryGetData(stageObjectiveGuid, out StageObjective stageObjectiveT, true);
                stageObjective = stageObjectiveT;
            }

            // Mutators are stored by guid, in the order the stage lists them; only the
            // stage-specific mutators are included at this stage.
            GeneratedWorldData generatedWorld = new GeneratedWorldData
            {
                stage = stage,
                stageObjective = stageObjective,
                mutators = mutators.ConvertAll<string>((i) => i.Guid),
            };

            return generatedWorld;
        }

        // Create all of the runtime data we need for loading in a new chunk, including replacing stage socket content via RNG
        // the "WorldEngine" parameter is readonly. It's only used to compute the game rules for normal chunk choice generation,
        // if you want those rules to be different, change how that's done instead of adding the potential for hackery with other return
        // paths here
        public static GeneratedWorldData GenerateChunkContents(WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, Stage stage,
            EntityHandle chunkHandle, RNG rng, WorldStateNavigation.IReadonly navigationRo)
        {
            // Only WorldGenerationDB is taken writable here. The other databases are read-only
            // views, handed through to encounter generation.
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            ScriptableObjectDB.IReadonly soDb = worldState.GetScriptableObjectDBRo();
            WorldBoardDB.IReadonly worldBoardDB = worldState.GetWorldBoardDBRo();
            UnitCombatDB.IReadonly unitCombatDb = worldState.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDb = worldState.GetStatusEffectDBRo();
            PlayerRecordDBV2.IReadonly playerRecordDb = worldState.GetPlayerRecordDBRo();

            // The chunk asset is found through the guid registered for chunkHandle. Positions in
            // its sockets, entities and combat sockets are local and get offset by the chunk's
            // board position.
            soDb.TryGetGuid(chunkHandle, out string chunkGuid);
            assetLibrary.TryGetData(chunkGuid, out Chunk chunk, true);

            FixVec2 sectorWorldPos = worldBoardDB.GetEntityPosition(chunkHandle);
            StageGenerationWorkingData chunkGenData = new StageGenerationWorkingData();

            // Add all the baseline stuff from the chunk
            foreach(Socket chunkSocket in chunk.sockets)
            {
                // A new Socket is built from each chunk socket and given a world transform: the
                // translation is the chunk position plus the socket's local position, the rotation
                // is the socket's own and the scale is one. The asset's socket objects are not
                // written to.
                Socket newSocket = new Socket(chunkSocket);
                newSocket.worldTransform = new FixTrans2(sectorWorldPos + chunkSocket.position.ToFixVec2(), FixVec2.One, chunkSocket.rotation.ToFix());
                chunkGenData.activeSockets.Add(newSocket);
            }

            // The order of these passes matters. The standard pass runs first and fills sockets
            // whose spawned content can add further sockets, including choice sockets, to
            // activeSockets, where the later passes then find them. Each later pass only touches
            // sockets carrying its own descriptor.
            PopulateStandardSockets(stage, chunk, chunkGenData, worldEngineRo, worldState, assetLibrary);
            PopulateChunkChoiceSockets(stage, chunk, chunkHandle, chunkGenData, worldEngineRo, worldState, assetLibrary);
            PopulateBookChoiceSockets(stage, chunk, chunkHandle, chunkGenData, worldEngineRo, worldState, assetLibrary);
            PopulateVillainChoiceSockets(stage, chunk, chunkHandle, chunkGenData, worldState, assetLibrary);
            PopulateClassChoiceSockets(stage, chunk, chunkHandle, chunkGenData, worldState, assetLibrary);

            // Clear sockets for the final Entity and CombatSocket pass.
            chunkGenData.activeSockets.Clear();

            // Chunk entities are appended after any entities the socket passes spawned. Unlike the
            // chunk's sockets above, their position and rotation fields are also rewritten to
            // world values.
            foreach (WorldEntity worldEntity in chunk.entities)
            {
                WorldEntity newWorldEntity = new WorldEntity(worldEntity);
                newWorldEntity.worldTransform = new FixTrans2(sectorWorldPos + worldEntity.position.ToFixVec2(), FixVec2.One, worldEntity.rotation.ToFix());
                newWorldEntity.position = new FixVec2Wrapper(newWorldEntity.worldTransform.GetPosition());
                newWorldEntity.rotation = new FixWrapper(newWorldEntity.worldTransform.GetRotation());
                chunkGenData.entities.Add(newWorldEntity);
            }

            // Combat sockets from the chunk itself are appended after those that spawned socket
            // content already added to activeCombatSockets.
            foreach (CombatSocket combatSocket in chunk.combatSockets)
            {
                CombatSocket newCombatSocket = new CombatSocket(combatSocket);
                newCombatSocket.worldTransform = new FixTrans2(sectorWorldPos + combatSocket.position.ToFixVec2(), FixVec2.One, combatSocket.rotation.ToFix());
                chunkGenData.activeCombatSockets.Add(newCombatSocket);
            }

            // The layer is counted from the stage's start layer. Encounter generation works on the
            // same working data, so it sees every combat socket gathered above and writes its
            // picks into combatEncounterData and usedEncounters.
            int maxPlayerCount = worldGenerationDb.GetMaxPlayerCount();
            int chunkLayerRelativeToStageStartLayer = worldGenerationDb.GetChunkLayerRelativeToStageStart(chunkHandle);

            StageGeneratorEncounterHelper.GenerateEncountersForChunk(chunk, chunkHandle, stage, maxPlayerCount, chunkLayerRelativeToStageStartLayer,
                assetLibrary, worldGenerationDb, unitCombatDb, statusEffectDb, playerRecordDb, navigationRo, rng, chunkGenData);

            // The result gets fresh lists because every list in chunkGenData goes back to the pool
            // right after this. Handing out the pooled lists themselves would let later users of
            // the pool overwrite this chunk's data.
            GeneratedWorldData chunkResults = new GeneratedWorldData
            {
                entities = new List<WorldEntity>(chunkGenData.entities),
                combatEncounterData = new List<GeneratedCombatEncounterData>(chunkGenData.combatEncounterData),
                usedEncounters = chunkGenData.usedEncounters.ConvertAll(i => i.Guid),
                usedSocketContents = new List<SocketContentConnectionDescriptorPair>(chunkGenData.usedSocketContents)
            };

            // Must come after the copies above. The working data's lists must not be touched after
            // this call.
            chunkGenData.ReleaseWorkingData();

            return chunkResults;
        }

        // Populate general sockets with default SocketContent
        static void PopulateStandardSockets(Stage stage, Chunk chunk,  StageGenerationWorkingData workingData,
            WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary)
        {
            // Candidates form a per-call pool: every content pair from the stage's sets and the
            // tier's additional sets, minus pairs that fail player-record conditions and minus
            // pairs WorldGenerationDB lists as already used. Each chosen pair moves from the
            // available list to the used list, so no pair repeats within the chunk until
            // TryCycleUsedSocketContentsBackIn returns it. The used list is handed back in the
            // chunk result.
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            RNG rng = worldGenerationDb.GetRNG();
            RunConfigurationData runConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDb, assetLibrary.GetOrLoadGlobalGameData());
            // Every populate pass calls Reseed with these same arguments before it makes its
            // random draws.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.WorldGeneration, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);

            // allAvailableStageContent and usedSocketContents are the working data's own lists, so
            // every change below alters state that GenerateChunkContents later copies into its
            // result.
            List<SocketContentConnectionDescriptorPair> allAvailableStageContent = workingData.availableSocketContent;
            GatherStandardSocketContents(stage, worldGenerationDb, runConfigurationData, allAvailableStageContent);
            FilterOutSocketContentsAccordingToPlayerRecord(allAvailableStageContent, worldEngineRo, worldState, assetLibrary);

            List<SocketContentConnectionDescriptorPair> usedSocketContents = workingData.usedSocketContents;
            UpdatedUsedSocketContentSet(allAvailableStageContent, usedSocketContents, worldGenerationDb, assetLibrary);

            // Tracks SocketContent placed in this chunk by this pass. It is compared by content,
            // not by pair, so the same content reached through a different set still counts as
            // placed.
            using (GenericPools.GetHashSet(out HashSet<SocketContent> socketContentsChosenForThisChunk))
            {
                // The loop indexes with a live Count on purpose. SpawnSocketContent appends child
                // sockets to activeSockets, and this loop then fills those children in the same
                // pass, so nested content is populated at any depth.
                for (int i = 0; i < workingData.activeSockets.Count; i++)
                {
                    Socket socket = workingData.activeSockets[i];
                    
                    // Skip the chunk choice sockets because they are generated later, once we have all the chunk data
                    if (socket.connectionDescriptors.Contains(ConnectionDescriptorHash_chunk_choice) ||
                        socket.connectionDescriptors.Contains(ConnectionDescriptorHash_chunk_book_choice) ||
                        socket.connectionDescriptors.Contains(ConnectionDescriptorHash_chunk_villain_choice) ||
                        socket.connectionDescriptors.Contains(ConnectionDescriptorHash_chunk_class_choice))
                    {
                        continue;
                    }

                    // These are plain aliases of the two shared lists, not copies, so removals and
                    // additions through them change the working data.
                    List<SocketContentConnectionDescriptorPair> allAvailableSocketContents = allAvailableStageContent;
                    List<SocketContentConnectionDescriptorPair> usedSocketContentsThisChunk = usedSocketContents;

                    // AvailableSocketContentForSocket returns a new list, so the uniqueness
                    // RemoveAll below narrows only this socket's candidates and leaves the shared
                    // available list intact.
                    List<SocketContentConnectionDescriptorPair> potentialSocketContents = AvailableSocketContentForSocket(socket, allAvailableSocketContents);

                    if (socket.requireUniqueContentInChunk)
                    {
                        potentialSocketContents.RemoveAll(i => socketContentsChosenForThisChunk.Contains(i.socketContent));
                    }

                    SocketContentConnectionDescriptorPair? connectionSocketContent = SelectSocketContentToFillSocket(potentialSocketContents, rng);

                    // On an art evaluation stage that has debug content, every standard socket
                    // gets that content under its first connection descriptor. The random pick is
                    // discarded, so the fallback below is never reached on such a stage.
                    if (stage.IsArtEvaluationStage && stage.DebugSocketContent != null)
                    {
                        connectionSocketContent = new SocketContentConnectionDescriptorPair
                        {
                            connectionDescriptor = socket.connectionDescriptors[0],
                            socketContent = stage.DebugSocketContent
                        };
                    }

                    if (!connectionSocketContent.HasValue)
                    { // Edge case, we can cycle back in SocketContent that would fit
                        // Used pairs that fit this socket go back into the available list, and
                        // candidates are rebuilt and filtered the same way as before. Content
                        // already used earlier in this chunk can therefore be picked again, unless
                        // the socket requires unique content.
                        TryCycleUsedSocketContentsBackIn(stage, socket, worldGenerationDb, runConfigurationData, allAvailableSocketContents,
                            usedSocketContentsThisChunk);

                        potentialSocketContents = AvailableSocketContentForSocket(socket, allAvailableSocketContents);
                        
                        if (socket.requireUniqueContentInChunk)
                        {
                            potentialSocketContents.RemoveAll(i => socketContentsChosenForThisChunk.Contains(i.socketContent));
                        }

                        connectionSocketContent = SelectSocketContentToFillSocket(potentialSocketContents, rng);
                    }

                    // On success the pair is spawned, recorded as used, removed from the available
                    // list and noted for the uniqueness check. The removal is what keeps later
                    // sockets from drawing the same pair.
                    if (connectionSocketContent.HasValue)
                    {
                        SpawnSocketContent(connectionSocketContent.Value.socketContent, socket, workingData);
                        usedSocketContentsThisChunk.Add(connectionSocketContent.Value);
                        allAvailableSocketContents.Remove(connectionSocketContent.Value);
                        socketContentsChosenForThisChunk.Add(connectionSocketContent.Value.socketContent);
                    }
                    else if (!socket.allowNoValidContent)
                    {
                        // Reached only for sockets that do not allow empty content. The socket is
                        // left empty in both cases; the only difference is this error.
                        Log.Error(LogGroups.Gameplay, "Error in world generation: there are no available SocketContents for the socket " + socket.name);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to availableTags, without clearing it, the tags that one choice slot of a chunk
        /// layer may offer. choiceIndex selects a per-slot restriction when restrictions are
        /// allowed; otherwise the layer's full tag list is used. Tags already taken this cycle and
        /// tags at their max count are then removed. Example: with three TagChoices entries, chunk
        /// layer 3 yields only the stage-end tag.
        /// </summary>
        public static void GetPossibleGameplayTags(StageCommandSet commandSet, WorldGenerationDB.IReadonly worldGenerationDbRo,
            int chunkLayer, int choiceIndex, bool allowTagChoiceRestrictions,
            List<string> usedTagsThisSelectionCycle, List<string> availableTags)
        {
            // If there aren't any layers left, we can only take the player back to the stage end
            if (commandSet.TagChoices.Count <= chunkLayer)
            {
                availableTags.Add(GameplayTagHash_stage_end);
            }
            else
            {
                // A restriction is used only when restrictions are allowed and the layer defines
                // one for this choice index. Otherwise, including when a restriction is allowed
                // but missing, the layer's full list applies.
                if (allowTagChoiceRestrictions && commandSet.TagChoices[chunkLayer].TryGetTagChoiceRestrictionForChoiceIndex(choiceIndex,
                                                                                out StageCommandSet.GameplayTagChoiceRestriction tagChoiceRestriction))
                {
                    availableTags.AddRange(tagChoiceRestriction.GameplayTags);
                }
                else
                {
                    availableTags.AddRange(commandSet.TagChoices[chunkLayer].GameplayTags);
                }
            }

            // Don't offer tags that were already chosen during this selection cycle
            foreach (var activeTags in usedTagsThisSelectionCycle)
            {
                // List.Remove drops one occurrence for each used tag, so a tag listed twice in the
                // layer data is removed once per use.
                availableTags.Remove(activeTags);
            }

            // Prune the found array down to the available tags, if any
            FilterOutGameplayTagsAccordingToMaxCounts(availableTags, commandSet, worldGenerationDbRo);
        }

        // The strategy here is to pick the Game Design tag to align with the chunk layer, and find any
        // ChunkSockets available in that frame's Chunk Set that have that tag. Then pick from those randomly
        static void PopulateChunkChoiceSockets(Stage stage, Chunk chunk,
            EntityHandle chunkHandle, StageGenerationWorkingData workingData, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary)
        {
            // Runs once per chunk and makes up one selection cycle. Chunk-choice sockets are
            // filled with content leading to a gameplay tag, and for each filled socket a concrete
            // destination chunk, with its rewards, is registered as a pending chunk choice in
            // WorldGenerationDB. Lists scoped to this cycle keep chunks, tags and reward
            // combinations from repeating among the options offered together.
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            RNG rng = worldGenerationDb.GetRNG();
            StageCommandSet commandSet = WorldGenerationHelper.CurrentCommandSet(worldGenerationDb, assetLibrary);
            // Indexes TagChoices. A layer at or past its count means the stage end is the only
            // destination.
            int chunkLayer = worldGenerationDb.GetChunkLayerRelativeToStageStart(chunkHandle);
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.WorldGeneration, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);

            // A null command set means you are on a run that doesn't support different Chunk Choices (stage 1)
            if (commandSet == null)
            {
                return;
            }

            Fix randomChance = Fix.Zero;
            // Past the last TagChoices entry the extra-option chance stays zero.
            if (commandSet.TagChoices.Count > chunkLayer)
            { // We are NOT at final stage end
                randomChance = commandSet.TagChoices[chunkLayer].ChanceForExtraChoice;
            }

            // We wait to choose the chunks from either the pool of chunk tags that have not been selected yet
            // or all of the ones we have until this point. This way we can have multiple options OF THE SAME
            // type, but never two of the same chunk.
            worldGenerationDb.ClearPendingChunkChoices();

            using (GenericPools.GetList(out List<Chunk> usedChunksThisSelectionCycle))
            using (GenericPools.GetList(out List<string> usedTagsThisSelectionCycle))
            using (GenericPools.GetList(out List<List<string>> usedRewardCombosThisSelectionCycle))
            using (ScopedFinally.Create(() =>
            { // Release the used reward combos on scope exit
                foreach (var combo in usedRewardCombosThisSelectionCycle)
                {
                    GenericPools.Release(combo);
                }
            }))
            {
                // Example: NumDefaultChoicesPerChunk of 2 plus a successful extra roll asks for 3
                // options. Only 3 appear if at least three chunk-choice sockets can actually be
                // filled.
                int numChoicesToMake = commandSet.NumDefaultChoicesPerChunk;

                // Chance to add an additional option for normal encounters from the per-chunk command configuration
                if (rng.NextFix() < randomChance)
                {
                    ++numChoicesToMake;
                }

                Log.Info(LogGroups.Gameplay, $"Trying to populate {numChoicesToMake} sockets with chunk choices.");

                bool replacedEncounterChunkChoice = false;
                // i walks all active sockets, while socketOptionIndex counts only filled options.
                // The loop ends when enough options are placed or the sockets run out. Sockets
                // without the chunk-choice descriptor, sockets with no tag to offer, and sockets
                // where every tag fails do not advance socketOptionIndex.
                for (int i = 0, socketOptionIndex = 0; i < workingData.activeSockets.Count && socketOptionIndex < numChoicesToMake; i++)
                {
                    using (GenericPools.GetList(out List<string> availableTags))
                    {
                        Socket socket = workingData.activeSockets[i];
                        if (!socket.connectionDescriptors.Contains(ConnectionDescriptorHash_chunk_choice))
                        {
                            continue;
                        }

                        // socketOptionIndex selects the slot restriction, so restrictions apply to
                        // the first, second and later filled option, wherever the socket sits in
                        // activeSockets.
                        GetPossibleGameplayTags(commandSet, worldGenerationDb, chunkLayer, socketOptionIndex, true,
                                                            usedTagsThisSelectionCycle, availableTags);

                        // We need special fallback handling here:
                        // When the tag choice restrictions leave no tags for this socket option, try to populate the socket
                        // using the default tag choices of the layer without restrictions.
                        if (availableTags.Count == 0)
                        {
                            GetPossibleGameplayTags(commandSet, worldGenerationDb, chunkLayer, i, false, 
                                                            usedTagsThisSelectionCycle, availableTags);
                        }

                        // A socket with no possible tag, even without restrictions, stays empty
                        // and uses up no option slot.
                        if(availableTags.Count == 0)
                        {
                            continue;
                        }
                        
                        // The final-villain check runs at most once per call, on the first socket
                        // that has any tag to offer. It may replace that socket's tags with the
                        // challenge fight descriptor. Its return value is not used here.
                        if(!replacedEncounterChunkChoice)
                        {
                            ReplaceEncounterChunkChoiceWithFinalVillainChallengeFightIfNecessary(availableTags, worldEngineRo, worldState, assetLibrary);
                            replacedEncounterChunkChoice = true;
                        }

                        // Find the ChunkSockets within chunkSets that are in lockstep with where we expect to be, 
                        // based on the gameplayTag, try again with a different tag if that doesn't work out
                        bool success = false;
                        // A tag whose content or chunk lookup fails is dropped only from this
                        // socket's list. It is not added to usedTagsThisSelectionCycle, so a later
                        // socket may try it again. If every tag fails, the socket stays empty.
                        while (!success && availableTags.Count > 0)
                        {
                            // Grab a random Gameplay Tag from the per-frame restrictions
                            string gameplayTag = availableTags.RandomElement(rng, out int index);
                            availableTags.Remove(gameplayTag);
                            
                            // The three lookups short-circuit in order, so a chunk is picked only
                            // after matching chunk-selection content is found.
                            // TryPickPendingChunkForGameplayTag registers the pending choice on
                            // success. On failure it may still have recorded a reward combo for
                            // this cycle.
                            if(assetLibrary.TryGetData(SocketContentSetHash_chunk_select, out SocketContentSet chunkSelectSocketContentSet) &&
                               TryFindSocketContentWithChunkCoiceForGameplayTag(chunkSelectSocketContentSet, gameplayTag, assetLibrary, out SocketContent socketContentLeadingToGameplayTag) &&
                               TryPickPendingChunkForGameplayTag(stage, gameplayTag, chunkLayer, worldEngineRo, worldState, assetLibrary,
                                        usedChunksThisSelectionCycle, usedRewardCombosThisSelectionCycle, out Chunk foundChunk))
                            {
                                // A chunk may name its own leading content, which then replaces
                                // the generic content found for the tag. The tag bookkeeping below
                                // is the same either way.
                                if (foundChunk.socketContentLeadingToChunkOverride != null)
                                {
                                    SpawnSocketContent(foundChunk.socketContentLeadingToChunkOverride, socket, workingData);
                                }
                                else
                                {
                                    SpawnSocketContent(socketContentLeadingToGameplayTag, socket, workingData);
                                }
                                    
                                socketOptionIndex++;
                                success = true;

                                // This count persists in WorldGenerationDB and feeds
                                // FilterOutGameplayTagsAccordingToMaxCounts in later selections.
                                worldGenerationDb.IncrementGameplayTagUsed(gameplayTag);

                                // On the next pass through activeSockets, this tag will not be offered
                                // any longer because it is removed from the available tags
                                usedTagsThisSelectionCycle.Add(gameplayTag);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the offered tags become the final villain challenge fight. The checks
        /// run in order: the run type allows the true boss, the option has not been shown yet, and
        /// at least one offered tag is in the replaceable list. Only then is the attempt counter
        /// raised, before the player-record check, so attempts still count while those conditions
        /// fail. Example with a minimum of 3 and a maximum of 5: attempts 1 and 2 never replace, 3
        /// and 4 replace on a passing roll, and 5 or more always replace.
        /// </summary>
        static bool ReplaceEncounterChunkChoiceWithFinalVillainChallengeFightIfNecessary(List<string> availableTags, WorldEngine.IReadonly worldEngineRo,
                                                                                            WorldState worldState, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            FinalVillainConfigurationData finalVillainConfigurationData = globalGameData.GetFinalVillainConfigurationData();
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();

            if(!WorldGenerationHelper.IsTrueBossAllowedForCurrentRunType(worldGenerationDb, globalGameData))
            {
                return false;
            }

            if (worldGenerationDb.GetFinalVillainChallengeFightOptionSeen())
            {
                return false;
            }

            // Only tags the configuration lists as replaceable count. If none of the offered tags
            // qualifies, the attempt counter is left unchanged.
            using (GenericPools.GetList(out List<string> validTagsWithExpectedChallengeRooms))
            {
                foreach(var tag in availableTags)
                {
                    if(finalVillainConfigurationData.ValidTagsToReplaceForChallengeFight.Contains(tag))
                    {
                        validTagsWithExpectedChallengeRooms.Add(tag);
                    }
                }
                
                if(validTagsWithExpectedChallengeRooms.Count == 0)
                {
                    return false;
                }

                int numAttempts = worldGenerationDb.GetFinalVillainChallengeFightSpawnAttemptCounter() + 1;
                worldGenerationDb.SetFinalVillainChallengeFightSpawnAttemptCounter(numAttempts);

                if(!PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrueForAnyPlayer(finalVillainConfigurationData.ConditionsForChallengeFightToBecomeAvailable, 
                    worldEngineRo, worldState, assetLibrary))
                {
                    return false;
                }

                // The forced branch ignores the roll entirely. The chance roll is consulted only
                // between the minimum and the maximum.
                if (numAttempts >= finalVillainConfigurationData.MaxCombatEncountersUntilChallengeFightForced ||
                    (numAttempts >= finalVillainConfigurationData.MinCombatEncountersUntilChallengeFightAllowed &&
                    worldGenerationDb.GetRNG().NextFix() <= finalVillainConfigurationData.ChanceToEncounterChallengeFight))
                {
                    validTagsWithExpectedChallengeRooms.RandomElement(worldGenerationDb.GetRNG(), out int _);
                    // The offered tags shrink to the single challenge fight descriptor. The seen
                    // flag makes every later call return false at the second check.
                    availableTags.Clear();
                    availableTags.Add(finalVillainConfigurationData.ChallengeFightConnectionDescriptor);
                    worldGenerationDb.SetFinalVillainChallengeFightOptionSeen(true);
                }

                // true means the player-record conditions passed, whether or not the roll actually
                // replaced the tags.
                return true;
            }
        }

        /// <summary>
        /// Fills availableBooks for one book choice. Outside daily challenges it starts from the
        /// run configuration's books and, unless the all-stages cheat is on, removes: books whose
        /// target stage was already offered, books barred from a run's first selection, the forced
        /// book, books excluded by books visited this run, and books the party prohibits. A daily
        /// challenge offers only the book listed for the current tier and leaves the list empty if
        /// any lookup fails.
        /// </summary>
        static void GetAvailableBooksForBookChoiceSockets(List<StageBookData> availableBooks, StageBookData forcedBookChoice, 
                                                            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            RunConfigurationData runConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDbRo, assetLibrary.GetOrLoadGlobalGameData());
            WorldGenPartyInformation.IReadonly partyInformation = worldGenerationDbRo.GetPartyInformation();
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            bool isDailyChallenge = worldGenerationDbRo.GetIsDailyChallenge();
            bool allAllowStagesCheat = worldGenerationDbRo.GetAllowAllStagesCheat();
            // The first selection of a run is recognised by no stage choice having been seen yet.
            // The cheat turns this off.
            bool firstSelectionForRun = !allAllowStagesCheat && worldGenerationDbRo.GetSeenStageChoices().Count == 0;

            if (!isDailyChallenge)
            {
                availableBooks.AddRange(runConfigurationData.AvailableBooks);

                if(!allAllowStagesCheat)
                {
                    // Offered stages are tracked by target stage guid, so any book leading to a
                    // stage already offered is dropped, even if it is a different book.
                    availableBooks.RemoveAll((i) => worldGenerationDbRo.GetSeenStageChoices().Contains(i.TargetStage.Guid));
                }

                // Some books are never offered in the first selection of a run
                if (!allAllowStagesCheat && firstSelectionForRun)
                {
                    availableBooks.RemoveAll((i) => runConfigurationData.BooksUnavailableInFirstSelection.Contains(i));
                }

                if(!allAllowStagesCheat && forcedBookChoice != null)
                {
                    // The forced book is placed separately through choiceToForce, so it is removed
                    // here to keep it from showing up twice in one choice.
                    availableBooks.Remove(forcedBookChoice);
                }
                
                if(!allAllowStagesCheat)
                {
                    // Exclusions come from every run configuration book whose target stage was
                    // visited, whether or not it was the book actually chosen to get there.
                    foreach (var visitedBook in GetStageBooksUsedThisRun(worldGenerationDbRo, assetLibrary))
                    {
                        availableBooks.RemoveAll(i => visitedBook.BooksExcludedWhenSelected.Contains(i));
                    }
                    
                    if(partyInformation.ProhibitedStageBooks != null)
                    {
                        availableBooks.RemoveAll(i => partyInformation.ProhibitedStageBooks.Contains(i.Guid));
                    }
                }
            }
            else
            {
                if (!worldGenerationDbRo.TryGetCurrentDailyChallenge(out var currentRunActiveDailyChallenge))
                {
                    Log.Error(LogGroups.Gameplay, "Could not find active daily challenge when choosing stage books.");
                    return;
                }

                // Example: at tier 2 the challenge must list at least three book guids, because
                // index 2 is read.
                if (currentRunActiveDailyChallenge.GetStageBookGuids().Count <= currentTier)
                {
                    Log.Error(LogGroups.Gameplay, "There were not enough stage books specified to fill out the current daily challenge.");
                    return;
                }

                string bookData = currentRunActiveDailyChallenge.GetStageBookGuids()[currentTier];
                if (!assetLibrary.TryGetData(bookData, out StageBookData book))
                {
                    Log.Error(LogGroups.Gameplay, $"Could not find stage book with guid {bookData}");
                    return;
                }

                availableBooks.Add(book);
            }
        }

        /// <summary>
        /// Takes its mutators from exactly one source, in priority order: the challenge run's book
        /// mutators if it defines any, else the difficulty tier's, else the run configuration's.
        /// Mutators already selected at a visited stage are then removed, so a mutator is offered
        /// again only if it was never picked.
        /// </summary>
        static void GetAvailableMutatorsForBookChoiceSockets(List<StageMutatorData> availableBookMutators, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            DifficultyTierData tierData = DifficultyHelper.GetDifficultyTierData(globalGameData, worldGenerationDbRo.GetRunDifficultyLevel(), out var index);
            ChallengeRunData challengeRunData = DifficultyHelper.GetChallengeRunData(worldGenerationDbRo.GetChallengeRunDataGuid(), assetLibrary);
            RunConfigurationData runConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDbRo, globalGameData);

            if (challengeRunData != null && challengeRunData.TryGetAvailableBookMutators(out StageMutatorListData stageMutatorListData))
            {
                availableBookMutators.AddRange(stageMutatorListData.StageMutators);
            }
            else if ((tierData.TryGetAvailableBookMutators(out stageMutatorListData)))
            {
                availableBookMutators.AddRange(stageMutatorListData.StageMutators);
            }
            else
            {
                availableBookMutators.AddRange(runConfigurationData.AvailableBookMutators.StageMutators);
            }

            availableBookMutators.RemoveAll((i) => worldGenerationDbRo.GetSelectedVisitedStageMutators().Contains(i.Guid));
        }

        /// <summary>
        /// Returns the first book override, in configured order, whose target stage has not been
        /// offered yet and whose unlocking status effect either influences world gen for the party
        /// or is present on any friendly unit. Returns null when no override qualifies, and always
        /// on a daily challenge.
        /// </summary>
        static StageBookData GetForcedBookChoiceIfAnyAvailable(WorldGenerationDB.IReadonly worldGenerationDbRo, UnitCombatDB.IReadonly unitCombatDbRo,
                                                                StatusEffectDB.IReadonly statusEffectDbRo, RunConfigurationData runConfigurationData)
        {
            StageBookData forcedBookChoice = null;
            
            // There's no forced book choices on daily run 
            if (!worldGenerationDbRo.GetIsDailyChallenge())
            {
                foreach (BookOverride bookOverride in runConfigurationData.BookOverrides)
                {
                    // Already selected this book; skip this entry.
                    if (worldGenerationDbRo.GetSeenStageChoices().Contains(bookOverride.Book.TargetStage.Guid))
                    {
                        // An override whose stage was already offered is skipped before its status
                        // effect is checked, so a forced book is offered at most once per run.
                        continue;
                    }

                    // Is this status effect going to influence World Gen? If so, we need to force this book to show up
                    if (worldGenerationDbRo.GetPartyInformation().StatusEffectsInfluencingWorldGen.Contains(bookOverride.UnlockedByStatusEffect.Guid))
                    {
                        forcedBookChoice = bookOverride.Book;
                        break;
                    }

                    // If a friendly unit already has the StatusEffect, force this book as well
                    foreach (EntityHandle unitEntityHandle in unitCombatDbRo.GetUnitsOnTeam(Team.Friendly))
                    {
                        // The break inside only leaves the unit loop; the check below then ends
                        // the override loop.
                        if (statusEffectDbRo.TryFindStatusEffectInstanceHandle(unitEntityHandle, bookOverride.UnlockedByStatusEffect.Guid, out Handle<StatusEffect> _))
                        {
                            forcedBookChoice = bookOverride.Book;
                            break;
                        }
                    }

                    if (forcedBookChoice != null)
                    {
                        break;
                    }
                }
            }
            
            return forcedBookChoice;
        }
        
        /// <summary>
        /// Outside daily challenges every villain in the run configuration is a candidate. A daily
        /// challenge offers only its configured villain, and a failed lookup leaves the list empty
        /// after logging an error.
        /// </summary>
        static void GetAvailableVillainsForVillainChoiceSockets(List<VillainData> availableVillains, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            RunConfigurationData runConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDbRo, assetLibrary.GetOrLoadGlobalGameData());

            if (!worldGenerationDbRo.GetIsDailyChallenge())
            {
                availableVillains.AddRange(runConfigurationData.AvailableVillains);
            }
            else
            {
                if (!worldGenerationDbRo.TryGetCurrentDailyChallenge(out var currentRunActiveDailyChallenge))
                {
                    Log.Error(LogGroups.Gameplay, "Could not find active daily challenge when choosing stage books.");
                    return;
                }

                string villainDataGuid = currentRunActiveDailyChallenge.GetVillainGuid();
                if (!assetLibrary.TryGetData(villainDataGuid, out VillainData villainData))
                {
                    Log.Error(LogGroups.Gameplay, $"Could not find villain with guid {villainDataGuid}");
                    return;
                }

                availableVillains.Add(villainData);
            }
        }

        // Populate "book-based" generic book choice sockets with potential contents to pick from
        static void PopulateBookChoiceSockets(Stage stage, Chunk chunk, EntityHandle chunkHandle,
            StageGenerationWorkingData workingData, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary)
        {
            // Book sockets are gathered into a pooled list up front, so their count is known for
            // the forced-book slot, and the early return happens before any Reseed call or RNG
            // draw.
            using (GenericPools.GetList(out List<Socket> bookSockets, GetSocketsWithConnectionDescriptor(workingData.activeSockets, ConnectionDescriptorHash_chunk_book_choice)))
            {
                // Some chunk choices do not have any book sockets; return to skip the constructing the lists below.
                if (bookSockets.Count == 0)
                {
                    return;
                }
                
                RNG rng = worldState.GetWorldGenerationDB().GetRNG();
                WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
                UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
                StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
                GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                RunConfigurationData runConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDb, globalGameData);
                RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.WorldGeneration, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);

                int currentTier = worldGenerationDb.GetCurrentTier();
                StageGenerationDifficultyScalingData scalingData = runConfigurationData.GetDifficultyScalingDataForTier(currentTier);
                bool villainAboutToObtain = WorldGenerationHelper.IsCurrentStageDirectlyBeforeVillainEncounter(worldGenerationDb, assetLibrary);
                string villainGuid = worldGenerationDb.GetVillainGuid();
                int numBooksPerChoice = runConfigurationData.NumBooksPerChoice;
                
                // Resolved before the candidate list is built, because
                // GetAvailableBooksForBookChoiceSockets removes the forced book from the regular
                // candidates.
                StageBookData forcedBookChoice = GetForcedBookChoiceIfAnyAvailable(worldGenerationDb, unitCombatDbRo, statusEffectDbRo, runConfigurationData);
                
                // choiceToForce is a position in spawn order, not a socket index. Example: with 3
                // books per choice and 2 book sockets the draw is rng.Next(2), and a draw of 1
                // makes the forced book the second one spawned. With no forced book it stays -1
                // and never matches.
                int choiceToForce = forcedBookChoice != null
                    ? rng.Next(Math.Min(numBooksPerChoice, bookSockets.Count))
                    : -1;

                using (GenericPools.GetList(out List<StageBookData> availableBooks))
                {
                    GetAvailableBooksForBookChoiceSockets(availableBooks, forcedBookChoice, worldState, assetLibrary);

                    using (GenericPools.GetList(out List<StageMutatorData> availableBookMutators))
                    {
                        GetAvailableMutatorsForBookChoiceSockets(availableBookMutators, worldState, assetLibrary);

                        int numBooksSpawned = 0;
                        AnalyticsEvent.BookChoiceTriggeredEvent bookChoiceAnalytics = null;

                        foreach (Socket bookSocket in bookSockets)
                        {
                            // When the next stage is the villain encounter, the book choice is
                            // replaced entirely: the first book socket gets the villain's advance
                            // interactable and no book is spawned.
                            if (villainAboutToObtain && !string.IsNullOrEmpty(villainGuid) &&
                                assetLibrary.TryGetData(villainGuid, out VillainData villainData))
                            {
                                SpawnInteractableInSocket(bookSocket, villainData.AdvanceToVillainInteractable, workingData);
                                break;
                            }

                            StageBookData book;

                            if (choiceToForce == numBooksSpawned)
                            {
                                book = forcedBookChoice;
                            }
                            else
                            {
                                // With no regular books left the socket is skipped without being
                                // counted. numBooksSpawned therefore still tracks placed books,
                                // and a forced slot not yet reached can still land on a later
                                // socket.
                                if (availableBooks.Count <= 0)
                                {
                                    continue;
                                }

                                book = availableBooks.RandomElement(rng, out var _);
                                availableBooks.Remove(book);
                            }

                            // Marking the target stage as seen at placement time keeps the same
                            // stage out of later book choices and out of forced overrides.
                            worldGenerationDb.AddSeenStageChoice(book.TargetStage.Guid);

                            StageMutatorData bookMutator = null;
                            CurrencyType currencyType = CurrencyType.NONE;

                            // Each book in a choice gets a different mutator. When mutators run
                            // out the book still spawns, without one, and an error is logged.
                            if (availableBookMutators.Count > 0)
                            {
                                bookMutator = availableBookMutators.RandomElement(rng, out var _);
                                availableBookMutators.Remove(bookMutator);
                            }
                            else
                            {
                                Log.Error(LogGroups.Gameplay, $"No book mutators remained unselected when book choice socket was being populated: {stage} chunkHandle:{chunkHandle}");
                            }
                            
                            if (bookMutator != null)
                            {
                                bool isRanked = worldState.GetWorldGenerationDBRo().GetIsRankedRun();

                                // One analytics event covers the whole choice. It is created with
                                // the first book that has a mutator and queued once after the
                                // loop, even for unranked runs, where its options stay empty.
                                if (bookChoiceAnalytics == null)
                                {
                                    bookChoiceAnalytics = new AnalyticsEvent.BookChoiceTriggeredEvent
                                    {
                                        isRanked = isRanked,
                                        difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldState.GetWorldGenerationDBRo().GetRunDifficultyLevel()),
                                        runType = WorldGenerationHelper.GetRunType(worldState.GetWorldGenerationDBRo()).ToString()
                                    };
                                }

                                // In ranked runs the first three empty option slots are filled in
                                // spawn order; any further mutators are not recorded.
                                if (isRanked)
                                {
                                    if (string.IsNullOrEmpty(bookChoiceAnalytics.option1))
                                    {
                                        bookChoiceAnalytics.option1 = bookMutator.Guid;
                                    }
                                    else if (string.IsNullOrEmpty(bookChoiceAnalytics.option2))
                                    {
                                        bookChoiceAnalytics.option2 = bookMutator.Guid;
                                    }
                                    else if (string.IsNullOrEmpty(bookChoiceAnalytics.option3))
                                    {
                                        bookChoiceAnalytics.option3 = bookMutator.Guid;
                                    }

                                    // Currency applies only in ranked runs. A mutator that grants
                                    // both run currency and glyphs gets a coin flip between Run
                                    // and Gold. One that grants only one of them gets that type,
                                    // and otherwise the type stays NONE.
                                    if (bookMutator.RunCurrencyGainedOnSelection > 0 && bookMutator.GlyphsGainedOnSelection > 0)
                                    {
                                        currencyType = rng.NextBool() ? CurrencyType.Run : CurrencyType.Gold;
                                    }
                                    else if (bookMutator.RunCurrencyGainedOnSelection > 0)
                                    {
                                        currencyType = CurrencyType.Run;
                                    }
                                    else if (bookMutator.GlyphsGainedOnSelection > 0)
                                    {
                                        currencyType = CurrencyType.Gold;
                                    }
                                }
                            }

                            SpawnBookInSocket(bookSocket, book, bookMutator, currencyType, workingData);

                            ++numBooksSpawned;
                            // Stops once numBooksPerChoice books are placed, leaving any extra
                            // book sockets empty.
                            if (numBooksSpawned >= numBooksPerChoice)
                            {
                                break;
                            }
                        }

                        if (bookChoiceAnalytics != null)
                        {
                            Analytics.QueuePending(bookChoiceAnalytics, worldEngineRo.AnalyticsIdentity, AnalyticsEvent.ProducerType.Server);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields run configuration books whose target stage appears among the visited
        /// stages. The configuration is looked up when enumeration starts, not when this method is
        /// called.
        /// </summary>
        static IEnumerable<StageBookData> GetStageBooksUsedThisRun(WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            List<StageBookData> availableBooks = WorldGenerationHelper.CurrentRunConfigurationData( worldGenerationDbRo, assetLibrary.GetOrLoadGlobalGameData()).AvailableBooks;
            foreach (var book in availableBooks)
            {
                if (worldGenerationDbRo.GetVisitedStages().Contains(book.TargetStage.Guid))
                {
                    yield return book;
                }
            }
        }

        /// <summary>
        /// Each villain choice socket gets the vote interactable of a distinct, randomly drawn
        /// villain, and that villain is registered as pending in WorldGenerationDB. Once candidates
        /// run out, the remaining sockets stay empty.
        /// </summary>
        static void PopulateVillainChoiceSockets(Stage stage, Chunk chunk, EntityHandle chunkHandle,
            StageGenerationWorkingData workingData, WorldState worldState, AssetLibrary assetLibrary)
        {
            RNG rng = worldState.GetWorldGenerationDB().GetRNG();
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.WorldGeneration, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);

            using (GenericPools.GetList(out List<VillainData> availableVillains))
            {
                GetAvailableVillainsForVillainChoiceSockets(availableVillains, worldState, assetLibrary);
                // The socket filter is lazy, which works here because spawning only appends to
                // entities and never to activeSockets during the enumeration.
                foreach (Socket villainSocket in GetSocketsWithConnectionDescriptor(workingData.activeSockets, ConnectionDescriptorHash_chunk_villain_choice))
                {
                    if (availableVillains.Count == 0)
                    {
                        return;
                    }
                    
                    VillainData villainData = availableVillains.RandomElement(rng, out int _);
                    availableVillains.Remove(villainData);
                    SpawnInteractableInSocket(villainSocket, villainData.VoteInteractable, workingData);
                    worldGenerationDb.AddPendingVillain(villainData.Guid);
                }
            }
        }
        
        /// <summary>
        /// Class choices exist only in daily challenges; otherwise the method returns before
        /// touching any socket. Classes and trinkets are paired by list position rather than drawn
        /// at random: the first class socket gets the first class and the first trinket, and so on.
        /// </summary>
        static void PopulateClassChoiceSockets(Stage stage, Chunk chunk, EntityHandle chunkHandle,
            StageGenerationWorkingData workingData, WorldState worldState, AssetLibrary assetLibrary)
        {
            RNG rng = worldState.GetWorldGenerationDB().GetRNG();
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.WorldGeneration, 0, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, worldState, assetLibrary);

            using (GenericPools.GetList(out List<CharacterClassData> availableClasses))
            using (GenericPools.GetList(out List<TrinketData> availableTrinkets))
            {
                if (!worldGenerationDb.TryGetCurrentDailyChallenge(out var activeDailyChallenge))
                {
                    return;
                }
                // Class guids that do not resolve are skipped without an error.
                foreach (string classGuid in activeDailyChallenge.GetCharacterClassGuids())
                {
                    if(assetLibrary.TryGetData(classGuid, out CharacterClassData characterClassData))
                    {
                        availableClasses.Add(characterClassData);
                    }
                }

                // Trinket entries that are empty, do not resolve or are marked work in progress
                // are left out of the list.
                foreach (string trinketGuid in activeDailyChallenge.GetTrinketGuids())
                {
                    if (!string.IsNullOrEmpty(trinketGuid))
                    {
                        if (assetLibrary.TryGetData(trinketGuid, out TrinketData trinketData) && !trinketData.IsWorkInProgress)
                        {
                            availableTrinkets.Add(trinketData);
                        }
                    }
                }

                Log.Assert(LogGroups.Gameplay, availableClasses.Count == availableTrinkets.Count, "Expected daily run class and trinket count to be equal");
                foreach (Socket classSocket in GetSocketsWithConnectionDescriptor(workingData.activeSockets, ConnectionDescriptorHash_chunk_class_choice))
                {
                    if (availableClasses.Count == 0)
                    {
                        return;
                    }

                    // Classes are taken in list order. When no trinket is left, the socket's
                    // entity gets an empty auxiliary id.
                    CharacterClassData characterClass = availableClasses[0];
                    availableClasses.RemoveAt(0);
                    
                    TrinketData trinket = null;
                    if (availableTrinkets.Count > 0)
                    {
                        trinket = availableTrinkets[0];
                        availableTrinkets.RemoveAt(0);
                    }

                    SpawnClassSelectInSocket(classSocket, characterClass, trinket, workingData);
                }
            }
        }
 
        /// <summary>
        /// A lazy filter over activeSockets. Callers must not add sockets to activeSockets while
        /// they enumerate it.
        /// </summary>
        static IEnumerable<Socket> GetSocketsWithConnectionDescriptor(List<Socket> activeSockets, string tag)
        {
            foreach (var socket in activeSockets)
            {
                if (socket.connectionDescriptors.Contains(tag))
                {
                    yield return socket;
                }
            }
        }

        /// <summary>
        /// Fills rewards for one chunk choice. Core and then bonus rewards are drawn by weight, and
        /// the draw is repeated up to maxRewardPoolTries times until the sorted combination differs
        /// from every combo recorded this cycle. Guaranteed rewards for the stage's completed
        /// encounter count are then appended. If the challenge type has no reward configuration, or
        /// asks for zero core and zero bonus rewards, rewards is left untouched and no combo is
        /// recorded.
        /// </summary>
        private static void RollEncounterRewards(Stage stage, CombatEncounterChallengeType challengeType, GlobalGameData globalGameData, RNG rng,
                                                        WorldGenerationDB.IReadonly worldGenerationDbRo, List<List<string>> usedRewardCombosThisSelectionCycle, List<string> rewards)
        {
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            RunConfigurationData runConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDbRo, globalGameData);
            StageGenerationDifficultyScalingData difficultyScalingData = runConfigurationData.GetDifficultyScalingDataForTier(currentTier);
            if (difficultyScalingData.EncounterRewardConfigurationData.TryGetRewardsForChallengeType(challengeType, out CombatEncounterRewardsForChallengeType rewardsForChallengeType))
            {
                if (rewardsForChallengeType.NumCoreRewards > 0 || rewardsForChallengeType.NumBonusRewards > 0)
                {
                    using (GenericPools.GetList(out List<CombatEncounterRewardData> availableCoreRewards))
                    using (GenericPools.GetList(out List<CombatEncounterRewardData> availableBonusRewards))
                    {
                        CombatEncounterRewardPoolData rewardPool = difficultyScalingData.EncounterRewardPoolData;
                        // Both lists keep only the highest requirement tier reached, so the
                        // candidates change as the stage's completed encounter count rises.
                        GetCoreAndBonusRewards(challengeType, worldGenerationDbRo, rewardPool, availableCoreRewards, availableBonusRewards);

                        // Roll for the rewards until we find a fresh combination (that we haven't seen this cycle),
                        // or until we have a certain number of tries (in which case we just give up and see a repeat).
                        bool foundUniqueCombo = false;

                        // This pooled list is not released here. It is appended to
                        // usedRewardCombosThisSelectionCycle, and releasing it falls to that
                        // list's owner; PopulateChunkChoiceSockets does so in its finally block.
                        List<string> usedRewardCombo = GenericPools.GetList<string>();
                        
                        for (int tryCounter = 0; tryCounter < maxRewardPoolTries; tryCounter++)
                        {
                            // Each try starts from an empty list, so only the last try's draw
                            // survives the loop.
                            rewards.Clear();

                            AddWeightedReward(rng, rewardPool.BaselineWeight, rewardsForChallengeType.NumCoreRewards,
                                rewards, availableCoreRewards, rewardsForChallengeType, usedRewardCombosThisSelectionCycle);

                            AddWeightedReward(rng, rewardPool.BaselineWeight, rewardsForChallengeType.NumBonusRewards,
                                rewards, availableBonusRewards, rewardsForChallengeType, usedRewardCombosThisSelectionCycle);

                            // The combo is a sorted copy, so the same rewards drawn in a different
                            // order count as the same combination. Guaranteed rewards are added
                            // only after the loop, so they take no part in the comparison.
                            usedRewardCombo.Clear();
                            usedRewardCombo.AddRange(rewards);
                            usedRewardCombo.Sort();

                            if (!AlreadySeenCombo(usedRewardCombosThisSelectionCycle, usedRewardCombo))
                            {
                                foundUniqueCombo = true;
                                break;
                            }
                        }

                        // Add the guaranteed rewards for the number of encounters completed this stage
                        int numEncountersCompletedThisStage = worldGenerationDbRo.GetNumEncountersCompletedThisStage();
                        
                        // Guaranteed rewards are appended after the rolled ones and are kept out
                        // of the recorded combo.
                        foreach (string guaranteedRewardInteractableGuid in rewardPool.GetGuaranteedRewardInteractableGuids(numEncountersCompletedThisStage))
                        {
                            rewards.Add(guaranteedRewardInteractableGuid);
                        }
                        
                        // After all tries fail, the last draw is kept and is still recorded as a
                        // combo for this cycle.
                        if (!foundUniqueCombo)
                        {
                            Log.Warning(LogGroups.Gameplay, $"Failed to find unique reward combo when adding chunk choice rewards after {maxRewardPoolTries} tries. Going with last generated combination");
                        }

                        // Mark this combo as used
                        usedRewardCombosThisSelectionCycle.Add(usedRewardCombo);
                    }
                }
            }
        }
        /// <summary>
        /// For core and for bonus rewards separately, keeps only the rewards of the highest
        /// requirement tier the stage has reached. Requirements above the completed count are
        /// dropped, and so are those below the highest reached. Example: with 3 encounters
        /// completed and requirements 0, 2, 2 and 5, the highest reached is 2, so the two rewards
        /// requiring 2 remain. With 1 encounter completed, only those requiring 0 remain.
        /// </summary>
        private static void GetCoreAndBonusRewards(CombatEncounterChallengeType challengeType, WorldGenerationDB.IReadonly worldGenerationDbRo, CombatEncounterRewardPoolData rewardPool, List<CombatEncounterRewardData> availableCoreRewards, List<CombatEncounterRewardData> availableBonusRewards)
        {
            int numEncountersCompletedThisStage = worldGenerationDbRo.GetNumEncountersCompletedThisStage();
            
            if (rewardPool.TryGetCoreRewardsForChallengeType(challengeType, out var coreRewards))
            {
                // Starts at 0, so with no higher requirement met, the rewards requiring 0 form the
                // pool.
                int highestValidNumRequiredCompletedStageEncounters = 0;
                foreach (CombatEncounterRewardData reward in coreRewards)
                {
                    var numReq = reward.NumRequiredCompletedStageEncounters;
                    if (numReq > highestValidNumRequiredCompletedStageEncounters && numReq <= numEncountersCompletedThisStage)
                    {
                        highestValidNumRequiredCompletedStageEncounters = reward.NumRequiredCompletedStageEncounters;
                    }
                }
                
                foreach (CombatEncounterRewardData reward in coreRewards)
                {
                    var numReq = reward.NumRequiredCompletedStageEncounters;
                    if (numReq >= highestValidNumRequiredCompletedStageEncounters && numReq <= numEncountersCompletedThisStage)
                    {
                        availableCoreRewards.Add(reward);
                    }
                }
            }
                            
            if (rewardPool.TryGetBonusRewardsForChallengeType(challengeType, out var bonusRewards))
            {
                int highestValidNumRequiredCompletedStageEncountersBonus = 0;
                foreach (CombatEncounterRewardData reward in bonusRewards)
                {
                    var numReq = reward.NumRequiredCompletedStageEncounters;
                    if (numReq > highestValidNumRequiredCompletedStageEncountersBonus && numReq <= numEncountersCompletedThisStage)
                    {
                        highestValidNumRequiredCompletedStageEncountersBonus = reward.NumRequiredCompletedStageEncounters;
                    }
                }
                
                foreach (CombatEncounterRewardData reward in bonusRewards)
                {
                    var numReq = reward.NumRequiredCompletedStageEncounters;
                    if (numReq >= highestValidNumRequiredCompletedStageEncountersBonus && numReq <= numEncountersCompletedThisStage)
                    {
                        availableBonusRewards.Add(reward);
                    }
                }
            }
        }

        /// <summary>
        /// Draws up to numRewards distinct rewards by ticket weight, without replacement. A reward
        /// that appears in any combo recorded this cycle has its weight capped at baselineWeight,
        /// which makes repeats less likely without forbidding them. Example: with a baseline of 10,
        /// a seen reward with 50 tickets weighs 10, while a seen reward with 5 tickets keeps 5.
        /// </summary>
        private static void AddWeightedReward(RNG rng, int baselineWeight, int numRewards, List<string> rewards, List<CombatEncounterRewardData> availableRewards, CombatEncounterRewardsForChallengeType rewardsForChallengeType, List<List<string>> usedRewardCombosThisSelectionCycle)
        {
            using (GenericPools.GetList(out List<(InteractableData rewardData, int weight)> weightedList))
            {
                foreach (CombatEncounterRewardData reward in availableRewards)
                {
                    var isPreviouslySeen = false;
                    // A reward counts as seen if its guid appears anywhere in any combo recorded
                    // this cycle, regardless of position or of which slot it filled.
                    foreach (var usedRewardCombo in usedRewardCombosThisSelectionCycle)
                    {
                        foreach (var rewardSeenThisCombo in usedRewardCombo)
                        {
                            if (rewardSeenThisCombo == reward.Reward?.Guid)
                            {
                                isPreviouslySeen = true;
                            }
                        }
                    }

                    weightedList.Add((reward.Reward, isPreviouslySeen && reward.Tickets > baselineWeight ? baselineWeight : reward.Tickets));
                }
                
                for (int i = 0; i < numRewards; i++)
                {
                    if (weightedList.Count == 0)
                    {
                        // We've selected all rewards we can
                        return;
                    }

                    // A ticket number from rng.Next(0, maxTickets) is mapped to an item by the
                    // helper. The picked entry is then removed by guid so it cannot be drawn
                    // twice. If the helper yields null, that draw adds nothing.
                    int maxTickets = TicketedItemHelper.DetermineMaxTickets(weightedList, i => i.weight);
                    var reward = TicketedItemHelper.PickTicketedItem(rng.Next(0, maxTickets), weightedList, i => i.weight, i => i.rewardData, null);
                    if (reward != null)
                    {
                        for (int j = 0; j < weightedList.Count; j++)
                        {
                            if (weightedList[j].rewardData?.Guid == reward.Guid)
                            {
                                weightedList.RemoveAt(j);
                                break;
                            }
                        }

                        rewards.Add(reward.Guid);
                    }
                }
            }
        }
        
        /// <summary>
        /// Compares sorted guid lists position by position, over the positions both lists have. A
        /// recorded combo matches when none of those positions differ.
        /// </summary>
        private static bool AlreadySeenCombo(List<List<string>> seenCombos, List<string> testCombo)
        {
            bool returnFlag = false;
            for (int i = 0; i < seenCombos.Count; i++)
            {
                var combo = seenCombos[i];
                var containsAll = true;
                for (int j = 0; j < combo.Count; j++)
                {
                    if (j < testCombo.Count && j < combo.Count && testCombo[j] != combo[j])
                    {
                        containsAll = false;
                        break;
                    }
                }
                
                if (containsAll)
                {
                    returnFlag = true;
                    break;
                }
            }

            return returnFlag;
        }
        
        /// <summary>
        /// Chooses the destination chunk for one tag and registers it, with freshly rolled rewards,
        /// as a pending chunk choice. Rewards are rolled first, so even a failed pick records its
        /// reward combo for the cycle. The stage-end tag draws from the end chunk set and does not
        /// mark the chunk as used for the run. Other tags draw from all chunk sets after filtering
        /// by this cycle's picks, tag, visual tier, run-wide use and player records.
        /// </summary>
        public static bool TryPickPendingChunkForGameplayTag(Stage stage, string gameplayTag, int layer, WorldEngine.IReadonly worldEngineRo,
                                                                WorldState worldState, AssetLibrary assetLibrary, List<Chunk> usedChunksThisSelectionCycle, List<List<string>> usedRewardCombosThisSelectionCycle, out Chunk chosenChunk)
        {
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();
            RNG rng = worldGenerationDb.GetRNG();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            chosenChunk = null;

            // Find the encounterChallengeType associated with the gameplayTag (used for determining encounter rewards)
            CombatEncounterChallengeType encounterChallengeType = CombatEncounterChallengeType.None;
            // A tag without descriptor data keeps the challenge type None, which
            // RollEncounterRewards then looks up like any other type.
            ConnectionDescriptor connectionDescriptor = StageGeneratorConnectionDescriptorHelper.ConnectionDescriptorWithGuid(gameplayTag, assetLibrary);

            if (connectionDescriptor != null && connectionDescriptor.StageGameplayTagData != null)
            {
                encounterChallengeType = connectionDescriptor.StageGameplayTagData.EncounterChallengeType;
            }

            // Roll for post-encounter rewards for this chunk choice
            using (GenericPools.GetList(out List<string> rewards))
            {
                RollEncounterRewards(stage, encounterChallengeType, globalGameData, rng, worldGenerationDb, usedRewardCombosThisSelectionCycle, rewards);

                // Finding the end chunk is somewhat special. There can only ever be one ChunkSet of "end choices" to route players back to the
                // stage end.
                if (gameplayTag == GameplayTagHash_stage_end)
                {
                    // Only one end chunk is drawn. If that one is already offered this cycle, the
                    // pick fails rather than trying another end chunk.
                    Chunk endChunk = stage.EndChunkSet.Chunks.RandomElement(worldGenerationDb.GetRNG(), out int index);
                    if (usedChunksThisSelectionCycle.Contains(endChunk))
                    {
                        return false;
                    }

                    usedChunksThisSelectionCycle.Add(endChunk);

                    worldGenerationDb.AddPendingChunkChoice(EntityHandle.InvalidEntity, endChunk.Guid, gameplayTag, rewards);
                    chosenChunk = endChunk;
                    return true;
                }

                // Find all chunks that could be chosen for the provided tag type, by looping over all ChunkSets
                // and finding all ChunkSockets that contain it. Then remove any unexpected entries.
                using (GenericPools.GetList(out List<Chunk> candidateChunkObjOptions))
                {
                    // A chunk listed in several chunk sets appears once per set. The filters below
                    // remove every copy of a chunk they reject.
                    CollectChunks(stage.ChunkSets, candidateChunkObjOptions);

                    // Remove any found chunk if this generation cycle we have already selected for this branching decision
                    candidateChunkObjOptions.RemoveAll(i => usedChunksThisSelectionCycle.Contains(i));

                    // The tag filter runs before the visual tier and used-chunk filters, and the
                    // refill below repeats it in the same order.
                    FilterOutChunksForGameplayTagMismatch(candidateChunkObjOptions, gameplayTag, assetLibrary);

                    FilterOutChunksForVisualTierMismatch(candidateChunkObjOptions, stage, layer, worldGenerationDb, assetLibrary);

                    // Now adjust chunks to not show chunks we have already seen in a run by default.
                    FilterOutUsedChunks(candidateChunkObjOptions, worldGenerationDb);

                    // If we ran out of unique chunk options available, re-add already used chunks 
                    // and re-filter (but retain the unique option list when randomly selecting)
                    if (candidateChunkObjOptions.Count == 0)
                    {
                        // The refill rebuilds candidates without the run-wide used filter. Only
                        // the chunks that fit this tag and visual tier are cleared from the run's
                        // used list, so the history of other tags is kept. Chunks already picked
                        // this cycle are removed again afterwards.
                        CollectChunks(stage.ChunkSets, candidateChunkObjOptions);
                        FilterOutChunksForGameplayTagMismatch(candidateChunkObjOptions, gameplayTag, assetLibrary);
                        FilterOutChunksForVisualTierMismatch(candidateChunkObjOptions, stage, layer, worldGenerationDb, assetLibrary);

                        // In the event we ran out of unused options, we destroy the cache of used chunks in the world DB itself. As we can
                        // only repeat chunks within a single, individual chunk selection in world gen (e.g. if you get shown the same branch twice).
                        worldGenerationDb.RemoveChunksFromUsedList(candidateChunkObjOptions.ConvertAll(i => i.Guid));
                        // Remove any found chunk if this generation cycle we have already selected for this branching decision
                        candidateChunkObjOptions.RemoveAll(i => usedChunksThisSelectionCycle.Contains(i));
                    }

                    // If we still didn't find anything, early out so we don't evaluate the rest.
                    if (candidateChunkObjOptions.Count == 0)
                    {
                        // Reached when even the refill finds nothing, or only chunks already
                        // offered this cycle.
                        return false;
                    }

                    // Filtering out options with PlayerRecordConditions
                    FilterOutChunksBasedOnPlayerRecord(candidateChunkObjOptions, worldEngineRo, worldState, assetLibrary);

                    // If the above set the chunk count to zero, return early.
                    if (candidateChunkObjOptions.Count == 0)
                    {
                        // Player-record conditions are applied after the refill, so a list emptied
                        // only by those conditions is not refilled, and the pick fails.
                        return false;
                    }

                    // Chose one chunk randomly from our pivot points for this pass
                    chosenChunk = candidateChunkObjOptions.RandomElement(worldGenerationDb.GetRNG(), out int _);
                    // The chosen chunk is recorded three ways: in this cycle's list so options
                    // stay distinct, in the run's used list so later selections avoid it, and as a
                    // pending choice carrying the rolled rewards.
                    usedChunksThisSelectionCycle.Add(chosenChunk);
                    worldGenerationDb.AddUsedChunk(chosenChunk.Guid);
                    worldGenerationDb.AddPendingChunkChoice(EntityHandle.InvalidEntity, chosenChunk.Guid, gameplayTag, rewards);
                    return true;
                }
            }
        }

        /// <summary>
        /// Chunks without conditions always stay; chunks with conditions stay only when some player
        /// meets all of them. Removal is deferred to a second list because the first loop
        /// enumerates potentialChunks.
        /// </summary>
        static void FilterOutChunksBasedOnPlayerRecord(List<Chunk> potentialChunks, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<Chunk> invalidChunks))
            {
                foreach (Chunk chunk in potentialChunks)
                {
                    if (chunk.requiredPlayerRecordConditions != null &&
                        chunk.requiredPlayerRecordConditions.Length > 0 &&
                        !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrueForAnyPlayer(chunk.requiredPlayerRecordConditions, worldEngineRo, worldStateRo,
                            assetLibrary))
                    {
                        invalidChunks.Add(chunk);
                    }
                }

                foreach (Chunk invalidChunk in invalidChunks)
                {
                    potentialChunks.Remove(invalidChunk);
                }
            }
        }

        /// <summary>
        /// Removes each chunk whose guid the run has already used, again collecting first and
        /// removing afterwards so the enumerated list is not changed mid-loop.
        /// </summary>
        static void FilterOutUsedChunks(List<Chunk> chunks, WorldGenerationDB.IReadonly worldGenerationDb)
        {
            using (GenericPools.GetList(out List<Chunk> usedChunks))
            {
                foreach (Chunk foundChunk in chunks)
                {
                    if (worldGenerationDb.GetUsedChunks().Contains(foundChunk.Guid))
                    {
                        usedChunks.Add(foundChunk);
                    }
                }

                foreach (Chunk usedChunk in usedChunks)
                {
                    chunks.Remove(usedChunk);
                }
            }
        }

        /// <summary>
        /// Appends to results without clearing it. The refill in TryPickPendingChunkForGameplayTag
        /// calls it only when the list is already empty.
        /// </summary>
        static void CollectChunks(ChunkSet chunkSet, List<Chunk> results)
        {
            results.AddRange(chunkSet.Chunks);
        }

        static void CollectChunks(List<ChunkSet> chunkSets, List<Chunk> results)
        {
            foreach (ChunkSet chunkSet in chunkSets)
            {
                CollectChunks(chunkSet, results);
            }
        }

        static void FilterOutChunksForGameplayTagMismatch(List<Chunk> chunks, string gameplayTag, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<string> tagList))
            using (GenericPools.GetList(out List<Chunk> chunksToRemove))
            {
                // The single tag is wrapped in a list so GameplayTagsMatch can be reused. The
                // matching rule itself lives in that helper.
                tagList.Add(gameplayTag);
                foreach (var chunk in chunks)
                {
                    if (!StageGeneratorConnectionDescriptorHelper.GameplayTagsMatch(tagList, chunk.gameplayTags, assetLibrary))
                    {
                        chunksToRemove.Add(chunk);
                    }
                }

                foreach (var chunkToRemove in chunksToRemove)
                {
                    chunks.Remove(chunkToRemove);
                }
            }
        }


        /// <summary>
        /// The visual tier comes from the command set's entry for this layer. A stage without
        /// visual progression data, a layer past the last entry, or tier 0 means no filtering.
        /// Otherwise a chunk stays only if its visual tag is listed for that tier, and a missing
        /// tier entry logs an error and leaves the list unfiltered.
        /// </summary>
        static void FilterOutChunksForVisualTierMismatch(List<Chunk> chunks, Stage stage, int layer, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            if (stage.VisualProgressionData == null)
            {
                return;
            }

            StageCommandSet commandSet = WorldGenerationHelper.CurrentCommandSet(worldGenerationDbRo, assetLibrary);

            int visualTier = 0;
            if (layer < commandSet.TagChoices.Count)
            {
                visualTier = commandSet.TagChoices[layer].VisualTier;
            }

            if (visualTier == 0)
            { // Zero means no restrictions
                return;
            }

            if (!stage.VisualProgressionData.TryGetEntryForVisualTier(visualTier, out StageVisualProgressionDataEntry visualProgressionEntry))
            {
                Log.Error(LogGroups.Gameplay, $"Attempting to apply visual tier information, but no entry was found. Layer:{layer}, Visual Tier:{visualTier}, Command Set:{commandSet.name}");
                return;
            }

            using (GenericPools.GetList(out List<Chunk> chunksToRemove))
            {
                // We ONLY match visual tags for expected chunks. Random SocketContent like reward chests aren't tagged visually.
                foreach (Chunk chunk in chunks)
                {
                    if (!visualProgressionEntry.VisualTags.Contains(chunk.visualTag))
                    {
                        chunksToRemove.Add(chunk);
                    }
                }

                foreach (Chunk chunkToRemove in chunksToRemove)
                {
                    chunks.Remove(chunkToRemove);
                }
            }
        }

        /// <summary>
        /// Returns the first content, in set order, that holds an entity whose data is an
        /// InteractableData routing to this tag. Entities whose class guid does not resolve are
        /// ignored, and a failed search logs an error.
        /// </summary>
        static bool TryFindSocketContentWithChunkCoiceForGameplayTag(SocketContentSet socketContentSet, string gameplayTag, AssetLibrary assetLibrary, out SocketContent foundSocketContent)
        {
            // Find the chunk choice SocketContent that corresponds to our desired choice type - these can have variations
            // per art group things
            foreach (SocketContent socketContent in socketContentSet.SocketContents)
            {
                foreach (WorldEntity entity in socketContent.entities)
                {
                    if (assetLibrary.TryGetData(entity.entityClassId, out BaseData entityData))
                    {
                        if (entityData is InteractableData interactableData && interactableData.GameplayTagForChunkSelection == gameplayTag)
                        {
                            foundSocketContent = socketContent;
                            return true;
                        }
                    }
                }
            }

            Log.Error(LogGroups.Gameplay, $"Could not find a SocketContent in {socketContentSet.name} that can take players to a chunk with tag {gameplayTag}");
            foundSocketContent = null;
            return false;
        }

        /// <summary>
        /// A tag is dropped once its recorded use count reaches the command set's maximum for it.
        /// Example: with a maximum of 2, a tag that WorldGenerationDB shows as used twice is no
        /// longer offered. The stage-end tag is exempt.
        /// </summary>
        static void FilterOutGameplayTagsAccordingToMaxCounts(List<string> tags, StageCommandSet commandSet, WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            // Enable multiple choice generation for certain game design tags in the command SO
            using (GenericPools.GetList(out List<string> invalidatedTags))
            {
                foreach (string foundGameplayTag in tags)
                {
                    // The end game tag is never allowed to max out as there only ever may be one in our logic
                    if (foundGameplayTag == GameplayTagHash_stage_end)
                    {
                        continue;
                    }

                    int maxCountForTag = commandSet.MaxCountForGameplayTag(foundGameplayTag);

                    if (worldGenerationDbRo.GetCountGameplayTagUsed(foundGameplayTag) >= maxCountForTag)
                    {
                        invalidatedTags.Add(foundGameplayTag);
                    }
                }

                foreach (string invalidatedTag in invalidatedTags)
                {
                    tags.Remove(invalidatedTag);
                }
            }
        }

        static void FilterOutSocketContentsAccordingToPlayerRecord(List<SocketContentConnectionDescriptorPair> availableSocketContents,
            WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList(out List<SocketContentConnectionDescriptorPair> invalidSocketContents))
            {
                foreach (var socketContentConnectionDescriptor in availableSocketContents)
                {
                    // The property pattern treats null and empty condition arrays alike, and such
                    // content always stays. Other content stays only when some player meets all of
                    // its conditions.
                    if (socketContentConnectionDescriptor.socketContent.requiredPlayerRecordConditions is not
                            { Length: > 0 })
                    {
                        continue;
                    }

                    if (!PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrueForAnyPlayer(
                            socketContentConnectionDescriptor.socketContent.requiredPlayerRecordConditions, worldEngineRo,
                            worldStateRo, assetLibrary))
                    {
                        invalidSocketContents.Add(socketContentConnectionDescriptor);
                    }
                }

                foreach (var invalidSocketContent in invalidSocketContents)
                {
                    availableSocketContents.Remove(invalidSocketContent);
                }
            }
        }

        /// <summary>
        /// Returns null for an empty list and a random candidate otherwise. Callers treat null as
        /// "no fitting content".
        /// </summary>
        static SocketContentConnectionDescriptorPair? SelectSocketContentToFillSocket(List<SocketContentConnectionDescriptorPair> potentialSocketContents, RNG rng)
        {
            if (potentialSocketContents.Count == 0)
            {
                return null;
            }

            if (potentialSocketContents.Count > 0)
            {
                return potentialSocketContents.RandomElement(rng, out _);
            }

            return null;
        }

        /// <summary>
        /// Places one SocketContent at a socket. Each child socket, combat socket and entity gets
        /// the socket's world transform composed with its own local offset, and its position and
        /// rotation fields are rewritten to the world values. Child sockets go to activeSockets,
        /// where the running socket passes pick them up.
        /// </summary>
        static void SpawnSocketContent(SocketContent socketContent, Socket spawnSocket, StageGenerationWorkingData workingData)
        {
            Log.Info(LogGroups.Gameplay, "Spawning " + socketContent.name + " in socket " + spawnSocket.name);

            // compute plug world transform
            var plug = socketContent.plug;
            // The plug's local position and rotation become a transform composed onto the socket's
            // world transform, socket first.
            FixTrans2 xfPlugToLocal = new FixTrans2(plug.position.ToFixVec2(), FixVec2.One, plug.rotation.ToFix());
            plug.worldTransform = spawnSocket.worldTransform * xfPlugToLocal;

            // push child sockets in world space
            foreach (Socket subSocket in socketContent.sockets)
            {
                // Each child is built anew from the content's entry and only the new object is
                // given world values, so the SocketContent's own child lists are not written to.
                Socket newSocket = new Socket(subSocket);
                FixTrans2 xfSubToLocal = new FixTrans2(subSocket.position.ToFixVec2(), FixVec2.One, subSocket.rotation.ToFix());
                newSocket.worldTransform = spawnSocket.worldTransform * xfSubToLocal;
                newSocket.position = new FixVec2Wrapper(newSocket.worldTransform.GetPosition());
                newSocket.rotation = new FixWrapper(newSocket.worldTransform.GetRotation());
                workingData.activeSockets.Add(newSocket);
            }

            // push child combat sockets in world space
            foreach (CombatSocket subCombatSocket in socketContent.combatSockets)
            {
                CombatSocket newCombatSocket = new CombatSocket(subCombatSocket);
                FixTrans2 xfSubToLocal = new FixTrans2(subCombatSocket.position.ToFixVec2(), FixVec2.One, subCombatSocket.rotation.ToFix());
                newCombatSocket.worldTransform = spawnSocket.worldTransform * xfSubToLocal;
                newCombatSocket.position = new FixVec2Wrapper(newCombatSocket.worldTransform.GetPosition());
                newCombatSocket.rotation = new FixWrapper(newCombatSocket.worldTransform.GetRotation());
                workingData.activeCombatSockets.Add(newCombatSocket);
            }

            // push child entities in world space
            foreach (WorldEntity worldEntity in socketContent.entities)
            {
                WorldEntity newWorldEntity = new WorldEntity(worldEntity);
                FixTrans2 xfSubToLocal = new FixTrans2(worldEntity.position.ToFixVec2(), FixVec2.One, worldEntity.rotation.ToFix());
                newWorldEntity.worldTransform = spawnSocket.worldTransform * xfSubToLocal;
                newWorldEntity.position = new FixVec2Wrapper(newWorldEntity.worldTransform.GetPosition());
                newWorldEntity.rotation = new FixWrapper(newWorldEntity.worldTransform.GetRotation());
                workingData.entities.Add(newWorldEntity);
            }
        }

        static void SpawnBookInSocket(Socket spawnSocket, StageBookData bookData, StageMutatorData mutatorData, CurrencyType currencyType, StageGenerationWorkingData workingData)
        {
            WorldEntity worldEntity = CreateWorldEntity<InteractableData>(spawnSocket, bookData.InteractableData, workingData);
            // The book interactable carries two auxiliary ids: the mutator guid, or an empty
            // string when there is none, and the book's own guid.
            // TryGenerateSpawnEntityWorldCommand later passes both, together with currencyType,
            // into the interactable spawn command.
            worldEntity.auxEntityClassId = mutatorData?.Guid ?? String.Empty;
            worldEntity.aux2EntityClassId = bookData.Guid;
            worldEntity.currencyType = currencyType;
            workingData.entities.Add(worldEntity);
        }

        static void SpawnClassSelectInSocket(Socket spawnSocket, CharacterClassData characterClassData, TrinketData trinketData, StageGenerationWorkingData workingData)
        {
            WorldEntity worldEntity = CreateWorldEntity<InteractableData>(spawnSocket, characterClassData.ClassSelectionInteractable, workingData);
            // The auxiliary id carries the trinket guid, or an empty string when no trinket was
            // paired with this class.
            worldEntity.auxEntityClassId = trinketData?.Guid ?? String.Empty;
            workingData.entities.Add(worldEntity);
        }

        static void SpawnInteractableInSocket(Socket spawnSocket, InteractableData interactableData, StageGenerationWorkingData workingData)
        {
            // A plain interactable with no auxiliary ids, used for villain votes and the
            // advance-to-villain interactable.
            WorldEntity worldEntity = CreateWorldEntity<InteractableData>(spawnSocket, interactableData, workingData);
            workingData.entities.Add(worldEntity);
        }

        /// <summary>
        /// Creates an entity at the local origin with zero rotation and unit scale, so its world
        /// transform equals the socket's. Callers add it to entities, usually after setting its
        /// auxiliary fields.
        /// </summary>
        static WorldEntity CreateWorldEntity<T>(Socket spawnSocket, T dataWithGuid,
            StageGenerationWorkingData workingData) where T : IGuid
        {
            WorldEntity newWorldEntity = new WorldEntity(dataWithGuid.Guid, false, new FixVec2Wrapper(FixVec2.Zero),
                new FixWrapper(Fix.Zero), new FixVec3Wrapper(FixVec3.One), null, null, -1, false);

            newWorldEntity.worldTransform = spawnSocket.worldTransform *
                                            new FixTrans2(newWorldEntity.position.ToFixVec2(), FixVec2.One,
                                                newWorldEntity.rotation.ToFix());
            newWorldEntity.position = new FixVec2Wrapper(newWorldEntity.worldTransform.GetPosition());
            newWorldEntity.rotation = new FixWrapper(newWorldEntity.worldTransform.GetRotation());
            return newWorldEntity;
        }

        /// <summary>
        /// Returns a new list of the pairs whose descriptor fits the socket according to
        /// CanSocketContentFitSocket, in the order of allSocketContents. Callers may change the
        /// returned list freely.
        /// </summary>
        static List<SocketContentConnectionDescriptorPair> AvailableSocketContentForSocket(Socket socket, List<SocketContentConnectionDescriptorPair> allSocketContents)
        {
            List<SocketContentConnectionDescriptorPair> foundMatches = new List<SocketContentConnectionDescriptorPair>();
            for (int i = 0; i < allSocketContents.Count; i++)
            {
                SocketContentConnectionDescriptorPair potentialSocketContent = allSocketContents[i];
                if (StageGeneratorConnectionDescriptorHelper.CanSocketContentFitSocket(potentialSocketContent.connectionDescriptor, socket))
                {
                    foundMatches.Add(potentialSocketContent);
                }
            }

            return foundMatches;
        }

        /// <summary>
        /// Pairs each content with its set's connection descriptor. A content that belongs to two
        /// sets yields two distinct pairs.
        /// </summary>
        static IEnumerable<SocketContentConnectionDescriptorPair> SocketContentsInSets(IEnumerable<SocketContentSet> sets)
        {
            foreach (SocketContentSet set in sets)
            {
                foreach (var socketContent in set.SocketContents)
                {
                    var pair = new SocketContentConnectionDescriptorPair {
                        socketContent = socketContent,
                        connectionDescriptor = set.ConnectionDescriptor
                    };
                    yield return pair;
                }
            }
        }

        /// <summary>
        /// Clears results first, then adds the stage's sets and the current tier's additional sets,
        /// in that order. Tier-specific content therefore joins the stage's own content in the same
        /// candidate pool.
        /// </summary>
        static void GatherStandardSocketContents(Stage stage, WorldGenerationDB.IReadonly worldGenerationDbRo, RunConfigurationData runConfigurationData, List<SocketContentConnectionDescriptorPair> results)
        {
            results.Clear();

            foreach (SocketContentConnectionDescriptorPair pair in SocketContentsInSets(stage.SocketContentSets))
            {
                results.Add(pair);
            }

            // Additional Content
            int currentTier = worldGenerationDbRo.GetCurrentTier();
            foreach (SocketContentConnectionDescriptorPair pair in SocketContentsInSets(runConfigurationData.GetDifficultyScalingDataForTier(currentTier).AdditionalSocketContentSets))
            {
                results.Add(pair);
            }
        }

        /// <summary>
        /// Rebuilds the same two sources as GatherStandardSocketContents and moves every pair that
        /// is both in usedSocketContents and fits this socket back to the available list. Pairs are
        /// matched by equality, so content and descriptor must both agree.
        /// </summary>
        static void TryCycleUsedSocketContentsBackIn(Stage stage, Socket socket, WorldGenerationDB.IReadonly worldGenerationDbRo, RunConfigurationData runConfigurationData, List<SocketContentConnectionDescriptorPair> allAvailableSocketContents, List<SocketContentConnectionDescriptorPair> usedSocketContents)
        {
            using (GenericPools.GetList(out List<SocketContentConnectionDescriptorPair> toAdd))
            {
                foreach (SocketContentConnectionDescriptorPair pair in SocketContentsInSets(stage.SocketContentSets))
                {
                    if (usedSocketContents.Contains(pair) && StageGeneratorConnectionDescriptorHelper.CanSocketContentFitSocket(pair.connectionDescriptor, socket))
                    {
                        toAdd.Add(pair);
                    }
                }

                int currentTier = worldGenerationDbRo.GetCurrentTier();
                foreach (SocketContentConnectionDescriptorPair pair in SocketContentsInSets(runConfigurationData.GetDifficultyScalingDataForTier(currentTier).
                                                                                                AdditionalSocketContentSets))
                {
                    if (usedSocketContents.Contains(pair) && StageGeneratorConnectionDescriptorHelper.CanSocketContentFitSocket(pair.connectionDescriptor, socket))
                    {
                        toAdd.Add(pair);
                    }
                }

                // Moving happens after both scans, so the used list is not changed while it is
                // being queried.
                foreach (SocketContentConnectionDescriptorPair pair in toAdd)
                {
                    usedSocketContents.Remove(pair);
                    allAvailableSocketContents.Add(pair);
                }
            }
        }

        /// <summary>
        /// Marks content the run has already used, as stored in WorldGenerationDB, as used for this
        /// pass. The rebuilt pair is added to usedList and removed from openList. Guids that no
        /// longer resolve are skipped.
        /// </summary>
        static void UpdatedUsedSocketContentSet(List<SocketContentConnectionDescriptorPair> openList, List<SocketContentConnectionDescriptorPair> usedList,
            WorldGenerationDB.IReadonly worldGenerationDB, AssetLibrary assetLibrary)
        {
            foreach (UsedSocketContent usedSocketContent in worldGenerationDB.GetUsedSocketContents())
            {
                string contentGuid = usedSocketContent.GetSocketContentGuid();
                string connectionDescriptor = usedSocketContent.GetConnectionDescriptor();

                if (assetLibrary.TryGetData(contentGuid, out SocketContent socketContent))
                {
                    SocketContentConnectionDescriptorPair pair = new SocketContentConnectionDescriptorPair{socketContent = socketContent, connectionDescriptor = connectionDescriptor};
                    usedList.Add(pair);
                    openList.Remove(pair);
                }
            }
        }

        /// <summary>
        /// Scratch state for generating one chunk. Every list comes from GenericPools in the
        /// constructor, so each instance needs exactly one ReleaseWorkingData call, and none of its
        /// lists may be used after that.
        /// </summary>
        public class StageGenerationWorkingData
        {
            /// <summary>
            /// Sockets still open for filling. It grows as spawned content adds child sockets and
            /// is cleared before the entity pass.
            /// </summary>
            public List<Socket> activeSockets;
            public List<CombatSocket> activeCombatSockets;
            public List<WorldEntity> entities;
            public List<GeneratedCombatEncounterData> combatEncounterData;
            /// <summary>
            /// During the standard pass these two lists split the candidate content pairs: chosen
            /// pairs move from availableSocketContent to usedSocketContents, and cycling moves them
            /// back.
            /// </summary>
            public List<SocketContentConnectionDescriptorPair> availableSocketContent;
            public List<SocketContentConnectionDescriptorPair> usedSocketContents;
            public List<CombatEncounter> usedEncounters;

            public StageGenerationWorkingData()
            {
                activeSockets = GenericPools.GetList<Socket>();
                activeCombatSockets = GenericPools.GetList<CombatSocket>();
                entities = GenericPools.GetList<WorldEntity>();
                combatEncounterData = GenericPools.GetList<GeneratedCombatEncounterData>();
                availableSocketContent = GenericPools.GetList<SocketContentConnectionDescriptorPair>();
                usedSocketContents = GenericPools.GetList<SocketContentConnectionDescriptorPair>();
                usedEncounters = GenericPools.GetList<CombatEncounter>();
            }

            public void ReleaseWorkingData()
            {
                GenericPools.Release(activeSockets);
                GenericPools.Release(activeCombatSockets);
                GenericPools.Release(entities);
                GenericPools.Release(combatEncounterData);
                GenericPools.Release(availableSocketContent);
                GenericPools.Release(usedEncounters);
                GenericPools.Release(usedSocketContents);
            }
        }

        /// <summary>
        /// Emits the stage's setup commands in a fixed order: an optional lighting chunk load, the
        /// spawn point, the unlock of a randomly drawn spawn chunk, and the stage objective, with
        /// an empty guid when there is none.
        /// </summary>
        public static void GenerateInitialStageSetupWorldCommands(GeneratedWorldData generatedWorld, RNG rng, AssetLibrary assetLibrary, List<WorldCommand> results)
        {
            if (generatedWorld.stage.LightingChunk != null)
            {
                var loadLightingStageChunkCommand = new WorldCommandLoadLightingStageChunk(new StageChunkData(
                    new List<string>() { generatedWorld.stage.LightingChunk.Guid }, StageWalkDirection.None, new List<StageChunkData>(),
                    new List<StageChunkData>(), -1, -1),
                    new List<StageChunkData>());
                results.Add(loadLightingStageChunkCommand);
            }

            // The spawn chunk is drawn with the rng passed in, not with the RNG held by
            // WorldGenerationDB.
            Chunk chunk = generatedWorld.stage.SpawnChunkSet.Chunks.RandomElement(rng, out int _);
            FixVec2 spawnPos = FixVec2.Zero;
            Fix spawnRot = Fix.Zero;

            // Only the first spawn point is used. A chunk without spawn points spawns at the
            // origin with zero rotation.
            if (chunk.spawnPoints.Length > 0)
            {
                spawnPos = chunk.spawnPoints[0].position.ToFixVec2();
                spawnRot = chunk.spawnPoints[0].rotation.ToFix();
            }

            WorldCommandSetSpawnPoint setSpawnPosition = new WorldCommandSetSpawnPoint(spawnPos, spawnRot);
            results.Add(setSpawnPosition);

            WorldCommandUnlockChunk unlockChunk = new WorldCommandUnlockChunk(chunk.Guid);
            results.Add(unlockChunk);

            WorldCommandSetStageObjective setStageObjective =
                new WorldCommandSetStageObjective(generatedWorld.stageObjective != null
                                                    ? generatedWorld.stageObjective.Guid : String.Empty);

            results.Add(setStageObjective);
        }

        /// <summary>
        /// Resolves the entity's class guid against unit, interactable and decoration data in that
        /// order, so the first kind that resolves decides the command. Units always spawn on the
        /// enemy team. When nothing resolves, an error is logged, command stays null and false is
        /// returned.
        /// </summary>
        public static bool TryGenerateSpawnEntityWorldCommand(WorldEntity entity, AssetLibrary assetLibrary, out WorldCommand command)
        {
            string dataClassGuid = entity.entityClassId;
            string auxClassGuid = entity.auxEntityClassId;
            string aux2ClassGuid = entity.aux2EntityClassId;
            CurrencyType currencyType = entity.currencyType;
            bool objective = entity.objective;
            FixVec2 pos = entity.position.ToFixVec2();
            Fix rot = entity.rotation.ToFix();
            FixVec3 scale = entity.scale.ToFixVec3();

            command = null;
            if (assetLibrary.TryGetData(dataClassGuid, out UnitData unitData, false))
            {
                Team team = Team.Enemy;
                // waveReinforcement is passed both negated and as is, so reinforcement units and
                // initial units get opposite values for those two arguments.
                command = new WorldCommandSpawnUnit(pos, pos, rot, team, objective, unitData.Guid, false, true, entity.scalingModel, entity.chunkLayerOfUnit, entity.groupSuffixIndex, !entity.waveReinforcement, true, entity.waveReinforcement);
            }
            else if (assetLibrary.TryGetData(dataClassGuid, out InteractableData interactableData, false))
            {
                command = new WorldCommandSpawnInteractable(pos, rot, interactableData.Guid, auxClassGuid, aux2ClassGuid, currencyType);
            }
            else if (assetLibrary.TryGetData(dataClassGuid, out DecorationData decorationData, false))
            {
                command = new WorldCommandSpawnDecoration(pos, rot, scale, decorationData.Guid);
            }
            else
            {
                Log.Error(LogGroups.Gameplay, "Error in world generation: trying to spawn an entity that doesn't have associated data: " + dataClassGuid);
            }

            return command != null;
        }
    }
}
