/*
 * Outside preview, and with a world state present, reads a player record variable from its port
 * and runs the player record update once for each unit on the friendly team. Each update is
 * recorded into worldStateChanges, and resolution always continues to the exit node.
 */
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
[Node.NodeTint("#00A0A0")]
public sealed class BroadcastPlayerRecordUpdateActionNode : ActionNodeBase
{
	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl enter = new();

	[Node.Output(Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl exit = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortPlayerRecordVariableData playerRecordVariableData = new();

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
		if (methodParams.worldState is null)
		{
			Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode", LogOptions.None);
			return GetExitNode();
		}

		PlayerRecordVariableData playerRecordVariableData = GetPortPlayerRecordVariableData(nameof(this.playerRecordVariableData), methodParams);
		// The assert reports a missing record variable. The null check that follows still guards
		// the loop, so a missing value just skips every update.
		Log.Assert(LogGroups.Gameplay, playerRecordVariableData != null);
		if (playerRecordVariableData != null)
		{
			var unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
			// Friendly units are read from the read-only combat view; with no friendly units
			// nothing is updated.
			foreach (var unitHandle in unitCombatDbRo.GetUnitsOnTeam(Team.Friendly))
			{
				// Each call adds to the stored value rather than
				// replacing it. Running the node twice therefore counts twice.
				PlayerRecordHelper.UpdatePlayerRecord(unitHandle, playerRecordVariableData.Guid, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
			}
		}

		return GetExitNode();
	}
}
}
