/*
 * Creates one item from an equipment data input and hands it to a unit when the graph passes
 * through this node. Resolve validates the inputs, logging and exiting when the equipment data is
 * missing or the owner handle is invalid. It then leaves item creation and placement to
 * InventoryDBHelper. Every path returns the exit node.
 */
using System;
using LansaLix;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Control-flow node with enter and exit ports, plus inputs for the owner unit and the
    /// equipment data.
    /// </summary>
    [Node.NodeTint("#00A0A0")]
    public sealed class GiveEquipmentActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Spawns equipment and gives it to owner";
        }

        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortControl enter = new PortControl();

        [Node.Output(
            Node.ShowBackingValue.Never,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
        PortControl exit = new PortControl();
        
        /// <summary>
        /// Unit that receives the created item.
        /// </summary>
        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortEntityHandle ownerUnitHandle = new PortEntityHandle();


        /// <summary>
        /// Equipment to create; only its guid is passed on to the helper.
        /// </summary>
        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortEquipmentData equipmentData = new PortEquipmentData();

        /// <summary>
        /// Preview runs and a null world state both exit without creating anything; only the null
        /// world state is logged, as a warning.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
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

            EntityHandle ownerUnitHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            EquipmentData equipmentData = GetPortEquipmentData("equipmentData", methodParams);
            // Equipment data is checked first, so when both inputs are bad only its error is
            // logged.
            if (equipmentData == null)
            {
                Log.Error(LogGroups.Gameplay, $"GiveEquipmentActionNode can't find EquipmentData. Aborting.");
                return GetExitNode();
            }

            // An invalid owner is caught here, before the helper is called, so no item is created
            // without a unit to receive it.
            if (ownerUnitHandle.IsInvalid)
            {
                Log.Error(LogGroups.Gameplay, $"OwnerUnitHandle is Invalid. Aborting.");
                return GetExitNode();
            }

            // The item is created with a quantity of 1 and an invalid entity handle in place of a
            // source.
            // Following the helper's name, it goes into the inventory or is swapped with the item
            // in the paper doll slot.
            InventoryDBHelper.CreateItemAndAddToInventoryOrSwapWithPaperDollItem(ownerUnitHandle, EntityHandle.InvalidEntity, equipmentData.Guid, 1, 0, null,
                null, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            // Exits the same way regardless of whether the helper placed the item in the inventory
            // or swapped it into a slot.
            return GetExitNode();
        }
    }
}
