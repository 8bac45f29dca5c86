/*
 * Runs the ability ascension draft a player opens at an interactable: starting or resuming it,
 * rerolling its choices, pricing and gating rerolls, and ending it. Start hands off to the regular
 * unlock draft when that draft has free slots or is already active. Otherwise Start replays the
 * stored choices as a started change, warns when the draft is complete, or opens the draft and
 * makes the first roll through the reroll path. Each roll picks one ability in use and offers up
 * to two of its ascensions as choices that share that ability handle. It then charges the price of
 * that roll, stores the choices, bumps the roll count and emits a started change carrying the
 * price of the next roll. Draft state lives in AbilityAscensionDraftDB, keyed by player and
 * interactable, including a previously seen list of base abilities that the candidate search uses
 * as a filter.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using Unity.Mathematics;

namespace LansaLix.Ares
{
    public static class AbilityAscensionDraftHelper
    {
        /// <summary>
        /// Sentinel price reported when rerolling is not offered; the reroll path charges only when
        /// the price is above zero, so this value is never taken from the player.
        /// </summary>
        public const int CostForNoReroll = -1;

        /// <summary>
        /// Entry point for the interaction; if draftDataId does not load, it returns before any
        /// draft state is read or any change is recorded.
        /// </summary>
        public static void AbilityAscensionDraftStart(EntityHandle playerUnitHandle, EntityHandle interactableHandle, string draftDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");

            AbilityAscensionDraftDB abilityAscensionDraftDb = worldState.GetAbilityAscensionDraftDB();
            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();
            AbilityDraftDB.IReadonly abilityDraftDbRo = worldState.GetAbilityDraftDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();

            if (assetLibrary.TryGetData(draftDataId, out AbilityAscensionDraftData abilityAscensionDraftData) == false)
            {
                return;
            }

            // only 1 type of draft allowed at a time.  if you are in the middle of a regular one we'll just process that
            if (AbilityDraftHelper.GetAbilityUnlockDraftAvailableSlotCount(playerUnitHandle, abilityAscensionDraftData.BackupAbilityDraft, abilityDbRo) > 0 ||
                (abilityDraftDbRo.TryGetHasActiveDraft(playerUnitHandle, interactableHandle, out bool backupHasActive) && backupHasActive))
            {
                // Passes the backup draft's Guid as the data id and returns, so the ascension
                // draft is neither started nor read on this call.
                AbilityDraftHelper.AbilityUnlockDraftStart(playerUnitHandle, interactableHandle, abilityAscensionDraftData.BackupAbilityDraft.Guid,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
                return;
            }

            // Resume path: an active draft already holds rolled choices, so they are announced
            // again as stored instead of drawing new ones.
            if (abilityAscensionDraftDb.TryGetHasActiveDraft(playerUnitHandle, interactableHandle, out bool abilityAscensionHasActivebool) &&
                abilityAscensionHasActivebool &&
                abilityAscensionDraftDb.TryGetActiveDraftChoices(playerUnitHandle, interactableHandle, out IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> activeChoices))
            {
                using (GenericPools.GetList(out List<AbilityData> previousChoiceAbilityDatas))
                {
                    foreach (ActiveAbilityAscensionDraftChoice.IReadonly choice in activeChoices)
                    {
                        string ascensionAbility = choice.AscensionAbilityDataId;
                        if (assetLibrary.TryGetData(ascensionAbility, out AbilityData ascensionAbilityData))
                        {
                            previousChoiceAbilityDatas.Add(ascensionAbilityData);
                        }
                        else
                        {
                            // A single unloadable choice aborts the whole resume, so a partial set
                            // is never announced.
                            Log.Error(LogGroups.Gameplay, $"Unable to load AbilityData: {ascensionAbility} while loading existing choices for ability ascension draft for player: {playerUnitHandle} interactable: {interactableHandle}");
                            return;
                        }
                    }
                    
                    // An active draft with an empty stored list emits nothing; the loop above does
                    // nothing on an empty list, so this is where that case ends.
                    if (activeChoices.Count <= 0)
                    {
                        return;
                    }
                    
                    // The reroll path gives every choice in a set the same ability handle, so the
                    // first choice stands for the whole set.
                    Handle<AbilityInUse> ascendThisAbilityInUseHandle = activeChoices[0].AbilityToAscend;
                    if (ascendThisAbilityInUseHandle.IsValid == false || !AbilityDBHelper.TryGetAbilityInUse(playerUnitHandle, ascendThisAbilityInUseHandle, abilityDbRo, assetLibrary, out AbilityData ascendThisAbilityData))
                    {
                        return;
                    }
                    
                    bool isRerollAllowed = IsAbilityAscensionDraftRerollAllowed(playerUnitHandle, interactableHandle, abilityAscensionDraftDb, worldGenerationDbRo, assetLibrary);
                    // The stored count already includes the rolls made, so this prices the next
                    // reroll; after the opening roll the count is 1 and the price is the base
                    // cost.
                    abilityAscensionDraftDb.TryGetActiveDraftNumRolls(playerUnitHandle, interactableHandle, out int rerollNumber);
                    (CurrencyType, int) rerollCost = CalculateRerollCost(rerollNumber, abilityAscensionDraftData);
                    WorldStateChangeAbilityAscensionDraftStarted worldStateChangeAbilityStarted = new(playerUnitHandle, interactableHandle, ascendThisAbilityInUseHandle,
                        ascendThisAbilityData, previousChoiceAbilityDatas, isRerollAllowed, rerollCost.Item1, rerollCost.Item2);
                    worldStateChanges.Add(worldStateChangeAbilityStarted);
                }
            }
            else if (abilityAscensionDraftDb.TryGetHasCompleteDraft(playerUnitHandle, interactableHandle, out bool hasCompleteDraft) && hasCompleteDraft)
            {
                // A finished draft is never reopened; this call only logs.
                Log.Warning(LogGroups.Gameplay, $"Player {playerUnitHandle} trying to start draft for interactable {interactableHandle} but the draft has already ended");
            }
            else
            {
                // Recording the data id first is what lets the reroll path find the draft and its
                // data; with a roll count of zero, CanReroll lets this opening roll through and it
                // costs nothing.
                abilityAscensionDraftDb.TryStartDraft(playerUnitHandle, interactableHandle, draftDataId);
                RerollAbilityAscensionDraft(playerUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        
        /// <summary>
        /// Ends an active, not yet complete draft and returns whether the chosen id was among its
        /// current choices; an unknown id still ends the draft, and this method records no world
        /// change itself.
        /// </summary>
        public static bool AbilityAscensionDraftEnd(EntityHandle playerUnitHandle, EntityHandle interactableHandle, string ascendedAbilityDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            AbilityAscensionDraftDB abilityAscensionDraftDb = worldState.GetAbilityAscensionDraftDB();
            if (!abilityAscensionDraftDb.TryGetHasActiveDraft(playerUnitHandle, interactableHandle, out bool hasActiveDraft) || !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, "[AbilityAscensionDraftEnd] " +
                                                $"Player making draft choice but there is no active draft. [DDI] player: {playerUnitHandle} choice: {ascendedAbilityDataId} ");
                return false;
            }

            if (abilityAscensionDraftDb.TryGetHasCompleteDraft(playerUnitHandle, interactableHandle, out bool hasCompleteDraft) && hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {playerUnitHandle} making draft choice {ascendedAbilityDataId} but the draft has already ended");
                return false;
            }

            // Only the existence of the choice matters here; the found choice is discarded.
            bool draftChoiceFound = abilityAscensionDraftDb.TryGetActiveDraftChoice(playerUnitHandle, interactableHandle, ascendedAbilityDataId, out ActiveAbilityAscensionDraftChoice.IReadonly _);
            if (!draftChoiceFound)
            {
                Log.Warning(LogGroups.Gameplay, $"Draft choice {ascendedAbilityDataId} not found for player {playerUnitHandle}.  Ending draft without making any choice.");
            }

            // Reached only after both guards pass, so an inactive or already complete draft is
            // left as it was.
            abilityAscensionDraftDb.TryEndActiveDraft(playerUnitHandle, interactableHandle);
            
            return draftChoiceFound;
        }

        /// <summary>
        /// Reflects only the active draft data's AllowReroll flag, ignoring price and remaining
        /// options; this is the flag sent with started changes.
        /// </summary>
        public static bool IsAbilityAscensionDraftRerollAllowed(EntityHandle playerUnitHandle, EntityHandle interactableHandle, AbilityAscensionDraftDB.IReadonly abilityAscensionDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            return IsAbilityAscensionDraftRerollAllowedImpl(playerUnitHandle, interactableHandle, abilityAscensionDraftDbRo, worldGenerationDbRo, assetLibrary,
                out AbilityAscensionDraftData _);
        }
        /// <summary>
        /// Full gate used by the reroll path for every roll, the opening one included: the data
        /// flag, whether a fresh set can exist, and whether the player can pay.
        /// </summary>
        public static bool CanRerollAbilityAscensionDraft(EntityHandle playerUnitHandle, EntityHandle interactableHandle, AbilityAscensionDraftDB.IReadonly abilityAscensionDraftDbRo, AbilityDB.IReadonly abilityDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo,
            InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            // A missing or zero roll count means nothing has been rolled yet, so the opening roll
            // is always permitted, even when the data forbids rerolls or the player holds no
            // currency.
            if (!abilityAscensionDraftDbRo.TryGetActiveDraftNumRolls(playerUnitHandle, interactableHandle, out int rerollCount) || rerollCount == 0)
            {
                return true;
            }

            if (!IsAbilityAscensionDraftRerollAllowedImpl(
                playerUnitHandle, interactableHandle, abilityAscensionDraftDbRo, worldGenerationDbRo, assetLibrary, out AbilityAscensionDraftData abilityAscensionDraftData))
            {
                return false;
            }

            // The ability behind the set now on screen, or Invalid when no set is stored.
            Handle<AbilityInUse> previousDraftChoice = abilityAscensionDraftDbRo.TryGetActiveDraftChoices(playerUnitHandle, interactableHandle, out IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> previousChoices) && previousChoices.Count > 0
                ? previousChoices[0].AbilityToAscend
                : Handle<AbilityInUse>.Invalid;

            bool hasAscensions = false;
            // Searches for any other ability in use with at least one ascension, which could
            // supply a set unlike the current one.
            foreach (Handle<AbilityInUse> abilityInUseHandle in abilityDbRo.GetAllAbilitiesInUse(playerUnitHandle))
            {
                if (abilityInUseHandle == previousDraftChoice)
                {
                    continue;
                }

                if (AbilityDBHelper.TryGetAbilityInUse(playerUnitHandle, abilityInUseHandle, abilityDbRo, assetLibrary,
                    out AbilityData abilityData) && abilityData.Ascensions.Count > 0)
                {
                    hasAscensions = true;
                    break;
                }
            }

            // if there are no ascensions 
            if (!hasAscensions && previousDraftChoice.IsValid)
            {
                // With only the shown ability left, a different set needs at least three
                // ascensions: two ascensions form a single pair that is already shown, while three
                // form three pairs and leave two unseen.
                if (AbilityDBHelper.TryGetAbilityInUse(playerUnitHandle, previousDraftChoice, abilityDbRo, assetLibrary,
                    out AbilityData abilityData) && abilityData.Ascensions.Count < 3)
                {
                    // Cannot reroll when ascensions have been exhausted.  There are 3 and we've seen them all, or we've only seen 2 and ascensions are depleted
                    return false;
                }
            }

            (CurrencyType, int) rerollCost = CalculateRerollCost(rerollCount, abilityAscensionDraftData);
            // The price comes from the current count. For example, with count 2, base cost 20 and
            // increments [5], the player needs at least 25 of the base currency.
            if (inventoryDbRo.GetCurrencyAmount(playerUnitHandle, rerollCost.Item1) < rerollCost.Item2)
            {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Shared core of both reroll checks; the data out value is null when the draft id or its
        /// data cannot be found, and it is set even when AllowReroll is false.
        /// </summary>
        private static bool IsAbilityAscensionDraftRerollAllowedImpl(EntityHandle playerUnitHandle, EntityHandle interactableHandle, AbilityAscensionDraftDB.IReadonly abilityAscensionDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, out AbilityAscensionDraftData abilityAscensionDraftData)
        {
            abilityAscensionDraftData = null;
            if (!abilityAscensionDraftDbRo.TryGetActiveDraftDataId(playerUnitHandle, interactableHandle, out string draftDataId) ||
                !assetLibrary.TryGetData(draftDataId, out abilityAscensionDraftData))
            {
                return false;
            }

            if (!abilityAscensionDraftData.AllowReroll)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Draws a fresh set and records one roll, including the opening roll made by Start; each
        /// guard below returns with no change when the draft is inactive, complete, has no data or
        /// may not be rerolled.
        /// </summary>
        public static void RerollAbilityAscensionDraft(EntityHandle playerUnitHandle, EntityHandle interactableHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            RNG rng = worldState.GetRNG();
            AbilityAscensionDraftDB abilityAscensionDraftDb = worldState.GetAbilityAscensionDraftDB();

            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();

            InventoryDB.IReadonly inventoryDbRo = worldState.GetInventoryDBRo();

            if (!abilityAscensionDraftDb.TryGetHasActiveDraft(playerUnitHandle, interactableHandle, out bool hasActiveDraft) || !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {playerUnitHandle} trying to reroll ability ascension draft for interactable {interactableHandle} but the draft was never started");
                return;
            }

            if (abilityAscensionDraftDb.TryGetHasCompleteDraft(playerUnitHandle, interactableHandle, out bool hasCompleteDraft) && hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {playerUnitHandle} trying to start ability ascension draft for interactable {interactableHandle} but the draft has already ended");
                return;
            }

            if (!abilityAscensionDraftDb.TryGetActiveDraftDataId(playerUnitHandle, interactableHandle, out string draftDataId))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get draftDataId for interactable {interactableHandle} when player {playerUnitHandle} trying to reroll");
                return;
            }
            
            if (!assetLibrary.TryGetData(draftDataId, out AbilityAscensionDraftData abilityAscensionDraftData))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get AbilityAscensionDraftData for interactable {interactableHandle} with draftDataId: {draftDataId} when player {playerUnitHandle} trying to reroll");
                return;
            }
            
            // Runs after the data loads because the price below needs that data.
            if (!CanRerollAbilityAscensionDraft(playerUnitHandle, interactableHandle, abilityAscensionDraftDb, abilityDbRo, worldGenerationDbRo, inventoryDbRo, assetLibrary))
            {
                Log.Warning(LogGroups.Gameplay, $"Player {playerUnitHandle} trying to reroll item draft for interactable {interactableHandle} but reroll is not allowed");
                return;
            }

            int rerollNumber;
            // Roll count before this roll; it feeds the reseed and prices the charge, and it is 0
            // on the opening roll.
            abilityAscensionDraftDb.TryGetActiveDraftNumRolls(playerUnitHandle, interactableHandle, out rerollNumber);
            // Reseeding happens before any random draw below.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, rerollNumber, playerUnitHandle, interactableHandle, worldState, assetLibrary);

            using (GenericPools.GetList(out List<Handle<AbilityInUse>> abilitiesInUseToConsider))
            using (GenericPools.GetList(out List<AbilityData> newAscensionChoiceAbilities))
            using (GenericPools.GetList(out List<ActiveAbilityAscensionDraftChoice> newAscensionChoices))
            {
                // Ability behind the set currently shown, or Invalid on the opening roll; it is
                // passed to every candidate search and compared with the pick later.
                Handle<AbilityInUse> previousAbilityInUseToAscend = abilityAscensionDraftDb.TryGetActiveDraftChoices(playerUnitHandle, interactableHandle,
                    out IReadOnlyList<ActiveAbilityAscensionDraftChoice.IReadonly> previousChoices)
                        && previousChoices.Count > 0
                    ? previousChoices[0].AbilityToAscend
                    : Handle<AbilityInUse>.Invalid;

                // First pass filters candidates with the full previously seen list.
                AbilityAscensionHelper.GetAbilitiesInUseToConsiderForAscension(playerUnitHandle, abilityAscensionDraftDb.PreviouslySeenBaseAbilityDataIds, previousAbilityInUseToAscend,
                    abilityDbRo, assetLibrary, abilitiesInUseToConsider);

                // handle falling back to previously seen if we have no options
                if (abilitiesInUseToConsider.Count == 0 && abilityAscensionDraftDb.PreviouslySeenBaseAbilityDataIds.Count > 1)
                {
                    // take the last previously seen and make sure we can find some options with it 
                    string fallbackSeenAbilityId = abilityAscensionDraftDb.PreviouslySeenBaseAbilityDataIds[abilityAscensionDraftDb.PreviouslySeenBaseAbilityDataIds.Count - 1];
                    // This needs more than one seen id, because with a single entry the retry
                    // would pass the same one id again; with zero or one entry the code goes
                    // straight to the unfiltered pass.
                    AbilityAscensionHelper.GetAbilitiesInUseToConsiderForAscension(playerUnitHandle, new[] { fallbackSeenAbilityId }, previousAbilityInUseToAscend,
                        abilityDbRo, assetLibrary, abilitiesInUseToConsider);

                    // found some options using previously seen.  clear the previously seen list so it can start from scratch again
                    if (abilitiesInUseToConsider.Count > 0)
                    {
                        abilityAscensionDraftDb.ClearPreviouslySeenBaseAbilityDataIds();
                    }
                }

                // still no options found using previously seen, just use whatever has ascensions unfiltered for previously seen
                if (abilitiesInUseToConsider.Count == 0)
                {
                    // An empty filter list gives the widest search.
                    AbilityAscensionHelper.GetAbilitiesInUseToConsiderForAscension(playerUnitHandle, Array.Empty<string>(), previousAbilityInUseToAscend,
                        abilityDbRo, assetLibrary, abilitiesInUseToConsider);

                    if (abilitiesInUseToConsider.Count > 0)
                    {
                        abilityAscensionDraftDb.ClearPreviouslySeenBaseAbilityDataIds();
                    }
                    else
                    {
                        if (previousAbilityInUseToAscend.IsValid)
                        {
                            Log.Warning(LogGroups.Gameplay, $"Tried to reroll ability ascension draft for player: {playerUnitHandle} interactable: {interactableHandle}. " +
                                                                      $"No options besides the previously drafted option were available");

                        }
                        else
                        {
                            Log.Warning(LogGroups.Gameplay, $"Unable to complete ability ascension draft reroll for player: {playerUnitHandle} interactable: {interactableHandle}. " +
                                                                      $"No options were available, or all options were filtered out");
                        }
                        
                        // With no options, a no-options started change is emitted, and nothing is
                        // charged, stored or counted, so the roll count stays as it was.
                        worldStateChanges.Add(WorldStateChangeAbilityAscensionDraftStarted.CreateForNoOptions(playerUnitHandle, interactableHandle));
                        return;
                    }
                }

                // Uniform pick among the candidates; the index it returns is unused.
                Handle<AbilityInUse> abilityInUseToAscendHandle = abilitiesInUseToConsider.RandomElement(rng, out int rngCount);
                AbilityDBHelper.TryGetAbilityInUse(playerUnitHandle, abilityInUseToAscendHandle, abilityDbRo, assetLibrary, out AbilityData abilityToAscendAbilityData);

                // Working pool that starts from the chosen ability's ascensions; draws remove from
                // this list so the two picks differ.
                using (GenericPools.GetList(out List<AbilityData> abilityPool, abilityToAscendAbilityData.Ascensions))
                {
                    if (abilityInUseToAscendHandle == previousAbilityInUseToAscend)
                    {
                        // replacing the only ascension combo for this ability that wasn't chosen is a tricky bit of handling, since it'll be the drafted one and even though it
                        // is removed from the pool it'll show up as an option unless we handle it specially.  this is a special case and should be infrequent, because for every ability
                        // that can be selected it has 3 ascensions and it'll only switch over to selecting the base ability if it can't find any that have more than 3 options.  
                        // for that to be the case we need to have at least 3 total abilities passing the filter, and if there are this situation wouldn't be a problem
                        if (previousChoices.Count == 2)
                        {
                            // With two prior choices, asks for any pair except the one on screen;
                            // on failure it returns before anything is charged or stored, leaving
                            // the old choices and count in place.
                            if (!PickNewComboForPreviouslyDraftedBaseAbility(abilityPool, (previousChoices[0].AscensionAbilityDataId, previousChoices[1].AscensionAbilityDataId), 
                                    abilityInUseToAscendHandle, abilityToAscendAbilityData, rng, assetLibrary, newAscensionChoices, newAscensionChoiceAbilities))
                            {
                                // failed.  trouble at mill
                                return;
                            }
                        }
                        else
                        {
                            Log.Assert(LogGroups.Gameplay, false,
                                "Expected previousChoices to be size 2. The same base ability was chosen to ascend, and it should have been filtered out unless " + 
                                "there were 3 or more options available");
                            // Returns with no change emitted and no charge.
                            return;
                        }
                    }
                    else
                    {
                        // grab the two ascensions from the selected ability
                        AbilityData firstAbilityData = abilityPool.RandomElement(rng, out int firstRemovedIndex);
                        // Removing the drawn index keeps the second draw from repeating the first;
                        // an ability with a single ascension yields only one choice.
                        newAscensionChoices.Add(new ActiveAbilityAscensionDraftChoice(firstAbilityData.Guid, abilityInUseToAscendHandle));
                        newAscensionChoiceAbilities.Add(firstAbilityData);
                        abilityPool.RemoveAt(firstRemovedIndex);

                        if (abilityPool.Count > 0)
                        {
                            AbilityData secondAbilityData = abilityPool.RandomElement(rng, out _);
                            newAscensionChoices.Add(new ActiveAbilityAscensionDraftChoice(secondAbilityData.Guid, abilityInUseToAscendHandle));
                            newAscensionChoiceAbilities.Add(secondAbilityData);
                        }
                    }
                }

                // Recorded on every successful roll; it feeds the previously seen filter used by
                // the next roll's first pass.
                abilityAscensionDraftDb.AddPreviouslySeenBaseAbilityDataId(abilityToAscendAbilityData);
                
                (CurrencyType, int) rerollCost = CalculateRerollCost(rerollNumber, abilityAscensionDraftData);
                // Charges the price of this roll from the count before the increment: 0 on the
                // opening roll, so nothing is taken there, and the -1 sentinel is skipped as well.
                if (rerollCost.Item2 > 0)
                {
                    InventoryDBHelper.ModifyInventoryCurrency(playerUnitHandle, rerollCost.Item1, -rerollCost.Item2, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Choices are stored and the count bumped only after charging, so the price read
                // below is the next roll's: count 1 gives the base cost, count 2 gives base plus
                // the first increment.
                abilityAscensionDraftDb.TrySetActiveDraftChoices(playerUnitHandle, interactableHandle, newAscensionChoices);
                abilityAscensionDraftDb.TryIncrementActiveDraftNumRolls(playerUnitHandle, interactableHandle);
                
                bool isRerollAllowed = IsAbilityAscensionDraftRerollAllowed(playerUnitHandle, interactableHandle, abilityAscensionDraftDb, worldGenerationDbRo, assetLibrary);

                abilityAscensionDraftDb.TryGetActiveDraftNumRolls(playerUnitHandle, interactableHandle, out int nextRerollNumber);
                (CurrencyType, int) nextRerollCost = CalculateRerollCost(nextRerollNumber, abilityAscensionDraftData);
                WorldStateChangeAbilityAscensionDraftStarted worldStateChangeAbilityStarted = new(playerUnitHandle, interactableHandle, abilityInUseToAscendHandle,
                    abilityToAscendAbilityData, newAscensionChoiceAbilities, isRerollAllowed, nextRerollCost.Item1, nextRerollCost.Item2);
                worldStateChanges.Add(worldStateChangeAbilityStarted);
            }
        }
        
        /// <summary>
        /// Returns the price of a roll made when numRolls rolls already exist. With base 20 and
        /// increments [5, 10], numRolls 1 gives 20, and numRolls 4 gives 20 + 5 + 10 + 10 = 45,
        /// since rollIndex 3 is past the list and reuses the last increment.
        /// </summary>
        private static (CurrencyType, int) CalculateRerollCost(int numRolls, AbilityAscensionDraftData abilityAscensionDraftData)
        {
            // An empty increment list or disabled rerolls both yield the -1 sentinel in gold;
            // these checks come before the zero-roll case, so a disabled draft reports -1 even for
            // the opening roll.
            if (abilityAscensionDraftData.CostIncrementsPerReroll.Count == 0)
            {
                return (CurrencyType.Gold, CostForNoReroll);
            }

            if (!abilityAscensionDraftData.AllowReroll)
            {
                return (CurrencyType.Gold, CostForNoReroll);
            }
            
            if (numRolls == 0)
            {
                return (abilityAscensionDraftData.BaseRerollCost.CurrencyType, 0);
            }
            
            // The increment list is non-empty here because of the first check, so reading its last
            // entry has an element to read.
            int totalCost = (int)abilityAscensionDraftData.BaseRerollCost.CurrencyCost;
            int lastIncrement = abilityAscensionDraftData.CostIncrementsPerReroll[abilityAscensionDraftData.CostIncrementsPerReroll.Count - 1];
            
            for (int rollIndex = 1; rollIndex < numRolls; rollIndex++)
            {
                int costIndex = rollIndex - 1;
                int increment = costIndex < abilityAscensionDraftData.CostIncrementsPerReroll.Count
                    ? abilityAscensionDraftData.CostIncrementsPerReroll[costIndex]
                    : lastIncrement;
                totalCost += increment;
            }
            
            return (abilityAscensionDraftData.BaseRerollCost.CurrencyType, totalCost);
        }

        /// <summary>
        /// Finds a pair of the shown ability's ascensions that differs from the shown pair,
        /// appending both to the output lists on success and returning whether one was found.
        /// </summary>
        private static bool PickNewComboForPreviouslyDraftedBaseAbility(IReadOnlyList<AbilityData> candidateAscensions, ValueTuple<string, string> previousChoices, Handle<AbilityInUse> previousDraftedAbilityInUseToAscend,
            AbilityData previousAbilityToAscendAbilityData, RNG rng, AssetLibrary assetLibrary, List<ActiveAbilityAscensionDraftChoice> newAscensionChoices, List<AbilityData> newAscensionChoiceAbilities)
        {
            bool result = false;

            // Puts the shown pair in descending string order; every candidate pair below uses the
            // same order, so comparing field by field matches regardless of display order, e.g.
            // ("a","b") becomes ("b","a").
            if (String.Compare(previousChoices.Item2, previousChoices.Item1) > 0)
            {
                previousChoices = (previousChoices.Item2, previousChoices.Item1);
            }
            using (GenericPools.GetList(out List<ValueTuple<string, string>> remainingPoolCombos))
            {
                // Every unordered pair of distinct positions: 3 ascensions give 3 pairs, 4 give 6.
                for (int i = 0; i < candidateAscensions.Count - 1; ++i)
                {
                    for (int j = i + 1; j < candidateAscensions.Count; ++j)
                    {
                        string firstAbility = candidateAscensions[i].Guid;
                        string secondAbility = candidateAscensions[j].Guid;
                        (string, string) pair = string.Compare(firstAbility, secondAbility) < 0 ? (secondAbility, firstAbility) : (firstAbility, secondAbility);
                        remainingPoolCombos.Add(pair);
                    }
                }

                // Draws pairs at random; the shown pair is removed and drawing continues, while
                // any other pair ends the loop.
                while (remainingPoolCombos.Count > 0)
                {
                    (string, string) ascensionCombo = remainingPoolCombos.RandomElement(rng, out int chosenPair);
                    string firstId = ascensionCombo.Item1;
                    string secondId = ascensionCombo.Item2;
                    if (firstId != previousChoices.Item1 || secondId != previousChoices.Item2) // we found one
                    {
                        // A load failure leaves result false, and both output lists get nothing
                        // from this method, because the adds come after both loads.
                        if (!assetLibrary.TryGetData(firstId, out AbilityData firstAbilityData) || !assetLibrary.TryGetData(secondId, out AbilityData secondAbilityData))
                        {
                            break; // something went wrong, fallthrough to last ditch effort
                        }

                        newAscensionChoices.Add(new ActiveAbilityAscensionDraftChoice(firstAbilityData.Guid, previousDraftedAbilityInUseToAscend));
                        newAscensionChoices.Add(new ActiveAbilityAscensionDraftChoice(secondAbilityData.Guid, previousDraftedAbilityInUseToAscend));
                        newAscensionChoiceAbilities.Add(firstAbilityData);
                        newAscensionChoiceAbilities.Add(secondAbilityData);
                        result = true;
                        break;
                    }
                        
                    remainingPoolCombos.RemoveAt(chosenPair);
                }
                    
                // try and randomize the order. if this isn't the found version this won't matter anyway
                if (result)
                {
                    // A coin flip swaps both lists in step, so each choice stays aligned with its
                    // ability data at the same index.
                    if (rng.NextBool())
                    {
                        (ActiveAbilityAscensionDraftChoice firstAbility, ActiveAbilityAscensionDraftChoice secondAbility) = (newAscensionChoices[0], newAscensionChoices[1]);
                        (newAscensionChoices[0], newAscensionChoices[1]) = (secondAbility, firstAbility);
                        (AbilityData firstAbilityData, AbilityData secondAbilityData) = (newAscensionChoiceAbilities[0], newAscensionChoiceAbilities[1]);
                        (newAscensionChoiceAbilities[0], newAscensionChoiceAbilities[1]) = (secondAbilityData, firstAbilityData);
                    }
                }
                else // this should generally not get hit since the ability needs 3 unique options with the previous filters to get here
                {
                    // Reached when every pair was the shown one, or when a load failed; the caller
                    // then returns without charging or storing anything.
                    Log.Warning(LogGroups.Gameplay, $"Could not find a different combo for the previously drafted base ability when rerolling ability ascension draft. Ability to ascend: {previousAbilityToAscendAbilityData.DebugName}");
                }
            }

            return result;
        }
    }
}
