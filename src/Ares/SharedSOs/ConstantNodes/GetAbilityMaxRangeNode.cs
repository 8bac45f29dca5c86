/*
 * Reads the ability wired to its input port and outputs that ability's maximum range, taken from
 * the range in its target info.
 */
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using XNode;
using static XNode.Node;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConstantNodes
{
    [NodeTint("#00A0A0")]
    public class GetAbilityMaxRangeNode : ActionNodeBase, IActionNodeFix
    {
        [SerializeField, Input(backingValue: ShowBackingValue.Unconnected, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Override)] 
        private PortAbilityData abilityData = new PortAbilityData();

        [SerializeField, Output(backingValue: ShowBackingValue.Never, typeConstraint: TypeConstraint.Strict, connectionType = ConnectionType.Multiple)] 
        private PortFix output = new PortFix();

        public override string GetDescription() => "Returns the max range of an ability";

        /// <summary>
        /// Fix.Zero stands for both a wrong port name and a null ability. A connected graph
        /// therefore cannot tell either case apart from an ability whose max range really is zero.
        /// </summary>
        public Fix GetFix(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "output")
                return Fix.Zero;

            var ability = GetPortAbilityData("abilityData", methodParams);
            if (ability != null)
                return ability.GetTargetInfo().GetRangeRo().GetMaxRange();
            return Fix.Zero;
        }
    }
}
