/*
 * Graph node that reports a combat zone's turn state on three outputs: the turn index, the turn
 * phase, and whether it is the player's turn. Each read takes the zone handle from the input port
 * and looks up the combat state again in the read-only combat zone DB, so nothing is cached
 * between reads. GetBool and GetTurnPhase both go through GetTurnPhaseImpl, while GetInteger does
 * its own lookup.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.CombatZoneNodes
{
    [NodeTint("#A000A0")]
    [NodeWidth(250)]
    public sealed class GetCombatZoneCurrentTurnNode : ActionNodeBase, IActionNodeInteger, IActionNodeTurnPhase, IActionNodeBool
    {
        public override string GetDescription()
        { return "Get the current turn index for the target combat zone."; }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == nameof(currentTurnIndex))
            {
                EntityHandle combatZoneHandle = GetPortEntityHandle(nameof(this.combatZoneHandle), methodParams);
                
                CombatState.IReadonly combatState;
                // If the zone is missing, execution drops to the error log and the -1 result
                // below.
                if (methodParams.worldStateRo.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneHandle, out combatState))
                {
                    return combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn();
                }
                
                Log.Error(LogGroups.Gameplay, $"Could not find turn index: combat zone handle {combatZoneHandle} is not in the DB.");
            }
            // -1 answers both an unknown port name, with no log, and a zone missing from the DB,
            // which was logged above.
            return -1;
        }

        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            bool value = false;
            if (portName == nameof(isPlayerTurn))
            {
                // This comes from the phase, so a missing zone yields whatever IsPlayerTurn
                // reports for TurnPhase.INITIAL.
                value = GetTurnPhaseImpl(methodParams).IsPlayerTurn();
            }

            return value;
        }

        public TurnPhase GetTurnPhase(string portName, ActionNodeMethodParameters methodParams)
        {
            // INITIAL is also the result for any port name other than currentTurnPhase.
            TurnPhase turnPhase = TurnPhase.INITIAL;
            if (portName == nameof(currentTurnPhase))
            {
                turnPhase = GetTurnPhaseImpl(methodParams);
            }

            return turnPhase;
        }

        private TurnPhase GetTurnPhaseImpl(ActionNodeMethodParameters methodParams)
        {
            EntityHandle combatZoneHandle = GetPortEntityHandle(nameof(this.combatZoneHandle), methodParams);

            CombatState.IReadonly combatState;
            if (methodParams.worldStateRo.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneHandle, out combatState))
            {
                return combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
            }

            Log.Error(LogGroups.Gameplay, $"Could not find turn phase: combat zone handle {combatZoneHandle} is not in the DB.");
            // Fallback after the error log; a caller receives the same value as for a zone that
            // really is in its initial phase.
            return TurnPhase.INITIAL;
        }

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle combatZoneHandle = new PortEntityHandle();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortInteger currentTurnIndex = new PortInteger();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortTurnPhase currentTurnPhase = new PortTurnPhase();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortBool isPlayerTurn = new PortBool();
    }
}
