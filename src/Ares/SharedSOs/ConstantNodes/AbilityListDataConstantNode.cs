/*
 * Supplies a fixed AbilityListData, set in the inspector, to any number of connected inputs. No
 * port input or method parameter affects the result.
 */
using LansaLix;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConstantNodes
{
    [NodeTint("#0000A0")]
    public class AbilityListDataConstantNode : ActionNodeBase, IActionNodeAbilityListData
    {
        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Multiple)]
        private PortAbilityListData output = new PortAbilityListData();
        [SerializeField] private AbilityListData value;

        public override string GetDescription() => "An AbilityData Constant used for ActionGraphs.";

        /// <summary>
        /// Returns the serialized value for "output" and null for every other port name.
        /// </summary>
        public AbilityListData GetAbilityListData(string portName, ActionNodeMethodParameters methodParams) 
        {
            if (portName != "output")
                return null;

            return value;
        }
    }
}
