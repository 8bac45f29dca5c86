/*
 * Deals damage to a target and also computes damage figures for display without changing the
 * world. Resolve and CollectDamage both build a DamageHelper.Params through GetDamageHelperParams.
 * Resolve hands those parameters to DamageHelper.DamageNode together with the mutable world state
 * and the change list. CollectDamage instead calls DamageHelper.GetDamage and copies out the base,
 * buffed and final amounts plus the shield flag. Crit, dodge, damage multipliers and on-hitting
 * procs are always enabled by this node.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
[Node.NodeTint("#00A0A0")]
public sealed class DamageActionNode : ActionNodeBase
{
	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl enter = new();

	[Node.Output(Node.ShowBackingValue.Never, connectionType = Node.ConnectionType.Override), SerializeField]
	PortControl exit = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortInteger percent1 = new ();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortInteger percent2 = new ();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortStatData statData = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortEntityHandle targetEntityHandle = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortEntityHandle ownerEntityHandle = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortActionTags actionTags = new();

	[Node.Input(connectionType = Node.ConnectionType.Override), SerializeField]
	PortBool ignoreShields = new();

	public override string GetDescription()
	{
		return "Applies amount damage to a target unitId";
	}

	/// <summary>
	/// If damage is going to occur due to this node, resolves damage, fires listeners based on damage
	/// </summary>
	public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
	{
		// Preview deals no damage; damage numbers for display come from CollectDamage instead.
		if (methodParams.isPreview)
		{
			return GetExitNode();
		}
		if (methodParams.worldState is null)
		{
			Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode", LogOptions.None);
			return GetExitNode();
		}

		WorldState mutableWorldState = methodParams.worldState;
		// The action intent database is taken from the mutable world state, while the other
		// databases come from the read-only view.
		var aiActionIntentDbRo = methodParams.worldState.GetAIActionIntentDB();
		var unitCombatDbRo = methodParams.worldStateRo.GetUnitCombatDBRo();
		var abilityDbRo = methodParams.worldStateRo.GetAbilityDBRo();
		var totemDbRo = methodParams.worldStateRo.GetTotemDBRo();
		var worldBoardDbRo = methodParams.worldStateRo.GetWorldBoardDBRo();


		// If the action data asset cannot be found, the helper logs an error and no damage is
		// dealt.
		if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, false, worldStateChanges, out DamageHelper.Params value))
		{
			return GetExitNode();
		}

		DamageHelper.DamageNode(value, methodParams.playerRecordUpdateParams, aiActionIntentDbRo,
		                        unitCombatDbRo, totemDbRo, worldBoardDbRo, methodParams.worldEngine,
		                        mutableWorldState,
		                        methodParams.assetLibrary, worldStateChanges);

		return GetExitNode();
	}

	public override ActionNodeBase CollectDamage(ActionState.IReadonly actionState, ActionData actionData,
	                                             bool tooltipOnly, WorldState.IReadonly worldStateRo,
	                                             AssetLibrary assetLibrary,
	                                             out int baseDamageAmount, out int buffedDamageAmount, out int finalDamageAmount,
	                                             out bool ignoresShield)
	{
		var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
		var abilityDbRo = worldStateRo.GetAbilityDBRo();

		// The outputs are zeroed first, so an early return reports 0 for every amount and no
		// shield bypass.
		baseDamageAmount = 0;
		buffedDamageAmount = 0;
		finalDamageAmount = 0;
		ignoresShield = false;
		// The parameters are built from the read-only world state with two arguments null. No
		// change list is passed below, so this path records no world change.
		ActionNodeMethodParameters methodParams = new ActionNodeMethodParameters(actionState, actionData, null, null, worldStateRo, assetLibrary);
		
		
		if (!GetDamageHelperParams(methodParams, unitCombatDbRo, abilityDbRo, tooltipOnly, null, out DamageHelper.Params value))
		{
			return GetExitNode();
		}

		// GetDamage only computes the result; the three amounts are copied out unchanged.
		DamageResult damageResult = DamageHelper.GetDamage(value);
		baseDamageAmount = damageResult.BaseDamageAmount;
		buffedDamageAmount = damageResult.BuffedDamageAmount;
		finalDamageAmount = damageResult.FinalDamageAmount;
		ignoresShield = value.ignoreShield;
		
		return GetExitNode();
	}

	private bool GetDamageHelperParams(ActionNodeMethodParameters methodParams, UnitCombatDB.IReadonly unitCombatDbRo, AbilityDB.IReadonly abilityDbRo, bool previewOnly, WorldStateChanges worldStateChanges, out DamageHelper.Params value)
	{
		// Assigned first so that a false return leaves value at its default.
		value = default;
		
		var percent1 = GetPortInteger(nameof(this.percent1), methodParams);
		var percent2 = GetPortInteger(nameof(this.percent2), methodParams);
		var statDataGuid = GetPortStatData(nameof(this.statData), methodParams);
		var ownerEntityHandle = GetPortEntityHandle(nameof(this.ownerEntityHandle), methodParams);
		var targetEntityHandle = GetPortEntityHandle(nameof(this.targetEntityHandle), methodParams);
		var ignoreShields = GetPortBool(nameof(this.ignoreShields), methodParams);
		
		// A fresh list is filled from the port and stored in Params as matchingTags.
		var actionTags = new List<string>();
		GetPortActionTags(nameof(this.actionTags), methodParams, actionTags);

		// The action data is looked up again in the asset library by its Guid, and the asset found
		// there, not methodParams.actionData itself, is what goes into Params.
		if (!methodParams.assetLibrary.TryGetData(methodParams.actionData.Guid, out ActionData actionDataAsset, true))
		{
			Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of ActionData with guid: " + methodParams.actionData.Guid);
			return false;
		}

		// The allow flags are hard-coded to true, so a graph using this node cannot turn off crit,
		// dodge, multipliers or on-hitting procs.
		value = new DamageHelper.Params()
		{
			percent1 = percent1,
			percent2 = percent2,
			statDataGuid = statDataGuid,
			ownerEntityHandle = ownerEntityHandle,
			targetEntityHandle = targetEntityHandle,
			allowCrit = true,
			allowDodge = true,
			allowDamageMult = true,
			allowOnHittingProc = true,

			matchingTags = actionTags,
			unitCombatDbRo = unitCombatDbRo,
			abilityDbRo = abilityDbRo,
			ignoreShield = ignoreShields,

			worldState = methodParams.worldState,
			worldStateRo = methodParams.worldStateRo,
			worldEngine = methodParams.worldEngine,
			assetLibrary = methodParams.assetLibrary,
			worldStateChanges = worldStateChanges,

			actionData = actionDataAsset,
			abilityData = methodParams.abilityData,
			abilityInUseHandle = methodParams.abilityInUseHandle,
			parentAbilityInUseHandle = methodParams.parentAbilityInUseHandle,
			statusEffectData = methodParams.statusEffectData,
			lootableData = methodParams.lootableData
		};
		
		return true;
	}
}
}
