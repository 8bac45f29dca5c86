/*
 * Removes one randomly chosen equipment item from a target entity through
 * InventoryDBHelper.RemoveRandomEquipmentItem. The node returns its exit node only when the helper
 * reports a removal. Preview mode and a missing world state pass straight through to the exit
 * node.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RemoveRandomVestigeActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();

        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();

        /// <summary>
        /// Entity whose equipment is chosen from; read without a validity check and handed to the
        /// helper as is.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Remove random Vestige from the target entity";
        }
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution removes nothing but still returns the exit node.
            if (methodParams.isPreview) return GetExitNode();
            
            if(methodParams.worldState is null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle targetEntity = GetPortEntityHandle(targetEntityHandle.FieldName, methodParams);

            bool removedVestige = InventoryDBHelper.RemoveRandomEquipmentItem(targetEntity, methodParams.worldEngine, 
                methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            // When the helper reports false, the node returns null rather than the exit node,
            // unlike the preview and null-world-state paths.
            return removedVestige ? GetExitNode() : null;
        }
    }
}
