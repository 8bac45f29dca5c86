/*
 * Graph action node that makes a new item from an equipped vestige and hands it to
 * InventoryDBHelper.CreateItemAndAddToInventoryOrSwapWithPaperDollItem for the caster. Resolve
 * finds the slot named by the caster and inventory handles and proceeds only for an active
 * equipment location. It then reads the equipped item's read-only equipment state and builds the
 * new item from its item data id, rolls and dynamic stats. Preview mode, a missing world state, a
 * slot of another type or missing equipment state all end at the exit node with no change.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DuplicateVestigeActionNode : ActionNodeBase
    {
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortControl enter = new PortControl();

        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortEntityHandle casterEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortInventoryHandle inventoryHandle = new PortInventoryHandle();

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
            else if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var casterEntityHandle = this.GetPortEntityHandle("casterEntityHandle", methodParams);
            var inventoryHandle = this.GetPortInventoryHandle("inventoryHandle", methodParams);
            InventoryDB inventoryDB = methodParams.worldState.GetInventoryDB();
            EquipmentDB equipmentDB = methodParams.worldState.GetEquipmentDB();
            WorldState worldState = methodParams.worldState;
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary = methodParams.assetLibrary;
            WorldEngine worldEngine = methodParams.worldEngine;

            var inventoryLocation = inventoryDB.GetInventoryLocation(casterEntityHandle, inventoryHandle);

            if (InventoryLocationTypeHelper.IsActiveEquipmentLocation(inventoryLocation.Type))
            {
                // The slot handle resolves to the equipped item's own entity, which is the key
                // used to query the equipment database.
                var equipmentEntityHandle = inventoryDB.GetItemEntityHandle(casterEntityHandle, inventoryHandle);
                // If no equipment state exists for that entity, no copy is created.
                if (equipmentDB.TryGetEquipmentStateRo(equipmentEntityHandle, out EquipmentState.IReadonly vestigeData))
                {
                    // New roll and dynamic stat objects are filled from the source. The created
                    // item therefore gets its own instances instead of the source's read-only
                    // state objects.
                    EquipmentRolls newRolls = new EquipmentRolls();
                    vestigeData.CopyEquipmentRolls(newRolls);
                    EquipmentDynamicStats newDynamicStats = new EquipmentDynamicStats();
                    vestigeData.CopyEquipmentDynamicStats(newDynamicStats);
                    // Requests one item (quantity argument 1) with the source's item data id. The
                    // rolls and dynamic stats passed here are the copies just made, whereas
                    // GiveEquipmentActionNode passes null for both.
                    InventoryDBHelper.CreateItemAndAddToInventoryOrSwapWithPaperDollItem(casterEntityHandle,
                                                          EntityHandle.InvalidEntity,
                                                          vestigeData.GetItemDataId(),
                                                          1,
                                                          0,
                                                          newRolls,
                                                          newDynamicStats,
                                                          worldEngine,
                                                          worldState,
                                                          assetLibrary,
                                                          worldStateChanges,
                                                          false,
                                                          true,
                                                          false);
                }
            }
            return GetExitNode();
        }
    }
}
