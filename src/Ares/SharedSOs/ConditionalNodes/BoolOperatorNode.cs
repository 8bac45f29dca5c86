/*
 * Conditional node that combines two bool inputs with the AND or OR chosen in the inspector and
 * returns the result as its resolved condition.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConditionalNodes
{
    [NodeTint("#0030A0")]
    public sealed class BoolOperatorNode : ConditionalNodeBase
    {
        public enum BoolOperator
        {
            AND,
            OR
        }

        public override string GetDescription()
        { return "Returns the result of the bool operation between the 2 input bool values."; }

        protected override bool GetResolvedCondition(ActionNodeMethodParameters methodParams)
        {
            // Both ports are read before the switch, so the upstream nodes for value2 are
            // evaluated even when AND could settle on a false value1.
            bool value1 = GetPortBool(nameof(this.value1), methodParams);
            bool value2 = GetPortBool(nameof(this.value2), methodParams);

            switch (boolOperator)
            {
                case BoolOperator.AND:
                    return value1 && value2;
                case BoolOperator.OR:
                // Any value outside the enum also lands here and is treated as OR.
                default:
                    return value1 || value2;
            }
        }

        [SerializeField]
        private BoolOperator boolOperator;

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortBool value1 = new PortBool();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortBool value2 = new PortBool();
    }
}
