/*
 * Draws a circular indicator around the caster, scaled from the unit's size: a thin ring, a filled
 * gradient disc and a half-circle of filigrees. The radius is the unit size scale's x component
 * times sizeMultiplier. It is computed when meshes are generated or initial positions are set.
 * UpdateAbility only re-centers and re-orients the effect, facing away from the aim direction. The
 * in-range refresh swaps the gradient's material for one of three size tiers chosen by that
 * radius.
 */
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares {
    public class PlayerTeamTargetingElement : TargetingElement
    {
        /// <summary>
        /// Degrees per ring segment. GenerateTargetingAssets divides 360 by it to get the segment
        /// count.
        /// </summary>
        [SerializeField]
        private int segmentFidelity = 5;

        [SerializeField]
        private float lineWidth = 0.03f;

        [SerializeField]
        private float sizeMultiplier = 1.3f;

        [AssertNotNull]
        [SerializeField]
        private TargetingFiligrees targetingFiligrees;

        [AssertNotNull]
        [SerializeField]
        private TargetAsset ring;

        [AssertNotNull]
        [SerializeField]
        private TargetAsset gradient;

        [SerializeField]
        [AssertNotNull]
        private Material[] gradientMaterialsActive;

        [SerializeField]
        [AssertNotNull]
        private Material[] gradientMaterialsInactive;

        [SerializeField]
        private float mediumRange = 3f;

        [SerializeField]
        private float largeRange = 7f;

        /// <summary>
        /// Local unit size times sizeMultiplier. Its x component becomes the indicator radius.
        /// </summary>
        private Vector3 unitSizeScale;
        /// <summary>
        /// Indicator radius. It decides the ring and gradient sizes and the gradient material tier.
        /// </summary>
        private float maxRange;

        protected override void InitElement()
        {

            foreach (TargetingFiligree targetingFiligree in targetingFiligrees.Filigrees) {
                this.TargetAssets.Add(targetingFiligree.TargetAsset);
            }
            
            this.TargetAssets.Add(this.ring);
            this.TargetAssets.Add(this.gradient);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo) {
            unitSizeScale = targetElementInfo.localUnitSizeScale * sizeMultiplier;
            this.GenerateTargetingAssets(targetElementInfo.abilityId);
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            // The scale is refreshed here, but maxRange is not, so meshes and the material tier
            // keep the radius from the last generation or initialization.
            this.unitSizeScale = targetElementInfo.localUnitSizeScale * sizeMultiplier;

            this.SetFxPosition(targetElementInfo.positionOrigin);
            // Faces opposite the aim direction, so the 180° filigree arc opens away from the
            // target.
            this.SetFxRotation(Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up));
            this.SetTargetingIsInRange(this.IsInRange, true);
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            if (!forceUpdate && setIsInRange == this.IsInRange)
            {
                return;
            }
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            this.ring.SetInRange(setIsInRange);
            this.targetingFiligrees.SetInRange(setIsInRange);

            if (this.gradient != null) {
                // Size tier by radius. Above largeRange it is 2, above mediumRange it is 1,
                // otherwise 0. With the defaults, a radius of 5 picks index 1, so each material
                // array needs at least three entries.
                int matIndex = maxRange > largeRange ? 2 : maxRange > mediumRange ? 1 : 0;
                this.gradient.RendererMaterial.Material = setIsInRange ? this.gradientMaterialsActive[matIndex] : this.gradientMaterialsInactive[matIndex];
            }
            this.UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            this.unitSizeScale = targetElementInfo.localUnitSizeScale * this.sizeMultiplier;
            // For example, a local unit scale x of 2 with the default multiplier of 1.3 gives a
            // radius of 2.6.
            this.maxRange = unitSizeScale.x;
            var rot = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
            this.targetingFiligrees.SetRadialFiligreeRotations(rot);
            this.targetingFiligrees.SetRadialFiligreePositions(targetElementInfo.positionOrigin, Vector3.forward, this.maxRange);
        }

        private void GenerateTargetingAssets(string abilityId)
        {

            this.maxRange = unitSizeScale.x;
            this.targetingFiligrees.CreateRadialFiligrees(abilityId, 180f, this.maxRange);

            // Segment count from degrees per segment. The default 5 gives 72 segments, and values
            // above 360 still give at least one segment.
            int _segmentFidelity = Mathf.Max(360 / this.segmentFidelity, 1);
            Mesh ringMesh = new Mesh();
            // A thin band whose outer edge is at the radius and whose inner edge is lineWidth
            // inside it. With radius 2.6 and width 0.03, the band runs from 2.57 to 2.6.
            ProceduralMeshUtils.CreateRing(ringMesh, this.maxRange - this.lineWidth, this.maxRange, _segmentFidelity, _segmentFidelity, 0, Mathf.PI * 2f);
            this.ring.SetMesh(ringMesh, abilityId);

            Mesh gradientMesh = new Mesh();
            // An inner radius of 0 makes the gradient a filled disc out to the same outer edge as
            // the ring.
            ProceduralMeshUtils.CreateRing(gradientMesh, 0.00f, this.maxRange, _segmentFidelity, _segmentFidelity, 0, Mathf.PI * 2f);
            this.gradient.SetMesh(gradientMesh, abilityId);
        }
    }
}
