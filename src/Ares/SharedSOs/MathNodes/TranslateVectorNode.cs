/*
 * Offsets a position along a direction by a distance, for graphs reading the output port. The
 * direction's length is ignored because it is normalized first, so only its heading matters.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.MathNodes
{
    public sealed class TranslateVectorNode : ActionNodeBase, IActionNodeFixVec2
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFixVec2 vector = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFixVec2 direction = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFix distance = new();
        [SerializeField, Output] PortFixVec2 output = new();

        public override string GetDescription()
        {
            return "returns a vector translated along direction by distance";
        }

        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "output") return FixVec2.Zero;

            var inputVector = GetPortFixVec2("vector", methodParams);
            var inputDirection = GetPortFixVec2("direction", methodParams);
            var inputDistance = GetPortFix("distance", methodParams);

            // Normalizing keeps only the heading: vector (1, 1), direction (3, 4) and distance 5
            // give (1, 1) + (0.6, 0.8) × 5 = (4, 5).
            inputDirection = inputDirection.Normalize();
            // A direction that is zero after normalizing, or a zero distance, returns the input
            // vector unchanged.
            if (inputDirection == FixVec2.Zero || inputDistance == Fix.Zero)
                return inputVector;
            return inputVector + (inputDirection * inputDistance);
        }
    }
}
