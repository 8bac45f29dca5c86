/*
 * Replaces an accessory held by a caster with a different piece of equipment drawn at random from
 * a fixed loot list, as a node in an action graph. Resolve maps the 1-based slot port to a
 * paperdoll location index and finds the item there. It then builds a candidate list from the loot
 * list, filtered by rarity, by the caster's character class and by excluding the current item's
 * Guid. If a candidate is drawn, the old item is removed, and the new one is created at the same
 * location and equipped when that location is active equipment. An empty slot, a missing loot list
 * or no candidates leaves the inventory as it was.
 */
using System;
using System.Linq;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SwapVestigeAtSlotActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Swaps the vestige at the specified slot with a random vestige of appropriate rarity";
        }

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(ShowBackingValue.Never, ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortEntityHandle casterEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortInteger accessorySlot = new PortInteger();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortInteger relativeRarity = new PortInteger();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortBool ignoreRarity = new PortBool();

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var inventoryDB = methodParams.worldState.GetInventoryDB();
            var worldState = methodParams.worldState;
            var assetLibrary = methodParams.assetLibrary;
            var worldEngine = methodParams.worldEngine;

            var casterEntityHandle = GetPortEntityHandle(nameof(this.casterEntityHandle), methodParams);

            // The port is 1-based, and values 1 to 7 map to Accessory1 to Accessory7. Any other
            // value is not remapped and stays the port value minus one, used as a raw paperdoll
            // index; for example, 9 becomes index 8.
            int accessorySlotReference = GetPortInteger(nameof(accessorySlot), methodParams) - 1;
            switch (accessorySlotReference)
            {
                case 0:
                    accessorySlotReference = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory1);
                    break;
                case 1:
                    accessorySlotReference = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory2);
                    break;
                case 2:
                    accessorySlotReference = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory3);
                    break;
                case 3:
                    accessorySlotReference = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory4);
                    break;
                case 4:
                    accessorySlotReference = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory5);
                    break;
                case 5:
                    accessorySlotReference = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory6);
                    break;
                case 6:
                    accessorySlotReference = PaperdollLocationTypeHelper.ToLocationIndex(PaperdollLocationType.Accessory7);
                    break;
            }

            var inventorySlot = new InventoryLocation(InventoryLocationType.Paperdoll, accessorySlotReference);

            int relativeRarityAdj = GetPortInteger(nameof(relativeRarity), methodParams);
            // numRarities is the count of RarityType names minus one, and the adjustment is
            // clamped to plus or minus that count. With five names it is 4, so an adjustment of 7
            // becomes 4.
            int numRarities = Enum.GetNames(typeof(RarityType)).Length - 1;
            bool ignoreRarityType = GetPortBool(nameof(ignoreRarity), methodParams);
            relativeRarityAdj = Math.Clamp(relativeRarityAdj, -numRarities, numRarities);

            // Collect Vestige at target slot
            var inventoryStateHandle = inventoryDB.GetInventoryStateAtLocation(casterEntityHandle, inventorySlot, false);
            if (inventoryStateHandle.IsInvalid)
            {
                return GetExitNode(); //If there's no item to swap out, no swap happens 
            }

            var startingInventoryLocation = inventoryDB.GetInventoryLocation(casterEntityHandle, inventoryStateHandle);
            var itemEntity= inventoryDB.GetItemEntityHandle(casterEntityHandle, inventoryStateHandle);
            var chaDB = methodParams.worldStateRo.GetCharacterClassDBRo();
            var charClass = CharacterClassDBHelper.GetCharacterClassType(casterEntityHandle, chaDB, assetLibrary);

            if (itemEntity != EntityHandle.InvalidEntity && InventoryDBHelper.TryGetItemData(itemEntity, methodParams.worldState, methodParams.assetLibrary, out IItemable item))
            {
                // The target rarity is the current item's rarity shifted by the adjustment and
                // clamped to 1..numRarities, so rarity value 0 is never targeted. An item of
                // rarity 3 with adjustment -5 asks for rarity 1.
                int rarityToGenerate = (int)item.Rarity + relativeRarityAdj;
                rarityToGenerate = Math.Clamp(rarityToGenerate, 1, numRarities);
                if (assetLibrary.TryGetData("QAgrXo76", out LootListData lootListData))
                {
                    using (GenericPools.GetList<IItemable>(out var itemOptions))
                    {
                        // A ticket becomes a candidate only if it yields loot of type
                        // EquipmentData and does not share the replaced item's Guid. It must also
                        // match the target rarity unless ignoreRarity is set, and either have an
                        // empty class filter or list the caster's class.
                        foreach (var ticket in lootListData.LootTickets)
                        {
                            var lootData = ticket.GetLootData();
                            if (lootData != null && lootData.TryGetLoot(out IItemable loot, out Type lootType))
                            {
                                if (ignoreRarityType || loot.Rarity == (RarityType)rarityToGenerate)
                                {
                                    if (lootType == typeof(EquipmentData) && loot is EquipmentData equipData && item.Guid != loot.Guid)
                                    {
                                        if (loot.CharacterClassFilter.Count <= 0 || loot.CharacterClassFilter.Contains(charClass))
                                            itemOptions.Add(loot);
                                    }
                                }
                            }
                        }

                        // The caster's personal seed is advanced whenever the loot list is found,
                        // even when no candidate qualifies and nothing is swapped.
                        RNG randomVestigeRNG = new RNG(worldState.GetUnitCombatDB().IncrementPersonalRngSeed(casterEntityHandle));
                        if (itemOptions.TryGetRandomElement(randomVestigeRNG, out var randomEquipment, out int randomIndex))
                        {
                            //Swap item inventory with equivalent rarity
                            InventoryDBHelper.RemoveInventoryItem(casterEntityHandle, inventoryStateHandle,
                                methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary,
                                worldStateChanges);

                            // The new vestige's upgrade level is the caster's functional stat
                            // under this literal key, raised to at least 1. A stat of 0 or less
                            // gives level 1, and a stat of 3 gives level 3.
                            int appliedLevel = worldState.GetUnitCombatDB().GetFunctionalStat(casterEntityHandle, "2nWCUf5B");
                            int newVestigesUpgradeLevel = Math.Max(1, appliedLevel);

                            var newEquipment = InventoryDBHelper.CreateEquipmentEntity(randomEquipment.Guid,
                                newVestigesUpgradeLevel, null, null, false, worldState, assetLibrary);
                            var newEquipmentInventory = inventoryDB.CreateInventoryItem(casterEntityHandle, startingInventoryLocation, newEquipment, 1);
                            // The new item is only equipped when its resulting location counts as
                            // an active equipment location; otherwise it is created without being
                            // equipped.
                            if (InventoryLocationTypeHelper.IsActiveEquipmentLocation(inventoryDB.GetInventoryLocation(casterEntityHandle, newEquipmentInventory).Type))
                                {
                                    InventoryDBHelper.EquipItem(casterEntityHandle, newEquipmentInventory, worldEngine, worldState, assetLibrary, worldStateChanges,true);
                                }

                        }
                    }
                }
            }

            return GetExitNode();
        }
    }
}
