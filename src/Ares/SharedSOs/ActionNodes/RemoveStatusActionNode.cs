/*
 * An action-graph node that removes stacks of a status effect from a unit by passing all its port
 * values to StatusEffectHelper.RemoveStatusEffect. The inputs are the stack count, the status
 * effect id, an optional specific instance, the target unit, an optional source filter and an
 * optional apply-to-all flag. The three optional ports are marked ActionNodePortCanBeNull. The
 * helper decides how these inputs combine, such as which instances lose stacks. Preview runs and a
 * null world state skip the removal, and every path returns the exit node.
 */
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class RemoveStatusActionNode : ActionNodeBase
    {

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] private PortControl enter = new PortControl();
        
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        private PortControl exit = new PortControl();

        /// <summary>
        /// Stack count passed to the helper as given. This node does not check its sign.
        /// </summary>
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)]
        [SerializeField] private PortInteger amount = new PortInteger();
        
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)]
        [SerializeField] private PortStatusEffectId statusId = new PortStatusEffectId();

        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)]
        [SerializeField, ActionNodePortCanBeNull, Tooltip("The status effect instance to remove from. If nothing is passed in, ALL instances will be removed.")] private PortStatusEffectHandle statusInstanceEntityHandle = new PortStatusEffectHandle();
        
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] private PortEntityHandle unitEntityHandle =
            new PortEntityHandle();
        
        /// <summary>
        /// Optional entity handle passed to the helper after the change list. Any filtering by it
        /// happens inside the helper.
        /// </summary>
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)]
        [SerializeField, ActionNodePortCanBeNull] private PortEntityHandle sourceFilterHandle = new PortEntityHandle();

        [SerializeField, ActionNodePortCanBeNull, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict), Tooltip("If true, will remove the amount specified for all instances, regardless if a handle is passed in or not")]
        private PortBool applyToAllInstances = new PortBool();

        public override string GetDescription()
        {
            return "Removes stacks of status to a target unitId";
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

            var amountToRemove = GetPortInteger(nameof(amount), methodParams);
            var unitHandle = GetPortEntityHandle(nameof(unitEntityHandle), methodParams);
            var sourceHandle = GetPortEntityHandle(nameof(sourceFilterHandle), methodParams);
            // Read with the generic port accessor typed to StatusEffect, because this port holds a
            // status-effect handle rather than an entity handle.
            var statusEntity = GetPortHandle<StatusEffect>(nameof(statusInstanceEntityHandle), methodParams);
            var applyToAll = GetPortBool(nameof(applyToAllInstances), methodParams);
            var statusEffectId = GetPortStatusEffectId(nameof(statusId), methodParams);
            // Argument order matters here. The source handle and the apply-to-all flag come after
            // the world arguments, while the other inputs come before them.
            StatusEffectHelper.RemoveStatusEffect(unitHandle, amountToRemove, statusEffectId, statusEntity,
                methodParams.worldEngine,
                methodParams.worldState, methodParams.assetLibrary, worldStateChanges, sourceHandle, applyToAll);
            return GetExitNode();
        }
    }
}
