/*
 * Moves one unit to a position taken from a port, as a node in an action graph, and can shift an
 * enemy unit's AI intent by the distance it actually moved. The move goes through
 * AIMoveHelper.Teleport. It is skipped if the unit is unknown to the combat DB or its functional
 * stat under the literal key is nonzero. No death check is made before the move.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class TeleportUnitActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Teleports target unit to target position";
        }

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortControl enter = new PortControl();

        [SerializeField]
        [Output(ShowBackingValue.Never, ConnectionType.Override)]
        private PortControl exit = new PortControl();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortFixVec2 targetPosition = new PortFixVec2();

        [SerializeField]
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override)]
        private PortBool updateAIIntent = new PortBool();

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)    // no-op for now
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle entityBHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            FixedPointy.FixVec2 targetPos = GetPortFixVec2(nameof(targetPosition), methodParams);
            bool bUpdateAIIntent = GetPortBool(nameof(updateAIIntent), methodParams);
            UnitCombatDB.IReadonly unitCombatDBReadonly = methodParams.worldStateRo.GetUnitCombatDBRo();

            // Units with a nonzero value for this stat are not moved by this node; control still
            // goes to the exit.
            if (unitCombatDBReadonly.GetHasEntity(entityBHandle) && unitCombatDBReadonly.GetFunctionalStat(entityBHandle, "v1BI5AAy") == 0)
            {
                // The start position must be read before the teleport so the intent shift can be
                // computed after it.
                FixedPointy.FixVec2 startPos = methodParams.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(entityBHandle);
                AIMoveHelper.Teleport(entityBHandle, targetPos, true, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                // Existence, death and team are checked after the teleport, so the intent only
                // shifts for an enemy unit that is still present and alive once it has moved.
                if (bUpdateAIIntent && unitCombatDBReadonly.GetHasEntity(entityBHandle) && !unitCombatDBReadonly.GetIsDead(entityBHandle) && unitCombatDBReadonly.GetTeam(entityBHandle) == Team.Enemy)
                {
                    WorldBoardDB.IReadonly worldBoardDBReadonly = methodParams.worldStateRo.GetWorldBoardDBRo();
                    // The intent shift is the unit's final position minus its position before
                    // the teleport, so the intent follows the actual movement of the unit.
                    FixedPointy.FixVec2 deltaPointy = worldBoardDBReadonly.GetEntityPosition(entityBHandle) - startPos;
                    AIActionIntentDBHelper.TranslateAIIntent(entityBHandle, deltaPointy, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }
            }

            return GetExitNode();
        }
    }
}
