/*
 * Applies a number of stacks of a status effect from a source unit to a target unit. Its work
 * happens in Resolve, which returns the exit node on every path. Preview resolution and a missing
 * world state change nothing. Otherwise the amount, both unit handles and the status id are read
 * from the ports, checked with assertions, and passed to StatusEffectHelper.AddStatusEffect
 * together with the current action's guid and the ability guid, if there is one. A generic visual
 * effect is then queued on the target when the action's data defines one.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class AddStatusActionNode : ActionNodeBase
    {
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        private PortControl enter = new PortControl();

        [Output(Node.ShowBackingValue.Never, ConnectionType.Override), SerializeField]
        PortControl exit = new PortControl();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        private PortInteger amount = new PortInteger();

        [Input(Node.ShowBackingValue.Always, ConnectionType.Override), SerializeField]
        PortStatusEffectId statusId = new PortStatusEffectId();

        [SerializeField]
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override)]
        [Tooltip("This is the unit that is having the status effect applied to it.")]
        PortEntityHandle unitEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override)]
        [Tooltip("This is the unit that is applied the status effect")]
        PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return $"Applies stacks of status to a target unit" +
                   $"Id: {nameof(unitEntityHandle)}.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // In preview mode nothing is applied and no visual change is queued.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // Each port is read by its field name as a string, so renaming a port field also
            // requires changing the matching string here.
            int amount = GetPortInteger("amount", methodParams);
            EntityHandle unitEntityHandle = GetPortEntityHandle("unitEntityHandle", methodParams);
            EntityHandle sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);
            string statusId = GetPortStatusEffectId("statusId", methodParams);
            // The asserts only report problems: the status is still added below even if one of
            // them fails, because there is no branch on their results.
            Log.Assert(LogGroups.Gameplay, amount >= 0, $"{nameof(AddStatusActionNode)} '{name}' Input amount {amount} must be >= 0 (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, $"{nameof(AddStatusActionNode)} '{name}' Input unitEntityHandle {unitEntityHandle} is invalid (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, sourceUnitEntityHandle.IsValid, $"{nameof(AddStatusActionNode)} '{name}' Input sourceUnitEntityHandle {sourceUnitEntityHandle} is invalid (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statusId), $"AddStatusActionNode '{name}' Input statusId {statusId} is invalid (trying to add status effect {statusId})");

            // When the graph was not started by an ability, abilityData is null and the helper
            // receives a null ability guid.
            string abilityDataGuid = methodParams.abilityData?.Guid;
            StatusEffectHelper.AddStatusEffect(sourceUnitEntityHandle, unitEntityHandle, amount, statusId, methodParams.actionData.Guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, abilityDataGuid);

            // The visual effect is queued only when the action's data is found in the asset
            // library and has a non-empty generic effect address. It is queued after the status
            // change, so it follows that change in worldStateChanges.
            if (methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData actionData) && !string.IsNullOrEmpty(actionData.AssetAddressGenericFx))
            {
                worldStateChanges.Add(new WorldStateChangeActionPlayVfx(unitEntityHandle, actionData));
            }

            return GetExitNode();
        }
    }
}
