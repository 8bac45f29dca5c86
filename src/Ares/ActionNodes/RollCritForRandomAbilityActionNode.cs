/*
 * Graph node that picks one random eligible ability in use for an owner unit and rolls a crit on
 * it. It builds two parallel lists, ability-in-use handles and their AbilityData, kept
 * index-aligned, and GetAbilitiesToAddCrit prunes both together. If nothing survives while
 * cooldowns are excluded, both lists are rebuilt and pruned again with cooldowns allowed. The
 * random pick uses an RNG seeded from the owner's personal seed. The lists come from GenericPools
 * and are released when their using scopes end.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.WorldState;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.ActionNodes {
	[NodeTint("#00A0A0")]
	public sealed class RollCritForRandomAbilityActionNode : ActionNodeBase {
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortControl enter = new PortControl();
		[SerializeField, Output(ShowBackingValue.Never, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)]
		private PortControl exit = new PortControl();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortEntityHandle ownerUnitHandle = new PortEntityHandle();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)] 
		private PortBool guaranteeCrit = new PortBool();
		[SerializeField, Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict, connectionType = Node.ConnectionType.Override)]
		private PortActionTags actionTags = new PortActionTags();

		public override string GetDescription() {
			return "Triggers a crit roll for a random ability (that matches the action tags) for the given owner";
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
			var guaranteeCrit = GetPortBool("guaranteeCrit", methodParams);
			// The pooled list is filled with the action tag ids from the port; an empty list means
			// no tag filter is applied.
			using var abilityIdsPoolObj = GenericPools.GetList(out var targetActionTagIds);
			GetPortActionTags("actionTags", methodParams, targetActionTagIds);

			if (ownerHandle.IsInvalid) {
				Log.Error(LogGroups.Gameplay, "Invalid ownerUnitHandle for action-actionData:" + methodParams.actionData.DebugName + "-abilityData:" + (methodParams.abilityData?.DebugName ?? "(none)") + "-statusEffectData:" + (methodParams.statusEffectData?.DebugName ?? "(none)"));
				return GetExitNode();
			}
			// The owner's personal seed is incremented before any of the later early returns, so a
			// resolve that ends without rolling still advances it.
			var rng = new RNG(methodParams.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(ownerHandle));

			using var abilitiesInUseHandlePoolObj = GenericPools.GetList(out var abilitiesInUseHandles, abilityDb.GetAllAbilitiesInUse(ownerHandle));
			using var abilitiesInUsePoolObj = GenericPools.GetList(out var abilitiesInUse);
			foreach (var abilityInUseHandle in abilitiesInUseHandles) {
				// If any single ability's data id or AbilityData cannot be resolved, the whole
				// node ends without rolling, rather than skipping just that ability.
				if (!abilityDb.TryGetAbilityInUseDataId(ownerHandle, abilityInUseHandle, out var dataId) ||
				    !methodParams.assetLibrary.TryGetData(dataId, out AbilityData data)) {
					return GetExitNode();
				} else {
					abilitiesInUse.Add(data);
				}
			}
			
			// hasTagsMatchUpRequirement is false for an empty tag list, which turns the tag check
			// in GetAbilitiesToAddCrit off.
			bool hasTagsMatchUpRequirement = targetActionTagIds.Count > 0;
			GetAbilitiesToAddCrit( abilitiesInUseHandles, abilitiesInUse, abilityDb, ownerHandle, hasTagsMatchUpRequirement, targetActionTagIds);

			// In the fallback, both lists are cleared and refilled in step so their indices stay
			// aligned. The second pruning still drops CannotCrit abilities, abilities with a
			// stored crit, and tag mismatches; only the cooldown rule is relaxed.
			if (abilitiesInUse.Count <= 0) {
				abilitiesInUse.Clear();
				abilitiesInUseHandles.Clear();
				// we failed to find abilities in use with the given tags, now look for any matching regardless of on cooldown
				foreach (var abilityInUseHandle in abilityDb.GetAllAbilitiesInUse(ownerHandle)) {
					if (!abilityDb.TryGetAbilityInUseDataId(ownerHandle, abilityInUseHandle, out var dataId) ||
					    !methodParams.assetLibrary.TryGetData(dataId, out AbilityData data)) {
						return GetExitNode();
					} else {
						abilitiesInUseHandles.Add(abilityInUseHandle);
						abilitiesInUse.Add(data);
					}
				}
				
				GetAbilitiesToAddCrit(abilitiesInUseHandles, abilitiesInUse, abilityDb, ownerHandle, hasTagsMatchUpRequirement, targetActionTagIds, true);
			}

			if (abilitiesInUse.Count <= 0) {
				Log.Debug(LogGroups.Gameplay, $"No abilities in use available, or all of them already have a crit stored or are on cooldown");
				return GetExitNode();
			}

			// RandomElement also returns the chosen index, which picks the matching AbilityData
			// from the parallel list.
			var pickedHandle = abilitiesInUseHandles.RandomElement(rng, out var index);
			if (pickedHandle.IsInvalid) {
				Log.Error(LogGroups.Gameplay, $"Could not select an ability in use for unit: {ownerHandle}");
				return GetExitNode();
			}
			
			var pickedAbilityData = abilitiesInUse[index];
			// Unlike the single-ability node, this call passes an extra trailing true to the
			// helper.
			var successfulCritRoll = AbilityDBHelper.RollCritForAbility(ownerHandle, pickedHandle, guaranteeCrit, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges, true);
			Log.Debug(LogGroups.Gameplay, $"Crit roll for ability: {pickedAbilityData.DebugName} - success: {successfulCritRoll}");

			return GetExitNode();
		}

		/// <summary>
		/// The loop walks backward so that RemoveAt never shifts an element not yet visited. Each
		/// removal hits both lists at the same index to keep them aligned. For example, with three
		/// entries, removing index 2 leaves indices 0 and 1 unchanged for the next passes.
		/// </summary>
		private static void GetAbilitiesToAddCrit(List<Handle<AbilityInUse>> abilitiesInUseHandles, List<AbilityData> abilitiesInUse, AbilityDB abilityDb, EntityHandle ownerUnitHandle, bool hasAnyTags, List<string> actionTags, bool allowOnCoolDown = false) {
			for (int i = abilitiesInUseHandles.Count - 1; i >= 0; i--) {
				if (abilitiesInUse[i].CannotCrit) {
					abilitiesInUse.RemoveAt(i);
					abilitiesInUseHandles.RemoveAt(i);
					continue;
				}

				// An ability is dropped only when its will-crit state is read and is true; if the
				// lookup fails, the ability stays in the lists.
				if (abilityDb.TryGetAbilityInUseWillCrit(ownerUnitHandle, abilitiesInUseHandles[i], out bool willCrit) &&
				    willCrit) {
					abilitiesInUse.RemoveAt(i);
					abilitiesInUseHandles.RemoveAt(i);
					continue;
				}

				// Any remaining cooldown above zero removes the ability unless allowOnCoolDown is
				// set, which is the fallback pass.
				if (!allowOnCoolDown &&
				    abilityDb.GetAbilityCooldownTurnCount(ownerUnitHandle, abilitiesInUseHandles[i]) > 0) {
					abilitiesInUse.RemoveAt(i);
					abilitiesInUseHandles.RemoveAt(i);
					continue;
				}

				if (hasAnyTags && !TryGetMatchesAnyActionTag(abilitiesInUse[i], actionTags)) {
					abilitiesInUse.RemoveAt(i);
					abilitiesInUseHandles.RemoveAt(i);
					continue;
				}
			}
		}


		/// <summary>
		/// Returns true as soon as any Guid in the ability's action tags equals any requested tag
		/// id, breaking out of both loops. An empty request list yields false, but the caller only
		/// calls this when tags were given.
		/// </summary>
		private static bool TryGetMatchesAnyActionTag(AbilityData abilityInUse, List<string> actionTagsToMatch) {
			var matchesAnyTag = false;
			foreach (var actionTagGuid in actionTagsToMatch) {
				foreach (var actionTag in abilityInUse.GetActionTags()) {
					if (actionTag.Guid == actionTagGuid) {
						matchesAnyTag = true;
						break;
					}
				}

				if (matchesAnyTag) {
					break;
				}
			}

			return matchesAnyTag;
		}
	}
}
