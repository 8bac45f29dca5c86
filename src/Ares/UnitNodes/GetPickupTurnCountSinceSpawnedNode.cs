/*
 * Graph node that reports how many turns have passed since the pickup on its pickupHandle input
 * was spawned, read from the pickup database. It returns -1 for an unknown port, an invalid or
 * unrecorded pickup, or a failed lookup, and logs a warning with the action's debug name in the
 * last two cases.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    [NodeTint("#A000A0")][NodeWidth(250)]
    public sealed class GetPickupTurnCountSinceSpawnedNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Get the pickup's turn count since it was spawned.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            var pickupDB = methodParams.worldStateRo.GetPickupDBRo();
            if (portName != nameof(turnCountSinceSpawned))
            {
                return -1;
            }
            
            var pickupHandle = GetPortEntityHandle(nameof(pickupHandle), methodParams);
            // The existence check comes first so that a missing record gets its own warning,
            // separate from a lookup that fails on a known pickup.
            if (pickupHandle.IsInvalid || !pickupDB.GetHasEntity(pickupHandle))
            {
                Log.Warning(LogGroups.Gameplay,$"Unable to get turn count since spawned for pickup: {pickupHandle} in action {methodParams.actionData.DebugName}. PickupDb has no record");
                return -1;
            }
            
            if (!pickupDB.TryGetTurnCountSinceSpawned(pickupHandle, out var turnCount))
            {
                Log.Warning(LogGroups.Gameplay,$"Unable to get turn count since spawned for pickup: {pickupHandle} in action {methodParams.actionData.DebugName}");
                return -1;
            }
            
            return turnCount;
        }
            
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle pickupHandle = new PortEntityHandle();
        [Output][SerializeField] private PortInteger turnCountSinceSpawned = new PortInteger();
    }
}
