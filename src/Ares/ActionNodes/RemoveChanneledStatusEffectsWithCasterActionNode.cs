/*
 * Removes the channeled status effects cast by one unit. The caster comes from an input port, and
 * all the work is handed to StatusEffectHelper.RemoveChanneledStatusEffectsWithCaster with the
 * world engine, world state, asset library and WorldStateChanges. Preview mode and a missing world
 * state skip the call, and each path returns the exit node.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class RemoveChanneledStatusEffectsWithCasterActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new PortControl();
        
        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new PortControl();
        
        /// <summary>
        /// Caster whose channeled effects are removed; the handle is passed to the helper without a
        /// validity check here.
        /// </summary>
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle casterUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Removes all channeled status effects cast by the given unit";
        }
        
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution removes nothing.
            if (methodParams.isPreview) return GetExitNode();
            
            if(methodParams.worldState is null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle casterUnitHandle = GetPortEntityHandle(casterUnitEntityHandle.FieldName, methodParams);
            
            StatusEffectHelper.RemoveChanneledStatusEffectsWithCaster(casterUnitHandle,
                methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            // Returned whatever the helper removed, since its result is not inspected.
            return GetExitNode();
        }
    }
}
