/*
 * Works out, for one player unit, which event choices of a sea breach interactable can be taken,
 * and queues a chosen one as a world-state change. The breach's interactable data must carry sea
 * breach event data. Each of its choices is then bound to an actual interactable instance on the
 * same chunk as the breach: the nth choice naming a given interactable type goes to the nth
 * instance of that type, in the order the interactable database enumerates them. Each bound choice
 * gets its availability from the instance's interaction state, and an available choice is marked
 * unavailable when its player-input transition cannot currently run. The activity check, the
 * reverse lookup from a choice instance back to breaches, and the trigger all build on these
 * steps, reading only through read-only views; only the trigger writes, by adding to the change
 * list it is given.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class SeaBreachHelper
    {
        /// <summary>
        /// Returns true at the first available choice state and false otherwise: for an invalid
        /// handle, a breach without event data or without a valid chunk, or no available choice.
        /// Because the sequence is lazy, the choices after the first available one are never
        /// evaluated.
        /// </summary>
        public static bool IsSeaBreachActive(EntityHandle playerUnitHandle, EntityHandle seaBreachInteractableHandle,
            WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var isSeaBreachActive = false;

            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, seaBreachInteractableHandle.IsValid,
                "Expected seaBreachInteractableHandle to be valid");

            // This repeats the asserted checks, so an invalid handle leads to false whatever the
            // assert itself does.
            if (playerUnitHandle.IsValid && seaBreachInteractableHandle.IsValid)
            {
                var eventChoiceStates = GetSeaBreachEventChoiceStates(playerUnitHandle, seaBreachInteractableHandle,
                    worldEngineRo, worldStateRo, assetLibrary);

                foreach (var eventChoiceState in eventChoiceStates)
                {
                    if (eventChoiceState.IsAvailableInCurrentState)
                    {
                        isSeaBreachActive = true;
                        break;
                    }
                }
            }

            return isSeaBreachActive;
        }

        /// <summary>
        /// Lazy iterator: nothing runs, the asserts included, until the caller enumerates. A state
        /// is yielded only for a choice that resolves to an instance on the breach's chunk and
        /// whose availability can be read. Other choices are dropped without notice, so fewer
        /// states than event choices may come back.
        /// </summary>
        public static IEnumerable<SeaBreachEventChoiceState> GetSeaBreachEventChoiceStates(
            EntityHandle playerUnitHandle, EntityHandle seaBreachInteractableHandle, WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, seaBreachInteractableHandle.IsValid,
                "Expected seaBreachInteractableHandle to be valid");

            var interactableDbRo = worldStateRo.GetInteractableDBRo();
            var worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
            var worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            var scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();

            if (TryGetSeaBreachEventData(playerUnitHandle, seaBreachInteractableHandle, interactableDbRo, assetLibrary,
                    out var seaBreachEventData))
            {
                // The breach's own position selects the chunk, and only instances on that chunk
                // can be bound to choices.
                var seaBreachOrigin = worldBoardDbRo.GetEntityPosition(seaBreachInteractableHandle);
                var seaBreachChunkHandle = ChunkHelper.ChunkContainingPosition(seaBreachOrigin, worldGenerationDbRo,
                    worldBoardDbRo, scriptableObjectDbRo, assetLibrary);

                // Without a valid chunk the sequence is empty.
                if (seaBreachChunkHandle.IsValid)
                {
                    // The pooled list is released when the using block ends, which in an iterator
                    // means when enumeration finishes or the enumerator is disposed.
                    using (GenericPools.GetList<(InteractableData interactableData, int index,
                        SeaBreachEventChoice choice)>(out var choiceTuples))
                    {
                        // track index of matching colliders as there may be multiple instances
                        // of a given interactable (ie: two crates) on a single chunk
                        foreach (var choice in seaBreachEventData.EventChoices)
                        {
                            // Counts the earlier choices of the same interactable type. Example:
                            // choices A, B, A produce the tuples (A,0), (B,0), (A,1), so the
                            // second A choice binds to the second A instance on the chunk.
                            var numMatchingTuples = 0;
                            foreach (var tuple in choiceTuples)
                            {
                                if (tuple.interactableData.Guid == choice.ChoiceInteractableReference.Guid)
                                    ++numMatchingTuples;
                            }

                            choiceTuples.Add((choice.ChoiceInteractableReference, numMatchingTuples, choice));
                        }

                        foreach (var choiceTuple in choiceTuples)
                        {
                            // Index n selects the (n+1)th instance of that type on the chunk; if
                            // the chunk holds fewer instances, the choice is skipped.
                            if (HasMatchingInteractableInstance(seaBreachChunkHandle, choiceTuple.interactableData,
                                    choiceTuple.index, worldBoardDbRo, worldGenerationDbRo, scriptableObjectDbRo,
                                    interactableDbRo, assetLibrary, out var matchedInteractableHandle))
                            {
                                // A false return drops the choice entirely; a true return supplies
                                // its base availability.
                                if (InteractableHelper.TryGetIsAvailableForEventChoiceInCurrentState(
                                        choiceTuple.interactableData, matchedInteractableHandle, playerUnitHandle,
                                        interactableDbRo, out var isAvailable))
                                {
                                    // Only an available choice can change here, becoming
                                    // unavailable when its player-input transition is blocked; an
                                    // unavailable choice stays unavailable.
                                    if (!IsSeaBreachTransitionValid(playerUnitHandle, matchedInteractableHandle,
                                            worldEngineRo, worldStateRo, assetLibrary))
                                        isAvailable = false;

                                    yield return SeaBreachEventChoiceState.Create(choiceTuple.choice,
                                        matchedInteractableHandle, isAvailable);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when three things hold: the instance has a current interaction state,
        /// that state has a transition triggered by player input, and CanTransition refuses that
        /// transition. If either lookup fails there is nothing to block, so the result is true.
        /// </summary>
        private static bool IsSeaBreachTransitionValid(EntityHandle playerUnitHandle, EntityHandle matchedInteractableHandle,
            WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var interactableDbRo = worldStateRo.GetInteractableDBRo();

            if (InteractableHelper.TryGetCurrentInteractionStateHandle(matchedInteractableHandle, playerUnitHandle,
                    interactableDbRo, assetLibrary, out _, out var interactionStateMachine,
                    out var currentInteractionStateHandle)
                && InteractableHelper.TryGetInteractionStateTransition(matchedInteractableHandle,
                    InteractionStateTransitionTrigger.PlayerInput, currentInteractionStateHandle, interactableDbRo,
                    assetLibrary, out interactionStateMachine, out var interactableTransition)
                && !InteractableHelper.CanTransition(playerUnitHandle, matchedInteractableHandle,
                    interactableTransition.GetTransitionHandle(), worldEngineRo, worldStateRo, assetLibrary,
                    out var failureReason))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse lookup that treats every interactable in the database as a possible breach and
        /// yields those with a choice state bound to the given instance. Interactables without sea
        /// breach event data yield no states and are passed over. Each candidate runs the full
        /// choice resolution, so the cost grows with the number of interactables times their
        /// choices.
        /// </summary>
        public static IEnumerable<EntityHandle> GetSeaBreachInteractablesForEventChoice(EntityHandle playerUnitHandle,
            EntityHandle eventChoiceInteractableHandle, WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var interactableDbRo = worldStateRo.GetInteractableDBRo();

            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, eventChoiceInteractableHandle.IsValid,
                "Expected eventChoiceInteractableHandle to be valid");

            if (playerUnitHandle.IsValid && eventChoiceInteractableHandle.IsValid)
            {
                var interactables = interactableDbRo.GetInteractables();
                foreach (var interactable in interactables)
                {
                    var interactableDbEntries = GetSeaBreachEventChoiceStates(playerUnitHandle, interactable,
                        worldEngineRo, worldStateRo, assetLibrary);
                    foreach (var interactableDbEntry in interactableDbEntries)
                    {
                        // Availability is not tested here, so a breach whose matching choice is
                        // currently unavailable is still yielded.
                        if (interactableDbEntry.EventChoiceInteractableHandle == eventChoiceInteractableHandle)
                        {
                            yield return interactable;
                            // This leaves only the inner loop, so each breach is yielded at most
                            // once and the scan moves on to the next interactable.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first valid breach found, or InvalidEntity when there is none; returning
        /// stops the lazy scan, so the remaining interactables are never checked.
        /// </summary>
        public static EntityHandle GetFirstSeaBreachInteractableForEventChoice(EntityHandle playerUnitHandle,
            EntityHandle eventChoiceInteractableHandle, WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            foreach (var interactableHandle in GetSeaBreachInteractablesForEventChoice(playerUnitHandle,
                         eventChoiceInteractableHandle, worldEngineRo, worldStateRo, assetLibrary))
            {
                if (interactableHandle.IsValid)
                {
                    return interactableHandle;
                }
            }

            return EntityHandle.InvalidEntity;
        }

        /// <summary>
        /// Adds a WorldStateChangeSeaBreachEventChoiceTriggered when the choice instance is
        /// currently available; otherwise it adds nothing and reports nothing. Availability here
        /// comes only from the instance's own state, without the player-input transition test that
        /// GetSeaBreachEventChoiceStates applies.
        /// </summary>
        public static void TriggerSeaBreachEventChoice(EntityHandle playerUnitHandle,
            EntityHandle seaBreachInteractableHandle, EntityHandle eventChoiceInteractableHandle,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, seaBreachInteractableHandle.IsValid,
                "Expected seaBreachInteractableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, eventChoiceInteractableHandle.IsValid,
                "Expected eventChoiceInteractableHandle to be valid");

            var interactableDbRo = worldStateRo.GetInteractableDBRo();
            var worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
            var worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            var scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();

            // The event data only has to exist; its contents are discarded.
            if (TryGetSeaBreachEventData(playerUnitHandle, seaBreachInteractableHandle, interactableDbRo, assetLibrary,
                    out _))
            {
                var eventChoiceChunkHandle = ChunkHelper.ChunkContainingPosition(
                    worldBoardDbRo.GetEntityPosition(eventChoiceInteractableHandle), worldGenerationDbRo,
                    worldBoardDbRo, scriptableObjectDbRo, assetLibrary);

                var seaBreachChunkHandle = ChunkHelper.ChunkContainingPosition(
                    worldBoardDbRo.GetEntityPosition(seaBreachInteractableHandle), worldGenerationDbRo, worldBoardDbRo,
                    scriptableObjectDbRo, assetLibrary);

                // Both positions must fall in valid chunks and in the same one, so a choice
                // instance on any other chunk is ignored.
                if (seaBreachChunkHandle.IsValid && eventChoiceChunkHandle.IsValid
                                                 && seaBreachChunkHandle == eventChoiceChunkHandle)
                {
                    var preCheckAvailable = false;
                    var isAvailable = false;
                    // Skips the guid lookup for handles that the interactable database does not
                    // hold.
                    if (interactableDbRo.GetHasEntity(eventChoiceInteractableHandle))
                    {
                        var interactableDataGuid =
                            interactableDbRo.GetInteractableDataGuid(eventChoiceInteractableHandle);

                        if (interactableDataGuid != null && !string.IsNullOrEmpty(interactableDataGuid) &&
                            assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
                        {
                            preCheckAvailable = InteractableHelper.TryGetIsAvailableForEventChoiceInCurrentState(
                                interactableData, eventChoiceInteractableHandle, playerUnitHandle, interactableDbRo,
                                out isAvailable);
                        }
                    }

                    // Both flags are needed, because isAvailable carries meaning only when the Try
                    // call succeeded.
                    if (preCheckAvailable && isAvailable)
                    {
                        worldStateChanges.Add(new WorldStateChangeSeaBreachEventChoiceTriggered(playerUnitHandle,
                            seaBreachInteractableHandle, eventChoiceInteractableHandle));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the breach's interactable data in the asset library by its data guid and asks
        /// that data for sea breach event data. The player handle is only checked for validity.
        /// Returns false with a null value when either handle is invalid, the guid is null or
        /// empty, or the asset is missing; otherwise it returns the data's own result.
        /// </summary>
        private static bool TryGetSeaBreachEventData(EntityHandle playerUnitHandle,
            EntityHandle seaBreachInteractableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary,
            out SeaBreachEventData value)
        {
            value = null;
            if (playerUnitHandle.IsValid && seaBreachInteractableHandle.IsValid)
            {
                var interactableDataGuid = interactableDbRo.GetInteractableDataGuid(seaBreachInteractableHandle);
                if (interactableDataGuid != null && !string.IsNullOrEmpty(interactableDataGuid) &&
                    assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData))
                {
                    return interactableData.TryGetSeaBreachEventData(out value);
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the matching instances on the chunk in enumeration order and returns the one at
        /// zero-based indexToMatch. Example: with indexToMatch 1 and three matching instances, the
        /// second instance is returned; with only one instance, the result is false with
        /// InvalidEntity.
        /// </summary>
        private static bool HasMatchingInteractableInstance(EntityHandle chunkHandle, InteractableData dataToMatch,
            int indexToMatch, WorldBoardDB.IReadonly worldBoardDbRo,
            WorldGenerationDB.IReadonly worldGenerationDbRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo,
            InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out EntityHandle interactableHandle)
        {
            var matchFound = false;
            interactableHandle = EntityHandle.InvalidEntity;

            var numMatchingInteractables = 0;
            foreach (var matchingInteractableOnChunk in GetInteractablesOfGivenTypeOnChunk(chunkHandle, dataToMatch,
                         interactableDbRo, worldGenerationDbRo, worldBoardDbRo, scriptableObjectDbRo, assetLibrary))
            {
                if (indexToMatch == numMatchingInteractables)
                {
                    interactableHandle = matchingInteractableOnChunk;
                    matchFound = true;
                    break;
                }

                ++numMatchingInteractables;
            }

            return matchFound;
        }

        /// <summary>
        /// Lazily filters all interactables by data guid and then by chunk, working out each
        /// candidate's chunk from its current position. The order follows GetInteractables, and the
        /// per-type indices built in GetSeaBreachEventChoiceStates rely on that order.
        /// </summary>
        private static IEnumerable<EntityHandle> GetInteractablesOfGivenTypeOnChunk(EntityHandle chunkHandle,
            InteractableData interactableDataToMatch, InteractableDB.IReadonly interactableDbRo,
            WorldGenerationDB.IReadonly worldGenerationDbRo, WorldBoardDB.IReadonly worldBoardDbRo,
            ScriptableObjectDB.IReadonly scriptableObjectDbRo, AssetLibrary assetLibrary)
        {
            var worldInteractables = interactableDbRo.GetInteractables();
            foreach (var worldInteractable in worldInteractables)
            {
                var interactableDataGuid = interactableDbRo.GetInteractableDataGuid(worldInteractable);
                // Instances with a missing guid or no asset are skipped; matching compares guids,
                // so separate data objects with equal guids still count as the same type.
                if (interactableDataGuid != null && !string.IsNullOrEmpty(interactableDataGuid) &&
                    assetLibrary.TryGetData(interactableDataGuid, out InteractableData interactableData)
                    && interactableData.Guid == interactableDataToMatch.Guid)
                {
                    var worldInteractablePosition = worldBoardDbRo.GetEntityPosition(worldInteractable);
                    var worldInteractableChunkHandle = ChunkHelper.ChunkContainingPosition(worldInteractablePosition,
                        worldGenerationDbRo, worldBoardDbRo, scriptableObjectDbRo, assetLibrary);
                    if (worldInteractableChunkHandle == chunkHandle)
                    {
                        yield return worldInteractable;
                    }
                }
            }
        }
    }
}
