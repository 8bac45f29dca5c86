/*
 * Graph node that changes one player record value, either for a single unit or, when no unit is
 * given, for every friendly unit. Resolve reads the target handle, the record definition and the
 * increment, then builds the list of units to change. When the increment is 0, it refreshes each
 * unit's record through PlayerRecordHelper.UpdatePlayerRecord. Otherwise it adds the increment
 * through PlayerRecordHelper.IncrementPlayerRecord. Preview calls and a null world state skip all
 * changes, and every path returns the exit node.
 */
namespace LansaLix.Ares.ActionNodes;

using System.Collections.Generic;
using UnityEngine;
using XNode;

[NodeTint("#00A0A0")]
public sealed class IncrementPlayerRecordActionNode : ActionNodeBase {
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl enter = new();

    /// <summary>
    /// May be left unset; an invalid handle selects all friendly units instead of a single target.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    [ActionNodePortCanBeNull]
    private PortEntityHandle targetUnitHandle = new();

    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortPlayerRecordVariableData playerRecordVariableData = new();

    /// <summary>
    /// Amount added to each unit's record. A value of 0 switches the node to the update path
    /// instead of incrementing.
    /// </summary>
    [SerializeField]
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortInteger incrementAmount = new();

    [SerializeField]
    [Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, false, connectionType = ConnectionType.Override)]
    private PortControl exit = new();

    public override string GetDescription() =>
        "Increments the value of a player record for the target unit";

    public override ActionNodeBase Resolve(
        ActionNodeMethodParameters methodParams,
        WorldStateChanges worldStateChanges
    ) {
        if (methodParams.isPreview) {
            return GetExitNode();
        }

        if (methodParams.worldState == null) {
            Log.Warning(
                LogGroups.ActionStack,
                "Resolve called with a null world state, in non-preview mode"
            );

            return GetExitNode();
        }

        EntityHandle targetEntityHandle = GetPortEntityHandle("targetUnitHandle", methodParams);
        PlayerRecordVariableData playerRecordVariableData = GetPortPlayerRecordVariableData(
            "playerRecordVariableData",
            methodParams
        );
        int amount = GetPortInteger("incrementAmount", methodParams);

        // A missing record definition triggers the assert and is then skipped, so nothing changes
        // and control still flows to exit.
        Log.Assert(LogGroups.Gameplay, (playerRecordVariableData != null), "");
        if (playerRecordVariableData != null) {
            List<EntityHandle> targetUnits = new();
            // Example: with no target and three friendly units, the record changes on all three
            // units; with a valid target, only that one unit is touched.
            if (targetEntityHandle.IsInvalid) {
                targetUnits.AddRange(
                    methodParams.worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly)
                );
            } else {
                targetUnits.Add(targetEntityHandle);
            }

            // A zero increment calls UpdatePlayerRecord for each unit instead of incrementing by
            // zero.
            if (amount == 0) {
                foreach (EntityHandle targetUnit in targetUnits) {
                    PlayerRecordHelper.UpdatePlayerRecord(
                        targetUnit,
                        playerRecordVariableData.Guid,
                        methodParams.worldEngine,
                        methodParams.worldState,
                        methodParams.assetLibrary,
                        worldStateChanges,
                        true
                    );
                }
            } else {
                // One parameters object is built once and shared by every increment call in the
                // loop below.
                PlayerRecordUpdateParameters params_ =
                    new(
                        methodParams.worldEngine,
                        methodParams.worldState,
                        methodParams.assetLibrary,
                        true
                    );

                foreach (EntityHandle targetUnit in targetUnits) {
                    PlayerRecordHelper.IncrementPlayerRecord(
                        targetUnit,
                        playerRecordVariableData.Guid,
                        amount,
                        params_,
                        worldStateChanges
                    );
                }
            }
        }

        return GetExitNode();
    }
}
