/*
 * Value node whose single integer output picks between two integer inputs based on a bool input.
 * Only the chosen branch's port is read, so the upstream graph feeding the other value is not
 * evaluated for that request.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConditionalNodes
{
    //this allows for one to specify different values based on a condition,
    //and for the end result to be selected without extra logic
    public class IntSelectorNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        { return "Selects an integer based on bool input."; }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName == nameof(output))
            {
                // The bool is read again on every request; no result is cached.
                bool input = GetPortBool(nameof(this.input), methodParams);
                if (input)
                {
                    // With input true and trueValue 4, the output is 4 and falseValue is never
                    // read.
                    return GetPortInteger(nameof(trueValue), methodParams);
                }
                else
                {
                    return GetPortInteger(nameof(falseValue), methodParams);
                }
            }
            // -1 is returned for any port other than output; requests for output never reach this
            // line.
            return -1;
        }

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortBool input = new PortBool();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortInteger trueValue = new PortInteger();

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortInteger falseValue = new PortInteger();

        [SerializeField]
        [Output(backingValue: ShowBackingValue.Never, connectionType = Node.ConnectionType.Multiple)]
        private PortInteger output = new PortInteger();
    }
}
