/*
 * Graph node with one entity-handle output that returns the first active combat zone from the
 * read-only combat zone DB; any other port name gets EntityHandle.InvalidEntity.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.CombatZoneNodes
{
    [NodeWidth(250)]
    [NodeTint("#A000A0")]
    public sealed class GetCurrentCombatZoneNode : ActionNodeBase, IActionNodeEntityHandle
    {
        public override string GetDescription()
        { return "Get the current active combat zone.  This assumes that our game never has more than one active combat at once."; }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == nameof(combatZoneHandle))
            {
                // When more than one zone is active, only the one that GetFirstActiveCombatZone
                // picks is ever exposed here.
                return methodParams.worldStateRo.GetCombatZoneDBRo().GetFirstActiveCombatZone();
            }
            return EntityHandle.InvalidEntity;
        }

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortEntityHandle combatZoneHandle = new PortEntityHandle();
    }
}
