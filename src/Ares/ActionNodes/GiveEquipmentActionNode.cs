/*
 * Graph action node that creates one item from an EquipmentData asset and gives it to a unit.
 * Resolve checks preview mode and the world state, then reads the owner handle and equipment data
 * from its ports. If either is unusable, it logs an error and aborts. Otherwise it calls
 * InventoryDBHelper.CreateItemAndAddToInventoryOrSwapWithPaperDollItem with the owner. Every path
 * returns the exit node.
 */
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class GiveEquipmentActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortControl enter = new PortControl();
        
        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        /// <summary>
        /// Resolve checks the value read from this port for null before using it.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortEquipmentData equipmentData = new PortEquipmentData();

        public override string GetDescription()
        {
            return "Spawns equipment and gives it to owner";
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

            EntityHandle ownerHandle = this.GetPortEntityHandle("ownerUnitHandle", methodParams);
            var equipmentData = GetPortEquipmentData("equipmentData", methodParams);

            // The data is checked before the owner handle, so when both are bad only the data
            // error is logged.
            if(equipmentData == null)
            {
                Log.Error(LogGroups.Gameplay, $"GiveEquipmentActionNode can't find EquipmentData. Aborting.");
                return GetExitNode();
            }

            if(ownerHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, $"OwnerUnitHandle is Invalid. Aborting.");
                return GetExitNode();
            }

            // Null rolls and dynamic stats are passed here, unlike the copies
            // DuplicateVestigeActionNode supplies. The quantity is 1 and the item id is the data's
            // Guid.
            InventoryDBHelper.CreateItemAndAddToInventoryOrSwapWithPaperDollItem(ownerHandle,
                    EntityHandle.InvalidEntity,
                    equipmentData.Guid,
                    1,
                    0,
                    null,
                    null,
                    methodParams.worldEngine,
                    methodParams.worldState,
                    methodParams.assetLibrary,
                    worldStateChanges,
                    false,
                    false,
                    false);
            
            return GetExitNode();
        }
    }
}
