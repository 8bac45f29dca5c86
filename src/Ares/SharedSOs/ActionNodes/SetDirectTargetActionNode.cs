/*
 * Action node that assigns a unit's direct target, turns the unit to face that target, and stores
 * whether the target is locked. Both handles come from input ports. Nothing changes unless both
 * are valid, and preview mode or a missing world state also skips all work. Control always
 * continues to the exit port.
 */
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetDirectTargetActionNode : ActionNodeBase {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl enter = new();
        [SerializeField, Output(backingValue: ShowBackingValue.Never, connectionType: ConnectionType.Override,
             typeConstraint: TypeConstraint.Strict)] PortControl exit = new();
        /// <summary>
        /// The unit whose direct target is set, the target it should face, and the lock flag.
        /// </summary>
        [SerializeField, Input] PortEntityHandle entityHandle = new();
        [SerializeField, Input] PortEntityHandle targetEntityHandle = new();
        [SerializeField, Input] PortBool isLocked = new();

        public override string GetDescription() {
            return "Sets the DirectTarget and locked state for a unit.";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
            if (methodParams.isPreview) {
                return GetExitNode();
            }

            if (methodParams.worldState == null) {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }
            
            EntityHandle selectedEntityHandle = GetPortEntityHandle(nameof(entityHandle), methodParams);
            EntityHandle selectedTargetHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            bool selectedIsLocked = GetPortBool(nameof(isLocked), methodParams);
            
            UnitCombatDB combatDB = methodParams.worldState.GetUnitCombatDB();
            // The read-only board DB is used only to look up the target's position for the
            // rotation.
            WorldBoardDB.IReadonly worldBoardDB = methodParams.worldState.GetWorldBoardDBRo();

            // If either handle is invalid, the unit keeps its old target, facing and lock state.
            if (selectedEntityHandle.IsValid && selectedTargetHandle.IsValid)
            {
                // The target is stored first, then the unit is rotated toward the target's current
                // board position, and the lock flag is written last.
                combatDB.SetDirectTargetEntityHandle(selectedEntityHandle, selectedTargetHandle);
                // The rotation receives the world engine, the world state and worldStateChanges,
                // so it can apply and record the facing change itself.
                AIMoveHelper.RotateUnit(selectedEntityHandle, worldBoardDB.GetEntityPosition(selectedTargetHandle), methodParams.worldEngine, methodParams.worldState, worldStateChanges);
                combatDB.SetDirectTargetIsLocked(selectedEntityHandle, selectedIsLocked);
            }
            
            return GetExitNode();
        }
    }
}
