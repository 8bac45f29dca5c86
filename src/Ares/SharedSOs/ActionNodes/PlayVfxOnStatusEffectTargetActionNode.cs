/*
 * Graph node that queues a play-VFX world-state change for the current action's FX asset on the
 * target unit handle carried in the resolve parameters. Preview resolution, a missing world state,
 * a failed action-data lookup and an empty FX address each end the node early, the last three with
 * a log, and queue nothing. Every path returns the exit node, so downstream nodes run either way.
 */
namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    using System;
    using FMODUnity;
    using LansaLix.Ares.WorldHandle;
    using UnityEngine;
    using XNode;

    [Node.NodeTint("#00A0A0")]
    public sealed class PlayVfxOnStatusEffectTargetActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField]
        [Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        //---------------------------------------------------------------------
        // BaseActionNode Overrides
        //---------------------------------------------------------------------
        public override string GetDescription()
        {
            return "Triggers a specific VFX instance";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // The null check runs after the preview check, so a preview with no world state exits
            // silently.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state");
                return GetExitNode();
            }

            ActionData actionDataSO;
            // The lookup key is the guid of the action being resolved; on failure the error is
            // logged and the graph carries on through the exit port.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out actionDataSO, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

            // An action with no FX address is reported as a warning rather than an error.
            if (String.IsNullOrEmpty(actionDataSO.AssetAddressGenericFx))
            {
                Log.Warning(LogGroups.GameData, $"Attempting to resolve PlayVfxAction '{actionDataSO.DebugName}' guid: {methodParams.actionData.Guid} that has no slotted VFX to play");
                return GetExitNode();
            }

            // The entity comes from methodParams.targetUnitHandle, not from this node's entity
            // port.
            worldStateChanges.Add(new WorldStateChangeActionPlayVfx(methodParams.targetUnitHandle, actionDataSO));

            return GetExitNode();
        }
    }
}
