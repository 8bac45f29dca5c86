/*
 * An action-graph node that adds stacks of a status effect to one target unit. Resolve reads the
 * amount, the status id and the target and source handles from its ports. It passes them to
 * StatusEffectHelper with the action and ability guids, then queues a generic VFX on the target if
 * the action defines one. It returns the exit node so the graph continues; preview mode and a
 * missing world state skip all changes.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddStatusActionNode : ActionNodeBase
    {
        /// <summary>
        /// Every port uses Override connections, so a new link replaces the old one; an unconnected
        /// input shows its backing value in the editor.
        /// </summary>
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortControl enter = new PortControl();
        [OutputAttribute(ShowBackingValue.Never, ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortInteger amount = new PortInteger();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortStatusEffectId statusId = new PortStatusEffectId();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField, Tooltip("This is the unit that is having the status effect applied to it.")]
        private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField, Tooltip("This is the unit that is applied the status effect")]
        private PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Applies stacks of status to a target unitId: unitEntityHandle.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Previews must not change state, so the node passes straight to its exit.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // Outside preview, a missing world state is logged as a warning and the node does
            // nothing.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amountValue = GetPortInteger("amount", methodParams);
            EntityHandle targetUnitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            EntityHandle sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);
            string statusId = GetPortStatusEffectId("statusId", methodParams);

            // These checks cover a non-negative amount, valid target and source handles and a
            // non-empty status id. Unlike the team node, an invalid source is not swapped for the
            // caster.
            Log.Assert(LogGroups.Gameplay, amountValue >= 0, $"{nameof(AddStatusActionNode)} '{name}' Input amount {amountValue} must be >= 0 (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, targetUnitEntityHandle.IsValid, $"{nameof(AddStatusActionNode)} '{name}' Input unitEntityHandle {targetUnitEntityHandle} is invalid (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, sourceUnitEntityHandle.IsValid, $"{nameof(AddStatusActionNode)} '{name}' Input sourceUnitEntityHandle {sourceUnitEntityHandle} is invalid (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statusId), $"{nameof(AddStatusActionNode)} '{name}' Input statusId {statusId} is invalid (trying to add status effect {statusId})");

            // abilityData may be null, and then a null ability guid is passed on.
            string abilityGuid = methodParams.abilityData?.Guid;

            StatusEffectHelper.AddStatusEffect(sourceUnitEntityHandle, targetUnitEntityHandle, amountValue, statusId, methodParams.actionData.Guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, abilityGuid);

            // The VFX lookup uses the action's guid. The effect is queued on the target only when
            // the stored ActionData names a generic FX address.
            if (methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData actionData))
            {
                if (!string.IsNullOrEmpty(actionData.AssetAddressGenericFx))
                {
                    worldStateChanges.Add(new WorldStateChangeActionPlayVfx(targetUnitEntityHandle, actionData), skipLogging: false);
                }
            }

            return GetExitNode();
        }
    }
}
