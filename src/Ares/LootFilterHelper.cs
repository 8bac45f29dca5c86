/*
 * Decides which loot rarities can roll and whether a loot item passes per-player checks.
 * PickRarityForFiltering builds a ticket list from LootFilterData, drops rarities outside the
 * requested filter, reweights what is left with ApplyMagicFind, and rolls one rarity with the
 * given RNG. The Does... checks return true when an item should be rejected for a unit: not
 * unlocked in the player record, wrong character class, or already discarded in the draft. The
 * visibility, combat pickup and consumption checks combine loot DB exclusivity, AssetLibrary data
 * lookups and combat state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class LootFilterHelper
    {
        /// <summary>
        /// The five rarities map one to one. Any other value, None included, maps to
        /// LootFilterType.None.
        /// </summary>
        public static LootFilterType RarityTypeToLootFilterType(RarityType rarityType)
        {
            return rarityType switch
            {
                RarityType.Common => LootFilterType.Common,
                RarityType.Uncommon => LootFilterType.Uncommon,
                RarityType.Rare => LootFilterType.Rare,
                RarityType.Epic => LootFilterType.Epic,
                RarityType.Legendary => LootFilterType.Legendary,
                _ => LootFilterType.None
            };
        }

        /// <summary>
        /// With no filter data the result is RarityType.None. The list is built from Common up to
        /// Legendary, and ApplyMagicFind depends on that order: the first entry with tickets is the
        /// one it does not boost. A filter value outside this chain, such as None, keeps all five
        /// entries.
        /// </summary>
        public static RarityType PickRarityForFiltering(LootFilterType lootFilter, LootFilterData lootFilterData, int magicFind, RNG rng, bool allowRarityUpgrade = true)
        {
            if (lootFilterData == null)
            {
                return RarityType.None;
            }

            List<RarityTicketData> rarityToTicketList = new List<RarityTicketData>()
            {
                new RarityTicketData(RarityType.Common, lootFilterData.CommonTickets),
                new RarityTicketData(RarityType.Uncommon, lootFilterData.UncommonTickets),
                new RarityTicketData(RarityType.Rare, lootFilterData.RareTickets),
                new RarityTicketData(RarityType.Epic, lootFilterData.EpicTickets),
                new RarityTicketData(RarityType.Legendary, lootFilterData.LegendaryTickets),
            };

            // prune list depending on required filter
            if (lootFilter == LootFilterType.Legendary)
            {
                // A Legendary filter keeps only Legendary, whatever allowRarityUpgrade says.
                rarityToTicketList.RemoveAll(i => (i.RarityType != RarityType.Legendary));
            }
            else if (lootFilter == LootFilterType.Epic)
            {
                // An entry is removed unless it is the filter's own rarity or, when
                // allowRarityUpgrade is set, a higher one. For example, Epic with upgrades keeps
                // Epic and Legendary, and Epic without upgrades keeps only Epic. The branches
                // below follow the same pattern.
                rarityToTicketList.RemoveAll(i => (! ( allowRarityUpgrade && i.RarityType == RarityType.Legendary)) && (i.RarityType != RarityType.Epic));
            }
            else if (lootFilter == LootFilterType.Rare)
            {
                rarityToTicketList.RemoveAll(i => (! ( allowRarityUpgrade && (i.RarityType == RarityType.Legendary || i.RarityType == RarityType.Epic))) && (i.RarityType != RarityType.Rare));
            }
            else if (lootFilter == LootFilterType.Uncommon)
            {
                rarityToTicketList.RemoveAll(i => (! ( allowRarityUpgrade && (i.RarityType == RarityType.Legendary || i.RarityType == RarityType.Epic || i.RarityType == RarityType.Rare))) && (i.RarityType != RarityType.Uncommon));
            }
            else if (lootFilter == LootFilterType.Common)
            {
                rarityToTicketList.RemoveAll(i => (! ( allowRarityUpgrade && (i.RarityType == RarityType.Legendary || i.RarityType == RarityType.Epic || i.RarityType == RarityType.Rare || i.RarityType == RarityType.Uncommon))) && (i.RarityType != RarityType.Common));
            }

            // Magic find runs after pruning, so only the rarities still allowed are reweighted.
            ApplyMagicFind(magicFind, rarityToTicketList);

            int maxTickets = TicketedItemHelper.DetermineMaxTickets(rarityToTicketList, i => i.Tickets);
            // The roll from rng.Range(0, maxTickets) selects the entry whose ticket span covers
            // it. None is passed to the picker as the fallback value.
            RarityType rarityType = TicketedItemHelper.PickTicketedItem(rng.Range(0, maxTickets),
                rarityToTicketList, i => i.Tickets, i => i.RarityType, RarityType.None);

            return rarityType;
        }

        /// <summary>
        /// Returns true when the item should be rejected for not being unlocked. An invalid unit
        /// handle or a daily challenge skips the check and returns false.
        /// </summary>
        public static bool DoesLootFailPlayerRecordFilter(EntityHandle lootForUnitEntHandle, IItemable item, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (lootForUnitEntHandle.IsInvalid)
            {
                return false;
            }

            if (worldStateRo.GetWorldGenerationDBRo().GetIsDailyChallenge())
            {
                return false;
            }

            return !InventoryDBHelper.IsItemUnlocked(lootForUnitEntHandle, item, worldEngineRo, worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Fails only when three things hold: the unit's class is known (not NONE), the item lists
        /// at least one class, and the unit's class is not among them. An empty class filter lets
        /// every class through.
        /// </summary>
        public static bool DoesLootFailClassFilterCheckOnClass(EntityHandle lootForUnitEntHandle, IItemable item, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            var myClass = CharacterClassDBHelper.GetCharacterClassType(lootForUnitEntHandle, characterClassDbRo, assetLibrary, expectToFind: false);
            var invalidClass = myClass == CharacterClassType.NONE; // in case player is initializing data or we are still waiting for spawn
            return !invalidClass && item.CharacterClassFilter.Count > 0 && !item.CharacterClassFilter.Contains(myClass);
        }

        /// <summary>
        /// Applies the same rule as the public class check. ShouldLootBeVisibleToPlayer uses it.
        /// </summary>
        private static bool DoesLootFailClassFilterCheck(EntityHandle lootForUnitEntHandle, IItemable item, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary)
        {
            var myClass = CharacterClassDBHelper.GetCharacterClassType(lootForUnitEntHandle, characterClassDbRo, assetLibrary, expectToFind: false);
            var invalidClass = myClass == CharacterClassType.NONE; // in case player is initializing data or we are still waiting for spawn
            return !invalidClass && item.CharacterClassFilter.Count > 0 && !item.CharacterClassFilter.Contains(myClass);
        }

        /// <summary>
        /// Rejects only when the draft DB has a record for this unit, list and item and that record
        /// says it was discarded. No record means the item passes.
        /// </summary>
        public static bool DoesLootFailDiscardPileCheck(EntityHandle lootForUnitEntHandle, LootListData lootList, IItemable item, ItemDraftDB.IReadonly itemDraftDb)
        {
            bool wasFound = itemDraftDb.TryGetLootListItemWasAlreadyDiscarded(lootForUnitEntHandle, lootList.Guid, item.Guid,
                out bool itemWasAlreadyDiscarded);

            return wasFound && itemWasAlreadyDiscarded;
        }

        /// <summary>
        /// Both checks always run, and either one can make the result false. Loot reserved for
        /// another valid unit is refused. Any lootable data other than a health pod or currency is
        /// also refused. If the data id does not resolve, only the exclusivity check decides.
        /// </summary>
        public static bool CanLootBePickedUpByPlayerDuringCombat(EntityHandle playerUnitHandle, EntityHandle lootHandle, LootDB.IReadonly lootDbRo, AssetLibrary assetLibrary)
        {
            bool canBePickedUp = true;
            var exclusiveForUnit = lootDbRo.GetExclusiveForUnitEntityHandle(lootHandle);
            if (exclusiveForUnit.IsValid && exclusiveForUnit != playerUnitHandle)
            {
                canBePickedUp = false;
            }

            string lootDataId = lootDbRo.GetItemDataId(lootHandle, expectToFind: false);
            if (assetLibrary.TryGetData<ILootable>(lootDataId, out var lootData, expectToFind: true) && !(lootData is HealthPodData) && !(lootData is CurrencyData))
            {
                canBePickedUp = false;
            }

            return canBePickedUp;
        }

        /// <summary>
        /// Checks run in a fixed order and the first one that fails returns false: reserved for
        /// another unit, missing from the loot DB, weapon class mismatch, player record.
        /// </summary>
        public static bool ShouldLootBeVisibleToPlayer(EntityHandle playerUnitHandle, EntityHandle lootHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var lootDbRo = worldStateRo.GetLootDBRo();
            var characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
            var exclusiveForUnit = lootDbRo.GetExclusiveForUnitEntityHandle(lootHandle);
            if (exclusiveForUnit.IsValid && exclusiveForUnit != playerUnitHandle)
            {
                return false;
            }

            if (!lootDbRo.GetHasEntity(lootHandle))
            {
                return false;
            }

            string lootDataId = lootDbRo.GetItemDataId(lootHandle, expectToFind: false);
            if (assetLibrary.TryGetData<ILootable>(lootDataId, out var lootData, expectToFind: true))
            {
                // Only weapons are hidden for a class mismatch. Other equipment types with a class
                // filter stay visible here.
                if (lootData is EquipmentData equipmentData
                    && equipmentData.EquipmentType == EquipmentType.Weapon
                    && DoesLootFailClassFilterCheck(playerUnitHandle, equipmentData, characterClassDbRo, assetLibrary))
                {
                    return false;
                }
            }

            bool ignorePlayerRecordFilter;
            // The player record filter applies only when the loot DB holds an ignore flag for this
            // loot and that flag is false. If no flag is stored, the check is skipped and the loot
            // stays visible.
            if(lootDbRo.TryGetIgnorePlayerRecordFilter(lootHandle, out ignorePlayerRecordFilter) && !ignorePlayerRecordFilter && assetLibrary.TryGetData<IItemable>(lootDataId, out var item, expectToFind: true) &&
               DoesLootFailPlayerRecordFilter(playerUnitHandle, item, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An invalid player handle gives false. A combat-only consumable needs the player to have
        /// a valid combat zone handle. All other equipment gives true.
        /// </summary>
        public static bool CanConsumeLootInCurrentCombatState(EntityHandle playerUnitHandle, EquipmentData equipmentData, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            if (playerUnitHandle.IsInvalid)
            {
                return false; // We don't check for this type of stuff in ui data helpers, but I think we should still verify it somewhere
            }

            if (equipmentData.IsCombatOnlyConsumable)
            {
                return unitCombatDbRo.GetCombatZoneEntityHandle(playerUnitHandle).IsValid;
            }

            return true; // Either not a consumable or not a combat-only consumable
        }

        /// <summary>
        /// Shifts ticket weight away from the first weighted entry and toward the others. A
        /// magicFind of zero or less leaves the list unchanged.
        /// </summary>
        public static void ApplyMagicFind(int magicFind, List<RarityTicketData> rarityTicketsList)
        {
            if (magicFind <= 0) // don't run for negative magic find
            {
                return;
            }

            // Both reference entries are taken before sorting and come from the incoming order:
            // the first entry with tickets and the last entry with tickets.
            RarityTicketData lowestOddsTicketInfo = rarityTicketsList.Find(i => i.Tickets > 0);
            RarityTicketData highestOddsTicketInfo = rarityTicketsList.FindLast(i => i.Tickets > 0);

            int smallestOdds = Int32.MaxValue;
            foreach (RarityTicketData ticketData in rarityTicketsList)
            {
                if (ticketData.Tickets > 0 && ticketData.Tickets < smallestOdds)
                {
                    smallestOdds = ticketData.Tickets;
                }
            }

            // With one weighted entry or none, there is nothing to shift weight between.
            if (rarityTicketsList.Count(i => i.Tickets > 0) <= 1)
            {
                return;
            }

            // sort list in highest to lowest odds
            rarityTicketsList.Sort((i, j) => i.RarityType.CompareTo(j.RarityType));

            // Collects the tickets added by scaling, so the second loop can remove the same
            // amount. Example: Common 100, Rare 10, Legendary 5 in that order before and after the
            // sort, with magicFind 100. Common is skipped, Rare becomes 20 and Legendary becomes
            // 10, so the target is 15. Common then drops to 85, and the total stays at 115.
            int totalTicketStealTarget = 0;
            // increase the weight of each item that is not the lowest item
            foreach (RarityTicketData ticketData in rarityTicketsList)
            {
                if (ticketData.RarityType == lowestOddsTicketInfo.RarityType)
                {
                    continue;
                }

                // The factor is 1 + magicFind/100 converted to an int. A magicFind of 100 gives 2,
                // which doubles each boosted entry. An entry with zero tickets stays at zero.
                Fix scalingValue = 1 + Fix.Ratio(magicFind, 100);
                int oldTicketAmount = ticketData.Tickets;
                ticketData.SetTickets(ticketData.Tickets * scalingValue.ToInt());
                totalTicketStealTarget += ticketData.Tickets - oldTicketAmount;
            }

            // decrease the weight of the highest item
            foreach (RarityTicketData ticketData in rarityTicketsList)
            {
                // Once the target reaches zero, no more tickets are taken.
                if (totalTicketStealTarget == 0)
                {
                    return;
                }

                // Only the last weighted entry from the incoming order is spared. Every other
                // entry gives tickets up in sorted order, including ones raised in the loop above.
                if (ticketData == highestOddsTicketInfo)
                {
                    continue;
                }

                if (ticketData.Tickets >= totalTicketStealTarget)
                {
                    ticketData.SetTickets(ticketData.Tickets - totalTicketStealTarget);
                    totalTicketStealTarget = 0;
                }
                else
                {
                    // If the other entries together hold fewer tickets than the target, they all
                    // fall to zero and the rest of the target is not taken from anywhere.
                    totalTicketStealTarget -= ticketData.Tickets;
                    ticketData.SetTickets(0);
                }
            }
        }
    }
}
