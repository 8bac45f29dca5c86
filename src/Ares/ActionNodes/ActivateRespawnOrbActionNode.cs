/*
 * When control enters, this node reads a respawn orb's entity handle from its input port and
 * passes it to RespawnOrbHelper.ActivateRespawnOrb along with the engine, world state, asset
 * library and change list. A preview run exits without side effects. A missing world state logs a
 * warning and exits.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ActivateRespawnOrbActionNode : ActionNodeBase
    {
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        [SerializeField]
        private PortControl enter = new PortControl();

        [Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)]
        [SerializeField]
        private PortControl exit = new PortControl();

        /// <summary>
        /// Read only at resolve time, after the preview and null-state checks. The node does no
        /// validation of its own on this handle.
        /// </summary>
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)]
        [Tooltip("A respawn orb unit")]
        private PortEntityHandle respawnOrbEntityHandle = new();
        
        public override string GetDescription()
        {
            return "Activates a respawn orb unit, which will respawn a player and remove the orb.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            var isPreview = methodParams.isPreview;
            var worldState = methodParams.worldState;

            // Exiting here keeps a preview from reaching the helper, which receives the mutable
            // world state.
            if (isPreview)
            {
                return GetExitNode();
            }
            
            if (worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var orbEntityHandle = GetPortEntityHandle(nameof(respawnOrbEntityHandle), methodParams);
            
            // All of the activation work happens in the helper, including the true flag, which
            // this node always passes. This node only gathers the arguments and then follows its
            // exit port.
            RespawnOrbHelper.ActivateRespawnOrb
            (
                orbEntityHandle,
                true,
                methodParams.worldEngine,
                methodParams.worldState,
                methodParams.assetLibrary,
                worldStateChanges
            );
            
            return GetExitNode();
        }
    }
}
