/*
 * Graph node that, when reached outside preview with a world state present, looks up the data
 * asset of the action being resolved and queues a play-VFX world-state change on the entity wired
 * to its owner port. Each failed check logs and leaves through the exit port, so the graph
 * continues whether or not an effect is queued. The effect is only added to worldStateChanges
 * here; nothing is played directly.
 */
namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    using System;
    using FMODUnity;
    using LansaLix.Ares.WorldHandle;
    using UnityEngine;
    using XNode;

    [Node.NodeTint("#00A0A0")]
    public sealed class PlayVfxOnOwnerActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField]
        [Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        /// <summary>
        /// Resolve reads this port by the literal name "ownerEntityHandle", so renaming the field
        /// without updating that string breaks the lookup.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        //---------------------------------------------------------------------
        // BaseActionNode Overrides
        //---------------------------------------------------------------------
        public override string GetDescription()
        {
            return "Triggers a specific VFX instance";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution queues nothing and logs nothing; it only passes control on.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state");
                return GetExitNode();
            }

            ActionData actionDataSO;

            // The data is fetched by the guid of the action currently resolving, not from a port,
            // so the FX played is whatever is slotted on that action.
            if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out actionDataSO, true))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of ActionData with guid: {methodParams.actionData.Guid}");
                return GetExitNode();
            }

            // A null or empty FX address means there is nothing to play; this is only a warning
            // and no change is queued.
            if (String.IsNullOrEmpty(actionDataSO.AssetAddressGenericFx))
            {
                Log.Warning(LogGroups.GameData, $"Attempting to resolve PlayVfxAction '{actionDataSO.DebugName}' guid: {methodParams.actionData.Guid} that has no slotted VFX to play");
                return GetExitNode();
            }

            EntityHandle ownerEntityHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);

            worldStateChanges.Add(new WorldStateChangeActionPlayVfx(ownerEntityHandle, actionDataSO));

            return GetExitNode();
        }
    }
}
