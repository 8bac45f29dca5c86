/*
 * An action-graph node that removes an item from a target entity's inventory through
 * InventoryDBHelper.RemoveInventoryItemByGuid, matching it against a GUID string read from a port.
 * Preview runs and a null world state skip the removal. The exit node is returned whether or not
 * any item matched.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class RemoveVestigeActionNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] private PortControl enter = new PortControl();
        
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        private PortControl exit = new PortControl();
        
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        
        /// <summary>
        /// Plain string handed to the helper for matching against inventory items. It is not
        /// validated in this node.
        /// </summary>
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        [SerializeField] private PortString equipmentGuid = new PortString();
        
        
        public override string GetDescription()
        {
            return "If the player has equipment with the GUID input, remove it";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // Whatever entity handle is wired to the target port is used, whatever the local name
            // suggests.
            var playerHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            var guid = GetPortString(nameof(equipmentGuid), methodParams);
            // Any result from the helper is discarded, so this node always continues to the exit,
            // unlike the random-removal node, which stops when its helper fails.
            InventoryDBHelper.RemoveInventoryItemByGuid(playerHandle, guid, 
                methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            return GetExitNode();
        }
        
    }
}
