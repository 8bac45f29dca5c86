/*
 * Drives the visual state of a world interactable. Interaction FX-state queries and activations
 * are forwarded to a serialized FxStateChangeListInteraction, and entities flagged as summonable
 * go through a summon/dismiss cycle. SetIsSummoned changes the summon flag, switches the
 * controller's visual override, plays the matching dialogue animation and reports the change as an
 * ECS event. The Ready and Hiding properties combine that flag, IsWaitingToBeSummoned and the
 * optional InteractableControllerExtension. When a non-looping animator state starts, the body
 * visual is hidden if it is the hiding animation and shown otherwise.
 */
using UnityEngine;

namespace LansaLix.Ares
{
	[AddComponentMenu("World Interactable FxState Controller")]
	[AssertNotNullCustomAttribute]
	public sealed class WorldInteractableFxStateController
	:	WorldEntityFxStateController
	,	IDataViewerFxStateController
	,	IInteractableFxStateController
	{
		
		/// <summary>
		/// Asset reference whose GUID is exposed through AssetGuidAnimInteractionFx; an unset
		/// reference yields an empty string there.
		/// </summary>
		[SerializeField]
		[Space]
		private ArtemisAssetReferenceT<FxAnimatedInteraction> assetAnimInteractionFx = null;
		
		/// <summary>
		/// Holds the interaction FX states; the Has/Is/Activate/Deactivate/TryGet methods below
		/// delegate to it, and it is also returned as the base FxStateChangeList.
		/// </summary>
		[SerializeField]
		private FxStateChangeListInteraction fxStateChangeListInteraction = new FxStateChangeListInteraction();
		
		/// <summary>
		/// When set, its summon, dismiss and hiding animations are registered with the animation
		/// service and used by SetIsSummoned and the body-visibility toggle; when null those steps
		/// are skipped.
		/// </summary>
		[SerializeField]
		[Space]
		private NpcDialogueAnimData optionalNpcDialogueAnims = null;
		
		/// <summary>
		/// Marks the entity as summonable: it then refuses interaction until summoned, and only
		/// then can the Ready and Hiding properties return true.
		/// </summary>
		[SerializeField]
		private bool canBeSummoned = false;
		
		private WorldInteractableController interactableController;
		public WorldInteractableController InteractableController
		{
			get => interactableController;
			// Assigning also updates the base IEntityController, so both references point at the
			// same controller; assigning null clears both.
			set
			{
				IEntityController = value;
				interactableController = value;
			}
		}

		public InteractableControllerExtension InteractableControllerExtension { get; set; }//For usage of prefabs that need a direct controller like Pickup interactables

		public string AssetGuidAnimInteractionFx => assetAnimInteractionFx?.AssetGUID ?? string.Empty;
		
		/// <summary>
		/// A summonable entity refuses interaction until SetIsSummoned(true) has run, and an
		/// extension, if present, can veto as well.
		/// </summary>
		public override bool CanInteract 
		{
			get
			{
				if(CanBeSummoned && !IsSummoned)
				{
					return false;
				}
				if(InteractableControllerExtension != null && !InteractableControllerExtension.CanInteract)
				{
					return false;
				}
				return true;
			}
		}

		public override void OnEntityControllerFullyInitialized()
		{
			// The warning does not stop initialization; the dialogue animations are simply left
			// without an animator to drive them.
			if(optionalNpcDialogueAnims != null && FxStateAnimatorUpdater == null )
			{
				Log.Warning(LogGroups.GameData, 
				$"'{DebugName}' has registered NPC Dialogue animations, but no 'FxState Animator' linked on prefab.  Animations will not play!", 
				LogOptions.None);
			}
			OnEntityControllerFullyInitializedInternal();
		}
		
		
		public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
		{
			OnVfxSystemInitInternal(fxRequest, comps);
		}
		
		public override void VfxSystemDeinitController()
		{
			// Going through the setter also nulls the base IEntityController before the base
			// deinit runs.
			InteractableController = null;
			OnVfxSystemDeinitInternal();
		}

		public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
		{
			OnVfxSystemUpdateControllerInternal(comps, deltaTime);
		}
	
		public override void NotifyEcsEvent(EcsEventSystem.Event evt, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
		{
		}
		
		public override IFxStateChangeList FxStateChangeList => fxStateChangeListInteraction;

		public override void OnAnimationServiceInitialized()
		{
			// Dialogue animations are registered with the service before the extension is told the
			// service is ready.
			if(optionalNpcDialogueAnims != null)
			{
				optionalNpcDialogueAnims.RegisterNpcDialogueAnimations(FxStateAnimationService);
			}
			InteractableControllerExtension?.OnAnimationServiceInitialized();
		}

		public override void OnAnimationServiceDeinitialized()
		{
			InteractableControllerExtension?.OnAnimationServiceDeinitialized();
		}

		protected override void OnAnimationServiceAnimatorStateStarted
		(
			int stateShortNameHash, int stateFullPathHash, AnimationClip clip, bool looped
		)
		{
			OnAnimationServiceAnimatorStateStartedInternal(stateShortNameHash, stateFullPathHash, clip, looped);
			// Only non-looping states of summonable entities reach the body-visibility check.
			if(!looped && CanBeSummoned)
			{
				OnAnimatorStateStarted_SummonableNpc(stateShortNameHash,stateFullPathHash,clip,looped);
			}
		}

		/// <summary>
		/// Hides the body visual when the started state's full path hash matches the hiding
		/// animation and shows it for any other non-looping state, so the body reappears as soon as
		/// a different one-shot animation starts. Does nothing without dialogue anims, without a
		/// live controller, or when the hiding animation is not a valid animator state or there is
		/// no body visual.
		/// </summary>
		private void OnAnimatorStateStarted_SummonableNpc
		(
			int stateShortNameHash, int stateFullPathHash, AnimationClip clip, bool looped
		)
		{
			if(OptionalNpcDialogueAnims == null)
			{
				return;
			}
			if(InteractableController.IsNullOrDestroyed())
			{
				return;
			}
			if(OptionalNpcDialogueAnims.HidingAnim.IsValidAnimatorState() && InteractableController.BodyVisual != null)
			{
				if(OptionalNpcDialogueAnims.HidingAnim.GetFullPathHash() == stateFullPathHash)
				{
					InteractableController.BodyVisual.gameObject.SetActive(false);
				}
				else
				{
					InteractableController.BodyVisual.gameObject.SetActive(true);
				}
			}
		}

		public bool HasFxState(InteractionStateHandle iactState)
		{
			return fxStateChangeListInteraction.HasFxState(iactState);
		}

		public bool IsFxStateActive(InteractionStateHandle iactState)
		{
			return fxStateChangeListInteraction.IsFxStateActive(iactState);
		}

		public bool IsFxStatePlaying(InteractionStateHandle iactState)
		{
			return fxStateChangeListInteraction.IsFxStatePlaying(iactState);
		}

		public bool TryGetInteractionState(FxState fxState, out InteractionStateHandle iactState)
		{
			return fxStateChangeListInteraction.TryGetInteractionState(fxState, out iactState);
		}
		
		public bool ActivateFxState
		(
			InteractionStateHandle iactStateHandle, 
			PredictionId predictionId, 
			FxStateOption options = FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation
		)
		{
			// An already-active state is not activated again; the caller gets false instead.
			if(IsFxStateActive(iactStateHandle))
			{
				return false;
			}
			return fxStateChangeListInteraction.ActivateFxState(iactStateHandle, predictionId, options);
		}
		
		public void OnFxStateActivated(InteractionStateHandle iactState)
		{
			// do nothing
		}
		
		public void DeactivateFxState(InteractionStateHandle iactState)
		{
			fxStateChangeListInteraction.DeactivateFxState(iactState);
		}

		public void OnFxStateDeactivated(InteractionStateHandle iactState)
		{
			// do nothing
		}

		public NpcDialogueAnimData OptionalNpcDialogueAnims => optionalNpcDialogueAnims;
		
		public bool CanBeSummoned => canBeSummoned;

		/// <summary>
		/// Written only by SetIsSummoned.
		/// </summary>
		public bool IsSummoned {get; private set;}

		/// <summary>
		/// Same checks as ReadyToBeDismissed except for which extension flag is consulted; neither
		/// property looks at IsSummoned.
		/// </summary>
		public bool ReadyToBeSummoned
		{
			get
			{
				if(!canBeSummoned)
				{
					return false;
				}
				if(IsWaitingToBeSummoned)
				{
					return false;
				}
				if(InteractableControllerExtension != null && !InteractableControllerExtension.ReadyToBeSummoned)
				{
					return false;
				}
				return true;
			}
		}

		public bool IsWaitingToBeSummoned {get; set;}

		public bool ReadyToBeDismissed
		{
			get
			{
				if(!canBeSummoned)
				{
					return false;
				}
				if(IsWaitingToBeSummoned)
				{
					return false;
				}
				if(InteractableControllerExtension != null && !InteractableControllerExtension.ReadyToBeDismissed)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True only when summonable, not summoned, not waiting and an extension reports IsHiding;
		/// with no extension it is always false.
		/// </summary>
		public bool IsDismissedAndHiding
		{
			get
			{
				if(!canBeSummoned)
				{
					return false;
				}
				if(IsSummoned) 
				{ 
					return false; 
				}
				if(IsWaitingToBeSummoned)
				{
					return false;
				}
				if(InteractableControllerExtension != null && InteractableControllerExtension.IsHiding)
				{
					return true;
				}
				return false;
			}
		}

		public void SetIsSummoned(bool isSummoned, bool forceReset = false)
		{
			// Setting the current value again is a no-op unless forceReset is passed, which
			// replays the override, animation and event.
			if(IsSummoned == isSummoned && !forceReset)
			{
				return;
			}
			IsSummoned = isSummoned;
			// Summoning sets the SUMMONED_STATE visual override and plays SummonAnim; dismissing
			// clears the override and plays DismissAnim. The null-conditional controller calls let
			// the animation still play when no controller is bound.
			if(isSummoned)
			{
				InteractableController?.SetVisualOverrideState(InteractableSystem.SUMMONED_STATE);
				if(OptionalNpcDialogueAnims != null)
				{
					OptionalNpcDialogueAnims.SummonAnim.Play(FxStateAnimationService, 0f);
				}
			}
			else
			{
				InteractableController?.ClearVisualOverrideState();
				if(OptionalNpcDialogueAnims != null)
				{
					OptionalNpcDialogueAnims.DismissAnim.Play(FxStateAnimationService, 0f);
				}
			}

			// The event carries the new flag and is only sent when a controller (for its entity
			// handle) and appBinding both exist.
			if(InteractableController != null && appBinding != null)
			{
				appBinding.SendEvent(EcsEventSystem.EventInteractableSummonStatusChanged.Create(InteractableController.EntityHandle, IsSummoned));
			}
		}
		
		public bool ShouldPlayAnimInteraction(InteractionStateHandle iactState)
		{
			return fxStateChangeListInteraction.ShouldPlayAnimInteraction(iactState);
		}
	}
}
