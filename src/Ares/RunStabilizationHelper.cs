/*
 * Reseeds an RNG from run state so that the same run seed, layer, variant, player count, player
 * and source give the same seed. The public Reseed picks either the world-generation RNG or the
 * world-state RNG and hands it to the private Reseed. That method folds those values into one int
 * and resets the RNG with it. The element helpers first retry random draws against a filter, then
 * fall back to filtering a pooled copy of the list.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class RunStabilizationHelper
    {
        public enum ReseedContext
        {
            WorldGeneration,
            Gameplay
        }
        
        public static void Reseed(ReseedContext context, int variant, EntityHandle playerHandle, EntityHandle sourceEntity, WorldState worldState, AssetLibrary assetLibrary)
        {
            var worldGenerationDb = worldState.GetWorldGenerationDB();
            // Starts as the world-state RNG, and the switch replaces it only for the two listed
            // contexts.
            var rng = worldState.GetRNG();
            
            switch (context)
            {
                case ReseedContext.WorldGeneration:
                    rng = worldGenerationDb.GetRNG();
                    break;
                case ReseedContext.Gameplay:
                    rng = worldState.GetRNG();
                    break;
            }
            
            Reseed(rng, worldState, variant, playerHandle, sourceEntity, assetLibrary);
        }
        public static bool TryGetStableRandomElement<T>(RNG rng, List<T> list, List<T> exclusionList, out T result) where T : class
        {
            result = null;
            // Only counts are compared: when the exclusion list is as long as the list, this
            // returns false without drawing, whatever the lists contain.
            if (list.Count == exclusionList.Count)
            {
                // All elements are excluded, so we can't get a random element
                return false;
            }

            return TryGetStableRandomElement(rng, list, t => !exclusionList.Contains(t), out result);
        }
        /// <summary>
        /// Draws up to 500 random elements and returns the first one that matches. How many RNG
        /// values are consumed depends on the misses, so the outcome repeats only if the RNG state
        /// and the list order repeat.
        /// </summary>
        public static bool TryGetStableRandomElement<T>(RNG rng, List<T> list, Predicate<T> match, out T result) where T : class
        {
            result = null;
            const int maxIterations = 500;
            int numIterations = 0;

            while (numIterations < maxIterations)
            {
                numIterations++;
                var randomElement = list.RandomElement(rng, out int _);
                if (!match(randomElement))
                {
                    continue;
                }

                result = randomElement;
                return true;
            }
            
            // We've failed to get a random element that matches the criteria after 500 iterations
            // so let's try to create a list of filtered elements and get a random element from that
            
            using var _ = GenericPools.GetList(out var filteredList, list);
            // Filters a pooled copy, so the caller's list is untouched, then draws once from the
            // survivors and returns that result as is.
            filteredList.RemoveAll(i => !match(i));
            return filteredList.TryGetRandomElement(rng, out result, out int _);
        }
        
        /// <summary>
        /// Appends every matching element without looking at what targetList already holds, so
        /// repeated calls can add duplicates.
        /// </summary>
        public static void AddToExclusionList<T>(List<T> sourceList, List<T> targetList, Predicate<T> match)
        {
            foreach (var element in sourceList)
            {
                if (match(element))
                {
                    targetList.Add(element);
                }
            }
        }
        
        static void Reseed(RNG rng, WorldState worldState, int variant, EntityHandle playerHandle, EntityHandle sourceHandle, AssetLibrary assetLibrary)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            InteractableDB.IReadonly interactableDbRo = worldState.GetInteractableDBRo();
            DraftContextDB.IReadonly draftContextDbRo = worldState.GetDraftContextDBRo();
            
            int runSeed = worldGenerationDbRo.GetRNGSeed();
            int numPlayers = worldGenerationDbRo.GetMaxPlayerCount();

            // With no source, the absolute layer counter is used. Otherwise the layer of the chunk
            // holding the source is used, or 0.
            int layer = sourceHandle.IsInvalid ? worldGenerationDbRo.GetAbsoluteLayerCounter() : GetLayerOfSourceEntity(sourceHandle, worldState, assetLibrary);
            
            // Interactables contribute their chunk-local identifier, quests contribute a hash of
            // their guid, and anything else contributes 0.
            int sourceHash = 0;
            if (sourceHandle.IsValid)
            {
                if (interactableDbRo.GetHasEntity(sourceHandle))
                {
                    sourceHash = interactableDbRo.GetChunkLocalIdentifier(sourceHandle);
                }
                else if (draftContextDbRo.TryGetIsQuest(sourceHandle, out bool isQuest, out string questGuid) && isQuest)
                {
                    sourceHash = ConsistentHash.GetHash(questGuid);
                }
            }

            int playerNumber = DeterminePlayerNumber(playerHandle, worldState);
            
            // Each input has its own multiplier. Example: runSeed 100, layer 2, variant 1, one
            // player, player number 0 and no source give 100+34642+11587+7879 = 54208, and 54208 ×
            // 21269 = 1152949952. Larger inputs exceed int range and wrap in an unchecked context.
            int combinedSeed = (runSeed + (layer) * 17321 + variant * 11587 + numPlayers * 7879 + playerNumber * 4391 + (sourceHash * 1847)) * 21269 ;
            
            rng.Reset(combinedSeed);
        }

        /// <summary>
        /// Returns the player's index among the run's players sorted by character class data id, so
        /// the number follows class rather than handle order. An invalid or absent player gets 0,
        /// which is also what the first sorted player gets.
        /// </summary>
        static int DeterminePlayerNumber(EntityHandle playerHandle, WorldState.IReadonly worldStateRo)
        {
            if (playerHandle.IsInvalid)
            {
                return 0;
            }
            
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldStateRo.GetCharacterClassDBRo();

            using var _ = GenericPools.GetList<EntityHandle>(out var otherPlayerEntityHandles);
            PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldStateRo.GetUnitCombatDBRo(), otherPlayerEntityHandles);
            
            // Check if our playerHandle is in the list
            if (!otherPlayerEntityHandles.Contains(playerHandle))
            {
                return 0;
            }
            
            // When either player lacks a class data id, the pair is ordered by handle instead.
            otherPlayerEntityHandles.Sort((playerHandleA, playerHandleB) =>
            {
                if (!characterClassDbRo.TryGetCharacterClassDataId(playerHandleA, out var characterDataIdA) ||
                    !characterClassDbRo.TryGetCharacterClassDataId(playerHandleB, out var characterDataIdB))
                {
                    return playerHandleA.CompareTo(playerHandleB);
                }

                return characterDataIdA.CompareTo(characterDataIdB);
            });
            
            return otherPlayerEntityHandles.IndexOf(playerHandle);
            
        }

        /// <summary>
        /// Returns 0 when the source has no world-board entry or its position lies in no chunk.
        /// </summary>
        static int GetLayerOfSourceEntity(EntityHandle sourceHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            WorldBoardDB.IReadonly worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();

            if (!worldBoardDbRo.GetHasEntity(sourceHandle))
            {
                return 0;
            }
            
            var chunkHandleForSource = ChunkHelper.ChunkContainingPosition(worldBoardDbRo.GetEntityPosition(sourceHandle), worldGenerationDbRo, worldBoardDbRo, scriptableObjectDbRo, assetLibrary);
            if (chunkHandleForSource.IsInvalid)
            {
                return 0;
            }
            
            return worldGenerationDbRo.GetChunkLayerAbsolute(chunkHandleForSource);
        }
    }
}
