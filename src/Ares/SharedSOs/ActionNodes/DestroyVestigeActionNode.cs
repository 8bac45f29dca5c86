/*
 * A graph action node that removes an inventory item, found by a caster entity and an inventory
 * handle, through InventoryDBHelper.RemoveInventoryItem. Removal only happens when the item sits
 * in an active equipment location. Any other location, a preview run or a missing world state
 * leaves the inventory as it was, and flow continues to the exit node.
 */
using System;
using XNode;
using UnityEngine;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DestroyVestigeActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();
        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();
        /// <summary>
        /// The caster and the inventory handle together locate the item; both go to
        /// GetInventoryLocation and to RemoveInventoryItem.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortEntityHandle casterEntityHandle = new PortEntityHandle();
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortInventoryHandle inventoryHandle = new PortInventoryHandle();

        public override string GetDescription()
        {
            return "Destroys the vestige and awards kwillings";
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

            EntityHandle casterEntityHandle = GetPortEntityHandle("casterEntityHandle", methodParams);
            Handle<Inventory> inventoryHandle = GetPortInventoryHandle("inventoryHandle", methodParams);
            
            // Taken from the mutable world state; the location is looked up first to decide
            // whether anything happens.
            InventoryDB inventoryDbRo = methodParams.worldState.GetInventoryDB();
            InventoryLocation location = inventoryDbRo.GetInventoryLocation(casterEntityHandle, inventoryHandle);

            // Any other location type is skipped without a log message.
            if(InventoryLocationTypeHelper.IsActiveEquipmentLocation(location.Type))
            {
                // No kwilling reward is given and no consume effects are played here, whatever the
                // description says.
                InventoryDBHelper.RemoveInventoryItem(casterEntityHandle, inventoryHandle, 
                    methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary,
                    worldStateChanges);
            }
            // Reached in every case, whether or not an item was removed.
            return GetExitNode();
        }
    }
}
