/*
 * Reports how many turns remain before a pickup is removed. It takes the pickup handle from an
 * Override input port and asks the pickup database in the world state for the count.
 */
using UnityEngine;
using XNode;
using LansaLix.Ares.SharedSOs.SetupNodes;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeWidth(250)]
    [Node.NodeTint("#A000A0")]
    public sealed class GetPickupTurnCountUntilRemovedNode : ActionNodeBase,
        IActionNodeInteger
    {
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)] private PortEntityHandle pickupHandle = new PortEntityHandle();
        [SerializeField][Node.Output] private PortInteger turnCountUntilRemoved = new PortInteger();

        public override string GetDescription()
        {
            return "Get the pickup's turn count until it will be removed.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            var pickupDB = methodParams.worldStateRo.GetPickupDBRo();
            switch (portName)
            {
                case "turnCountUntilRemoved":
                {
                    EntityHandle pickupEntityHandle = GetPortEntityHandle("pickupHandle", methodParams);
                    // There is no separate existence check here; an invalid or unknown handle
                    // simply fails this lookup, logs a warning and yields -1.
                    if (!pickupDB.TryGetTurnCountUntilRemoved(pickupEntityHandle, out int turnCountUntilRemoved))
                    {
                        Log.Warning(LogGroups.Gameplay, $"Unable to get turn count until removed for pickup: {pickupEntityHandle}", LogOptions.None);
                        turnCountUntilRemoved = -1;
                    }
                    return turnCountUntilRemoved;
                }
                // Unknown port names also return -1, the same value as a failed lookup.
                default : return -1;
            }
        }
    }
}
