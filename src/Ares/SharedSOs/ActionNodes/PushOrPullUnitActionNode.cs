/*
 * Graph node that moves one unit along the line joining it to a reference unit, either farther
 * away or closer, by teleporting it through AIMoveHelper. The destination is computed from board
 * positions, limited by the current separation, then pulled back inside the first active combat
 * zone's fence. A move only happens while a combat zone is active and the moved unit passes a stat
 * check and is not dead; otherwise the node just exits. After the teleport, the moved unit's AI
 * intent is shifted by the same offset so its movement progress matches its new place.
 */
namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    using FixedPointy;
    using UnityEngine;
    using XNode;

    [Node.NodeTint("#00A0A0")]
    public sealed class PushOrPullUnitActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        /// <summary>
        /// Reference unit: its position only sets the direction of the push or pull, and it is
        /// never moved.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortEntityHandle unitEntityHandle = new PortEntityHandle();

        /// <summary>
        /// The unit that is actually teleported.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortEntityHandle targetEntityHandle = new PortEntityHandle();

        /// <summary>
        /// True moves the target away from the reference unit; false moves it toward the reference
        /// unit.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortBool pushUnit = new PortBool();

        /// <summary>
        /// Read as a Fix; a negative value reverses the direction chosen by pushUnit.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortFloat distance = new PortFloat();

        /// <summary>
        /// When true, the global PushOrPullActionNodeBufferRadius is passed as Teleport's final
        /// optional argument; when false that argument stays null.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortBool useBufferRadius = new PortBool();

        [SerializeField]
        [Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        //---------------------------------------------------------------------
        // BaseActionNode Overrides
        //---------------------------------------------------------------------
        public override string GetDescription()
        {
            return "Pushes Or Pulls a Unit away from another unit";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            CombatZoneDB.IReadonly combatZoneDBReadOnly = methodParams.worldStateRo.GetCombatZoneDBRo();
            WorldBoardDB.IReadonly worldBoardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();

            // An invalid handle here means no combat zone is active, and the whole move below is
            // skipped.
            EntityHandle currentCombatZoneHandle = methodParams.worldState.GetCombatZoneDBRo().GetFirstActiveCombatZone();
            EntityHandle unitEntityHandle = GetPortEntityHandle(nameof(this.unitEntityHandle), methodParams);
            EntityHandle targetEntityHandle = GetPortEntityHandle(nameof(this.targetEntityHandle), methodParams);
            bool pushUnit = GetPortBool(nameof(this.pushUnit), methodParams);
            Fix distance = GetPortFloat(nameof(this.distance), methodParams);

            Fix? movementSpeed = null;

            if (GetPortBool(nameof(this.useBufferRadius), methodParams))
            {
                movementSpeed = methodParams.assetLibrary.GetOrLoadGlobalGameData().PushOrPullActionNodeBufferRadius;
            }

            FixVec2 selfPos = worldBoardDBRo.GetEntityPosition(unitEntityHandle);
            FixVec2 targetPos = worldBoardDBRo.GetEntityPosition(targetEntityHandle);
            // Points from the reference unit to the target, so adding a positive multiple moves
            // the target away from the reference unit.
            FixVec2 direction = targetPos - selfPos;
            Fix magnitude = direction.GetMagnitude();

            // The distance is clamped to the current separation. Example: separation 3.5 and
            // distance 5 give 3.5; a distance of 0.8 stays 0.8.
            distance = FixMath.Clamp(distance, -magnitude, magnitude);

            // Example: reference at (0,0), target at (4,0), distance 2 gives (6,0) as a push and
            // (2,0) as a pull; a pull of 5 is clamped to 4 and lands on (0,0), so a pull never
            // carries the target past the reference unit.
            FixVec2 teleportLocation = targetPos + (direction.Normalize() * distance * (pushUnit ? 1 : -1));

            if (!currentCombatZoneHandle.IsInvalid)
            {
                // The target is left in place when this functional stat is non-zero or the target
                // is dead; the check only runs while a combat zone is active.
                if (methodParams.worldStateRo.GetUnitCombatDBRo().GetFunctionalStat(targetEntityHandle, "v1BI5AAy") != 0 || methodParams.worldStateRo.GetUnitCombatDBRo().GetIsDead(targetEntityHandle))
                {
                    return GetExitNode();
                }

                FixVec2 currentCombatZoneCenterPos = worldBoardDBRo.GetEntityPosition(currentCombatZoneHandle);
                Fix currentCombatZoneFenceRadius = combatZoneDBReadOnly.GetFenceRadius(currentCombatZoneHandle);

                // clamp unit to combat zone radius
                if ((teleportLocation - currentCombatZoneCenterPos).GetMagnitude() >= currentCombatZoneFenceRadius)
                {
                    // teleport back towards the edge of the combat zone fence
                    FixVec2 directionToZoneCenter = (teleportLocation - currentCombatZoneCenterPos).Normalize();
                    // Keeps the same bearing from the zone centre but sits 0.1 inside the fence.
                    // Example: centre (0,0), radius 10, destination (12,0) becomes (9.9,0); a
                    // destination exactly on the fence is moved in as well.
                    teleportLocation = currentCombatZoneCenterPos + (directionToZoneCenter * (currentCombatZoneFenceRadius - Fix.Ratio(1, 10))); // somewhere near the fence
                }

                // The path to the destination is not checked, so the push is not cut short on the way.
                AIMoveHelper.Teleport(targetEntityHandle, teleportLocation, checkPath: false, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges, movementSpeed);

                // translate the ai intent to update the movement progress as well
                FixVec2 newPos = worldBoardDBRo.GetEntityPosition(targetEntityHandle);
                // The offset is the position read after Teleport minus the target's position
                // before the move, so the intent shifts by however far the board now places the
                // target.
                AIActionIntentDBHelper.TranslateAIIntent(targetEntityHandle, (newPos - targetPos), methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            // Every path ends here or at an earlier exit return, so control always continues
            // through the exit port.
            return GetExitNode();
        }
    }
}
