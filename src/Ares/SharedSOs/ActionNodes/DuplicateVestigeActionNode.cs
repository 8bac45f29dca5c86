/*
 * A graph action node that creates one more copy of an equipped item. It finds the item through
 * the caster's inventory handle and checks that it is in an active equipment location. It then
 * reads the item's equipment state and builds a new item with the same item data id, rolls and
 * dynamic stats. The new item is placed through InventoryDBHelper, which receives
 * worldStateChanges. Previews, a missing world state, a non-equipment location or an item without
 * equipment state all end at the exit node with nothing created.
 */
using System;
using XNode;
using UnityEngine;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DuplicateVestigeActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();
        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortEntityHandle casterEntityHandle = new PortEntityHandle();
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortInventoryHandle inventoryHandle = new PortInventoryHandle();

        public override string GetDescription()
        {
            return "Duplicates the vestige and attempts to equip";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if(methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The caster and the inventory handle locate the source item; the caster is also the
            // entity the new item is given to.
            EntityHandle casterEntityHandle = GetPortEntityHandle("casterEntityHandle", methodParams);
            Handle<Inventory> inventoryHandle = GetPortInventoryHandle("inventoryHandle", methodParams);
            // Pulls the mutable databases, engine and asset library out of methodParams once for
            // the helper call below.
            InventoryDB inventoryDbRo = methodParams.worldState.GetInventoryDB();
            EquipmentDB equipmentDb = methodParams.worldState.GetEquipmentDB();
            WorldState worldState = methodParams.worldState;
            AssetLibrary assetLibrary = methodParams.assetLibrary;
            WorldEngine worldEngine = methodParams.worldEngine;
            InventoryLocation location = inventoryDbRo.GetInventoryLocation(casterEntityHandle, inventoryHandle);

            // Only items in active equipment locations can be duplicated; other locations fall
            // through to the exit node.
            if(InventoryLocationTypeHelper.IsActiveEquipmentLocation(location.Type))
            {
                // Resolves the inventory entry to the item's own entity, whose equipment state
                // holds the data to copy.
                EntityHandle itemEntityHandle = inventoryDbRo.GetItemEntityHandle(casterEntityHandle, inventoryHandle);
                // If the item has no equipment state, nothing is created.
                if(equipmentDb.TryGetEquipmentStateRo(itemEntityHandle, out EquipmentState.IReadonly equipmentState))
                {
                    // Fresh objects are created and filled from the source state, so the new item
                    // is handed its own instances rather than the source item's.
                    EquipmentRolls equippableRollsCopy = new EquipmentRolls();
                    equipmentState.CopyEquipmentRolls(equippableRollsCopy);
                    EquipmentDynamicStats equippableDynamicStatsCopy = new EquipmentDynamicStats();
                    equipmentState.CopyEquipmentDynamicStats(equippableDynamicStatsCopy);
                    // Creates exactly one copy of the same item data id. It goes into the
                    // inventory or is swapped with the paper-doll item.
                    InventoryDBHelper.CreateItemAndAddToInventoryOrSwapWithPaperDollItem(casterEntityHandle, EntityHandle.InvalidEntity, equipmentState.GetItemDataId(), 1,
                        0, equippableRollsCopy, equippableDynamicStatsCopy, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
            // Reached in every case, whether or not a copy was made.
            return GetExitNode();
        }
    }
}
