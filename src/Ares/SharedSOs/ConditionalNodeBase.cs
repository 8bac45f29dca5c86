/*
 * Base for boolean nodes. Each has one result output that accepts many connections, and GetBool
 * answers it by calling the subclass's GetResolvedCondition.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs
{
    public abstract class ConditionalNodeBase : ActionNodeBase, IActionNodeBool
    {
        [SerializeField]
        [Node.Output(connectionType = Node.ConnectionType.Multiple)]
        private PortBool result = new PortBool();

        protected abstract bool GetResolvedCondition(ActionNodeMethodParameters methodParams);

        public bool GetBool(string portName, ActionNodeMethodParameters methodParams)
        {
            // The name comes from the fieldName in TryGetActionNode. Any other port name yields
            // false without evaluating the condition.
            if (portName == "result")
            {
                return GetResolvedCondition(methodParams);
            }
            return false;
        }
    }
}
