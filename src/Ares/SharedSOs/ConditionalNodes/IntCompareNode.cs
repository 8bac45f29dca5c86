/*
 * Conditional node that compares two integer inputs with the comparator chosen in the inspector,
 * with value1 on the left, and returns the comparison as its resolved condition.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;


namespace LansaLix.Ares.SharedSOs.ConditionalNodes
{
    [NodeTint("#0030A0")]
    public sealed class IntCompareNode : ConditionalNodeBase
    {
        public enum IntComparator
        {
            Equals,
            GreaterThan,
            LessThan,
            GreaterEqualTo,
            LessEqualTo
        }

        public override string GetDescription()
        { return "Compares equality of 2 Ints and proceeds output based on result."; }

        protected override bool GetResolvedCondition(ActionNodeMethodParameters methodParams)
        {
            // value1 is always the left operand: with GreaterThan, value1 7 and value2 3 gives 7 >
            // 3, which is true.
            int value1Value = GetPortInteger(nameof(value1), methodParams);
            int value2Value = GetPortInteger(nameof(value2), methodParams);

            switch (comparator)
            {
                case IntComparator.Equals:
                // Equals also serves as the fallback for any value outside the enum.
                default:
                    return value1Value == value2Value;
                case IntComparator.GreaterThan:
                    return value1Value > value2Value;
                case IntComparator.LessThan:
                    return value1Value < value2Value;
                case IntComparator.GreaterEqualTo:
                    return value1Value >= value2Value;
                case IntComparator.LessEqualTo:
                    return value1Value <= value2Value;
            }
        }

        /// <summary>
        /// As a serialized enum it starts at its first member, Equals, until it is changed in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private IntComparator comparator;

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortInteger value1 = new PortInteger();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)] 
        private PortInteger value2 = new PortInteger();
    }
}
