/*
 * Spawns a unit from UnitData at a random point around a target position within the owner's combat
 * zone and turns it toward the closest unit of the opposing team. Resolve validates its inputs,
 * works out a collision radius and asks WorldEngineHelper for a spawn position. It passes a lambda
 * that makes each candidate from the world state's RNG. On success it picks the team and facing,
 * spawns through SpawnUnitHelper and stores the new handle in cachedEntityHandle. Downstream nodes
 * read that handle through GetEntityHandle on the spawnedEntityHandle port. On failure it only
 * logs a warning.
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
public sealed class SpawnUnitActionNode : ActionNodeBase, IActionNodeEntityHandle {
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortControl enter = new PortControl();
    [Node.Output(Node.ShowBackingValue.Never,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortControl exit = new PortControl();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortEntityHandle ownerEntityHandle = new PortEntityHandle();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortFixVec2 targetPosition = new PortFixVec2();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortFloat minSearchRange = new PortFloat();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortFloat maxSearchRange = new PortFloat();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortBool forcePosition = new PortBool();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortUnitData unitData = new PortUnitData();
    [Node.Input(Node.ShowBackingValue.Unconnected,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Override),SerializeField]
    PortTeam team = new PortTeam();
    [Node.Output(Node.ShowBackingValue.Never,Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, connectionType = Node.ConnectionType.Multiple),SerializeField]
    PortEntityHandle spawnedEntityHandle = new PortEntityHandle();

    /// <summary>
    /// Starts as InvalidEntity and is overwritten only by a successful spawn. After a failed
    /// Resolve, this node instance still reports the handle from its last successful spawn, or
    /// InvalidEntity if it has never spawned.
    /// </summary>
    EntityHandle cachedEntityHandle = EntityHandle.InvalidEntity;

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
        FixVec2 targetPosition = GetPortFixVec2("targetPosition", methodParams);
        Fix minSearchRange = GetPortFloat("minSearchRange", methodParams);
        Fix maxSearchRange = GetPortFloat("maxSearchRange", methodParams);
        UnitData unitData = GetPortUnitData("unitData", methodParams);
        bool forcePosition = GetPortBool("forcePosition", methodParams);
        Team forcedTeam = GetPortTeam("team", methodParams);

        var nav = methodParams.worldEngine.GetNavigationRo();

        // The range must satisfy 0 <= min <= max, as candidate distances below are min + r * (max
        // - min).
        if (maxSearchRange < minSearchRange || minSearchRange < Fix.Zero || maxSearchRange < Fix.Zero){
            Log.Error(LogGroups.Gameplay, "Invalid range defined in action " + methodParams.actionData.DebugName);
            return GetExitNode();
        }

        if (unitData == null)
        {
            Log.Error(LogGroups.Gameplay, "Invalid UnitData while resolving action " + methodParams.actionData.DebugName);
            return GetExitNode();
        }

        // The radius is the length of the 3D collision extents. For example, extents (1, 2, 2)
        // give a radius of 3.
        Fix unitSpawnCollisionRadius = unitData.GetCollisionData().Extents.ToFixVec3().GetMagnitude();
        bool ignoreCollidableLayer = unitData.GetCollisionData().Type != CollisionType.None;

        EntityHandle unitSpawnZone = methodParams.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ownerUnitHandle);
        if (WorldEngineHelper.TryToFindAUnitSpawnPosition(out FixVec2 chosenPosition, unitSpawnCollisionRadius, unitSpawnZone, 10, nav, methodParams.worldStateRo, methodParams.assetLibrary, (int tryIndex) =>
        {
            // Each candidate draws twice from the shared world RNG. With min 2, max 6 and a draw
            // of 0.25, the distance is 2 + 0.25 * 4 = 3 along a random direction from
            // targetPosition.
            FixVec2 dir = RNGExtensions.NextFixVec2(methodParams.worldState.GetRNG());
            Fix magnitude = minSearchRange + (RNGExtensions.NextFix(methodParams.worldState.GetRNG()) * (maxSearchRange - minSearchRange));
            return targetPosition + (dir * magnitude);
        }, true, ignoreCollidableLayer && !forcePosition, false, null)){

            // The reference position is the owner's board position if the owner is on the board.
            // Otherwise it is the chosen spawn point itself.
            FixVec2 referencePosition = chosenPosition;
            if (methodParams.worldStateRo.GetWorldBoardDBRo().GetHasEntity(ownerUnitHandle)) {
                referencePosition = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(ownerUnitHandle);
            }

            Team actorTeam = forcedTeam == Team.None ? methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(ownerUnitHandle) : forcedTeam;
            // Any team other than Friendly, including Enemy, gets Friendly as its opponent.
            // Friendly gets Enemy.
            Team enemyTeam = actorTeam == Team.Friendly ? Team.Enemy : Team.Friendly;
            // The closest opposing unit is searched from targetPosition with Fix.MaxInteger as the
            // range. The direction runs from the spawn point toward that unit.
            FixVec2 directionToTarget = (AIMoveHelper.GetClosestUnitPosition(ownerUnitHandle, enemyTeam, targetPosition, Fix.MaxInteger, methodParams.worldStateRo) - chosenPosition);
            // A zero direction gives forwardZ 0 instead of taking the angle of a zero vector.
            Fix forwardZ = directionToTarget == FixVec2.Zero ? Fix.Zero : FixMath.CombatZoneAngle(directionToTarget);
            cachedEntityHandle = SpawnUnitHelper.SpawnUnitOrSwappedUnits(referencePosition, chosenPosition, forwardZ, actorTeam,
                unitData.Guid, true, CombatEncounterEnemyScalingModel.GeneralEnemy, -1, -1, false, false, false, true,
                methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, true);
        }else{
            Log.Warning(LogGroups.Gameplay, "Failed to find a valid random spawn position for " + unitData.DebugName);
        }

        return GetExitNode();
    }

    /// <summary>
    /// Only the spawnedEntityHandle port name returns the cached handle. Every other name gets
    /// InvalidEntity, and methodParams is not read.
    /// </summary>
    public EntityHandle GetEntityHandle(string portName, ActionNodeMethodParameters methodParams) {
        if(portName != "spawnedEntityHandle") {
            return EntityHandle.InvalidEntity;
        }
        return cachedEntityHandle;
    }
}
}
