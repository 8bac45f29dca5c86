/*
 * Static helpers that create, place, stack, move, remove, drop and equip items in units'
 * inventories, and change their currency totals. They work directly on the world-state databases
 * and record each visible effect in WorldStateChanges. Bag adds run through CreateItemsAndAddToBag
 * or CreateOneItemAndAddToBag into TryToAddItemToLocationType. That method has
 * CanAddItemToLocationTypeImpl plan the add in a pooled StackingResults, then tops off existing
 * stacks before opening new slots. Equipment picked up as loot takes
 * CreateEquipmentAndEquipOrSwapToGround instead, which fills a free paperdoll slot, queues a swap
 * request, or drops the current occupant. Removal ends in RemoveInventoryItem, which unequips
 * first and destroys the item entity once the owner no longer holds it; removals that can free bag
 * slots then call TryToMoveOverflowIntoBag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using Vec2 = FixedPointy.FixVec2;

namespace LansaLix.Ares
{
    public static class InventoryDBHelper
    {
        /// <summary>
        /// Builds the entity for a data-driven item from its asset data. Callers close over the
        /// WorldState and any extra value, such as a loot level. CreateStatelessItem calls it only
        /// when the owner holds no entity for that data id yet.
        /// </summary>
        public delegate EntityHandle CreateStatelessItemFn<T>(T itemData) where T : BaseData;

        /// <summary>
        /// One inventory slot that already holds the item being added or removed: the slot's
        /// handle, the count currently in it, and how many more it can take before reaching the
        /// data's MaxStackSize.
        /// </summary>
        private struct StackingSlotResult
        {
            public Handle<Inventory> inventoryHandle;
            public int stackCount;
            /// <summary>
            /// MaxStackSize minus stackCount. CollectInventorySlotsWithItem records it even when it
            /// is zero or below for full slots, while CollectStackableInventorySlots only records
            /// slots where it is above zero.
            /// </summary>
            public int stacksFree;
        }

        /// <summary>
        /// Scratch result taken from GenericPools and filled by the two Collect methods. It lists
        /// matching slots with running totals that the add and remove planners read.
        /// </summary>
        private sealed class StackingResults
        {
            /// <summary>
            /// Keyed by the slot's location index, so Values come out in ascending index order.
            /// Adding therefore tops off the lowest index first, and RemoveInventoryItems, walking
            /// backwards, takes from the highest index first. SortedList.Add throws on a repeated
            /// key, so one collection may only hold slots of a single location type; both Collect
            /// methods clear the list and then scan one type.
            /// </summary>
            public SortedList<int, StackingSlotResult> stackableSlots = new SortedList<int, StackingSlotResult>();
            /// <summary>
            /// Sum of stacksFree over the recorded slots: how many units fit without opening a new
            /// slot.
            /// </summary>
            public int numStacksFree;
            /// <summary>
            /// Sum of stackCount over the recorded slots: how many units are held and could be
            /// removed.
            /// </summary>
            public int numStacksInUse;

            /// <summary>
            /// Must run before each collection because pooled instances come back holding the
            /// previous user's entries; both Collect methods call it first.
            /// </summary>
            public void Clear()
            {
                stackableSlots.Clear();
                numStacksFree = 0;
                numStacksInUse = 0;
            }

            /// <summary>
            /// Records one slot and updates both totals. For example, adding (stackCount 7,
            /// stacksFree 3) and then (stackCount 10, stacksFree 0) leaves numStacksInUse 17 and
            /// numStacksFree 3.
            /// </summary>
            public void Add(int locationIndex, Handle<Inventory> inventoryHandle, int stackCount, int stacksFree)
            {
                stackableSlots.Add(locationIndex, new StackingSlotResult
                {
                    inventoryHandle = inventoryHandle,
                    stackCount = stackCount,
                    stacksFree = stacksFree
                });

                numStacksFree += stacksFree;
                numStacksInUse += stackCount;
            }
        }

        /// <summary>
        /// Tells TryToAddItemToLocationType what to put into new slots. It is either a factory that
        /// makes the entity only after the room check has passed, or an entity that already exists,
        /// as when a stack moves between location types.
        /// </summary>
        public class ItemToAddToLocation
        {
            public readonly Func<EntityHandle> createItemFn;
            public readonly EntityHandle itemEntHandle;

            /// <summary>
            /// Lazy form: itemEntHandle stays invalid, and the entity comes from createItemFn at
            /// add time.
            /// </summary>
            public ItemToAddToLocation(Func<EntityHandle> createItemFn)
            {
                this.createItemFn = createItemFn;
                this.itemEntHandle = EntityHandle.InvalidEntity;
            }

            /// <summary>
            /// Existing-entity form: there is no factory, so ShouldCreateItem is false and the
            /// handle is placed as given.
            /// </summary>
            public ItemToAddToLocation(EntityHandle entItemHandle)
            {
                this.createItemFn = null;
                this.itemEntHandle = entItemHandle;
            }

            public bool ShouldCreateItem()
            {
                return createItemFn != null;
            }
        }

        /// <summary>
        /// Result of the equipment-or-bag add. Failed means the data was not found or nothing could
        /// be made. SwapDialog means a swap request was queued and nothing was placed. Created
        /// means the item was placed, spawned at the owner's position by a forced drop, or, for
        /// non-equipment, added by type.
        /// </summary>
        public enum CreateItemStatus
        {
            Failed,
            SwapDialog,
            Created
        }

        /// <summary>
        /// Bag-style add by entity type with no paperdoll handling. The loot handle is passed on as
        /// the instigator, which only ApplyHealthPod uses. The result is true when an entity was
        /// placed, or when the item was applied directly (currency, health pod, auto-consumed
        /// pack).
        /// </summary>
        public static bool CreateItemAndAddToInventory(EntityHandle ownerEntHandle, EntityHandle lootEntHandle, string itemDataId,
            int stackCount, int lootLevel, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            return CreateItemAndAddToInventoryImpl(lootEntHandle, ownerEntHandle, itemDataId, stackCount, lootLevel, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Overload that discards the inventory handle of the placed item.
        /// </summary>
        public static CreateItemStatus CreateItemAndAddToInventoryOrSwapWithPaperDollItem(EntityHandle ownerEntHandle, EntityHandle lootEntHandle, string itemDataId,
            int stackCount, int lootLevel, EquipmentRolls existingEquipmentRolls,
            EquipmentDynamicStats existingEquipmentDynamicStats, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool allowSwapping = true, bool forceDropIfInventoryFull = false,
            bool forceCannotDrop = false)
        {
            return CreateItemAndAddToInventoryOrSwapWithPaperDollItem(ownerEntHandle, lootEntHandle, itemDataId, stackCount, lootLevel, existingEquipmentRolls,
                existingEquipmentDynamicStats, out _, worldEngine, worldState, assetLibrary, worldStateChanges, allowSwapping, forceDropIfInventoryFull, forceCannotDrop);
        }

        /// <summary>
        /// Routes equipment to the paperdoll path, which can equip, queue a swap dialog or drop
        /// what it replaces; all other types go to CreateItemAndAddToInventoryImpl. The out handle
        /// is only set on the equipment path, so for non-equipment it stays invalid even on
        /// success. stackCount is ignored for equipment, which is always placed singly.
        /// </summary>
        public static CreateItemStatus CreateItemAndAddToInventoryOrSwapWithPaperDollItem(EntityHandle ownerEntHandle, EntityHandle lootEntHandle, string itemDataId, 
            int stackCount, int lootLevel, EquipmentRolls existingEquipmentRolls, 
            EquipmentDynamicStats existingEquipmentDynamicStats, out Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool allowSwapping = true, bool forceDropIfInventoryFull = false, 
            bool forceCannotDrop = false)
        {
            // Set before any early return so every exit leaves a defined handle.
            inventoryHandle = Handle<Inventory>.Invalid;

            if (!TryGetItemData(itemDataId, assetLibrary, out IItemable item))
            {
                return CreateItemStatus.Failed;
            }

            if (item.EntityType == EntityType.Equipment)
            {
                return CreateEquipmentAndEquipOrSwapToGround(ownerEntHandle, lootEntHandle, itemDataId, lootLevel, existingEquipmentRolls, existingEquipmentDynamicStats,
                    out inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges, allowSwapping, forceDropIfInventoryFull, forceCannotDrop);
            }
            else
            {
                bool success = CreateItemAndAddToInventoryImpl(lootEntHandle, ownerEntHandle, itemDataId, stackCount, lootLevel, worldEngine, worldState, assetLibrary, worldStateChanges);
                return success ? CreateItemStatus.Created : CreateItemStatus.Failed;
            }
        }

        /// <summary>
        /// Dispatches on the data's EntityType to the matching create-and-place helper and reports
        /// success by the validity of the returned handle. Currency and health pods are applied at
        /// once and return true without creating an inventory entity, so no handle exists for them.
        /// </summary>
        private static bool CreateItemAndAddToInventoryImpl(EntityHandle instigatorEntityHandle, EntityHandle ownerEntHandle, string itemDataId,
           int stackCount, int lootLevel, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EntityHandle itemEntHandle = EntityHandle.InvalidEntity;
            if (!TryGetItemData(itemDataId, assetLibrary, out IItemable item))
            {
                return false;
            }

            switch (item.EntityType)
            {
                case EntityType.Equipment:
                {
                    itemEntHandle = CreateEquipmentAndAddToBag(ownerEntHandle, itemDataId, stackCount, lootLevel, 
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
                }
                case EntityType.PlainItem:
                {
                    itemEntHandle = CreatePlainItemAndAddToBag(ownerEntHandle, itemDataId, stackCount, 
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
                }
                case EntityType.QuestRewardLootPack:
                {
                    itemEntHandle = CreateQuestRewardLootPackAndAddToBag(ownerEntHandle, itemDataId, stackCount, lootLevel, 
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
                }
                case EntityType.PlayerRecordLootPack:
                {
                    // A pack that auto-consumes leaves the handle invalid. This early return keeps
                    // the validity check at the end from reporting a failure for it.
                    itemEntHandle = CreatePlayerRecordLootPackAndAddToBag(ownerEntHandle, itemDataId, stackCount, out bool wasAutoConsumed, 
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    if (wasAutoConsumed)
                    {
                        return true;
                    }
                    break;
                }
                case EntityType.Currency:
                {
                    // Currency is folded into the owner's currency total rather than stored as an
                    // item, so there is no entity to check and the result is always true.
                    CreateCurrencyAndAddToBag(ownerEntHandle, itemDataId, stackCount, lootLevel, 
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    return true;
                }
                case EntityType.HealthPod:
                {
                    // The pod heals the owner immediately. Through CreateItemAndAddToInventory,
                    // the instigator here is the loot entity handle.
                    ApplyHealthPod(instigatorEntityHandle, ownerEntHandle, itemDataId, worldEngine, worldState, assetLibrary, worldStateChanges);
                    return true;
                }
                default:
                {
                    // Unknown types leave the handle invalid, so the method returns false after
                    // logging.
                    Log.Error(LogGroups.Gameplay, $"InventoryDBHelper.CreateItem: Unknown item EntityType {item.EntityType}");
                    break;
                }
            }

            return itemEntHandle.IsValid;
        }

        /// <summary>
        /// Builds an equipment entity from data. Stats are rolled with the world RNG from the
        /// supplied rolls (null for fresh loot), and stats and status effects are derived for the
        /// item level. A null dynamic-stats object is replaced with an empty one before the entity
        /// is registered. An unknown data id returns an invalid handle before any of this runs.
        /// </summary>
        public static EntityHandle CreateEquipmentEntity(string equipmentDataId, int itemLevel, EquipmentRolls equipmentRollsLoaded,
            EquipmentDynamicStats equipmentDynamicStats, bool wasPreviouslyEquipped, WorldState worldState, AssetLibrary assetLibrary)
        {
            if (assetLibrary.TryGetData(equipmentDataId, out EquipmentData equipmentData))
            {
                var lootGenData = assetLibrary.GetOrLoadGlobalGameData().GetLootGenData();

                // Must come before GetStatsAndStatusEffectsFromRolls, which derives the stat
                // entries from these rolls.
                EquipmentRolls equipmentRolls =
                    EquipmentDBHelper.RollEquipmentStats(equipmentData, equipmentRollsLoaded, worldState.GetRNG(), lootGenData);

                EquipmentDBHelper.GetStatsAndStatusEffectsFromRolls(equipmentData, itemLevel, equipmentRolls, lootGenData,
                    out var statEntryListState, out var statusEffectEntryListState);

                // Fresh loot and mutator grants pass null here, so they get an empty set.
                if (equipmentDynamicStats == null)
                {
                    equipmentDynamicStats = new EquipmentDynamicStats();
                }

                return EntityDBHelpers.AddEquipment(worldState, equipmentData, itemLevel, equipmentRolls, wasPreviouslyEquipped, statEntryListState,
                    equipmentDynamicStats, statusEffectEntryListState);
            }
            else
            {
                return EntityHandle.InvalidEntity;
            }
        }

        /// <summary>
        /// Restores a saved equipment item straight into the given location with
        /// wasPreviouslyEquipped true, and with no room check. It is equipped only when that
        /// location type is active, and applyOnPickupPRs is false, so on-pickup player records do
        /// not fire.
        /// </summary>
        public static void LoadEquipment(EntityHandle ownerEntHandle, string equipmentDataId, int itemLevel, EquipmentRolls equipmentRolls,
            EquipmentDynamicStats equipmentDynamicStats, InventoryLocation inventoryLocation, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var equipmentEntHandle = CreateEquipmentEntity(equipmentDataId, itemLevel, equipmentRolls, equipmentDynamicStats, true, worldState, assetLibrary);

            var inventoryHandle = worldState.GetInventoryDB().CreateInventoryItem(ownerEntHandle, inventoryLocation, equipmentEntHandle, 1, false);

            if (inventoryLocation.Type.IsActiveEquipmentLocation())
            {
                EquipItem(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges, false);
            }
        }

        /// <summary>
        /// Creates one equipment item and puts it into the bag, or into overflow when the data
        /// allows, with allowPartialAdd false. If the data id is not found, equipmentData stays
        /// null and CreateOneItemAndAddToBag returns an invalid handle without calling the factory.
        /// </summary>
        private static EntityHandle CreateEquipmentAndAddToBag(EntityHandle ownerEntHandle, string equipmentDataId, int lootLevel,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            assetLibrary.TryGetData(equipmentDataId, out EquipmentData equipmentData);

            // A functional stat of the owner supplies the level used when the loot carries none.
            var playerLevel = worldState.GetUnitCombatDBRo().GetFunctionalStat(ownerEntHandle, "2nWCUf5B");
            // Example: lootLevel 0 with the stat at 12 gives itemLevel 12; lootLevel 5 gives 5
            // whatever the stat is. The clamp after this turns a result of 0 into 1.
            int itemLevel = lootLevel == 0 ? playerLevel : lootLevel;
            
            // equipment should always be at least level 1, because some of our calculations may lead to 0.
            itemLevel = Math.Max(1, itemLevel);

            // The factory lambda captures itemLevel and only runs after the bag check passes. Its
            // rolls and dynamic stats are null, so CreateEquipmentEntity rolls fresh ones.
            return CreateOneItemAndAddToBag(ownerEntHandle, equipmentData, 1, false, () => CreateEquipmentEntity(equipmentDataId, itemLevel, null, null, false, worldState, assetLibrary),
                worldEngine, worldState, assetLibrary, worldStateChanges, out _);
        }

        /// <summary>
        /// Adds count separate equipment items one at a time and stops at the first that does not
        /// fit. It returns the last item placed, or an invalid handle when count is zero or nothing
        /// fits. Items placed before a failure stay in the bag.
        /// </summary>
        private static EntityHandle CreateEquipmentAndAddToBag(EntityHandle ownerEntHandle, string equipmentDataId, 
            int count, int lootLevel, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var newEquipmentEnt = EntityHandle.InvalidEntity;

            for (int i = 0; i < count; i++)
            {
                var ent = CreateEquipmentAndAddToBag(ownerEntHandle, equipmentDataId, lootLevel, worldEngine, worldState, assetLibrary, worldStateChanges);

                if (!ent.IsValid)
                {
                    break;
                }

                newEquipmentEnt = ent;
            }

            return newEquipmentEnt;
        }

        /// <summary>
        /// Returns the first candidate paperdoll slot for the equipment type whose item handle is
        /// invalid, in the order ToPaperdollLocationTypes gives. Returns NONE when every candidate
        /// is occupied or there are none.
        /// </summary>
        public static PaperdollLocationType FindFreePaperdollLocationForEquipment(EntityHandle ownerUnitHandle, EquipmentData equipmentData, InventoryDB.IReadonly inventoryDbRo)
        {
            var paperdollLocation = InventoryLocation.None;
            var itemEntHandle = EntityHandle.InvalidEntity;
            var inventoryHandle = Handle<Inventory>.Invalid;

            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(equipmentData.EquipmentType);

            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                paperdollLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                inventoryHandle = inventoryDbRo.GetInventoryStateAtLocation(ownerUnitHandle, paperdollLocation, false);
                itemEntHandle = inventoryDbRo.GetItemEntityHandle(ownerUnitHandle, inventoryHandle, false);

                if (itemEntHandle.IsInvalid)
                {
                    return paperdollLocationType;
                }
            }

            return PaperdollLocationType.NONE;
        }

        /// <summary>
        /// The same scan as FindFreePaperdollLocationForEquipment, fixed to the accessory slots and
        /// reporting only whether one is empty.
        /// </summary>
        public static bool HasOpenAccessorySlots(EntityHandle ownerUnitHandle, InventoryDB.IReadonly inventoryDbRo)
        {
            var paperdollLocation = InventoryLocation.None;
            var itemEntHandle = EntityHandle.InvalidEntity;
            var inventoryHandle = Handle<Inventory>.Invalid;

            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(EquipmentType.Accessory);

            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                paperdollLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                inventoryHandle = inventoryDbRo.GetInventoryStateAtLocation(ownerUnitHandle, paperdollLocation, false);
                itemEntHandle = inventoryDbRo.GetItemEntityHandle(ownerUnitHandle, inventoryHandle, false);

                if (itemEntHandle.IsInvalid)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Counts accessory slots holding equipment whose data resolves. With rarity None every
        /// such accessory counts; otherwise only those with that rarity. Example: with two filled
        /// slots whose data have different rarities, asking for one of those rarities gives 1 and
        /// asking for None gives 2.
        /// </summary>
        public static int NumAccessoriesEquipped(EntityHandle ownerEntityHandle, InventoryDB.IReadonly inventoryDbRo, 
            EquipmentDB.IReadonly equipmentDbRo, AssetLibrary assetLibrary, RarityType rarity = RarityType.None)
        {
            int equippedAccessories = 0;
            var emptyInventoryLocation = InventoryLocation.None;
            var emptyEntityHandle = EntityHandle.InvalidEntity;
            var emptyInventoryHandle = Handle<Inventory>.Invalid;

            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(EquipmentType.Accessory);
            
            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                emptyInventoryLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                emptyInventoryHandle = inventoryDbRo.GetInventoryStateAtLocation(ownerEntityHandle, emptyInventoryLocation, false);
                emptyEntityHandle = inventoryDbRo.GetItemEntityHandle(ownerEntityHandle, emptyInventoryHandle, false);

                // Only slots whose item the equipment DB knows are counted, so non-equipment
                // entities are skipped.
                if (equipmentDbRo.GetHasEntity(emptyEntityHandle))
                {
                    var emptyEquipmentDataId = equipmentDbRo.GetEquipmentDataId(emptyEntityHandle);
                    if (assetLibrary.TryGetData<EquipmentData>(emptyEquipmentDataId, out var equipmentData))
                    {
                        if (rarity == RarityType.None || equipmentData.Rarity == rarity)
                        {
                            ++equippedAccessories;
                        }
                    }
                }
            }

            return equippedAccessories;
        }

        /// <summary>
        /// Lazily yields the data of each equipped accessory in slot order. The EquipmentType check
        /// also drops any other kind of equipment found in an accessory slot. Because this is an
        /// iterator, the lookups read the inventory as it is during enumeration, not when the
        /// method is called.
        /// </summary>
        public static IEnumerable<EquipmentData> GetEquippedAccessories(EntityHandle ownerEntityHandle, InventoryDB.IReadonly inventoryDbRo, 
            EquipmentDB.IReadonly equipmentDbRo, AssetLibrary assetLibrary)
        {
            var emptyInventoryLocation = InventoryLocation.None;
            var emptyEntityHandle = EntityHandle.InvalidEntity;
            var emptyInventoryHandle = Handle<Inventory>.Invalid;

            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(EquipmentType.Accessory);

            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                emptyInventoryLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                emptyInventoryHandle = inventoryDbRo.GetInventoryStateAtLocation(ownerEntityHandle, emptyInventoryLocation, false);
                emptyEntityHandle = inventoryDbRo.GetItemEntityHandle(ownerEntityHandle, emptyInventoryHandle, false);

                if (equipmentDbRo.GetHasEntity(emptyEntityHandle))
                {
                    var emptyEquipmentDataId = equipmentDbRo.GetEquipmentDataId(emptyEntityHandle);

                    if (assetLibrary.TryGetData<EquipmentData>(emptyEquipmentDataId, out var equipmentData) && equipmentData.EquipmentType == EquipmentType.Accessory)
                    {
                        yield return equipmentData;
                    }
                }
            }
        }

        /// <summary>
        /// Counts equipment in the paperdoll slots listed for WorldItem whose data is marked
        /// consumable. Here equippedAccessories holds that consumable count.
        /// </summary>
        public static int NumConsumablesOwned(EntityHandle ownerEntityHandle, InventoryDB.IReadonly inventoryDbRo,
            EquipmentDB.IReadonly equipmentDbRo, AssetLibrary assetLibrary)
        {
            int equippedAccessories = 0;
            var emptyInventoryLocation = InventoryLocation.None;
            var emptyEntityHandle = EntityHandle.InvalidEntity;
            var emptyInventoryHandle = Handle<Inventory>.Invalid;

            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(EquipmentType.WorldItem);

            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                emptyInventoryLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                emptyInventoryHandle = inventoryDbRo.GetInventoryStateAtLocation(ownerEntityHandle, emptyInventoryLocation, false);
                emptyEntityHandle = inventoryDbRo.GetItemEntityHandle(ownerEntityHandle, emptyInventoryHandle, false);

                if (equipmentDbRo.GetHasEntity(emptyEntityHandle))
                {
                    var emptyEquipmentDataId = equipmentDbRo.GetEquipmentDataId(emptyEntityHandle);
                    if (assetLibrary.TryGetData<EquipmentData>(emptyEquipmentDataId, out var equipmentData))
                    {
                        if (equipmentData.CanConsume)
                        {
                            ++equippedAccessories;
                        }
                    }
                }
            }

            return equippedAccessories;
        }

        /// <summary>
        /// Checks whether any accessory slot holds equipment whose data id equals
        /// equipmentToCheckGuid by ordinal string equality. An empty stored id never counts as a
        /// match.
        /// </summary>
        public static bool HasAccessoryEquipped(EntityHandle ownerEntityHandle, string equipmentToCheckGuid, InventoryDB.IReadonly inventoryDbRo, EquipmentDB.IReadonly equipmentDbRo)
        {
            var emptyInventoryLocation = InventoryLocation.None;
            var emptyEntityHandle = EntityHandle.InvalidEntity;
            var emptyInventoryHandle = Handle<Inventory>.Invalid;

            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(EquipmentType.Accessory);

            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                emptyInventoryLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                emptyInventoryHandle = inventoryDbRo.GetInventoryStateAtLocation(ownerEntityHandle, emptyInventoryLocation, false);
                emptyEntityHandle = inventoryDbRo.GetItemEntityHandle(ownerEntityHandle, emptyInventoryHandle, false);

                if (equipmentDbRo.GetHasEntity(emptyEntityHandle))
                {
                    var emptyEquipmentDataId = equipmentDbRo.GetEquipmentDataId(emptyEntityHandle);

                    if (!string.IsNullOrEmpty(emptyEquipmentDataId) && string.Equals(emptyEquipmentDataId, equipmentToCheckGuid))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// The same free-slot scan as FindFreePaperdollLocationForEquipment, over the read-only
        /// world state, returning only whether a free slot exists.
        /// </summary>
        public static bool HasEmptySlotForEquipment(EntityHandle ownerHandle, EquipmentData equipmentData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();

            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(equipmentData.EquipmentType);

            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                InventoryLocation paperdollLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
            
                Handle<Inventory> inventoryHandle = inventoryDbRo.GetInventoryStateAtLocation(ownerHandle, paperdollLocation, false);
                EntityHandle itemEntHandle = inventoryDbRo.GetItemEntityHandle(ownerHandle, inventoryHandle, false);

                if (itemEntHandle.IsInvalid)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Places new equipment on the owner's paperdoll. It takes the first empty candidate slot.
        /// If there is none: with forceDropIfInventoryFull it spawns a loot copy at the owner's
        /// position; with allowSwapping it queues a swap request when there are several candidate
        /// slots and a valid loot entity. Otherwise it drops the chosen slot's item to the ground
        /// and puts the new one in its place. The new entity is built from the given rolls and
        /// dynamic stats, which PickUpLoot reads from the loot entity.
        /// </summary>
        public static CreateItemStatus CreateEquipmentAndEquipOrSwapToGround(EntityHandle ownerUnitHandle, EntityHandle lootEntHandle,
            string equipmentDataId, int lootLevel, EquipmentRolls existingEquipmentRolls, EquipmentDynamicStats existingEquipmentDynamicStats,
            out Handle<Inventory> inventoryHandleOut, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges,
            bool allowSwapping, bool forceDropIfInventoryFull, bool forceCannotDrop)
        {
            var inventoryDB = worldState.GetInventoryDB();
            var lootDbRo = worldState.GetLootDBRo();
            
            inventoryHandleOut = Handle<Inventory>.Invalid;

            if (!assetLibrary.TryGetData(equipmentDataId, out EquipmentData equipmentData))
            {
                return CreateItemStatus.Failed;
            }

            // Find a spot on the paperdoll
            IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(equipmentData.EquipmentType);

            var paperdollLocation = InventoryLocation.None;
            var itemEntHandle = EntityHandle.InvalidEntity;
            var inventoryHandle = Handle<Inventory>.Invalid;
            var foundSlot = false;

            foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
            {
                paperdollLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                inventoryHandle = inventoryDB.GetInventoryStateAtLocation(ownerUnitHandle, paperdollLocation, false);
                itemEntHandle = inventoryDB.GetItemEntityHandle(ownerUnitHandle, inventoryHandle, false);

                // Stops at the first empty slot. If none is empty, the loop leaves
                // paperdollLocation, inventoryHandle and itemEntHandle on the last candidate it
                // checked.
                if (itemEntHandle.IsInvalid)
                {
                    foundSlot = true;
                    break;
                }
            }

            // The forced drop spawns the item as ground loot and still reports Created, with
            // inventoryHandleOut left invalid. The existing rolls and dynamic stats are not passed
            // to SpawnLootItem.
            if (!foundSlot && forceDropIfInventoryFull)
            {
                Vec2 pos = worldState.GetWorldBoardDB().GetEntityPosition(ownerUnitHandle);
                InteractableHelper.SpawnLootItem(ownerUnitHandle, equipmentData, pos, worldEngine, worldState, assetLibrary, worldStateChanges);
                return CreateItemStatus.Created;
            }

            // A dialog is only raised when there is a choice of slots and a loot entity to refer
            // back to. A single-slot type, or a grant with an invalid loot handle such as the
            // mutator grants below, falls through and replaces the first candidate slot.
            if (!foundSlot && allowSwapping)
            {
                // No free slot! Let's show the swap proximity dialog 
                if (possiblePaperdollLocationTypes.Count > 1 && lootEntHandle.IsValid)
                {
                    Log.Assert(LogGroups.Gameplay, lootEntHandle.IsValid, $"The provided loot entity handle is invalid. We cannot do the swap request. EquipmentData: {equipmentData}");
                    // The request carries the loot handle, level and rolls so the swap can be
                    // completed later; nothing is placed or dropped now.
                    worldStateChanges.Add(new WorldStateChangeEquipmentSwapRequested(ownerUnitHandle, lootEntHandle, equipmentData, lootLevel, 
                        existingEquipmentRolls, possiblePaperdollLocationTypes));
                    return CreateItemStatus.SwapDialog;
                }

                // Otherwise, let's just put the item down in the first possible slot.
                paperdollLocation = new InventoryLocation(InventoryLocationType.Paperdoll, possiblePaperdollLocationTypes.FirstOrDefault().ToLocationIndex());
                // Re-reads the occupant of the first candidate slot, so the drop below removes
                // that item rather than the one the scan ended on.
                inventoryHandle = inventoryDB.GetInventoryStateAtLocation(ownerUnitHandle, paperdollLocation, false);
                itemEntHandle = inventoryDB.GetItemEntityHandle(ownerUnitHandle, inventoryHandle, false);
            }

            // A valid occupant can only remain here when no empty slot was found. With
            // allowSwapping, the first candidate's item is dropped; without it, the last scanned
            // candidate's item is. Either way the old item goes to the ground before the slot is
            // reused.
            if (itemEntHandle.IsValid)
            {
                DropInventoryItem(ownerUnitHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // Same level rule as CreateEquipmentAndAddToBag: lootLevel 0 takes the owner's stat,
            // and the result is raised to at least 1.
            var playerLevel = worldState.GetUnitCombatDBRo().GetFunctionalStat(ownerUnitHandle, "2nWCUf5B");
            var itemLevel = lootLevel == 0 ? playerLevel : lootLevel;
            
            // equipment should always be at least level 1, because some of our calculations may lead to 0.
            itemLevel = Math.Max(1, itemLevel);

            // The previously-equipped flag carries over from the loot entity; when the loot DB has
            // no flag for it, false is used.
            var wasPreviouslyEquipped = lootDbRo.TryGetWasPreviouslyEquipped(lootEntHandle, out var pickedUpEquipment) ? pickedUpEquipment : false;
            var newEquipmentEnt = CreateEquipmentEntity(equipmentDataId, itemLevel, existingEquipmentRolls, existingEquipmentDynamicStats, 
                wasPreviouslyEquipped, worldState, assetLibrary);

            // forceCannotDrop is stored with the new inventory state.
            inventoryHandleOut = inventoryDB.CreateInventoryItem(ownerUnitHandle, paperdollLocation, newEquipmentEnt, 1, forceCannotDrop);

            var locationForNewItem = inventoryDB.GetInventoryLocation(ownerUnitHandle, inventoryHandleOut);
            // When the location type is active, the item is equipped with applyOnPickupPRs true,
            // so its on-pickup player records fire here.
            if (locationForNewItem.Type.IsActiveEquipmentLocation())
            {
                EquipItem(ownerUnitHandle, inventoryHandleOut, worldEngine, worldState, assetLibrary, worldStateChanges, true);
            }


            if (!newEquipmentEnt.IsValid)
            {
                return CreateItemStatus.Failed;
            }

            return CreateItemStatus.Created;
        }

        /// <summary>
        /// Gives a player unit its innate body armour and weapon. Each is picked from a global list
        /// filtered for the player and class, built at level 1 from an empty EquipmentRolls, marked
        /// previously equipped, and placed in the Innate location. TryToAddItemToLocationType
        /// equips it there when that location type is active. Both picks draw from the world RNG,
        /// body armour first, and they share one EquipmentRolls instance.
        /// </summary>
        public static void PopulateInnateEquipment(EntityHandle playerUnitHandle, CharacterClassType mainCharacterClass,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Local helper that ignores picks that are not equipment. The entity is created up
            // front and passed as an existing entity rather than as a factory.
            void CreateAndAddEquipment(EntityHandle ownerEntHandle, IItemable item, EquipmentRolls emptyEquipmentRolls, 
                LootGenData lootGenData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
            {
                using var __ = new ProfilingUtils.Sample("PopulateInnateEquipment.CreateAndAddEquipment");

                if (item is EquipmentData equipmentData)
                {
                    EquipmentDBHelper.GetStatsAndStatusEffectsFromRolls(equipmentData, 1, emptyEquipmentRolls, lootGenData, out var statEntryListState,
                        out var statusEffectEntryListState);

                    EquipmentDynamicStats equipmentDynamicStats = new EquipmentDynamicStats();
                    var inventoryItem =
                        new ItemToAddToLocation(EntityDBHelpers.AddEquipment(worldState, equipmentData, 1, emptyEquipmentRolls, true, statEntryListState,
                            equipmentDynamicStats, statusEffectEntryListState));
                    
                    TryToAddItemToLocationType(ownerEntHandle, equipmentData, inventoryItem, 1, false, InventoryLocationType.Innate, 
                        worldEngine, worldState, assetLibrary, worldStateChanges, out _);
                }
            }

            using var __ = new ProfilingUtils.Sample("PopulateInnateEquipment");

            var rng = worldState.GetRNG();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var lootGenData = globalGameData.GetLootGenData();
            var lootListFilterParams = new LootListFilterParams
            {
                playerEntityHandle = playerUnitHandle,
                characterClass = mainCharacterClass,
                worldEngineRo = worldEngine,
                worldStateRo = worldState,
                assetLibrary = assetLibrary,
            };

            var equipmentRolls = new EquipmentRolls();

            // Body armour is drawn before the weapon; both draws use the same rng in that order.
            if (LootHelper.TryPickLootData(globalGameData.GetInnateBodyArmorListData(), lootListFilterParams, out IItemable chosenBodyArmor, rng))
            {
                if (chosenBodyArmor is EquipmentData bodyArmor)
                {
                    CreateAndAddEquipment(playerUnitHandle, bodyArmor, equipmentRolls, lootGenData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            if (LootHelper.TryPickLootData(globalGameData.GetInnateWeaponListData(), lootListFilterParams, out IItemable chosenWeapon, rng))
            {
                if (chosenWeapon is EquipmentData weapon)
                {
                    CreateAndAddEquipment(playerUnitHandle, weapon, equipmentRolls, lootGenData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Swaps the unit's innate hair. Every innate Hair item is removed, then the new hair is
        /// built at level 1 with empty rolls and added to Innate. Returns whether the new hair was
        /// placed. A unit with no inventory is left unchanged and false is returned.
        /// </summary>
        public static bool ReplaceHairstyle(EntityHandle playerUnitHandle, EquipmentData newHairEquipmentData,
         WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var hasHairstyleBeenReplaced = false;
            var inventoryDB = worldState.GetInventoryDB();

            var lootGenData = assetLibrary.GetOrLoadGlobalGameData().GetLootGenData();

            if (inventoryDB.GetHasEntity(playerUnitHandle))
            {
                // Removal runs before the add, so the old and new hair are never held together.
                // RemoveEquipmentFromLocation also pulls overflow into the bag as part of its run.
                RemoveEquipmentFromLocation(playerUnitHandle, InventoryLocationType.Innate, new[]
                {
                    EquipmentType.Hair
                },
                Array.Empty<EquipmentType>(), worldEngine, worldState, assetLibrary, worldStateChanges);

                EquipmentRolls equipmentRolls = new EquipmentRolls();
                EquipmentDBHelper.GetStatsAndStatusEffectsFromRolls(newHairEquipmentData, 1, equipmentRolls, lootGenData, out var statEntryListState,
                    out var statusEffectEntryListState);

                var equipmentDynamicStats = new EquipmentDynamicStats();
                var inventoryItem = new ItemToAddToLocation(EntityDBHelpers.AddEquipment(worldState, newHairEquipmentData, 1, equipmentRolls, true,
                    statEntryListState, equipmentDynamicStats, statusEffectEntryListState));

                var hairEntHandle = TryToAddItemToLocationType(playerUnitHandle, newHairEquipmentData, inventoryItem, 1, false,
                    InventoryLocationType.Innate, worldEngine, worldState, assetLibrary, worldStateChanges, out _);

                hasHairstyleBeenReplaced = hairEntHandle.IsValid;
            }

            return hasHairstyleBeenReplaced;
        }


        /// <summary>
        /// Removes every innate Hair item and returns whether any was removed; a unit with no
        /// inventory gives false.
        /// </summary>
        public static bool ClearHairstyle(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            bool hasHairstyleBeenCleared = false;
            var inventoryDB = worldState.GetInventoryDB();

            if (inventoryDB.GetHasEntity(playerUnitHandle))
            {
                hasHairstyleBeenCleared = RemoveEquipmentFromLocation(playerUnitHandle, InventoryLocationType.Innate, new[]
                {
                    EquipmentType.Hair
                },
                Array.Empty<EquipmentType>(), worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            return hasHairstyleBeenCleared;
        }

        /// <summary>
        /// True only when every required player-record condition on the item holds for the unit.
        /// </summary>
        public static bool IsItemUnlocked(EntityHandle unitHandle, IItemable itemData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(unitHandle, itemData.RequiredPlayerRecordConditions, worldEngineRo, worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Data without a mastery record is never mastered. Otherwise that record is read as a
        /// boolean for the unit.
        /// </summary>
        public static bool IsVestigeMastered(EntityHandle unitHandle, EquipmentData equipmentData, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (equipmentData.MasteryPlayerRecord == null)
            {
                return false;
            }

            return PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(unitHandle, equipmentData.MasteryPlayerRecord, worldEngineRo, worldStateRo, assetLibrary);
        }
        
        /// <summary>
        /// Restores a saved plain item at a given location, reusing the owner's existing entity for
        /// that data id when there is one.
        /// </summary>
        public static void LoadPlainItem(EntityHandle ownerEntHandle, string plainItemDataId, InventoryLocation inventoryLocation, int stackCount,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            CreateStatelessItemFn<PlainItemData> createFn = itemData => EntityDBHelpers.AddPlainItem(worldState, itemData);
            LoadStatelessItem(ownerEntHandle, plainItemDataId, inventoryLocation, stackCount, createFn, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Bag add for plain items through the shared stateless path; the result is the shared
        /// entity, or invalid when nothing fit.
        /// </summary>
        private static EntityHandle CreatePlainItemAndAddToBag(EntityHandle ownerEntHandle, string plainItemDataId, int stackCount,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            CreateStatelessItemFn<PlainItemData> createFn = itemData => EntityDBHelpers.AddPlainItem(worldState, itemData);
            return CreateStatelessItemAndAddToBag(ownerEntHandle, plainItemDataId, stackCount, createFn, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// lootLevel is passed to AddQuestRewardLootPack only when a new entity is made. If the
        /// owner already holds an entity for this data id, that entity is reused and lootLevel is
        /// not applied to it.
        /// </summary>
        public static void LoadQuestRewardLootPack(EntityHandle ownerEntHandle, string questRewardLootPackDataId,
            InventoryLocation inventoryLocation, int stackCount, int lootLevel,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            CreateStatelessItemFn<QuestRewardLootPackData> createFn = (questRewardLootPackData) 
                => EntityDBHelpers.AddQuestRewardLootPack(worldState, questRewardLootPackData, lootLevel);
            LoadStatelessItem(ownerEntHandle, questRewardLootPackDataId, inventoryLocation, stackCount, createFn, worldEngine, worldState, assetLibrary, worldStateChanges);
        }
        
        /// <summary>
        /// Bag add for quest reward packs. It has the same reuse rule as LoadQuestRewardLootPack,
        /// so a stack shares the level of its first entity.
        /// </summary>
        private static EntityHandle CreateQuestRewardLootPackAndAddToBag(EntityHandle ownerEntHandle, string questRewardLootPackDataId, int stackCount, int lootLevel,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            CreateStatelessItemFn<QuestRewardLootPackData> createFn = (questRewardLootPackData)
                => EntityDBHelpers.AddQuestRewardLootPack(worldState, questRewardLootPackData, lootLevel);
            return CreateStatelessItemAndAddToBag(ownerEntHandle, questRewardLootPackDataId, stackCount, createFn, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Restores a saved player-record pack at a given location through the stateless path,
        /// reusing any entity the owner already holds for that id.
        /// </summary>
        public static void LoadPlayerRecordLootPack(EntityHandle ownerEntHandle, string playerRecordLootPackDataId,
            InventoryLocation inventoryLocation, int stackCount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            CreateStatelessItemFn<PlayerRecordLootPackData> createFn = (playerRecordLootPackData) 
                => EntityDBHelpers.AddPlayerRecordLootPack(worldState, playerRecordLootPackData);
            LoadStatelessItem(ownerEntHandle, playerRecordLootPackDataId, inventoryLocation, stackCount, createFn, worldEngine, worldState, assetLibrary, worldStateChanges);
        }
        
        /// <summary>
        /// Auto-consuming packs are applied to the owner at once and never enter the inventory. The
        /// handle stays invalid, and wasAutoConsumed tells the caller this still counts as success.
        /// An unknown data id gives an invalid handle with wasAutoConsumed false.
        /// </summary>
        private static EntityHandle CreatePlayerRecordLootPackAndAddToBag(EntityHandle ownerEntHandle, string playerRecordLootPackDataId,
            int stackCount, out bool wasAutoConsumed,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var newPlayerRecordLootPackEnt = EntityHandle.InvalidEntity;
            wasAutoConsumed = false;

            if (assetLibrary.TryGetData(playerRecordLootPackDataId, out PlayerRecordLootPackData playerRecordLootPackData))
            {
                if (playerRecordLootPackData.GetWillAutoConsumeOnAddToBag())
                {
                     PlayerRecordLootPackHelper.ApplyPlayerRecordLootPack(ownerEntHandle, playerRecordLootPackData, worldEngine, worldState, assetLibrary, worldStateChanges);
                     wasAutoConsumed = true;
                }
                else
                {
                    CreateStatelessItemFn<PlayerRecordLootPackData> createFn = (playerRecordLootPackData) 
                        => EntityDBHelpers.AddPlayerRecordLootPack(worldState, playerRecordLootPackData);
                    newPlayerRecordLootPackEnt = CreateStatelessItemAndAddToBag(ownerEntHandle, playerRecordLootPackDataId, stackCount, createFn, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            return newPlayerRecordLootPackEnt;
        }

        /// <summary>
        /// Sets the trinket total to amount outright. Unlike ModifyInventoryCurrency, it emits no
        /// world-state change and no player-record update.
        /// </summary>
        public static void LoadTrinketKeys(EntityHandle ownerUnitHandle, long amount, WorldState worldState, WorldStateChanges worldStateChanges)
        {   
            Log.Assert(LogGroups.Gameplay, ownerUnitHandle.IsValid, "Expected ownerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, amount >= 0, "Expected amount to be valid");

            worldState.GetInventoryDB().SetCurrencyAmount(ownerUnitHandle, CurrencyType.Trinket, amount);
        }

        /// <summary>
        /// Turns a currency pickup into an amount added to the owner's total. Each currency type
        /// takes a whole-number percentage bonus from its own functional stat. Run currency also
        /// scales by min and max multipliers from enemy balance data and difficulty. The amount is
        /// drawn from the resulting range, stored, reported, recorded in player records and, for
        /// Run currency, sent to status effects as a proc.
        /// </summary>
        private static void CreateCurrencyAndAddToBag(EntityHandle ownerEntHandle, string currencyDataId, int stackCount, int lootLevel,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var worldGenDBRo = worldState.GetWorldGenerationDBRo();
            var unitCombatDB = worldState.GetUnitCombatDB();

            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var inventoryDB = worldState.GetInventoryDB();

            assetLibrary.TryGetData(currencyDataId, out CurrencyData currencyBeingLooted);

            // Example: lootLevel 0 in a stage with challenge rating 4 gives 4; the clamp that
            // follows raises 0 to 1.
            int lootLevelToUse = lootLevel == 0 ? worldGenDBRo.GetStageChallengeRating() : lootLevel;

            // Item Level cannot be less than 1
            lootLevelToUse = Math.Max(1, lootLevelToUse);

            var maxPlayersCount = worldGenDBRo.GetMaxPlayerCount();
            // The Run branch null-checks this entry and falls back to Fix.One when there is no
            // balance data for the level.
            var enemyBalanceDataEntry = globalGameData.EnemyBalanceData.BalanceDataForLevel(lootLevelToUse);
            
            FixedPointy.Fix baseAmountFix = currencyBeingLooted.BaseAmountBeforeMultipliers;
            // Gold and Trinket leave both multipliers at one, so only the base amount and the
            // percentage bonus shape their range.
            FixedPointy.Fix minMultiplier = FixedPointy.Fix.One;
            FixedPointy.Fix maxMultiplier = FixedPointy.Fix.One;
            int lootPercentage = 0;

            switch (currencyBeingLooted.CurrencyType)
            {
                case CurrencyType.Gold:
                {
                    // Now multiply by any multipliers for the player.
                    lootPercentage = unitCombatDB.GetFunctionalStat(ownerEntHandle, "sbanPBRh");

                    break;
                }
                case CurrencyType.Run:
                {
                    // Now multiply by any multipliers for the player.
                    lootPercentage = unitCombatDB.GetFunctionalStat(ownerEntHandle, "8uembx4b");

                    // Balance multiplier times difficulty multiplier; for example, 1.5 from
                    // balance and 2 from difficulty give a min multiplier of 3.
                    minMultiplier = enemyBalanceDataEntry?.GetRunCurrencyLootMinMultiplier() ?? FixedPointy.Fix.One;
                    minMultiplier *= DifficultyHelper.GetRunCurrencyLootMinMultiplier(assetLibrary, worldGenDBRo.GetRunDifficultyLevel(), worldGenDBRo.GetChallengeRunDataGuid(), maxPlayersCount);

                    maxMultiplier = enemyBalanceDataEntry?.GetRunCurrencyLootMaxMultiplier() ?? FixedPointy.Fix.One;
                    maxMultiplier *= DifficultyHelper.GetRunCurrencyLootMaxMultiplier(assetLibrary, worldGenDBRo.GetRunDifficultyLevel(), worldGenDBRo.GetChallengeRunDataGuid(), maxPlayersCount);

                    break;
                }
                case CurrencyType.Trinket:
                {
                    // Now multiply by any multipliers for the player.
                    lootPercentage = unitCombatDB.GetFunctionalStat(ownerEntHandle, "8Yav9TWM");
                    break;
                }
                default:
                {
                    // Unknown types still reach the roll, with multipliers of one and no bonus.
                    Log.Error(LogGroups.GameData, $"Currency item has invalid currency type - {currencyBeingLooted?.DebugName} - CurrencyType:{currencyBeingLooted?.CurrencyType}");
                    break;
                }
            }

            // Currency looted should be multiplied by the appropriate multiplier/% bonus.
            RNG rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(ownerEntHandle));
            // The roll uses its own RNG, seeded from the value IncrementPersonalRngSeed returns
            // for the owner, not worldState.GetRNG(). The bonus is a whole percentage: 50 gives a
            // multiplier of 1.5, and 0 gives 1.
            var lootPercentageMultiplier = FixedPointy.Fix.One + FixedPointy.Fix.Ratio(lootPercentage, 100);
            // Worked example: base 10, both multipliers 1 and bonus 50 give min ceil(15) = 15 and
            // max ceil(15) + 1 = 16, and the amount is rng.Range(15, 16). With a max multiplier of
            // 2, the upper bound becomes ceil(30) + 1 = 31.
            int minLootPickupRange = (int)FixMath.Ceiling(baseAmountFix * minMultiplier * lootPercentageMultiplier);
            int maxLootPickupRange = (int)FixMath.Ceiling(baseAmountFix * maxMultiplier * lootPercentageMultiplier) + 1;
            long amountOfMoneyLooted = rng.Range(minLootPickupRange, maxLootPickupRange);

            // Adds to the running total. The change event carries both the looted amount and the
            // new total.
            long currentCurrencyAmount = inventoryDB.GetCurrencyAmount(ownerEntHandle, currencyBeingLooted.CurrencyType);
            long newCurrencyAmount = amountOfMoneyLooted + currentCurrencyAmount;
            inventoryDB.SetCurrencyAmount(ownerEntHandle, currencyBeingLooted.CurrencyType, newCurrencyAmount);

            worldStateChanges.Add(new WorldStateChangeAddCurrencyToUnit(ownerEntHandle, currencyBeingLooted.CurrencyType, amountOfMoneyLooted, newCurrencyAmount, worldEngine.CreateWscId(typeof(WorldStateChangeAddCurrencyToUnit))));


            /////////////////////PR Updates///////////////////////////////////
            var playerRecordParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
            // Player records receive the looted amount, not the new total.
            PlayerRecordHelper.AddToPlayerRecordForCurrencyChange(ownerEntHandle, false, amountOfMoneyLooted, 
                currencyBeingLooted.CurrencyType, playerRecordParams, worldStateChanges);
          
            // Only Run currency triggers the OnRunGoldModified proc; the amount is cast to int for
            // the proc value.
            if (currencyBeingLooted.CurrencyType == CurrencyType.Run)
            {
                // Send AddedCurrency procs all status effects in play
                // This only happens if a unit picks up money. If we add new currency event cards we'll need to review the proper way to consider sending this out
                CombatEngineHelper.ProcAllStatusEffects(ownerEntHandle, ownerEntHandle, ProcType.OnRunGoldModified, 
                    (int) amountOfMoneyLooted, actionTagIds: null, false, playerRecordParams.WorldEngine, playerRecordParams.WorldState,
                    playerRecordParams.AssetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Changes a currency total by a delta (absolute false) or sets it to an exact value
        /// (absolute true). Example: with a current total of 100 and valueDelta 30, absolute false
        /// gives 130 and absolute true gives 30. Units without an inventory are left alone after
        /// the log line.
        /// </summary>
        public static void ModifyInventoryCurrency(EntityHandle ownerUnitHandle, CurrencyType currencyType, long valueDelta, bool absolute, 
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, ownerUnitHandle.IsValid, "Expected ownerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, currencyType != CurrencyType.NONE, "Expected currencyType to be valid");

            Log.Info(LogGroups.Gameplay, $"ModifyInventoryCurrency: OwnerUnitHandle:{ownerUnitHandle}-CurrencyType:{Enum.GetName(typeof(CurrencyType), currencyType)}-{(absolute ? "Value" : "ValueDelta")}:{valueDelta}");

            var inventoryDB = worldState.GetInventoryDB();
            if (!inventoryDB.GetHasEntity(ownerUnitHandle))
            {
                return;
            }

            long currentCurrencyAmount = inventoryDB.GetCurrencyAmount(ownerUnitHandle, currencyType);
            
            long newCurrencyAmount = valueDelta;
            if (!absolute)
            {
                newCurrencyAmount = currentCurrencyAmount + valueDelta;
            }

            inventoryDB.SetCurrencyAmount(ownerUnitHandle, currencyType, newCurrencyAmount);

            /////////////////////PR Updates///////////////////////////////////
            var playerRecordParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
            // Player records and the Run proc below receive valueDelta as passed; in absolute mode
            // that is the new value, not the change.
            PlayerRecordHelper.AddToPlayerRecordForCurrencyChange(ownerUnitHandle, false, valueDelta, currencyType, playerRecordParams, worldStateChanges);
            
            
            if (currencyType == CurrencyType.Run)
            {
                // Send AddedCurrency procs all status effects in play
                // This only happens if a unit picks up money. If we add new currency event cards we'll need to review the proper way to consider sending this out
                CombatEngineHelper.ProcAllStatusEffects(ownerUnitHandle, ownerUnitHandle, ProcType.OnRunGoldModified, (int) valueDelta, actionTagIds: null, false,
                    playerRecordParams.WorldEngine, playerRecordParams.WorldState, playerRecordParams.AssetLibrary, worldStateChanges);
            }
            
            // The event reports new minus current: 30 in the relative example above, and 30 - 100
            // = -70 in absolute mode.
            worldStateChanges.Add(new WorldStateChangeAddCurrencyToUnit(ownerUnitHandle, currencyType, newCurrencyAmount - currentCurrencyAmount, newCurrencyAmount,
                worldEngine.CreateWscId(typeof(WorldStateChangeAddCurrencyToUnit))));
        }

        /// <summary>
        /// Shortens by dropping whole groups of three digits without rounding: 1234567 becomes 1M,
        /// 1999 becomes 1K, 999 stays 999, and 12345678901 becomes 12B. A minus sign counts toward
        /// the length, so -1234 becomes -1K.
        /// </summary>
        [Obsolete("As we switch to localization, just set the quantity `count` in loc string `UI_NumeralDigitSeparator` instead")]
        public static string GetQuantityDisplayString(long quantity)
        {
            // The builder comes from a pool and is returned when the using scope ends, so only the
            // string copy leaves the method.
            using var _ = GenericPools.GetStringBuilder(out var wholeNumberBuilder);
            wholeNumberBuilder.Append(quantity);

            if (wholeNumberBuilder.Length > 9)
            {
                wholeNumberBuilder.Remove(wholeNumberBuilder.Length - 9, 9);
                wholeNumberBuilder.Append('B');
            }
            else if (wholeNumberBuilder.Length > 6)
            {
                wholeNumberBuilder.Remove(wholeNumberBuilder.Length - 6, 6);
                wholeNumberBuilder.Append('M');
            }
            else if (wholeNumberBuilder.Length > 3)
            {
                wholeNumberBuilder.Remove(wholeNumberBuilder.Length - 3, 3);
                wholeNumberBuilder.Append('K');
            }

            return wholeNumberBuilder.ToString();
        }

        /// <summary>
        /// The heal amount comes from one of two formulas and is at least 1. With a heal-by stat,
        /// it is the owner's stat value times the multiplier as a fixed-point number: stat 40 times
        /// 0.5 gives 20. Otherwise it is max health times the multiplier read as a whole percent:
        /// max health 200 with 25 gives 50. The cast to int drops any fraction of that percent.
        /// </summary>
        private static void ApplyHealthPod(EntityHandle instigatorEntityHandle, EntityHandle ownerEntHandle, string healthPodDataId,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();

            assetLibrary.TryGetData(healthPodDataId, out HealthPodData healthPodData);

            int healAmount = Math.Max(healthPodData.TryGetHealByStat(out StatData statToHealBy) ?
                (int)((Fix)unitCombatDB.GetFunctionalStat(ownerEntHandle, statToHealBy.Guid) * healthPodData.PercentTotalHealthOrStatMultiplier) :
                (int)((Fix)UnitCombatDBHelper.GetUnitMaxHealth(ownerEntHandle, unitCombatDB) * Fix.Ratio((int)healthPodData.PercentTotalHealthOrStatMultiplier, 100)), 1);

            PlayerRecordUpdateParameters playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
            DamageHelper.ApplyHeal(healAmount, instigatorEntityHandle, ownerEntHandle, null, null, null, healthPodData, null, playerRecordUpdateParams,
                GameplayChangeContext.ActionNode, worldEngine, worldState, assetLibrary, worldStateChanges, out int actualHealAmount, false, false);
        }
        
        /// <summary>
        /// Stateless items share one entity per data id per owner. If any slot of the owner already
        /// holds an item with this data id, its entity is returned and createFn is not called.
        /// Otherwise the data is looked up and a new entity is made; an unknown id gives an invalid
        /// handle.
        /// </summary>
        private static EntityHandle CreateStatelessItem<T>(EntityHandle ownerEntHandle, string itemDataId,
            CreateStatelessItemFn<T> createFn, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) where T : BaseData
        {
            Handle<Inventory> inventoryHandle = FindItemOfType(ownerEntHandle, itemDataId, worldStateRo);
            if (inventoryHandle.IsValid)
            {
                return worldStateRo.GetInventoryDBRo().GetItemEntityHandle(ownerEntHandle, inventoryHandle);
            }

            // It doesn't already exist, so we'll create the EntityHandle being looted
            if (assetLibrary.TryGetData(itemDataId, out T itemData))
            {
                return createFn(itemData);
            }

            return EntityHandle.InvalidEntity;
        }
        
        /// <summary>
        /// Places a saved stateless item at an exact location with the given stack count, with no
        /// room check, and equips it when that location type is active.
        /// </summary>
        private static void LoadStatelessItem<T>(EntityHandle ownerEntHandle, string itemDataId, 
            InventoryLocation inventoryLocation, int stackCount, CreateStatelessItemFn<T> createFn,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) where T : BaseData
        {
            var itemEntHandle = CreateStatelessItem(ownerEntHandle, itemDataId, createFn, worldState, assetLibrary);
            var inventoryHandle = worldState.GetInventoryDB().CreateInventoryItem(ownerEntHandle, inventoryLocation, itemEntHandle, stackCount, false);
            
            if (inventoryLocation.Type.IsActiveEquipmentLocation())
            {
                EquipItem(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges, false);
            }
        }
        
        /// <summary>
        /// Bag add for stateless items. The factory finds or creates the shared entity only when a
        /// slot is actually filled. A failed data lookup leaves itemData null, which makes
        /// CreateItemsAndAddToBag return an invalid handle.
        /// </summary>
        public static EntityHandle CreateStatelessItemAndAddToBag<T>(EntityHandle ownerEntHandle, string itemDataId,
            int stackCount, CreateStatelessItemFn<T> createFn, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) where T : BaseData, IItemable
        {
            assetLibrary.TryGetData(itemDataId, out T itemData);
            EntityHandle itemEntHandle = CreateItemsAndAddToBag(ownerEntHandle, itemData, stackCount, () => CreateStatelessItem(ownerEntHandle, itemDataId, createFn, worldState, assetLibrary),
                worldEngine, worldState, assetLibrary, worldStateChanges, out Handle<Inventory> inventoryHandle);
            return itemEntHandle;
        }

        /// <summary>
        /// Consumes the item in one slot and, on success, removes the whole slot whatever its stack
        /// count. When the item cannot be consumed, nothing changes.
        /// </summary>
        public static void HandleConsumeEquipment(EntityHandle playerHandle, Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var inventoryDb = worldState.GetInventoryDB();
            EntityHandle itemEntHandle = inventoryDb.GetItemEntityHandle(playerHandle, inventoryHandle, false);

            if (TryHandleConsumeEquipment(playerHandle, itemEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges))
            {
                RemoveInventoryItem(playerHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Equipment yields its action tags together with its set-bonus tags; any other item yields
        /// its own ActionTags. This is lazy, so the data is read during enumeration.
        /// </summary>
        public static IEnumerable<ActionTagData> GetAllActionTagsFromItem(IItemable item)
        {
            if (item is EquipmentData equipmentData)
            {
                foreach (var tag in equipmentData.GetActionTagsIncludingSetBonus())
                {
                    yield return tag;
                }
            }
            else
            {
                foreach (var tag in item.ActionTags)
                {
                    yield return tag;
                }
            }
        }

        /// <summary>
        /// Consumes an equipment item for the player without touching the inventory;
        /// HandleConsumeEquipment removes the slot afterwards. Items that are not consumable
        /// equipment, and combat-only consumables used outside a combat zone, return false with no
        /// effects. On success it procs OnEquipmentConsumed, resolves the on-consume actions at the
        /// player's position, updates player records and emits a consumed change.
        /// </summary>
        public static bool TryHandleConsumeEquipment(EntityHandle playerHandle, EntityHandle itemEntHandle, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();

            if (itemEntHandle == EntityHandle.InvalidEntity) { return false; }

            // For the specific stuff that is affecting the unit consuming an item,
            if (TryGetItemData(itemEntHandle, worldState, assetLibrary, out IItemable itemData))
            {
                if (itemData is EquipmentData itemDataAsEquipment && itemDataAsEquipment.CanConsume)
                {
                    if (itemDataAsEquipment.IsCombatOnlyConsumable)
                    {   
                        // The unit counts as out of combat when it has no combat zone entity.
                        var combatZoneDb = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(playerHandle);
                        if (combatZoneDb.IsInvalid)
                        {
                            Log.Warning(LogGroups.Gameplay, $"Preventing consumption of combat-only item {itemDataAsEquipment.NameKey} while not in combat");
                            return false;
                        }
                    }
                    
                    // Status effects proc before the item's on-consume actions are resolved.
                    CombatEngineHelper.ProcAllStatusEffects(playerHandle, playerHandle, ProcType.OnEquipmentConsumed, 0, 
                        itemDataAsEquipment.ActionTagsForOnConsume, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    // The actions applied to an item on consume need to be resolved immediately using the action stack then discarded via ClearConsumedItemProcessingData.
                    Vec2 resolvePosition = worldBoardDBRo.GetEntityPosition(playerHandle);
                    
                    CombatEngineHelper.AddPassiveActionsToActionStackAndResolve(playerHandle, worldState, resolvePosition, 
                        itemDataAsEquipment.ActionTargetInfoOnConsume, itemDataAsEquipment.ActionDataWrappersOnConsume, itemDataAsEquipment, null, worldEngine,
                        worldStateChanges);

                    // update any predefined PRs:
                    PlayerRecordHelper.UpdatePlayerRecord(playerHandle, "BwKSOB9B", worldEngine, worldState, assetLibrary, worldStateChanges);

                    // update any specified PRs 
                    foreach (var plrVarToUpdate in itemDataAsEquipment.PlayerRecordsToUpdateOnConsume)
                    {
                        // Records listed on the data are updated after the fixed record above and
                        // before the per-type consumed update.
                        PlayerRecordHelper.UpdatePlayerRecord(playerHandle, plrVarToUpdate.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }

                    // update for the specific consumed item type
                    PlayerRecordHelper.UpdatePlayerRecordForEquipmentConsumed(playerHandle, itemDataAsEquipment, worldEngine, worldState, assetLibrary, worldStateChanges);

                    // The change is added last, after every effect has been resolved.
                    worldStateChanges.Add(new WorldStateChangeUnitConsumedEquipment(playerHandle, itemDataAsEquipment));
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Chooses between one batched add and a per-unit loop. Stackable items that never overflow
        /// go in one call that allows a partial add, so as many as fit are placed. Everything else
        /// is added one unit at a time, each able to fall back to overflow, stopping at the first
        /// failure; the handle and slot returned are those of the last unit placed. Example: 5
        /// non-stackable items with 3 free bag slots and no overflow place 3 and return the third's
        /// handle.
        /// </summary>
        private static EntityHandle CreateItemsAndAddToBag(EntityHandle ownerEntHandle, IItemable itemData, int stackCount,
            Func<EntityHandle> createItemFn, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, out Handle<Inventory> inventoryHandleOut)
        {
            inventoryHandleOut = Handle<Inventory>.Invalid;

            if (itemData == null)
            {
                return EntityHandle.InvalidEntity;
            }

            // let's go for some speed here if this is a single stackable item and any combination of bad conditions needed to fallback to the slow path
            if (itemData.IsStackable && !itemData.ShouldUseInventoryOverflow)
            {
                // A partial add is allowed here, so the returned handle is valid even when only
                // part of stackCount fit.
                return CreateOneItemAndAddToBag(ownerEntHandle, itemData, stackCount, true,
                    createItemFn, worldEngine, worldState, assetLibrary, worldStateChanges, out inventoryHandleOut);
            }

            // if not, let's go with the slow path, we might have to stack one item at a time in the player's backpack...
            var newItemEntHandle = EntityHandle.InvalidEntity;
            for (int i = 0; i < stackCount; i++)
            {
                // Each unit goes in with stackCount 1 and no partial add, which is what the
                // assertions in CreateOneItemAndAddToBag require for items that use overflow.
                var ent = CreateOneItemAndAddToBag(ownerEntHandle, itemData, 1, false, createItemFn, worldEngine, worldState, 
                    assetLibrary, worldStateChanges, out var inventoryHandleOutTemp);

                if (ent.IsInvalid)
                {
                    break;
                }
                newItemEntHandle = ent;
                inventoryHandleOut = inventoryHandleOutTemp;
            }

            return newItemEntHandle;
        }

        /// <summary>
        /// Adds one batch to the bag and, if that fails and the data allows, to overflow, then logs
        /// where it went. The same ItemToAddToLocation is used for both attempts. Its factory only
        /// runs inside an attempt that has passed its room check, so at most one entity is made.
        /// </summary>
        public static EntityHandle CreateOneItemAndAddToBag(EntityHandle ownerEntHandle,
            IItemable itemData, int stackCount, bool allowPartialAdd,
            Func<EntityHandle> createItemFn, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, out Handle<Inventory> inventoryHandleOut)
        {
            inventoryHandleOut = Handle<Inventory>.Invalid;

            var itemToAdd = new ItemToAddToLocation(createItemFn);

            if (itemData == null)
            {
                return EntityHandle.InvalidEntity;
            }

            // Preconditions: several units at once only for stackable items, and an
            // overflow-capable item comes either singly or with partial add turned off.
            Log.Assert(LogGroups.Gameplay, itemData.IsStackable || stackCount == 1);
            Log.Assert(LogGroups.Gameplay, !itemData.ShouldUseInventoryOverflow || stackCount == 1 || !allowPartialAdd);

            // Try to add to the bag first.
            EntityHandle itemEntHandle = TryToAddItemToLocationType(ownerEntHandle, itemData, itemToAdd, stackCount, allowPartialAdd,
                InventoryLocationType.Bag, worldEngine, worldState, assetLibrary, worldStateChanges, out inventoryHandleOut);

            // See if it should go in overflow.
            if (itemEntHandle.IsInvalid && itemData.ShouldUseInventoryOverflow)
            {
                // Overflow is tried only after the bag refused the add entirely.
                itemEntHandle = TryToAddItemToLocationType(ownerEntHandle, itemData, itemToAdd, stackCount, allowPartialAdd,
                     InventoryLocationType.Overflow, worldEngine, worldState, assetLibrary, worldStateChanges, out inventoryHandleOut);
            }

            if (itemEntHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, $"CreateItemAndAddToBag: Item {itemData.NameKey} count {stackCount} not added to {ownerEntHandle}'s bag, because there wasn't room");
            }
            else
            {
                // inventoryHandleOut is the last slot the successful attempt touched, which shows
                // whether the item landed in Bag or Overflow.
                var inventoryState = worldState.GetInventoryDBRo().GetInventoryLocation(ownerEntHandle, inventoryHandleOut);
                Log.Info(LogGroups.Gameplay, $"CreateItemAndAddToBag: Item {itemData.NameKey} count {stackCount} added to {ownerEntHandle} {inventoryState.Type}");

            }

            return itemEntHandle;
        }

        /// <summary>
        /// Moves a whole slot's stack to another location type using the existing entity, with no
        /// partial add. The source slot is removed only when the add succeeded. Returns the moved
        /// entity, or invalid when the types match, the slot is empty, the data is unknown or the
        /// destination has no room.
        /// </summary>
        private static EntityHandle TryToMoveItemToLocationType(EntityHandle ownerEntHandle, Handle<Inventory> inventoryHandle,
            InventoryLocationType locationDestType, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, 
            WorldStateChanges worldStateChanges, out Handle<Inventory> inventoryHandleOut)
        {
            inventoryHandleOut = Handle<Inventory>.Invalid;

            InventoryDB inventoryDB = worldState.GetInventoryDB();

            var locationSource = inventoryDB.GetInventoryLocation(ownerEntHandle, inventoryHandle);

            // Moving within one location type is treated as a caller error.
            if (locationSource.Type == locationDestType)
            {
                Log.Assert(LogGroups.Gameplay, false, $"{ownerEntHandle}, {inventoryHandle}, {locationDestType}");
                return EntityHandle.InvalidEntity;
            }

            EntityHandle itemEntHandle = inventoryDB.GetItemEntityHandle(ownerEntHandle, inventoryHandle, true);
            if (itemEntHandle.IsInvalid)
            {
                Log.Assert(LogGroups.Gameplay, false, $"{ownerEntHandle}, {inventoryHandle}, {locationDestType}");
                return EntityHandle.InvalidEntity;
            }

            if (!TryGetItemData(itemEntHandle, worldState, assetLibrary, out IItemable item))
            {
                return EntityHandle.InvalidEntity;
            }

            var itemToAdd = new ItemToAddToLocation(itemEntHandle);
            var stackCount = inventoryDB.GetStackCount(ownerEntHandle, inventoryHandle);
            itemEntHandle = TryToAddItemToLocationType(ownerEntHandle, item, itemToAdd, stackCount, false, locationDestType, worldEngine, worldState, 
                assetLibrary, worldStateChanges, out inventoryHandleOut);

            if (itemEntHandle.IsValid)
            {
                // The existing-entity form never calls a factory, so the returned handle must be
                // the one supplied.
                Log.Assert(LogGroups.Gameplay, itemEntHandle == itemToAdd.itemEntHandle, "");
                // The source is removed after the add. Removing it first would leave the owner
                // without the entity, and RemoveInventoryItem would then destroy it.
                RemoveInventoryItem(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // If we removed an item from the bag, we might need to fill it from overflow.
            if (locationSource.Type == InventoryLocationType.Bag)
            {
                // Moves out of overflow, as made by TryToMoveOverflowIntoBag, skip this refill, so
                // the refill never calls itself back. It runs even when the move failed.
                TryToMoveOverflowIntoBag(ownerEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            return itemEntHandle;
        }

        /// <summary>
        /// Read-only check of whether stackCount units fit in the bag. It uses the same planning as
        /// the real add but with no asserts or logs. With allowPartialAdd true it is also true when
        /// only some units fit. Overflow is not considered.
        /// </summary>
        public static bool CanAddItemToBag(EntityHandle ownerEntHandle, IItemable itemData, int stackCount,
            bool allowPartialAdd, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // The pooled results go back to the pool when the using scope ends.
            using var __ = GenericPools.Get(out StackingResults stackingResults);
            return CanAddItemToLocationTypeImpl(ownerEntHandle, itemData, stackCount, allowPartialAdd,
                InventoryLocationType.Bag, stackingResults, worldStateRo, assetLibrary, false, out _, out _, out _);
        }

        /// <summary>
        /// Plans an add without changing anything. It refuses non-positive counts, the Paperdoll
        /// location type, null data, several units of a non-stackable item, and types the location
        /// does not accept. Otherwise it collects non-full stacks of the same item; if their free
        /// space falls short, it works out how many new slots the rest needs and compares that with
        /// the location's free slots. The out values and the filled stackingResults drive
        /// TryToAddItemToLocationType.
        /// </summary>
        private static bool CanAddItemToLocationTypeImpl(EntityHandle ownerEntHandle, 
            IItemable itemData, int stackCount, bool allowPartialAdd, InventoryLocationType locationType, 
            StackingResults stackingResults, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary,
            bool logWarnings, out bool partialAdd, out int numSlotsAvailable, out int numSlotsNeeded)
        {
            partialAdd = false;
            numSlotsAvailable = 0;
            numSlotsNeeded = 0;

            InventoryDB.IReadonly inventoryDBRo = worldStateRo.GetInventoryDBRo();

            bool validStackCount = stackCount > 0;
            if (logWarnings)
            {
                Log.Assert(LogGroups.Gameplay, validStackCount);
            }
            if (!validStackCount) { return false; }

            // Paperdoll slots are filled directly through CreateInventoryItem by the equipment
            // paths in this class; this planner refuses them.
            bool validLocationType = locationType != InventoryLocationType.Paperdoll;
            if (logWarnings)
            {
                Log.Assert(LogGroups.Gameplay, validLocationType);

            }
            if (!validLocationType) { return false;}

            if (itemData == null)
            {
                return false;
            }

            // A non-stackable item may only be added one at a time.
            bool validStack = itemData.IsStackable || stackCount == 1;
            if (logWarnings)
            {
                Log.Assert(LogGroups.Gameplay, validStack);
            }
            if (!validStack) { return false;}

            if (!locationType.DoesAcceptItemOfType(itemData.EntityType))
            {
                if (logWarnings)
                {
                    Log.Warning(LogGroups.Gameplay, $"{ownerEntHandle}'s {locationType} doesn't allow items of type {itemData.EntityType} ({itemData.NameKey})");
                }
                return false;
            }

            // Fills stackingResults with this location's slots that hold the same data id and
            // still have room. For a non-stackable item it stays empty, so numStacksFree is 0.
            CollectStackableInventorySlots(ownerEntHandle, locationType, itemData, worldStateRo, assetLibrary, stackingResults);

            int numStacksFree = stackingResults.numStacksFree;

            if (numStacksFree < stackCount)
            {
                // Not enough room in the stacks, there's also the stack size to consider it.
                // Determine how many slots will need to be available.
                int slotStackCountNeeded = stackCount - numStacksFree;
                // Ceiling division. With MaxStackSize 20, 45 requested and 3 free in existing
                // stacks, 42 remain; 42 / 20 = 2, and because 2 * 20 = 40 < 42 the count becomes
                // 3.
                numSlotsNeeded = slotStackCountNeeded / itemData.MaxStackSize;
                if (numSlotsNeeded * itemData.MaxStackSize < slotStackCountNeeded)
                {
                    numSlotsNeeded++;
                }

                bool validSlotStackCountNeeded = numSlotsNeeded > 0;
                bool isContainedWithinValidStack = numSlotsNeeded * itemData.MaxStackSize >= slotStackCountNeeded;
                if (logWarnings)
                {
                    Log.Assert(LogGroups.Gameplay, validSlotStackCountNeeded);
                    Log.Assert(LogGroups.Gameplay, isContainedWithinValidStack);
                }
                if (!validSlotStackCountNeeded || !isContainedWithinValidStack) { return false;}

                // Check to ensure we have the slots in the inventory to house this many stacks of the item.
                var numSlotsInUse = inventoryDBRo.GetNumSlotsInUse(ownerEntHandle, locationType);
                // Free slots are the location type's maximum minus the slots in use; for example,
                // a 20-slot bag with 18 in use has 2 available.
                numSlotsAvailable = locationType.GetMaxNumSlots() - numSlotsInUse;
                
                if (numSlotsAvailable < numSlotsNeeded)
                {
                    // Refused outright when partial adds are off, or when there is no room at all:
                    // no free stack space and no free slot. Continuing the example, 3 slots needed
                    // and 2 available with partial on gives a partial add of 3 + 2 * 20 = 43 of
                    // the 45.
                    if (!allowPartialAdd || (stackingResults.numStacksFree == 0 && numSlotsAvailable == 0))
                    {
                        if (logWarnings)
                        {
                            Log.Warning(LogGroups.Gameplay, $"No space in {ownerEntHandle}'s {locationType} to add item {itemData.NameKey} count {stackCount}, allowPartialAdd {allowPartialAdd}, numStacksFree {stackingResults.numStacksFree}, numSlotsAvailable {numSlotsAvailable}");
                        }
                        return false;
                    }

                    // Let's do a partial add.
                    partialAdd = true;

                    // Update the stack count to add.
                    int numStacksPossible = stackingResults.numStacksFree + (numSlotsAvailable * itemData.MaxStackSize);
                    if (logWarnings)
                    {
                        Log.Warning(LogGroups.Gameplay, $"Partially adding to {ownerEntHandle}'s {locationType} for item {itemData.NameKey}.  Adding {numStacksPossible}/{stackCount}, allowPartialAdd {allowPartialAdd}, numStacksFree {stackingResults.numStacksFree}, numSlotsAvailable {numSlotsAvailable}");
                    }
                }
            }

            // Also reached when existing stacks absorb everything. numSlotsNeeded and
            // numSlotsAvailable then stay 0, so no new slot is opened.
            return true;
        }

        /// <summary>
        /// Carries out an add planned by CanAddItemToLocationTypeImpl. It obtains the entity, tops
        /// off existing stacks in ascending slot index, opens new slots with up to MaxStackSize
        /// each, and equips the result if the location type is active. It returns the entity, with
        /// inventoryHandleOut set to the last slot changed.
        /// </summary>
        private static EntityHandle TryToAddItemToLocationType(EntityHandle ownerEntHandle, IItemable itemData, ItemToAddToLocation itemToAdd,
            int stackCount, bool allowPartialAdd, InventoryLocationType locationType,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, out Handle<Inventory> inventoryHandleOut)
        {
            using var __ = new ProfilingUtils.Sample("TryToAddItemToLocationType");
            
            inventoryHandleOut = Handle<Inventory>.Invalid;

            InventoryDB inventoryDB = worldState.GetInventoryDB();
            // Pooled scratch object. CanAddItemToLocationTypeImpl clears and fills it, and it
            // stays alive until the loops below have read it.
            using var _ = GenericPools.Get(out StackingResults stackingResults);

            if (!CanAddItemToLocationTypeImpl(ownerEntHandle, itemData, stackCount, allowPartialAdd, locationType,
                stackingResults, worldState, assetLibrary, true, out bool partialAdd, out int numSlotsAvailable,
                out int numSlotsNeeded))
            {
                return EntityHandle.InvalidEntity;
            }

            // The entity is obtained only after the room check and before any slot changes. For
            // stateless items the factory returns the entity already in the inventory when there
            // is one, so topped-off and new slots refer to the same entity.
            var itemEntHandle = itemToAdd.ShouldCreateItem() ? itemToAdd.createItemFn() : itemToAdd.itemEntHandle;

            int remainingStackCountToAdd = stackCount;

            // Top off any non-full stacks.
            var stackableSlots = stackingResults.stackableSlots.Values;
            // Continuing the 45-unit example, the slot with 3 free rises by 3, leaving 42.
            for (int i = 0; i < stackableSlots.Count && remainingStackCountToAdd > 0; i++)
            {
                var stackableSlot = stackableSlots[i];

                int numStacksFreeThisSlot = Math.Min(stackableSlot.stacksFree, remainingStackCountToAdd);
                // Reuses the stackCount recorded during planning, so nothing may change these
                // slots between the plan and this write.
                inventoryDB.SetStackCount(ownerEntHandle, stackableSlot.inventoryHandle , stackableSlot.stackCount + numStacksFreeThisSlot);

                inventoryHandleOut = stackableSlot.inventoryHandle;
                remainingStackCountToAdd -= numStacksFreeThisSlot;
            }

            // Now combine any needing new slots.
            int actualNumSlotsNeeded = Math.Min(numSlotsAvailable, numSlotsNeeded);
            // Opens min(available, needed) slots. In the example with 3 available the new slots
            // get 20, 20 and 2. With 2 available they get 20 and 20, and 2 units stay unplaced as
            // a partial add.
            for (int i = 0; i < actualNumSlotsNeeded; i++)
            {
                Log.Assert(LogGroups.Gameplay, remainingStackCountToAdd > 0);

                // FindFreeSlot is asked again for each new slot because CreateInventoryItem fills
                // the slot it returned last time.
                var installedInventoryLocation = inventoryDB.FindFreeSlot(ownerEntHandle, locationType);
                Log.Assert(LogGroups.Gameplay, installedInventoryLocation.Type != InventoryLocationType.None);
                if (installedInventoryLocation.Type == InventoryLocationType.None)
                {
                    // We shouldn't get here, but just in case.
                    break;
                }

                int stackCountToInsert = Math.Min(itemData.MaxStackSize, remainingStackCountToAdd);
                inventoryHandleOut = inventoryDB.CreateInventoryItem(ownerEntHandle, installedInventoryLocation, itemEntHandle, stackCountToInsert, false);
                
                remainingStackCountToAdd -= stackCountToInsert;
            }

            // A partial add must leave some but not all units unplaced; a full add must leave
            // none.
            Log.Assert(LogGroups.Gameplay, (partialAdd && remainingStackCountToAdd > 0 && remainingStackCountToAdd < stackCount) || 
                (!partialAdd && remainingStackCountToAdd == 0), $"{partialAdd}, {remainingStackCountToAdd}, {stackCount}");

            // Equipping looks only at the last slot changed, which for an active location type is
            // the slot just filled.
            var inventoryState = inventoryDB.GetInventoryLocation(ownerEntHandle, inventoryHandleOut);
            if (inventoryState.Type.IsActiveEquipmentLocation())
            {
                EquipItem(ownerEntHandle, inventoryHandleOut, worldEngine, worldState, assetLibrary, worldStateChanges, false);
            }

            return itemEntHandle;
        }

        /// <summary>
        /// Removes every stack of the item with this data id from each location type in turn,
        /// allowing partial removal, so all copies are gone wherever they were. Location types
        /// holding none are left unchanged.
        /// </summary>
        public static void RemoveInventoryItem(EntityHandle playerUnitHandle, string inventoryItemGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, 
            WorldStateChanges worldStateChanges)
        {
            foreach (var itemLocation in InventoryLocationTypeHelper.valuesCache)
            {
                // The private overload counts what the location holds and removes exactly that
                // many.
                TryToRemoveItemFromLocationType(playerUnitHandle, inventoryItemGuid, true, itemLocation.value, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Removes stackCount units of one item from one location type, highest slot index first.
        /// If fewer are held, it removes all it finds only when allowPartialRemove is true and at
        /// least one is held; otherwise nothing changes and false is returned.
        /// </summary>
        public static bool TryToRemoveItemFromLocationType(EntityHandle ownerEntHandle, string itemDataId, int stackCount,
            bool allowPartialRemove, InventoryLocationType locationType, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, stackCount > 0);
            if (stackCount <= 0) { return false;}

            if (!TryGetItemData(itemDataId, assetLibrary, out IItemable itemData))
            {
                return false;
            }

            using var _ = GenericPools.Get(out StackingResults foundSlots);
            CollectInventorySlotsWithItem(ownerEntHandle, locationType, itemData, worldState, assetLibrary, foundSlots);

            bool partialRemove = false;
            // Example: asking for 5 when 3 are held becomes a partial remove of those 3 when
            // allowed.
            if (foundSlots.numStacksInUse < stackCount)
            {
                if (!CanPartialRemoveItems(ownerEntHandle, allowPartialRemove, locationType, itemData, stackCount, foundSlots))
                {
                    return false;
                }
                partialRemove = true;
            }

            RemoveInventoryItems(ownerEntHandle, locationType, partialRemove, stackCount, foundSlots, worldEngine, worldState, assetLibrary, worldStateChanges);

            return true;
        }

        /// <summary>
        /// Tries each location type in InventoryLocationTypeHelper.valuesCache order and removes
        /// from the first one that can satisfy the request. Counts are not summed across types:
        /// with 2 in the bag and 2 in overflow, asking for 3 without partial removal fails. With
        /// partial removal, the 2 are taken from whichever of those types comes first.
        /// </summary>
        public static bool TryToRemoveItemFromAnyLocationType(EntityHandle ownerEntHandle, string itemDataId, int stackCount,
            bool allowPartialRemove, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges,
            bool expectToFind = true)
        {
            Log.Assert(LogGroups.Gameplay, stackCount > 0);
            if (stackCount <= 0) { return false;}

            if (!TryGetItemData(itemDataId, assetLibrary, out IItemable itemData, expectToFind))
            {
                return false;
            }

            // itterate over all item locations to find a location with enough items to satisfy the request
            using var _ = GenericPools.Get(out StackingResults foundSlots);
            foreach (var itemLocation in InventoryLocationTypeHelper.valuesCache)
            {
                // Collecting clears foundSlots first, so each type is judged only on its own
                // contents.
                CollectInventorySlotsWithItem(ownerEntHandle, itemLocation.value, itemData, worldState, assetLibrary, foundSlots);

                bool partialRemove = false;
                if (foundSlots.numStacksInUse < stackCount)
                {
                    if (!CanPartialRemoveItems(ownerEntHandle, allowPartialRemove, itemLocation.value, itemData, stackCount, foundSlots))
                    {
                        continue;
                    }

                    partialRemove = true;
                }

                RemoveInventoryItems(ownerEntHandle, itemLocation.value, partialRemove, stackCount, foundSlots, worldEngine, worldState, assetLibrary, worldStateChanges);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the item in one location type and removes exactly that count; returns true when
        /// none is held.
        /// </summary>
        private static bool TryToRemoveItemFromLocationType(EntityHandle ownerEntHandle, string itemDataId, bool allowPartialRemove,
            InventoryLocationType locationType, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (!TryGetItemData(itemDataId, assetLibrary, out var itemData))
            {
                return false;
            }

            using var _ = GenericPools.Get(out StackingResults foundSlots);
            CollectInventorySlotsWithItem(ownerEntHandle, locationType, itemData, worldState, assetLibrary, foundSlots);

            if (foundSlots.numStacksInUse == 0)
            {
                return true;
            }
            else
            {
                return TryToRemoveItemFromLocationType(ownerEntHandle, itemDataId, foundSlots.numStacksInUse, allowPartialRemove,
                    locationType, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// True when a single location type holds at least stackCount units; as with the
        /// any-location remove, counts are not added across types.
        /// </summary>
        public static bool HasItemStacksAtAnyLocation(EntityHandle ownerEntHandle, IItemable itemData, int stackCount, WorldState.IReadonly worldState, AssetLibrary assetLibrary)
        {
            Log.Assert(LogGroups.Gameplay, stackCount > 0);
            if (stackCount <= 0) { return false; }


            // itterate over all item locations to find a location with enough items to satisfy the request
            using var _ = GenericPools.Get(out StackingResults foundSlots);
            foreach (var itemLocation in InventoryLocationTypeHelper.valuesCache)
            {
                CollectInventorySlotsWithItem(ownerEntHandle, itemLocation.value, itemData, worldState, assetLibrary, foundSlots);

                if (foundSlots.numStacksInUse >= stackCount)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes one unit from a slot. A stack above one is decremented in place. The last unit
        /// removes the slot, and its entity if the owner no longer holds it, then refills the bag
        /// from overflow when the slot was in the bag.
        /// </summary>
        public static void RemoveOneStackFromSlot(EntityHandle ownerEntHandle, Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, 
            WorldStateChanges worldStateChanges)
        {
            InventoryDB inventoryDB = worldState.GetInventoryDB();

            EntityHandle itemEntHandle = inventoryDB.GetItemEntityHandle(ownerEntHandle, inventoryHandle, true);
            if (itemEntHandle.IsInvalid)
            {
                Log.Assert(LogGroups.Gameplay, false, $"{ownerEntHandle}, {inventoryHandle}");
                return;
            }

            if (!TryGetItemData(itemEntHandle, worldState, assetLibrary, out IItemable itemData))
            {
                return;
            }

            int stackCount = inventoryDB.GetStackCount(ownerEntHandle, inventoryHandle);
            if (stackCount > 1)
            {
                inventoryDB.SetStackCount(ownerEntHandle, inventoryHandle, stackCount - 1);
            }
            else
            {
                // The location is read before removal because the state no longer exists
                // afterwards.
                var inventoryState = inventoryDB.GetInventoryLocation(ownerEntHandle, inventoryHandle);

                RemoveInventoryItem(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                
                // If we removed an item from the bag, we might need to fill it from overflow.
                if (inventoryState.Type == InventoryLocationType.Bag)
                {
                    TryToMoveOverflowIntoBag(ownerEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        // NOTE:
        // Should source and target have to be of the same type to swap?
        public static bool CanSwapInventorySlots(EntityHandle entHandle, InventoryLocation locationSource, Handle<Inventory> inventoryHandleSource,
            InventoryLocation locationTarget, Handle<Inventory> inventoryHandleTarget, 
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Validation and error checking.
            if (inventoryHandleSource.IsInvalid)
            {
                return false;
            }

            if (inventoryHandleTarget.IsInvalid)
            {
                return false;
            }

            if (!locationSource.IsIndexValid())
            {
                return false;
            }

            if (!locationTarget.IsIndexValid())
            {
                return false;
            }

            // A location paired with itself is refused, so a swap always moves two distinct slots.
            if (locationSource == locationTarget)
            {
                return false;
            }

            // A swap must involve the paperdoll on at least one side. Paperdoll with bag, bag with
            // paperdoll and paperdoll with paperdoll all pass; two non-paperdoll locations fail.
            // Both handles must also be valid and both indices in range.
            bool validInventoryType = locationSource.Type == InventoryLocationType.Paperdoll;
            bool validEquipmentLocationType = locationTarget.Type == InventoryLocationType.Paperdoll;

            if (!(validInventoryType || validEquipmentLocationType))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Exchanges the two states' locations and emits an inventory-updated change. Only
        /// locations are rewritten; neither EquipItem nor UnequipItem is called here.
        /// </summary>
        public static void SwapInventorySlots(EntityHandle entHandle, InventoryLocation locationSource, Handle<Inventory> inventoryHandleSource,
            InventoryLocation locationTarget, Handle<Inventory> inventoryHandleTarget, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InventoryDB inventoryDB = worldState.GetInventoryDB();

            inventoryDB.SetInventoryLocation(entHandle, inventoryHandleSource, locationTarget);
            inventoryDB.SetInventoryLocation(entHandle, inventoryHandleTarget, locationSource);
            worldStateChanges.Add(new WorldStateChangeInventoryUpdatedAfterItemRemoval(entHandle));
        }

        /// <summary>
        /// Drops an ILootable item from a slot to a random navigable point near the owner and
        /// removes the slot while keeping the entity. For equipment with state, the rolls, dynamic
        /// stats and level are copied, and the same entity handle is given to the dropped loot.
        /// Other items drop with an invalid handle and level 0. Items whose data is not ILootable
        /// stay in the inventory.
        /// </summary>
        public static void DropInventoryItem(EntityHandle ownerUnitHandle, Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var inventoryDb = worldState.GetInventoryDB();
            RNG rng = worldState.GetRNG();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            var equipmentDb = worldState.GetEquipmentDBRo();
            var physicsSystemRo = worldState.GetPhysicsRo();
            var navSysRo = worldEngine.GetNavigationRo();
            var globalData = assetLibrary.GetOrLoadGlobalGameData();

            var itemEntHandle = inventoryDb.GetItemEntityHandle(ownerUnitHandle, inventoryHandle);
            if (TryGetItemData(itemEntHandle, worldState, assetLibrary, out IItemable item))
            {
                if (item is ILootable droppableItem)
                {
                    EquipmentRolls equipmentRolls = null;
                    EquipmentDynamicStats equipmentDynamicStats = null;
                    var droppedItemEntHandle = EntityHandle.InvalidEntity;

                    var itemLevel = 0;
                   
                    if (item is EquipmentData && equipmentDb.TryGetEquipmentStateRo(itemEntHandle, out var equipmentState))
                    {
                        equipmentRolls = new EquipmentRolls();
                        equipmentDynamicStats = new EquipmentDynamicStats();
                        droppedItemEntHandle = itemEntHandle;

                        equipmentState.CopyEquipmentRolls(equipmentRolls);
                        equipmentState.CopyEquipmentDynamicStats(equipmentDynamicStats);
                        itemLevel = equipmentState.GetItemLevel();
                    }

                    var lootSpawnRange = globalData.GetLootSpawningRadiusMinMax();
                    var spawnRadiusOffset = globalData.GetLootSpawningCollisionRadius();
                    var posUnit = worldBoardDbRo.GetEntityPosition(ownerUnitHandle);

                    // Currency passes false for useNavRadiusAndIgnoreBlockPath; every other
                    // droppable item passes true.
                    bool useNavRadiusAndIgnoreBlockPath = !(droppableItem is CurrencyData);

                    var chosenPos = RandomPositionHelper.RandomNavigablePointInCircle("Drop Loot Item", posUnit, lootSpawnRange.minRange.ToFix(),
                        lootSpawnRange.maxRange.ToFix(), spawnRadiusOffset, useNavRadiusAndIgnoreBlockPath, rng, physicsSystemRo, navSysRo);

                    InteractableHelper.DropLootItem(ownerUnitHandle, droppableItem, droppedItemEntHandle, itemLevel, chosenPos, equipmentRolls, 
                        equipmentDynamicStats, worldState, assetLibrary, worldStateChanges);

                    // keepItemEntity true leaves the entity in place. firePRsUpdatesOnUnequip true
                    // fires on-drop player records when the slot was an active equipment location.
                    RemoveInventoryItem(ownerUnitHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges, false, true);
                }
            }
        }

        /// <summary>
        /// Removes one slot. It unequips first when the slot is in an active equipment location,
        /// deletes the inventory state and emits an inventory-updated change. It then destroys the
        /// item entity unless keepItemEntity is set or the owner still holds that entity in another
        /// slot, as stacks of a stateless item sharing one entity do. Refilling the bag from
        /// overflow is left to callers.
        /// </summary>
        public static void RemoveInventoryItem(EntityHandle ownerEntHandle, Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool keepItemEntity = false, bool firePRsUpdatesOnUnequip = false)
        {
            using var __ = new ProfilingUtils.Sample("RemoveInventoryItem");

            InventoryDB inventoryDB = worldState.GetInventoryDB();

            // Both values are read before RemoveInventoryState, which deletes the state they come
            // from.
            EntityHandle itemEntHandle = inventoryDB.GetItemEntityHandle(ownerEntHandle, inventoryHandle, true);
            var itemEntity = inventoryDB.GetInventoryLocation(ownerEntHandle, inventoryHandle);

            // Unequip runs while the state still exists, since UnequipItem looks the item up
            // through the inventory handle.
            if (itemEntity.Type.IsActiveEquipmentLocation())
            {
                UnequipItem(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges, firePRsUpdatesOnUnequip);
            }

            inventoryDB.RemoveInventoryState(ownerEntHandle, inventoryHandle);
            worldStateChanges.Add(new WorldStateChangeInventoryUpdatedAfterItemRemoval(ownerEntHandle));

            //check if any other unit has that item
            if (!keepItemEntity && !inventoryDB.HasItemEntity(ownerEntHandle, itemEntHandle))
            {
                EntityDBHelpers.RemoveEntity(worldState, itemEntHandle);
            }
        }
        
        /// <summary>
        /// Removes every slot whose item entity is of the given type, except items in the Innate
        /// location, and then pulls overflow into the bag.
        /// </summary>
        public static void RemoveInventoryItemsOfType(EntityHandle playerUnitHandle, EntityType itemTypeToRemove,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var entityDbRo = worldState.GetEntityDBRo();
            var inventoryDB = worldState.GetInventoryDB();

            if (inventoryDB.GetHasEntity(playerUnitHandle))
            {
                // Iterates a pooled copy of the handle list because RemoveInventoryItem deletes
                // states during the loop.
                using var _ = GenericPools.GetList(out var states, 
                    inventoryDB.GetInventoryStates(playerUnitHandle));

                foreach (var inventoryHandle in states)
                {
                    var itemEntHandle = inventoryDB.GetItemEntityHandle(playerUnitHandle, inventoryHandle);

                    if (entityDbRo.GetHasEntity(itemEntHandle))
                    {
                        var entityType = GetItemEntityType(playerUnitHandle, inventoryHandle, entityDbRo, inventoryDB);
                        var locationType = inventoryDB.GetInventoryLocation(playerUnitHandle, inventoryHandle);

                        if (entityType == itemTypeToRemove && locationType.Type != InventoryLocationType.Innate)
                        {
                            RemoveInventoryItem(playerUnitHandle, inventoryHandle, worldEngine, worldState,
                                assetLibrary, worldStateChanges);
                        }
                    }
                }

                //after removing items we might have free slots to fill so move them in
                TryToMoveOverflowIntoBag(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Removes one equipped accessory chosen with the world RNG. Only the accessory paperdoll
        /// slots are candidates, not other equipment. Returns false when none is equipped. The
        /// overflow refill runs either way as long as the unit has an inventory.
        /// </summary>
        public static bool RemoveRandomEquipmentItem(EntityHandle playerUnitHandle, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            bool hasEntityBeenRemoved = false;
            _ = worldState.GetEntityDBRo();
            var inventoryDB = worldState.GetInventoryDB();
            var equipmentDb = worldState.GetEquipmentDB();

            var paperdollLocation = InventoryLocation.None;
            var itemEntHandle = EntityHandle.InvalidEntity;
            var inventoryHandle = Handle<Inventory>.Invalid;

            if (inventoryDB.GetHasEntity(playerUnitHandle))
            {
                using var statesScope = GenericPools.GetList(out var states, inventoryDB.GetInventoryStates(playerUnitHandle));

                using var availableStatesScope = GenericPools.GetList(out List<Handle<Inventory>> availableStates); 

                IReadOnlyList<PaperdollLocationType> possiblePaperdollLocationTypes = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(EquipmentType.Accessory);

                foreach (PaperdollLocationType paperdollLocationType in possiblePaperdollLocationTypes)
                {
                    paperdollLocation = new InventoryLocation(InventoryLocationType.Paperdoll, paperdollLocationType.ToLocationIndex());
                    inventoryHandle = inventoryDB.GetInventoryStateAtLocation(playerUnitHandle, paperdollLocation, false);
                    itemEntHandle = inventoryDB.GetItemEntityHandle(playerUnitHandle, inventoryHandle, false);

                    if (equipmentDb.GetHasEntity(itemEntHandle))
                    {
                        availableStates.Add(inventoryHandle);
                    }
                }

                // look for an equipped item and remove it from the paperdoll
                if (availableStates != null && availableStates.Count > 0)
                {
                    // The pick is drawn from the world RNG, which later draws share.
                    Handle<Inventory> inventoryHandleToRemove = availableStates.RandomElement(worldState.GetRNG(), out _);
                    RemoveInventoryItem(playerUnitHandle, inventoryHandleToRemove, worldEngine,
                                                      worldState, assetLibrary, worldStateChanges);

                    hasEntityBeenRemoved = true;
                }

                //after removing items we might have free slots to fill so move them in
                TryToMoveOverflowIntoBag(playerUnitHandle, worldEngine, worldState, assetLibrary,
                    worldStateChanges);
            }

            return hasEntityBeenRemoved;
        }

        /// <summary>
        /// Removes every paperdoll item whose equipment data id equals equipmentGUID, not just the
        /// first, then pulls overflow into the bag. Returns whether any was removed.
        /// </summary>
        public static bool RemoveInventoryItemByGuid(EntityHandle playerUnitHandle, string equipmentGUID, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            bool hasEntityBeenRemoved = false;
            var entityDbRo = worldState.GetEntityDBRo();
            var inventoryDB = worldState.GetInventoryDB();
            var equipmentDb = worldState.GetEquipmentDB();

            if (inventoryDB.GetHasEntity(playerUnitHandle))
            {
                // A copy of the state list, since removals change the live one.
                using var _ = GenericPools.GetList(out var states, inventoryDB.GetInventoryStates(playerUnitHandle));

                foreach (var invHandle in states)
                {
                    EntityHandle itemEnt = inventoryDB.GetItemEntityHandle(playerUnitHandle, invHandle);

                    if (entityDbRo.GetHasEntity(itemEnt))
                    {
                        if (inventoryDB.GetInventoryLocation(playerUnitHandle, invHandle).Type == InventoryLocationType.Paperdoll)
                        {
                            string emptyEquipmentDataId = equipmentDb.GetEquipmentDataId(itemEnt);

                            // The item must also resolve to EquipmentData to be removed.
                            if (assetLibrary.TryGetData<EquipmentData>(emptyEquipmentDataId, out EquipmentData equipData))
                            {
                                if (emptyEquipmentDataId.Equals(equipmentGUID))
                                {
                                    RemoveInventoryItem(playerUnitHandle, invHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                                    hasEntityBeenRemoved = true;
                                }
                            }
                        }
                    }
                }

                //after removing items we might have free slots to fill so move them in
                TryToMoveOverflowIntoBag(playerUnitHandle, worldEngine, worldState, assetLibrary,
                    worldStateChanges);
            }

            return hasEntityBeenRemoved;
        }

        /// <summary>
        /// Removes equipment in one location type, filtered by two lists. An item is removed when
        /// its type is in removeOnlyEquipmentTypes, or that list is empty, and is not in
        /// doNotRemoveEquipmentTypes. Example: Innate with only Hair listed and an empty exclusion
        /// list removes just the hair. Non-equipment and items with unresolved data are kept, and
        /// overflow is pulled into the bag afterwards.
        /// </summary>
        public static bool RemoveEquipmentFromLocation(EntityHandle playerUnitHandle, InventoryLocationType location,
            IEnumerable<EquipmentType> removeOnlyEquipmentTypes, IEnumerable<EquipmentType> doNotRemoveEquipmentTypes,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using var _ = new ProfilingUtils.Sample("RemoveEquipmentFromLocation");

            bool removedEntity = false;
            var inventoryDB = worldState.GetInventoryDB();
            var entityDbRo = worldState.GetEntityDBRo();
            var equipmentDb = worldState.GetEquipmentDBRo();

            if (inventoryDB.GetHasEntity(playerUnitHandle))
            {
                // Copied for the same reason as in RemoveInventoryItemsOfType: removal edits the
                // live list.
                using var _1 = GenericPools.GetList(out var states,
                    inventoryDB.GetInventoryStates(playerUnitHandle));

                foreach (var inventoryHandle in states)
                {
                    var itemEntHandle = inventoryDB.GetItemEntityHandle(playerUnitHandle, inventoryHandle);

                    if (entityDbRo.GetHasEntity(itemEntHandle))
                    {
                        var locationType = inventoryDB.GetInventoryLocation(playerUnitHandle, inventoryHandle);

                        if (locationType.Type == location)
                        {
                            var emptyEquipmentDataId = equipmentDb.GetEquipmentDataId(itemEntHandle);

                            if (assetLibrary.TryGetData<EquipmentData>(emptyEquipmentDataId, out var equipmentData))
                            {
                                // An empty list of types to remove means every type may be removed.
                                bool shouldRemove = !removeOnlyEquipmentTypes.Any();

                                foreach (var removeEquipmentType in removeOnlyEquipmentTypes)
                                {
                                    if (removeEquipmentType == equipmentData.EquipmentType)
                                    {
                                        shouldRemove = true;
                                        break;
                                    }
                                }

                                if (!shouldRemove)
                                {
                                    continue;
                                }

                                bool doNotRemove = false;

                                // The exclusion list wins when a type appears in both lists.
                                foreach (var doNotRemoveEquipmentType in doNotRemoveEquipmentTypes)
                                {
                                    if (doNotRemoveEquipmentType == equipmentData.EquipmentType)
                                    {
                                        doNotRemove = true;
                                        break;
                                    }
                                }

                                if (doNotRemove)
                                {
                                    continue;
                                }

                                RemoveInventoryItem(playerUnitHandle, inventoryHandle, worldEngine, worldState, assetLibrary, 
                                    worldStateChanges);
                                removedEntity = true;
                            }
                        }
                    }
                }

                //after removing items we might have free slots to fill so move them in
                TryToMoveOverflowIntoBag(playerUnitHandle, worldEngine, worldState, assetLibrary,
                    worldStateChanges);
            }

            return removedEntity;
        }

        /// <summary>
        /// Lazily yields the visual data of each equipment item in one location type, through the
        /// generic helper below.
        /// </summary>
        public static IEnumerable<IEquipmentVisual> GetEquipmentVisualsFromLocation(EntityHandle playerUnitHandle, InventoryLocationType inventoryLocation,
            InventoryDB.IReadonly inventoryDbRo, EquipmentDB.IReadonly equipmentDbRo, AssetLibrary assetLibrary)
        {
            return GetEquipmentScriptableObjectsFromLocation<IEquipmentVisual>(playerUnitHandle, inventoryLocation, inventoryDbRo, equipmentDbRo, assetLibrary);
        }

        public static IEnumerable<EquipmentData> GetEquipmentFromLocation(EntityHandle playerUnitHandle, InventoryLocationType inventoryLocation,
            InventoryDB.IReadonly inventoryDbRo, EquipmentDB.IReadonly equipmentDbRo, AssetLibrary assetLibrary)
        {
            return GetEquipmentScriptableObjectsFromLocation<EquipmentData>(playerUnitHandle, inventoryLocation, inventoryDbRo, equipmentDbRo, assetLibrary);
        }

        /// <summary>
        /// Yields data of type T for each equipment item in the location type whose data id
        /// resolves to T. Slots holding other entities, or ids that do not resolve to T, are
        /// skipped. The yield defers every read until enumeration.
        /// </summary>
        private static IEnumerable<T> GetEquipmentScriptableObjectsFromLocation<T>(EntityHandle playerUnitHandle, InventoryLocationType inventoryLocation,
            InventoryDB.IReadonly inventoryDbRo, EquipmentDB.IReadonly equipmentDbRo, AssetLibrary assetLibrary) where T : class
        {
            var handles = inventoryDbRo.GetInventoryStates(playerUnitHandle, inventoryLocation);

            foreach (var handle in handles)
            {
                var itemEntHandle = inventoryDbRo.GetItemEntityHandle(playerUnitHandle, handle);

                if (equipmentDbRo.GetHasEntity(itemEntHandle))
                {
                    var emptyEquipmentDataId = equipmentDbRo.GetEquipmentDataId(itemEntHandle);

                    if (assetLibrary.TryGetData<T>(emptyEquipmentDataId, out var item))
                    {
                        yield return item;
                    }
                }
            }
        }
        /// <summary>
        /// Attempt to move items from the overflow slot to the bag until either the overflow slot is empty or there are
        /// no more free slots in the bag.
        /// </summary>
        private static void TryToMoveOverflowIntoBag(EntityHandle ownerEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            using var __ = new ProfilingUtils.Sample("TryToMoveOverflowIntoBag");

            InventoryDB inventoryDB = worldState.GetInventoryDB();

            // Note, the overflow can be empty - we just want to try until we hit some kind of failure.
            InventoryLocation foundOverflowLocation;
            Handle<Inventory> inventoryHandle;
            EntityHandle resultItemEntHandle;
            // Each pass moves the first occupied overflow slot found into the bag. The loop ends
            // when overflow is empty or a move fails, for example because the bag is full. Each
            // successful move removes an overflow slot, so the loop cannot repeat on the same
            // item.
            do
            {
                foundOverflowLocation = inventoryDB.FindOccupiedSlot(ownerEntHandle, InventoryLocationType.Overflow);
                if (foundOverflowLocation.Type == InventoryLocationType.None)
                {
                    // None in overflow, which makes sense.
                    return;
                }

                inventoryHandle = inventoryDB.GetInventoryStateAtLocation(ownerEntHandle, foundOverflowLocation);
                resultItemEntHandle = TryToMoveItemToLocationType(ownerEntHandle, inventoryHandle, InventoryLocationType.Bag,
                    worldEngine, worldState, assetLibrary, worldStateChanges, out _);

                // continue while we are still able to move some item
            } while (!resultItemEntHandle.IsInvalid);
        }

        /// <summary>
        /// Removes stackCount units from the collected slots, starting at the highest slot index. A
        /// slot whose whole stack is taken is removed; otherwise its count is reduced. Example:
        /// slots holding 10 and 4, with the 4 at the higher index, and 6 to remove: that slot is
        /// emptied and 2 are taken from the other, leaving 8. Bag removals then refill from
        /// overflow.
        /// </summary>
        private static void RemoveInventoryItems(EntityHandle ownerEntHandle, InventoryLocationType locationType, bool partialRemove, int stackCount,
            StackingResults stackingResults, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InventoryDB inventoryDB = worldState.GetInventoryDB();

            var remainingStackCountToRemove = stackCount;

            // Clip off any non-full stacks first - it'll use less items this way.
            // Go backwards because we might nuke stuff as we go.
            var stackableSlots = stackingResults.stackableSlots.Values;
            for (int i = stackableSlots.Count - 1; i >= 0 && remainingStackCountToRemove > 0; i--)
            {
                var stackableSlot = stackableSlots[i];

                // Each slot gives at most what it holds; the rest carries over to the next lower
                // index.
                var numStacksRemoved = Math.Min(stackableSlot.stackCount, remainingStackCountToRemove);

                if (numStacksRemoved >= stackableSlot.stackCount)
                {
                    // Wipe it out.
                    RemoveInventoryItem(ownerEntHandle, stackableSlot.inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                else
                {
                    // Clip it.
                    inventoryDB.SetStackCount(ownerEntHandle, stackableSlot.inventoryHandle, stackableSlot.stackCount - numStacksRemoved);
                }

                remainingStackCountToRemove -= numStacksRemoved;
            }

            // A partial remove ends with units still owed; a full remove ends at zero.
            Log.Assert(LogGroups.Gameplay, (partialRemove && remainingStackCountToRemove > 0) || 
                (!partialRemove && remainingStackCountToRemove == 0), $"{partialRemove}, {remainingStackCountToRemove}, {stackCount}");
        
            // Now that we (possibly) added extra spaces, see if we should move overflow into bag
            if (locationType == InventoryLocationType.Bag)
            {
                TryToMoveOverflowIntoBag(ownerEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Lets a short remove go ahead only when partial removal is allowed and at least one unit
        /// is held. Both outcomes log a warning, including the accepted case.
        /// </summary>
        private static bool CanPartialRemoveItems(EntityHandle ownerEntHandle, bool allowPartialRemove,
            InventoryLocationType locationType, IItemable itemData, int stackCount,
            StackingResults stackingResults)
        {
            if (!allowPartialRemove || stackingResults.numStacksInUse == 0)
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Not enough items in {ownerEntHandle}'s {locationType} to remove item {itemData.NameKey} count {stackCount}, allowPartialRemove {allowPartialRemove}, numStacksInUse {stackingResults.numStacksInUse}");
                return false;
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, $"Partially removing items in {ownerEntHandle}'s {locationType} for item {itemData.NameKey}.  Removing {stackingResults.numStacksInUse}/{stackCount}, allowPartialRemove {allowPartialRemove}, numStacksInUse {stackingResults.numStacksInUse}");
            }

            return true;
        }
        
        /// <summary>
        /// Finds the first slot, in any location type, whose item's data id equals dataId by
        /// ordinal comparison through ==.
        /// </summary>
        private static Handle<Inventory> FindItemOfType(EntityHandle ownerEntHandle, string dataId, WorldState.IReadonly worldStateRo)
        {
            InventoryDB.IReadonly inventoryDB = worldStateRo.GetInventoryDBRo();
            IEnumerable<Handle<Inventory>> inventoryStates = inventoryDB.GetInventoryStates(ownerEntHandle);
            foreach (Handle<Inventory> inventoryState in inventoryStates)
            {
                if (GetItemDataId(inventoryDB.GetItemEntityHandle(ownerEntHandle, inventoryState), worldStateRo) == dataId)
                {
                    return inventoryState;
                }
            }

            return Handle<Inventory>.Invalid;
        }

        /// <summary>
        /// Fills the results with slots in one location type that hold the same data id and are
        /// still below the data's MaxStackSize; full slots are left out. Non-stackable data gives
        /// an empty result after the clear.
        /// </summary>
        private static void CollectStackableInventorySlots(EntityHandle ownerEntHandle, InventoryLocationType locationType,
            IItemable itemData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary,
                StackingResults stackingResultsOut)
        {
            InventoryDB.IReadonly inventoryDB = worldStateRo.GetInventoryDBRo();

            stackingResultsOut.Clear();

            // Look for stackable slots
            if (!itemData.IsStackable)
            {
                return;
            }

            IEnumerable<Handle<Inventory>> inventoryStates = inventoryDB.GetInventoryStates(ownerEntHandle, locationType);
            foreach (Handle<Inventory> inventoryState in inventoryStates)
            {
                var itemEntHandle = inventoryDB.GetItemEntityHandle(ownerEntHandle, inventoryState);
                // The id comparison runs first. The data lookup then supplies MaxStackSize from
                // the slot's own data.
                if (GetItemDataId(itemEntHandle, worldStateRo) != itemData.Guid || !TryGetItemData(itemEntHandle, worldStateRo, assetLibrary, out IItemable itemDataInSlot))
                {
                    continue;
                }
                
                int stackCount = inventoryDB.GetStackCount(ownerEntHandle, inventoryState);
                int stacksFree = itemDataInSlot.MaxStackSize - stackCount;
                if (stacksFree > 0)
                {
                    InventoryLocation inventoryLocation = inventoryDB.GetInventoryLocation(ownerEntHandle, inventoryState);
                    stackingResultsOut.Add(inventoryLocation.Index, inventoryState, stackCount, stacksFree);
                }
            }
        }

        /// <summary>
        /// Like CollectStackableInventorySlots, but records every slot holding the item, full or
        /// not and stackable or not, which removal needs.
        /// </summary>
        private static void CollectInventorySlotsWithItem(EntityHandle ownerEntHandle, InventoryLocationType locationType, IItemable itemData,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, StackingResults stackingResultsOut)
        {
            InventoryDB.IReadonly inventoryDB = worldStateRo.GetInventoryDBRo();

            stackingResultsOut.Clear();

            // Look for slots with items
            IEnumerable<Handle<Inventory>> inventoryStates = inventoryDB.GetInventoryStates(ownerEntHandle, locationType);
            foreach (Handle<Inventory> inventoryState in inventoryStates)
            {
                EntityHandle itemEntHandle = inventoryDB.GetItemEntityHandle(ownerEntHandle, inventoryState);
                if (GetItemDataId(itemEntHandle, worldStateRo) != itemData.Guid || !TryGetItemData(itemEntHandle, worldStateRo, assetLibrary, out IItemable itemDataInSlot))
                {
                    continue;
                }

                int stackCount = inventoryDB.GetStackCount(ownerEntHandle, inventoryState);
                int stacksFree = itemDataInSlot.MaxStackSize - stackCount;

                InventoryLocation inventoryLocation = inventoryDB.GetInventoryLocation(ownerEntHandle, inventoryState);
                stackingResultsOut.Add(inventoryLocation.Index, inventoryState, stackCount, stacksFree);
            }
        }

        /// <summary>
        /// Resolves an item entity's data id through the world-state system that stores item data
        /// for that entity type. With no such system the result is an empty string, and the assert
        /// fires only when expectToFind is true.
        /// </summary>
        private static string GetItemDataId(EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo, bool expectToFind = true)
        {
            EntityType entityType = worldStateRo.GetEntityDBRo().GetEntityType(itemEntHandle);

            Type componentType = entityType.GetItemDataComponentType();

            var itemDataHolder = worldStateRo.GetSystemRo(componentType) as IWorldStateSystem.IHasItemDataReadonly;
            string itemDataId = itemDataHolder?.GetItemDataId(itemEntHandle, expectToFind) ?? string.Empty;
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(itemDataId) || !expectToFind, itemEntHandle.ToString());
            return itemDataId;
        }

        /// <summary>
        /// Same resolution as GetItemDataId, followed by a lookup in the asset library.
        /// expectToFind is passed down to every step, so lookups that are allowed to fail stay
        /// quiet.
        /// </summary>
        public static bool TryGetItemData(EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out IItemable itemDataOut, bool expectToFind = true)
        {
            EntityType entityType = worldStateRo.GetEntityDBRo().GetEntityType(itemEntHandle, expectToFind);

            Type componentType = entityType.GetItemDataComponentType();

            var itemDataHolder = worldStateRo.GetSystemRo(componentType) as IWorldStateSystem.IHasItemDataReadonly;
            string itemDataId = itemDataHolder?.GetItemDataId(itemEntHandle, expectToFind) ?? string.Empty;
            return TryGetItemData(itemDataId, assetLibrary, out itemDataOut, expectToFind);
        }

        /// <summary>
        /// False means the asset library has no IItemable data for the id.
        /// </summary>
        public static bool TryGetItemData(string dataId, AssetLibrary assetLibrary, out IItemable itemData, bool expectToFind = true)
        {
            return assetLibrary.TryGetData(dataId, out itemData, expectToFind);
        }

        /// <summary>
        /// Returns None for a slot with no item rather than asking the entity DB about an invalid
        /// handle.
        /// </summary>
        public static EntityType GetItemEntityType(EntityHandle ownerEntHandle, Handle<Inventory> inventoryHandle, 
            EntityDB.IReadonly entityDBRo, InventoryDB.IReadonly inventoryDBRo)
        {
            EntityHandle entityHandle = inventoryDBRo.GetItemEntityHandle(ownerEntHandle, inventoryHandle);

            if (entityHandle.IsInvalid)
            {
                return EntityType.None;
            }

            return entityDBRo.GetEntityType(entityHandle);
        }

        /// <summary>
        /// Fires the on-pickup player records listed on an equipment item's data; slots without an
        /// item, or whose id does not resolve to equipment data, do nothing.
        /// </summary>
        public static void FireEquipmentOnPickupPlayerRecords(EntityHandle ownerEntHandle, 
            Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EntityHandle itemEnt = worldState.GetInventoryDBRo().GetItemEntityHandle(ownerEntHandle, inventoryHandle);

            if (itemEnt.IsInvalid)
            {
                return;
            }

            var equipmentDataId = worldState.GetEquipmentDBRo().GetEquipmentDataId(itemEnt);

            if (assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out var equipmentData))
            {
                foreach (var playerRecordToUpdate in equipmentData.PlayerRecordsToUpdateOnPickup)
                {
                    PlayerRecordHelper.UpdatePlayerRecord(ownerEntHandle, playerRecordToUpdate.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// On-drop counterpart of FireEquipmentOnPickupPlayerRecords, with the same guards.
        /// </summary>
        public static void FireEquipmentOnDropPlayerRecords(EntityHandle ownerEntHandle,
            Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EntityHandle itemEnt = worldState.GetInventoryDBRo().GetItemEntityHandle(ownerEntHandle, inventoryHandle);

            if (itemEnt.IsInvalid)
            {
                return;
            }

            var equipmentDataId = worldState.GetEquipmentDBRo().GetEquipmentDataId(itemEnt);

            if (assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out var equipmentData))
            {
                foreach (var playerRecordToUpdate in equipmentData.PlayerRecordsToUpdateOnDrop)
                {
                    PlayerRecordHelper.UpdatePlayerRecord(ownerEntHandle, playerRecordToUpdate.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Applies the effects of an item entering an active location. On-pickup records fire first
        /// when applyOnPickupPRs is true, whatever the entity type; EquipEquipment then runs for
        /// equipment only.
        /// </summary>
        public static void EquipItem(EntityHandle ownerEntHandle, Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges,  bool applyOnPickupPRs = false)
        {
            EntityDB.IReadonly entityDBRo = worldState.GetEntityDBRo();
            InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();

            EntityType itemEntityType = GetItemEntityType(ownerEntHandle, inventoryHandle, entityDBRo, inventoryDBRo);

            if (applyOnPickupPRs)
            {
                FireEquipmentOnPickupPlayerRecords(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            if (itemEntityType == EntityType.Equipment)
            {
                EquipmentDBHelper.EquipEquipment(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary,
                    worldStateChanges);
            }
        }

        //firePerRUpdates is false by default since this is called on death the unit will still exist for a bit of time anyway
        private static void UnequipItem(EntityHandle ownerEntHandle, Handle<Inventory> inventoryHandle, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool firePRUpdates=false)
        {
            EntityDB.IReadonly entityDBRo = worldState.GetEntityDBRo();
            InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();

            // Only equipment is unequipped. On-drop records fire before UnequipEquipment, and only
            // when firePRUpdates is set, as DropInventoryItem requests.
            EntityType itemEntityType = GetItemEntityType(ownerEntHandle, inventoryHandle, entityDBRo, inventoryDBRo);
            
            if (itemEntityType == EntityType.Equipment)
            {
                if (firePRUpdates)
                {
                    FireEquipmentOnDropPlayerRecords(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges); 
                }
                EquipmentDBHelper.UnequipEquipment(ownerEntHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Destroys the item entities referenced by the unit's inventory states but leaves the
        /// states themselves.
        /// </summary>
        public static void UnregisterInventoryItems(EntityHandle entHandle, WorldState worldState)
        {
            using var _ = new ProfilingUtils.Sample("UnregisterInventoryItems");

            EntityDB.IReadonly entityDbRo = worldState.GetEntityDBRo();
            InventoryDB inventoryDB = worldState.GetInventoryDB();

            if (inventoryDB.GetHasEntity(entHandle))
            {
                // The live list can be iterated here because the loop removes entities, not
                // inventory states.
                var inventoryStates = inventoryDB.GetInventoryStates(entHandle);
                foreach (Handle<Inventory> inventoryState in inventoryStates)
                {
                    var itemEntHandle = inventoryDB.GetItemEntityHandle(entHandle, inventoryState);
                    if (entityDbRo.GetHasEntity(itemEntHandle))
                    {
                        EntityDBHelpers.RemoveEntity(worldState, itemEntHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Picks up a loot entity. It must exist and be visible to the player. Its equipment rolls
        /// and dynamic stats carry over when present, and the item goes through the
        /// equipment-or-bag path with a count of 1. Created removes the loot and returns true;
        /// Failed emits a pickup error; SwapDialog returns false with no error and leaves the loot
        /// in the world for the swap.
        /// </summary>
        public static bool PickUpLoot(EntityHandle ownerEntHandle, EntityHandle lootEntHandle, int lootLevel, out Handle<Inventory> inventoryHandle,
            WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, ownerEntHandle.IsValid, "Expected ownerEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, lootEntHandle.IsValid, "Expected lootEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, lootLevel >= 0, "Expected lootLevel to be valid");

            LootDB.IReadonly lootDbRo = worldState.GetLootDBRo();
           
            inventoryHandle = Handle<Inventory>.Invalid;

            if (!lootDbRo.GetHasEntity(lootEntHandle))
            {
                return false;
            }

            // The least defensive check here, but it should relatively rarely happen - if this item is somehow not visible to the player when they 
            // press the pick it up button, then we just drop the attempt.
            if (!LootFilterHelper.ShouldLootBeVisibleToPlayer(ownerEntHandle, lootEntHandle, worldEngine, worldState, assetLibrary))
            {
                return false;
            }
            
            // Loot without equipment state passes null for both, so any equipment built from it is
            // rolled fresh.
            if (!lootDbRo.TryGetItemEquipmentState(lootEntHandle, out var equipmentRolls, out _, out var equipmentDynamicStats, out var statusEffectEntryListState))
            {
                equipmentRolls = null;
                equipmentDynamicStats = null;
            }

            // NOTE: Loot has no level, only equipment has a level
            var itemDataId = lootDbRo.GetItemDataId(lootEntHandle, false);
            CreateItemStatus status = CreateItemAndAddToInventoryOrSwapWithPaperDollItem(ownerEntHandle, lootEntHandle,
                itemDataId, 1, lootLevel, equipmentRolls, equipmentDynamicStats, out inventoryHandle,
                worldEngine, worldState, assetLibrary, worldStateChanges);

            if (status == CreateItemStatus.Created)
            {
                HandleSuccessfulLootPickUp(ownerEntHandle, lootEntHandle, itemDataId, worldEngine, worldState, assetLibrary, worldStateChanges);

                return true;
            }
            else if (status == CreateItemStatus.Failed)
            {
                worldStateChanges.Add(new WorldStateChangePickUpLootError(ownerEntHandle, lootEntHandle));
            }

            return false;
        }

        /// <summary>
        /// Completes a pickup. Quest progress and the draft-notification flag are read from the
        /// loot while it still exists. The loot entity is then removed, and the completion change
        /// is emitted with an id built from the loot handle.
        /// </summary>
        public static void HandleSuccessfulLootPickUp(EntityHandle ownerUnitHandle, EntityHandle lootHandle, string itemDataId,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            LootDB.IReadonly lootDbRo = worldState.GetLootDBRo();

            // Must run before RemoveEntity, because it reads the loot's data id from the loot DB.
            PickUpLoot_UpdateQuestStatusIfNecessary(ownerUnitHandle, lootHandle, worldEngine, worldState, worldStateChanges, assetLibrary);

            bool foundNotification = lootDbRo.TryGetWillNotifyAsDraftOnPickup(lootHandle, out var willNotifyAsDraftOnPickup);
            bool willNotifyAsDraftOnPickupValue = foundNotification ? willNotifyAsDraftOnPickup : false;
                
            EntityDBHelpers.RemoveEntity(worldState, lootHandle);

            worldStateChanges.Add(new WorldStateChangePickUpLootComplete(ownerUnitHandle, lootHandle, itemDataId, willNotifyAsDraftOnPickupValue, worldEngine.CreateWscId(typeof(WorldStateChangePickUpLootComplete), lootHandle.ToString())));
        }

        /// <summary>
        /// Only the unit the loot is exclusive to may share it. Loot with no exclusive unit, or
        /// exclusive to another unit, cannot be shared.
        /// </summary>
        public static bool CanShareLoot(EntityHandle ownerEntHandle, EntityHandle lootEntHandleToShare, LootDB.IReadonly lootDbRo)
        {
            // failsafe in case something isn't set up correctly
            if (ownerEntHandle.IsInvalid || lootEntHandleToShare.IsInvalid)
            {
                return false;
            }

            if (!lootDbRo.GetHasEntity(lootEntHandleToShare))
            {
                return false;
            }

            EntityHandle lootHandle = lootDbRo.GetExclusiveForUnitEntityHandle(lootEntHandleToShare);
            if (lootHandle.IsInvalid || lootHandle != ownerEntHandle)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that the caller may share the loot and that its data resolves to ILootable, then
        /// clears the loot's exclusive-unit record and emits a loot-shared change.
        /// </summary>
        public static bool ShareLoot(EntityHandle ownerEntHandle, EntityHandle lootEntHandleToShare, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            LootDB lootDb = worldState.GetLootDB();

            if (!CanShareLoot(ownerEntHandle, lootEntHandleToShare, lootDb))
            {
                return false;
            }

            var itemDataId = lootDb.GetItemDataId(lootEntHandleToShare, false);

            if (!assetLibrary.TryGetData(itemDataId, out ILootable lootData, false))
            {
                Log.Warning(LogGroups.Gameplay, $"Ignoring attempt by Player {ownerEntHandle} to share Loot {lootEntHandleToShare} with no valid LootData");
                return false;
            }

            lootDb.ClearExclusiveForUnitEntityHandle(lootEntHandleToShare);

            worldStateChanges.Add(new WorldStateChangeLootShared(ownerEntHandle, lootEntHandleToShare, lootData));

            return false;
        }


        /// <summary>
        /// ApplyStageMutator logic can be added to here if it applies only at the start of a run and won't have any ramifications on revoking.
        /// </summary>
        /// <param name="setStageMutatorData">mutator being applied</param>
        public static void ApplyStageMutator(StageMutatorData setStageMutatorData, bool isAppliedMidRun, 
            AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();
        
            // Each element is offered to all friendly units; the callee skips elements for other
            // teams.
            foreach (var eachSetMutator in setStageMutatorData.MutatorElements)
            {
                ApplyStageMutatorElementToAllUnits(assetLibrary, worldEngine, worldState, worldStateChanges, eachSetMutator, unitCombatDB);
            }
        }

        /// <summary>
        /// ApplyStageMutator logic can be added to here if it applies only at the start of a run and won't have any ramifications on revoking.
        /// </summary>
        public static void ApplyStageMutatorElementToAllUnits(AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState,
            WorldStateChanges worldStateChanges, StageMutatorDataElement mutatorElement, UnitCombatDB unitCombatDB)
        {
            // Only friendly-team elements grant equipment.
            if (mutatorElement.Team != Team.Friendly)
            {
                return;
            }
            // PLAYER TEAM EQUIPMENT ADD
            if (mutatorElement.EquipmentData != null)
            {
                foreach (var playerEnt in unitCombatDB.GetUnitsOnTeam(Team.Friendly))
                {
                    foreach (var equipmentData in mutatorElement.EquipmentData)
                    {
                        if (equipmentData != null)
                        {
                            // Granted with lootLevel 0, so the item level comes from the unit's
                            // stat. The loot handle is invalid, so a full multi-slot type replaces
                            // the first candidate slot instead of asking for a swap.
                            CreateItemAndAddToInventoryOrSwapWithPaperDollItem(playerEnt, EntityHandle.InvalidEntity, equipmentData.Guid, 1, 0, null, null, worldEngine,
                                worldState, assetLibrary, worldStateChanges, true, false, 
                                mutatorElement.ForceEquipmentCannotDrop);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adding new loot methods to apply the mutator to? Make sure to implement the removal in RevokeAllMutatorsFromUnit().
        /// </summary>
        public static void ApplyAllMutatorsToUnit(EntityHandle unitEntHandle, AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState,
            WorldStateChanges worldStateChanges)
        {
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();

            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();

            // Units whose data opts out of mutators get nothing; units without resolvable unit
            // data go on to the team check.
            if (CombatEngineHelper.TryGetUnitData(unitEntHandle, scriptableObjectDbRo, assetLibrary, out UnitData unitData) && unitData.IgnoresMutators)
            {
                return;
            }

            // PLAYER TEAM EQUIPMENT ADD
            if (unitCombatDB.GetTeam(unitEntHandle) != Team.Friendly)
            {
                return;
            }
            
            // Stage mutators, then daily-challenge mutators, grant their equipment in the same
            // way; unknown mutator ids and null entries are skipped.
            foreach (var setMutatorGuid in worldGenerationDB.GetStageMutatorsGuids())
            {
                if (assetLibrary.TryGetData(setMutatorGuid, out StageMutatorData setMutatorData))
                {
                    foreach (var eachSetMutator in setMutatorData.MutatorElements)
                    {
                          
                        if (eachSetMutator.EquipmentData == null)
                        {
                            continue;
                        }

                        foreach (var equipmentData in eachSetMutator.EquipmentData)
                        {
                            if (equipmentData != null)
                            {
                                CreateItemAndAddToInventoryOrSwapWithPaperDollItem(unitEntHandle, EntityHandle.InvalidEntity, equipmentData.Guid, 1, 0, null, null, worldEngine,
                                    worldState, assetLibrary, worldStateChanges, true, false, eachSetMutator.ForceEquipmentCannotDrop);
                            }
                        }
                    }
                }
            }
            // DAILY CHALLENGE
            foreach (var setMutatorGuid in worldGenerationDB.GetDailyChallengeMutatorGuids())
            {
                if (assetLibrary.TryGetData(setMutatorGuid, out StageMutatorData setMutatorData))
                {
                    foreach (var eachSetMutator in setMutatorData.MutatorElements)
                    {
                        if (eachSetMutator.EquipmentData == null)
                        {
                            continue;
                        }

                        foreach (var equipmentData in eachSetMutator.EquipmentData)
                        {
                            if (equipmentData != null)
                            {
                                CreateItemAndAddToInventoryOrSwapWithPaperDollItem(unitEntHandle, EntityHandle.InvalidEntity, equipmentData.Guid, 1, 0, null, null, worldEngine,
                                    worldState, assetLibrary, worldStateChanges, true, false, eachSetMutator.ForceEquipmentCannotDrop);
                            }
                        }
                    }
                }
            }
        }

        ///Everything added into ApplyAllMutatorsToUnit() with permanent changes should also be revoked here
        public static void RevokeAllMutatorsFromUnit(EntityHandle unitEntHandle, AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState,
            WorldStateChanges worldStateChanges)
        {
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();

            // Unlike ApplyAllMutatorsToUnit, there is no team check, so removal is attempted for
            // any unit that does not ignore mutators.
            if (CombatEngineHelper.TryGetUnitData(unitEntHandle, scriptableObjectDbRo, assetLibrary, out UnitData unitData) && unitData.IgnoresMutators)
            {
                return;
            }

            foreach (var setMutatorGuid in worldGenerationDB.GetStageMutatorsGuids())
            {
                if (assetLibrary.TryGetData(setMutatorGuid, out StageMutatorData setMutatorData))
                {
                    foreach (var eachSetMutator in setMutatorData.MutatorElements)
                    {
                        if (eachSetMutator.EquipmentData == null)
                        {
                            continue;
                        }

                        foreach (var equipmentData in eachSetMutator.EquipmentData)
                        {
                            if (equipmentData != null)
                            {
                                // Removes all copies of the granted data id from every location
                                // type, including copies the unit obtained some other way.
                                RemoveInventoryItem(unitEntHandle, equipmentData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }
            // DAILY CHALLENGE
            foreach (var setMutatorGuid in worldGenerationDB.GetDailyChallengeMutatorGuids())
            {
                if (assetLibrary.TryGetData(setMutatorGuid, out StageMutatorData setMutatorData))
                {
                    foreach (var eachSetMutator in setMutatorData.MutatorElements)
                    {
                        if (eachSetMutator.EquipmentData == null)
                        {
                            continue;
                        }

                        foreach (var equipmentData in eachSetMutator.EquipmentData)
                        {
                            if (equipmentData != null)
                            {
                                RemoveInventoryItem(unitEntHandle, equipmentData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances a loot-based quest sub-objective by one when a matching one exists and every
        /// requirement holds for the owner: class, stage, items, abilities, status effects,
        /// difficulty tier and player records. The chain stops at the first check that fails.
        /// </summary>
        private static void PickUpLoot_UpdateQuestStatusIfNecessary(EntityHandle ownerEntHandle, EntityHandle lootEntHandle, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
        {
            LootDB.IReadonly lootDbRo = worldState.GetLootDBRo();
            QuestDB.IReadonly questDbRo = worldState.GetQuestDBRo();

            var itemDataId = lootDbRo.GetItemDataId(lootEntHandle, false);
            if (assetLibrary.TryGetData(itemDataId, out IItemable itemData))
            {
                if (QuestHelper.TryGetQuestSubObjectiveWithLootRequirement(ownerEntHandle, itemData, questDbRo, worldEngine, worldState, assetLibrary,
                    out QuestHelper.QuestDataSet questDataSet) &&
                    QuestHelper.AreClassRequirementsForSubObjectiveMet(ownerEntHandle, questDataSet.QuestSubObjectiveData, worldState.GetCharacterClassDBRo(), assetLibrary) &&
                    QuestHelper.IsStageRequirementForSubObjectiveMet(ownerEntHandle, questDataSet.QuestSubObjectiveData,
                     worldState.GetWorldGenerationDBRo(), worldState.GetUnitCombatDBRo()) &&
                    QuestHelper.IsItemRequirementForSubObjectiveMet(questDataSet.QuestSubObjectiveData, ownerEntHandle,
                     worldState.GetInventoryDBRo(), worldState.GetEquipmentDBRo(), worldState, assetLibrary) &&
                    QuestHelper.IsAbilityRequirementForSubObjectiveMet(questDataSet.QuestSubObjectiveData, ownerEntHandle,
                     worldState.GetAbilityDBRo(), assetLibrary) &&
                    QuestHelper.IsStatusEffectRequirementForSubObjective(questDataSet.QuestSubObjectiveData, ownerEntHandle,
                     worldState.GetStatusEffectDBRo()) &&
                    QuestHelper.IsDifficultyTierRerquirementForSubObjectiveMet(questDataSet.QuestSubObjectiveData, ownerEntHandle,
                     worldState.GetUnitCombatDBRo(), worldState.GetWorldGenerationDBRo()) &&
                    QuestHelper.AreRequiredPlayerRecordConditionsForSubObjectiveMet(questDataSet.QuestSubObjectiveData, ownerEntHandle,
                     worldEngine, worldState, assetLibrary))
                {
                    // Progress is the stored value plus one, written through
                    // UpdateQuestProgressCommand.
                    var currentProgress = questDbRo.FindQuestSubObjectiveProgress(ownerEntHandle,
                    questDataSet.QuestData.Guid, questDataSet.QuestSubObjectiveData.Id);
                    QuestHelper.UpdateQuestProgressCommand(ownerEntHandle,
                    questDataSet.QuestData.Guid, questDataSet.QuestObjectiveData, questDataSet.QuestSubObjectiveData,
                    currentProgress + 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
    }
}
