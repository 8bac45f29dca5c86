using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.SetupNodes
{
    /// <summary>
    /// One per graph: where resolving an action graph starts. It does nothing itself and hands on
    /// to the node wired to its exit.
    /// </summary>
    [Node.DisallowMultipleNodes]
    [Node.NodeTint("#A0A000")]
    public sealed class ActionNodeEntry : ActionNodeBase
    {
        /// <summary>
        /// Generic action output, see ActionNodeBase for usage
        /// </summary>
        [SerializeField]
        [Node.Output(Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)]
        PortControl exit = new PortControl();

        public override string GetDescription()
        {
            return "Entry point of the graph: resolving the graph starts here and continues with the node connected to exit";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            return GetExitNode(methodParams);
        }
    }
}
