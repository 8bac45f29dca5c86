/*
 * This node outputs the first active combat zone reported by the read-only combat zone DB. Which
 * zone that is, when more than one is active, is decided by the DB. Any port name other than
 * combatZoneHandle yields EntityHandle.InvalidEntity.
 */
using LansaLix.Ares.ActionNodes;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.CombatZoneNodes
{
    [NodeWidth(250)]
    [NodeTint("#A000A0")]
    public sealed class GetCurrentCombatZoneNode : ActionNodeBase, IActionNodeEntityHandle
    {
        [SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict)]
        private PortEntityHandle combatZoneHandle = new();

        public override string GetDescription()
        {
            return "Get the current active combat zone.  This assumes that our game never has more than one active combat at once.";
        }

        /// <summary>
        /// Evaluated on every request with no caching, so the result follows the current world
        /// state.
        /// </summary>
        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == nameof(combatZoneHandle))
            {
                return methodParams.worldStateRo.GetCombatZoneDBRo().GetFirstActiveCombatZone();
            }

            return EntityHandle.InvalidEntity;
        }
    }
}
