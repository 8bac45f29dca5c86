/*
 * Replaces the item at one of the caster's paperdoll slots, chosen by a 1-based accessory number,
 * with a random equipment entry from the AllVestigeDropsTable loot list. Resolve maps the slot
 * number to a paperdoll location index, finds the inventory entry there, and works out a target
 * rarity from the current item's rarity plus a clamped offset. It gathers EquipmentData loot that
 * matches that rarity (or any rarity when ignoreRarity is set), differs from the current item and
 * fits the caster's class. It picks one with an RNG seeded from the caster's personal seed,
 * removes the old item, and creates and inserts the new one at the same location. A failed slot,
 * item or table lookup ends at the exit node with nothing changed.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Navigation.WorldStateNavigation;
using LansaLix.Ares.Navigation.WorldStateNavigation.Graph;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class SwapVestigeAtSlotActionNode : ActionNodeBase
    {
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField] [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();

        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle casterEntityHandle = new PortEntityHandle();

        /// <summary>
        /// The slot number is 1-based: the node subtracts one and maps 1 to Accessory1 through 7 to
        /// Accessory7.
        /// </summary>
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortInteger accessorySlot = new PortInteger();
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortInteger relativeRarity = new PortInteger();
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortBool ignoreRarity = new PortBool();

        public override string GetDescription() => "Swaps the vestige at the specified slot with a random vestige of appropriate rarity";

        public override ActionNodeBase Resolve(in ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            InventoryDB equippedItemDB = methodParams.worldState.GetInventoryDB();
            WorldState worldState = methodParams.worldState;
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            WorldEngine worldEngine = methodParams.worldEngine;
            InventoryDB inventoryDb = worldState.GetInventoryDB();
            
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();

            EntityHandle casterEntityHandle = GetPortEntityHandle(nameof(SwapVestigeAtSlotActionNode.casterEntityHandle), methodParams);
            // Subtracting one gives the case index used by the switch below, so a port value of 1
            // selects Accessory1.
            int sourceAccessorySlot = GetPortInteger(nameof(SwapVestigeAtSlotActionNode.accessorySlot), methodParams) - 1;
            int relativeRarity = GetPortInteger(nameof(SwapVestigeAtSlotActionNode.relativeRarity), methodParams);

            // With N names in RarityType, the offset is limited to plus or minus N-1, and the
            // resulting rarity is later limited to 1 through N-1.
            int maxRelativeRarityIndex = Enum.GetNames(typeof(RarityType)).Length - 1;
            bool ignoreRarity = GetPortBool(nameof(SwapVestigeAtSlotActionNode.ignoreRarity), methodParams);
            
            relativeRarity = Math.Clamp(relativeRarity, -maxRelativeRarityIndex, maxRelativeRarityIndex);

            // Values 0 to 6 become paperdoll location indices. Any other value is kept as the raw
            // zero-based number and used directly as the location index.
            switch (sourceAccessorySlot)
            {
                case 0:
                    sourceAccessorySlot = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory1);
                    break;
                case 1:
                    sourceAccessorySlot = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory2);
                    break;
                case 2:
                    sourceAccessorySlot = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory3);
                    break;
                case 3:
                    sourceAccessorySlot = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory4);
                    break;
                case 4:
                    sourceAccessorySlot = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory5);
                    break;
                case 5:
                    sourceAccessorySlot = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory6);
                    break;
                case 6:
                    sourceAccessorySlot = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory7);
                    break;
            }

            var paperdollLocation = new InventoryLocation(InventoryLocationType.Paperdoll, sourceAccessorySlot);
            // An invalid handle means no inventory entry was found at that slot, so the node
            // exits.
            Handle<Inventory> inventoryHandle = equippedItemDB.GetInventoryStateAtLocation(casterEntityHandle, paperdollLocation, false);
            if(inventoryHandle.IsInvalid) 
            {
                return GetExitNode();
            }
            
            // The location is captured before the old item is removed, so the replacement can be
            // inserted at the same place.
            var inventoryLocation = inventoryDb.GetInventoryLocation(casterEntityHandle, inventoryHandle);
            var itemHandle = inventoryDb.GetItemEntityHandle(casterEntityHandle, inventoryHandle);
            CharacterClassDB.IReadonly characterClassRo = methodParams.worldStateRo.GetCharacterClassDBRo();
            CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType(casterEntityHandle, characterClassRo, assetLibrary);
            if (itemHandle != EntityHandle.InvalidEntity &&
                InventoryDBHelper.TryGetItemData(itemHandle, methodParams.worldState, methodParams.assetLibrary, out var itemable, true))
            {
                // For example, a current rarity value of 2 with an offset of -3 gives -1, which is
                // clamped up to 1. A sum past the top is clamped down to N-1.
                var newRarity = (int)itemable.Rarity + relativeRarity;
                newRarity = Math.Clamp(newRarity, 1, maxRelativeRarityIndex);

                // The using block is the whole body of this if, so nothing below runs when the
                // loot table is missing. The pooled list is handed back when the block ends.
                if(assetLibrary.TryGetData<LootListData>(AssetGuidLibrary.AllVestigeDropsTable, out var lootListData))
                using (GenericPools.GetList<IItemable>(out var validLootAssets))
                {
                    foreach (var ticket in lootListData.LootTickets)
                    {
                        var lootAsset = ticket.GetLootData();
                        if (lootAsset != null && lootAsset.TryGetLoot(out var possibleItem, out var type))
                        {
                            // With ignoreRarity set, every rarity passes and newRarity plays no
                            // part.
                            if (ignoreRarity || (int)possibleItem.Rarity == (int)newRarity)
                            {
                                // The current item's Guid is excluded so the swap cannot hand back
                                // the same item.
                                if (type == typeof(EquipmentData) && possibleItem is EquipmentData &&
                                    itemable.Guid != possibleItem.Guid)
                                {
                                    // An empty class filter lets every class use the item.
                                    if (possibleItem.CharacterClassFilter.Count <= 0 ||
                                        possibleItem.CharacterClassFilter.Contains(characterClassType))
                                    {
                                        validLootAssets.Add(possibleItem);
                                    }
                                }
                            }
                        }
                    }

                    // The caster's personal seed is incremented even when no candidate is found,
                    // so each resolve draws from a new seed.
                    var rngSeed = unitCombatDb.IncrementPersonalRngSeed(casterEntityHandle);
                    RNG rng = new RNG(rngSeed);
                    if (validLootAssets.TryGetRandomElement(rng, out var newItem, out _))
                    {
                        // The old item is removed only once a replacement has been chosen.
                        InventoryDBHelper.RemoveInventoryItem(casterEntityHandle, inventoryHandle, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

                        var equipmentUpgradeBaseLevel = unitCombatDb.GetFunctionalStat(casterEntityHandle, StatType.EquipmentUpgradeLevel);
                        // The new item's level is the caster's EquipmentUpgradeLevel stat raised
                        // to at least 1, so a stat of 0 gives level 1.
                        var clampedLevel = Math.Max(1, equipmentUpgradeBaseLevel);

                        var newItemEntityHandle = InventoryDBHelper.CreateEquipmentEntity(
                            newItem.Guid, clampedLevel, null, null, false, methodParams.worldState, assetLibrary);

                        var newItemInsertedHandle = equippedItemDB.CreateInventoryItem(casterEntityHandle, inventoryLocation, newItemEntityHandle);
                        var insertedInventoryLocation = equippedItemDB.GetInventoryLocation(casterEntityHandle, newItemInsertedHandle);
                        // The new item is equipped only when the inserted location counts as an
                        // active equipment location.
                        if (InventoryLocationTypeHelper.IsActiveEquipmentLocation(insertedInventoryLocation.Type))
                        {
                            InventoryDBHelper.EquipItem(casterEntityHandle, newItemInsertedHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }
            }

            return GetExitNode();
        }
    }
}
