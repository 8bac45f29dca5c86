/*
 * Spawns one unit at a random point around a target position and exposes the new unit's handle on
 * an output port. Resolve reads the input ports and rejects a bad range or a missing UnitData. It
 * then hands a position generator to WorldEngineHelper.TryToFindAUnitSpawnPosition, which is
 * allowed 10 tries. On success it picks the team and a facing toward the nearest opposing unit,
 * spawns through SpawnUnitHelper and stores the handle in cachedEntityHandle, which
 * GetEntityHandle returns to nodes wired to spawnedEntityHandle. Every path returns the exit node,
 * so a failed spawn never stops the graph.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Combat;
using LansaLix.Ares.Navigation.WorldStateNavigation;
using LansaLix.Ares.Navigation.WorldStateNavigation.Graph;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using System;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class SpawnUnitActionNode : ActionNodeBase, IActionNodeEntityHandle
    {
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField] [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();

        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle ownerEntityHandle = new PortEntityHandle();

        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFixVec2 targetPosition = new PortFixVec2();
        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFloat minSearchRange = new PortFloat();
        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortFloat maxSearchRange = new PortFloat();
        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortBool forcePosition = new PortBool();

        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortUnitData unitData = new PortUnitData();

        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortTeam team = new PortTeam();
        [SerializeField][Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Multiple)] private PortEntityHandle spawnedEntityHandle = new PortEntityHandle();

        /// <summary>
        /// Holds the handle of the last unit this node spawned. It is overwritten only when a spawn
        /// succeeds, so a failed attempt leaves the previous value in place.
        /// </summary>
        private EntityHandle cachedEntityHandle = EntityHandle.InvalidEntity;

        public override string GetDescription() => "Spawns the UnitData within a range from the owner";

        public override ActionNodeBase Resolve(in ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs return before any port is read or any RNG value is drawn, so a preview
            // spawns nothing.
            if(methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle ownerEntityHandle = GetPortEntityHandle(nameof(SpawnUnitActionNode.ownerEntityHandle), methodParams);
            FixVec2 targetPosition = GetPortFixVec2(nameof(SpawnUnitActionNode.targetPosition), methodParams);
            Fix minSearchRange = GetPortFloat(nameof(SpawnUnitActionNode.minSearchRange), methodParams);
            Fix maxSearchRange = GetPortFloat(nameof(SpawnUnitActionNode.maxSearchRange), methodParams);

            UnitData unitData = GetPortUnitData(nameof(SpawnUnitActionNode.unitData), methodParams);
            bool forcePosition = GetPortBool(nameof(SpawnUnitActionNode.forcePosition), methodParams);

            Team targetTeam = GetPortTeam(nameof(SpawnUnitActionNode.team), methodParams);

            Navigation.WorldStateNavigation.IReadonly navigationRo = methodParams.worldEngine.GetNavigationRo();

            // Rejects a reversed or negative range, such as min 3 with max 2, or min -1. Equal
            // bounds such as 2 and 2 pass and give a fixed distance factor.
            if(maxSearchRange < minSearchRange || minSearchRange < Fix.Zero || maxSearchRange < Fix.Zero)
            {
                Log.Error(LogGroups.Gameplay,$"Invalid range defined in action {methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            if(unitData == null)
            {
                Log.Error(LogGroups.Gameplay,$"Invalid UnitData while resolving action {methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            // The footprint radius is the length of the collision extents vector, so extents (1,
            // 1, 0) give a radius of about 1.41. A collider type of None means the unit does not
            // ask for ground under it.
            Fix radius = unitData.GetCollisionData().Extents.ToFixVec3().GetMagnitude();
            bool needsGround = unitData.GetCollisionData().Type != ColliderType.None;

            //Pick the combat zone
            EntityHandle combatZoneHandle = methodParams.worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(ownerEntityHandle);
            // The search is given 10 tries. forcePosition turns off only the needsGround check;
            // needsClearFootprint stays true either way.
            if (WorldEngineHelper.TryToFindAUnitSpawnPosition(
                out FixVec2 spawnPosition,
                radius,
                combatZoneHandle,
                maxTries: 10,
                navigationRo,
                methodParams.worldStateRo,
                methodParams.assetLibrary,
                (tryIndex) =>
                {
                    // Each candidate is targetPosition plus a random vector scaled by min + r *
                    // (max - min), where r comes from NextFix. With min 2, max 5 and r = 0.5 the
                    // scale is 3.5. Both draws advance the world state's RNG on every try.
                    return targetPosition + (RNGExtensions.NextFixVec2(methodParams.worldState.GetRNG()) * (minSearchRange + (RNGExtensions.NextFix(methodParams.worldState.GetRNG()) * (maxSearchRange - minSearchRange))));
                },
                needsClearFootprint:true,
                needsGround: needsGround && !forcePosition,
                includeBlockingPathEntities:false,
                filterIds: null))
            {

                // The origin passed to the spawner defaults to the spawn point. It becomes the
                // owner's board position only when the owner is on the world board.
                FixVec2 originPosition = spawnPosition;
                if (methodParams.worldStateRo.GetWorldBoardDBRo().GetHasEntity(ownerEntityHandle))
                {
                    originPosition = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(ownerEntityHandle);
                }

                // Team.None on the team port means the unit takes the owner's team. Any spawn team
                // other than Friendly treats Friendly as the opposing side.
                Team spawnTeam = targetTeam == Team.None ? methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(ownerEntityHandle) : targetTeam;
                Team oppositeTeam = (spawnTeam == Team.Friendly ? Team.Enemy : Team.Friendly);

                // Looks for the nearest opposing unit around targetPosition, using Fix.MaxInteger
                // as the range, then takes the direction from the chosen spawn point. A zero
                // vector falls back to angle 0 instead of going to CombatZoneAngle.
                FixVec2 directionToClosestEnemy = AIMoveHelper.GetClosestUnitPosition(ownerEntityHandle, oppositeTeam, targetPosition, Fix.MaxInteger, methodParams.worldStateRo) - spawnPosition;
                Fix facingAngle = directionToClosestEnemy == FixVec2.Zero ? 0 :  FixMath.CombatZoneAngle(directionToClosestEnemy);

                // The returned handle is cached so that GetEntityHandle can serve it on the
                // spawnedEntityHandle port after this resolve.
                cachedEntityHandle = SpawnUnitHelper.SpawnUnitOrSwappedUnits(originPosition, spawnPosition, facingAngle, spawnTeam, unitData.Guid, true,
                                                CombatEncounterEnemyScalingModel.GeneralEnemy, -1, -1,
                                                isPooled: false, playEntranceVfx: false, isInGroup: false, playSfx: true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            } else
            {
                // Failure is only logged; the node still continues through its exit port.
                Log.Warning(LogGroups.Gameplay, $"Failed to find a valid random spawn position for {unitData.DebugName}");
            }

            return GetExitNode();
        }

        /// <summary>
        /// Answers handle queries from connected nodes. Only spawnedEntityHandle yields the cached
        /// handle; any other port name gets InvalidEntity.
        /// </summary>
        public EntityHandle GetEntityHandle(string portName, in ActionNodeMethodParameters methodParams) => portName switch
        {
            nameof(SpawnUnitActionNode.spawnedEntityHandle) => this.cachedEntityHandle,

            _ => EntityHandle.InvalidEntity,
        };
    }
}
