/*
 * Action node that stamps a unit stat with the combat DB's current action count, which serves as
 * the "opportunity ID". Later checks can then tell whether that count is still current. It does
 * nothing in preview mode or without a world state, and it always continues to the exit port.
 */
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetCurrentOpportunityIdActionNode : ActionNodeBase {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl exit = new();
        /// <summary>
        /// The unit and the name of the stat to write come from these ports.
        /// </summary>
        [SerializeField, Input] PortEntityHandle unitEntityHandle = new();
        [SerializeField, Input] PortStatData statData = new();

        public override string GetDescription() {
            return "Sets the stat to the current opportunity ID. Used in conjunction with IsCurrentOpportunityIdNode.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
            if (methodParams.isPreview) {
                return GetExitNode();
            }

            if (methodParams.worldState == null) {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            UnitCombatDB combatDB = methodParams.worldState.GetUnitCombatDB();
            EntityHandle targetUnitHandle = GetPortEntityHandle(nameof(unitEntityHandle), methodParams);
            string targetStatData = GetPortStatData(nameof(statData), methodParams);
            // The opportunity ID is simply the action count at the moment this node resolves. For
            // example, if the count is 12, the stat is set to 12.
            int currentActionCount = combatDB.GetActionCount();
            // This write goes straight to the combat DB, and no entry is added to
            // worldStateChanges for it.
            combatDB.SetStat(targetUnitHandle, targetStatData, currentActionCount);
            return GetExitNode();
        }
    }
}
