/*
 * Routes graph execution down one of two control outputs, depending on a boolean input. Resolve
 * hands straight to GetExitNode, which reads the input port and picks the true or false exit. Each
 * exit helper returns the node at the far end of that port's first connection, or null when
 * nothing is connected.
 */
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.FlowNodes
{
    public class BoolFlowControlNode : ActionNodeBase
    {
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortControl enter = new();
        [SerializeField, Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)] PortBool input = new();
        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)] PortControl exitTrue = new();
        [SerializeField, Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)] PortControl exitFalse = new();

        public override string GetDescription()
        {
            return "Controls flow of graph based on boolean input.";
        }

        /// <summary>
        /// worldStateChanges is never touched here; the returned node is where the graph continues,
        /// and null means no continuation.
        /// </summary>
        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            return GetExitNode(methodParams);
        }

        protected override ActionNodeBase GetExitNode(ActionNodeMethodParameters methodParams)
        {
            if (GetPortBool("input", methodParams))
            {
                return GetTrueExitNode();
            }

            return GetFalseExitNode();
        }

        private ActionNodeBase GetTrueExitNode()
        {
            var port = GetPort("exitTrue");
            // Both exits use Override connections, so a port holds at most one link and index 0 is
            // that link; null also comes back when the linked node is not an ActionNodeBase.
            if (port != null && port.ConnectionCount > 0)
                return port.GetConnection(0).node as ActionNodeBase;
            return null;

        }

        private ActionNodeBase GetFalseExitNode()
        {
            var port = GetPort("exitFalse");
            if (port != null && port.ConnectionCount > 0)
                return port.GetConnection(0).node as ActionNodeBase;
            return null;
        }
    }
}
