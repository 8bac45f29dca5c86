/*
 * Queues a visual effect on the action's target unit, which is taken from
 * methodParams.targetUnitHandle. Resolve skips preview runs and runs without a world state. It
 * checks that the shared ActionData exists for the running action's Guid and has a VFX address,
 * then appends a WorldStateChangeActionPlayVfx to worldStateChanges. Every path returns
 * GetExitNode(), so a failed lookup or missing address only logs and lets the graph continue.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class PlayVfxOnStatusEffectTargetActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortControl enter = new PortControl();

        [Output(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        [SerializeField]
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
            if (methodParams.isPreview)
                return GetExitNode();

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state");
                return GetExitNode();
            }

            // A failed lookup is logged as an error, not thrown, and resolution moves on through
            // the exit port.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out SharedSOs.ActionData actionData, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

			// A null or empty VFX address counts as nothing to play; a warning is logged and no
			// change is queued.
			if (string.IsNullOrEmpty(actionData.AssetAddressGenericFx))
			{
				Log.Warning(LogGroups.GameData, $"Attempting to resolve PlayVfxAction '{actionData.DebugName}' guid: {methodParams.actionData.Guid} that has no slotted VFX to play");
				return GetExitNode();
			}

			// The queued change only records which entity and which ActionData to use; the effect
			// is played wherever that change is applied.
			worldStateChanges.Add(new WorldStateChangeActionPlayVfx(methodParams.targetUnitHandle, actionData));

            return GetExitNode();
        }
    }


}
