/*
 * Teleports a target unit to a position and can shift an enemy's planned AI action by the same
 * offset. Resolve teleports a unit only if it has a unit combat entry and its functional stat with
 * the given id is 0. It records the start position before calling AIMoveHelper.Teleport. When
 * updateAIIntent is set, it translates a still-living enemy's AI intent by the distance the unit
 * actually moved.
 */
using LansaLix.Ares.Navigation;
using LansaLix.SharedDataLoader;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class TeleportUnitActionNode : ActionNodeBase
    {
        public override string GetDescription()
        {
            return "Teleports target unit to target position";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode(); //Preview doesn't support games state changes
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            var targetEntityHandle = GetPortEntityHandle(nameof(targetEntityHandle), methodParams);
            var targetPosition = GetPortFixVec2(nameof(targetPosition), methodParams);
            var updateAIIntent = GetPortBool(nameof(updateAIIntent), methodParams);

            UnitCombatDB.IReadonly unitCombatDB = methodParams.worldStateRo.GetUnitCombatDBRo();
            WorldBoardDB.IReadonly worldBoardDB = methodParams.worldStateRo.GetWorldBoardDBRo();

            // A unit missing from the combat database, or with a nonzero value for this stat,
            // stays where it is and nothing is recorded.
            if (unitCombatDB.GetHasEntity(targetEntityHandle)
                && unitCombatDB.GetFunctionalStat(targetEntityHandle, "v1BI5AAy") == 0)
            {
                // The start position must be read before the teleport, because the intent offset
                // below is measured from it.
                var startPosition = worldBoardDB.GetEntityPosition(targetEntityHandle);
                AIMoveHelper.Teleport(targetEntityHandle, targetPosition, true, methodParams.worldEngine,
                    methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

                // Presence is checked again after the teleport, followed by death and team checks.
                // Only a living enemy that is still in the database has its intent moved.
                if (updateAIIntent && unitCombatDB.GetHasEntity(targetEntityHandle) &&
                    !unitCombatDB.GetIsDead(targetEntityHandle) &&
                    unitCombatDB.GetTeam(targetEntityHandle) == Team.Enemy)
                {
                    // The position is read back after the teleport instead of using
                    // targetPosition, so the offset reflects where the unit actually ended up.
                    var currentPosition = worldBoardDB.GetEntityPosition(targetEntityHandle);

                    // The offset is the current position minus the start position. For example, a
                    // move from (4,3) to (5,3) shifts the intent by (1,0).
                    AIActionIntentDBHelper.TranslateAIIntent(targetEntityHandle, currentPosition - startPosition,
                        methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
                }


            }


            return GetExitNode();
        }

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl enter = new PortControl();

        [Node.Output(backingValue = Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortControl exit = new PortControl();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortEntityHandle targetEntityHandle = new PortEntityHandle();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortFixVec2 targetPosition = new PortFixVec2();

        [Node.Input(backingValue = Node.ShowBackingValue.Always, connectionType = Node.ConnectionType.Override)] [SerializeField]
        private PortBool updateAIIntent = new PortBool();
    }
}
