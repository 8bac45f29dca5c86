/*
 * Graph node that reports how many turns remain before the pickup on its pickupHandle input is
 * removed, read from the pickup database on each query.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    [NodeWidth(250)]
    [NodeTint("#A000A0")]
    public sealed class GetPickupTurnCountUntilRemovedNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Get the pickup's turn count until it will be removed.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            var pickupDB = methodParams.worldStateRo.GetPickupDBRo();
            if (portName != nameof(turnCountUntilRemoved))
            {
                return -1;
            }
            
            var pickupHandle = GetPortEntityHandle(nameof(pickupHandle), methodParams);
            // No validity or existence check comes before the lookup; a failed lookup is logged
            // and turned into -1, the same value returned for an unknown port.
            if (!pickupDB.TryGetTurnCountUntilRemoved(pickupHandle, out var turnCount))
            {
                Log.Warning(LogGroups.Gameplay,$"Unable to get turn count until removed for pickup: {pickupHandle}");
                turnCount = -1;
            }
            
            return turnCount;
        }
            
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle pickupHandle = new PortEntityHandle();
        [Output][SerializeField] private PortInteger turnCountUntilRemoved = new PortInteger();
    }
}
