/*
 * A targeting element that draws a lava puddle as a flat procedural plane and drives an animator
 * for its spawn, hidden and in-range states. Mesh generation sizes the plane from the ability's
 * range and width. Per-frame updates set position, rotation and range. Deactivation hides the
 * puddle through the animator.
 */
using FMOD.Studio;
using FMODUnity;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;


namespace LansaLix.Ares
{
    public class LavaPuddleTargetingElement : TargetingElement {
		[SerializeField][AssertNotNull] TargetAsset lavaAsset;

		readonly static int isInRangeAnimId = Animator.StringToHash("IsInRange");
		readonly static int isHiddenAnimId = Animator.StringToHash("IsHidden");
		readonly static int spawnAnimId = Animator.StringToHash("Spawn");

		protected override void InitElement() {
			optionalAnimator.AnimatorControllerPlayable.SetBool(isHiddenAnimId, false);
			TargetAssets.Add(lavaAsset);
		}

		/// <summary>
		/// The spawn trigger fires after the mesh is in place.
		/// </summary>
		protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo) {
			var maxRange = targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
			GenerateTargetingAssets(targetElementInfo.targetingInfo, maxRange, targetElementInfo.abilityId);
			optionalAnimator.AnimatorControllerPlayable.SetTrigger(spawnAnimId);
		}

		public override void UpdateAbility(TargetElementInfo targetElementInfo) {
			var targetRotation = Quaternion.LookRotation(targetElementInfo.toTargetPosDir, Vector3.up);

			SetFxRotation(targetRotation);
			SetFxPosition(targetElementInfo.positionOrigin);
			SetTargetingIsInRange(targetElementInfo.isInRange);
		}

		/// <summary>
		/// Skips the animator, asset and combat-center updates unless the value changed or
		/// forceUpdate is set.
		/// </summary>
		public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false) {
			if(!forceUpdate && setIsInRange == IsInRange) {
				return;
			}

			base.SetTargetingIsInRange(setIsInRange, forceUpdate);

			optionalAnimator.AnimatorControllerPlayable.SetBool(isInRangeAnimId, IsInRange);
			lavaAsset.SetInRange(setIsInRange);
			UpdateCombatCenter();
		}

		public override void SetActive(bool setIsActive) {
			// Do not disable the GameObject, as we want the hiding animation to run.
			if(setIsActive) {
				gameObject.SetActive(setIsActive);
			} else {
				optionalAnimator.AnimatorControllerPlayable.SetBool(isHiddenAnimId, true);
			}
		}

		/// <summary>
		/// The plane spans only the band between minimum and maximum range, with its pivot at half
		/// that length. Example: range 2 to 8 and width 3 give length 6, pivot (0, 3), and width -3
		/// to flip the facing.
		/// </summary>
		void GenerateTargetingAssets(TargetInfo.IReadonly targetingInfo, float maxRange, string abilityId) {
			var minRange = targetingInfo.GetRangeRo().GetMinRange().ToFloat();
			var length = maxRange - minRange;

			var width = targetingInfo.GetWidth().ToFloat();

			const float ORIGIN = 0f;
			const int FLIP_MESH_FACING_DIRECTION = -1;
			var meshPivotPosition = new Vector2(ORIGIN, length / 2f);

			var mesh = new Mesh();
			ProceduralMeshUtils.CreatePlane(mesh, FLIP_MESH_FACING_DIRECTION * width, length, 1, 1, meshPivotPosition);
			lavaAsset.SetMesh(mesh, abilityId);
		}

		protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo) {}
	}
}
