/*
 * Reports how many turns have passed since a pickup spawned. It takes the pickup handle from an
 * Override input port and reads the count from the pickup database in the world state. Every
 * failure returns -1 with a warning naming the action, so -1 is the value callers must check for.
 */
using UnityEngine;
using XNode;
using LansaLix.Ares.SharedSOs.SetupNodes;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeTint("#A000A0")]
    [Node.NodeWidth(250)]
    public sealed class GetPickupTurnCountSinceSpawnedNode : ActionNodeBase,
        IActionNodeInteger
    {
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)] private PortEntityHandle pickupHandle = new PortEntityHandle();
        [SerializeField][Node.Output] private PortInteger turnCountSinceSpawned = new PortInteger();

        public override string GetDescription()
        {
            return "Get the pickup's turn count since it was spawned.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            var pickupDB = methodParams.worldStateRo.GetPickupDBRo();
            switch (portName)
            {
                case "turnCountSinceSpawned":
                {
                    EntityHandle pickupEntityHandle = GetPortEntityHandle("pickupHandle", methodParams);
                    // Checking the handle and the database record first gives a missing pickup its
                    // own warning, separate from a failed count lookup below.
                    if (pickupEntityHandle.IsInvalid || !pickupDB.GetHasEntity(pickupEntityHandle))
                    {
                        Log.Warning(
                            LogGroups.Gameplay,
                            $"Unable to get turn count since spawned for pickup: {pickupEntityHandle} in action {methodParams.actionData.DebugName}. PickupDb has no record",
                            LogOptions.None);
                        return -1;
                    }
                    // A pickup that has a record but no count still returns -1, with a warning
                    // that lacks the no-record note.
                    if (!pickupDB.TryGetTurnCountSinceSpawned(pickupEntityHandle, out int turnCountSinceSpawned))
                    {
                        Log.Warning(
                            LogGroups.Gameplay,
                            $"Unable to get turn count since spawned for pickup: {pickupEntityHandle} in action {methodParams.actionData.DebugName}",
                            LogOptions.None);
                        return -1;
                    }
                    
                    return turnCountSinceSpawned;
                }
                // Unknown port names also return -1.
                default : return -1;
            }
        }
    }
}
