/*
 * Draws a fixed-length outline strip with an arrow filigree near its end, turned each frame toward
 * the target. The length is chosen once when meshes are generated and is not changed afterwards.
 * Each frame, UpdateAbility applies the base class's IsInRange to both assets.
 */
using FixedPointy;
using static LansaLix.Ares.SharedSOs.TargetInfo;
using UnityEngine;

namespace LansaLix.Ares
{
    public class EnemyStraightLineTargetingElement : TargetingElement
    {
        [SerializeField] private Vector2 filigreeSize = new Vector2(.5f, .5f);
        /// <summary>
        /// Gap between the origin and the strip's start; also subtracted from the strip's length.
        /// </summary>
        [SerializeField] private float startOffset = .5f;
        [SerializeField] private float filigreeOffset = 1f;
        [SerializeField] [AssertNotNull] private TargetAsset outlineAsset;
        [SerializeField] [AssertNotNull] private TextureSlicedMesh slicedOutlineMesh;

        [SerializeField] [AssertNotNull] private TargetAsset filigreeAsset;
        
        protected override void InitElement()
        {
            TargetAssets.Add(outlineAsset);
            TargetAssets.Add(filigreeAsset);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            // StraightLine mode uses the ability's own max range; other modes use the max distance
            // in the element info.
            var maxRange = CurrentRangeMode == RangeMode.StraightLine
                ? targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat()
                : targetElementInfo.maxAbilityDistance;

            GenerateTargetingAssets(targetElementInfo.targetingInfo, maxRange, targetElementInfo.abilityId);
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            var lookRotation = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);
            SetFxRotation(lookRotation);
            // The effect root sits startOffset along the target direction, so the strip begins
            // there.
            SetFxPosition(targetElementInfo.positionOrigin + startOffset * targetElementInfo.toTargetPosDir);

            // Forced so both assets get the in-range state again every frame.
            SetTargetingIsInRange(IsInRange, true);
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            if (!forceUpdate && setIsInRange == IsInRange)
            {
                return;
            }
            
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            
            outlineAsset.SetInRange(IsInRange);
            filigreeAsset.SetInRange(IsInRange);
            UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }

        private void GenerateTargetingAssets(IReadonly targetingInfo, float maxRange, string abilityId)
        {
            var minRange = targetingInfo.GetRangeRo().GetMinRange().ToFloat();
            // Example: max range 6, min range 1 and startOffset 0.5 give a strip 4.5 long.
            var outlineHeight = maxRange - minRange - startOffset;
            var outlineWidth = targetingInfo.GetWidth().ToFloat();
            
            var outlineMesh = slicedOutlineMesh.GenerateMesh(outlineWidth, outlineHeight);
            outlineAsset.SetMesh(outlineMesh, abilityId);
            
            var targetingArrowMesh = new Mesh();
            // The arrow sits filigreeOffset back from the strip's end, e.g. at 3.5 when the height
            // is 4.5 and the offset is 1.
            ProceduralMeshUtils.CreatePlane(targetingArrowMesh, -filigreeSize.x, filigreeSize.y, 1, 1, new Vector2(0, outlineHeight - filigreeOffset));
            filigreeAsset.SetMesh(targetingArrowMesh, abilityId);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            
        }
    }
}
