/*
 * Subtracts an integer amount of one resource type from a target unit when an action graph reaches
 * this node. Resolve skips the work in preview mode or without a world state. Otherwise it hands
 * the ports' values to UnitResourceDBHelper.SubtractResource, which changes the mutable resource
 * DB and records the change in worldStateChanges with the ActionNode context.
 */
using LansaLix.SharedDataLoader;
using XNode;
using UnityEngine;
using UnityEngine.Serialization;
using TrapHandle = LansaLix.Ares.EntityHandle;
using UnitHandle = LansaLix.Ares.EntityHandle;

namespace LansaLix.Ares.SharedSOs.ActionNodes {

[Node.NodeTint("#00A0A0")]
public sealed class SubtractResourceActionNode : ActionNodeBase {
    [SerializeField,Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)]
    PortControl enter = new PortControl();
    [SerializeField,Node.Output(Node.ShowBackingValue.Never,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)]
    PortControl exit = new PortControl();
    /// <summary>
    /// The amount is passed on as read from the port. This node does not check its sign or whether
    /// it is zero.
    /// </summary>
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortInteger amount = new PortInteger();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortResourceType resourceType = new PortResourceType();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortEntityHandle targetUnitHandle = new PortEntityHandle();

    public override string GetDescription() {
        return "Reduces resource by the specified amount";
    }

    public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
        if (methodParams.isPreview) {
            return GetExitNode();
        }

        if (methodParams.worldState == null) {
            Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
            return GetExitNode();
        }

        // The resource DB is taken from the mutable world state because it is changed. The combat
        // DB is only read, so its read-only view is used.
        UnitResourceDB unitResourceDB = methodParams.worldState.GetUnitResourceDB();
        UnitCombatDB.IReadonly unitCombatDBRo = methodParams.worldStateRo.GetUnitCombatDBRo();
        int amount = GetPortInteger("amount", methodParams);
        ResourceType resourceType = GetPortResourceType("resourceType", methodParams);
        EntityHandle targetUnitHandle = GetPortEntityHandle("targetUnitHandle", methodParams);

        // The boolean argument is true for every resource type except ManaPoints. For example,
        // ManaPoints passes false and any other type passes true.
        UnitResourceDBHelper.SubtractResource(unitResourceDB, unitCombatDBRo, targetUnitHandle, resourceType, amount, (resourceType != ResourceType.ManaPoints), GameplayChangeContext.ActionNode, worldStateChanges);

        return GetExitNode();
    }
}
}
