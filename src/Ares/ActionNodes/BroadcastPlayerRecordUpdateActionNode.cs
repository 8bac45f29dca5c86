/*
 * Applies a player-record update, identified by the record data's Guid, to every unit the combat
 * database lists on the friendly team. Resolve skips previews and a missing world state. It then
 * calls PlayerRecordHelper once per unit, passing the shared worldStateChanges, and returns the
 * exit node.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes
{
    [NodeTint("#00A0A0")]
    public sealed class BroadcastPlayerRecordUpdateActionNode : ActionNodeBase
    {
        [SerializeField][Input(connectionType = ConnectionType.Override)] private PortControl enter = new PortControl();
        [Output(connectionType = ConnectionType.Override)] [SerializeField] private PortControl exit = new PortControl();
        [Input(connectionType = ConnectionType.Override)] [SerializeField] private PortPlayerRecordVariableData playerRecordVariableData = new PortPlayerRecordVariableData();

        public override string GetDescription()
        {
            return "Increments the value of a player record for all friendly units in combat";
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

            PlayerRecordVariableData playerRecordVarData = GetPortPlayerRecordVariableData(nameof(playerRecordVariableData), methodParams);
            // The assert only reports a missing record. The null check below still guards the
            // loop, so an unset port just means no updates.
            Log.Assert(LogGroups.Gameplay, playerRecordVarData != null);
            if (playerRecordVarData != null)
            {
                // Team membership is read once before the loop. An empty list means no record is
                // touched.
                List<EntityHandle> friendUnits = methodParams.worldStateRo.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly);
                foreach (EntityHandle friendlyUnit in friendUnits)
                {
                    PlayerRecordHelper.UpdatePlayerRecord(friendlyUnit, playerRecordVarData.Guid, methodParams.worldEngine, methodParams.worldState,
                        methodParams.assetLibrary, worldStateChanges);
                }
            }
            return GetExitNode();
        }
    }
}
