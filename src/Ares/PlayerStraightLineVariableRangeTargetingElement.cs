/*
 * Draws a straight-line targeting indicator whose length follows the pointer, clamped between a
 * small minimum and the ability's maximum range. UpdateTargetParameters turns the pointer position
 * into a clamped distance and endpoint on the shared element info. UpdateAbility then stretches a
 * unit-length outline mesh to that distance, places the arrow filigree at the tip, and positions
 * the secondary marker parents at the endpoint. Meshes are created once in GenerateTargetingAssets
 * at a nominal length and resized in place afterwards. The in-range flag is also kept in a local
 * field, which is what UpdateAbility re-applies.
 */
using FixedPointy;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares {

    public class PlayerStraightLineVariableRangeTargetingElement : TargetingElement {
        [SerializeField]
        private float startOffset = 0.5f;

        [AssertNotNull]
        [SerializeField]
        private TextureSlicedMesh slicedOutlineMesh;

        [AssertNotNull]
        [SerializeField]
        private TargetAsset outlineAsset;

        /// <summary>
        /// Lower bound on the drawn outline length, so a pointer very close to the caster still
        /// leaves a visible line.
        /// </summary>
        [SerializeField]
        private float forcedVisibleLength = .5f;

        [AssertNotNull]
        [SerializeField]
        private TargetAsset arrowFiligreeAsset;

        [SerializeField]
        private Vector2 arrowFiligreeSize = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Fixed local offset of the arrow quad inside its own mesh. The arrow is moved to the
        /// line's tip by its transform, not by rebuilding the mesh.
        /// </summary>
        [SerializeField]
        private float arrowFiligreeOffset = 0.5f;

        [SerializeField]
        [AssertNotNull]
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
        /// Local copy of the in-range state, compared against in SetTargetingIsInRange and
        /// re-applied on every UpdateAbility.
        /// </summary>
        private bool isInRange;
        private float secondaryRange;
        protected override void InitElement() {
            this.TargetAssets.Add(this.outlineAsset);
            this.TargetAssets.Add(this.arrowFiligreeAsset);
            this.secondarySelectionAssets.AddAssets(this.TargetAssets);
            this.totemRadialAsset.AddAssets(TargetAssets);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo) {
            this.GenerateTargetingAssets(targetElementInfo, targetElementInfo.abilityId);
        }

        private void SetPositions(TargetElementInfo targetElementInfo)
        {
            this.SetFxPosition(targetElementInfo.positionOrigin);
            this.primaryTargetParentObject.transform.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * this.startOffset;
            this.secondaryTargetParentObject.transform.position = targetElementInfo.positionDestination;
            this.secondaryTotemParentObject.transform.position = targetElementInfo.positionDestination;
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {

            var rot = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);

            this.SetFxRotation(rot);

            this.SetPositions(targetElementInfo);

            var hasSecondaryTargetAbility = targetElementInfo.hasSecondaryTargetAbility;
            bool isTotemAura = hasSecondaryTargetAbility && targetElementInfo.secondaryTargetInfo.IsTotemAura;
            this.secondaryTargetParentObject.gameObject.SetActive(hasSecondaryTargetAbility && !isTotemAura);
            this.secondaryTotemParentObject.gameObject.SetActive(hasSecondaryTargetAbility & isTotemAura);


            // Forced refresh with the stored local flag, so asset materials stay in step on every
            // frame.
            this.SetTargetingIsInRange(this.isInRange, true);
            Transform _outlineAssetTransform = this.outlineAsset.ElementMeshRenderer.transform;
            Vector3 scale = _outlineAssetTransform.localScale;
            _outlineAssetTransform.localScale = scale;
            float width = targetElementInfo.targetingInfo.GetWidth().ToFloat();
            // Drawn length is the target distance minus the start offset, but never below
            // forcedVisibleLength. A distance of 4 gives 3.5, while a distance of 0.7 gives 0.2,
            // which is raised to 0.5.
            float distanceToTargetPos = Mathf.Max(targetElementInfo.distanceToTargetPos - this.startOffset, forcedVisibleLength);
            // Resizing needs a mesh to exist, so this step is skipped until
            // GenerateTargetingAssets has assigned one.
            if (this.outlineAsset.SharedMesh != null) {
                slicedOutlineMesh.AdjustSize(
                    mesh: this.outlineAsset.SharedMesh,
                    width: width,
                    length: distanceToTargetPos);
            }
            // The outline begins startOffset in front of the origin, matching the primary parent
            // placement in SetPositions.
            _outlineAssetTransform.position = targetElementInfo.positionOrigin + this.startOffset * targetElementInfo.toTargetPosDir;
            // The arrow sits at the drawn length from the origin along the aim direction.
            this.arrowFiligreeAsset.transform.position = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * distanceToTargetPos;
            // Also rotates this object directly, in addition to SetFxRotation above.
            this.transform.rotation = rot;

        }

        public override void UpdateTargetParameters(
            EntityHandle ownerEntityHandle, VisualEffectsSystem.Components comps,
            TargetElementInfo targetElementInfo,
            ref Vector3 targetingPositionDestination)
        {
            var targetingInfo = targetElementInfo.targetingInfo;
            var rangeRO = targetingInfo.GetRangeRo();
            // Without range data the info is left untouched, so the previous endpoint and distance
            // stay in effect.
            if (rangeRO != null) {
                var clampedDist = (targetElementInfo.positionOrigin - targetElementInfo.pointerPos).magnitude;
                // The pointer's distance from the origin is clamped to between 0.5 and the maximum
                // range. With a maximum of 8, a pointer 12 away gives 8, and one 0.2 away gives
                // 0.5.
                clampedDist = Mathf.Clamp(clampedDist, 0.5f, rangeRO.GetMaxRange().ToFloat());
                // Only the distance comes from the pointer. The direction is the existing
                // toTargetPosDir, so the endpoint stays on the aim line even if the pointer is off
                // it.
                var positionDestination = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * clampedDist;
                targetElementInfo.positionDestination = positionDestination;
                targetElementInfo.distanceToTargetPos = clampedDist;
            }
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            if (!forceUpdate && setIsInRange == this.isInRange)
            {
                return;
            }

            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            // Updates the local flag after the base call, so the next unforced call with the same
            // value returns early.
            this.isInRange = setIsInRange;
            this.outlineAsset.SetInRange(isInRange);
            this.arrowFiligreeAsset.SetInRange(this.IsInRange);
            this.secondarySelectionAssets.SetInRange(this.isInRange, this.secondaryRange);
            this.UpdateCombatCenter();
        }
        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }
        private void GenerateTargetingAssets(TargetElementInfo targetElementInfo, string abilityId)
        {
            var targetInfo = targetElementInfo.targetingInfo;
            // Generated at length 1 as a placeholder. UpdateAbility stretches it to the real
            // length through AdjustSize each frame.
            int _length = 1;
            float width = targetInfo.GetWidth().ToFloat();
            this.outlineAsset.SetMesh(this.slicedOutlineMesh.GenerateMesh(width, _length), abilityId);

            Mesh filigreeMesh = new Mesh();
            // The plane offset is the constant arrowFiligreeOffset, not a distance, because the
            // arrow's transform is what moves it.
            ProceduralMeshUtils.CreatePlane(filigreeMesh, -arrowFiligreeSize.x, arrowFiligreeSize.y, 1, 1, new Vector2(0, this.arrowFiligreeOffset));
            this.arrowFiligreeAsset.SetMesh(filigreeMesh, abilityId);

            if (targetElementInfo.hasSecondaryTargetAbility)
            {
                bool isTotemAura = targetElementInfo.secondaryTargetInfo.IsTotemAura;
                // The secondary width is a diameter; its half becomes the radius for both marker
                // kinds and for later in-range refreshes.
                this.secondaryRange = targetElementInfo.secondaryTargetInfo.GetWidth().ToFloat() / 2f;
                if (isTotemAura) {
                    this.totemRadialAsset.CreateTargetingAssets(
                        abilityId: abilityId,
                        setMaxRange: secondaryRange
                   );
                }
                else {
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
                // FromToRotation between identical vectors is the identity rotation, so the radial
                // filigrees start unrotated.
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
