/*
 * Draws a player's skillshot aim indicator: a wide outline, a thin centre line and an end filigree
 * laid from the caster toward the first targeted unit, plus an optional secondary indicator. The
 * secondary indicator is a second skillshot outline, a straight-line outline or a ring of radial
 * filigrees. GenerateTargetingAssets builds the meshes for an ability. UpdateTargetParameters
 * computes the aim direction, clamped destination and distances and stores them on the
 * TargetElementInfo, and UpdateAbility then places, rotates and resizes the meshes from those
 * stored values. The in-range state lives in the isInRange field and is pushed to the primary
 * assets by SetTargetingIsInRange.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using Color = UnityEngine.Color;
using Mesh = UnityEngine.Mesh;
using PrimitiveType = UnityEngine.PrimitiveType;
using Quaternion = UnityEngine.Quaternion;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace LansaLix.Ares {
    /// <summary>
    /// The secondary mode comes from secondaryTargetInfo.GetRangeMode(): SecondarySkillshot and
    /// SecondaryStraightLine each have their own outline parent, and every other mode falls back to
    /// the radial filigree parent.
    /// </summary>
    public class PlayerSkillshotTargetingElement : TargetingElement {
        /// <summary>
        /// [outlineAsset] - Thick line that stretches from the outside of the player's combat circle to 
        /// </summary>
        [SerializeField]
        [AssertNotNull] private TargetAsset outlineAsset;
        /// <summary>
        /// Builds outlineAsset's mesh, which UpdateAbility later stretches to the ability width and
        /// the aim distance.
        /// </summary>
        [AssertNotNull]
        [SerializeField] private TextureSlicedMesh slicedOutlineMesh;
        [SerializeField]       
        [AssertNotNull] private TargetAsset lineAsset;
        /// <summary>
        /// Stretched to lineWidth and to the outline length minus filigreeOffset and
        /// arrowLineOffset, so the centre line is shorter than the outline by those two offsets.
        /// </summary>
        [SerializeField]
        [AssertNotNull] private TextureSlicedMesh slicedLineMesh;
        /// <summary>
        /// [filigreeAsset] - filigree that lays at end of the outline & anchors the outline
        /// </summary>
        [SerializeField]
        [AssertNotNull] private TargetAsset filigreeAsset;
        /// <summary>
        /// Distance the filigree sits back from the aim point; also subtracted from the centre
        /// line's length.
        /// </summary>
        [SerializeField] private float filigreeOffset = 0.5f;
        /// <summary>
        /// Size handed to ProceduralMeshUtils.CreatePlane when the filigree mesh is built in
        /// GenerateTargetingAssets.
        /// </summary>
        [SerializeField] private Vector2 filigreeSize = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Ring of filigrees shown for any secondary range mode other than the two outline modes,
        /// sized by secondaryTargetRange.
        /// </summary>
        [AssertNotNull]
        [SerializeField]  private RadialFiligrees secondaryRadialTargetAsset;
        [SerializeField]       
        [AssertNotNull] private Transform secondaryRadialTargetParent;
        [AssertNotNull]
        [SerializeField] private TargetAsset secondarySkillshotOutlineAsset;
        [SerializeField] 
        [AssertNotNull] private TextureSlicedMesh secondarySkillshotSlicedOutlineMesh;
        [SerializeField]
        [AssertNotNull] private Transform secondarySkillshotTargetParent;
        [SerializeField] 
        [AssertNotNull] private Transform secondaryStraightLineTargetParent;
        [SerializeField]
        [AssertNotNull] private TargetAsset secondaryStraightLineOutlineAsset;
        [AssertNotNull]
        [SerializeField] private TextureSlicedMesh secondaryStraightLineSlicedOutlineMesh;

        /// <summary>
        /// Gap between positionOrigin and the start of the indicator; subtracted from the aim
        /// distance when the outline is sized.
        /// </summary>
        [SerializeField] private float startOffset = 0.5f;
        /// <summary>
        /// Lower bound on the outline length, so the indicator stays visible when the target is
        /// closer than startOffset.
        /// </summary>
        [SerializeField] private float forcedVisibleLength = 0.5f;
        [SerializeField] private float lineWidth = 0.05f;
        /// <summary>
        /// Extra amount cut from the centre line beyond filigreeOffset.
        /// </summary>
        [SerializeField] private float arrowLineOffset = 0.5f;
        [AssertNotNull]
        [SerializeField] private TargetAsset secondaryStraightLineFiligreeAsset;

        /// <summary>
        /// Last in-range state applied by SetTargetingIsInRange; a new value equal to this one is
        /// ignored unless the call is forced.
        /// </summary>
        private bool isInRange;

        /// <summary>
        /// Max range of the secondary ability in the two outline modes, or half its width (a
        /// radius) in radial mode; set by GenerateTargetingAssets and by
        /// SetInitialPositionsAndRotations with the same rule.
        /// </summary>
        private float secondaryTargetRange;

        /// <summary>
        /// Registers the primary and secondary assets in the shared TargetAssets list; the radial
        /// filigree set adds its own pieces through AddAssets.
        /// </summary>
        protected override void InitElement() {
            TargetAssets.Add(outlineAsset);
            TargetAssets.Add(lineAsset);
            TargetAssets.Add(filigreeAsset);
            secondaryRadialTargetAsset.AddAssets(TargetAssets);
            TargetAssets.Add(secondarySkillshotOutlineAsset);
            TargetAssets.Add(secondaryStraightLineOutlineAsset);
            TargetAssets.Add(secondaryStraightLineFiligreeAsset);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo) {
            GenerateTargetingAssets(targetElementInfo, targetElementInfo.abilityId);
        }

        /// <summary>
        /// Aims at the first handle from the targeting system that has a WorldUnitController and
        /// stops after it; the other handles are read only by the secondary skillshot. With no
        /// targets it projects the current direction out to full range and writes that point to
        /// targetingDestination, which the targeted branch leaves unchanged.
        /// </summary>
        public override void UpdateTargetParameters(EntityHandle ownerEntityHandle, VisualEffectsSystem.Components comps,
            TargetElementInfo targetElementInfo, ref Vector3 targetingDestination) {
            if (targetElementInfo.targetingInfo == null) {
                return;
            }

            IReadOnlyCollection<EntityHandle> targetUnits = comps.targetingSystemRo.GetTargetUnitHandles();
            targetElementInfo.isInRange = false;
            if (targetUnits.Count > 0) {
                targetElementInfo.isInRange = true;
                foreach (EntityHandle unit in targetUnits) {
                    WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(unit);
                    if (worldUnitController != null) {
                        Vector3 unitPosition = worldUnitController.GetEntityWorldPosition().ToVector3();
                        targetElementInfo.toTargetPosDir = (unitPosition - targetElementInfo.positionOrigin).normalized;
                        // Zeroing y after normalizing keeps the direction flat, so when origin and
                        // unit differ in height the vector ends up shorter than one.
                        targetElementInfo.toTargetPosDir.y = 0f;
                        float targetingRadius = comps.unitCombatDbRo.GetTargetingRadius(unit).ToFloat();
                        // The distance stops at the edge of the unit's targeting radius, is
                        // floored at 0.5 and capped at max range: 6 from the unit, radius 1, max
                        // range 4 gives min(max(5, 0.5), 4) = 4.
                        float distance = Mathf.Max((targetElementInfo.positionOrigin - unitPosition).magnitude - targetingRadius, 0.5f);
                        distance = Mathf.Min(distance,
                            targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat());
                        targetElementInfo.positionDestination
                            = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * distance;
                        // Height is copied from offsetRoot.y before distanceToTargetPos is
                        // measured, so any height difference is part of that distance.
                        targetElementInfo.positionDestination.y = offsetRoot.y;
                        targetElementInfo.distanceToTargetPos
                            = (targetElementInfo.positionDestination - targetElementInfo.positionOrigin).magnitude;
                        if (targetElementInfo.hasSecondaryTargetAbility) {
                            UpdateSecondaryTargetParameters(comps, targetElementInfo, unitPosition, targetUnits);
                        }
                        else {
                            // Without a secondary ability all three secondary parents are hidden.
                            secondarySkillshotTargetParent.gameObject.SetActive(false);
                            secondaryRadialTargetParent.gameObject.SetActive(false);
                            secondaryStraightLineTargetParent.gameObject.SetActive(false);
                        }
                        break;
                    }
                }
            }
            else {
                // No target: the secondary indicators are hidden and the aim runs along the last
                // stored toTargetPosDir to the ability's full max range at y = 0.
                secondaryRadialTargetParent.gameObject.SetActive(false);
                secondarySkillshotTargetParent.gameObject.SetActive(false);
                secondaryStraightLineTargetParent.gameObject.SetActive(false);

                var range = targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
                var destination = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * range;
                destination.y = 0f;
                targetingDestination = destination;
                targetElementInfo.distanceToTargetPos
                    = (targetingDestination - targetElementInfo.positionOrigin).magnitude;
            }
        }

        /// <summary>
        /// Shows exactly one secondary parent chosen by range mode and places it at the primary
        /// destination. For the two outline modes it also stores in distanceToSecondaryTargetPos
        /// how far the secondary target lies from that destination, which UpdateAbility uses as the
        /// secondary outline length.
        /// </summary>
        private void UpdateSecondaryTargetParameters(VisualEffectsSystem.Components comps,
            TargetElementInfo targetElementInfo, Vector3 unitPosition, IReadOnlyCollection<EntityHandle> targetUnits) {
            // find target position       
            RangeMode rangeMode = targetElementInfo.secondaryTargetInfo.GetRangeMode();
            secondarySkillshotTargetParent.gameObject.SetActive(rangeMode == RangeMode.SecondarySkillshot);
            secondaryStraightLineTargetParent.gameObject.SetActive(rangeMode == RangeMode.SecondaryStraightLine);
            secondaryRadialTargetParent.gameObject.SetActive(rangeMode != RangeMode.SecondarySkillshot && rangeMode != RangeMode.SecondaryStraightLine);
            
            // Looking toward -forward turns the ring half a turn about the up axis; only the
            // radial case applies it.
            Quaternion rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);

            switch (rangeMode) {
                case RangeMode.SecondarySkillshot:
                    // The selector is asked for the secondary position starting from the primary
                    // unit's position.
                    var targetPos = TargetSelector.FindTargetPosition(targetElementInfo.localPlayerEntityHandle,
                        targetElementInfo.secondaryTargetInfo, unitPosition.ToFixVec2(), comps.worldStateRo,
                        comps.worldBoardDbRo, comps.totemDbRo);
                    FixVec2 targetPosToUse = targetPos;
                    // The counter skips the first handle, and a second handle's board position
                    // replaces the selector result: targets [A, B] run the outline to B, while [A]
                    // alone runs it to the selector position.
                    int currentTarget = 0;
                    foreach (EntityHandle target in targetUnits) {
                        if (currentTarget > 0) {
                            targetPosToUse = comps.worldBoardDbRo.GetEntityPosition(target);
                            break;
                        }

                        currentTarget++;
                    }
                   
                    targetElementInfo.distanceToSecondaryTargetPos
                        = (targetElementInfo.positionDestination - targetPosToUse.FixVec2ToVector3()).magnitude;
                    secondarySkillshotTargetParent.position = targetElementInfo.positionDestination;
                    secondarySkillshotOutlineAsset.SetInRange(true);
                    break;
                case RangeMode.SecondaryStraightLine:
                    var targetLinePos = TargetSelector.FindTargetPosition(targetElementInfo.localPlayerEntityHandle,
                        targetElementInfo.secondaryTargetInfo, unitPosition.ToFixVec2(), comps.worldStateRo,
                        comps.worldBoardDbRo, comps.totemDbRo);

                    targetElementInfo.distanceToSecondaryTargetPos
                        = (targetElementInfo.positionDestination - targetLinePos.FixVec2ToVector3()).magnitude;
                    secondaryStraightLineTargetParent.position = targetElementInfo.positionDestination;
                    secondaryStraightLineOutlineAsset.SetInRange(true);
                    break;
                default:
                    secondaryRadialTargetParent.rotation = rotation;
                    secondaryRadialTargetParent.position = targetElementInfo.positionDestination;
                    // The ring radius is the secondaryTargetRange set when the meshes were
                    // generated.
                    secondaryRadialTargetAsset.SetInRange(true, secondaryTargetRange);
                    break;
            }
        }

        /// <summary>
        /// Lays out the meshes from the direction and distances that UpdateTargetParameters last
        /// stored on targetElementInfo.
        /// </summary>
        public override void UpdateAbility(TargetElementInfo targetElementInfo) {
            SetFxPosition(targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * startOffset);
            var rotation = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);
            SetFxRotation(rotation);
            
            // Forcing reapplies the stored in-range state to the assets on each call, even when it
            // has not changed.
            SetTargetingIsInRange(isInRange, true);
            
            float width = targetElementInfo.targetingInfo.GetWidth().ToFloat();
            // The outline excludes the startOffset gap but never drops below forcedVisibleLength:
            // distanceToTargetPos 0.8 with startOffset 0.5 gives 0.3, which the default raises to
            // 0.5.
            var distance = Mathf.Max(targetElementInfo.distanceToTargetPos - startOffset, forcedVisibleLength);

            if (outlineAsset.SharedMesh != null) {
                slicedOutlineMesh.AdjustSize(outlineAsset.SharedMesh, width, distance);
            }

            if (lineAsset.SharedMesh != null) {
                // With the default offsets the centre line is 1 shorter than the outline and
                // clamps to 0 while the outline is at its forced minimum of 0.5.
                slicedLineMesh.AdjustSize(lineAsset.SharedMesh, lineWidth,
                    Mathf.Max(distance - filigreeOffset - arrowLineOffset, 0f));
            }

            // The filigree is set in world space filigreeOffset short of the aim point, and the
            // floor keeps it at the end of a forced-length outline. With the defaults,
            // distanceToTargetPos 4 puts it 3.5 from the origin, and any distance under 1 puts it
            // at 0.5.
            filigreeAsset.ElementMeshRenderer.transform.position
                = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir
                    * Mathf.Max(targetElementInfo.distanceToTargetPos - filigreeOffset,
                        forcedVisibleLength + startOffset - filigreeOffset);
            
            // Only the two outline modes are resized here; the radial ring keeps the radius it was
            // given in UpdateSecondaryTargetParameters.
            if (targetElementInfo.hasSecondaryTargetAbility) {
                switch (targetElementInfo.secondaryTargetInfo.GetRangeMode()) {
                    case RangeMode.SecondarySkillshot:
                        if (secondarySkillshotOutlineAsset.SharedMesh != null) {
                            secondarySkillshotSlicedOutlineMesh.AdjustSize(secondarySkillshotOutlineAsset.SharedMesh,
                                targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat(),
                                targetElementInfo.distanceToSecondaryTargetPos);
                        }
                        break;
                    case RangeMode.SecondaryStraightLine:
                        if (secondaryStraightLineOutlineAsset.SharedMesh != null) {
                            secondaryStraightLineSlicedOutlineMesh.AdjustSize(secondaryStraightLineOutlineAsset.SharedMesh,
                                targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat(),
                                targetElementInfo.distanceToSecondaryTargetPos);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged and the call is not forced. Otherwise it calls
        /// the base, stores the state, pushes it to the outline, line and filigree, and refreshes
        /// the combat center; the secondary assets are not touched here.
        /// </summary>
        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false) {
            if (!forceUpdate && setIsInRange == isInRange) {
                return;
            }
            
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            
            isInRange = setIsInRange;

            outlineAsset.SetInRange(isInRange);
            lineAsset.SetInRange(isInRange);
            filigreeAsset.SetInRange(isInRange);
            UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive) {
            gameObject.SetActive(setIsActive);
        }

        /// <summary>
        /// Builds the primary meshes with one texture repeat in each direction, a new filigree
        /// plane, and the secondary mesh for the current range mode, then refreshes the combat
        /// center.
        /// </summary>
        private void GenerateTargetingAssets(TargetElementInfo targetElementInfo, string abilityId) {
            int texRepeatX = 1;
            int texRepeatY = 1;

            outlineAsset.SetMesh(slicedOutlineMesh.GenerateMesh(texRepeatX, texRepeatY), abilityId);
            lineAsset.SetMesh(slicedLineMesh.GenerateMesh(texRepeatX, texRepeatY), abilityId);

            // Each call creates a new Mesh for the filigree plane, sized from filigreeSize.
            Mesh mesh = new Mesh();
            ProceduralMeshUtils.CreatePlane(mesh, -filigreeSize.x, filigreeSize.y, 1, 1, 
                new Vector2(0f, -filigreeSize.y / 2));
            filigreeAsset.SetMesh(mesh, abilityId);

            if (targetElementInfo.hasSecondaryTargetAbility) {
                switch (targetElementInfo.secondaryTargetInfo.GetRangeMode()) {
                    case RangeMode.SecondarySkillshot:
                        secondaryTargetRange = targetElementInfo.secondaryTargetInfo.GetRangeRo().GetMaxRange().ToFloat();
                        // The secondary outline mesh gets the secondary ability width in the
                        // argument where the primary meshes get texRepeatX.
                        secondarySkillshotOutlineAsset.SetMesh((secondarySkillshotSlicedOutlineMesh.GenerateMesh(
                            targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat(), texRepeatY)), abilityId);
                        break;
                    case RangeMode.SecondaryStraightLine:
                        secondaryTargetRange = targetElementInfo.secondaryTargetInfo.GetRangeRo().GetMaxRange().ToFloat();
                        secondaryStraightLineOutlineAsset.SetMesh(secondaryStraightLineSlicedOutlineMesh.GenerateMesh(
                            targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat(), texRepeatY), abilityId);
                        break;
                    default:
                        // Radial mode treats the secondary width as a diameter: a width of 4 gives
                        // a ring of radius 2, built over the full 360 degrees.
                        secondaryTargetRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() / 2;
                        secondaryRadialTargetAsset.CreateRadialFiligrees(abilityId, 360f, 0f, secondaryTargetRange);
                        break;
                }
            }
            
            UpdateCombatCenter();
        }

        /// <summary>
        /// Recomputes secondaryTargetRange for the current mode and, for the radial ring only,
        /// resets the filigree rotations and positions to that radius.
        /// </summary>
        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo) {
            if (targetElementInfo.hasSecondaryTargetAbility) {
                RangeMode rangeMode = targetElementInfo.secondaryTargetInfo.GetRangeMode();
                if (rangeMode != RangeMode.SecondarySkillshot && rangeMode != RangeMode.SecondaryStraightLine) {
                    secondaryTargetRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() / 2;
                    // FromToRotation between the same vector yields the identity rotation.
                    Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
                    secondaryRadialTargetAsset.SetInitialRadialFiligreeRotations(rotation, secondaryTargetRange);
                    secondaryRadialTargetAsset.SetInitialRadialFiligreePositions(Vector3.forward, secondaryTargetRange);
                }
                else {
                    secondaryTargetRange = targetElementInfo.secondaryTargetInfo.GetRangeRo().GetMaxRange().ToFloat();
                }
            }
        }
    }
}
