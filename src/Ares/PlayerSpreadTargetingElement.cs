/*
 * Draws a player's spread aim indicator: an outline, centre line and end filigree from the caster
 * toward the first targeted unit, an optional radial ring at that aim point, and a chain of bounce
 * links. The links join the first target to units found by repeated spread searches.
 * UpdateTargetParameters computes the aim direction and distances on the TargetElementInfo,
 * repositions the line parent and rebuilds the bounce chain, and UpdateAbility then rotates and
 * sizes the meshes from those stored values. bounceTargetHandles keeps the last target collection,
 * so the chain is rebuilt only when the incoming collection compares unequal. The size of the
 * BounceTarget list caps how many links are drawn.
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
    public class PlayerSpreadTargetingElement : TargetingElement {
        /// <summary>
        /// [outlineAsset] - Thick line that stretches from the outside of the player's combat circle to 
        /// </summary>
        [SerializeField]
        [AssertNotNull] private TargetAsset outlineAsset;
        [SerializeField]       
        [AssertNotNull] private TextureSlicedMesh slicedOutlineMesh;
        [SerializeField]       
        [AssertNotNull] private TargetAsset lineAsset;
        [SerializeField]       
        [AssertNotNull] private TextureSlicedMesh slicedLineMesh;
        /// <summary>
        /// [filigreeAsset] - filigree that lays at end of the outline & anchors the outline
        /// </summary>
        [SerializeField]
        [AssertNotNull] private TargetAsset filigreeAsset;
        [SerializeField] private float filigreeOffset = 0.5f;
        [SerializeField] private Vector2 filigreeSize = new Vector2(0.5f, 0.5f);
        [SerializeField]
        [AssertNotNull] private RadialFiligrees secondaryTargetAsset;
        [SerializeField]       
        [AssertNotNull] private Transform secondaryTargetParent;
        /// <summary>
        /// Link indicators that UpdateBounceTargets fills in order; their count caps the number of
        /// links shown, and entries left over are deactivated.
        /// </summary>
        [SerializeField] private List<BounceTarget> bounceTargetAssets = new List<BounceTarget>();
        /// <summary>
        /// Placed by UpdateTargetParameters at startOffset along the aim direction and turned by
        /// UpdateRotation to face that direction.
        /// </summary>
        [SerializeField] private Transform lineParent;
        
        [SerializeField] private float startOffset = 0.5f;
        [SerializeField] private float forcedVisibleLength = 0.5f;
        [SerializeField] private float lineWidth = 0.05f;
        [SerializeField] private float arrowLineOffset = 0.5f;

        private bool isInRange;

        private float secondaryTargetRange;
        /// <summary>
        /// Target handles from the last bounce rebuild, compared against the incoming collection so
        /// that an unchanged collection is not rebuilt.
        /// </summary>
        private List<EntityHandle> bounceTargetHandles = new List<EntityHandle>();
        
        /// <summary>
        /// Registers the primary assets, the radial ring's pieces and each bounce target's assets
        /// in the shared TargetAssets list.
        /// </summary>
        protected override void InitElement() {
            TargetAssets.Add(outlineAsset);
            TargetAssets.Add(lineAsset);
            TargetAssets.Add(filigreeAsset);
            secondaryTargetAsset.AddAssets(TargetAssets);
            foreach (BounceTarget bounceTarget  in bounceTargetAssets) {
                bounceTarget.AddAssets(TargetAssets);
            }
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo) {
            GenerateTargetingAssets(targetElementInfo, targetElementInfo.abilityId);
        }

        /// <summary>
        /// Uses the same clamping as the skillshot element, but the direction is not flattened. The
        /// no-target point starts from localUnitPosition, while its distance is still measured from
        /// positionOrigin. The FX, the line parent and the bounce chain are refreshed on every call
        /// that has a targeting info, whichever branch ran.
        /// </summary>
        public override void UpdateTargetParameters(EntityHandle ownerEntityHandle, VisualEffectsSystem.Components comps,
            TargetElementInfo targetElementInfo, ref Vector3 targetingDestination) {
            if (targetElementInfo.targetingInfo == null) {
                return;
            }
            IReadOnlyCollection<EntityHandle> targetUnits = comps.targetingSystemRo.GetTargetUnitHandles();
            // find target position
            var pointerTargetPos = TargetSelector.FindTargetPosition(ownerEntityHandle, 
                targetElementInfo.targetingInfo, 
                targetElementInfo.pointerPos.ToFixVec2(), 
                comps.worldStateRo, comps.worldBoardDbRo, comps.totemDbRo);

            targetElementInfo.isInRange = false;
            if (targetUnits.Count > 0) {
                targetElementInfo.isInRange = true;
                foreach (EntityHandle unit in targetUnits) {
                    WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(unit);
                    if (worldUnitController != null) {
                        Vector3 unitPosition = worldUnitController.GetEntityWorldPosition().ToVector3();
                        targetElementInfo.toTargetPosDir = (unitPosition - targetElementInfo.positionOrigin).normalized;
                        float targetingRadius = comps.unitCombatDbRo.GetTargetingRadius(unit).ToFloat();
                        // Clamp example: 3 from the unit, radius 2.8 and max range 5 give max(0.2,
                        // 0.5) = 0.5, so the aim never shrinks below half a unit.
                        float distance = Mathf.Max((targetElementInfo.positionOrigin - unitPosition).magnitude - targetingRadius, 0.5f);
                        distance = Mathf.Min(distance, targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat());
                        targetElementInfo.positionDestination
                            = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * distance;
                        targetElementInfo.positionDestination.y = offsetRoot.y;
                        targetElementInfo.distanceToTargetPos
                            = (targetElementInfo.positionDestination - targetElementInfo.positionOrigin).magnitude;
                        // The ring is shown only for a secondary ability; both paths break, so
                        // only the first unit with a controller is used.
                        bool active = targetElementInfo.hasSecondaryTargetAbility;
                        secondaryTargetParent.gameObject.SetActive(active);
                        if (!active) {
                            break;
                        }
                        // Looking toward -forward turns the ring half a turn about the up axis
                        // before it is placed at the aim point.
                        Quaternion rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
                        secondaryTargetParent.rotation = rotation;
                        secondaryTargetParent.position = targetElementInfo.positionDestination;
                        secondaryTargetAsset.SetInRange(true, secondaryTargetRange);
                        break;
                    }
                }
            }
            else {
                secondaryTargetParent.gameObject.SetActive(false);
                var range = targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
                var destination = targetElementInfo.localUnitPosition + targetElementInfo.toTargetPosDir * range;
                destination.y = 0f;
                targetingDestination = destination;
                targetElementInfo.distanceToTargetPos
                    = (targetingDestination - targetElementInfo.positionOrigin).magnitude;
            }

            // The FX root stays at the origin; UpdateAbility turns only lineParent and the
            // filigree, not the whole element.
            SetFxPosition(targetElementInfo.positionOrigin);
            lineParent.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * startOffset;
            UpdateBounceTargets(comps, targetElementInfo, targetUnits);
        }

        /// <summary>
        /// Sizes and rotates the meshes from the direction and distances that
        /// UpdateTargetParameters last stored on targetElementInfo.
        /// </summary>
        public override void UpdateAbility(TargetElementInfo targetElementInfo) {
            var rotation = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);
            UpdateRotation(rotation);
            
            SetTargetingIsInRange(isInRange, true);
            
            float width = targetElementInfo.targetingInfo.GetWidth().ToFloat();
            // The outline excludes the startOffset gap but is never shorter than
            // forcedVisibleLength; the centre line below clamps to 0 once the offsets exceed it.
            var distance = Mathf.Max(targetElementInfo.distanceToTargetPos - startOffset, forcedVisibleLength);

            if (outlineAsset.SharedMesh != null) {
                slicedOutlineMesh.AdjustSize(outlineAsset.SharedMesh, width, distance);
            }

            if (lineAsset.SharedMesh != null) {
                slicedLineMesh.AdjustSize(lineAsset.SharedMesh, lineWidth,
                    Mathf.Max(distance - filigreeOffset - arrowLineOffset, 0f));
            }

            // The filigree is set in world space filigreeOffset short of the aim point, with a
            // floor matching a forced-length outline: with the defaults, distance 4 gives 3.5 and
            // anything under 1 gives 0.5.
            filigreeAsset.ElementMeshRenderer.transform.position
                = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir
                    * Mathf.Max(targetElementInfo.distanceToTargetPos - filigreeOffset,
                        forcedVisibleLength + startOffset - filigreeOffset);
        }

        /// <summary>
        /// Updates relative positions of generated mesh elements after the element was rotated
        /// </summary>
        private void UpdateRotation(Quaternion rotation) {
            lineParent.rotation = rotation;
            filigreeAsset.transform.rotation = rotation;
        }

        /// <summary>
        /// Builds the chain breadth-first from the first handle only. Each round asks
        /// TargetSelector for spread targets around every current source, draws one link from the
        /// source to each target found, and makes the found targets the next round's sources, for
        /// NumBounces rounds.
        /// </summary>
        private void UpdateBounceTargets(VisualEffectsSystem.Components comps, TargetElementInfo targetElementInfo, IReadOnlyCollection<EntityHandle> bounceTargets) {
            // A rebuild runs only when the incoming collection is not Equal to
            // bounceTargetHandles, which ShallowCopyTo then refreshes from that collection.
            if (!bounceTargets.Equals(bounceTargetHandles)) {
                bounceTargets.ShallowCopyTo(bounceTargetHandles);
                int targetNum = 0;
                EntityHandle lastTargetHandle = EntityHandle.InvalidEntity;
                int numBounces = targetElementInfo.targetingInfo.NumBounces;
                // The pooled list and sets are held by using declarations, so they are disposed on
                // every exit, including the early return when the links run out.
                using var listPoolScope = GenericPools.GetList(out List<EntityHandle> newTargets);
                using var spreadTargetsScope = GenericPools.GetHashSet(out HashSet<EntityHandle> spreadTargetsHashSet);
                using var secondaryTargetsScope = GenericPools.GetHashSet(out HashSet<EntityHandle> secondaryTargetsHashSet);
                using var secondaryTargetSourcesScope = GenericPools.GetHashSet(out HashSet<EntityHandle> secondaryTargetSources);
                // Only the first handle seeds the chain, entering both the spread set passed to
                // the selector and the first round's sources. With no handles lastTargetHandle
                // stays InvalidEntity, no links are drawn and every bounce asset is deactivated.
                foreach (var bounceTarget in bounceTargets) {
                    spreadTargetsHashSet.Add(bounceTarget);
                    secondaryTargetSources.Add(bounceTarget);
                    lastTargetHandle = bounceTarget;
                    break;
                }
                
                if (lastTargetHandle != EntityHandle.InvalidEntity) {
                    for (int bounces = 0; bounces < numBounces; bounces++) {
                        foreach (EntityHandle secondaryTargetSource in secondaryTargetSources) {
                            lastTargetHandle = secondaryTargetSource;
                            // Results arrive in secondaryTargetsHashSet, which is moved into
                            // newTargets and cleared after each source, so each source draws links
                            // only to the targets found for it.
                            TargetSelector.GetSpreadTargetHandles(
                                targetElementInfo.localPlayerEntityHandle,
                                secondaryTargetSource,
                                targetElementInfo.targetingInfo,
                                spreadTargetsHashSet,
                                secondaryTargetsHashSet,
                                comps.worldStateRo);
                            foreach (EntityHandle secondaryTarget in secondaryTargetsHashSet) {
                                // Each link runs from the current source's board position to the
                                // found target, with both points at the aim destination's height.
                                Vector3 targetElementPos
                                    = comps.worldBoardDbRo.GetEntityPosition(lastTargetHandle).FixVec2ToVector3();
                                targetElementPos.y = targetElementInfo.positionDestination.y;
                                Vector3 secondaryTargetWorldPos
                                    = comps.worldBoardDbRo.GetEntityPosition(secondaryTarget).FixVec2ToVector3(); 
                                secondaryTargetWorldPos.y = targetElementInfo.positionDestination.y;
                                
                                bounceTargetAssets[targetNum].UpdateBounceTarget(secondaryTargetWorldPos, targetElementPos);
                                targetNum++;
                                // Example with NumBounces 2 and three assets: seed A finds B and C
                                // (assets 0 and 1), then B finds D (asset 2), and targetNum
                                // reaches 3, so the method returns before the deactivation pass.
                                if (targetNum >= bounceTargetAssets.Count) {
                                    return;
                                }
                            }

                            newTargets.AddRange(secondaryTargetsHashSet);
                            secondaryTargetsHashSet.Clear();
                        }
                        
                        // This round's finds replace all the sources for the next round.
                        secondaryTargetSources.Clear();
                        foreach (var newTarget in newTargets) {
                            secondaryTargetSources.Add(newTarget);
                        }
                        newTargets.Clear();
                    }
                }
                
                // set not-used assets to inactive.
                for (int i = targetNum; i < bounceTargetAssets.Count; i++) {
                    // Links past those drawn in this rebuild are hidden: two links drawn with four
                    // assets hides assets 2 and 3.
                    bounceTargetAssets[i].SetElementActive(false);
                }
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged and the call is not forced. Otherwise it calls
        /// the base, stores the state, pushes it to the outline, line, filigree and each bounce
        /// target, and refreshes the combat center.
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
            foreach (BounceTarget bounceTarget  in bounceTargetAssets) {
                bounceTarget.SetInRange(isInRange);
            }
            UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive) {
            gameObject.SetActive(setIsActive);
        }

        /// <summary>
        /// Builds the primary meshes and a new filigree plane, places lineParent from the current
        /// origin and direction, builds the radial ring when there is a secondary ability, and has
        /// each bounce target build its own assets.
        /// </summary>
        private void GenerateTargetingAssets(TargetElementInfo targetElementInfo, string abilityId) {
            int texRepeatX = 1;
            int texRepeatY = 1;

            outlineAsset.SetMesh(slicedOutlineMesh.GenerateMesh(texRepeatX, texRepeatY), abilityId);
            lineAsset.SetMesh(slicedLineMesh.GenerateMesh(texRepeatX, texRepeatY), abilityId);

            
            Mesh mesh = new Mesh();
            ProceduralMeshUtils.CreatePlane(mesh, -filigreeSize.x, filigreeSize.y, 1, 1, 
                new Vector2(0f, -filigreeSize.y / 2));
            filigreeAsset.SetMesh(mesh, abilityId);
            lineParent.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * startOffset;
            if (targetElementInfo.hasSecondaryTargetAbility) {
                // The secondary width is treated as a diameter: a width of 4 gives a full-circle
                // ring of radius 2.
                secondaryTargetRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() / 2;
                secondaryTargetAsset.CreateRadialFiligrees(abilityId, 360f, 0f, secondaryTargetRange);
            }
            
            foreach (BounceTarget bounceTarget  in bounceTargetAssets) {
                bounceTarget.GenerateTargetingAssets(abilityId);
            }
            UpdateCombatCenter();
        }
        
        /// <summary>
        /// For a secondary ability, recomputes the ring radius as half the width and resets the
        /// filigrees to the identity rotation and to positions at that radius.
        /// </summary>
        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo) {
            if (targetElementInfo.hasSecondaryTargetAbility) {
                secondaryTargetRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() / 2;
                Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
                secondaryTargetAsset.SetInitialRadialFiligreeRotations(rotation, secondaryTargetRange);
                secondaryTargetAsset.SetInitialRadialFiligreePositions(Vector3.forward, secondaryTargetRange);
            }
        }
    }
}
