/*
 * Graph node that reports how much of a chosen currency a unit holds. The unit comes from its
 * input port and the amount from the inventory database.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitStatNodes
{
    [Node.NodeTint("#A000A0")]
    public sealed class GetUnitCurrencyNode : ActionNodeBase, IActionNodeInteger
    {
        /// <summary>
        /// The currency kind is set on the node asset rather than through a port, so a given node
        /// always asks for the same currency.
        /// </summary>
        [SerializeField]
        private CurrencyType currencyType;

        public override string GetDescription()
        {
            return "Get the requested currency for the unit.";
        }

        [SerializeField][Node.Input(connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle  unitEntityHandle = new();
        [SerializeField][Node.Output()]
        private PortInteger value = new();

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
                return -1;

            EntityHandle unitHandle = GetPortEntityHandle(nameof(unitEntityHandle), methodParams);

            // The amount is narrowed to int by an explicit cast. Ports other than "value" return
            // -1.
            return (int)methodParams.worldStateRo.GetInventoryDBRo().GetCurrencyAmount(unitHandle, currencyType);
        }
    }
}
