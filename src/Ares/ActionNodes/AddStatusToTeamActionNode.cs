/*
 * Applies a number of stacks of a status effect to every unit on a chosen team, using a single
 * source unit for all of them. Preview mode and a missing world state both leave world state
 * unchanged. The team and the status id come from input ports. If the source port gives no valid
 * unit, the action's caster is used as the source instead. The unit list is read from the combat
 * database, and StatusEffectHelper.AddStatusEffect is called once for each unit.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class AddStatusToTeamActionNode : ActionNodeBase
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
        [Tooltip("This is the unit that is applied the status effect")]
        PortEntityHandle sourceUnitEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Selects which team's units receive the status; it is not filtered by friend or foe here,
        /// so the team is whatever this port supplies.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Always, ConnectionType.Override)]
        PortTeam team = new PortTeam();

        public override string GetDescription()
        {
            return $"Applies stacks of status to a all friendly units";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            int amount = GetPortInteger("amount", methodParams);
            EntityHandle sourceUnitEntityHandle = GetPortEntityHandle("sourceUnitEntityHandle", methodParams);
            // Falling back to the caster lets a graph leave this port unconnected and still
            // attribute the status to whoever cast the action.
            if (sourceUnitEntityHandle.IsInvalid)
            {
                sourceUnitEntityHandle = methodParams.casterEntityHandle;
            }
            string statusId = GetPortStatusEffectId("statusId", methodParams);
            var targetTeam = GetPortTeam("team", methodParams);
            // The asserts report problems but do not stop the loop below.
            Log.Assert(LogGroups.Gameplay, amount >= 0, $"{nameof(AddStatusActionNode)} '{name}' Input amount {amount} must be >= 0 (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, sourceUnitEntityHandle.IsValid, $"{nameof(AddStatusActionNode)} '{name}' Input sourceUnitEntityHandle {sourceUnitEntityHandle} is invalid (trying to add status effect {statusId})");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statusId), $"AddStatusActionNode '{name}' Input statusId {statusId} is invalid (trying to add status effect {statusId})");

            // Only a read-only view of the combat database is needed here, because all changes go
            // through the helper.
            var unitCombatDBRo = methodParams.worldState.GetUnitCombatDBRo();
            // A team with no units produces no calls, and the node still exits normally.
            var unitsOnTeam = unitCombatDBRo.GetUnitsOnTeam(targetTeam);
            foreach (var unit in unitsOnTeam)
            {
                // Unlike AddStatusActionNode, this call leaves out the ability guid argument. Each
                // unit gets the same amount and source, and no visual effect is queued.
                StatusEffectHelper.AddStatusEffect(sourceUnitEntityHandle, unit, amount, statusId, methodParams.actionData.Guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
