/*
 * Graph action node that removes an item from a caster's inventory slot, but only when that slot
 * is an active equipment location. Resolve reads the caster and inventory handles, looks up the
 * slot's location in the inventory database and calls InventoryDBHelper.RemoveInventoryItem. In
 * preview mode, without a world state, or for any other location type, it changes nothing and just
 * returns the exit node.
 */
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DestroyVestigeActionNode : ActionNodeBase
    {
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortControl enter = new PortControl();

        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        private PortControl exit = new PortControl();


        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortEntityHandle casterEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Identifies the slot within the caster's inventory. It is combined with
        /// casterEntityHandle both to find the slot's location and to name the item to remove.
        /// </summary>
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortInventoryHandle inventoryHandle = new PortInventoryHandle();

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
            else if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var casterEntityHandle = this.GetPortEntityHandle("casterEntityHandle", methodParams);
            var inventoryHandle = this.GetPortInventoryHandle("inventoryHandle", methodParams);
            InventoryDB inventoryDB = methodParams.worldState.GetInventoryDB();
            WorldState worldState = methodParams.worldState;
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary = methodParams.assetLibrary;
            WorldEngine worldEngine = methodParams.worldEngine;

            // The location type gates the removal. An item sitting in a slot that is not an active
            // equipment location is left untouched, and the node still exits normally.
            var inventoryLocation = inventoryDB.GetInventoryLocation(casterEntityHandle, inventoryHandle);

            if (InventoryLocationTypeHelper.IsActiveEquipmentLocation(inventoryLocation.Type))
            {
                // The helper receives worldStateChanges, so the removal is recorded together with
                // the rest of this resolve's changes.
                InventoryDBHelper.RemoveInventoryItem(casterEntityHandle,
                                          inventoryHandle,
                                          worldEngine,
                                          worldState,
                                          assetLibrary,
                                          worldStateChanges);
            }
            return GetExitNode();
        }
    }
}
