/*
 * Drives the indicator for abilities that pick a friendly unit under the pointer. Without a valid
 * target, a reticle facing the caster sits at the destination. With one, a selection circle sized
 * for the unit's size class appears on it, plus a secondary circle when a secondary target ability
 * exists. A range ring stays on the caster unless the ability ignores range.
 * UpdateTargetParameters resolves the target and writes its position and size into the shared
 * TargetElementInfo; UpdateAbility reads those back to place the parents, swap visibility and
 * refresh the in-range visuals.
 */
using System.Collections.Generic;
using FixedPointy;

using UnityEngine;

using LansaLix;

namespace LansaLix.Ares
{
    public class PlayerSelectUnitTargetingElement : TargetingElement
    {
        [SerializeField] float lineWidth = 0.05f;
        [SerializeField] int segmentFidelity = 5;
        [SerializeField] float targetSize = 1f;
        [SerializeField] float selectionSizeScale = 1f;
        
        /// <summary>
        /// Indexed by size class: entry i is shown for a target whose size casts to i.
        /// </summary>
        [SerializeField][AssertNotNull] private RadialFiligrees[] selectionAssets;
        [SerializeField][AssertNotNull] private RadialFiligrees secondarySelectionAssets;
        [SerializeField][AssertNotNull] private RadialFiligrees rangeAssets;
        [SerializeField][AssertNotNull] private TargetingFiligrees targetFiligrees;

        [SerializeField][AssertNotNull] private GameObject secondaryTargetParentObject;
        [SerializeField][AssertNotNull] private GameObject targetParentObject;
        [SerializeField][AssertNotNull] private GameObject selectionParentObject;
        [SerializeField][AssertNotNull] private GameObject rangeParentObject;

        /// <summary>
        /// Radius for each selection asset, using the same index as selectionAssets. It is rebuilt
        /// whenever meshes are generated or positions initialised.
        /// </summary>
        private readonly List<float> selectionRanges = new List<float>();
        
        private float rangeWidth;
        /// <summary>
        /// The last applied target state. SetSelection only changes visibility when this differs
        /// from the incoming one.
        /// </summary>
        private bool hasValidTarget;
        private bool ignoresRange;

        /// <summary>
        /// Half the secondary target's width. It is only set when a secondary target ability
        /// exists.
        /// </summary>
        private float secondaryRange;


        protected override void InitElement()
        {
            foreach (RadialFiligrees selectionAsset in this.selectionAssets)
            {
                selectionAsset.AddAssets(this.TargetAssets);
            }

            foreach (TargetingFiligree filigree in targetFiligrees.Filigrees)
            {
                TargetAssets.Add(filigree.TargetAsset);
            }

            secondarySelectionAssets.AddAssets(TargetAssets);
            rangeAssets.AddAssets(TargetAssets);
        }
        
        
        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            rangeWidth = targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
            ignoresRange = targetElementInfo.targetingInfo.GetDoesIgnoreRange();
            GenerateTargetingAssets(targetElementInfo, targetElementInfo.abilityId);
        }

        
        private void SetParentTransforms(TargetElementInfo targetElementInfo)
        {
            // The reticle, selection and secondary circles sit on the destination, while the range
            // ring stays on the origin.
            Vector3 transformPos = targetElementInfo.positionDestination;
            targetParentObject.transform.position = transformPos;
            // Turns the reticle to face back toward the origin.
            targetParentObject.transform.rotation = Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up);
            
