/*
 * Queues a visual effect on an entity taken from the ownerEntityHandle input port. Resolve skips
 * preview runs and runs without a world state. It then looks up the shared ActionData by the
 * running action's Guid, checks that a VFX address is set, and appends a
 * WorldStateChangeActionPlayVfx to worldStateChanges without playing anything itself. Every path,
 * including each early exit, returns GetExitNode(), so a failed check only logs and the graph
 * carries on through the exit port.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;


namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class PlayVfxOnOwnerActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortControl enter = new PortControl();

        [Output(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        [SerializeField]
        PortControl exit = new PortControl();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Triggers a specific VFX instance";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolutions queue nothing, so the effect is only requested in a real run.
            if (methodParams.isPreview)
                return GetExitNode();

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state");
                return GetExitNode();
            }

            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out SharedSOs.ActionData actionData, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

			// An action with no VFX address is reported as a data issue, and no change is queued.
			if (string.IsNullOrEmpty(actionData.AssetAddressGenericFx))
			{
				Log.Warning(LogGroups.GameData, $"Attempting to resolve PlayVfxAction '{actionData.DebugName}' guid: {methodParams.actionData.Guid} that has no slotted VFX to play");
				return GetExitNode();
			}

			// The owner is read from this node's own port, not from the handles carried in
			// methodParams.
			EntityHandle playVfxEntityOwnerHandle = GetPortEntityHandle(nameof(ownerEntityHandle), methodParams);

            worldStateChanges.Add(new WorldStateChangeActionPlayVfx(playVfxEntityOwnerHandle, actionData));

            return GetExitNode();
        }
    }
}
