/*
 * Turns ability, passive and status-effect action lists into entries on the world's action stack
 * and then resolves them. For each action wrapper, AddToActionStack asks a target-selection
 * delegate for candidates and narrows them in FilterTargetList. That filter applies selection
 * type, then required and excluded status effects, then a closest, farthest, random or most-health
 * pick. AddToActionStack then checks each remaining target's combat zone and team alignment and
 * hands the survivors to a push delegate. The public entry points supply those delegates,
 * optionally queue the play-ability change, resolve the stack through WorldEngine and report the
 * played ability. The rest decrements countdown status effects and re-picks direct-attack targets
 * for enemy units.
 */
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares
{
	public static partial class CombatEngineHelper
	{
		/// <summary>
		/// Fills outputTargetEntHandles with candidate targets; AddToActionStack passes a new empty
		/// list for each wrapper and then filters that list in place.
		/// </summary>
		public delegate void SelectTargetsDelegate(EntityHandle actionOwnerEntHandle, Team actionOwnerTeam, TargetInfo.IReadonly targetInfo, bool targetSelfOnly, FixVec2 targetPosition, WorldState worldState, List<EntityHandle> outputTargetEntHandles);

		/// <summary>
		/// Invoked once for each accepted target of each action; the implementations below push a
		/// stack entry whose source data differs for abilities and passive actions.
		/// </summary>
		public delegate void ActionStackDelegate(EntityHandle targetUnitHandle, LansaLix.Ares.SharedSOs.ActionData actionData, ActionStackDB actionStackDB);

		///<returns>Whether or not an action was added to the stack.</returns>
		static bool AddToActionStack(EntityHandle entHandle, EntityHandle actionOwnerUnitCombatZoneEntityHandle, Team actionOwnerUnitTeam, WorldState worldState, FixVec2 targetPosition, TargetInfo.IReadonly targetInfo, IReadOnlyList<ActionDataWrapper> actionDataWrappers, SelectTargetsDelegate selectTargetsDelegate, ActionStackDelegate actionStackDelegate)
		{
			// Becomes true as soon as any target of any wrapper passes the alignment check, and is
			// never reset, so the result reports whether at least one entry was pushed.
			bool addedAction = false;
			ActionStackDB actionStackDB = worldState.GetActionStackDB();
			var unitCombatDBRo = worldState.GetUnitCombatDBRo();
			var entityDBRo = worldState.GetEntityDBRo();
			var statusEffectDBRo = worldState.GetStatusEffectDBRo();

			// An invalid combat-zone handle means the owner is outside combat, so the zone
			// comparison below is skipped and targets are judged by team alignment alone.
			bool actionOwnerInCz = actionOwnerUnitCombatZoneEntityHandle.IsValid;

			foreach (ActionDataWrapper actionDataWrapper in actionDataWrappers)
			{
				StatusEffectData unlockedByStatusEffect = actionDataWrapper.GetUnlockedByStatusEffect();
				// A wrapper gated by a status effect runs only while the owner itself carries an
				// instance of that effect; a null gate means the wrapper is always unlocked.
				if (unlockedByStatusEffect == null || statusEffectDBRo.TryFindStatusEffectInstanceHandle(entHandle, unlockedByStatusEffect.Guid, out var _))
				{
					ActionData actionData = actionDataWrapper.GetAction();
					// Actions with no data or no action graph are skipped before any target
					// selection is done for them.
					if (actionData == null || actionData.GetActionGraph() == null)
					{
						continue;
					}

					// A fresh list for each wrapper, because FilterTargetList shrinks it according
					// to that wrapper's own filters.
					List<EntityHandle> targetEntHandles = new List<EntityHandle>();
					selectTargetsDelegate(entHandle, actionOwnerUnitTeam, targetInfo, actionDataWrapper.GetSelfOnly(), targetPosition, worldState, targetEntHandles);

					FilterTargetList(entHandle, actionDataWrapper, targetPosition, targetInfo, worldState, targetEntHandles);

					foreach (var targetEnt in targetEntHandles)
					{
						// hasEntity is true only for world entities that have no combat-unit
						// record; they are treated as Team.None with no combat zone, and the
						// unit-combat lookups are skipped for them.
						bool hasEntity = entityDBRo.GetHasEntity(targetEnt) && !unitCombatDBRo.GetHasEntity(targetEnt);
						Team targetTeam = hasEntity ? Team.None : unitCombatDBRo.GetTeam(targetEnt);
						EntityHandle targetCz = hasEntity ? EntityHandle.InvalidEntity : unitCombatDBRo
							.GetCombatZoneEntityHandle(targetEnt);

						if (actionDataWrapper.GetSelfOnly())
						{
							targetCz = actionOwnerUnitCombatZoneEntityHandle;
						}

						bool teamAlignProper = false;
						if (actionDataWrapper.GetSelfOnly())
						{
							// A self-only action is applied only to the owner, even if the
							// selector returned other entities.
							teamAlignProper = entHandle == targetEnt;
						}
						else
						{
							// Example: an owner in zone Z accepts a target in Z but rejects a
							// target in another zone or in no zone; an owner in no zone accepts
							// targets anywhere.
							if (!actionOwnerInCz || actionOwnerUnitCombatZoneEntityHandle ==
							    targetCz) // no damage occurs if actor in combat and target not in combat
							{
								// The wrapper's alignment flags are ANDed with the relation
								// between the owner's team and the target's team; any shared bit
								// accepts the target.
								teamAlignProper = (actionDataWrapper.GetTeamAlignment() &
								                   TeamAlignmentHelper.GetTeamAlignment(actionOwnerUnitTeam, targetTeam)) !=
								                  0;
							}
						}

						if (teamAlignProper)
						{
							// One push per accepted target, so an action that hits three units
							// adds three stack entries.
							actionStackDelegate(targetEnt, actionData, actionStackDB);

							addedAction = true;
						}
					}
				}
			}

			return addedAction;
		}

		private static void FilterTargetList(EntityHandle entHandle, ActionDataWrapper actionDataWrapper, FixVec2 targetPos, TargetInfo.IReadonly targetInfo, WorldState worldState, List<EntityHandle> targetEntHandles)
		{
			// An empty list is left unchanged; returning here also means FilterBySelectionType
			// only ever sees a list with at least one entry.
			if (targetEntHandles.Count == 0)
			{
				return;
			}

			var worldBoardDBRo = worldState.GetWorldBoardDBRo();
			var unitCombatDBRo = worldState.GetUnitCombatDBRo();
			var rng = worldState.GetRNG();

			//  ^
			// B|
			//  C
			// AD
			var posA = worldBoardDBRo.GetEntityPosition(entHandle);
			// Builds segment B–D across the aim direction at minimum range from owner A, with B
			// and D each half the target width to either side of C. Example: width 4 and min range
			// 3 put C three units along forward, and B and D two units to either side of it.
			var halfWidth = targetInfo.GetWidth() / new Fix(2f);
			var forward = (targetPos - posA).Normalize();
			var sideways = forward.GetOrthoCW();
			var posC = posA + forward * targetInfo.GetRangeRo().GetMinRange();
			var posB = posC + sideways * halfWidth;
			var posD = posC - sideways * halfWidth;

			// Variables to find closest.
			var minDist = (Fix)Fix.MaxInteger;
			EntityHandle minHandle = EntityHandle.InvalidEntity;

			EntityHandle maxEnt = EntityHandle.InvalidEntity;
			EntityHandle sorHealthEnt = EntityHandle.InvalidEntity;

			Fix maxDist = (Fix)Fix.MinInteger;
			// The health pick starts at zero, so a target needs positive hp to be chosen; if none
			// has it, MostHealth leaves the list unchanged.
			int sortHealthValue = 0;

			RangeMode rangeMode = targetInfo.GetRangeMode();
			// Primary and secondary selection types are applied only for the two player-only
			// bounce and spread range modes.
			if (rangeMode == RangeMode.Bounce_PlayerOnly || rangeMode == RangeMode.Spread_PlayerOnly)
			{
				FilterBySelectionType(targetEntHandles, actionDataWrapper);
			}

			var statusEffectDbRo = worldState.GetStatusEffectDBRo();
			// Status filtering happens before any distances are measured, so the closest, farthest
			// and health picks consider only targets that passed it.
			FilterByStatusEffect(targetEntHandles, statusEffectDbRo, actionDataWrapper);

			foreach (var targetEntHandle in targetEntHandles)
			{
				var targetEntPos = worldBoardDBRo.GetEntityPosition(targetEntHandle);
				var targetRadius = (Fix)0;

				// Hide Debug.Log spam about not finding this component!
				var hasTargetingRadius = unitCombatDBRo.GetHasEntity(targetEntHandle);
				if (hasTargetingRadius)
				{
					targetRadius = unitCombatDBRo.GetTargetingRadius(targetEntHandle);
				}

				// When the width is zero, B equals D and the distance is the plain centre distance
				// from the owner; otherwise it is the gap from the target's circle to segment B–D,
				// clamped to zero when the circle overlaps the segment.
				var distFromLineToPoint = posB == posD ? (targetEntPos - posA).GetMagnitude() : FixMath.Max(Fix.Zero, TargetSelector.DistanceCircleToLineSegment(targetEntPos, targetRadius, posB, posD));

				// Check Closest
				if (distFromLineToPoint < minDist)
				{
					minDist = distFromLineToPoint;
					minHandle = targetEntHandle;
				}

				if (distFromLineToPoint > maxDist)
				{
					maxDist = distFromLineToPoint;
					maxEnt = targetEntHandle;
				}

				// Only entities with a combat record are considered for MostHealth, and only their
				// hp field is compared.
				if (hasTargetingRadius && unitCombatDBRo.TryGetHpEnergyShield(targetEntHandle, out var hpEnergyShield, unitCombatDBRo, true) && hpEnergyShield.IsValid)
				{
					if (hpEnergyShield.hp > sortHealthValue)
					{
						sorHealthEnt = targetEntHandle;
						sortHealthValue = hpEnergyShield.hp;
					}
				}
			}

			var targetFilterMode = actionDataWrapper.GetTargetFilterMode();
			// Each mode keeps or removes at most one handle; when the pick a mode needs is
			// invalid, the list stays as filtered.
			switch (targetFilterMode)
			{
				case TargetFilterMode.None:
					break;
				case TargetFilterMode.Closest:
					if (minHandle.IsValid)
					{
						targetEntHandles.Clear();
						targetEntHandles.Add(minHandle);
					}
					break;
				case TargetFilterMode.Farthest:
					if (maxEnt.IsValid)
					{
						targetEntHandles.Clear();
						targetEntHandles.Add(maxEnt);
					}
					break;
				case TargetFilterMode.Random:
					if (targetEntHandles.Count > 0)
					{
						// The index comes from the world-state RNG, so the pick depends on that
						// shared random state.
						var randomEntHan = targetEntHandles[rng.Range(0, targetEntHandles.Count)];
						targetEntHandles.Clear();
						targetEntHandles.Add(randomEntHan);
						break;
					}
					break;
				case TargetFilterMode.NotClosest:
					if (targetEntHandles.Count > 0)
					{
						// Removes one occurrence of the closest target; a single-entry list ends
						// up empty.
						targetEntHandles.Remove(minHandle);
					}
					break;
				case TargetFilterMode.NotFurthest:
					if (targetEntHandles.Count > 0)
					{
						targetEntHandles.Remove((maxEnt));
					}
					break;
				case TargetFilterMode.MostHealth:
					// sorHealthEnt stays invalid when no combat unit had positive hp, and the list
					// is then left untouched.
					if (sorHealthEnt.IsValid)
					{
						targetEntHandles.Clear();
						targetEntHandles.Add(sorHealthEnt);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Index 0 is treated as the primary target; the caller guarantees the list is not empty.
		/// </summary>
		private static void FilterBySelectionType(List<EntityHandle> targetEntHandles, ActionDataWrapper actionDataWrapper)
		{
			switch (actionDataWrapper.GetActionDataSelectionType())
			{
				case ActionDataSelectionType.PrimaryOnly:
					if (targetEntHandles.Count > 1)
					{
						// Example: five targets are reduced to the first one.
						targetEntHandles.RemoveRange(1, targetEntHandles.Count - 1);
					}
					break;
				case ActionDataSelectionType.SecondaryOnly:
					// Example: five targets become the last four; a single target leaves an empty
					// list.
					targetEntHandles.RemoveAt(0);
					break;
			}
		}

		private static void FilterByStatusEffect(List<EntityHandle> targetEntHandles, StatusEffectDB.IReadonly statusEffectDbRo, ActionDataWrapper actionDataWrapper)
		{
			// Survivors collect in a pooled list that goes back to the pool when the handle is
			// disposed at method end, after it has been copied back into the caller's list.
			using var tempListHandle = GenericPools.GetList<EntityHandle>(out var filteredTargets);
			var includes = actionDataWrapper.GetRequiredStatusEffectFilter();
			var excludes = actionDataWrapper.GetExcludedStatusEffectFilter();

			foreach (var targetEntity in targetEntHandles)
			{
				// Counts status instances, not distinct ids, so two instances of the same required
				// effect add two to the count.
				int includesFound = 0;
				int excludesFound = 0;
				var statuses = statusEffectDbRo.GetStatusEffects(targetEntity);
				foreach (var status in statuses)
				{
					if (includes.Contains(status.StatusDataId))
					{
						includesFound++;
					}

					if (excludes.Contains(status.StatusDataId))
					{
						excludesFound++;
					}
				}

				// All-required mode needs the match count to equal the list size; for example,
				// required {A,B} with both present gives 2 == 2. Any-required mode passes on one
				// match or when the list is empty.
				bool includePass = actionDataWrapper.RequiresAllIncludedStatuses ? includesFound == includes.Count : (includes.Count == 0 || includesFound > 0);
				// With RequiresAllExcludedStatuses, a target is dropped only when its excluded
				// matches equal the list size. For example, excludes {A,B} with only A present
				// gives 1 != 2 and passes, while both present fails. Otherwise, any single
				// excluded match drops the target.
				bool excludePass = actionDataWrapper.RequiresAllExcludedStatuses ? (excludesFound == 0 || excludesFound != excludes.Count) : (excludesFound == 0 || excludes.Count == 0);

				if (includePass && excludePass)
				{
					filteredTargets.Add(targetEntity);
				}
			}

			filteredTargets.ShallowCopyTo(targetEntHandles);
		}

		/// <summary>
		/// Calls into the above "AddToActionStack" and then resolves the action stack and manages animation playout.
		/// </summary>
		public static void AddAbilityToActionStackAndResolve(EntityHandle entHandle, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, FixVec2 targetPosition, TargetInfo.IReadonly targetInfo, bool playAnimationIfNoTargetsHit, bool wasPlayedFromActionNode, AbilityData abilityData, Handle<AbilityInUse> abilityInUseHandle, Handle<AbilityInUse> parentAbilityInUseHandle, StatusEffectData parentStatusEffectData, ILootable parentLootableData, WorldStateChange playAbilityStateChange, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// Takes the combat zone and team from the caster's own combat record, using Team.None
			// when it has none, and forwards to the overload below.
			var unitCombatDBRo = worldState.GetUnitCombatDBRo();
			var combatZoneEntityHandle = unitCombatDBRo.GetCombatZoneEntityHandle(entHandle);
			var team = unitCombatDBRo.GetHasEntity(entHandle) ? unitCombatDBRo.GetTeam(entHandle) : Team.None;
			AddAbilityToActionStackAndResolve(entHandle, combatZoneEntityHandle, team, casterUnitPositionPrevious, casterUnitPositionNew, targetPosition, targetInfo, playAnimationIfNoTargetsHit, wasPlayedFromActionNode, abilityData, abilityInUseHandle, parentAbilityInUseHandle, parentStatusEffectData, parentLootableData, playAbilityStateChange, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// Calls into the above "AddToActionStack" and then resolves the action stack and manages animation playout.
		/// This version is useful for when we want an action to be applied out of combat and we want to use the caster entity rather than the combat unit entity to determine combat zone.
		/// </summary>
		public static void AddAbilityToActionStackAndResolve(EntityHandle casterEntHandle, EntityHandle actionOwnerUnitCombatZoneEntityHandle, Team actionOwnerUnitTeam, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, FixVec2 targetPosition, TargetInfo.IReadonly targetInfo, bool playAnimationIfNoTargetsHit, bool wasPlayedFromActionNode, AbilityData abilityData, Handle<AbilityInUse> abilityInUseHandle, Handle<AbilityInUse> parentAbilityInUseHandle, StatusEffectData parentStatusEffectData, ILootable parentLootableData, WorldStateChange playAbilityStateChange, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var unitCombatDBRo = worldState.GetUnitCombatDBRo();

			// The push lambda captures the caster positions and the ability context, so every
			// accepted target gets an entry carrying the same source data.
			bool addedActionToStack = AddToActionStack(casterEntHandle, actionOwnerUnitCombatZoneEntityHandle, actionOwnerUnitTeam, worldState, targetPosition, targetInfo, abilityData.GetActionDataWrappers(),
					TargetSelector.Select, (targetUnitHandle, actionData, actionStackDB) =>
					{
						actionStackDB.PushActionFromAbility(
							casterEntHandle,
							casterUnitPositionPrevious,
							casterUnitPositionNew,
							targetUnitHandle,
							targetPosition,
							abilityData,
							abilityInUseHandle,
							actionData,
							parentAbilityInUseHandle,
							parentStatusEffectData,
							parentLootableData);
					});

			// A second selection, made before the stack resolves, gathers the list reported to
			// HandleAbilityWasPlayed. It uses the ability's own target info with self-only off,
			// not the passed targetInfo, and no wrapper filters.
			using var tempListHandle = GenericPools.GetList<EntityHandle>(out var targetEntities);
			// Recomputed from the caster rather than taken from actionOwnerUnitTeam, so the
			// reported list follows the caster's own team even when the caller passed another.
			var team = unitCombatDBRo.GetHasEntity(casterEntHandle) ? unitCombatDBRo.GetTeam(casterEntHandle) : Team.None;
			TargetSelector.Select(casterEntHandle, team, abilityData.GetTargetInfo(), false, targetPosition, worldState, targetEntities);

			// The play-ability change is queued before resolution, so it is recorded ahead of any
			// changes added while the stack resolves.
			if (playAnimationIfNoTargetsHit || addedActionToStack)
			{
				worldStateChanges.Add(playAbilityStateChange, false);
			}

			// Resolving here runs everything pushed above before the played ability is reported.
			worldEngine.ResolveActionStack(ActionStackResolutionTrigger.ResolveAbility, worldState, worldStateChanges);
			AbilityDBHelper.HandleAbilityWasPlayed(casterEntHandle, targetEntities, abilityData, casterUnitPositionPrevious,
				casterUnitPositionNew, wasPlayedFromActionNode, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// Mirrors the unrestricted pair above, but every selection goes through SelectTargetLimit
		/// with limitToTargetEntHandle.
		/// </summary>
		public static void AddAbilityToActionStackAndResolveTargetLimit(EntityHandle entHandle, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, EntityHandle limitToTargetEntHandle, FixVec2 targetPosition, TargetInfo.IReadonly targetInfo, bool playAnimationIfNoTargetsHit, bool wasPlayedFromActionNode, AbilityData abilityData, Handle<AbilityInUse> parentAbilityInUseHandle, StatusEffectData parentStatusEffectData, ILootable parentLootableData, WorldStateChange playAbilityStateChange, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var unitCombatDBRo = worldState.GetUnitCombatDBRo();
			var combatZoneEntityHandle = unitCombatDBRo.GetCombatZoneEntityHandle(entHandle);
			var team = unitCombatDBRo.GetHasEntity(entHandle) ? unitCombatDBRo.GetTeam(entHandle) : Team.None;
			AddAbilityToActionStackAndResolveTargetLimit(entHandle, combatZoneEntityHandle, team, casterUnitPositionPrevious, casterUnitPositionNew, limitToTargetEntHandle, targetPosition, targetInfo, playAnimationIfNoTargetsHit, wasPlayedFromActionNode, abilityData, parentAbilityInUseHandle, parentStatusEffectData, parentLootableData, playAbilityStateChange, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public static void AddAbilityToActionStackAndResolveTargetLimit(EntityHandle casterEntHandle, EntityHandle actionOwnerUnitCombatZoneEntityHandle, Team actionOwnerUnitTeam, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, EntityHandle limitToTargetEntHandle, FixVec2 targetPosition, TargetInfo.IReadonly targetInfo, bool playAnimationIfNoTargetsHit, bool wasPlayedFromActionNode, AbilityData abilityData, Handle<AbilityInUse> parentAbilityInUseHandle, StatusEffectData parentStatusEffectData, ILootable parentLootableData, WorldStateChange playAbilityStateChange, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var unitCombatDBRo = worldState.GetUnitCombatDBRo();
			bool addedActionToStack = AddToActionStack(casterEntHandle, actionOwnerUnitCombatZoneEntityHandle, actionOwnerUnitTeam, worldState, targetPosition, targetInfo, abilityData.GetActionDataWrappers(),
					(EntityHandle actionOwnerEntHandle, Team actionOwnerTeam, TargetInfo.IReadonly selectTargetInfo, bool targetSelfOnly, FixVec2 selectTargetPosition, WorldState selectWorldState, List<EntityHandle> outputTargetEntHandles) =>
					{
						TargetSelector.SelectTargetLimit(actionOwnerEntHandle, actionOwnerTeam, limitToTargetEntHandle, selectTargetInfo, targetSelfOnly, selectTargetPosition, selectWorldState, outputTargetEntHandles);
					}, (targetUnitHandle, actionData, actionStackDB) =>
					{
						// This path has no ability-in-use handle of its own, so
						// Handle<AbilityInUse>.Invalid is pushed with each entry.
						actionStackDB.PushActionFromAbility(
							casterEntHandle,
							casterUnitPositionPrevious,
							casterUnitPositionNew,
							targetUnitHandle,
							targetPosition,
							abilityData,
							Handle<AbilityInUse>.Invalid,
							actionData,
							parentAbilityInUseHandle,
							parentStatusEffectData,
							parentLootableData);
					});

			// Here the play change is queued before the reporting list is built; both steps still
			// happen before resolution.
			if (playAnimationIfNoTargetsHit || addedActionToStack)
			{
				worldStateChanges.Add(playAbilityStateChange, false);
			}

			using var tempListHandle = GenericPools.GetList<EntityHandle>(out var targetEntities);
			var team = unitCombatDBRo.GetHasEntity(casterEntHandle) ? unitCombatDBRo.GetTeam(casterEntHandle) : Team.None;
			// Unlike the unrestricted overload, the reporting list here is selected with the
			// targetInfo argument rather than the ability's own target info.
			TargetSelector.SelectTargetLimit(casterEntHandle, team, limitToTargetEntHandle, targetInfo, false, targetPosition, worldState, targetEntities);

			worldEngine.ResolveActionStack(ActionStackResolutionTrigger.ResolveAbility, worldState, worldStateChanges);
			AbilityDBHelper.HandleAbilityWasPlayed(casterEntHandle, targetEntities, abilityData, casterUnitPositionPrevious,
				casterUnitPositionNew, wasPlayedFromActionNode, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// Passive actions resolve under the PassiveAction trigger; no play-ability change is
		/// queued and no played ability is reported.
		/// </summary>
		public static void AddPassiveActionsToActionStackAndResolve(EntityHandle casterEntHandle, WorldState worldState, FixVec2 targetPosition, TargetInfo.IReadonly targetInfo, IReadOnlyList<ActionDataWrapper> actionDataWrappers, ILootable lootableData, InteractableData interactableData, WorldEngine worldEngine, WorldStateChanges worldStateChanges)
		{
			var unitCombatDBRo = worldState.GetUnitCombatDBRo();
			var combatZoneEntityHandle = unitCombatDBRo.GetCombatZoneEntityHandle(casterEntHandle);
			var team = unitCombatDBRo.GetHasEntity(casterEntHandle) ? unitCombatDBRo.GetTeam(casterEntHandle) : Team.None;

			AddToActionStack(casterEntHandle, combatZoneEntityHandle, team, worldState, targetPosition, targetInfo, actionDataWrappers,
					TargetSelector.Select, (targetUnitHandle, actionData, actionStackDB) =>
					{
						actionStackDB.PushActionFromPassiveAction(casterEntHandle, targetUnitHandle, targetPosition, actionData, lootableData, interactableData);
					});

			worldEngine.ResolveActionStack(ActionStackResolutionTrigger.PassiveAction, worldState, worldStateChanges);
		}

		/// <summary>
		/// Pushes every proc action and then one finish action, each attributed to the effect's
		/// source unit, with the attached unit as the target.
		/// </summary>
		static void AddStatusEffectProcToActionStack(EntityHandle attachedUnitHandle, WorldState worldState, FixVec2 targetPosition, IReadOnlyList<ActionData> actionDataList, ActionData finishStatusEffectActionData, StatusEffectState.IReadOnly statusEffectState, StatusEffectData statusEffect, FixVec2 casterUnitPositionPrevious, FixVec2 casterUnitPositionNew, AbilityData triggeredByAbility, EquipmentData equipmentData)
		{
			var actionStackDb = worldState.GetActionStackDB();

			// Normal Action Data
			foreach (var actionData in actionDataList)
			{
				actionStackDb.PushActionForStatusEffect(
					statusEffectState.SourceUnitEntityHandle,
					casterUnitPositionPrevious,
					casterUnitPositionNew,
					attachedUnitHandle,
					targetPosition,
					actionData,
					statusEffectState,
					statusEffect,
					triggeredByAbility,
					equipmentData);
			}

			// Finish Action Data
			actionStackDb.PushFinishActionForStatusEffect(
				statusEffectState.SourceUnitEntityHandle,
				casterUnitPositionPrevious,
				casterUnitPositionNew,
				attachedUnitHandle,
				statusEffectState,
				statusEffect,
				finishStatusEffectActionData,
				triggeredByAbility,
				equipmentData);
		}

		/// <summary>
		/// For each other living, spawned unit in the list, works out whether its current intent
		/// targets the owner and passes that flag to the countdown decrement.
		/// </summary>
		public static void DecrementCountdownStatusEffects(EntityHandle ownerEntityHandle, bool triggeringAbilityMovesToTarget, List<(EntityHandle Item1, List<StatusEffectState> Item2)> combatUnitsAndStatuses, WorldEngine worldEngine, WorldState worldStateRw, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var unitCombatDBRo = worldStateRw.GetUnitCombatDBRo();
			var aiActionIntentDBRo = worldStateRw.GetAIActionIntentDBRo();

			// get all combat units on the enemy team
			// get all status effects on all these enemies and find targeting countdown, we will call our utility function and provide the origin
			foreach (var (combatUnitEntHan, statusEffects) in combatUnitsAndStatuses)
			{
				// The owner itself, dead units and pre-spawned units are skipped, so their
				// countdowns are not decremented here.
				if (combatUnitEntHan == ownerEntityHandle || unitCombatDBRo.GetIsDead(combatUnitEntHan) || unitCombatDBRo.IsPreSpawned(combatUnitEntHan))
				{
					continue;
				}

				var combatGridEnemyIsDirectTargetting = aiActionIntentDBRo.IntentIsDirectAttack(combatUnitEntHan);

				var isTargeted = false;
				if (combatGridEnemyIsDirectTargetting)
				{
					// When the triggering ability moves the owner to its target, no unit counts as
					// targeting the owner.
					isTargeted = !triggeringAbilityMovesToTarget && (unitCombatDBRo.GetDirectTargetEntityHandle(combatUnitEntHan) == ownerEntityHandle);
				}
				else
				{
					// Generic AI path can use ability intent too, so reuse the same targeting logic here.
					if (aiActionIntentDBRo.TryGetIntent(combatUnitEntHan, out _, out _, out _, out var abilityDataGuid, out var targetIntentPosition, out _, out _, out _, out _)
					    && assetLibrary.TryGetData<AbilityData>(abilityDataGuid, out AbilityData abilityData, true))
					{
						var targetInfo = abilityData.GetTargetInfo();
						// Checks whether the owner would be among the targets of the intended
						// ability at the intended position, treating the intending unit as
						// Team.Enemy.
						isTargeted = !triggeringAbilityMovesToTarget &&
						             TargetSelector.ContainsTarget(
							             combatUnitEntHan,
							             Team.Enemy,
							             ownerEntityHandle,
							             targetInfo,
							             false,
							             targetIntentPosition,
							             out _,
							             worldStateRw);
					}
				}

				StatusEffectHelper.DecrementEffectCountdownCount(combatUnitEntHan, ownerEntityHandle, isTargeted, statusEffects, worldEngine, worldStateRw, assetLibrary, worldStateChanges);
			}
		}

		public static void UpdateDirectTargetingForAllUnits(EntityHandle combatZoneEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// Only Enemy-team units have their direct targets re-picked here.
			var enemyTeamUnits = worldState.GetUnitCombatDB().GetUnitsOnTeam(Team.Enemy);
			foreach (var unitEntityHandle in enemyTeamUnits)
			{
				UpdateDirectTargetingForUnit(combatZoneEntityHandle, unitEntityHandle, worldEngine, assetLibrary, worldState, worldStateChanges);
			}
		}

		public static void UpdateDirectTargetingAfterUnitDeath(EntityHandle combatZoneEntityHandle, EntityHandle deadUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			var unitCombatDB = worldState.GetUnitCombatDB();
			var aiActionIntentDBRo = worldState.GetAIActionIntentDBRo();
			var worldBoardDB = worldState.GetWorldBoardDB();
			var enemyTeamUnits = unitCombatDB.GetUnitsOnTeam(Team.Enemy);

			foreach (var enemyTeamUnitEntHandle in enemyTeamUnits)
			{
				var directTargetEntHandle = unitCombatDB.GetDirectTargetEntityHandle(enemyTeamUnitEntHandle);
				// Only enemies whose direct target is the dead unit are re-targeted; all others
				// keep their current target.
				if (directTargetEntHandle == deadUnitHandle)
				{
					// unlock the target before updating. it could be locked at this point if it was a Delayed (or ready at next available opportunity) AOE
					if (unitCombatDB.GetDirectTargetIsLocked(enemyTeamUnitEntHandle))
					{
						unitCombatDB.SetDirectTargetIsLocked(enemyTeamUnitEntHandle, false);
					}

					UpdateDirectTargetingForUnit(combatZoneEntityHandle, enemyTeamUnitEntHandle, worldEngine, assetLibrary, worldState, worldStateChanges);
				}
			}
		}

		static void UpdateDirectTargetingForUnit(EntityHandle combatZoneEntityHandle, EntityHandle enemyUnitEntityHandle, WorldEngine worldEngine, AssetLibrary assetLibrary, WorldState worldState, WorldStateChanges worldStateChanges)
		{
			var worldBoardDBRo = worldState.GetWorldBoardDBRo();
			var aiActionIntentDBRo = worldState.GetAIActionIntentDBRo();
			var position = worldBoardDBRo.GetEntityPosition(enemyUnitEntityHandle);

			// Units with no direct-attack intent, or whose ability guid does not resolve, keep
			// their current target.
			if (aiActionIntentDBRo.TryGetDirectAttackIntent(enemyUnitEntityHandle, out _, out string abilityDataGuid, out TeamAlignment teamAlignment, out TargetFilterMode targetFilterMode, out bool inIntentFlag, out bool _, out Fix inDistance, out Fix inMinRange, out Fix inWidthAcross, out Fix inDepthAcross, out bool inTargetSelfOnly, out string sourceActionNameForLogging, out bool isUserTriggered)
			    && assetLibrary.TryGetData(abilityDataGuid, out AbilityData abilityData, true))
			{
				// The new target is chosen with the direct-attack timing the intent was made with,
				// against the player team, from the unit's current position.
				PickAbilityTarget(enemyUnitEntityHandle, teamAlignment, targetFilterMode, abilityData, inIntentFlag, AIActionTimingType.OnNextTurnDirectAttack, combatZoneEntityHandle, Team.Friendly, position, inTargetSelfOnly, worldEngine, assetLibrary, worldState, worldStateChanges, out _, out _, out _);
			}
		}
	}
}
