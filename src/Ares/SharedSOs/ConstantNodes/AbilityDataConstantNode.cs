/*
 * Exposes an AbilityData assigned in the inspector as a constant output for action graphs. It has
 * no inputs and reads nothing from methodParams.
 */
using LansaLix;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConstantNodes
{
    [NodeTint("#0000A0")]
    public class AbilityDataConstantNode : ActionNodeBase, IActionNodeAbilityData
    {
        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Multiple)]
        private PortAbilityData output = new PortAbilityData();
        [SerializeField] private AbilityData value;

        public override string GetDescription() => "An AbilityData Constant used for ActionGraphs.";

        /// <summary>
        /// Only the "output" port yields the stored value; any other port name gives null.
        /// </summary>
        public AbilityData GetAbilityData(string portName, ActionNodeMethodParameters methodParams) 
        {
            if (portName != "output")
                return null;

            return value;
        }
    }
}
