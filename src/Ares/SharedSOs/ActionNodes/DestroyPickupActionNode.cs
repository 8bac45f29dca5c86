/*
 * A graph action node that removes the pickup entity given on its target port from the live world
 * through PickupHelper.RemovePickup, passing worldStateChanges along. Previews and a missing world
 * state do nothing and simply continue to the exit node.
 */
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DestroyPickupActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortControl enter = new PortControl();
        [SerializeField]
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        PortControl exit = new PortControl();
        
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Destroys the target pickup";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Previews return before the port is read, so the pickup stays in place.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if(methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle targetEntityHandle = GetPortEntityHandle("targetEntityHandle", methodParams);
            PickupDB pickupDbRetro = methodParams.worldState.GetPickupDB();
            // The handle is logged before removal, so the log shows which pickup this node
            // targeted even if removal does nothing.
            Log.Info(LogGroups.Gameplay, $"Destroying pickup from action node: {targetEntityHandle}");
            // The mutable pickup database is passed because removal changes it.
            PickupHelper.RemovePickup(targetEntityHandle, pickupDbRetro, methodParams.worldEngine, worldStateChanges);

            return GetExitNode();
        }
    }
}
