/*
 * Drives targeting visuals. TargetingElement takes a TargetElementInfo in SetAbility and runs the
 * subclass's InitElement once. It compares each ability id's mutation flag with a per-id cache to
 * decide whether its TargetAsset list must regenerate meshes or reload stored ones, then pushes
 * the combat center to every asset. Animator bools for hidden, friendly and hovered states, and a
 * scale pulse advanced by UpdateRetargetFx after StartRetargetFx, sit on top of that.
 * FxConstraintHelper keeps a Unity constraint's first source slot pointed at one transform, and
 * its LookAt subclass uses that slot for a look-at target with an optional rotation offset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

namespace LansaLix.Ares
{
	public abstract class TargetingElement : FxController
	{
		[SerializeField] protected AnimatorUpdater optionalAnimator;
		[SerializeField] private List<RangeMode> rangeModes = new();
		/// <summary>
		/// Length of the scale pulse in seconds; UpdateRetargetFx divides elapsed time by it, so
		/// with 0.25 an elapsed 0.1 gives progress 0.4.
		/// </summary>
		[SerializeField] protected float retargetFxDuration = 0.25f;
		[SerializeField] protected AnimationCurve retargetAnimCurve;

		protected List<TargetAsset> TargetAssets { get; } = new();

		public RangeMode CurrentRangeMode { get; private set; }
		public List<RangeMode> RangeModes => rangeModes;

		private bool isInitialized;
		protected float elapsedCurveTime;
		protected bool isPlayingRetargetFx;

		private static readonly int isHoveredAnimID = Animator.StringToHash("IsHovered");
		private static readonly int isHiddenAnimID = Animator.StringToHash("IsHidden");
		private static readonly int isFriendlyAnimID = Animator.StringToHash("IsFriendly");

		/// <summary>
		/// Maps a main ability id to the mutation flag its meshes were last built with; SetAbility
		/// treats a present entry as meaning that id was built before.
		/// </summary>
		private readonly Dictionary<string, bool> abilityIdMutationState = new();
		private readonly Dictionary<string, bool> secondaryAbilityIdMutationState = new();

		private Vector3 combatCenter;

		public virtual void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
		{
			IsInRange = setIsInRange;
		}

		protected bool IsInRange { get; private set; }

		protected abstract void InitElement();
		public abstract void SetActive(bool isActive);
		protected abstract void GenerateAbilityMeshes(TargetElementInfo targetElementInfo);
		protected abstract void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo);
		
		public virtual void UpdateAbility(TargetElementInfo targetElementInfo)
		{
			IsInRange = targetElementInfo.isInRange;
		}

		public virtual void UpdateTargetParameters(EntityHandle ownerEntityHandle, VisualEffectsSystem.Components comps, TargetElementInfo targetElementInfo, ref Vector3 targetingPositionDestination) { }

		public void ClearAbilities()
		{
			foreach (TargetAsset targetAsset in TargetAssets)
			{
				targetAsset.ClearAbilities();	
			}
			abilityIdMutationState.Clear();
			secondaryAbilityIdMutationState.Clear();
		}
		
		public void ResetAbility(string abilityId)
		{
			foreach (TargetAsset targetAsset in TargetAssets)
			{
				targetAsset.ClearAbilityId(abilityId);
			}
			secondaryAbilityIdMutationState.Remove(abilityId);
			abilityIdMutationState.Remove(abilityId);
		}

		public void DeinitController()
		{
			DestroyElements();
		}

		public void SetAbility(TargetElementInfo targetElementInfo)
		{
			IsInRange = targetElementInfo.isInRange;

			if (!isInitialized)
			{
				isInitialized = true;
				InitElement();
			}

			// first, check if the ability id has "cache" which has the mutation state
			var isCached = abilityIdMutationState.TryGetValue(targetElementInfo.abilityId, out var cacheState);
			// Counts as changed only when a cached value exists and differs; a first sighting is
			// not a change here, but it still regenerates below because isCached is false.
			var mainMutationChanged = isCached && !(targetElementInfo.currentTargetInfoIsMutated == cacheState);

			var secondaryMutationChanged = false;
			var isSecondaryCached = false;
			if (targetElementInfo.hasSecondaryTargetAbility)
			{
				// if has a secondary just also check its cahced
				isSecondaryCached = secondaryAbilityIdMutationState.TryGetValue(targetElementInfo.secondaryTargetAbilityId, out var secondaryCacheState);
				secondaryMutationChanged = isSecondaryCached && !(targetElementInfo.secondaryTargetIsMutated == secondaryCacheState);
			}

			// if any mutation changes, results in a reset rebuild
			if (mainMutationChanged)
			{
				// Removes the id from every asset and from both caches, which also lets the Add
				// below run without a duplicate-key exception from the dictionary.
				ResetAbility(targetElementInfo.abilityId);
			}

			if (secondaryMutationChanged)
			{
				// Removes the secondary id from both caches as well, so the Add below does not
				// collide with the old entry.
				ResetAbility(targetElementInfo.secondaryTargetAbilityId);
			}

			// if the cache wasn't there, or it was there but now changes, store the new mutation state
			if (!isCached || mainMutationChanged)
			{
				// Add cannot meet an existing key here: either no entry existed or ResetAbility
				// just removed it.
				abilityIdMutationState.Add(targetElementInfo.abilityId, targetElementInfo.currentTargetInfoIsMutated);
			}

			if (targetElementInfo.hasSecondaryTargetAbility && (!isSecondaryCached || secondaryMutationChanged))
			{
				secondaryAbilityIdMutationState.Add(targetElementInfo.secondaryTargetAbilityId, targetElementInfo.secondaryTargetIsMutated);
			}

			// If no prior cache or any mutation changes, regenerate, otherwise reuse
			if (!isCached || mainMutationChanged || secondaryMutationChanged)
			{
				// Regenerates when the main id is new or either flag flipped. For example, if the
				// main id is cached as false and now arrives as true, it is reset, re-cached as
				// true and rebuilt. A secondary id seen for the first time does not on its own
				// cause regeneration.
				GenerateAbilityMeshes(targetElementInfo);
				SetInitialPositionsAndRotations(targetElementInfo);
			}
			else
			{
				// Each asset loads meshes stored under the main id; only the main id is passed
				// here.
				LoadAbilityMeshes(targetElementInfo.abilityId, targetElementInfo);
				SetInitialPositionsAndRotations(targetElementInfo);
			}

			UpdateAbility(targetElementInfo);

			// Stores the new center and pushes it to every asset; this runs after meshes and
			// positions are set.
			SetCombatCenter(targetElementInfo.combatCenter);
		}

		private void LoadAbilityMeshes(string abilityId, TargetElementInfo targetElementInfo)
		{
			foreach (TargetAsset targetAsset in TargetAssets)
			{
				targetAsset.LoadAbilityMesh(abilityId);
			}
			// Pushes the previously stored center right after loading; SetAbility replaces it with
			// the incoming center at its end.
			SetCombatCenter(combatCenter);
		}

		public void SetCurrentTargetRangeMode(RangeMode setRangeMode)
		{
			CurrentRangeMode = setRangeMode;
		}

		public virtual void SetIsHiding(bool isHiding)
		{
			if (optionalAnimator != null && optionalAnimator.Animator != null)
			{
				// Both the updater and its Animator must be present; the bool is written through
				// the controller playable.
				optionalAnimator.AnimatorControllerPlayable.SetBool(isHiddenAnimID, isHiding);
			}
		}

		public virtual void SetIsFriendly(bool isFriendly)
		{
			if (optionalAnimator != null && optionalAnimator.Animator != null)
			{
				optionalAnimator.AnimatorControllerPlayable.SetBool(isFriendlyAnimID, isFriendly);
			}
		}

		public void SetIsHovered(bool isHovered)
		{
			if (optionalAnimator != null && optionalAnimator.Animator != null)
			{
				optionalAnimator.AnimatorControllerPlayable.SetBool(isHoveredAnimID, isHovered);
			}
		}

		public virtual void SetAltIsHeld(bool altIsHeld) { }

		/// <summary>
		/// Restarts the pulse from zero even if one is running; UpdateRetargetFx must be called
		/// every frame to advance it.
		/// </summary>
		public void StartRetargetFx()
		{
			elapsedCurveTime = 0;
			isPlayingRetargetFx = true;
		}

		private void DestroyElements()
		{
			foreach (TargetAsset targetAsset in TargetAssets)
			{
				targetAsset.DestroyElement();
			}
			// Emptying the list means later ClearAbilities, LoadAbilityMeshes and
			// UpdateCombatCenter calls touch no assets until subclasses add new ones.
			TargetAssets.Clear();
		}

		public void UpdateCombatCenter()
		{
			foreach (TargetAsset targetAsset in TargetAssets)
			{
				targetAsset.SetCombatCenter(combatCenter);
			}
		}

		private void SetCombatCenter(Vector3 setCombatCenter) 
		{
			combatCenter = setCombatCenter;
			
			UpdateCombatCenter();
		}

		public virtual void UpdateRetargetFx()
		{
			if (isPlayingRetargetFx)
			{
				elapsedCurveTime += Time.deltaTime;
				// Once elapsed time passes the duration, scale snaps back to one and the pulse
				// stops; with 0.25, a frame reaching 0.26 ends it.
				if (elapsedCurveTime > retargetFxDuration)
				{
					isPlayingRetargetFx = false;
					transform.localScale = Vector3.one;
					return;
				}

				// Progress runs from 0 to 1 across the duration, and the curve value is applied
				// equally on all three axes.
				var progress = Mathf.Clamp(elapsedCurveTime / retargetFxDuration, 0f, 1f);
				var scale = retargetAnimCurve.Evaluate(progress);
				transform.localScale = new Vector3(scale, scale, scale);
			}
		}
	}

	public abstract class FxConstraintHelper : MonoBehaviour
	{
		[SerializeField] protected FxConstraintLocationOption mappingOption;

		/// <summary>
		/// An empty, zero-weight source written into slot 0 on unbind, so the slot remains and the
		/// next AddSource overwrites it.
		/// </summary>
		protected static readonly ConstraintSource NullSource = new() {sourceTransform = null, weight = 0f};

		public virtual IConstraint Constraint => null;

		protected bool AddSource(Transform xformFxAttachment)
		{
			if (Constraint == null) return false;

			var newSource = new ConstraintSource
			{
				sourceTransform = xformFxAttachment,
				weight = 1f
			};

			// Only slot 0 is used: an existing source is replaced, otherwise one is added, so
			// repeated binds never grow the source list.
			if (Constraint.sourceCount > 0)
				Constraint.SetSource(0, newSource);
			else
				Constraint.AddSource(newSource);

			Constraint.constraintActive = true;

			return true;
		}

		protected void RemoveSource()
		{
			if (Constraint != null)
			{
				if (Constraint.sourceCount > 0)
					Constraint.SetSource(0, NullSource);

				Constraint.constraintActive = false;
			}

			// The GameObject is set active whether or not a constraint exists.
			gameObject.SetActive(true);
		}

		public virtual void BindEntityController(WorldUnitController unitCtrlOwner, FxHandle handle, SharedSOs.UnitData unitData = null)
		{
			var viewerFxStateController = unitCtrlOwner.UnitFxStateController;
			if (viewerFxStateController != null)
			{
				BindEntityFxStateController(viewerFxStateController, handle);
			}
		}

		public virtual void BindEntityFxStateController(IDataViewerFxStateController viewerFxStateController, FxHandle handle) { }
		public virtual void UnbindEntityFxStateController() { }
	}

    [AddComponentMenu("FxConstraintHelper LookAt Constraint")]
    [RequireComponent(typeof(LookAtConstraint))]
    public class FxConstraintHelperLookAtConstraint : FxConstraintHelper
    {
        [SerializeField, Tooltip("")] [Space] protected bool applyCustomRotationOffset;
        [SerializeField] protected Vector3 customRotationOffset;
        
        private LookAtConstraint constraint;

        public override IConstraint Constraint
        {
            get
            {
                // Looks the component up once and caches it; RequireComponent keeps a
                // LookAtConstraint on the same object.
                if (constraint == null)
                    constraint = GetComponent<LookAtConstraint>();
                return constraint;
            }
        }
        public void BindLookAtTarget(Transform xformLookAt)
        {
            try
            {
                if (AddSource(xformLookAt))
                {
                    // Reads the cached field, which the Constraint getter filled when AddSource
                    // ran.
                    if (constraint != null && applyCustomRotationOffset)
                    {
                        constraint.rotationOffset = customRotationOffset;
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions from binding are logged as warnings and not rethrown.
                Log.Warning(LogGroups.Gameplay, $"[FxConstraintHelper] Exception: {e}", LogOptions.None);
            }
        }

        public void UnbindLookAtTarget()
        {
            RemoveSource();
        }
    }
}
