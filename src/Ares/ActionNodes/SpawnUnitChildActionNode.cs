/*
 * Spawns a unit of the given UnitData on the owner's board position, on the owner's team, facing
 * targetPosition. Unlike a searched spawn, this node makes no range, footprint or ground check. It
 * reads the owner's position, the angle and the team, then calls SpawnUnitHelper with the same
 * point as both origin and spawn position, and always continues through the exit port.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Navigation.WorldStateNavigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class SpawnUnitChildActionNode : ActionNodeBase
    {
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField] [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();

        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();
        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortUnitData unitData = new PortUnitData();
        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFixVec2 targetPosition = new PortFixVec2();

        public override string GetDescription() => "Spawns the UnitData within a range from the owner";

        public override ActionNodeBase Resolve(in ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if(methodParams.isPreview)
            {
                return GetExitNode();
            }

            // A non-preview resolve without a world state is logged and skipped, since the spawn
            // writes into that state.
            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle ownerEntityHandle = GetPortEntityHandle(nameof(SpawnUnitChildActionNode.ownerEntityHandle), methodParams);
            UnitData unitData = GetPortUnitData(nameof(SpawnUnitChildActionNode.unitData), methodParams);

            // The owner's position serves as both the spawn point and the origin passed below, so
            // the child appears on top of its owner.
            FixVec2 spawnPosition = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(ownerEntityHandle);

            FixVec2 targetPosition = GetPortFixVec2(nameof(SpawnUnitChildActionNode.targetPosition), methodParams);
            // The facing angle is CombatZoneAngle of the vector from the owner's position to
            // targetPosition.
            Fix spawnAngle = FixMath.CombatZoneAngle(targetPosition - spawnPosition);

            Team team = methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(ownerEntityHandle);

            // Position, angle and team are read before this check, but nothing is spawned without
            // a UnitData.
            if (unitData == null)
            {
                Log.Error(LogGroups.Gameplay,$"Invalid UnitData while resolving action {methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            // The returned handle is not kept, so later nodes cannot read the spawned unit from
            // this node.
            SpawnUnitHelper.SpawnUnitOrSwappedUnits(spawnPosition, spawnPosition, spawnAngle, team, unitData.Guid, true,
                                                    CombatEncounterEnemyScalingModel.GeneralEnemy, -1, -1,
                                                    isPooled:false, playEntranceVfx:false, isInGroup: false, playSfx: true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            return GetExitNode();
        }
    }
}
