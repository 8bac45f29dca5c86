/*
 * Graph node that returns how many of a resource type a unit holds. Both the unit and the resource
 * type come from input ports, and the count is read from the unit resource database.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitResourceNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField]
        private CurrencyType currencyType;

        public override string GetDescription()
        {
            return "Get the requested ResourceType amount for the unit.";
        }

        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle unitEntityHandle = new();
        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortResourceType resourceType = new();
        [SerializeField][Node.Output()]
        private PortInteger value = new();

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;
            
            // The resource type comes from a port, so it can vary per evaluation. Ports other than
            // "value" return -1.
            ResourceType resourceType = GetPortResourceType(nameof(this.resourceType), methodParams);
            EntityHandle unitHandle = GetPortEntityHandle(nameof(unitEntityHandle), methodParams);

            // The count is returned as the database reports it, with no clamping.
            return methodParams.worldStateRo.GetUnitResourceDBRo().GetResourceCount(unitHandle, resourceType);
        }
    }
}
