/*
 * Shows an AI unit's lava puddle aim. SetTargetingActive stores the owner, its transform viewer,
 * the targeting info and a fixed intent position. The next VfxSystemUpdateController builds the
 * element once. After that, every frame recomputes origin, direction, distance and range status
 * for the element. Activating Outro, Hidden or Died starts a coroutine that hides the element,
 * waits two seconds, then hides the controller.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Timeline;
using LansaLix.Ares.SharedSOs;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine.Assertions;

namespace LansaLix.Ares {
	public class LavaPuddleTargetingController : FxTargetingController {
		[SerializeField][AssertNotNull] LavaPuddleTargetingElement lavaPuddleElement;

		EntityHandle ownerEntityHandle = EntityHandle.InvalidEntity;
		readonly TargetElementInfo targetElementInfo = new TargetElementInfo();
		FixVec2 aIIntentTargetWorldPos;
		TargetInfo.IReadonly targetingInfo;
		bool shouldInitialize;
		IDataViewerEntityTransform aiEntityTransformViewer;
		bool isOutroStateActive = false;

		/// <summary>
		/// Only records the request; the element is built on the next update, and the destination
		/// stays fixed at the AI intent position.
		/// </summary>
		public override void SetTargetingActive(
			string setCurrentIntentAbilityId,
			IDataViewerEntityTransform sourceDataViewer,
			AIActionTimingType actionTiming,
			AIActionIntentType actionIntent,
			TargetInfo.IReadonly setTargetingInfo,
			Vector3 setAIIntentTargetWorldPos,
			float maxAbilityDistance
		) {
			ownerEntityHandle = sourceDataViewer.EntityHandle;
			this.aIIntentTargetWorldPos = setAIIntentTargetWorldPos.ToFixVec2();
			this.aiEntityTransformViewer = sourceDataViewer;

			targetElementInfo.abilityId = setCurrentIntentAbilityId;
			targetingInfo = setTargetingInfo;
			targetElementInfo.targetingInfo = targetingInfo;
			TargetingPositionDestination = aIIntentTargetWorldPos.FixVec2ToVector3();
			targetElementInfo.maxAbilityDistance = maxAbilityDistance;
			shouldInitialize = true;
		}

		/// <summary>
		/// Hides the element at once, then after two seconds of replay-system time clears the outro
		/// flag and hides the controller, so IsOutroStateActive stays true during the wait.
		/// </summary>
		IEnumerator DespawnDelay() {
			lavaPuddleElement.SetActive(false);
			yield return new ReplaySystem.UnityTime.WaitForSeconds(2f);
			this.isOutroStateActive = false;
			this.SetVisible(false);
		}
		
		public override void Despawn(bool isVisible = true) {
			if(IsSpawned) {
				DespawnInternal(isVisible);
			}
		}

		public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
			base.VfxSystemUpdateControllerInternal(comps, deltaTime);

			// Nothing happens until SetTargetingActive has supplied an owner and targeting info,
			// or while the owner is missing from the combat database.
			if(ownerEntityHandle.IsInvalid
				|| targetingInfo == null
				|| !comps.unitCombatDbRo.GetHasEntity(ownerEntityHandle)) {
				return;
			}

			// shouldInitialize is cleared here, so InitializeLavaPuddle runs once per
			// SetTargetingActive call.
			if(this.shouldInitialize) {
				this.shouldInitialize = false;
				this.InitializeLavaPuddle();
			}

			if(this.aiEntityTransformViewer != null) {
				TargetingPositionOrigin = aiEntityTransformViewer.GetEntityWorldPosition().ToVector3();

				// Origin follows the AI entity each frame while the destination stays fixed.
				// Example: origin (0, 0, 0) and destination (0, 0, 6) give distance 6 and
				// direction (0, 0, 1).
				targetElementInfo.relativeTargetPos = TargetingPositionDestination - TargetingPositionOrigin;
				targetElementInfo.distanceToTargetPos =  targetElementInfo.relativeTargetPos.magnitude;
				targetElementInfo.toTargetPosDir = targetElementInfo.relativeTargetPos.normalized;

				// Range is tested with the stored fixed-point intent position as the target point.
				targetElementInfo.isInRange = TargetSelector.ContainsTarget(
					ownerEntityHandle,
					Team.Enemy,
					comps.networkSystemRo.LocalEntityHandleInWorld,
					targetingInfo,
					false,
					aIIntentTargetWorldPos,
					out _,
					comps.worldClient.GetWorldStateRo());

				targetElementInfo.positionOrigin = TargetingPositionOrigin;
				lavaPuddleElement.UpdateAbility(targetElementInfo);
			}
		}

		void InitializeLavaPuddle() {
			if(targetingInfo != null) {
				lavaPuddleElement.SetCurrentTargetRangeMode(CurrentRangeMode);
				lavaPuddleElement.SetActive(true);
				lavaPuddleElement.SetIsHiding(false);
				lavaPuddleElement.SetIsHovered(false);
				lavaPuddleElement.SetAbility(targetElementInfo);
			}
		}

		public override bool HasFxState(FxState fxState) {
			switch(fxState) {
				case FxState.Outro:
				case FxState.Hidden:
				case FxState.Died:
					return true;
				default:
					return false;
			}
		}

		public override bool HasOutroState => true;
		public override bool IsOutroStateActive => this.isOutroStateActive;

		/// <summary>
		/// Accepts the same three states HasFxState lists; each marks the outro active and starts
		/// the delayed despawn.
		/// </summary>
		public override bool ActivateFxState(FxState fxState, in PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation) {
			switch(fxState) {
				case FxState.Outro:
				case FxState.Hidden:
				case FxState.Died:
					this.isOutroStateActive = true;
					this.StartCoroutine(this.DespawnDelay());
					return true;
				default:
					return false;
			}
		}
	}
}
