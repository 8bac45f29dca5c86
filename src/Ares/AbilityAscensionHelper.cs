/*
 * Replaces an equipped ability with one of its ascensions, and checks whether a unit still has an
 * equipped ability worth offering an ascension draft for. AscendAbility updates player records,
 * records the change and swaps the ability through AbilityDBHelper. It then marks the new ability
 * as drafted and ascended. When every ability slot is filled and no candidate remains, it sends
 * AscensionsUnavailable to each other interactable. The query methods share one filter,
 * IsValidCandidateAbilityInUse. CanDraftAnyAscension applies it first with the draft DB's
 * previously seen base ability ids excluded, then with no exclusions.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class AbilityAscensionHelper
    {
        /// <summary>
        /// Performs one ascension for the drafting unit and returns the new ability-in-use handle
        /// that SwapAbility produced. draftInteractableHandle is used only to skip the interactable
        /// the draft came from when the others are closed off.
        /// </summary>
        public static WorldHandle.Handle<WorldHandle.AbilityInUse> AscendAbility(
            EntityHandle draftingUnitHandle,
            EntityHandle draftInteractableHandle,
            WorldHandle.Handle<WorldHandle.AbilityInUse> abilityToReplace,
            AbilityData ascendedAbilityData,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            AbilityDB abilityDbRw = worldState.GetAbilityDB();
            AbilityAscensionDraftDB.IReadonly abilityAscensionDraftDbRo = worldState.GetAbilityAscensionDraftDBRo();
            InteractableDB.IReadonly interactableDbRo = worldState.GetInteractableDBRo();

            // Order is important here for when we add the new ability, we want the new ascension's cost discount to be
            // correctly applied
            PlayerRecordUpdateParameters updateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
            PlayerRecordHelper.UpdatePlayerRecordsForAbilityAscended(draftingUnitHandle, ascendedAbilityData, updateParams, worldStateChanges);

            // The data id is read from abilityToReplace here, before SwapAbility below replaces
            // that ability, so the change pairs the ability being ascended from with the new
            // ascension's Guid.
            worldStateChanges.Add(new WorldStateChangeAbilityAscended(draftingUnitHandle, abilityDbRw.GetAbilityInUseDataId(draftingUnitHandle, abilityToReplace), ascendedAbilityData.Guid), skipLogging: false);

            WorldHandle.Handle<WorldHandle.AbilityInUse> newAscendedAbilityHandle = AbilityDBHelper.SwapAbility(
                draftingUnitHandle,
                abilityToReplace,
                ascendedAbilityData,
                worldEngine,
                worldState,
                assetLibrary,
                worldStateChanges);

            // Both calls come after the swap because SetAbilityAscended needs the handle
            // SwapAbility returned; the ascended ability's Guid is also recorded as drafted this
            // run.
            abilityDbRw.AddAbilityDraftedInRun(draftingUnitHandle, ascendedAbilityData.Guid);
            abilityDbRw.SetAbilityAscended(draftingUnitHandle, newAscendedAbilityHandle);

            // check to see if there are any empty ability locations after the ascension. if not, we need to see if there are any
            // other ascensions available or abilities in use that we can still ascend. if not, blocked off the doorway by
            // sending an event to the InteractionStateMachine to transition to the No Ascensions state
            List<int> allAbilityLocations = new List<int> { (int)AbilityLocationId.Center, (int)AbilityLocationId.TopLeft, (int)AbilityLocationId.TopRight, (int)AbilityLocationId.BottomLeft, (int)AbilityLocationId.BottomRight };
            // Searches the five slot ids listed above; -1 means none is free for this unit, which
            // is the only case where the closing check below runs.
            int indexOfFreeLocation = AbilityDBHelper.FindFreeLocationIndex(draftingUnitHandle, allAbilityLocations, abilityDbRw);
            // Other interactables are closed off only when every slot is filled and no ascension
            // is left, checked against the ability just ascended.
            if (indexOfFreeLocation == -1 && !CanDraftAnyAscension(draftingUnitHandle, newAscendedAbilityHandle, abilityAscensionDraftDbRo, abilityDbRw, assetLibrary))
            {
                // Every interactable except the one the draft came from gets the
                // AscensionsUnavailable trigger, synchronized only for the local client.
                foreach (EntityHandle interactableHandle in interactableDbRo.GetInteractables())
                {
                    if (interactableHandle != draftInteractableHandle)
                    {
                        InteractableHelper.TryTriggerStateTransitionForInteractable(InteractionStateTransitionTrigger.AscensionsUnavailable,
                            InteractionStateMachine.SynchronizationMode.InstancedForLocalClient,
                            draftingUnitHandle,
                            interactableHandle,
                            worldEngine,
                            worldState,
                            assetLibrary,
                            worldStateChanges);
                    }
                }
            }

            return newAscendedAbilityHandle;
        }

        /// <summary>
        /// Finds the first ability in use whose data lists ascendedAbilityData among its Ascensions
        /// and returns true with that handle. When nothing matches, value stays Invalid and the
        /// result is false. Abilities whose data id does not resolve in the asset library are
        /// skipped.
        /// </summary>
        public static bool TryFindAbilityInUseThatSupportsAscension(EntityHandle playerUnitHandle, AbilityData ascendedAbilityData, AbilityDB.IReadonly abilityDbRo, AssetLibrary assetLibrary, out WorldHandle.Handle<WorldHandle.AbilityInUse> value)
        {
            bool found = false;
            value = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
            IEnumerable<WorldHandle.Handle<WorldHandle.AbilityInUse>> abilitiesInUse = abilityDbRo.GetAllAbilitiesInUse(playerUnitHandle);
            foreach (WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle in abilitiesInUse)
            {
                string abilityDataId = abilityDbRo.GetAbilityInUseDataId(playerUnitHandle, abilityInUseHandle);
                if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                {
                    foreach (AbilityData currentAbilityDataAscension in abilityData.Ascensions)
                    {
                        if (currentAbilityDataAscension == ascendedAbilityData)
                        {
                            value = abilityInUseHandle;
                            found = true;
                            break;
                        }
                    }
                }

                // The inner break only leaves the ascension loop, so this second check is what
                // stops the outer loop at the first match.
                if (found)
                {
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Refills results in place with the player's abilities in use that pass
        /// IsValidCandidateAbilityInUse; earlier contents are cleared first, so a caller can reuse
        /// one list.
        /// </summary>
        public static void GetAbilitiesInUseToConsiderForAscension(EntityHandle playerUnitHandle,
            IReadOnlyCollection<string> excludedPreviouslySeenBaseAbilityDataIds,
            WorldHandle.Handle<WorldHandle.AbilityInUse> previousDraftedAbilityInUseToAscend,
            AbilityDB.IReadonly abilityDbRo,
            AssetLibrary assetLibrary,
            List<WorldHandle.Handle<WorldHandle.AbilityInUse>> results)
        {
            results.Clear();
            results.AddRange(abilityDbRo.GetAllAbilitiesInUse(playerUnitHandle));

            // Walks backward so RemoveAt(i) only shifts entries already checked. With five
            // entries, removing index 3 moves index 4 down to 3, which was already visited.
            for (int i = results.Count - 1; i >= 0; i--)
            {
                if (!IsValidCandidateAbilityInUse(results[i], playerUnitHandle, excludedPreviouslySeenBaseAbilityDataIds, previousDraftedAbilityInUseToAscend, abilityDbRo, assetLibrary))
                {
                    results.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// True when at least one ability in use passes the candidate filter. The first pass
        /// excludes base abilities already seen in the ascension draft. If none passes, the second
        /// pass uses an empty exclusion list, so an already seen ability still counts.
        /// </summary>
        public static bool CanDraftAnyAscension(
            EntityHandle playerUnitHandle,
            WorldHandle.Handle<WorldHandle.AbilityInUse> previousDraftedAbilityInUseToAscend,
            AbilityAscensionDraftDB.IReadonly abilityAscensionDraftDbRo,
            AbilityDB.IReadonly abilityDbRo,
            AssetLibrary assetLibrary)
        {
            bool hadAscension = false;
            // check preferring the exclusion first as it takes prescedence over not having a choice
            // of ascensions for each ability at all
            if (HasAbilityInUseToConsiderForAscension(playerUnitHandle, abilityAscensionDraftDbRo.PreviouslySeenBaseAbilityDataIds, previousDraftedAbilityInUseToAscend, abilityDbRo, assetLibrary))
            {
                hadAscension = true;
            }
            else
            {
                // if not found above try the same but without excluding
                hadAscension = HasAbilityInUseToConsiderForAscension(playerUnitHandle, Array.Empty<string>(), previousDraftedAbilityInUseToAscend, abilityDbRo, assetLibrary);
            }

            return hadAscension;
        }

        /// <summary>
        /// Uses the same filter as GetAbilitiesInUseToConsiderForAscension, but stops at the first
        /// passing ability and builds no list; returns false when the player has no abilities in
        /// use.
        /// </summary>
        private static bool HasAbilityInUseToConsiderForAscension(EntityHandle playerUnitHandle,
            IReadOnlyCollection<string> excludedPreviouslySeenBaseAbilityDataIds,
            WorldHandle.Handle<WorldHandle.AbilityInUse> previousDraftedAbilityInUseToAscend,
            AbilityDB.IReadonly abilityDbRo,
            AssetLibrary assetLibrary)
        {
            bool foundValidAbility = false;
            IEnumerable<WorldHandle.Handle<WorldHandle.AbilityInUse>> abilitiesToConsiderForAscension = abilityDbRo.GetAllAbilitiesInUse(playerUnitHandle);
            foreach (WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle in abilitiesToConsiderForAscension)
            {
                if (IsValidCandidateAbilityInUse(abilityHandle, playerUnitHandle, excludedPreviouslySeenBaseAbilityDataIds, previousDraftedAbilityInUseToAscend, abilityDbRo, assetLibrary))
                {
                    foundValidAbility = true;
                    break;
                }
            }

            return foundValidAbility;
        }

        /// <summary>
        /// An ability qualifies when its data resolves, it has at least one ascension, its Guid is
        /// not excluded, and it is either not previousDraftedAbilityInUseToAscend or has more than
        /// two ascensions. For example, the previously drafted ability with exactly two ascensions
        /// is rejected, while the same ability with three passes.
        /// </summary>
        private static bool IsValidCandidateAbilityInUse(
            WorldHandle.Handle<WorldHandle.AbilityInUse> candidateAbilityInUseHandle,
            EntityHandle playerUnitHandle,
            IReadOnlyCollection<string> excludedPreviouslySeenBaseAbilityDataIds,
            WorldHandle.Handle<WorldHandle.AbilityInUse> previousDraftedAbilityInUseToAscend,
            AbilityDB.IReadonly abilityDbRo,
            AssetLibrary assetLibrary)
        {
            return AbilityDBHelper.TryGetAbilityInUse(playerUnitHandle, candidateAbilityInUseHandle, abilityDbRo, assetLibrary, out AbilityData? abilityInfo)
                   && abilityInfo.Ascensions.Count > 0
                   && !excludedPreviouslySeenBaseAbilityDataIds.Contains(abilityInfo.Guid)
                   && (candidateAbilityInUseHandle != previousDraftedAbilityInUseToAscend
                       || abilityInfo.Ascensions.Count > 2);
        }
    }
}
