/*
 * An action-graph node that, on a real run, reads a caster unit handle from its input port and
 * passes it to StatusEffectHelper, which removes the channeled status effects that unit cast.
 * Preview runs skip the work. A missing world state also skips it and logs a warning. Every path
 * returns the node linked to the exit port.
 */
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class RemoveChanneledStatusEffectsWithCasterActionNode : ActionNodeBase
    {

        /// <summary>
        /// Control-flow input. With the Override connection type, a new link replaces any existing
        /// one.
        /// </summary>
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] private PortControl enter = new PortControl();
        
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)] 
        private PortControl exit = new PortControl();

        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override, typeConstraint: TypeConstraint.Strict)]
        private PortEntityHandle casterUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Removes all channeled status effects cast by the given unit";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution must not change the world, so it goes straight to the exit node.
            if (methodParams.isPreview)
                return GetExitNode();
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The handle is fetched by field name through the base class's port lookup. The helper
            // then receives it together with the engine, the state, the asset library and the
            // change list it records into.
            var handle = GetPortEntityHandle(nameof(casterUnitEntityHandle), methodParams);
            StatusEffectHelper.RemoveChanneledStatusEffectsWithCaster(handle, methodParams.worldEngine,
                methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            return GetExitNode();
        }
    }
}
