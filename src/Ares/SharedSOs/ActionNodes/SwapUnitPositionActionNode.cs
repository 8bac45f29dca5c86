/*
 * Moves two units into each other's board positions as a node in an action graph. Resolve reads
 * the two entity ports and the AI intent flag, then takes one of three paths. If the first unit's
 * functional stat under the literal key is nonzero, only the second unit is moved onto it; else if
 * the second unit's stat is nonzero, only the first is moved. Otherwise both are written directly
 * into each other's spot, with collision turned off around the move. The one-sided paths go
 * through Teleport, which uses AIMoveHelper.Teleport, while the full swap uses ForceTeleport, and
 * every path ends at the exit node.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class SwapUnitPositionActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Swaps position of two units";
        }

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(ShowBackingValue.Never, ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortEntityHandle entityA = new PortEntityHandle();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortEntityHandle entityB = new PortEntityHandle();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortBool updateEnemyAIIntent = new PortBool();

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            // Preview runs change nothing and go straight to the exit port.
            if (methodParams.isPreview)    // no-op for now
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle entityBHandleA = GetPortEntityHandle(nameof(entityA), methodParams);
            EntityHandle entityBHandleB = GetPortEntityHandle(nameof(entityB), methodParams);
            bool bUpdateEnemyAIIntent = GetPortBool(nameof(updateEnemyAIIntent), methodParams);
            UnitCombatDB.IReadonly unitCombatDBReadonly = methodParams.worldStateRo.GetUnitCombatDBRo();
            WorldBoardDB worldBoardDB = methodParams.worldState.GetWorldBoardDB();

            // Nothing happens unless both units are known to the combat DB and neither is dead. If
            // either is missing or dead, the swap is skipped without a log and control still flows
            // to the exit.
            if (unitCombatDBReadonly.GetHasEntity(entityBHandleA) && !unitCombatDBReadonly.GetIsDead(entityBHandleA) && unitCombatDBReadonly.GetHasEntity(entityBHandleB) && !unitCombatDBReadonly.GetIsDead(entityBHandleB))
            {
                // The check order matters: when both units have a nonzero value for this stat,
                // only this first branch runs, so B moves onto A and A stays put. A's position is
                // read here, before anything has moved.
                if (unitCombatDBReadonly.GetFunctionalStat(entityBHandleA, "v1BI5AAy") != 0)
                {
                    Teleport(entityBHandleB, worldBoardDB.GetEntityPosition(entityBHandleA), bUpdateEnemyAIIntent, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    return GetExitNode();
                }

                if (unitCombatDBReadonly.GetFunctionalStat(entityBHandleB, "v1BI5AAy") != 0)
                {
                    Teleport(entityBHandleA, worldBoardDB.GetEntityPosition(entityBHandleB), bUpdateEnemyAIIntent, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    return GetExitNode();
                }

                // Each unit's Disabled collision flag is remembered before it is forced on. If
                // TryGetEntityCollisionFilterFlags fails, the unit is treated as not disabled, so
                // the restore below clears the flag.
                bool isEntityABlockedPhysically = methodParams.worldState.GetPhysics().TryGetEntityCollisionFilterFlags(entityBHandleA, out CollisionFilterFlags prevBlockingFlags) && prevBlockingFlags.HasFlag(CollisionFilterFlags.Disabled);
                bool isEntityBBlockedPhysically = methodParams.worldState.GetPhysics().TryGetEntityCollisionFilterFlags(entityBHandleB, out CollisionFilterFlags prevBlockingFlagsB) && prevBlockingFlagsB.HasFlag(CollisionFilterFlags.Disabled);

                // Collision is disabled on both units so that each can be written onto the spot
                // the other still occupies. The flags are put back at the end of this block.
                worldBoardDB.SetEntityCollisionFilterFlag(entityBHandleA, CollisionFilterFlags.Disabled, true);
                worldBoardDB.SetEntityCollisionFilterFlag(entityBHandleB, CollisionFilterFlags.Disabled, true);

                // Both positions are captured before either move, since after the first
                // ForceTeleport A already sits at B's old position.
                FixedPointy.FixVec2 fixPosA = worldBoardDB.GetEntityPosition(entityBHandleA);
                FixedPointy.FixVec2 fixPosB = worldBoardDB.GetEntityPosition(entityBHandleB);
                ForceTeleport(entityBHandleA, fixPosB, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                ForceTeleport(entityBHandleB, fixPosA, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

                // The intent shift is each unit's position after the swap minus its captured
                // start. With A at (1,2) and B at (4,2), A's intent shifts by (3,0) and B's by
                // (-3,0), if positions read back as written. Only units on the enemy team are
                // updated.
                if (bUpdateEnemyAIIntent)
                {
                    if (unitCombatDBReadonly.GetTeam(entityBHandleA) == Team.Enemy)
                    {
                        FixedPointy.FixVec2 newPos = worldBoardDB.GetEntityPosition(entityBHandleA);
                        AIActionIntentDBHelper.TranslateAIIntent(entityBHandleA, newPos - fixPosA, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }

                    if (unitCombatDBReadonly.GetTeam(entityBHandleB) == Team.Enemy)
                    {
                        FixedPointy.FixVec2 newPos = worldBoardDB.GetEntityPosition(entityBHandleB);
                        AIActionIntentDBHelper.TranslateAIIntent(entityBHandleB, newPos - fixPosB, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                    }
                }

                // Restores each unit's original Disabled flag, so a unit that was already
                // non-colliding stays that way after the swap.
                worldBoardDB.SetEntityCollisionFilterFlag(entityBHandleA, CollisionFilterFlags.Disabled, isEntityABlockedPhysically);
                worldBoardDB.SetEntityCollisionFilterFlag(entityBHandleB, CollisionFilterFlags.Disabled, isEntityBBlockedPhysically);
            }

            return GetExitNode();
        }

        /// <summary>
        /// Writes the new position straight into the board DB with no blocking check, records it as
        /// the unit's last in-combat position and increments its movement context. The teleport
        /// change is only queued when triggerWorldStateChange is true; the swap always passes true.
        /// </summary>
        private void ForceTeleport(EntityHandle teleportingUnitEntityHandle, FixedPointy.FixVec2 moveToPosition, bool triggerWorldStateChange, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetWorldBoardDB().SetEntityPosition(teleportingUnitEntityHandle, moveToPosition);
            worldState.GetUnitCombatDB().SetLastWorldPositionInCombat(teleportingUnitEntityHandle, moveToPosition);
            worldState.GetUnitCombatDB().IncrementMovementContext(teleportingUnitEntityHandle);

            if (triggerWorldStateChange)
            {
                worldStateChanges.Add(new WorldStateChangeTeleportUnit(teleportingUnitEntityHandle, moveToPosition));
            }
        }

        /// <summary>
        /// Moves one unit through AIMoveHelper.Teleport and, if asked, shifts an enemy unit's AI
        /// intent by how far it actually moved. The start position is read before the move. The
        /// existence, death and team checks come afterwards, so a unit that is gone or dead after
        /// the teleport gets no intent update.
        /// </summary>
        private void Teleport(EntityHandle teleportingUnitEntityHandle, FixedPointy.FixVec2 moveToPosition, bool updateAIIntentValue, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDBReadonly = worldState.GetUnitCombatDBRo();
            WorldBoardDB.IReadonly worldBoardDBReadonly = worldState.GetWorldBoardDBRo();

            FixedPointy.FixVec2 startPos = worldBoardDBReadonly.GetEntityPosition(teleportingUnitEntityHandle);
            AIMoveHelper.Teleport(teleportingUnitEntityHandle, moveToPosition, true, worldEngine, worldState, assetLibrary, worldStateChanges, null);

            if (updateAIIntentValue)
            {
                if (unitCombatDBReadonly.GetHasEntity(teleportingUnitEntityHandle) && !unitCombatDBReadonly.GetIsDead(teleportingUnitEntityHandle) && unitCombatDBReadonly.GetTeam(teleportingUnitEntityHandle) == Team.Enemy)
                {
                    // The delta is the position after the teleport minus the position before it,
                    // so the intent follows the actual movement of the unit.
                    FixedPointy.FixVec2 deltaPointy = worldBoardDBReadonly.GetEntityPosition(teleportingUnitEntityHandle) - startPos;
                    AIActionIntentDBHelper.TranslateAIIntent(teleportingUnitEntityHandle, deltaPointy, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
    }
}
