/*
 * Returns a random integer from an inclusive range whose two bounds may be given in either order.
 * It draws from the world state's RNG, or returns the lower bound when evaluated in a preview
 * graph with no world state.
 */
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.MathNodes
{
    public sealed class RandomizationNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortInteger in1 = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortInteger in2 = new();
        [SerializeField, Output] PortInteger output = new();

        public override string GetDescription()
        {
            return "Randomly returns an integer between the min and max provided.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "output") return 0;

            var min = GetPortInteger("in1", methodParams);
            var max = GetPortInteger("in2", methodParams);

            // The inputs may arrive reversed: in1 7 and in2 3 still give the range 3 to 7, so the
            // call below becomes Range(3, 8).
            var actualMin = Math.Min(min, max);
            var actualMax = Math.Max(min, max);

            if (methodParams.worldState == null)
            {
                // Means this is a preview graph so return min as placeholder. Preview only.
                return actualMin;
            }

            // Unfortunate +1 because Range() max is exclusive.
            return methodParams.worldState.GetRNG().Range(actualMin, actualMax + 1);
        }
    }
}
