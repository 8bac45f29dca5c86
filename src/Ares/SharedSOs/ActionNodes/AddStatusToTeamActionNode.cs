/*
 * An action-graph node that adds the same number of stacks of one status effect to each unit the
 * unit combat database lists on a given team. Resolve reads the amount, source and team from its
 * ports and uses the caster when the source handle is invalid. It then calls StatusEffectHelper
 * once for each unit on the team before returning the exit node. Preview mode and a missing world
 * state skip all changes.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class AddStatusToTeamActionNode : ActionNodeBase
    {
        [SerializeField] [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] 
        private PortControl enter = new PortControl();
        [SerializeField] [OutputAttribute(ShowBackingValue.Never, ConnectionType.Override)] 
        private PortControl exit = new PortControl();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortInteger amount = new PortInteger();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortStatusEffectId statusId = new PortStatusEffectId();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField, Tooltip("This is the unit that is applied the status effect")]
        private PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();
        [InputAttribute(ShowBackingValue.Unconnected, ConnectionType.Override)] [SerializeField]
        private PortTeam team = new PortTeam();

        public override string GetDescription()
        {
            return "Applies stacks of status to a all friendly units";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview resolution exits at once, so no status is applied while previewing.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amountValue = GetPortInteger("amount", methodParams);
            EntityHandle sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);

            // An invalid source is replaced by methodParams.casterEntityHandle, so the unit
            // running the action is recorded as the one that applied the status.
            if (sourceUnitEntityHandle.IsInvalid)
            {
                sourceUnitEntityHandle = methodParams.casterEntityHandle;
            }

            string statusId = GetPortStatusEffectId("statusId", methodParams);
            Team team = GetPortTeam("team", methodParams);

            // These checks run after the caster fallback, so the source check fails only when the
            // caster handle is invalid too.
            Log.Assert(LogGroups.Gameplay, amountValue >= 0, $"{nameof(AddStatusActionNode)} '{name}' Input amount {amountValue} must be >= 0 (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, sourceUnitEntityHandle.IsValid, $"{nameof(AddStatusActionNode)} '{name}' Input sourceUnitEntityHandle {sourceUnitEntityHandle} is invalid (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statusId), $"{nameof(AddStatusActionNode)} '{name}' Input statusId {statusId} is invalid (trying to add status effect {statusId})");

            UnitCombatDB.IReadonly unitDB = methodParams.worldState.GetUnitCombatDBRo();
            // An empty team gives no iterations, and the node still returns its exit node.
            System.Collections.Generic.IEnumerable<EntityHandle> friends = unitDB.GetUnitsOnTeam(team);
            foreach (EntityHandle friend in friends)
            {
                // Unlike the single-target node, this passes no ability guid and queues no VFX.
                StatusEffectHelper.AddStatusEffect(sourceUnitEntityHandle, friend, amountValue, statusId, methodParams.actionData.Guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, sourceAbilityGuid: null);
            }

            return GetExitNode();
        }
    }
}
