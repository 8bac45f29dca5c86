/*
 * Spatial and progression queries over the current stage's chunks. Chunk bounds come from each
 * chunk entity's board position plus the local AABB in its Chunk asset, and points are tested
 * against them with inclusive edges. ChunkContainingPosition is the shared lookup that the
 * decoration and interactable scans use to assign an entity to a single chunk. The remaining
 * methods read connection and layer data from WorldGenerationDB. They decide whether a chunk
 * offers a choice, where its spawn point or exit portal lies, and how many chunk levels the stage
 * has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Stateless; each query takes only the read-only DBs it needs.
    /// </summary>
    public static class ChunkHelper
    {
        /// <summary>
        /// Scans the active stage chunks and returns the one whose world bounds contain the
        /// position, or InvalidEntity if none do. When bounds overlap, a non-Bridge chunk replaces
        /// any earlier match, while a Bridge only fills an empty result. For example, a point
        /// inside a Bridge listed after another chunk keeps the other chunk, and with two
        /// non-Bridge matches the later one in the list wins.
        /// </summary>
        public static EntityHandle ChunkContainingPosition(
            FixVec2 position, WorldGenerationDB.IReadonly worldGenerationDB, WorldBoardDB.IReadonly worldBoardDB,
            ScriptableObjectDB.IReadonly scriptableObjectDB, AssetLibrary assetLibrary
        )
        {
            EntityHandle positionInChunk = EntityHandle.InvalidEntity;

            foreach (EntityHandle activeStageChunkEntity in worldGenerationDB.GetActiveStageChunks())
            {
                // Skips chunks missing from the board, without a guid or data, still locked, or of
                // Lighting type. Short-circuiting means chunk is read only after TryGetData has
                // assigned it.
                if (!worldBoardDB.GetHasEntity(activeStageChunkEntity) ||
                    !scriptableObjectDB.TryGetGuid(activeStageChunkEntity, out string chunkId, false) ||
                    !assetLibrary.TryGetData(chunkId, out Chunk chunk, true) ||
                    !worldGenerationDB.GetChunkIsUnlocked(activeStageChunkEntity) ||
                    chunk.chunkType == ChunkType.Lighting)
                {
                    continue;
                }

                FixVec2 chunkPosition = worldBoardDB.GetEntityPosition(activeStageChunkEntity);

                // The chunk AABB is stored relative to the chunk origin; adding the board position
                // gives world space. For example, origin (10,0) with aabbMin (-5,-5) gives a world
                // min of (5,-5).
                FixVec2 chunkAabbMin = chunkPosition + chunk.aabbMin.ToFixVec2();
                FixVec2 chunkAabbMax = chunkPosition + chunk.aabbMax.ToFixVec2();
                if (IsPointInsideAABB(position, chunkAabbMin, chunkAabbMax))
                {
                    if (positionInChunk == EntityHandle.InvalidEntity || chunk.chunkType != ChunkType.Bridge)
                    {
                        positionInChunk = activeStageChunkEntity;
                    }
                }
            }

            return positionInChunk;
        }

        /// <summary>
        /// Counts unfinished combat zones whose position lies in the chunk's world AABB; it returns
        /// 0 when the chunk is not on the board or has no data. Unlike ChunkContainingPosition, it
        /// ignores unlock state and chunk type, so a zone in an overlap counts for each chunk
        /// queried.
        /// </summary>
        public static int NumActiveCombatZonesWithinChunk(
            EntityHandle chunkEntityHandle, WorldGenerationDB.IReadonly worldGenerationDB,
            WorldBoardDB.IReadonly worldBoardDB, ScriptableObjectDB.IReadonly scriptableObjectDB,
            CombatZoneDB.IReadonly combatZoneDB, AssetLibrary assetLibrary
        )
        {
            int numCombatZonesInChunk = 0;
            if (worldBoardDB.GetHasEntity(chunkEntityHandle) &&
                scriptableObjectDB.TryGetGuid(chunkEntityHandle, out string chunkDataId, false) &&
                assetLibrary.TryGetData(chunkDataId, out Chunk chunk, true))
            {
                FixVec2 chunkPosition = worldBoardDB.GetEntityPosition(chunkEntityHandle);

                FixVec2 chunkAabbMin = chunkPosition + chunk.aabbMin.ToFixVec2();
                FixVec2 chunkAabbMax = chunkPosition + chunk.aabbMax.ToFixVec2();

                foreach (var combatZoneEntityHandle in combatZoneDB.GetCombatZones())
                {
                    // Finished combats are skipped, so only active ones are counted.
                    if (CombatZoneDBHelper.IsCombatFinished(combatZoneEntityHandle, combatZoneDB))
                    {
                        continue;
                    }

                    var combatZoneWorldPosition = worldBoardDB.GetEntityPosition(combatZoneEntityHandle);

                    if (IsPointInsideAABB(combatZoneWorldPosition, chunkAabbMin, chunkAabbMax))
                    {
                        numCombatZonesInChunk++;
                    }
                }
            }

            return numCombatZonesInChunk;
        }

        /// <summary>
        /// Removes each decoration whose data guid matches the global chunk progress blocker and
        /// that ChunkContainingPosition places in the given chunk. A blocker in an overlap belongs
        /// only to the chunk that lookup picks.
        /// </summary>
        public static void RemoveProgressBlockersInChunk(
            EntityHandle chunkEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges
        )
        {
            var worldBoardDBRo = worldState.GetWorldBoardDBRo();
            var worldGenerationDBRo = worldState.GetWorldGenerationDBRo();
            var scriptableObjectDBRo = worldState.GetScriptableObjectDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var decorationData = globalGameData.GetChunkProgressBlocker();
            var decorationHandles = worldState.GetDecorationDBRo().GetDecorations();
            foreach (var decorationHandle in decorationHandles)
            {
                var handleChunk = ChunkContainingPosition(
                    worldBoardDBRo.GetEntityPosition(decorationHandle), worldGenerationDBRo, worldBoardDBRo,
                    scriptableObjectDBRo, assetLibrary);
                if (handleChunk != chunkEntityHandle)
                {
                    continue;
                }

                if (!scriptableObjectDBRo.TryGetGuid(decorationHandle, out string decorationDataGuid, false) ||
                    decorationDataGuid != decorationData.Guid)
                {
                    continue;
                }

                // Skips handles no longer present in the entity DB before calling RemoveEntity.
                if (!worldState.GetEntityDB().GetHasEntity(decorationHandle))
                {
                    continue;
                }

                EntityDBHelpers.RemoveEntity(worldState, decorationHandle);
            }

        }

        /// <summary>
        /// Inclusive on all four edges, so a point exactly on a shared border lies in both chunks
        /// and the tie-breaking in ChunkContainingPosition decides.
        /// </summary>
        private static bool IsPointInsideAABB(FixVec2 position, FixVec2 aabbMin, FixVec2 aabbMax)
        {
            return position.X >= aabbMin.X &&
                   position.Y >= aabbMin.Y &&
                   position.X <= aabbMax.X &&
                   position.Y <= aabbMax.Y;
        }

        /// <summary>
        /// A chunk offers an unlock choice only while its outgoing connections are still locked, it
        /// has at least two outgoing chunks, and no unfinished combat zone lies inside it. For
        /// example, a chunk with one outgoing chunk returns false whatever its combat state.
        /// </summary>
        public static bool DoesChunkHaveUnlockOptions(EntityHandle chunkHandle, WorldGenerationDB.IReadonly worldGenerationDBRo, WorldBoardDB.IReadonly worldBoardDB, ScriptableObjectDB.IReadonly scriptableObjectDB, CombatZoneDB.IReadonly combatZoneDB, AssetLibrary assetLibrary)
        {
            if (worldGenerationDBRo.GetChunkOutgoingConnectionsUnlocked(chunkHandle))
            {
                return false;
            }

            if (worldGenerationDBRo.GetNumOutgoingChunksForChunk(chunkHandle) < 2)
            {
                return false;
            }

            if (NumActiveCombatZonesWithinChunk(chunkHandle, worldGenerationDBRo, worldBoardDB, scriptableObjectDB, combatZoneDB, assetLibrary) > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the world position of the first spawn point in the chunk's data. It returns null
        /// when the chunk is absent from any of the three DBs, its data doesn't resolve, or it
        /// lists no spawn points.
        /// </summary>
        public static FixVec2? GetChunkSpawnPointWorldPosition(EntityHandle chunkHandle, WorldGenerationDB.IReadonly worldGenerationDBRo, WorldBoardDB.IReadonly worldBoardDBRo, ScriptableObjectDB.IReadonly scriptableObjectDBRo, AssetLibrary assetLibrary)
        {
            if (!worldGenerationDBRo.GetHasEntity(chunkHandle) ||
                !worldBoardDBRo.GetHasEntity(chunkHandle) ||
                !scriptableObjectDBRo.GetHasEntity(chunkHandle))
            {
                return null;
            }

            if (scriptableObjectDBRo.TryGetGuid(chunkHandle, out string chunkId, false) &&
                assetLibrary.TryGetData(chunkId, out Chunk chunk, true) &&
                chunk.spawnPoints.Length > 0)
            {
                FixVec2 chunkPosition = worldBoardDBRo.GetEntityPosition(chunkHandle);
                FixVec2 localPosition = chunk.spawnPoints[0].position.ToFixVec2();

                return chunkPosition + localPosition;
            }

            return null;
        }

        /// <summary>
        /// Same pattern as the spawn point lookup, using the first exit portal position. A null
        /// portal array also yields null.
        /// </summary>
        public static FixVec2? GetChunkExitPortalWorldPosition(EntityHandle chunkHandle, WorldGenerationDB.IReadonly worldGenerationDBRo, WorldBoardDB.IReadonly worldBoardDBRo, ScriptableObjectDB.IReadonly scriptableObjectDBRo, AssetLibrary assetLibrary)
        {
            if (!worldGenerationDBRo.GetHasEntity(chunkHandle) ||
                !worldBoardDBRo.GetHasEntity(chunkHandle) ||
                !scriptableObjectDBRo.GetHasEntity(chunkHandle))
            {
                return null;
            }

            if (scriptableObjectDBRo.TryGetGuid(chunkHandle, out string chunkId, false) &&
                assetLibrary.TryGetData(chunkId, out Chunk chunk, true) &&
                chunk.exitPortalPositions != null &&
                chunk.exitPortalPositions.Length > 0)
            {
                FixVec2 chunkPosition = worldBoardDBRo.GetEntityPosition(chunkHandle);
                FixVec2 localPosition = chunk.exitPortalPositions[0].ToFixVec2();

                return chunkPosition + localPosition;
            }

            return null;
        }

        /// <summary>
        /// Adds at most one entry: the interactable linked to the chunk's gameplay tag through its
        /// connection descriptor. A null descriptor, tag data or interactable adds nothing, and
        /// results is not cleared, so entries accumulate across calls.
        /// </summary>
        public static void GetInteractablesToSpawnOnChunk(EntityHandle chunkHandle, WorldGenerationDB.IReadonly worldGenerationDbRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo, GlobalGameData globalGameData, AssetLibrary assetLibrary, List<InteractableData> results)
        {
            ConnectionDescriptor connectionDescriptor = StageGeneratorConnectionDescriptorHelper.ConnectionDescriptorWithGuid(worldGenerationDbRo.GetChunkGameplayTag(chunkHandle), assetLibrary);

            if (connectionDescriptor != null && connectionDescriptor.StageGameplayTagData != null)
            {
                InteractableData interactableData = connectionDescriptor.StageGameplayTagData.InteractableToSpawn;

                if (interactableData != null)
                {
                    results.Add(interactableData);
                }
            }
        }

        /// <summary>
        /// Appends chunk-choice interactables that ChunkContainingPosition assigns to chunkHandle;
        /// results is not cleared first.
        /// </summary>
        public static void GetChunkChoiceInteractablesOnChunk(EntityHandle chunkHandle, WorldGenerationDB.IReadonly worldGenerationDbRo, WorldBoardDB.IReadonly worldBoardDbRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, List<EntityHandle> results)
        {
            foreach (EntityHandle interactableHandle in interactableDbRo.GetInteractables())
            {
                if (!IsInteractableChunkChoice(interactableHandle, interactableDbRo, assetLibrary))
                {
                    continue;
                }

                EntityHandle chunkContainingInteractable = ChunkContainingPosition(worldBoardDbRo.GetEntityPosition(interactableHandle), worldGenerationDbRo, worldBoardDbRo, scriptableObjectDbRo, assetLibrary);

                if (chunkContainingInteractable == chunkHandle)
                {
                    results.Add(interactableHandle);
                }
            }
        }

        /// <summary>
        /// An interactable counts as a chunk choice when its data resolves and names a non-empty
        /// GameplayTagForChunkSelection.
        /// </summary>
        private static bool IsInteractableChunkChoice(EntityHandle interactableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary)
        {
            string interactableGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);

            if (assetLibrary.TryGetData(interactableGuid, out InteractableData interactableData, true) && !string.IsNullOrEmpty(interactableData.GameplayTagForChunkSelection))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Treats the last entry of the active stage chunk list as the latest chunk; returns
        /// InvalidEntity when the list is empty.
        /// </summary>
        public static EntityHandle GetLatestChunkHandle(WorldGenerationDB.IReadonly worldGenerationDbRo)
        {
            var stageChunks = worldGenerationDbRo.GetActiveStageChunks();
            if (stageChunks.Count <= 0)
            {
                return EntityHandle.InvalidEntity;
            }

            return stageChunks[stageChunks.Count - 1];
        }

        /// <summary>
        /// The layer relative to stage start is zero-based, so +1 turns it into a count: a latest
        /// chunk at relative layer 2 gives 3 levels. Returns 0 before any chunk is active.
        /// </summary>
        public static int GetNumChunkLevelsUnlockedInCurrentStage(WorldGenerationDB.IReadonly worldGenerationDbRo, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            var latestChunkHandle = GetLatestChunkHandle(worldGenerationDbRo);
            if (latestChunkHandle.IsInvalid)
            {
                return 0;
            }

            return worldGenerationDbRo.GetChunkLayerRelativeToStageStart(latestChunkHandle) + 1;
        }

        /// <summary>
        /// The total is the current command set's tag choice count plus one, plus one more outside
        /// interstitial stages. For example, 4 tag choices give 5 in an interstitial stage and 6
        /// otherwise.
        /// </summary>
        public static int GetTotalNumChunkLevelsInCurrentStage(WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            if (string.IsNullOrEmpty(worldGenerationDbRo.GetStageGuid()))
            {
                //We are not in a valid stage yet
                return 0;
            }

            // The empty-guid check above returns 0 before the command set is read.
            int total = WorldGenerationHelper.CurrentCommandSet(worldGenerationDbRo, assetLibrary).TagChoices.Count + 1;

            if (!WorldGenerationHelper.IsCurrentStageInterstitial(worldGenerationDbRo, globalGameData))
            {
                total++;
            }
            return total;
        }
    }
}
