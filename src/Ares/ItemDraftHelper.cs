/*
 * Runs the item draft flow: it rolls a set of offered items for a player at a draft context,
 * rerolls that set for currency, lets the player draft an offered item, and grants the item by
 * equipping it, bagging it or dropping it. BeginItemDraft registers an active draft, clears the
 * loot-list discard piles and calls RerollItemDraftImpl. That method picks one item per
 * ItemDraftChoice from weighted pools in TryPickDraftableItem, creates entities, stores them in
 * ItemDraftDB and raises WorldStateChangeItemDraftStarted. DraftItem checks CanDraftItem, records
 * the pick, charges the cost and may close the draft. All draft state lives in the world-state
 * databases, and the helper itself holds none.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class ItemDraftHelper
    {
        /// <summary>
        /// Sentinel returned as a cost when nothing can be charged. CalculateRerollCost returns it
        /// when rerolls are off or have no increments, and GetDraftableItemDescriptions uses it as
        /// the per-item cost when the draft costs no currency.
        /// </summary>
        public const int CostForNoReroll = -1;
        /// <summary>
        /// Apply options from current Mutator to be allowed to draft during the Stage
        /// </summary>
        public static void ApplyMutatorAllowedAndBlockedDraftOptions(string mutatorGuid, WorldState worldState, AssetLibrary assetLibrary)
        {
            // Does nothing when mutatorGuid is empty or the library holds no StageMutatorData for
            // it. Otherwise every allowed action-tag id and every blocked id listed on the mutator
            // is passed to ItemDraftDB one at a time.
            ItemDraftDB itemDraftDB = worldState.GetItemDraftDB();

            if (!string.IsNullOrEmpty(mutatorGuid) && assetLibrary.TryGetData(mutatorGuid, out StageMutatorData mutatorData))
            {
                foreach (string allowedActionTagDataId in mutatorData.AllowedDraftVestigeActionTagDataIds)
                {
                    itemDraftDB.AddAllowedActionTagDataId(allowedActionTagDataId);
                }

                foreach (string blockedDataId in mutatorData.BlockedDraftVestigeDataIds)
                {
                    itemDraftDB.AddBlockedDataId(blockedDataId);
                }
            }
        }

        /// <summary>
        /// Handles the results from using the reroll button on the item draft UI.
        /// </summary>
        public static void RerollItemDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Public entry for the reroll button. It always lets the reroll raise its UI change,
            // unlike BeginItemDraft, which passes its caller's skipActivatingUI through.
            RerollItemDraftImpl(playerHandle, draftContextHandle, worldEngine, worldState, assetLibrary, worldStateChanges, skipActivatingUI: false);
        }

        /// <summary>
        /// Handles the results from using the reroll button on the item draft UI.
        /// </summary>
        /// <param name="skipActivatingUI">Used in the case we are doing a forced reroll when we know the draft UI is not actually active. Ignore the reroll and raise no UI about it</param>
        static void RerollItemDraftImpl(EntityHandle playerHandle, EntityHandle draftContextHandle, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool skipActivatingUI)
        {
            // This world RNG is reseeded further down, before any rarity or item is picked from
            // it.
            RNG rng = worldState.GetRNG();
            ItemDraftDB itemDraftDB = worldState.GetItemDraftDB();
            InventoryDB inventoryDB = worldState.GetInventoryDB();
            DraftContextDB.IReadonly draftContextDBRo = worldState.GetDraftContextDBRo();
            WorldGenerationDB.IReadonly worldGenerationDBRo = worldState.GetWorldGenerationDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // The context must be registered in DraftContextDB before anything is read or changed.
            // An unknown context is logged as an error and the call returns without touching any
            // state.
            if (!draftContextDBRo.GetHasEntity(draftContextHandle))
            {
                Log.Error(LogGroups.Gameplay, "Expected draft to be registered - ContextHandle: " + draftContextHandle);
                return;
            }

            // newChosenItems collects the picks of this roll in choice order. That order later
            // drives the order of the created entities, their guids and the descriptions sent to
            // the UI.
            using (GenericPools.GetList(out List<IItemable> newChosenItems))
            { 
                // get all the things we need to reroll
                string itemDraftDataGuid;
                if (!itemDraftDB.TryGetItemDraftDataGuidForActiveDraft(playerHandle, draftContextHandle, out itemDraftDataGuid) ||
                    !assetLibrary.TryGetData(itemDraftDataGuid, out ItemDraftData itemDraftData))
                {
                    Log.Warning(LogGroups.Gameplay,
                        $"Could not get ItemDraftData for context {draftContextHandle} when player {playerHandle} trying to reroll");
                    return;
                }

                // A completed draft for this player and context is never rolled again, even when
                // the reroll settings would allow it.
                if (itemDraftDB.DoesCompletedItemDraftExist(playerHandle, draftContextHandle))
                {
                    Log.Warning(LogGroups.Gameplay,
                        $"Player {playerHandle} trying to reroll item draft for context {draftContextHandle} but the draft has already ended");
                    return;
                }

                // CanReroll reports a missing or zero roll count as allowed, which lets
                // BeginItemDraft use this same path for the opening roll. Later rolls need
                // AllowReroll and enough currency for the cost at the current count.
                if (!CanReroll(playerHandle, draftContextHandle, worldState, assetLibrary))
                {
                    Log.Warning(LogGroups.Gameplay,
                        $"Player {playerHandle} trying to reroll item draft for context {draftContextHandle} but reroll is not allowed");
                    return;
                }

                int numRolls; 
                // The roll count is read before it is incremented further down. The reseed, the
                // magic-find bonus and the charged cost below all therefore use the number of
                // rolls already done, which is 0 on the opening roll.
                itemDraftDB.TryGetNumRollsForActiveDraft(playerHandle, draftContextHandle, out numRolls);

                // The single & evaluates the lookup first, which fills result and handle, and only
                // then tests result. When the context is tied to an interactable, that
                // interactable's handle is used; otherwise the context handle itself is passed on.
                var interactableHandle = draftContextDBRo.TryGetIsInteractable(draftContextHandle, out var result, out var handle) & result ? handle : draftContextHandle;
                // Reseed runs before any use of rng below and takes the roll count as one input,
                // so each roll of the same draft passes it a different count.
                RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, 
                    numRolls, playerHandle, interactableHandle, worldState, assetLibrary);
            
                // The current stage's loot filter is fetched once and drives the rarity pick for
                // every choice below.
                LootFilterData lootFilterData = WorldGenerationHelper.GetLootFilterDataForCurrentStage(worldGenerationDBRo, assetLibrary);

                // Magic find starts from the player's functional stat. When the draft data defines
                // a per-reroll increase and the player carries the matching status effect, each
                // roll already done adds that increase. Example: a stat of 20, an increase of 5
                // and numRolls 3 give 35.
                int magicFindBonus = unitCombatDbRo.GetFunctionalStat(playerHandle, "o4YdspXs");
                if (itemDraftData.TryGetMagicFindIncreaseOnReroll(out int magicFindIncreaseOnReroll, out StatusEffectData statusEffectData, assetLibrary) &&
                    statusEffectDbRo.TryFindStatusEffectInstanceHandle(playerHandle, statusEffectData.Guid, out _))
                {
                    magicFindBonus += numRolls * magicFindIncreaseOnReroll;
                }

                // When the player carries the global flatten status effect, rarity rolls are
                // skipped for every choice, just as when the draft data sets IgnoreRarityRoll.
                bool ignoreRarityRoll = statusEffectDbRo.TryFindStatusEffectInstanceHandle(playerHandle, globalGameData.GetKnownStatusEffectsData().FlattenDraftAndItemSpawnRarityStatusEffectDataId, out _);

                using (GenericPools.GetList(out List<EntityHandle> previousDraftableItemEnts))
                using (GenericPools.GetList(out List<string> previousDraftableItemDataGuids))
                using (GenericPools.GetList(out List<string> exclusionIds))
                { 
                    // The items offered before this roll are loaded so the first two pick attempts
                    // can exclude their guids, keeping the new offer different from the old one
                    // where the pools allow it.
                    itemDraftDB.TryGetDraftableItemsForActiveDraft(playerHandle, draftContextHandle, previousDraftableItemEnts, previousDraftableItemDataGuids);

                    //pick new items
                    foreach (ItemDraftChoice itemDraftChoice in itemDraftData.Choices)
                    {
                        LootListData lootList = itemDraftChoice.LootList;
                        
                        // Check flatten unlock
                        bool useFlatOddsRarityRolls = itemDraftData.IgnoreRarityRoll | ignoreRarityRoll;

                        // Pick rarity for this item
                        RarityType rarity = RarityType.None; 
                        // With flat odds, rarity stays None and TryPickDraftableItem is told to
                        // skip its rarity filter. Otherwise the choice's rarity goes through the
                        // stage loot filter with the current magic find, and it may be upgraded
                        // unless DoNotUpgradeRarity is set.
                        if (!useFlatOddsRarityRolls)
                        {
                            rarity = itemDraftChoice.Rarity;
                            rarity = LootFilterHelper.PickRarityForFiltering(LootFilterHelper.RarityTypeToLootFilterType(rarity), lootFilterData, magicFindBonus, rng, allowRarityUpgrade: !itemDraftData.DoNotUpgradeRarity);
                        }

                        // exclusionIds is not cleared between choices on this path, so it grows.
                        // It always holds the blocked ids, the guids already picked in this roll
                        // and the previous offer's guids, which keeps two choices from landing on
                        // the same item.
                        exclusionIds.AddRange(itemDraftDB.GetBlockedDataIds());
                        foreach (IItemable chosenItem in newChosenItems)
                        {
                            exclusionIds.Add(chosenItem.Guid);
                        }

                        exclusionIds.AddRange(previousDraftableItemDataGuids);

                        // First attempt: full exclusions plus the discard-pile filter. A
                        // successful pick is appended to this loot list's discard pile, which
                        // TryPickDraftableItem later checks through DoesLootFailDiscardPileCheck.
                        if (TryPickDraftableItem(playerHandle, itemDraftChoice.TicketMultiplier, lootList, rarity, 
                                exclusionIds, rng, worldEngine, worldState, assetLibrary, useFlatOddsRarityRolls, out IItemable item))
                        {
                            newChosenItems.Add(item);
                            itemDraftDB.TryAddLootItemToLootListDiscardPile(playerHandle, lootList.Guid, item.Guid);
                            continue;
                        }

                        // try again but clear discard pile for this list
                        itemDraftDB.ClearLootListDiscardPile(playerHandle, lootList.Guid);

                        // Second attempt: the same exclusions, but with this loot list's discard
                        // pile emptied, so items that went onto the pile in earlier rolls can be
                        // picked again.
                        if (TryPickDraftableItem(playerHandle, itemDraftChoice.TicketMultiplier, lootList, rarity, 
                                exclusionIds, rng, worldEngine, worldState, assetLibrary, useFlatOddsRarityRolls, out item))
                        {
                            newChosenItems.Add(item);
                            itemDraftDB.TryAddLootItemToLootListDiscardPile(playerHandle, lootList.Guid, item.Guid);
                            continue;
                        }

                        // last ditch - forget being able to roll old items (due
                        // to exclusions) - but don't let it be the same as any
                        // selection we already just rolled
                        exclusionIds.Clear();
                        // Last attempt: the previous offer is dropped from the exclusions and only
                        // the blocked ids and this roll's picks are kept. An old item may
                        // reappear, but the new offer still holds no duplicate. The discard pile
                        // stays empty from the second attempt.
                        exclusionIds.AddRange(itemDraftDB.GetBlockedDataIds());
                        foreach (IItemable chosenItem in newChosenItems)
                        {
                            exclusionIds.Add(chosenItem.Guid);
                        }

                        // If this attempt also fails, the choice contributes no item and a warning
                        // is logged, so the offer ends up shorter than itemDraftData.Choices.
                        if (TryPickDraftableItem(playerHandle, itemDraftChoice.TicketMultiplier, lootList, rarity, 
                                exclusionIds, rng, worldEngine, worldState, assetLibrary, useFlatOddsRarityRolls, out item))
                        {
                            newChosenItems.Add(item);
                            itemDraftDB.TryAddLootItemToLootListDiscardPile(playerHandle, lootList.Guid, item.Guid);
                            continue;
                        }

                        // Log a warning if we fail to choose all items
                        Log.Warning(LogGroups.Gameplay, $"Not enough valid items to populate item draft. ItemDraftData-{itemDraftData.Guid}-PlayerHandle:{playerHandle}");
                    }

                    // create item instances and perform final sorting
                    int drawCountBonus = unitCombatDbRo.GetFunctionalStat(playerHandle, "2nWCUf5B");
                    // Created equipment uses the stat read just above as its item level, raised to
                    // at least 1. A stat of 0 or below gives level 1; a stat of 3 gives level 3.
                    int itemLevel = Math.Max(1, drawCountBonus);
                    using (GenericPools.GetList(out List<EntityHandle> newChosenItemGenerated))
                    using (GenericPools.GetList(out List<string> newChosenItemGeneratedGuids))
                    { 
                        // Only EquipmentData and PlainItemData produce entities here, and any
                        // other IItemable adds nothing to either list. The two lists are filled
                        // together so their indexes stay paired.
                        foreach (IItemable item in newChosenItems)
                        {
                            // Loot is already resolved here. Create concrete instance of the item ready for
                            // stat calculation and other draft processing.
                            if (item is EquipmentData equipmentData)
                            {
                                // Equipment is created with null rolls and null dynamic stats and
                                // is marked as never equipped.
                                EntityHandle itemEntityHandle = InventoryDBHelper.CreateEquipmentEntity(
                                    equipmentData.Guid, 
                                    itemLevel, 
                                    equipmentRollsLoaded: null,
                                    equipmentDynamicStats: null,
                                    wasPreviouslyEquipped: false, 
                                    worldState : worldState, 
                                    assetLibrary: assetLibrary);
                                
                                newChosenItemGenerated.Add(itemEntityHandle);
                                newChosenItemGeneratedGuids.Add(equipmentData.Guid);
                            }
                            else if (item is PlainItemData plainItemData)
                            {
                                // Plain items get their entity through AddPlainItem and take no
                                // item level.
                                EntityHandle itemEntityHandle = EntityDBHelpers.AddPlainItem(worldState, plainItemData);
                                newChosenItemGenerated.Add(itemEntityHandle);
                                newChosenItemGeneratedGuids.Add(plainItemData.Guid);
                            }
                        }
                    
                        // determine item states (cost / disabled)
                        using (GenericPools.GetList(out List<DraftableItemDesc> draftedItemDescriptions))
                        { 
                            // Passing an empty drafted list as the disabled set leaves every newly
                            // rolled item enabled in the descriptions.
                            EntityHandle[] newlyDraftedItems = Array.Empty<EntityHandle>(); // A reroll means nothing has been drafted yet this draft
                            GetDraftableItemDescriptions(playerHandle, 
                                itemDraftData, 
                                newChosenItems,
                                newChosenItemGenerated, 
                                newlyDraftedItems, 
                                draftedItemDescriptions,
                                worldState,
                                globalGameData);

                            // The charge uses numRolls from before the increment. The opening roll
                            // from BeginItemDraft therefore costs 0, and each later reroll pays
                            // the price that was shown after the previous roll. A cost of 0 or
                            // CostForNoReroll charges nothing.
                            ValueTuple<CurrencyType, int> rerollCost = CalculateRerollCost(playerHandle, numRolls, itemDraftData, worldState);
                
                            if (rerollCost.Item2 > 0)
                            {
                                // Charge for reroll if required
                                InventoryDBHelper.ModifyInventoryCurrency(playerHandle,
                                    rerollCost.Item1, 
                                    -rerollCost.Item2,
                                    false,
                                    worldEngine,
                                    worldState,
                                    assetLibrary,
                                    worldStateChanges);
                            }
                
                            // The new offer replaces the stored one, the drafted list is reset to
                            // empty, and only then is the roll count raised. CanDraftItem and
                            // TryCreateWorldStateChangeForExistingDraft read these same records.
                            itemDraftDB.TrySetDraftableItemsForActiveDraft(playerHandle, draftContextHandle, newChosenItemGenerated, newChosenItemGeneratedGuids);
                            itemDraftDB.TrySetDraftedItemsForActiveDraft(playerHandle, draftContextHandle, newlyDraftedItems);
                            itemDraftDB.TryIncrementNumRollsForActiveDraft(playerHandle, draftContextHandle);

                            bool isRerollAllowed = IsRerollAllowed(playerHandle, draftContextHandle, itemDraftDB, worldGenerationDBRo, assetLibrary);
                            itemDraftDB.TryGetNumRollsForActiveDraft(playerHandle, draftContextHandle, out int updatedNumRolls);
                            // The cost shown in the UI is computed from the incremented count,
                            // which is the count the next reroll passes to CalculateRerollCost
                            // when it charges. After the opening roll the count is 1, so the UI
                            // shows the base cost.
                            ValueTuple<CurrencyType, int> cost = CalculateRerollCost(playerHandle, updatedNumRolls, itemDraftData, worldState);
                                
                            // With skipActivatingUI set, the draft state above is still fully
                            // updated; only the WorldStateChangeItemDraftStarted notice is left
                            // out.
                            if (!skipActivatingUI)
                            {
                                worldStateChanges.Add(new WorldStateChangeItemDraftStarted(playerHandle, draftContextHandle, itemDraftData, draftedItemDescriptions, isRerollAllowed, cost.Item1, cost.Item2));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one DraftableItemDesc for each index where both lists have an entry, pairing
        /// chosenItems[i] with chosenItemsGenerated[i]; extra entries in chosenItems are skipped.
        /// An item is enabled unless its entity is in disabledItems, which callers fill with
        /// already drafted entities. The cost comes from the global cost table by rarity and the
        /// player's stat, or is CostForNoReroll when the draft is free. Both stat lists are left
        /// null.
        /// </summary>
        static void GetDraftableItemDescriptions(EntityHandle entityHandle, ItemDraftData itemDraftData, IReadOnlyList<IItemable> chosenItems, IReadOnlyList<EntityHandle> chosenItemsGenerated, 
            IReadOnlyCollection<EntityHandle> disabledItems, List<DraftableItemDesc> results, WorldState.IReadonly worldStateRo, GlobalGameData globalGameData)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();

            int drawCountBonus = 0;
            // A player absent from UnitCombatDB gets a stat value of 0 instead of a lookup.
            if (unitCombatDbRo.GetHasEntity(entityHandle))
            {
                drawCountBonus = unitCombatDbRo.GetFunctionalStat(entityHandle, "Gxybl3Fm");
            }

            // results is cleared first, so a pooled or reused list never carries descriptions from
            // an earlier call.
            results.Clear();

            for (int i = 0; i < chosenItems.Count; i++)
            {
                if (i < chosenItemsGenerated.Count)
                {
                    EntityHandle itemEntityHandle = chosenItemsGenerated[i];
                    bool setEnabled = !IEnumerableUtility.Contains(disabledItems, itemEntityHandle);

                    IItemable iItemable = chosenItems[i];

                    RarityType rarity = iItemable.Rarity;
                    IEnumerable<StatEntryState.IReadonly> statEntryList = null;
                    IEnumerable<StatusEffectEntryState.IReadonly> statusEffectEntryList = null;
                    int cost = itemDraftData.DoesDraftCostCurrency ? 
                        globalGameData.GetItemDraftCostData().CostForRarity(rarity, drawCountBonus) :
                        CostForNoReroll;
                    
                    DraftableItemDesc itemDesc = new DraftableItemDesc(itemEntityHandle, iItemable, cost, setEnabled, statEntryList, statusEffectEntryList);
                    results.Add(itemDesc);
                }
            }
        }

        /// <summary>
        /// Returns the currency and amount for the roll that follows numRolls completed rolls. The
        /// multiplier stat is read only when the draft names one and the player is in UnitCombatDB;
        /// otherwise it stays 0 and adds nothing.
        /// </summary>
        static ValueTuple<CurrencyType, int> CalculateRerollCost(EntityHandle playerEntityHandle, int numRolls, ItemDraftData itemDraftData, WorldState.IReadonly worldStateRo)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            
            var multiplierStatDataGuid = itemDraftData.MultiplierStatGuid;
            int stat = 0;
            if (!string.IsNullOrEmpty(multiplierStatDataGuid) && unitCombatDbRo.GetHasEntity(playerEntityHandle))
            {
                stat = unitCombatDbRo.GetFunctionalStat(playerEntityHandle, multiplierStatDataGuid);
            }
            
            // An empty increment list or AllowReroll being false yields (NONE, CostForNoReroll),
            // even when a base cost is configured.
            if (itemDraftData.CostIncrementsPerReroll.Count == 0)
            {
                return (CurrencyType.NONE, CostForNoReroll);
            }
            
            if( !itemDraftData.AllowReroll)
            {
                return (CurrencyType.NONE, CostForNoReroll);
            }
            
            // With no rolls done, the next roll is the opening one from BeginItemDraft, which
            // costs 0 in the base currency.
            if (numRolls == 0)
            {
                return (itemDraftData.BaseRerollCost.CurrencyType, 0);
            }

            // The first reroll pays the base cost, and each further reroll adds the increment at
            // index i-1, reusing the last increment once the list runs out. Example with base 10
            // and increments [5, 10]: numRolls 1 gives 10, 2 gives 15, 3 gives 25 and 4 gives 35.
            int cost = (int)itemDraftData.BaseRerollCost.CurrencyCost;
            int lastIncrementer = itemDraftData.CostIncrementsPerReroll[itemDraftData.CostIncrementsPerReroll.Count - 1];
            for (int i = 1; i < numRolls; i++)
            {
                int currIncrementerIndex = i - 1;
                int incrementer = currIncrementerIndex < itemDraftData.CostIncrementsPerReroll.Count ? 
                    itemDraftData.CostIncrementsPerReroll[currIncrementerIndex] : 
                    lastIncrementer;

                cost += incrementer;
            }

            // The stat acts as a percentage surcharge. cost * stat / 100 is integer arithmetic, so
            // it truncates before the ceiling is taken. A cost of 25 with a stat of 20 adds 5 for
            // 30; with a stat of 10 it adds 2 for 27. A negative stat lowers the cost.
            cost += (int)FixMath.Ceiling(cost * stat / 100);
            return (itemDraftData.BaseRerollCost.CurrencyType, cost);
        }

        /// <summary>
        /// Starts or restarts an ItemDraft corresponding to an itemDraftDataGuid and a specific interactable entity handle
        /// </summary>
        /// <param name="playerHandle">Handle to the player that is starting the draft</param>
        /// <param name="interactableHandle">Handle to the relevant interactable</param>
        /// <param name="itemDraftData">The item draft data associated with this interactable to use</param>
	    public static void BeginItemDraftForInteractable(EntityHandle playerHandle, EntityHandle interactableHandle, ItemDraftData itemDraftData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
	    {
            // When the interactable has no registered draft context, no draft starts and the call
            // silently does nothing.
            if (worldState.GetDraftContextDBRo().TryGetDraftContextHandleForInteractable(interactableHandle, out var contextHandlePtr))
            {
                BeginItemDraft(playerHandle, contextHandlePtr, itemDraftData, worldEngine, worldState, assetLibrary, worldStateChanges, skipActivatingUI: false);
            }
        }
        
	    /// <summary>
	    /// Begins the item draft in a DraftContext
	    /// </summary>
        public static void BeginItemDraft(EntityHandle playerHandle, EntityHandle draftContextHandle, ItemDraftData itemDraftData,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool skipActivatingUI)
        {
            ItemDraftDB itemDraftDB = worldState.GetItemDraftDB();
            // Exactly one branch runs. An unregistered context logs an error, an active draft is
            // shown again without rolling, and a completed draft logs a warning. Only a context
            // with no draft for this player starts a new one.
            if (!worldState.GetDraftContextDBRo().GetHasEntity(draftContextHandle))
            {
                Log.Error(LogGroups.Gameplay, $"Expected draft to be registered - ContextHandle: {draftContextHandle} - new itemDraftDataGuid: {itemDraftData.Guid}");
            }
            else if (itemDraftDB.DoesActiveItemDraftExist(playerHandle, draftContextHandle))
            {
                // draft is in flight! do NOT reroll
                if (TryCreateWorldStateChangeForExistingDraft(playerHandle, draftContextHandle, itemDraftData, worldState, assetLibrary, out var value) &&
                    !skipActivatingUI)
                {
                    // we want to raise the world state change on the client so that it can reopen the draft UI
                    worldStateChanges.Add(value);
                }
            }
            else if (itemDraftDB.DoesCompletedItemDraftExist(playerHandle, draftContextHandle))
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Player {playerHandle} trying to start item draft for context {draftContextHandle} but the draft has already ended");
            }
            else
            {
	            // The active draft is registered before the roll because RerollItemDraftImpl looks
	            // up the draft data guid in ItemDraftDB and returns early without it.
	            itemDraftDB.AddActiveItemDraft(playerHandle, draftContextHandle, itemDraftData.Guid);
	            
                // start the draft by resetting the discard pile
                foreach (ItemDraftChoice itemDraftChoice in itemDraftData.Choices) 
                {
                    // Discard piles are keyed by player and loot list, not by context. Clearing
                    // each choice's pile keeps picks from earlier drafts on the same lists from
                    // restricting this one.
                    itemDraftDB.ClearLootListDiscardPile(playerHandle, itemDraftChoice.LootList.Guid);
                }

                // this does the whole draft, we're starting, so jump to reroll
                RerollItemDraftImpl(playerHandle, draftContextHandle, worldEngine, worldState, assetLibrary, worldStateChanges, skipActivatingUI);
            }
        }

        /// <summary>
        /// Each ticket adds a separate list entry, so an item's share of the pool equals its share
        /// of tickets. Filters run in this order: exclusion guids, rarity (unless
        /// ignoreRarityCheck), the player-record filter, the class filter and the discard pile.
        /// Removing by guid drops every ticket copy of an item at once. The method returns false
        /// with a null item when nothing survives.
        /// </summary>
        static bool TryPickDraftableItem(EntityHandle playerHandle, Fix draftChoiceTicketMultiplier, LootListData lootList, RarityType rarity, List<string> exclusionIds, 
            RNG rng, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, AssetLibrary assetLibrary, bool ignoreRarityCheck, out IItemable chosenItem)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
            ItemDraftDB.IReadonly itemDraftDbRo = worldState.GetItemDraftDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            using (GenericPools.GetList(out List<IItemable> itemPool))
            {
                CollectItemsFromLootList(playerHandle, draftChoiceTicketMultiplier, unitCombatDbRo, globalGameData, lootList, itemPool);
                    
                // remove items in exclusion list
                itemPool.RemoveAll(i => exclusionIds.Contains(i.Guid));
            
                if (!ignoreRarityCheck)
                {
                    itemPool.RemoveAll(i => i.Rarity != rarity);
                }
            
                itemPool.RemoveAll(i => LootFilterHelper.DoesLootFailPlayerRecordFilter(playerHandle, i, worldEngineRo, worldState, assetLibrary));
                itemPool.RemoveAll(i => LootFilterHelper.DoesLootFailClassFilterCheckOnClass(playerHandle, i, characterClassDbRo, assetLibrary));
                itemPool.RemoveAll(i => LootFilterHelper.DoesLootFailDiscardPileCheck(playerHandle, lootList, i, itemDraftDbRo));

                if (itemPool.Count == 0)
                {
                    chosenItem = null;
                    return false;
                }

                // pick from the results
                chosenItem = itemPool.RandomElement(rng, out int index);
            }

            return true;
        }

        /// <summary>
        /// Flattens a loot list and all its nested lists into results by recursion, appending each
        /// item once per ticket entry. Null loot entries are skipped.
        /// </summary>
        static void CollectItemsFromLootList(EntityHandle draftingUnitHandle, Fix draftChoiceTicketMultiplier, UnitCombatDB.IReadonly unitCombatDbRo, GlobalGameData globalGameData, LootListData lootList, List<IItemable> results)
        {
            StatTagData statTagData = globalGameData.GetStatTagData();

            foreach (LootTicketData lootTicket in lootList.LootTickets)
            {
                LootData loot = lootTicket.GetLootData();

                if (loot != null)
                {
                    if (loot.TryGetLootList(out LootListData subLootList))
                    {
                        CollectItemsFromLootList(draftingUnitHandle, draftChoiceTicketMultiplier, unitCombatDbRo, globalGameData, subLootList, results);
                    }
                    else if (loot.TryGetLoot(out IItemable item, out _))
                    {
                        // With the find bonus enabled, the item gets one base entry plus bonus
                        // entries. The best draft multiplier over the item's action tags (0 when
                        // it has none), times the ticket's count, becomes a bonus count, which is
                        // then scaled by the choice's multiplier and floored. Example: a bonus
                        // count of 4 with a multiplier of 1.5 gives 1 + 6 = 7 entries.
                        int numTickets = 1;
                        if (statTagData.EnableItemDraftFindBonusForTags)
                        {
                            Fix bestMultiplier = Fix.Zero;
                            IEnumerable<ActionTagData> allActionTags = InventoryDBHelper.GetAllActionTagsFromItem(item);
                            foreach (ActionTagData actionTagData in allActionTags)
                            {
                                bestMultiplier = FixMath.Max(bestMultiplier, StatHelper.GetDraftMultiplierForPlayer(draftingUnitHandle, actionTagData, unitCombatDbRo, globalGameData));
                            }

                            int itemBonusTickets = StatHelper.GetBonusTicketCountForDraftMultiplier(bestMultiplier * lootTicket.GetTickets(), globalGameData);
                            numTickets += (int)FixMath.Floor(itemBonusTickets * draftChoiceTicketMultiplier);
                        }
                        else
                        {
                            // Without the find bonus, the ticket count is used as is, so a ticket
                            // of 0 or fewer adds no entry for the item.
                            numTickets = lootTicket.GetTickets();
                        }

                        for (int i = 0; i < numTickets; i++)
                        {
                            results.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Describes one offered item for the UI: its entity, its data, its cost and whether it can
        /// still be picked. Properties have private setters, so only the constructors and CopyTo
        /// assign them.
        /// </summary>
        public sealed class DraftableItemDesc : ICopyTo<DraftableItemDesc>
        {
            public EntityHandle ItemEntityHandle { get; private set; }
            public IItemable ItemData { get; private set; }
            public int Cost { get; private set; }
            public bool Enabled { get; private set; }
            public IEnumerable<StatEntryState.IReadonly> StatEntryList { get; private set; }
            public IEnumerable<StatusEffectEntryState.IReadonly> StatusEffectEntryList { get; private set; }

            /// <summary>
            /// Leaves every property at its default; CopyTo can fill such an instance from another
            /// one.
            /// </summary>
            public DraftableItemDesc()
            {
            }

            public DraftableItemDesc(
                EntityHandle itemEntityHandle, 
                IItemable itemData, 
                int cost, 
                bool setEnabled, 
                IEnumerable<StatEntryState.IReadonly> statEntryList, 
                IEnumerable<StatusEffectEntryState.IReadonly> statusEffectEntryList)
            {
                ItemEntityHandle = itemEntityHandle;
                ItemData = itemData;
                Cost = cost;
                Enabled = setEnabled;
                StatEntryList = statEntryList;
                StatusEffectEntryList = statusEffectEntryList;
            }

            /// <summary>
            /// Writes the entity handle, item data, cost and Enabled flag onto dest and returns
            /// dest.
            /// </summary>
            public DraftableItemDesc CopyTo(DraftableItemDesc dest)
            {
                dest.ItemEntityHandle = ItemEntityHandle;
                dest.ItemData = ItemData;
                dest.Cost = Cost;
                dest.Enabled = Enabled;
                return dest;
            }
        }

        /// <summary>
        /// Rebuilds the WorldStateChangeItemDraftStarted for a draft already in progress from
        /// stored records only, without using the RNG or changing state, so reopening the UI shows
        /// the same offer. Returns false when the stored draft guid differs from itemDraftData or
        /// when a stored item guid cannot be resolved to item data.
        /// </summary>
        public static bool TryCreateWorldStateChangeForExistingDraft(EntityHandle playerHandle, EntityHandle draftContextHandle,
            ItemDraftData itemDraftData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out WorldStateChangeItemDraftStarted value)
        {
            ItemDraftDB.IReadonly itemDraftDbRo = worldStateRo.GetItemDraftDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // value is set before any return, so every false path leaves it null.
            value = null;

            // pull all the relevant context
            itemDraftDbRo.TryGetItemDraftDataGuidForActiveDraft(playerHandle, draftContextHandle, out string previousItemDraftDataGuid);
            if (previousItemDraftDataGuid != itemDraftData.Guid)
            {
                Log.Error(LogGroups.Gameplay, "Expected itemDraftDataGuid to match existing value for given context" +
                                              $" - Context:{draftContextHandle} - new itemDraftDataGuid: {itemDraftData.Guid} - previous itemDraftDataGuid: {previousItemDraftDataGuid}");
                return false;
            }

            using (GenericPools.GetList(out List<IItemable> chosenItems))
            using (GenericPools.GetList(out List<EntityHandle> previousDraftableItemEnts))
            using (GenericPools.GetList(out List<string> previousDraftableItemDataGuids))
            using (GenericPools.GetList(out List<DraftableItemDesc> draftedItemDescriptions))
            {
                itemDraftDbRo.TryGetDraftableItemsForActiveDraft(playerHandle, draftContextHandle, previousDraftableItemEnts, previousDraftableItemDataGuids);
                using (GenericPools.GetList(out List<EntityHandle> newlyDraftedItems))
                {
                    // Drafted entities are passed as the disabled set, so items already taken in a
                    // draft that stays open come back disabled.
                    itemDraftDbRo.TryGetDraftedItemsForActiveDraft(playerHandle, draftContextHandle, newlyDraftedItems);

                    // create item instances and perform final sorting
                    foreach (string guid in previousDraftableItemDataGuids)
                    {
                        // A single guid that cannot be resolved aborts the whole rebuild and
                        // returns false.
                        if (!InventoryDBHelper.TryGetItemData(guid, assetLibrary, out IItemable item, expectToFind: false))
                        {
                            return false;
                        }
                        chosenItems.Add(item);
                    }

                    GetDraftableItemDescriptions(playerHandle, itemDraftData, chosenItems, previousDraftableItemEnts, newlyDraftedItems,
                        draftedItemDescriptions, worldStateRo, globalGameData);
                    
                    bool isRerollAllowed = IsRerollAllowed(playerHandle, draftContextHandle, itemDraftDbRo, worldGenerationDbRo, assetLibrary);
                    itemDraftDbRo.TryGetNumRollsForActiveDraft(playerHandle, draftContextHandle, out int numRolls);
                    // The shown cost uses the stored roll count, which is the same figure
                    // RerollItemDraftImpl displayed after its last roll.
                    ValueTuple<CurrencyType, int> rerollCost = CalculateRerollCost(playerHandle, numRolls, itemDraftData, worldStateRo);
                    value = new WorldStateChangeItemDraftStarted(playerHandle, draftContextHandle,
                        itemDraftData, draftedItemDescriptions, isRerollAllowed, rerollCost.Item1, rerollCost.Item2);

                    return true;
                }
            }
        }

        /// <summary>
        /// Read-only check that the player may draft chosenItem now. It requires a registered
        /// context, resolvable item data and an active draft that is not complete. The item must be
        /// in the current offer and not yet drafted, and the draft data must still load. Paid
        /// drafts also need enough Run currency for the item's rarity cost. Any failure returns
        /// false without logging.
        /// </summary>
        public static bool CanDraftItem(EntityHandle playerHandle, EntityHandle draftContextHandle, EntityHandle chosenItem, WorldState.IReadonly worldState, AssetLibrary assetLibrary)
        {
            ItemDraftDB.IReadonly itemDraftDbRo = worldState.GetItemDraftDBRo();
            DraftContextDB.IReadonly draftContextDBRo = worldState.GetDraftContextDBRo();
            InventoryDB.IReadonly inventoryDbRo = worldState.GetInventoryDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            int drawCountBonus = 0;
            if (unitCombatDbRo.GetHasEntity(playerHandle))
            {
                drawCountBonus = unitCombatDbRo.GetFunctionalStat(playerHandle, "Gxybl3Fm");
            }

            if (!draftContextDBRo.GetHasEntity(draftContextHandle))
            {
                return false;
            }

            if (!InventoryDBHelper.TryGetItemData(chosenItem, worldState, assetLibrary, out IItemable itemData))
            {
                return false;
            }
            
            // A missing active draft fails here, just like a completed one.
            if(!itemDraftDbRo.TryGetIsActiveItemDraftComplete(playerHandle, draftContextHandle, out bool isActiveDraftComplete) || isActiveDraftComplete)
            {
                return false;
            }

            using (GenericPools.GetList(out List<EntityHandle> draftableItems))
            {
                itemDraftDbRo.TryGetDraftableItemsForActiveDraft(playerHandle, draftContextHandle, draftableItems);
                // Only entities in the current offer can be drafted, so an entity from an older
                // roll fails once a reroll has replaced the offer.
                if (!draftableItems.Contains(chosenItem))
                {
                    return false;
                }

                using (GenericPools.GetList(out List<EntityHandle> draftedItems))
                {
                    // try to dig out how many items have been drafted in this session already
                    if (!itemDraftDbRo.TryGetDraftedItemsForActiveDraft(playerHandle, draftContextHandle, draftedItems) || draftedItems.Contains(chosenItem))
                    {
                        // Fails when the drafted list cannot be read or already holds this entity,
                        // so one offered entity is never drafted twice.
                        return false;
                    }

                    // try to dig out item draft data for this context again - but bail out if the context has changed out from under our feet
                    if (!itemDraftDbRo.TryGetItemDraftDataGuidForActiveDraft(playerHandle, draftContextHandle, out string itemDraftDataGuid)
                        || !assetLibrary.TryGetData(itemDraftDataGuid, out ItemDraftData itemDraftData))
                    {
                        return false;
                    }

                    // check to see if the player has the dough to draft this one
                    if (itemDraftData.DoesDraftCostCurrency)
                    {
                        // Affordability is always checked in CurrencyType.Run, the currency
                        // DraftItem deducts. An equal amount passes: 50 currency covers a cost of
                        // 50.
                        long playerCurrency = inventoryDbRo.GetCurrencyAmount(playerHandle, CurrencyType.Run);
                        int draftCost = globalGameData.GetItemDraftCostData().CostForRarity(itemData.Rarity, drawCountBonus);
                    
                        if (playerCurrency < draftCost)
                        {
                            return false;
                        }
                    }
                    
                    return true;
                }
            }
        }

        /// <summary>
        /// Reports only whether an active draft exists with loadable data and AllowReroll set.
        /// Unlike CanReroll, it ignores the cost and the roll count.
        /// </summary>
        public static bool IsRerollAllowed(EntityHandle playerHandle, EntityHandle draftContextHandle, ItemDraftDB.IReadonly itemDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            return IsRerollAllowedImpl(playerHandle, draftContextHandle, itemDraftDbRo, worldGenerationDbRo, assetLibrary, out _);
        }
        
        public static bool CanReroll(EntityHandle playerHandle, EntityHandle draftContextHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            ItemDraftDB.IReadonly itemDraftDbRo = worldStateRo.GetItemDraftDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();
            
            // Before the opening roll, or when no active draft is recorded, rerolling is reported
            // as allowed. This is the path the opening roll from BeginItemDraft takes.
            if (!itemDraftDbRo.TryGetNumRollsForActiveDraft(playerHandle, draftContextHandle, out int numRolls) || numRolls == 0)
            {
                return true;
            }
            
            bool isRerollAllowed = IsRerollAllowedImpl(playerHandle, draftContextHandle, itemDraftDbRo, worldGenerationDbRo, assetLibrary, out var itemDraftData);
            if (!isRerollAllowed)
            {
                return false;
            }
            
            // The cost is priced at the current roll count, the same value the reroll will charge,
            // and holding exactly that amount is enough.
            ValueTuple<CurrencyType, int> rerollCost = CalculateRerollCost(playerHandle, numRolls, itemDraftData, worldStateRo);            
            long playerGreed = inventoryDbRo.GetCurrencyAmount(playerHandle, rerollCost.Item1);
            
            return playerGreed >= rerollCost.Item2;
        }

        /// <summary>
        /// Hands back the loaded ItemDraftData so CanReroll can price the reroll without loading it
        /// again. itemDraftData stays null when the guid or the asset is missing.
        /// </summary>
        private static bool IsRerollAllowedImpl(EntityHandle playerHandle, EntityHandle draftContextHandle, ItemDraftDB.IReadonly itemDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, out ItemDraftData itemDraftData)
        {
            itemDraftData = null;
            if( !itemDraftDbRo.TryGetItemDraftDataGuidForActiveDraft(playerHandle, draftContextHandle, out var itemDraftDataGuid) ||
             !assetLibrary.TryGetData(itemDraftDataGuid, out itemDraftData))
            {
                return false;
            }

            if (!itemDraftData.AllowReroll)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grants a drafted item. Guards return silently, and only an unregistered context is
        /// logged. On success the item is recorded as drafted and then equipped, bagged or dropped.
        /// Drafts that cost currency charge the rarity cost and update a player record. The draft
        /// ends when ConsumptionType is OneOption.
        /// </summary>
        public static void DraftItem(EntityHandle playerHandle, EntityHandle draftContextHandle, EntityHandle draftedItemHandle, 
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            ItemDraftDB itemDraftDB = worldState.GetItemDraftDB();
            DraftContextDB.IReadonly draftContextDBRo = worldState.GetDraftContextDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            int drawCountBonus = 0;
            if (unitCombatDbRo.GetHasEntity(playerHandle))
            {
                drawCountBonus = unitCombatDbRo.GetFunctionalStat(playerHandle, "Gxybl3Fm");
            }

            if (!draftContextDBRo.GetHasEntity(draftContextHandle))
            {
                Log.Error(LogGroups.Gameplay, "Expected draft to be registered - ContextHandle: " + draftContextHandle);
                return;
            }

            // try to dig out item draft data for this context again - but bail out if the context has changed out from under our feet
            if (!itemDraftDB.TryGetItemDraftDataGuidForActiveDraft(playerHandle, draftContextHandle, out string itemDraftDataGuid)
                || !assetLibrary.TryGetData(itemDraftDataGuid, out ItemDraftData itemDraftData))
            {
                return;
            }

            // try to get the item the player is trying to draft
            if(!InventoryDBHelper.TryGetItemData(draftedItemHandle, worldState, assetLibrary, out IItemable itemData))
            {
                return;
            }

            // always require lootable items 
            if (!(itemData is ILootable lootableData))
            {
                // Items that are not ILootable cannot be granted, so the call stops here before
                // any state changes.
                return;
            }

            if (!CanDraftItem(playerHandle, draftContextHandle, draftedItemHandle, worldState, assetLibrary))
            {
                return;
            }

            // bail if we have already drafted one item for this draft context
            if (!itemDraftDB.TryGetIsActiveItemDraftComplete(playerHandle, draftContextHandle, out bool isActiveDraftComplete) || isActiveDraftComplete)
            {
                // This repeats the completion check inside CanDraftItem and returns when the draft
                // is missing or already complete.
                return;
            }

            // The drafted record is written before the item is granted. It marks the item disabled
            // if the draft stays open, and it makes CanDraftItem refuse the same entity again.
            itemDraftDB.TryAddDraftedItemsForActiveDraft(playerHandle, draftContextHandle, draftedItemHandle);

            // If it's a weapon or potion dump it into the bag or on the floor
            EquipOrDropItem(playerHandle, draftedItemHandle, lootableData, 
                worldEngine, worldState, assetLibrary, worldStateChanges);

            // Item Draft Cost
            if (itemDraftData.DoesDraftCostCurrency)
            {
                // The charge uses the same rarity and stat inputs as the check in CanDraftItem, so
                // the amount matches what was found affordable.
                int draftCost = globalGameData.GetItemDraftCostData().CostForRarity(itemData.Rarity, drawCountBonus);

                InventoryDBHelper.ModifyInventoryCurrency(playerHandle,
                    CurrencyType.Run, 
                    -draftCost,
                    false,
                    worldEngine,
                    worldState,
                    assetLibrary,
                    worldStateChanges);

                // This player record is updated only for drafts that cost currency.
                PlayerRecordHelper.UpdatePlayerRecord(playerHandle, "QqXk3m7f", 
                    worldEngine, worldState, assetLibrary, worldStateChanges, true);
            }

            // Only OneOption ends the draft. AllOptions, and any other value, leave it open so
            // further offered items can be drafted.
            bool endItemDraft = false;
            switch(itemDraftData.ConsumptionType)
            {
                case DraftConsumptionType.OneOption:
                    endItemDraft = true;
                    break;
                case DraftConsumptionType.AllOptions:
                    //Intentional no-op
                    break;
            }

            // this associates drafted item draft guid with the player via handle and guide
            worldStateChanges.Add(new WorldStateChangeItemDraftUpdated(playerHandle, draftContextHandle, itemDraftData.DoesDraftCostCurrency));

            // The draft is marked complete rather than removed; CanDraftItem and DraftItem reject
            // it from then on.
            if (endItemDraft)
            {
                // complete the draft, attach a new draft to the context and signal ui to close
                itemDraftDB.TrySetActiveItemDraftComplete(playerHandle, draftContextHandle, true);
                worldStateChanges.Add(new WorldStateChangeItemDraftEnded(playerHandle, draftContextHandle));
            }
        }

        /// <summary>
        /// Equipment that has an equipment state keeps its rolls, dynamic stats and item level. It
        /// goes into a free paperdoll slot and is equipped; with no slot free, it is dropped as
        /// loot and a swap request is raised. Everything else, including equipment without an
        /// equipment state, goes into the bag with its existing entity handle reused, and is
        /// dropped on the ground when it does not fit.
        /// </summary>
        static void EquipOrDropItem(EntityHandle ownerUnitHandle, EntityHandle itemEntHandle, ILootable lootableData, 
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EquipmentDB.IReadonly equipmentDbRo = worldState.GetEquipmentDBRo();           
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            InventoryDB inventoryDb = worldState.GetInventoryDB();

            EquipmentRolls existingEquipmentRolls = null;         
            EquipmentDynamicStats existingEquipmentDynamicStats = null;
            int itemLevel = 0;

            if (lootableData is EquipmentData equipmentData && equipmentDbRo.TryGetEquipmentStateRo(itemEntHandle, out var equipmentState))
            {
                // get info from old equipment for rolls
                existingEquipmentRolls = new EquipmentRolls();
                existingEquipmentDynamicStats = new EquipmentDynamicStats();
                equipmentState.CopyEquipmentRolls(existingEquipmentRolls);
                equipmentState.CopyEquipmentDynamicStats(existingEquipmentDynamicStats);
                itemLevel = equipmentState.GetItemLevel();
                
                // Try to equip the item if there is an open slot
                PaperdollLocationType freeSlot = InventoryDBHelper.FindFreePaperdollLocationForEquipment(ownerUnitHandle, equipmentData, inventoryDb);
                if( freeSlot != PaperdollLocationType.NONE)
                {
                    // The free slot becomes a one-count inventory item at that paperdoll index
                    // before EquipItem is called on it.
                    var inventoryLocation = new InventoryLocation(InventoryLocationType.Paperdoll, freeSlot.ToLocationIndex());
                    var inventoryItemHandle = inventoryDb.CreateInventoryItem(ownerUnitHandle, inventoryLocation, itemEntHandle, 1);
                    
                    // This event is collected in the PostDraftSequence while the reward ceremony UI is up. The client receives
                    // the dirty notification for the inventory ents later on and the associated event later as well.
                    InventoryDBHelper.EquipItem(ownerUnitHandle, inventoryItemHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                    worldStateChanges.Add(new WorldStateChangeItemDrafted(ownerUnitHandle, equipmentData));
                }
                else
                {
                    EntityHandle droppedLootEntHandle = DropItemAsLoot(ownerUnitHandle, lootableData, itemEntHandle, itemLevel, existingEquipmentRolls, existingEquipmentDynamicStats,
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    // The swap request is raised only when the drop created a valid entity. It
                    // carries the copied level and rolls and every paperdoll location that the
                    // equipment type maps to.
                    if (droppedLootEntHandle.IsValid)
                    {
                        worldStateChanges.Add(new WorldStateChangeEquipmentSwapRequested(ownerUnitHandle, droppedLootEntHandle, equipmentData, itemLevel, existingEquipmentRolls,
                            equipmentData.EquipmentType.ToPaperdollLocationTypes()));
                    }
                }
                
                // The vestige record is updated for equipment whether it was equipped or dropped.
                PlayerRecordHelper.UpdatePlayerRecordForVestigeGained(ownerUnitHandle, equipmentData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            else
            {
                // no specific handling for the item type we just got, just yeet it into our bag
                var newEntityHandle = InventoryDBHelper.CreateOneItemAndAddToBag(ownerUnitHandle, lootableData as IItemable, 1, allowPartialAdd: false, 
                    () => itemEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges, out _);

                // An invalid handle means the item could not be added whole, since partial adds
                // are off. The drop then passes an invalid entity handle, level 0 and null rolls
                // and stats.
                if (newEntityHandle.IsInvalid)
                {
                    // Drop loot on the ground if there is no room in inventory
                    DropItemAsLoot(ownerUnitHandle, lootableData, EntityHandle.InvalidEntity, itemLevel, existingEquipmentRolls, existingEquipmentDynamicStats,
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Attempts to drop the item on the ground near the specified entity. Returns the newly dropped entity if successful, or invalid otherwise.
        /// </summary>
        static EntityHandle DropItemAsLoot(EntityHandle ownerUnitHandle, ILootable lootableData, EntityHandle equipmentHandle,
            int itemLevel, EquipmentRolls existingEquipmentRolls, 
            EquipmentDynamicStats existingEquipmentDynamicStats, 
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Spawns the loot at the owner's position and sends it to a random navigable point
            // within the configured ring. If the search finds no point, the owner's position is
            // used.
            RNG rng = worldState.GetRNG();
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            WorldStatePhysics.IReadonly worldStatePhysicsRo = worldState.GetPhysicsRo();
            WorldStateNavigation.IReadonly worldStateNavigationRo = worldEngine.GetNavigationRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            LootGenData lootGenData = globalGameData.GetLootGenData();
            // The ring's inner and outer radii and the collision radius come from global game
            // data. The shared world RNG is passed in, the same one the draft rolls use.
            Range spawningRadiusMinMax = globalGameData.GetLootSpawningRadiusMinMax();
            Fix spawningCollisionRadius = globalGameData.GetLootSpawningCollisionRadius();

            // ItemDrafts are companion type itemDrafts, we need to find somewhere useful to spawn the item
            FixVec2 ownerPosition = worldBoardDbRo.GetEntityPosition(ownerUnitHandle);
        
            // Find placing in command type fashion
            FixVec2 lootSpawningPoint = RandomPositionHelper.RandomNavigablePointInCircle(
                contextNameForLogging: "Drop Item As Loot",
                center: ownerPosition, 
                minRadius: spawningRadiusMinMax.minRange.ToFix(), 
                maxRadius: spawningRadiusMinMax.maxRange.ToFix(), 
                collisionRadius: spawningCollisionRadius, 
                rng: rng,  
                physicsRo: worldStatePhysicsRo, 
                navigationRo: worldStateNavigationRo);
            
            // Make a new loot spawned at ownerPosition which will path to lootSpawningPoint
            EntityHandle newLootHandle = EntityDBHelpers.AddDroppedLoot(worldState, globalGameData,
                lootGenData, lootForUnitEntHandle: ownerUnitHandle, lootSpawningPoint, atPosition: lootSpawningPoint, 
                lootableData, equipmentHandle, itemLevel, existingEquipmentRolls, existingEquipmentDynamicStats, 
                true,
                true);
        
            // notify client of the newly added dropped loot
            if (newLootHandle.IsValid)
            {
                // A loot-added change is raised only for a valid loot handle, with the spawn point
                // given as both origin and position. Callers get the handle back and can test it
                // for success.
                worldStateChanges.Add(new WorldStateChangeLootAdded(newLootHandle, worldPositionOrigin: lootSpawningPoint, 
                    worldPosition: lootSpawningPoint));
            }
            
            return newLootHandle;
        }
    }
}
