/*
 * An action-graph node that adds stun to one target unit. Resolve reads the amount and the target
 * and source handles from its ports. It forwards them to DamageHelper.ApplyAddStun, tagged with
 * the action guid and the ActionNode change context, then returns the exit node. Preview mode and
 * a missing world state return early without changes.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddStunActionNode : ActionNodeBase
    {
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortControl enter = new PortControl();
        [OutputAttribute(ShowBackingValue.Never, ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortInteger amount = new PortInteger();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortEntityHandle targetUnitEntityHandle = new PortEntityHandle();
        /// <summary>
        /// This handle records which unit applied the stun and is passed to DamageHelper with the
        /// target.
        /// </summary>
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField, Tooltip("The unit that applied the stun")]
        private PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Adds stun to a target unitId";
        }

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

            // The node does not check these values itself; the amount and both handles go straight
            // to ApplyAddStun as read.
            int amountValue = GetPortInteger("amount", methodParams);
            EntityHandle targetUnitEntityHandle = GetPortEntityHandle("targetUnitEntityHandle", methodParams);
            EntityHandle sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);

            // GameplayChangeContext.ActionNode marks the stun as coming from an action-graph node.
            DamageHelper.ApplyAddStun(
                amountValue,
                targetUnitEntityHandle,
                sourceUnitEntityHandle,
                methodParams.actionData.Guid,
                GameplayChangeContext.ActionNode,
                methodParams.worldEngine,
                methodParams.worldState,
                methodParams.assetLibrary,
                worldStateChanges);

            return GetExitNode();
        }
    }
}
