/*
 * Action node that hands a respawn orb's entity handle to RespawnOrbHelper.ActivateRespawnOrb,
 * along with the world engine, world state, asset library and change list, then continues to the
 * exit node. Preview mode and a null world state both skip that call but keep control flowing.
 */
using LansaLix.SharedDataLoader;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class ActivateRespawnOrbActionNode : ActionNodeBase
    {
        public override string GetDescription()
        { return "Activates a respawn orb unit, which will respawn a player and remove the orb."; }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                //we need the output of resolving the next node to return, so we'll do that in preview mode, but nothing else
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The handle is read only after the preview and null checks, so preview runs never
            // evaluate the upstream handle port.
            EntityHandle respawnOrbHandle = GetPortEntityHandle(nameof(respawnOrbEntityHandle), methodParams);
            // true is the only value this node passes for the helper's flag; worldStateChanges
            // collects whatever the helper changes.
            RespawnOrbHelper.ActivateRespawnOrb(respawnOrbHandle, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)]
        private PortControl exit = new PortControl();

        /// <summary>
        /// No check happens in this node that the handle really is an orb; it goes straight to the
        /// helper.
        /// </summary>
        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        [Tooltip("A respawn orb unit")]
        private PortEntityHandle respawnOrbEntityHandle = new PortEntityHandle();
    }
}
