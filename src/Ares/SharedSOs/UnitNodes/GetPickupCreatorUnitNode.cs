/*
 * Resolves which unit created a pickup. The pickup handle comes in through an input port, and the
 * output looks it up in the pickup database from the world state. The input uses the Override
 * connection type, so a new link replaces the old one and only one source feeds it.
 */
using UnityEngine;
using XNode;
using LansaLix.Ares.SharedSOs.SetupNodes;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeWidth(250)]
    [Node.NodeTint("#A000A0")]
    public sealed class GetPickupCreatorUnitNode : ActionNodeBase,
        IActionNodeEntityHandle
    {
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)] private PortEntityHandle pickupHandle = new PortEntityHandle();
        [SerializeField][Node.Output] private PortEntityHandle creatorUnitHandle = new PortEntityHandle();

        public override string GetDescription()
        {
            return "Get the pickup's creator unit.";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            var pickupDB = methodParams.worldStateRo.GetPickupDBRo();
            switch (portName)
            {
                case "creatorUnitHandle":
                {
                    // Reads the handle from the pickupHandle input port each time the output is
                    // requested.
                    EntityHandle pickupEntityHandle = GetPortEntityHandle("pickupHandle", methodParams);
                    // A failed lookup logs a warning and returns EntityHandle.InvalidEntity,
                    // replacing whatever the out parameter held.
                    if (!pickupDB.TryGetCreatorUnitHandle(pickupEntityHandle, out EntityHandle creatorUnitHandle))
                    {
                        Log.Warning(LogGroups.Gameplay, $"Unable to get creator unit for pickup: {pickupEntityHandle}", LogOptions.None);
                        creatorUnitHandle = EntityHandle.InvalidEntity;
                    }
                    return creatorUnitHandle;
                }
                default : return EntityHandle.InvalidEntity;
            }
        }
    }
}
