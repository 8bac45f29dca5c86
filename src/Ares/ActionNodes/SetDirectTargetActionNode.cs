/*
 * Gives a unit a direct target. It stores the target handle on the unit, turns the unit toward the
 * target's board position and sets whether that target is locked. All of this happens only when
 * both handles from the ports are valid.
 */
using LansaLix.Ares;
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SetDirectTargetActionNode : ActionNodeBase
    {
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortControl enter = new();

        [Output(connectionType = ConnectionType.Override), SerializeField]
        private PortControl exit = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle entityHandle = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle targetEntityHandle = new();

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortBool isLocked = new();

        public override string GetDescription() => "Sets the DirectTarget and locked state for a unit.";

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

            // The locals shadow the port fields, so the fields are named through this for nameof.
            EntityHandle unitEntityHandle = GetPortEntityHandle(nameof(entityHandle), methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle(nameof(this.targetEntityHandle), methodParams);
            bool isLocked = GetPortBool(nameof(this.isLocked), methodParams);
            var unitCombatDB = methodParams.worldState.GetUnitCombatDB();
            var worldBoardDBRo = methodParams.worldState.GetWorldBoardDBRo();

            // If either handle is invalid, none of the three writes happen, so the unit keeps its
            // previous target and its previous lock flag.
            if (unitEntityHandle.IsValid && targetEntityHandle.IsValid)
            {
                unitCombatDB.SetDirectTargetEntityHandle(unitEntityHandle, targetEntityHandle);
                // The target's position comes from the read-only board view. The rotation goes
                // through AIMoveHelper, which receives worldStateChanges so that the turn is
                // recorded with the other changes.
                var targetVec2 = worldBoardDBRo.GetEntityPosition(targetEntityHandle);
                AIMoveHelper.RotateUnit(unitEntityHandle, targetVec2, methodParams.worldEngine, methodParams.worldState, worldStateChanges);
                // The lock flag is written after the target and the rotation, and uses the same
                // isLocked value whether it is true or false.
                unitCombatDB.SetDirectTargetIsLocked(unitEntityHandle, isLocked);
            }

            return GetExitNode();
        }
    }
}
