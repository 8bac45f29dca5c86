/*
 * Draws an enemy's direct-target indicator as a line quad running from the enemy toward its
 * current direct target, with a filigree quad at the line's tip. UpdateTargetParameters reads
 * combat state first: it sets isDead, starts the retarget effect when the direct target changes,
 * decides whether the local player is in range and moves the targeting destination to the target's
 * ground position. UpdateAbility then places, turns and stretches the quads each frame. Retarget
 * state in the base class (isPlayingRetargetFx, elapsedCurveTime, retargetFxDuration,
 * retargetAnimCurve) is read by GetRetargetScale to scale the line and by UpdateRetargetFx to
 * scale the filigree.
 */
using System;
using FixedPointy;
using UnityEngine;
using static LansaLix.VisualEffectsSystem;

namespace LansaLix.Ares
{
    public class EnemyDirectTargetTargetingElement : TargetingElement
    {
        [SerializeField] private float lineWidth = .05f;
        /// <summary>
        /// Subtracted from the distance to the target so the line stops short of the target unit.
        /// </summary>
        [SerializeField] [Range(0f, 2f)] private float horizontalOffsetFromTarget = .8f;
        /// <summary>
        /// Sets the filigree quad's size and is also trimmed off the line length so the filigree
        /// fits past the line's end.
        /// </summary>
        [SerializeField] [Range(0.01f, 2f)] private float filigreeSize = .5f;
        /// <summary>
        /// Lower bound on the line's z scale, so the line keeps some length even when the target is
        /// very close.
        /// </summary>
        [SerializeField] private float minLineLength;
        [AssertNotNull][SerializeField] private TargetAsset lineAsset;
        [AssertNotNull][SerializeField] private TargetAsset filigreeAsset;
        /// <summary>
        /// Refreshed on every UpdateTargetParameters call; while set, UpdateAbility and
        /// SetTargetingIsInRange return at once and the visuals keep their last state.
        /// </summary>
        private bool isDead;
        
        protected override void InitElement()
        {
            TargetAssets.Add(lineAsset);
            TargetAssets.Add(filigreeAsset);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            GenerateTargetingAssets(targetElementInfo.abilityId);
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            if (isDead)
            {
                return;
            }
            SetFxPosition(targetElementInfo.positionOrigin);

            // The effect root faces the target, so the line's local z scale below works as its
            // length toward the target.
            var lookRotation = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);
            SetFxRotation(lookRotation);

            SetTargetingIsInRange(IsInRange, true);

            var lineRenderTransform = lineAsset.ElementMeshRenderer.transform;
            var lineScale = lineRenderTransform.localScale;

            // Stays 1 except while the retarget animation plays, when it follows the curve.
            var proportionalRetargetScale = GetRetargetScale();

            // The line's width pulses with the retarget curve.
            lineScale.x = proportionalRetargetScale;
            // Example: distance 5, offset 0.8 and max distance 3 give 4.2, clamped to 3; with
            // scale 1 that makes zValue 3.
            var mathClampLength = Math.Clamp(targetElementInfo.distanceToTargetPos - horizontalOffsetFromTarget, 0f, targetElementInfo.maxAbilityDistance);
            var zValue = (mathClampLength) * proportionalRetargetScale;
            // Continuing the example: 3 minus a filigree size of 0.5 gives a line length of 2.5,
            // kept between minLineLength and the max distance.
            lineRenderTransform.localScale = new Vector3(lineScale.x, lineScale.y, Math.Clamp(zValue - filigreeSize, minLineLength, targetElementInfo.maxAbilityDistance));
            

            // Uses the same clamped length as the line, so the filigree lands on the line's far
            // end in world space.
            filigreeAsset.ElementMeshRenderer.transform.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * Math.Clamp(zValue - filigreeSize, minLineLength, targetElementInfo.maxAbilityDistance);
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            // Parsed as (!forceUpdate && unchanged) || isDead, so a dead owner returns even when
            // forceUpdate is true.
            if (!forceUpdate && setIsInRange == IsInRange || isDead)
            {
                return;
            }
            
            // The base call updates IsInRange, which the asset calls below then read.
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            
            lineAsset.SetInRange(IsInRange);
            filigreeAsset.SetInRange(IsInRange);
            UpdateCombatCenter();
        }

