/*
 * Conditional node that compares two RarityType inputs with the comparator chosen in the
 * inspector. Equality compares the enum values directly, while the ordering comparisons cast both
 * sides to byte, so order follows the enum's underlying numbers rather than the names.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConditionalNodes
{
    [NodeTint("#0030A0")]
    public sealed class RarityTypeCompareNode : ConditionalNodeBase
    {
        /// <summary>
        /// A separate type nested here that has the same members as IntCompareNode.IntComparator.
        /// </summary>
        public enum IntComparator
        {
            Equals,
            GreaterThan,
            LessThan,
            GreaterEqualTo,
            LessEqualTo
        }

        public override string GetDescription()
        { return "Compares equality of 2 RarityTypes and proceeds output based on result."; }

        protected override bool GetResolvedCondition(ActionNodeMethodParameters methodParams)
        {
            RarityType value1Value = GetPortRarityType(nameof(value1), methodParams);
            RarityType value2Value = GetPortRarityType(nameof(value2), methodParams);

            switch (comparator)
            {
                case IntComparator.Equals:
                // Any comparator value outside the enum falls back to equality.
                default:
                    return value1Value == value2Value;
                case IntComparator.GreaterThan:
                    // A member numbered 2 counts as greater than one numbered 1, whatever order
                    // the members are declared in.
                    return (byte)value1Value > (byte)value2Value;
                case IntComparator.LessThan:
                    return (byte)value1Value < (byte)value2Value;
                case IntComparator.GreaterEqualTo:
                    return (byte)value1Value >= (byte)value2Value;
                case IntComparator.LessEqualTo:
                    return (byte)value1Value <= (byte)value2Value;
            }
        }

        /// <summary>
        /// As a serialized enum it starts at Equals until it is changed in the inspector.
        /// </summary>
        [SerializeField]
        private IntComparator comparator;

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortRarityType value1 = new PortRarityType();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortRarityType value2 = new PortRarityType();
    }
}
