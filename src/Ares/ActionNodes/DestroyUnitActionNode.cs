/*
 * Graph action node that removes a unit, choosing between SpawnUnitHelper.DespawnUnit and
 * SpawnUnitHelper.DestroyUnit from a boolean input port. Resolve returns early in preview mode or
 * when there is no world state. Otherwise it reads the target handle and two flags and passes the
 * skip flag to whichever helper it calls. Every path ends by returning the exit node.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class DestroyUnitActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        [SerializeField] private PortControl exit = new PortControl();

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Passed unchanged to both helpers as their skip argument, whichever path isDespawn
        /// selects.
        /// </summary>
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] private PortBool skipDeathEffects = new PortBool();

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortBool isDespawn = new PortBool();

        public override string GetDescription()
        {
            return "Destroys the target unit";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution changes nothing in the world and only advances the graph.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }
            else if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle targetEntity = this.GetPortEntityHandle("targetEntityHandle", methodParams);
            bool skipDeathActionGraph = this.GetPortBool("skipDeathEffects", methodParams);
            bool shouldDespawn = this.GetPortBool("isDespawn", methodParams);

            // A true isDespawn routes to DespawnUnit and a false one to DestroyUnit. Both receive
            // the same target, skip flag, world objects and change set, so only the helper
            // differs.
            if (shouldDespawn)
            {
                SpawnUnitHelper.DespawnUnit(targetEntity, skipDeathActionGraph, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }
            else
            {
                SpawnUnitHelper.DestroyUnit(targetEntity, skipDeathActionGraph, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
