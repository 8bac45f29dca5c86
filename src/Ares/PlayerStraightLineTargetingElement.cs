/*
 * Draws a fixed-length straight-line targeting indicator that runs from the caster along the aim
 * direction, with an optional circular marker at its far end for a secondary effect.
 * GenerateAbilityMeshes stores the line's maximum range and builds the outline, end filigree and
 * secondary meshes once. UpdateAbility then recomputes the endpoint from that stored range on
 * every call, rotates the effect to face the aim direction, and moves the parent objects into
 * place. The line length never follows the pointer; only its direction changes. The secondary
 * marker is either a totem aura ring or a set of radial filigrees, and exactly one of their
 * parents is shown when a secondary ability exists.
 */
using FixedPointy;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares {

    public class PlayerStraightLineTargetingElement : TargetingElement {
        [AssertNotNull]
        [SerializeField]
        private TargetAsset outlineAsset;
        [AssertNotNull]
        [SerializeField]
        private TextureSlicedMesh slicedOutlineMesh;
        [AssertNotNull]
        [SerializeField]
        private TargetAsset filigreeAsset;
        [SerializeField]
        private float startOffset = 0.5f;
        [SerializeField]
        private float filigreeOffset = 1f;
        [SerializeField]
        private Vector2 filigreeSize = new Vector2(0.5f, 0.5f);
        [AssertNotNull]
        [SerializeField]
        private TotemAuraTargetingAsset totemRadialAsset;
        [SerializeField]
        [AssertNotNull]
        private GameObject primaryTargetParentObject;
        [SerializeField]
        [AssertNotNull]
        private GameObject secondaryTargetParentObject;
        [SerializeField]
        [AssertNotNull]
        private GameObject secondaryTotemParentObject;
        [SerializeField]
        [AssertNotNull]
        private RadialFiligrees secondarySelectionAssets;

        /// <summary>
        /// Radius of the secondary marker, half the secondary targeting width; it is also passed on
        /// whenever the in-range state is refreshed.
        /// </summary>
        private float secondaryRange;
        /// <summary>
        /// Set by GenerateAbilityMeshes and read by CalculateDistances, so meshes must be generated
        /// before updates give a meaningful endpoint.
        /// </summary>
        private float maxRange;

        protected override void InitElement() {
            this.TargetAssets.Add(this.outlineAsset);
            this.TargetAssets.Add(this.filigreeAsset);
            // The secondary filigrees and the totem ring register their own renderers into the
            // same list, so base-class operations on TargetAssets reach them too.
            this.secondarySelectionAssets.AddAssets(this.TargetAssets);
            this.totemRadialAsset.AddAssets(TargetAssets);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo) {
            // StraightLine mode takes the maximum range from the ability's range data. Other modes
            // use the maximum distance supplied in the element info.
            this.maxRange = (this.CurrentRangeMode == RangeMode.StraightLine)
                ? targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat()
                : targetElementInfo.maxAbilityDistance;
            this.GenerateTargetingAssets(targetElementInfo, targetElementInfo.abilityId);
        }

        private void SetPositions(TargetElementInfo targetElementInfo)
        {
            this.SetFxPosition(targetElementInfo.positionOrigin);
            // The primary visuals start startOffset units in front of the origin, so the line does
            // not begin inside the caster.
            this.primaryTargetParentObject.transform.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * this.startOffset;
            this.secondaryTargetParentObject.transform.position = targetElementInfo.positionDestination;
            this.secondaryTotemParentObject.transform.position = targetElementInfo.positionDestination;
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo) {
            
            // Called before SetPositions, which reads the positionDestination written here.
            this.CalculateDistances(targetElementInfo);

            var rot = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);

            this.SetFxRotation(rot);

            this.SetPositions(targetElementInfo);

            // Forced, so the assets and combat center are refreshed on every update even when the
            // in-range state has not changed.
            this.SetTargetingIsInRange(this.IsInRange, true);

            var hasSecondaryTargetAbility = targetElementInfo.hasSecondaryTargetAbility;
            bool isTotemAura = hasSecondaryTargetAbility && targetElementInfo.secondaryTargetInfo.IsTotemAura;
            this.secondaryTargetParentObject.gameObject.SetActive(hasSecondaryTargetAbility && !isTotemAura);
            this.secondaryTotemParentObject.gameObject.SetActive(hasSecondaryTargetAbility & isTotemAura);
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            // Skips redundant work unless the state actually changes or the caller forces a
            // refresh.
            if (!forceUpdate && setIsInRange == this.IsInRange)
            {
                return;
            }
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            this.outlineAsset.SetInRange(this.IsInRange);
            this.filigreeAsset.SetInRange(this.IsInRange);
            // The secondary filigrees take the radius as well as the state.
            this.secondarySelectionAssets.SetInRange(this.IsInRange, this.secondaryRange);
            this.UpdateCombatCenter();
        }
        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }
        private void CalculateDistances(TargetElementInfo targetElementInfo)
        {
            var minRange = targetElementInfo.targetingInfo.GetRangeRo().GetMinRange().ToFloat();
            // The visible length leaves out the minimum range and the start offset. For example,
            // maxRange 8, minRange 1 and startOffset 0.5 give a length of 6.5.
            var dist = this.maxRange - minRange - startOffset;
            // Writes the endpoint and length back onto the given info, where SetPositions and the
            // mesh generation read them.
            targetElementInfo.positionDestination = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * dist;
            targetElementInfo.distanceToTargetPos = dist;
        }
        private void GenerateTargetingAssets(TargetElementInfo targetElementInfo, string abilityId) {
            this.CalculateDistances(targetElementInfo);
            // The outline mesh is built at its final size, with the ability width across and the
            // computed distance along it, so it is generated once and never resized.
            this.outlineAsset.SetMesh(this.slicedOutlineMesh.GenerateMesh(
                targetElementInfo.targetingInfo.GetWidth().ToFloat(),
                targetElementInfo.distanceToTargetPos),
                abilityId);
            
            var filigreeMesh = new Mesh();
            // A single-quad plane shifted along local length to filigreeOffset short of the line's
            // end. With a length of 6.5 and an offset of 1, it sits at 5.5.
            ProceduralMeshUtils.CreatePlane(filigreeMesh,
                -filigreeSize.x, filigreeSize.y, 1, 1,
                new Vector2(0, targetElementInfo.distanceToTargetPos - filigreeOffset));
            this.filigreeAsset.SetMesh(filigreeMesh, abilityId);

            if (targetElementInfo.hasSecondaryTargetAbility)
            {
                bool isTotemAura = targetElementInfo.secondaryTargetInfo.IsTotemAura;
                // The secondary width is treated as a diameter. A width of 3 gives a marker radius
                // of 1.5.
                this.secondaryRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() / 2f;
                if (isTotemAura) {
                    this.totemRadialAsset.CreateTargetingAssets(
                        abilityId: abilityId,
                        setMaxRange: secondaryRange
                   );
                } else {
                    // Non-totem secondaries get a full 360° ring of filigrees, from the center out
                    // to secondaryRange.
                    this.secondarySelectionAssets.CreateRadialFiligrees(
                        abilityId: abilityId,
                        arc: 360f,
                        minRange: 0f,
                        setMaxRange: this.secondaryRange);
                }
            }
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            if (targetElementInfo.hasSecondaryTargetAbility)
            {
                this.secondaryRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() / 2f;
                // Rotating forward onto forward yields the identity rotation, so the filigrees
                // start unrotated, facing +Z.
                var rot = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
                this.secondarySelectionAssets.SetInitialRadialFiligreeRotations(rot, this.secondaryRange);
                this.secondarySelectionAssets.SetInitialRadialFiligreePositions(Vector3.forward, this.secondaryRange);
                bool isTotemAura = targetElementInfo.secondaryTargetInfo.IsTotemAura;
                this.secondaryTargetParentObject.gameObject.SetActive(!isTotemAura);
                this.secondaryTotemParentObject.gameObject.SetActive(isTotemAura);
            }
            else
            {
                this.secondaryTargetParentObject.gameObject.SetActive(false);
                this.secondaryTotemParentObject.gameObject.SetActive(false);
            };
        }
    }
}
