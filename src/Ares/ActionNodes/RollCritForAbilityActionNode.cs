/*
 * Graph node that asks for a crit roll on one specific ability an owner unit has in use. It reads
 * the owner handle, ability data and a guarantee flag from its ports. An invalid owner, missing
 * ability data, or ability marked CannotCrit is logged as an error and ends the node. Otherwise
 * the owner's ability in use is looked up by the data's Guid, and
 * AbilityDBHelper.RollCritForAbility runs only when that ability is found and its stored crit
 * state can be read and is false. Every path returns the exit node.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.WorldState;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes {
	[NodeTint("#00A0A0")]
	public sealed class RollCritForAbilityActionNode : ActionNodeBase {
		[Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		[SerializeField] private PortControl enter = new PortControl();
		[SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)]
		private PortControl exit = new PortControl();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortEntityHandle ownerUnitHandle = new PortEntityHandle();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)]
		private PortAbilityData targetAbilityToRollData = new PortAbilityData();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortBool guaranteeCrit = new PortBool();

		public override string GetDescription() {
			return "Triggers a crit roll for the given ability for the given owner";
		}

		public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges) {
			if (methodParams.isPreview) {
				return GetExitNode();
			}

			if (methodParams.worldState == null) {
				Log.Warning(LogGroups.ActionStack,
				            "Resolve called with a null world state, in non-preview mode");
				return GetExitNode();
			}
			WorldState worldState = methodParams.worldState;
			var abilityDb = worldState.GetAbilityDB();
			var ownerHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
			var statusToRollData = GetPortAbilityData("targetAbilityToRollData", methodParams);
			var guaranteeCrit = GetPortBool("guaranteeCrit", methodParams);
			// Each error message names the action, ability and status effect by debug name, using
			// "(none)" for the optional ones when they are null, so the failing graph can be
			// located.
			if (ownerHandle.IsInvalid) {
				Log.Error(LogGroups.Gameplay, "Invalid ownerUnitHandle for action-actionData:" + methodParams.actionData.DebugName + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)") + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
				return GetExitNode();
			}
			if (statusToRollData == null) {
				Log.Error(LogGroups.Gameplay, "Invalid targetAbilityToRollData for action-actionData:" + methodParams.actionData.DebugName + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)") + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
				return GetExitNode();
			}

			// A CannotCrit ability is logged at error level and ends the node without any lookup
			// or roll.
			if (statusToRollData.CannotCrit) {
				Log.Error(LogGroups.Gameplay, "Ability to roll crit on has CannotCrit set:" + methodParams.actionData.DebugName + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)") + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
				return GetExitNode();
			}

			// The lookup is keyed by the owner and the ability data's Guid; an invalid handle
			// means the owner has no matching ability in use.
			Handle<AbilityInUse> abilityInUse = abilityDb.FindAbilityInUseByDataId(ownerHandle, statusToRollData.Guid);
			if (abilityInUse.IsValid) {
				bool willCrit;
				// The roll happens only when TryGetAbilityInUseWillCrit succeeds and reports
				// false. A failed lookup also takes the else branch and logs the already-stored
				// message.
				if (abilityDb.TryGetAbilityInUseWillCrit(ownerHandle, abilityInUse, out willCrit) && !willCrit) {
					// guaranteeCrit is passed through to the helper; the returned success flag is
					// only logged and does not change which node comes next.
					bool successfulCritRoll = AbilityDBHelper.RollCritForAbility(ownerHandle, abilityInUse, guaranteeCrit, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);
					Log.Debug(LogGroups.Gameplay, $"Crit roll for ability: {statusToRollData.DebugName} - success: {successfulCritRoll}");

				} else {
					Log.Debug(LogGroups.Gameplay, $"Ability already has a crit stored: {statusToRollData.DebugName}");
				}
			} else {
				Log.Debug(LogGroups.Gameplay, $"Could not find ability in use matching ability: {statusToRollData.DebugName}");
			}

			return GetExitNode();
		}
	}
}
