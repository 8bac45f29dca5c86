/*
 * Action node that sets the run's corruption amount to the integer from its input port and then
 * continues to the exit port. In preview mode, or without a world state, it skips the change and
 * only follows the control flow.
 */
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetCorruptionActionNode : ActionNodeBase {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl exit = new();
        /// <summary>
        /// Corruption value port. When it is unconnected, the inspector's backing value is used.
        /// </summary>
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
            typeConstraint: TypeConstraint.Strict)] PortInteger corruptionAmount = new();
        
        public override string GetDescription() {
            return "Sets the run corruption amount.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
            if (methodParams.isPreview) {
                return GetExitNode();
            }

            if (methodParams.worldState == null) {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // The value is passed on unchanged: this node does no range check of its own, so zero
            // or a negative number reaches the helper as given.
            int selectedCorruptionAmount = GetPortInteger(nameof(corruptionAmount), methodParams);
            UnitCombatDB combatDB = methodParams.worldState.GetUnitCombatDB();
            // The helper gets the combat DB to write into and worldStateChanges to record the
            // change in.
            BlightHelper.SetCorruption(selectedCorruptionAmount, combatDB, worldStateChanges);
            return GetExitNode();
        }
    }
}
