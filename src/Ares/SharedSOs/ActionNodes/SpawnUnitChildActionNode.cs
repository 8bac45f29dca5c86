/*
 * Spawns a unit from UnitData at its owner's exact board position, on the owner's team, facing
 * from the owner toward the target position. No search or range input is involved: the parent
 * position is both the reference position and the spawn position. Resolve returns the exit node
 * without spawning in preview mode, without a world state or when no UnitData is found, and the
 * spawned handle is not exposed.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using FixedPointy;
using XNode;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using TrapHandle = LansaLix.Ares.EntityHandle;
using UnitHandle = LansaLix.Ares.EntityHandle;

namespace LansaLix.Ares.SharedSOs.ActionNodes {
[Node.NodeTint("#00A0A0")]
public sealed class SpawnUnitChildActionNode : ActionNodeBase {
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortControl enter = new PortControl();
    [Node.Output(Node.ShowBackingValue.Never,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortControl exit = new PortControl();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortEntityHandle ownerEntityHandle = new PortEntityHandle();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortUnitData unitData = new PortUnitData();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortFixVec2 targetPosition = new PortFixVec2();

    public override string GetDescription() {
        return "Spawns the UnitData within a range from the owner";
    }

    public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
        if (methodParams.isPreview) {
            return GetExitNode();
        }

        if (methodParams.worldState == null) {
            Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
            return GetExitNode();
        }

        EntityHandle ownerUnitHandle = GetPortEntityHandle("ownerEntityHandle", methodParams);
        UnitData unitData = GetPortUnitData("unitData", methodParams);

        // Position, facing and team are read before the UnitData null check, so these reads still
        // happen when the node then exits without spawning.
        FixVec2 parentPosition = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(ownerUnitHandle);
        FixVec2 directionToTarget = GetPortFixVec2("targetPosition", methodParams) - parentPosition;
        // The facing is the combat zone angle of the vector from the parent to the target. For
        // example, a parent at (0,0) and a target at (3,4) use the vector (3,4).
        Fix forwardZ = FixMath.CombatZoneAngle(directionToTarget);

        // The team always comes from the owner, because this node has no team override port.
        Team actorTeam = methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(ownerUnitHandle);

        if (unitData == null)
        {
            Log.Error(LogGroups.Gameplay, "Invalid UnitData while resolving action " + methodParams.actionData.DebugName);
            return GetExitNode();
        }

        // The handle returned by the spawn is discarded, so later nodes cannot refer to the child
        // unit through this node.
        SpawnUnitHelper.SpawnUnitOrSwappedUnits(parentPosition, parentPosition, forwardZ, actorTeam, unitData.Guid, true,
            CombatEncounterEnemyScalingModel.GeneralEnemy, -1, -1, false, false, false, true,
            methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, true);

        return GetExitNode();
    }
}
}
