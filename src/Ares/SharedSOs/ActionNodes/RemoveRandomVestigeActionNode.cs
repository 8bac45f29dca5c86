/*
 * An action-graph node that removes one randomly chosen equipment item from a target entity's
 * inventory through InventoryDBHelper. Preview runs and a null world state go straight to the exit
 * node. On a real run the node returns the exit node only if the helper reports success, and
 * returns null otherwise.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class RemoveRandomVestigeActionNode : ActionNodeBase
    {

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] private PortControl enter = new PortControl();
        
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        private PortControl exit = new PortControl();
        
        /// <summary>
        /// Entity whose inventory supplies the item. Its backing value appears in the editor only
        /// while no link is connected.
        /// </summary>
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();
        
        public override string GetDescription()
        {
            return "Remove random Vestige from the target entity";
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

            var result = InventoryDBHelper.RemoveRandomEquipmentItem(GetPortEntityHandle(nameof(targetEntityHandle), methodParams), 
                methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            // A false result from the helper yields null instead of the exit node, so the caller
            // gets no next node from here.
            return (result) ? GetExitNode() : null;
        }
    }
}
