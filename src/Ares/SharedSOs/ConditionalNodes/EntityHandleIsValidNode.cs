/*
 * Conditional node whose condition is true when the entity handle on its input port is valid, so a
 * graph can branch on results such as the EntityHandle.InvalidEntity that GetCurrentCombatZoneNode
 * returns.
 */
using XNode;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ConditionalNodes
{
    [NodeTint("#0030A0")]
    public sealed class EntityHandleIsValidNode : ConditionalNodeBase
    {
        public override string GetDescription()
        { return "Returns whether entity handle is valid"; }

        protected override bool GetResolvedCondition(ActionNodeMethodParameters methodParams)
        {
            EntityHandle handle = GetPortEntityHandle(nameof(entityHandle), methodParams);
            // This node consults no database itself; the answer rests entirely on the handle's
            // IsValid.
            return handle.IsValid;
        }

        [SerializeField]
        [Input(backingValue: ShowBackingValue.Unconnected, connectionType = Node.ConnectionType.Override)]
        private PortEntityHandle entityHandle = new PortEntityHandle();
    }
}
