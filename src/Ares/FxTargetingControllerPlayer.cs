/*
 * Drives the local player's ability-targeting and gamepad world-ping visuals. SetTargetingActive
 * and SetWorldPingActive choose a mode, reveal the controller and raise shouldUpdateActiveState.
 * Each VfxSystemUpdateController call does one of two things. In ping mode it moves the ping
 * element from the local unit toward the reticle offset. Otherwise, while the player is alive in
 * an unfinished combat that is being targeted, it refills the shared targetElementInfo and pushes
 * it to the element for the current range mode.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.Assertions;
using FixedPointy;
using Unity.Mathematics;
using LansaLix;
using UnityEngine.Timeline;
using QFSW.QC;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
	[AddComponentMenu("FxTargetingController Player", 32)]
	public class FxTargetingControllerPlayer : FxTargetingController {
		/// <summary>
		/// Reused across frames. UpdateTargetingParams writes it, UpdateTarget and
		/// UpdateActiveState read it, and the ping branch stores the unit position in it; stale
		/// fields keep last values.
		/// </summary>
		private readonly TargetElementInfo targetElementInfo = new TargetElementInfo();
		/// <summary>
		/// Raised by both activation methods and cleared only in UpdateActiveState, so the element
		/// setup there runs once per activation, on the first targeting frame.
		/// </summary>
		private bool shouldUpdateActiveState = false;


		/// <summary>
		/// Clears the ping flag so the update loop takes the targeting path, and hides the ping
		/// element so only one mode is shown.
		/// </summary>
		public void SetTargetingActive(Vector3 sourcePosition) {
			IsTargeting = true;

			if(!IsVisible) {
				this.Play();
			}

			IsGamepadWorldPinging = false;

			TargetingPositionOrigin = sourcePosition;
			shouldUpdateActiveState = true;

			if(pingTargetingElement != null) {
				pingTargetingElement.SetActive(false);
				pingTargetingElement.SetIsHiding(true);
			}
		}

		public override void SetTargetingInactive() {
			base.SetTargetingInactive();

			if(FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement)) {
				targetingElement.SetActive(false);
				targetingElement.SetIsHiding(true);
			}
		}

		public override void SetGamepadWorldPingInactive() {
			base.SetGamepadWorldPingInactive();

			if(pingTargetingElement != null) {
				pingTargetingElement.SetActive(false);
				pingTargetingElement.SetIsHiding(true);
			}
		}

		public void SetWorldPingOverheadSelectionActive(bool setIsActive) {
			IsGamepadWorldPingSelectionActive = setIsActive;

			if(pingTargetingElement != null) {
				pingTargetingElement.SetPingSelectionIsActive(setIsActive);
			}
		}

		/// <summary>
		/// The ping info is fixed to a medium target facing forward, with origin and destination
		/// both at sourcePosition; the update loop moves them every frame.
		/// </summary>
		public void SetWorldPingActive(Vector3 sourcePosition) {
			IsGamepadWorldPinging = true;

			if(!IsVisible) {
				this.Play();
			}

			TargetingPositionOrigin = sourcePosition;
			shouldUpdateActiveState = true;

			pingTargetInfo.abilityId = "ping";
			pingTargetInfo.toTargetPosDir = Vector3.forward;
			pingTargetInfo.targetSize = GenericEntitySize.Medium;

			pingTargetInfo.positionOrigin = sourcePosition;
			pingTargetInfo.positionOrigin.y = TargetingPositionOrigin.y;
			pingTargetInfo.positionDestination = sourcePosition;
			pingTargetInfo.positionDestination.y = TargetingPositionOrigin.y;

			if(pingTargetingElement != null) {
				pingTargetingElement.SetActive(true);
				pingTargetingElement.SetIsHiding(false);
				pingTargetingElement.SetAbility(pingTargetInfo);
			}
		}

		public override void Despawn(bool isVisible = true) {
			IsGamepadWorldPinging = false;
			IsTargeting = false;

			DespawnTargetingInternal(isVisible);
		}

		public override void VfxSystemInitController(
			VisualEffectsSystem.State.IFxRequest fxRequest = null,
			VisualEffectsSystem.Components comps = null) {
			if(!IsVfxInitialized) {
				VfxSystemInitializeTargetingControllerInternal(fxRequest, comps);
			}
		}

		public override void VfxSystemDeinitController() {
			IsGamepadWorldPinging = false;
			IsTargeting = false;
			
			if(IsVfxInitialized) {
				this.VfxSystemDeinitializeTargetingControllerInternal();
			}
		}

		/// <summary>
		/// Picks the element from the targeting system's range mode, not CurrentRangeMode. The
		/// range mode is adopted and the ability set only when an ability id exists; otherwise the
		/// element is only unhidden.
		/// </summary>
		void UpdateActiveState(VisualEffectsSystem.Components comps) {
			shouldUpdateActiveState = false;

			var targetingSystemRo = comps.targetingSystemRo;
			var newRange = targetingSystemRo.GetTargetInfo().GetRangeMode();
			if(FxTargetingElements.TryGetValue(newRange, out var targetingElement)) {
				targetingElement.SetIsHiding(false);
				targetingElement.SetTargetingIsInRange(targetElementInfo.isInRange);

				if(!string.IsNullOrEmpty(targetingSystemRo.AbilityId)) {
					this.SetTargetingRangeMode(newRange);
					targetingElement.SetAbility(targetElementInfo);
				}
			}
		}

		public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
			// Ping mode returns early, skipping the combat checks and targeting refresh, so a
			// pending shouldUpdateActiveState waits until a targeting frame.
			if(IsGamepadWorldPinging) {
				var targetingSystemRo = comps.targetingSystemRo;
				var pingVirtualReticleOffset = targetingSystemRo.GetGamepadVirtualReticleOffset();
				var unitController = comps.entitiesSystem.GetWorldUnitController(
					comps.networkSystemRo.LocalEntityHandleInWorld);
				if(unitController != null) {
					targetElementInfo.localUnitPosition = unitController.GetEntityWorldPosition().ToVector3();
				}

				// The 2D reticle offset adds x to world x and y to world z. Example: unit (10, 1,
				// 5), origin height 0.5, offset (2, -1) give origin (10, 0.5, 5), destination (12,
				// 0.5, 4).
				pingTargetInfo.positionOrigin = targetElementInfo.localUnitPosition;
				pingTargetInfo.positionOrigin.y = TargetingPositionOrigin.y;
				pingTargetInfo.positionDestination = pingTargetInfo.positionOrigin;
				pingTargetInfo.positionDestination.x += pingVirtualReticleOffset.x;
				pingTargetInfo.positionDestination.z += pingVirtualReticleOffset.y;

				if(pingTargetingElement != null) {
					pingTargetingElement.UpdatePing(comps.worldStateRoPredicted, comps.entitiesSystem, targetingSystemRo, comps.assetLibrary, pingTargetInfo);
				}
				return;
			}

			// Targeting visuals update only while the local player is alive in a combat zone whose
			// combat is unfinished.
			var combatZoneEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.networkSystemRo.LocalEntityHandleInWorld);
			if(combatZoneEntityHandle.IsInvalid || CombatZoneDBHelper.IsCombatFinished(combatZoneEntityHandle, comps.combatZoneDbRo)) {
				return;
			}

			if(comps.unitCombatDbRo.GetIsDead(comps.networkSystemRo.LocalEntityHandleInWorld)) {
				return;
			}
			
			if(comps.targetingSystemRo.GetIsTargeting()) {
				UpdateTargetingParams(comps);
				UpdateTarget();

				if(shouldUpdateActiveState) {
					UpdateActiveState(comps);
				}
			}
		}

		/// <summary>
		/// Gathers this frame's targeting data into targetElementInfo. Only the targeting info and
		/// mutation flag are always set; the rest is filled only when a caster or totem handle is
		/// found. A failed size lookup also keeps the old scale.
		/// </summary>
		void UpdateTargetingParams(
			VisualEffectsSystem.Components comps) {
			var targetingSystemRo = comps.targetingSystemRo;
			var targetingInfo = targetingSystemRo.GetTargetInfo();
			var unitCombatDbRo = comps.unitCombatDbRo;
			var worldStateRo = comps.worldStateRo;
			var localEntityHandleInCombat = comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.networkSystemRo.LocalEntityHandle);
			var worldBoardPosition = comps.worldBoardDbRo.GetEntityPosition(localEntityHandleInCombat).FixVec2ToVector3();
			var totemDbRo = comps.totemDbRo;

			targetElementInfo.targetingInfo = targetingInfo;
			targetElementInfo.currentTargetInfoIsMutated = targetingSystemRo.CurrentTargetInfoIsMutated;

			if(TotemHelper.TryGetCasterOrTotemEntityHandle(
				targetElementInfo.targetingInfo,
				comps.networkSystemRo.LocalEntityHandle,
				totemDbRo,
				out var totemEntityHandle)) {
				// Position comes from the unit controller, falling back to a totem controller; if
				// neither exists the previous position stays.
				var unitController = comps.entitiesSystem.GetWorldUnitController(totemEntityHandle);
				if(unitController != null) {
					targetElementInfo.localUnitPosition = unitController.GetEntityWorldPosition().ToVector3();
				} else {
					var totemController = comps.entitiesSystem.GetWorldTotemController(totemEntityHandle);
					if(totemController != null) {
						targetElementInfo.localUnitPosition = totemController.GetEntityWorldPosition().ToVector3();
					}
				}

				if(targetElementInfo.targetingInfo.SecondaryTargetAbility != null) {
					// Resolves the secondary ability's target info and mutation state for the same
					// caster or totem handle; without a secondary ability these fields are reset
					// so stale data is not reused.
					targetElementInfo.secondaryTargetInfo = AbilityDBHelper.GetTargetInfoDefaultOrMutation(
						targetElementInfo.targetingInfo.SecondaryTargetAbility,
						totemEntityHandle,
						comps.statusEffectDbRo,
						out _,
						out var secondaryTargetIsMutated);
					targetElementInfo.secondaryTargetAbilityId = targetElementInfo.targetingInfo.SecondaryTargetAbility.Guid;
					targetElementInfo.secondaryTargetIsMutated = secondaryTargetIsMutated;
					targetElementInfo.hasSecondaryTargetAbility = true;
				} else {
					targetElementInfo.hasSecondaryTargetAbility = false;
					targetElementInfo.secondaryTargetInfo = null;
				}

				CurrentRangeMode = targetElementInfo.targetingInfo.GetRangeMode();

				targetElementInfo.pointerPos = targetingSystemRo.GetPointerPos().FixVec2ToVector3();

				// Distance is taken before the positions are flattened and before normalizing.
				// Example: unit (0, 0, 0) and pointer (3, 0, 4) give distance 5 and direction
				// (0.6, 0, 0.8).
				targetElementInfo.toTargetPosDir = targetElementInfo.pointerPos - targetElementInfo.localUnitPosition;

				targetElementInfo.positionOrigin = targetElementInfo.localUnitPosition;
				targetElementInfo.positionOrigin.y = TargetingPositionOrigin.y;
				targetElementInfo.positionDestination = targetElementInfo.pointerPos;
				targetElementInfo.positionDestination.y = TargetingPositionOrigin.y;
				targetElementInfo.distanceToTargetPos = targetElementInfo.toTargetPosDir.magnitude;
				targetElementInfo.toTargetPosDir.Normalize();
				targetElementInfo.isInRange = TargetSelector.IsValid(
					targetingSystemRo.GetEntityHandle(),
					targetingInfo,
					targetingSystemRo.GetPointerPos(),
					worldStateRo);

				targetElementInfo.hasValidTarget = comps.targetingSystemRo.GetTargetUnitHandles().Count > 0;

				targetElementInfo.combatCenter = worldBoardPosition;
				targetElementInfo.maxAbilityDistance = targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
				targetElementInfo.abilityId = targetingSystemRo.AbilityId;
				targetElementInfo.localUnitRadius = unitCombatDbRo.GetTargetingRadius(comps.networkSystemRo.LocalEntityHandle).ToFloat();
				targetElementInfo.localPlayerEntityHandle = comps.networkSystemRo.LocalEntityHandleInWorld;

				if(TryGetUnitSizeScale(comps.networkSystemRo.LocalEntityHandle, comps.worldStateRo, comps.assetLibrary, out var localUnitSizeScale, out var targetSize)) {
					targetElementInfo.localUnitSizeScale = localUnitSizeScale;
					targetElementInfo.targetSize = targetSize;
				}
				
				UpdateDynamicTargetingInfo(comps);
			}
		}


		/// <summary>
		/// Does nothing if no element exists for the current range mode. The destination is passed
		/// as a local copy, so TargetingPositionDestination is not changed here.
		/// </summary>
		void UpdateDynamicTargetingInfo(VisualEffectsSystem.Components comps) {
			if(!FxTargetingElements.TryGetValue(CurrentRangeMode, out var targetingElement)) {
				return;
			}

			var updatedDestination = TargetingPositionDestination;

			targetingElement.UpdateTargetParameters(BoundViewerEntityHandle, comps, targetElementInfo, ref updatedDestination);
		}


		/// <summary>
		/// Applies this frame's range state and origin to the element for the targeting info's
		/// range mode; the ability is updated only when an ability id is set.
		/// </summary>
		void UpdateTarget() {
			if(FxTargetingElements.TryGetValue(targetElementInfo.targetingInfo.GetRangeMode(), out var targetingElement)) {
				targetingElement.SetIsHiding(false);
				targetingElement.SetTargetingIsInRange(targetElementInfo.isInRange);
				targetingElement.SetFxPosition(targetElementInfo.positionOrigin);

				if(!string.IsNullOrEmpty(targetElementInfo.abilityId)) {
					targetingElement.UpdateAbility(targetElementInfo);
				}
			}
		}


		static readonly Vector3 unitSmallScale = new Vector3(1.35f, 1.0f, 1.35f);
		static readonly Vector3 unitMediumScale = new Vector3(2.2f, 1.0f, 2.2f);
		static readonly Vector3 unitLargeScale = new Vector3(4.2f, 1.0f, 4.2f);
		static readonly Vector3 unitExtraLargeScale = new Vector3(7.2f, 1.0f, 7.2f);


		/// <summary>
		/// Always returns a scale; sizes outside the four listed fall back to the medium scale.
		/// </summary>
		public static Vector3 TryGetUnitSizeScale(GenericEntitySize size) {
			return size switch {
				GenericEntitySize.Small		=> unitSmallScale,
				GenericEntitySize.Medium	=> unitMediumScale,
				GenericEntitySize.Large		=> unitLargeScale,
				GenericEntitySize.ExtraLarge=> unitExtraLargeScale,
				_							=> unitMediumScale,
			};
		}

		/// <summary>
		/// Scaling Vector3.one by a table entry yields that entry, e.g. Large gives (4.2, 1, 4.2).
		/// It returns false with (1, 1, 1) and Small when the lookup fails. An unmatched size
		/// returns true with those defaults.
		/// </summary>
		public static bool TryGetUnitSizeScale(EntityHandle targetEntityHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out Vector3 unitSizeScale, out GenericEntitySize fXTargetSize) {
			unitSizeScale = Vector3.one;
			fXTargetSize = GenericEntitySize.Small;

			if(worldStateRo.GetScriptableObjectDBRo().TryGetGuid(targetEntityHandle, out var unitId, false)
			&&	assetLibrary.TryGetData<UnitData>(unitId, out var unitData, true)) {
				switch(unitData.GetGenericSize()) {
					case GenericEntitySize.Small:
						unitSizeScale.Scale(unitSmallScale);
						fXTargetSize = GenericEntitySize.Small;
						break;
					case GenericEntitySize.Medium:
						unitSizeScale.Scale(unitMediumScale);
						fXTargetSize = GenericEntitySize.Medium;
						break;
					case GenericEntitySize.Large:
						unitSizeScale.Scale(unitLargeScale);
						fXTargetSize = GenericEntitySize.Large;
						break;
					case GenericEntitySize.ExtraLarge:
						unitSizeScale.Scale(unitExtraLargeScale);
						fXTargetSize = GenericEntitySize.ExtraLarge;
						break;
				}
				return true;
			}

			return false;
		}
	}
}
