/*
 * Filters and rolls weighted loot lists, whose entries can be items or nested loot lists.
 * ShouldFilterOutLoot decides, from LootListFilterParams, whether one entry is excluded.
 * GetTotalTicketsAfterFiltering and GetLootDataAtTicketAfterFiltering both count excluded entries
 * as zero tickets, so a roll below the filtered total lands on a kept entry. TryPickLootData
 * checks the list's own required status effects and player record conditions, rolls within the
 * filtered total, and recurses into nested lists until it reaches an item. DoesLootListContainLoot
 * walks the same nesting to find an item id, with no filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class LootHelper
    {
        /// <summary>
        /// This sum must use the same filter as GetLootDataAtTicketAfterFiltering, or a roll could
        /// point past the kept entries.
        /// </summary>
        public static int GetTotalTicketsAfterFiltering(LootListData lootListData, LootListFilterParams filterParams)
        {
            int total = 0;
            foreach (var info in lootListData.LootTickets)
            {
                if (!ShouldFilterOutLoot(info.GetLootData(), filterParams))
                {
                    total += info.GetTickets();
                }
            }

            return total;
        }

        public static LootData GetLootDataAtTicketAfterFiltering(LootListData lootListData, int desiredTicket, LootListFilterParams filterParams)
        {
            // Excluded entries are weighted zero rather than removed, so ticket positions line up
            // with the filtered total. Null is the fallback when no entry covers the ticket.
            Func<LootTicketData, int> getTickets = i => ShouldFilterOutLoot(i.GetLootData(), filterParams) ? 0 : i.GetTickets();
            Func<LootTicketData, LootData> getLootData = i => i.GetLootData();

            return TicketedItemHelper.PickTicketedItem(desiredTicket, lootListData.LootTickets, getTickets, getLootData, null);
        }

        /// <summary>
        /// Returns true when the entry should be excluded. Null loot data is never excluded.
        /// </summary>
        private static bool ShouldFilterOutLoot(LootData lootData, LootListFilterParams filterParams)
        {
            if (lootData == null)
                return false;

            // A nested list is excluded in three cases: the player lacks a required status effect,
            // its player record conditions fail, or every entry inside it is excluded. An empty
            // nested list is excluded, because the loop finds nothing to keep. The requirement
            // checks are skipped when world state (or, for records, the asset library) is missing.
            if (lootData.TryGetLootList(out LootListData lootList))
            {
                if(lootList.RequireAllStatusEffectsFilter.Count > 0 && filterParams.worldStateRo != null)
                {
                    StatusEffectDB.IReadonly statusEffectDBRo = filterParams.worldStateRo.GetStatusEffectDBRo();
                    foreach (StatusEffectData requiredEffect in lootList.RequireAllStatusEffectsFilter)
                    {
                        if (!statusEffectDBRo.TryFindStatusEffectInstanceHandle(filterParams.playerEntityHandle, requiredEffect.Guid, out _, expectedToFind: false))
                        {
                            return true;
                        }
                    }
                }

                if(lootList.RequireAllPlayerRecordConditions.Count > 0 && filterParams.worldStateRo != null && filterParams.assetLibrary != null
                   && !AreAllPlayerRecordConditionsTrueForLootFiltering(filterParams.playerEntityHandle, lootList.RequireAllPlayerRecordConditions, filterParams.worldEngineRo, filterParams.worldStateRo, filterParams.assetLibrary))
                {
                    return true;
                }

                // Recursive check: one kept entry anywhere below is enough to keep the whole list.
                foreach (LootTicketData nextLootData in lootList.LootTickets)
                {
                    if (!ShouldFilterOutLoot(nextLootData.GetLootData(), filterParams))
                    {
                        return false;
                    }
                }

                return true;
            }

            if (lootData.TryGetLoot(out IItemable lootItemable, out Type lootType))
            {
                // RarityType.None and CharacterClassType.NONE mean "don't filter" on that axis.
                if (filterParams.rarity != RarityType.None)
                {
                    if (lootItemable.Rarity != filterParams.rarity)
                    {
                        return true;
                    }
                }

                if (filterParams.characterClass != CharacterClassType.NONE)
                {
                    if (lootItemable.CharacterClassFilter != null &&
                        lootItemable.CharacterClassFilter.Count > 0 &&
                        !lootItemable.CharacterClassFilter.Contains(filterParams.characterClass))
                    {
                        return true;
                    }
                }

                if (lootItemable is EquipmentData equipmentData)
                {
                    // The draft DB checks are skipped when no world state is given.
                    ItemDraftDB.IReadonly itemDraftDbRo = filterParams.worldStateRo?.GetItemDraftDBRo();
                    if (itemDraftDbRo != null)
                    {
                        if (itemDraftDbRo.HasBlockedDataId(lootItemable.Guid))
                        {
                            return true;
                        }

                        // When any allowed action tags are set, equipment needs at least one of
                        // its action tags on that list. Equipment with no action tags is then
                        // excluded.
                        if (itemDraftDbRo.HasAnyAllowedActionTagDataId())
                        {
                            bool atLeastOneActionTagIsAllowed = false;
                            foreach (ActionTagData action in InventoryDBHelper.GetAllActionTagsFromItem(equipmentData))
                            {
                                if (itemDraftDbRo.HasAllowedActionTagDataId(action.Guid))
                                {
                                    atLeastOneActionTagIsAllowed = true;
                                    break;
                                }
                            }
                            
                            if (!atLeastOneActionTagIsAllowed)
                            {
                                return true;
                            }
                        }
                    }
                    
                    // A null or empty slot list accepts every equipment type.
                    if (filterParams.slots != null && filterParams.slots.Count > 0 && !filterParams.slots.Contains(equipmentData.EquipmentType))
                    {
                        return true;
                    }

                    // The challenge range is checked only when at least one bound is nonzero, and
                    // both bounds are inclusive. With Min 2 and Max 5, ratings 1 and 6 are
                    // excluded and 2 to 5 are kept. Min 2 with Max 0 excludes every rating.
                    var checkChallengeFilter = (equipmentData.MinChallengeRatingDropFilter != 0 || equipmentData.MaxChallengeRatingDropFilter != 0);
                    var failsChallengeCheck =  filterParams.challengeRating < equipmentData.MinChallengeRatingDropFilter || filterParams.challengeRating > equipmentData.MaxChallengeRatingDropFilter;
                    if (checkChallengeFilter && failsChallengeCheck)
                    {
                        return true;
                    }
                }

                // The player record filter needs a valid player handle, world state and an asset
                // library.
                bool needPlayerCheck = filterParams.playerEntityHandle != EntityHandle.InvalidEntity && 
                                       filterParams.worldStateRo != null && 
                                       filterParams.assetLibrary != null; 

                if (needPlayerCheck && LootFilterHelper.DoesLootFailPlayerRecordFilter(filterParams.playerEntityHandle, lootItemable, filterParams.worldEngineRo, filterParams.worldStateRo, filterParams.assetLibrary))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false, with result null, when the list-level conditions fail or no item is
        /// reached.
        /// </summary>
        public static bool TryPickLootData(LootListData lootListData, LootListFilterParams filterParams, out IItemable result, RNG rng)
        {
            bool wasFound = false;
            result = null;

            bool allConditionsValid = true;

            // Every required effect is checked, and any one missing fails the list.
            if (lootListData.RequireAllStatusEffectsFilter.Count > 0 && filterParams.worldStateRo != null)
            {
                StatusEffectDB.IReadonly statusEffectDBRo = filterParams.worldStateRo.GetStatusEffectDBRo();
                foreach (StatusEffectData requiredEffect in lootListData.RequireAllStatusEffectsFilter)
                {
                    if (!statusEffectDBRo.TryFindStatusEffectInstanceHandle(filterParams.playerEntityHandle, requiredEffect.Guid, out _, expectedToFind: false))
                    {
                        allConditionsValid = false;
                    }
                }
            }

            if (lootListData.RequireAllPlayerRecordConditions.Count > 0 && filterParams.worldStateRo != null && filterParams.assetLibrary != null
                && !AreAllPlayerRecordConditionsTrueForLootFiltering(filterParams.playerEntityHandle, lootListData.RequireAllPlayerRecordConditions, filterParams.worldEngineRo, filterParams.worldStateRo, filterParams.assetLibrary))
            {
                allConditionsValid = false;
            }

            if (allConditionsValid)
            {
                int totalTickets = GetTotalTicketsAfterFiltering(lootListData, filterParams);
                int desiredTicket = rng.Range(0, totalTickets);
                LootData lootData = GetLootDataAtTicketAfterFiltering(lootListData, desiredTicket, filterParams);
                if (lootData != null)
                {
                    if (lootData.TryGetLootList(out LootListData newLootListData))
                    {
                        // The nested list is rolled with the same filter params and rng, so its
                        // own list-level conditions apply too. The result comes from the innermost
                        // list.
                        return TryPickLootData(newLootListData, filterParams, out result, rng);
                    }
                    else if (lootData.TryGetLoot(out result, out Type lootType))
                    {
                        wasFound = true;
                    }
                }
            }

            return wasFound;
        }

        /// <summary>
        /// Outside daily challenges, the answer comes from PlayerRecordQuerySystem.
        /// </summary>
        private static bool AreAllPlayerRecordConditionsTrueForLootFiltering(EntityHandle playerHandle, IEnumerable<PlayerRecordCondition> conditions, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Re-rolling loot during daily challenges is very restricted, so we usually just ignore collection based filters.
            if (worldStateRo.GetWorldGenerationDBRo().GetIsDailyChallenge())
            {
                return true;
            }
            
            return PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerHandle, conditions, worldEngineRo, worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Matches on the item's Guid. It searches depth first in entry order and returns at the
        /// first match. Filters and ticket counts are ignored, so entries with zero tickets still
        /// count.
        /// </summary>
        public static bool DoesLootListContainLoot(LootListData lootListData, string lootDataId)
        {
            foreach (LootTicketData lootTicketData in lootListData.LootTickets)
            {
                LootData lootData = lootTicketData.GetLootData();
                if (lootData != null)
                {
                    if (lootData.TryGetLoot(out IItemable lootItemable, out Type lootType))
                    {
                        if (lootItemable.Guid == lootDataId)
                        {
                            return true;
                        }
                    }

                    if (lootData.TryGetLootList(out LootListData subLootListData))
                    {
                        if (DoesLootListContainLoot(subLootListData, lootDataId))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
