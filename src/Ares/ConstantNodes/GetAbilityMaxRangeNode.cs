/*
 * Exposes an ability's maximum targeting range as a fixed-point output port. GetFix reads the
 * AbilityData input and returns the max range from its target info. It returns Fix.Zero for any
 * other port name or when no ability is supplied.
 */
using LansaLix.Ares.SharedSOs;
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ConstantNodes
{
    [Node.NodeTint("#00A0A0")]
    public class GetAbilityMaxRangeNode : ActionNodeBase, IActionNodeFix
    {
        public override string GetDescription()
        {
            return "Returns the max range of an ability";
        }
        public Fix GetFix(string portName, ActionNodeMethodParameters methodParams)
        {
            // only support 1 output port
            if (portName != nameof(output))
            {
                return Fix.Zero;
            }

            AbilityData abilityData = GetPortAbilityData(nameof(abilityData), methodParams);

            // A missing ability and a real maximum range of zero both give Fix.Zero, so callers
            // cannot tell them apart from the value alone.
            if (abilityData != null)
            {
                return abilityData.GetTargetInfo().GetRangeRo().GetMaxRange();
            }

            return Fix.Zero;
        }

        [SerializeField] [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)]
        private PortAbilityData abilityData = new PortAbilityData();

        /// <summary>
        /// Multiple connections let several nodes read the same range.
        /// </summary>
        [Node.Output(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Multiple)] [SerializeField]
        private PortFix output = new PortFix();
    }
}
