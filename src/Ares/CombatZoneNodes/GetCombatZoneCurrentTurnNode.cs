/*
 * This query node reads the turn state of the combat zone given on its input port and exposes it
 * three ways: the current turn index, the current turn phase, and whether it is the player's turn.
 * Each getter checks the requested port name, re-reads the port and looks the zone up in the
 * read-only combat zone DB on every call. Nothing is cached. A zone missing from the DB logs an
 * error and yields a fallback value.
 */
using LansaLix.Ares.ActionNodes;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.CombatZoneNodes
{
    [NodeTint("#A000A0")]
    [NodeWidth(250)]
    public sealed class GetCombatZoneCurrentTurnNode : ActionNodeBase, IActionNodeInteger, IActionNodeTurnPhase, IActionNodeBool
    {
        [SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict, false)]
        PortEntityHandle combatZoneHandle = new();
        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict)][SerializeField]
        PortInteger currentTurnIndex = new();
        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict)][SerializeField]
        PortTurnPhase currentTurnPhase = new();
        [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict)][SerializeField]
        PortBool isPlayerTurn = new();

        public override string GetDescription()
        {
            return "Get the current turn index for the target combat zone.";
        }

        /// <summary>
        /// Returns -1 both for a port name other than currentTurnIndex and for a zone missing from
        /// the DB. Only the missing-zone case logs an error.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == nameof(currentTurnIndex))
            {
                var combatZoneEntityHandle = GetPortEntityHandle(nameof(combatZoneHandle), methodParams);

                if (methodParams.worldStateRo.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneEntityHandle, out var combatState))
                {
                    return combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn();
                }

                Log.Error(LogGroups.Gameplay, $"Could not find turn index: combat zone handle {combatZoneEntityHandle} is not in the DB.");
            }

            return -1;
        }

        /// <summary>
        /// The answer is derived from the phase. For a missing zone, the INITIAL fallback from
        /// GetTurnPhaseImpl decides the result, after an error has been logged.
        /// </summary>
        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            var returnValue = false;

            if (portName == nameof(isPlayerTurn))
            {
                returnValue = GetTurnPhaseImpl(methodParams).IsPlayerTurn();
            }

            return returnValue;
        }

        /// <summary>
        /// Other port names get INITIAL without a lookup, so that value alone does not show whether
        /// the lookup failed.
        /// </summary>
        public TurnPhase GetTurnPhase(string portName, ActionNodeMethodParameters methodParams)
        {
            var returnValue = TurnPhase.INITIAL;

            if (portName == nameof(currentTurnPhase))
            {
                returnValue = GetTurnPhaseImpl(methodParams);
            }

            return returnValue;
        }

        /// <summary>
        /// Shared by GetBool and GetTurnPhase, so both give the same fallback and error message for
        /// a zone that cannot be found.
        /// </summary>
        private TurnPhase GetTurnPhaseImpl(ActionNodeMethodParameters methodParams)
        {
            var combatZoneEntityHandle = GetPortEntityHandle(nameof(combatZoneHandle), methodParams);

            if (methodParams.worldStateRo.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneEntityHandle, out var combatState))
            {
                return combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
            }

            Log.Error(LogGroups.Gameplay, $"Could not find turn phase: combat zone handle {combatZoneEntityHandle} is not in the DB.");
            return TurnPhase.INITIAL;
        }
    }
}
