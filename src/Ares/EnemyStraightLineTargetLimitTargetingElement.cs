/*
 * Draws a sliced outline strip and an arrow filigree from the enemy toward the unit that the
 * ability's target limit selects, stretching the strip each frame. UpdateTargetParameters asks
 * TargetSelector for that unit and marks the element in range only when it is the living local
 * player. It then replaces the targeting destination with a point pulled back to that unit's edge.
 * UpdateAbility turns the effect toward that point and sizes the strip and arrow from the
 * resulting distance. The strip mesh is made at length 1 and resized through AdjustSize.
 */
using FixedPointy;
using static LansaLix.Ares.SharedSOs.TargetInfo;
using UnityEngine;
using static LansaLix.VisualEffectsSystem;

namespace LansaLix.Ares
{
    public class EnemyStraightLineTargetLimitTargetingElement : TargetingElement
    {
        [SerializeField] private Vector2 filigreeSize = new Vector2(.5f, .5f);
        [SerializeField] private float filigreeOffset = .5f;
        [SerializeField] private float startOffset = .5f;
        /// <summary>
        /// Shortest strip length shown, so the strip stays visible when the target is close.
        /// </summary>
        [SerializeField] private float forcedVisibleLength = 0.5f;
        [AssertNotNull][SerializeField] private TargetAsset outlineAsset;
        [SerializeField] [AssertNotNull] private TextureSlicedMesh slicedOutlineMesh; 
        [SerializeField] [AssertNotNull] private TargetAsset filigreeAsset;

        /// <summary>
        /// Local copy of the in-range state; UpdateAbility applies it again with force each frame.
        /// </summary>
        private bool isInRange;
        
        protected override void InitElement()
        {
            TargetAssets.Add(outlineAsset);
            TargetAssets.Add(filigreeAsset);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            GenerateTargetingAssets(targetElementInfo.targetingInfo, targetElementInfo.abilityId);
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            SetFxPosition(targetElementInfo.positionOrigin);
            
            var lookRotation = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);
            SetFxRotation(lookRotation);

            SetTargetingIsInRange(isInRange, true);
            var lineWidth = targetElementInfo.targetingInfo.GetWidth().ToFloat();

            if (outlineAsset.SharedMesh != null)
            {
                // Example: distance 0.7 minus startOffset 0.5 is 0.2, raised to 0.5. The resize is
                // skipped while the outline has no shared mesh.
                slicedOutlineMesh.AdjustSize(outlineAsset.SharedMesh, lineWidth, Mathf.Max(targetElementInfo.distanceToTargetPos - startOffset, forcedVisibleLength));
            }
            // Matches the strip's far end: with the example values, max(0.7, 1.0) puts the arrow
            // at 1.0, which equals 0.5 start plus 0.5 length.
            filigreeAsset.ElementMeshRenderer.transform.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * Mathf.Max(targetElementInfo.distanceToTargetPos, forcedVisibleLength + startOffset);
            // The strip starts startOffset out from the origin along the target direction.
            outlineAsset.transform.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * startOffset;
        }

        public override void UpdateTargetParameters(EntityHandle ownerEntityHandle, Components comps, TargetElementInfo targetElementInfo, ref Vector3 targetingPositionDestination)
        {
            base.UpdateTargetParameters(ownerEntityHandle, comps, targetElementInfo, ref targetingPositionDestination);

            // Without targeting info, the destination keeps the value the base call gave it.
            if (targetElementInfo.targetingInfo != null)
            {
                var targetPosition = TargetSelector.FindTargetLimitTargetPosition(ownerEntityHandle, targetElementInfo.targetingInfo, targetingPositionDestination.ToFixVec2(), comps.worldStateRo, comps.worldBoardDbRo, comps.totemDbRo, out var targetLimitedEntityHandle).FixVec2ToVector3();
                // Reset first, so no valid limited target means out of range.
                targetElementInfo.isInRange = false;
                
                if (targetLimitedEntityHandle.IsValid)
                {
                    targetElementInfo.isInRange = targetElementInfo.localPlayerEntityHandle == targetLimitedEntityHandle && !comps.unitCombatDbRo.GetIsDead(targetElementInfo.localPlayerEntityHandle);
                    var worldUnitController = comps.entitiesSystem.GetWorldUnitController(targetLimitedEntityHandle);
                    if (worldUnitController != null)
                    {
                        var normalizedTargetingDestination = (targetPosition - targetElementInfo.positionOrigin).normalized;
                        normalizedTargetingDestination.y = 0;
                        
                        var targetLimitToUnitRadius = comps.unitCombatDbRo.GetTargetingRadius(targetLimitedEntityHandle).ToFloat();
                        // Distance from the origin to the target unit's centre minus its targeting
                        // radius, kept between 0.5 and the max range. Example: centre 6 away with
                        // radius 1 gives 5, capped to 4 if the max range is 4.
                        var distanceToTargetFromUnitEdge = Mathf.Clamp((targetElementInfo.positionOrigin - worldUnitController.GetEntityWorldPosition().ToVector3()).magnitude - targetLimitToUnitRadius, 0.5f, targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat());
                        targetPosition = targetElementInfo.positionOrigin + normalizedTargetingDestination * distanceToTargetFromUnitEdge;
                        targetPosition.y = 0;
                    }    
                }
                // Written whenever targeting info exists, even if no valid limited target was
                // found.
                targetingPositionDestination = targetPosition;
            }
        }
        
        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            if (!forceUpdate && setIsInRange == isInRange)
            {
                return;
            }
            
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            
            isInRange = setIsInRange;
            
            outlineAsset.SetInRange(isInRange);
            filigreeAsset.SetInRange(isInRange);
            UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }
        
        private void GenerateTargetingAssets(IReadonly targetingInfo, string abilityId)
        {
            // Placeholder length of 1; UpdateAbility resizes the strip to the real distance.
            var maxRange = 1;
            var lineWidth = targetingInfo.GetWidth().ToFloat();
            var outlineMesh = slicedOutlineMesh.GenerateMesh(1, 1);
            outlineAsset.SetMesh(outlineMesh, abilityId);
            slicedOutlineMesh.AdjustSize(outlineAsset.SharedMesh, lineWidth, maxRange);
            
            var targetingArrowMesh = new Mesh();
            // The arrow quad is shifted back by filigreeOffset from its own origin.
            ProceduralMeshUtils.CreatePlane(targetingArrowMesh, -filigreeSize.x, filigreeSize.y, 1, 1, new Vector2(0, -filigreeOffset));
            filigreeAsset.SetMesh(targetingArrowMesh, abilityId);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            
        }
    }
}
