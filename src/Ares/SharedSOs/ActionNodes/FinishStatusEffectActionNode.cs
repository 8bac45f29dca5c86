/*
 * Marks the end of a status effect proc by adding one
 * WorldStateChangeUnitFinishStatusEffectAction. The change carries the caster, target, target
 * team, status effect data, skip-pause flag and the action's pause type. There is no preview or
 * null-world-state check; all reads go through worldStateRo.
 */
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
[Node.NodeTint("#00A0A0")]
public sealed class FinishStatusEffectActionNode : ActionNodeBase
{
	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl enter = new();

	[Node.Output(Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl exit = new();

	public override string GetDescription()
	{
		return "Demarcates the end of all the actions for a status effect proc.\nThis action node will be inserted automatically by the simulation, so should not be added to a graph manually!";
	}

	public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
	{
		EntityHandle ownerHandle = methodParams.casterEntityHandle;
		EntityHandle targetEntHandle = methodParams.targetUnitHandle;
		// Team and skip-pause flag are read from the target unit's combat record at the moment the
		// node resolves.
		Team targetUnitTeam = methodParams.worldStateRo.GetUnitCombatDBRo().GetTeam(targetEntHandle);
		bool skipsPauseOnAction = methodParams.worldStateRo.GetUnitCombatDBRo().GetSkipsPauseOnAction(targetEntHandle);

		// If the status effect lookup fails, this stays null and the change is still added with
		// null data.
		StatusEffectData statusEffectData = null;
		if (methodParams.assetLibrary.TryGetData(methodParams.statusEffectParams.statusEffectId, out StatusEffectData asData, false))
		{
			statusEffectData = asData;
		}

		var change = new WorldStateChangeUnitFinishStatusEffectAction(ownerHandle, targetEntHandle, targetUnitTeam, statusEffectData, skipsPauseOnAction, methodParams.actionData.GetStatusEffectProcPauseType());
		worldStateChanges.Add(change, false);

		return GetExitNode();
	}
}
}
