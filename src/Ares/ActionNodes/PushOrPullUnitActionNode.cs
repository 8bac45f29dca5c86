/*
 * Moves a target unit along the line joining it to a pusher unit. The direction comes from their
 * board positions. The port distance is clamped to their gap, and the target is sent that far away
 * from the pusher when pushUnit is true or toward it when false. Movement only happens while
 * GetFirstActiveCombatZone returns a valid zone and the target is alive with the named functional
 * stat at 0. The destination is kept inside the zone fence before AIMoveHelper.Teleport runs, and
 * the target's AI intent is then shifted by the distance it actually moved.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class PushOrPullUnitActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortControl enter = new PortControl();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortEntityHandle unitEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortBool pushUnit = new PortBool();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortFloat distance = new PortFloat();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        PortBool useBufferRadius = new PortBool();

        [Output(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        [SerializeField]
        PortControl exit = new PortControl();

        public override string GetDescription()
        {
            return "Pushes Or Pulls a Unit away from another unit";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
                return GetExitNode();

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            CombatZoneDB.IReadonly combatZoneDB = methodParams.worldStateRo.GetCombatZoneDBRo();
            WorldBoardDB.IReadonly worldBoardDB = methodParams.worldStateRo.GetWorldBoardDBRo();
            // Only the first active combat zone is considered; if the handle is invalid, the node
            // ends without moving anyone.
            EntityHandle combatZoneHandle = methodParams.worldState.GetCombatZoneDBRo().GetFirstActiveCombatZone();

            EntityHandle unitHandle = GetPortEntityHandle(nameof(unitEntityHandle), methodParams);
            EntityHandle targetHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            bool pushUnit = GetPortBool(nameof(this.pushUnit), methodParams);
            Fix distance = GetPortFloat(nameof(this.distance), methodParams);
            // bufferRadius stays null unless useBufferRadius is true, in which case the global
            // game data's PushOrPullActionNodeBufferRadius is handed to Teleport.
            Fix? bufferRadius = GetPortBool(nameof(useBufferRadius), methodParams) ? methodParams.assetLibrary.GetOrLoadGlobalGameData().PushOrPullActionNodeBufferRadius : null;

            FixVec2 pusherPosition = worldBoardDB.GetEntityPosition(unitHandle);
            FixVec2 pusheePosition = worldBoardDB.GetEntityPosition(targetHandle);

            // diff points from pusher to pushee, so adding it moves the target farther away and
            // subtracting it moves it closer.
            FixVec2 diff = pusheePosition - pusherPosition;
            Fix diffMag = diff.GetMagnitude();
            // The distance is clamped to the gap between the two units, so a pull stops at the
            // pusher instead of passing through. Example: a gap of 3 with distance 5 gives 3, and
            // with -5 gives -3.
            distance = FixMath.Clamp(distance, -diffMag, diffMag);

            // Example: pusher at (0,0), pushee at (4,0), distance 2 gives (6,0) for a push and
            // (2,0) for a pull; a negative distance swaps the two results.
            FixVec2 targetPosition = pusheePosition + diff.Normalize() * distance * (pushUnit ? 1 : -1);
            if (!combatZoneHandle.IsInvalid)
            {
                // A target with a nonzero value for this stat, or a dead target, ends the node
                // before any movement or intent change.
                if (methodParams.worldStateRo.GetUnitCombatDBRo().GetFunctionalStat(targetHandle, "v1BI5AAy") != 0
                    || methodParams.worldStateRo.GetUnitCombatDBRo().GetIsDead(targetHandle))
                {
                    return GetExitNode();
                }

                FixVec2 combatZonePosition = worldBoardDB.GetEntityPosition(combatZoneHandle);
                Fix combatZoneRadius = combatZoneDB.GetFenceRadius(combatZoneHandle);

                // A destination on or beyond the fence is placed on the same ray from the zone
                // centre, a tenth of a unit inside the radius. Example: centre (0,0), radius 5,
                // destination (8,0) gives (4.9,0).
                if ((targetPosition - combatZonePosition).GetMagnitude() >= combatZoneRadius)
                {
                    FixVec2 direction = (targetPosition - combatZonePosition).Normalize();
                    targetPosition = combatZonePosition + direction * (combatZoneRadius - Fix.Ratio(1, 10));
                }

                AIMoveHelper.Teleport(targetHandle, targetPosition, false, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, bufferRadius);
                // The position is read again after Teleport, so the intent is shifted by the real
                // displacement from pusheePosition rather than by the requested targetPosition.
                FixVec2 postMovementTargetPosition = worldBoardDB.GetEntityPosition(targetHandle);
                AIActionIntentDBHelper.TranslateAIIntent(targetHandle, postMovementTargetPosition - pusheePosition, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            return GetExitNode();
        }
    }
}
