/*
 * Draws a circle around a unit with a radius set by its generic entity size. The circle has radial
 * filigrees over a 180-degree arc, a thin outline ring and a filled gradient disc whose material
 * switches between active and inactive sets. GetGenericEntitySize maps the size to a serialized
 * radius, and both GenerateTargetingAssets and SetInitialPositionsAndRotations store it in
 * maxRange. SetTargetingIsInRange picks the gradient material by comparing maxRange with two
 * thresholds.
 */
using FixedPointy;
using UnityEngine;
using Material = UnityEngine.Material;

namespace LansaLix.Ares
{
    // Used in Aiming2.8 for Ally Unit and Enemy Unit (not Where Target) to give effect to player when player
    // is targeting Ally Unit or Enemy Unit, faction material has 3 size options that pertain to unit tile size
    // (if unit tile size added must manually hook in faction material)
    public class EnemyTeamTargetingElement : TargetingElement
    {
        /// <summary>
        /// Degrees per ring segment: 5 gives 360 / 5 = 72 segments.
        /// </summary>
        [SerializeField] private int segmentFidelity = 5;
        [SerializeField] private float lineWidth = 0.03f;
        /// <summary>
        /// With largeRange, this threshold sorts maxRange into three gradient material indices.
        /// </summary>
        [SerializeField] private float mediumRange = 3.0f;
        [SerializeField] private float largeRange = 7f;
        [SerializeField] [AssertNotNull] private TargetingFiligrees targetingFiligrees;
        [SerializeField] [AssertNotNull] private TargetAsset ring;

        [AssertNotNull] [SerializeField] private TargetAsset gradient;
        /// <summary>
        /// Indexed 0 to 2 by maxRange, so each array needs at least three materials.
        /// </summary>
        [SerializeField] [AssertNotNull] private Material[] gradientMaterialsActive;
        [AssertNotNull] [SerializeField] private Material[] gradientMaterialsInactive;
        [AssertNotNull] [SerializeField] private float unitSmallScale = 2;
        [AssertNotNull] [SerializeField] private float unitMediumScale = 4;
        [AssertNotNull] [SerializeField] private float unitLargeScale = 6;
        [SerializeField][AssertNotNull] private float unitExtraLargeScale = 8;
        [AssertNotNull] [SerializeField] private float unitExtraExtraLargeScale = 10;

        private GenericEntitySize unitGenericEntitySize; 
        private float maxRange;
        
        protected override void InitElement()
        {
            foreach (var filigree in targetingFiligrees.Filigrees)
            {
                TargetAssets.Add(filigree.TargetAsset);
            }
            
            TargetAssets.Add(ring);
            TargetAssets.Add(gradient);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            unitGenericEntitySize = targetElementInfo.unitGenericEntitySize;
            GenerateTargetingAssets(targetElementInfo.abilityId);
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            // Only the size field is refreshed here; maxRange and the meshes keep their generated
            // values.
            unitGenericEntitySize = targetElementInfo.unitGenericEntitySize;
            SetFxPosition(targetElementInfo.positionOrigin);
            // The negated direction makes the effect face away from the target.
            SetFxRotation(Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up));
            
            SetTargetingIsInRange(IsInRange, true);
            SetIsFriendly(targetElementInfo.targetingInfo.GetTeamAlignment() == TeamAlignment.Friendly);
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            if (!forceUpdate && setIsInRange == IsInRange)
            {
                return;
            }
            
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            
            ring.SetInRange(setIsInRange);
            targetingFiligrees.SetInRange(setIsInRange);

            if (gradient != null)
            {
                // Thresholds are exclusive: with the default scales, 2 gives index 0, 4 and 6 give
                // 1, and 8 and 10 give 2.
                int unitScaleIndex = maxRange > largeRange ? 2 : maxRange > mediumRange ? 1 : 0;
                gradient.RendererMaterial.Material = setIsInRange ? gradientMaterialsActive[unitScaleIndex] : gradientMaterialsInactive[unitScaleIndex];
            }
            UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            unitGenericEntitySize = targetElementInfo.unitGenericEntitySize;
            maxRange = GetGenericEntitySize();
            var targetingFiligreeRotation = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
            targetingFiligrees.SetRadialFiligreeRotations(targetingFiligreeRotation);
            targetingFiligrees.SetRadialFiligreePositions(targetElementInfo.positionOrigin, Vector3.forward, maxRange);
            SetIsFriendly(targetElementInfo.targetingInfo.GetTeamAlignment() == TeamAlignment.Friendly);
        }
        
        private void GenerateTargetingAssets(string abilityId)
        {
            // The radius comes from the size stored by GenerateAbilityMeshes just before this
            // call.
            maxRange = GetGenericEntitySize();
            targetingFiligrees.CreateRadialFiligrees(abilityId, 180, maxRange);
            // The floor of 1 keeps the vertex count positive when segmentFidelity is above 360.
            var tempVertCount = Mathf.Max(360 / segmentFidelity, 1);
            var ringMesh = new Mesh();
            // Outline ring lineWidth thick, lying just inside maxRange.
            ProceduralMeshUtils.CreateRing(
                ringMesh,
                maxRange - lineWidth, maxRange,
                tempVertCount, tempVertCount,
                0f, Mathf.PI * 2,
                true);
            ring.SetMesh(ringMesh, abilityId);
            
            var gradientMesh = new Mesh();
            // Inner radius 0 makes this a filled disc for the gradient.
            ProceduralMeshUtils.CreateRing(
                gradientMesh,
                0, maxRange,
                tempVertCount, tempVertCount,
                0f, Mathf.PI * 2,
                true);
            gradient.SetMesh(gradientMesh, abilityId);
        }
        
        private float GetGenericEntitySize()
        {
            switch (unitGenericEntitySize)
            {
                case GenericEntitySize.Small:
                    return unitSmallScale;
                case GenericEntitySize.Medium:
                    return unitMediumScale;
                case GenericEntitySize.Large:
                    return unitLargeScale;
                case GenericEntitySize.ExtraLarge:
                    return unitExtraLargeScale;
                case GenericEntitySize.ExtraExtraLarge:
                    return unitExtraExtraLargeScale;
                // Any other size falls back to the medium radius.
                default:
                    return unitMediumScale;
            }
        }

        public override void UpdateRetargetFx()
        {
            //Leave plz
        }
    }
}
