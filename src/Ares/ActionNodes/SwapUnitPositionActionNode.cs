/*
 * Exchanges the board positions of two living units, falling back to a one-way teleport when
 * either unit is untargetable. Resolve exits if either handle has no combat entry or is dead. If A
 * is untargetable, B is moved onto A through Teleport, which uses AIMoveHelper.Teleport;
 * otherwise, if B is untargetable, A moves onto B. In the normal case both footprints are
 * disabled, both positions are captured, ForceTeleport writes each unit onto the other's spot,
 * Enemy AI intents are shifted by the distance moved, and the earlier collision flags are put
 * back. Every path returns the exit node.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Combat;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class SwapUnitPositionActionNode : ActionNodeBase
    {
        [SerializeField] [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [SerializeField] [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortControl exit = new PortControl();

        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle entityA = new PortEntityHandle();
        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortEntityHandle entityB = new PortEntityHandle();

        /// <summary>
        /// When set, Enemy-team units have their AI intent translated by the distance they actually
        /// moved.
        /// </summary>
        [SerializeField][Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = ConnectionType.Override)] private PortBool updateEnemyAIIntent = new PortBool();

        public override string GetDescription() => "Swaps position of two units";

        public override ActionNodeBase Resolve(in ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if(methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle entityAHandle = GetPortEntityHandle(nameof(SwapUnitPositionActionNode.entityA), methodParams);
            EntityHandle entityBHandle = GetPortEntityHandle(nameof(SwapUnitPositionActionNode.entityB), methodParams);
            bool updateEnemyAIIntent = GetPortBool(nameof(SwapUnitPositionActionNode.updateEnemyAIIntent), methodParams);

            UnitCombatDB.IReadonly unitCombatRo = methodParams.worldStateRo.GetUnitCombatDBRo();
            WorldBoardDB worldBoardDB = methodParams.worldState.GetWorldBoardDB();

            // Nothing happens unless both units have a combat entry and neither is dead.
            if(!unitCombatRo.GetHasEntity(entityAHandle) ||
                unitCombatRo.GetIsDead(entityAHandle) ||
                !unitCombatRo.GetHasEntity(entityBHandle) ||
                unitCombatRo.GetIsDead(entityBHandle))
            {
                return GetExitNode();
            }

            bool aUntargetable = unitCombatRo.GetFunctionalStat(entityAHandle, StatType.Untargetable) != 0;
            bool bUntargetable = unitCombatRo.GetFunctionalStat(entityBHandle, StatType.Untargetable) != 0;
            // A is checked first, so when both are untargetable B is moved onto A's position and A
            // stays put.
            if (aUntargetable)
            {
                Teleport(entityBHandle, worldBoardDB.GetEntityPosition(entityAHandle), updateEnemyAIIntent, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                return GetExitNode();
            }
            else if (bUntargetable)
            {
                Teleport(entityAHandle, worldBoardDB.GetEntityPosition(entityBHandle), updateEnemyAIIntent, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                return GetExitNode();
            }

            //We need to disable footprint collision on entity A and B, because otherwise the swap could be blocked because the other entity is still blocking its position
            CollisionFilterFlags entityAPreviousCollisionFilterFlags;
            // Records whether collision was already disabled before the swap. If the physics
            // lookup fails this reads as false, so the restore step leaves Disabled cleared.
            bool entityAPreviousCollisionDisabled = methodParams.worldState.GetPhysics().TryGetEntityCollisionFilterFlags(entityAHandle, out entityAPreviousCollisionFilterFlags) && entityAPreviousCollisionFilterFlags.HasFlag(CollisionFilterFlags.Disabled);

            CollisionFilterFlags entityBPreviousCollisionFilterFlags;
            bool entityBPreviousCollisionDisabled = methodParams.worldState.GetPhysics().TryGetEntityCollisionFilterFlags(entityBHandle, out entityBPreviousCollisionFilterFlags) && entityBPreviousCollisionFilterFlags.HasFlag(CollisionFilterFlags.Disabled);

            worldBoardDB.SetEntityCollisionFilterFlag(entityAHandle, CollisionFilterFlags.Disabled, true);
            worldBoardDB.SetEntityCollisionFilterFlag(entityBHandle, CollisionFilterFlags.Disabled, true);

            // Both positions are read after the footprints are off and before either move, because
            // once A is moved its stored position is B's old one.
            FixVec2 entityAPosition = worldBoardDB.GetEntityPosition(entityAHandle);
            FixVec2 entityBPosition = worldBoardDB.GetEntityPosition(entityBHandle);

            // ForceTeleport writes positions directly, and the true argument makes each move emit
            // a teleport change.
            ForceTeleport(entityAHandle, entityBPosition, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            ForceTeleport(entityBHandle, entityAPosition, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            // Only Enemy-team units get their intent moved, and the delta is read back from the
            // board. For example, A at (1,0) swapped with B at (4,2) gives A a delta of (3,2).
            if(updateEnemyAIIntent &&
            unitCombatRo.GetTeam(entityAHandle) == Team.Enemy)
            {
                FixVec2 finalPosition = worldBoardDB.GetEntityPosition(entityAHandle);
                AIActionIntentDBHelper.TranslateAIIntent(entityAHandle, finalPosition - entityAPosition, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            if(updateEnemyAIIntent &&
            unitCombatRo.GetTeam(entityBHandle) == Team.Enemy)
            {
                FixVec2 finalPosition = worldBoardDB.GetEntityPosition(entityBHandle);
                AIActionIntentDBHelper.TranslateAIIntent(entityBHandle, finalPosition - entityBPosition, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            }

            //Restore the previous footprint collision
            worldBoardDB.SetEntityCollisionFilterFlag(entityAHandle, CollisionFilterFlags.Disabled, entityAPreviousCollisionDisabled);
            worldBoardDB.SetEntityCollisionFilterFlag(entityBHandle, CollisionFilterFlags.Disabled, entityBPreviousCollisionDisabled);

            return GetExitNode();
        }

        /// <summary>
        /// Moves a unit by direct state writes: its board position, its last in-combat world
        /// position and an incremented movement context. When triggerWorldStateChange is set it
        /// then queues a WorldStateChangeTeleportUnit.
        /// </summary>
        private void ForceTeleport(EntityHandle teleportingUnitEntityHandle, FixVec2 moveToPosition, bool triggerWorldStateChange, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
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
        /// Fallback move used when the other unit is untargetable. It goes through
        /// AIMoveHelper.Teleport instead of direct writes and records the start position first.
        /// Afterwards it translates the AI intent only if the unit still has a combat entry, is
        /// alive and is on the Enemy team.
        /// </summary>
        private void Teleport(EntityHandle teleportingUnitEntityHandle, FixVec2 moveToPosition, bool updateAIIntentValue, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatRo = worldState.GetUnitCombatDBRo();
            WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();

            FixVec2 startPosition = worldBoardDBRo.GetEntityPosition(teleportingUnitEntityHandle);
            AIMoveHelper.Teleport(teleportingUnitEntityHandle, moveToPosition, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            if(updateAIIntentValue &&
                unitCombatRo.GetHasEntity(teleportingUnitEntityHandle) &&
                !unitCombatRo.GetIsDead(teleportingUnitEntityHandle) &&
                unitCombatRo.GetTeam(teleportingUnitEntityHandle) == Team.Enemy)
            {
                FixVec2 finalPosition = worldBoardDBRo.GetEntityPosition(teleportingUnitEntityHandle);
                // The delta is taken against the unit's position before the teleport, so the
                // intent shifts by how far the unit actually moved.
                AIActionIntentDBHelper.TranslateAIIntent(teleportingUnitEntityHandle, finalPosition - startPosition, worldState, assetLibrary, worldStateChanges);
            }
        }
    }
}