            secondaryTargetParentObject.transform.position = targetElementInfo.positionDestination;
            selectionParentObject.transform.position = targetElementInfo.positionDestination;
            rangeParentObject.transform.position = targetElementInfo.positionOrigin;
        }
        

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            SetParentTransforms(targetElementInfo);
            SetSelection(targetElementInfo);
            SetTargetingIsInRange(IsInRange,true);
        }


        private void SetSelection(TargetElementInfo targetElementInfo, bool forceUpdate = false)
        {
            // Visibility changes only on a change of target state, or when forced, as during
            // initial placement.
            if (hasValidTarget != targetElementInfo.hasValidTarget || forceUpdate)
            {
                hasValidTarget = targetElementInfo.hasValidTarget;
                
                // Change active gameobjects
                targetParentObject.gameObject.SetActive(!hasValidTarget);
                selectionParentObject.gameObject.SetActive(hasValidTarget);
                bool hasSecondaryTargeting = targetElementInfo.hasSecondaryTargetAbility;
                // The secondary circle needs both a valid target and a secondary ability.
                secondaryTargetParentObject.gameObject.SetActive(hasValidTarget && hasSecondaryTargeting);

                if (hasValidTarget)
                {
                    //Change active selections
                    for (int i = 0; i < selectionAssets.Length; i++)
                    {
                        // Only the selection asset matching the target's size class stays active.
                        // If that value is past the array end, none is shown.
                        selectionAssets[i].gameObject.SetActive(i ==  (int) targetElementInfo.targetSize);
                    }
                    // Unhides the element only on gaining a target. Losing one leaves the hiding
                    // state as it was.
                    SetIsHiding(false);
                }
            }


        }



        public override void UpdateTargetParameters(EntityHandle ownerEntityHandle, VisualEffectsSystem.Components comps, TargetElementInfo targetElementInfo, ref Vector3 targetingDestination)
        {
            WorldState.IReadonly worldStateRo = comps.worldStateRo;
            Vector3 pointerPos = targetElementInfo.pointerPos;
            // The copied pointer's height is set to offsetRoot's height before it is used for
            // selection.
            pointerPos.y = offsetRoot.y;
            // An invalid pointer position skips selection, leaving the destination and size from
            // earlier calls in place.
            bool isTargetValid = TargetSelector.IsValid(comps.networkSystemRo.LocalEntityHandle, targetElementInfo.targetingInfo, targetElementInfo.pointerPos.ToFixVec2(), worldStateRo);
            targetElementInfo.hasValidTarget = isTargetValid;
            if (isTargetValid)
            {
                using (GenericPools.GetList(out List<EntityHandle> targetEntities))
                {
                    // Only friendly units are gathered, and only the first result is used.
                    TargetSelector.Select(comps.networkSystemRo.LocalEntityHandle, Team.Friendly, targetElementInfo.targetingInfo, false, pointerPos.ToFixVec2(), comps.worldStateRo, targetEntities);

                    if (targetEntities.Count > 0)
                    {
                        EntityHandle targetEntityHandle = targetEntities[0];
                        if (targetEntityHandle != EntityHandle.InvalidEntity)
                        {
                            targetElementInfo.positionDestination = comps.worldBoardDbRo.GetEntityPosition(targetEntityHandle).FixVec2ToVector3();
                            // Keeps the destination at the caster's height, so all circles lie on
                            // one plane.
                            targetElementInfo.positionDestination.y = targetElementInfo.positionOrigin.y;
                            targetElementInfo.hasValidTarget = true;

                            // Size scale and class are updated only when the lookup succeeds.
                            // Otherwise the previous values remain.
                            if (FxTargetingControllerPlayer.TryGetUnitSizeScale(targetEntityHandle, comps.worldStateRo, comps.assetLibrary, out var sizeScale, out var size))
                            {
                                targetElementInfo.unitSizeScale = sizeScale;
                                targetElementInfo.targetSize = size;
                            }
                        }
                    }
                }
            }

            // The fx root stays on the caster, and only the child parents move to the target.
            SetFxPosition(targetElementInfo.positionOrigin);
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            // Runs before the early return, so the range ring's visibility follows ignoresRange on
            // every call.
            rangeParentObject.gameObject.SetActive(!ignoresRange);
            
            if (!forceUpdate && setIsInRange == IsInRange)
            {
                return;
            }

            base.SetTargetingIsInRange(setIsInRange, forceUpdate);

            secondarySelectionAssets.SetInRange(setIsInRange, secondaryRange);
            rangeAssets.SetInRange(IsInRange, rangeWidth);
            targetFiligrees.SetInRange(IsInRange);
            
            for (int i = 0; i < selectionAssets.Length; i++)
            {
                if (i < selectionRanges.Count)
                {
                    // Selection circles always get the in-range style, whatever setIsInRange is.
                    // Assets without a stored radius are skipped.
                    selectionAssets[i].SetInRange(true, selectionRanges[i]);
                }

            }
         
            UpdateCombatCenter();
        }


        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }


        private void GenerateTargetingAssets(TargetElementInfo targetElementInfo, string abilityId)
        {
            // The secondary and selection parents start hidden until SetSelection sees a valid
            // target.
            secondaryTargetParentObject.gameObject.SetActive(false);
            selectionParentObject.gameObject.SetActive(false);
            rangeParentObject.gameObject.SetActive(!ignoresRange);
            
            // The reticle filigrees span 180 degrees and are given the negated targetSize.
            targetFiligrees.CreateRadialFiligrees(abilityId, 180.0f, -targetSize);

            selectionRanges.Clear();
            for (var index = 0; index < selectionAssets.Length; index++)
            {
                // Each index is read as a size class, so the radius list follows the enum order.
                var entitySize = (GenericEntitySize) (byte) index;
                // The radius is half the scaled width. A class with scale x 2 and
                // selectionSizeScale 1 gives radius 1.
                float radius = FxTargetingControllerPlayer.TryGetUnitSizeScale(entitySize).x * selectionSizeScale / 2;
                selectionRanges.Add(radius);
                selectionAssets[index].CreateRadialFiligrees(abilityId, 360.0f, 0, radius);
            }

            if (targetElementInfo.hasSecondaryTargetAbility)
            {
                secondaryRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() * 0.5f;
                secondarySelectionAssets.CreateRadialFiligrees(abilityId, 360.0f, 0, secondaryRange);
            }
            

            if (!ignoresRange)
            {
                // One segment per segmentFidelity units of range, with a minimum of one. Range 12
                // and fidelity 5 give 2.
                int segments = (int)Mathf.Max((rangeWidth/segmentFidelity), 1.0f);
                ProceduralMeshUtils.CreateRing(new Mesh(), rangeWidth, rangeWidth + lineWidth, segments, segments, 0f, 2.0f * Mathf.PI);

                rangeAssets.CreateRadialFiligrees(abilityId, 360.0f, 0.0f, rangeWidth);
            }
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            Quaternion towardsTargetQuat = Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up);
            targetFiligrees.SetRadialFiligreeRotations(towardsTargetQuat);
            targetFiligrees.SetRadialFiligreePositions(targetElementInfo.positionDestination, targetElementInfo.toTargetPosDir, 1.0f);

            ignoresRange = targetElementInfo.targetingInfo.GetDoesIgnoreRange();

            if (targetElementInfo.hasSecondaryTargetAbility)
            {
                secondaryRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() * 0.5f;
                Quaternion towardsSecondaryTargetQuat = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
                secondarySelectionAssets.SetInitialRadialFiligreeRotations(towardsSecondaryTargetQuat, secondaryRange);
                secondarySelectionAssets.SetInitialRadialFiligreePositions(Vector3.forward, secondaryRange);
            }

            // Identity rotation. The selection filigrees are then placed backward, along negative
            // forward.
            Quaternion reverseQuat = Quaternion.FromToRotation(-Vector3.forward, -Vector3.forward);
            
            selectionRanges.Clear();
            for (var index = 0; index < selectionAssets.Length; index++)
            {
                var entitySize = (GenericEntitySize) (byte) index;
                float radius = FxTargetingControllerPlayer.TryGetUnitSizeScale(entitySize).x * selectionSizeScale / 2;
                selectionRanges.Add(radius); 
                
                selectionAssets[index].SetInitialRadialFiligreeRotations(reverseQuat, radius);
                selectionAssets[index].SetInitialRadialFiligreePositions(-Vector3.forward, radius);
            }


            if (!ignoresRange)
            {
                rangeWidth = targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
                rangeAssets.SetInitialRadialFiligreeRotations(Quaternion.FromToRotation(Vector3.forward, Vector3.forward), rangeWidth);
                rangeAssets.SetInitialRadialFiligreePositions(Vector3.forward, rangeWidth);
            }

            // Forced, so visibility matches the current target state right after placement even if
            // the state has not changed.
            SetSelection(targetElementInfo, true);
           

        }
    }
    
}
