/*
 * Queues a visual effect on methodParams.targetUnitHandle once the shared ActionData for the
 * running action's Guid is found and has a VFX address. Preview runs and runs with a null world
 * state exit early. Each failure is logged and each path returns GetExitNode(), so the exit port
 * is always followed. The node only appends a WorldStateChangeActionPlayVfx to worldStateChanges
 * and does not touch the world state directly.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class PlayVfxOnTargetActionNode : ActionNodeBase
    {

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();
        
        public override string GetDescription()
        {
            return "Triggers a specific VFX instance";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Nothing is queued while previewing.
            if (methodParams.isPreview)
                return GetExitNode();

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state");
                return GetExitNode();
            }

            // Shared data is looked up by the Guid of the action being resolved, so the effect
            // always belongs to the action that owns this graph.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out SharedSOs.ActionData actionData, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

			// A missing VFX address logs a warning and skips the change instead of queueing an
			// empty effect.
			if (string.IsNullOrEmpty(actionData.AssetAddressGenericFx))
			{
				Log.Warning(LogGroups.GameData, $"Attempting to resolve PlayVfxAction '{actionData.DebugName}' guid: {methodParams.actionData.Guid} that has no slotted VFX to play");
				return GetExitNode();
			}

			worldStateChanges.Add(new WorldStateChangeActionPlayVfx(methodParams.targetUnitHandle, actionData));

            return GetExitNode();
        }
    }
}