        public override void UpdateTargetParameters(EntityHandle ownerEntityHandle, Components comps, TargetElementInfo targetElementInfo, ref Vector3 targetingPositionDestination)
        {
            // Near death counts as dead; the early return skips the base update, so the
            // destination keeps its incoming value.
            isDead = comps.unitCombatDbRo.GetIsDead(ownerEntityHandle) || comps.unitCombatDbRo.GetIsNearDeath(ownerEntityHandle);
            if (isDead)
            {
                return;
            }
            
            base.UpdateTargetParameters(ownerEntityHandle, comps, targetElementInfo, ref targetingPositionDestination);
            
            var previousTarget = targetElementInfo.directTargetHandle;
            var newTarget = comps.unitCombatDbRo.GetDirectTargetEntityHandle(ownerEntityHandle);
            // The effect only plays when an earlier valid target is replaced; the first assignment
            // from InvalidEntity does not animate.
            if (previousTarget != EntityHandle.InvalidEntity && previousTarget != newTarget)
            {
                StartRetargetFx();
            }
            // Stored so that the next call can compare against it.
            targetElementInfo.directTargetHandle = newTarget;
            // In range only when the local player is the direct target, is within the ability's
            // distance at OnNextTurnDirectAttack timing, and is alive.
            targetElementInfo.isInRange = newTarget == comps.networkSystemRo.LocalEntityHandle && HasTargetInRange(comps, ownerEntityHandle, comps.networkSystemRo.LocalEntityHandle, AIActionTimingType.OnNextTurnDirectAttack, targetElementInfo.maxAbilityDistance) && !comps.unitCombatDbRo.GetIsDead(targetElementInfo.localPlayerEntityHandle);
            
            var worldUnitController = comps.entitiesSystem.GetWorldUnitController(newTarget);
            if (worldUnitController != null)
            {
                // Flattened to the ground plane; if the target has no world unit controller, the
                // destination keeps the value from the base call.
                var targetPosition = worldUnitController.GetEntityWorldPosition().ToVector3();
                targetPosition.y = 0;
                targetingPositionDestination = targetPosition;       
            }
        }

        /// <summary>
        /// Left empty because UpdateAbility sets position, rotation and scale each frame.
        /// </summary>
        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            
        }
        
        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }
        
        /// <summary>
        /// Builds the meshes once per ability; after that UpdateAbility only changes transforms and
        /// scales, never the meshes.
        /// </summary>
        private void GenerateTargetingAssets(string abilityId)
        {
            var lineMesh = new Mesh();
            ProceduralMeshUtils.CreatePlane(lineMesh, -lineWidth, 1, 1, 1, new Vector2(0f, .5f));
            lineAsset.SetMesh(lineMesh, abilityId);

            var cornerMesh = new Mesh();
            ProceduralMeshUtils.CreatePlane(cornerMesh, -filigreeSize, filigreeSize, 1, 1, new Vector2(0f, filigreeSize / 2f));
            filigreeAsset.SetMesh(cornerMesh, abilityId);
        }

        /// <summary>
        /// Returns the line's width factor. If the animation has run past its duration, it also
        /// ends it and resets the filigree scale, matching the end branch in UpdateRetargetFx, so
        /// the reset happens whichever of the two runs first.
        /// </summary>
        private float GetRetargetScale()
        {
            if (!isPlayingRetargetFx)
            {
                return 1f;
            }

            if (elapsedCurveTime > retargetFxDuration)
            {
                isPlayingRetargetFx = false;
                filigreeAsset.transform.localScale = Vector3.one;
                return 1f;
            }

            // Example: 0.15 s elapsed of a 0.3 s duration gives 0.5 on the curve.
            var normalizedTime = Mathf.Clamp(elapsedCurveTime / retargetFxDuration, 0, 1f);
            return retargetAnimCurve.Evaluate(normalizedTime);
        }

        public override void UpdateRetargetFx()
        {
            if (!isPlayingRetargetFx)
            {
                return;
            }
            
            // Time advances only here, once per call, by the frame's delta time.
            elapsedCurveTime += Time.deltaTime;
            if (elapsedCurveTime > retargetFxDuration)
            {
                isPlayingRetargetFx = false;
                filigreeAsset.transform.localScale = Vector3.one;
                return;
            }
            var normalizedTime = Mathf.Clamp(elapsedCurveTime / retargetFxDuration, 0, 1f);
            var proportionalRetargetScale = retargetAnimCurve.Evaluate(normalizedTime);
            // Uniform scale keeps the filigree's shape while it pulses.
            filigreeAsset.transform.localScale = new Vector3(proportionalRetargetScale, proportionalRetargetScale, proportionalRetargetScale);
        }
    }
}
