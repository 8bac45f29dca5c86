/*
 * Applies stun to a target unit on behalf of a source unit. In preview mode, or when the world
 * state is missing, the node goes straight to its exit. Otherwise it reads the amount and both
 * handles from its ports and passes them to DamageHelper.ApplyAddStun, tagged with the ActionNode
 * change context and the current action's guid.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class AddStunActionNode : ActionNodeBase
    {
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortControl enter = new PortControl();

        [Output(Node.ShowBackingValue.Never, ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortInteger amount = new PortInteger();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override)]
        [Tooltip("The unit that applied the stun")]
        PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return $"Adds stun to a target unit" +
                   $"Id";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution must not apply stun, so it exits immediately.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // This node does not check or assert its inputs; a negative amount or an invalid
            // handle is passed to DamageHelper as it is.
            int amountInt = GetPortInteger("amount", methodParams);
            EntityHandle targetUnitEntityHandle = GetPortEntityHandle("targetUnitEntityHandle", methodParams);
            EntityHandle sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);

            // GameplayChangeContext.ActionNode records that this stun came from an action graph
            // and not from another gameplay source.
            DamageHelper.ApplyAddStun(amountInt, targetUnitEntityHandle, sourceUnitEntityHandle, methodParams.actionData.Guid,
            GameplayChangeContext.ActionNode, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
