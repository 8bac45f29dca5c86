/*
 * Graph node that looks up which unit created the pickup on its pickupHandle input, using the
 * pickup database, on each query of its output port.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    [NodeWidth(250)]
    [NodeTint("#A000A0")]
    public sealed class GetPickupCreatorUnitNode : ActionNodeBase, IActionNodeEntityHandle
    {
        public override string GetDescription()
        {
            return "Get the pickup's creator unit.";
        }

        public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams)
        {
            // The database view is fetched before the port check, so it is read even for unknown
            // ports, which return the invalid handle.
            var pickupDB = methodParams.worldStateRo.GetPickupDBRo();
            if (portName != nameof(creatorUnitHandle))
            {
                return EntityHandle.InvalidEntity;
            }
            
            var pickupHandle = GetPortEntityHandle(nameof(pickupHandle), methodParams);
            // A failed lookup is logged, and the invalid handle is returned instead of whatever
            // the out value held.
            if (!pickupDB.TryGetCreatorUnitHandle(pickupHandle, out var result))
            {
                Log.Warning(LogGroups.Gameplay,$"Unable to get creator unit for pickup: {pickupHandle}");
                result = EntityHandle.InvalidEntity;
            }
            
            return result;
        }
            
        [Input(connectionType = ConnectionType.Override), SerializeField]
        PortEntityHandle pickupHandle = new PortEntityHandle();
        [Output] [SerializeField] PortEntityHandle creatorUnitHandle = new PortEntityHandle();
    }
}
