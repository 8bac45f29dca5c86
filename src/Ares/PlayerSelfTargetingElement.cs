/*
 * Draws the self-centred indicator for abilities aimed at the caster: a thin ring, a filled
 * gradient disk and half-circle filigrees. All of them are sized from the caster's unit size scale
 * times sizeMultiplier. GenerateAbilityMeshes builds the meshes, and
 * SetInitialPositionsAndRotations places the filigrees. UpdateAbility keeps the fx on the caster,
 * facing against the aim direction, with a forced in-range refresh on each call. The gradient
 * material is picked from the active or inactive set according to how large the radius is.
 */
using UnityEngine;

using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares
{
    public class PlayerSelfTargetingElement : TargetingElement
    {
        [SerializeField] private int segmentFidelity = 5;
        [SerializeField] private float lineWidth = 0.03f;
        [SerializeField] private float sizeMultiplier = 1.3f;
        [SerializeField] private float mediumRange = 3.0f;
        [SerializeField] private float largeRange = 7.0f;
        
        [SerializeField][AssertNotNull] private TargetingFiligrees targetingFiligrees;
        [SerializeField][AssertNotNull] private TargetAsset ring;
        [SerializeField][AssertNotNull] private TargetAsset gradient;
        [SerializeField][AssertNotNull] private Material[] gradientMaterialsActive;
        [SerializeField][AssertNotNull] private Material[] gradientMaterialsInactive;
        
        private Vector3 unitSizeScale;
        /// <summary>
        /// Radius of every piece, the x of unitSizeScale. Only GenerateTargetingAssets and
        /// SetInitialPositionsAndRotations set it, so the gradient level uses the value from
        /// whichever of those ran last.
        /// </summary>
        private float maxRange;


        protected override void InitElement()
        {
            foreach (TargetingFiligree filigree in targetingFiligrees.Filigrees)
            {
                TargetAssets.Add(filigree.TargetAsset);
            }
            TargetAssets.Add(ring);
            TargetAssets.Add(gradient);
        }
        
        
        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            unitSizeScale = targetElementInfo.localUnitSizeScale * sizeMultiplier;
            GenerateTargetingAssets(targetElementInfo.abilityId);
        }
        
        
        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            unitSizeScale = targetElementInfo.localUnitSizeScale * sizeMultiplier;
            SetFxPosition(targetElementInfo.positionOrigin);
            // Rotates the fx to face against the aim direction.
            SetFxRotation(Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up));
            SetTargetingIsInRange(IsInRange, true);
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
                // Size level is 2 above largeRange, 1 above mediumRange and 0 otherwise. With the
                // defaults, a radius of 4 picks level 1. Each material array needs three entries
                // once level 2 can occur.
                int sizeLevel = maxRange > largeRange ? 2 : maxRange > mediumRange ? 1 : 0;
                gradient.RendererMaterial.Material = setIsInRange ? gradientMaterialsActive[sizeLevel] : gradientMaterialsInactive[sizeLevel]; 
            }

            UpdateCombatCenter();
        }


        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }


        private void GenerateTargetingAssets(string abilityId)
        {
            maxRange = unitSizeScale.x;
            targetingFiligrees.CreateRadialFiligrees(abilityId, 180.0f, maxRange);

            // One segment per segmentFidelity degrees, with a minimum of one. Fidelity 5 gives 72;
            // a fidelity above 360 gives 1 through the max.
            int segments = Mathf.Max(360 / segmentFidelity, 1);
            
            Mesh ringMesh = new Mesh();
            // The ring band is lineWidth thick, on the inside of the radius. Radius 2.6 and width
            // 0.03 give a band from 2.57 to 2.6.
            ProceduralMeshUtils.CreateRing(ringMesh, maxRange - lineWidth, maxRange, segments, segments, 0f, 2.0f * Mathf.PI);
            ring.SetMesh(ringMesh, abilityId);
            
            Mesh gradientMesh = new Mesh();
            // The gradient is a filled disk from the centre out to the same radius.
            ProceduralMeshUtils.CreateRing(gradientMesh, 0f, maxRange, segments, segments, 0f, 2.0f * Mathf.PI);
            gradient.SetMesh(gradientMesh, abilityId);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            unitSizeScale = targetElementInfo.localUnitSizeScale * sizeMultiplier;
            // For example, a scale x of 2 times 1.3 gives radius 2.6, which is gradient level 0.
            maxRange = unitSizeScale.x;
            Quaternion reverseQuat = Quaternion.FromToRotation(-Vector3.forward, -Vector3.forward);
            targetingFiligrees.SetRadialFiligreeRotations(reverseQuat);
            targetingFiligrees.SetRadialFiligreePositions(targetElementInfo.positionOrigin, -Vector3.forward, maxRange);
        }
    }
    
}
