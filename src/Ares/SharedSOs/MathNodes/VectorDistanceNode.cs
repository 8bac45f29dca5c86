/*
 * Computes the straight-line distance between two positions as a fixed-point value for the
 * distance output; other port names give zero.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.MathNodes
{
    public sealed class VectorDistanceNode : ActionNodeBase, IActionNodeFix
    {

        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFixVec2 startPosition = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortFixVec2 endPosition = new();
        [SerializeField, Output] PortFix distance = new();

        public override string GetDescription()
        {
            return "Get the distance between two positions.";
        }

        public Fix GetFix(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "distance") return Fix.Zero;

            var start = GetPortFixVec2("startPosition", methodParams);
            var end = GetPortFixVec2("endPosition", methodParams);
            // The result is the magnitude of the difference, so swapping the inputs gives the same
            // value: start (1, 2) and end (4, 6) differ by (3, 4), distance 5.
            Fix distance = (end - start).GetMagnitude();
            return distance;
        }
    }
}
