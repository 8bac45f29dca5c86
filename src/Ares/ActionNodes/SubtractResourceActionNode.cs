/*
 * Subtracts an integer amount of one resource type from a target unit when the node resolves.
 * Resolve skips previews and a null world state. It then reads the amount, resource type and
 * target handle from the ports and passes them, with the read-only combat database, to
 * UnitResourceDBHelper.SubtractResource, tagging the change with the ActionNode context.
 */
using LansaLix.Ares;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class SubtractResourceActionNode : ActionNodeBase
    {
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField] [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();

        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortInteger amount = new PortInteger();
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortResourceType resourceType = new PortResourceType();
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle targetUnitHandle = new PortEntityHandle();

        public override string GetDescription() => "Reduces resource by the specified amount";

        public override ActionNodeBase Resolve(in ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview mode leaves resources untouched and reads no ports.
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            // Without a world state there is no resource database to write to, so the node only
            // logs and moves on.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            UnitResourceDB unitResourceDB = methodParams.worldState.GetUnitResourceDB();
            UnitCombatDB.IReadonly unitCombatDBRo = methodParams.worldStateRo.GetUnitCombatDBRo();

            int amount = GetPortInteger(nameof(SubtractResourceActionNode.amount), methodParams);
            ResourceType resourceType = GetPortResourceType(nameof(SubtractResourceActionNode.resourceType), methodParams);
            EntityHandle targetUnitHandle = GetPortEntityHandle(nameof(SubtractResourceActionNode.targetUnitHandle), methodParams);

            // The amount and target are passed through without checks here.
            // shouldSubtractUnusableResource is true for every resource type except ManaPoints, so
            // mana is the only resource subtracted with that flag off.
            UnitResourceDBHelper.SubtractResource(unitResourceDB, unitCombatDBRo, targetUnitHandle, resourceType, amount, shouldSubtractUnusableResource: resourceType != ResourceType.ManaPoints, GameplayChangeContext.ActionNode, worldStateChanges);

            return GetExitNode();
        }
    }
}
