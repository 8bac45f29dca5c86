/*
 * Graph action node that removes a pickup entity when control flows through it, then continues
 * along its single exit port. Resolve reads the target handle from its input port, fetches the
 * pickup database from the world state and passes both to PickupHelper.RemovePickup. The call also
 * receives the shared WorldStateChanges.
 */
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DestroyPickupActionNode : ActionNodeBase
    {
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortControl enter = new PortControl();

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        [SerializeField] private PortControl exit = new PortControl();

        /// <summary>
        /// The target pickup. When the port is unconnected its inline backing value is used, and
        /// Override keeps at most one incoming link.
        /// </summary>
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Destroys the target pickup";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs and a missing world state both skip removal but still return the exit
            // node, so the graph keeps flowing.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            else if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle pickupEntity = this.GetPortEntityHandle("targetEntityHandle", methodParams);
            PickupDB pickupDB = methodParams.worldState.GetPickupDB();

            Log.Info(LogGroups.Gameplay, $"Destroying pickup from action node: {pickupEntity}");

            PickupHelper.RemovePickup(pickupEntity, pickupDB, methodParams.worldEngine, worldStateChanges);
            return GetExitNode();
        }
    }
}
