/*
 * Wraps a spawned visual-effect prefab so an effects system can drive its whole life: init, spawn,
 * bind to an entity, play, stop, kill, despawn and deinit. On init it collects its child particle
 * systems, trails, constraint helpers, attachment locators, an animator updater and FxExtension
 * components; the lifecycle and bind methods then forward each step to every extension. Binding to
 * a world entity chooses an attachment transform, snaps the effect there and binds renderers and
 * state controllers onto timeline tracks. The per-frame update re-snaps to that attachment and
 * fires the delayed-play and kill timers. Positions given to the setters are shifted by the
 * serialized root offset.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using Cinemachine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using LansaLix.ReplaySystem;
using LansaLix.Playables;
using UnityEngine.Serialization;

namespace LansaLix.Ares
{
	[AddComponentMenu("FxController")]
	public class FxController : MonoBehaviour, IFxController, IHasUnityObjectNullCheck
	{
		/// <summary>
		/// Chooses what OnVfxSystemInitInternal collects; None leaves the particle and trail arrays
		/// unset, so every particle method skips its work.
		/// </summary>
		public enum OnCreateBehavior
		{
			None = 0,
			TrackChildParticleSystems = 1
		}

		/// <summary>
		/// Picks which renderers of a bound unit are collected for material tween tracks; only the
		/// unit overload of GatherBoundControllerRenderers reads it.
		/// </summary>
		public enum MaterialTweenOptions
		{
			All = 0,
			WeaponOnly = 1,
			BodyOnly = 2
		}

		/// <summary>
		/// Bit flags that can be combined: for example MaterialPropertyTweenTracks |
		/// FxStateControlTracks gives 1 | 4 = 5.
		/// </summary>
		[System.Flags]
		public enum TimelineCustomOptions
		{
			None = 0,
			MaterialPropertyTweenTracks = 1,
			ScaleTransformTweenTracks = 2,
			FxStateControlTracks = 4
		}

		[SerializeField]
		protected Guid128Handle basePrefabAssetGuidHandle;

		/// <summary>
		/// Locator on the bound entity's rig that the effect root follows; None means the root
		/// snaps to the entity's root transform once at bind and is not re-snapped in the update.
		/// </summary>
		[FormerlySerializedAs("constraintLocation")]
		[Tooltip("Optional: Bind the Fx prefab's root to a Locator Transform on a target Entity")]
		[SerializeField]
		protected FxConstraintLocationOption constraintLocationRoot;

		[Tooltip("Determines how the Fx prefab's root is influenced by the Constraint Location (if one is set)")]
		[FormerlySerializedAs("constraintOption")]
		[SerializeField]
		protected FxConstraintOption constraintOptionRoot;

		/// <summary>
		/// Added to every position passed to SetFxPosition and to the audio and targeting position
		/// setters, so callers pass unshifted world positions.
		/// </summary>
		[Tooltip("Optional: Root position displacement")]
		[FormerlySerializedAs("originOffset")]
		[SerializeField]
		protected Vector3 offsetRoot;

		[Tooltip("Optional audio to play when this effect is played (can be left blank, if not needed)")]
		[FormerlySerializedAs("defaultAudioEvent")]
		[Space]
		[SerializeField]
		protected EventReference audioEventOnStart;

		[HideInInspector]
		[SerializeField]
		protected bool audioFoldout;

		[Space]
		[Tooltip("Optional Director (its playable asset field can be left blank, if not needed)")]
		[SerializeField]
		protected PlayableDirector optionalDirector;

		[Tooltip("Which Equipment types will be affected by Timeline Material Tween Tracks")]
		[SerializeField]
		protected MaterialTweenOptions materialTweenOptions;

		/// <summary>
		/// Filled on init with the first AnimatorUpdater found among the children, inactive ones
		/// included; null when there is none.
		/// </summary>
		private AnimatorUpdater defaultAnimatorUpdater;

		/// <summary>
		/// Null until init (or when OnCreateBehavior.None is used), and set back to null on deinit.
		/// </summary>
		private ReplayParticleSystem[] particleComponentList;

		private TrailRenderer[] trailComponentList;

		private Vector3 targetPositionOrigin;

		private Vector3 targetPositionDestination;

		private Vector3 audioEventPosition;

		private List<FxExtension> fxExtensions = new List<FxExtension>();

		private List<FxConstraintHelper> constraintsList = new List<FxConstraintHelper>(8);

		private List<FxConstraintHelperSourceLocator> attachmentLocators = new List<FxConstraintHelperSourceLocator>();

		private List<Renderer> renderersList = new List<Renderer>();

		/// <summary>
		/// Started only by PlayDelayed with a positive delay; the update loop calls Play once it
		/// expires.
		/// </summary>
		private ExpirationTimer waitingToPlayTimer = new ExpirationTimer(false);

		/// <summary>
		/// Fires Kill with StopEmittingAndClear from the update loop once expired; a non-positive
		/// duration never starts it.
		/// </summary>
		private ExpirationTimer killTimer = new ExpirationTimer(false);

		/// <summary>
		/// Zero until SetAnchorPosition is called, so distances before that are measured from the
		/// world origin.
		/// </summary>
		private Vector3 anchorPosition = Vector3.zero;

		public Guid128Handle BasePrefabAssetGuidHandle => basePrefabAssetGuidHandle;

		public string BasePrefabAssetGuid()
		{
			return basePrefabAssetGuidHandle.AssetGuid;
		}

		public List<FxExtension> FxExtensions => fxExtensions;

		public ReplayParticleSystem[] ParticleSystems
		{
			get
			{
				return particleComponentList;
			}
			protected set
			{
				particleComponentList = value;
			}
		}

		public List<FxConstraintHelper> Constraints => constraintsList;

		public List<FxConstraintHelperSourceLocator> AttachmentLocators => attachmentLocators;

		public List<Renderer> BoundEntityControllerRenderers => renderersList;

		public virtual PlayableDirector Director => optionalDirector;

		public virtual PlayableDirector OverrideDirector => null;

		public virtual AnimatorUpdater FxStateAnimatorUpdater => defaultAnimatorUpdater;

		public FxConstraintLocationOption ConstraintLocationRoot => constraintLocationRoot;

		public EventReference AudioEventOnStart => audioEventOnStart;

		/// <summary>
		/// Stays InvalidEntity until a bind call copies the entity's handle, and goes back to it on
		/// unbind.
		/// </summary>
		public EntityHandle BoundViewerEntityHandle { get; set; } = EntityHandle.InvalidEntity;

		public EntityHandle TargetedEntity { get; set; } = EntityHandle.InvalidEntity;

		public bool IsAudioEventOnStartValid()
		{
			return !audioEventOnStart.IsNull;
		}

		/// <summary>
		/// The setter adds offsetRoot, so a root position of (0,0,0) with an offset of (0,1,0)
		/// stores (0,1,0); Play uses this value for the one-shot audio.
		/// </summary>
		public Vector3 AudioEventPosition
		{
			get
			{
				return audioEventPosition;
			}
			protected set
			{
				audioEventPosition = value + offsetRoot;
			}
		}

		public WorldUnitController BoundUnitController { get; protected set; }

		public WorldInteractableController BoundInteractableController { get; protected set; }

		public WorldPickupController BoundPickupController { get; protected set; }

		public WorldLootController BoundLootController { get; protected set; }

		public WorldTotemController BoundTotemController { get; protected set; }

		public IDataViewerFxStateController BoundViewerFxStateController { get; protected set; }

		public Transform FxControllerAttachmentTransform { get; protected set; }

		public Transform TargetingTransformOrigin { get; set; }

		public Transform TargetingTransformDestination { get; set; }

		/// <summary>
		/// Stored with offsetRoot added; GetTargetingStartPosition falls back to this only when
		/// TargetingTransformOrigin is null.
		/// </summary>
		public Vector3 TargetingPositionOrigin
		{
			get
			{
				return targetPositionOrigin;
			}
			set
			{
				targetPositionOrigin = value + offsetRoot;
			}
		}

		public Vector3 TargetingPositionDestination
		{
			get
			{
				return targetPositionDestination;
			}
			set
			{
				targetPositionDestination = value + offsetRoot;
			}
		}

		protected VisualEffectsSystem.State.IFxRequest VfxRequest { get; set; }

		/// <summary>
		/// Deinit only runs if init ran, so destroying a never-initialized effect does nothing
		/// here.
		/// </summary>
		private void OnDestroy()
		{
			VfxSystemDeinitController();
		}

		/// <summary>
		/// Returns the first extension in collection order that is a T; with several matching
		/// extensions, later ones are never returned.
		/// </summary>
		public bool TryGetFxExtension<T>(out T fxExtension) where T : FxExtension
		{
			foreach (FxExtension extension in fxExtensions)
			{
				fxExtension = extension as T;
				if (fxExtension != null)
				{
					return true;
				}
			}
			fxExtension = null;
			return false;
		}

		/// <summary>
		/// Returns false for zero or negative delays so PlayDelayed can play at once instead of
		/// waiting.
		/// </summary>
		private bool SetWaitingToPlayTimer(float secs)
		{
			if (secs > 0f)
			{
				waitingToPlayTimer.StartTimer(secs);
				return true;
			}
			return false;
		}

		public void SetKillTimer(float secs)
		{
			if (secs > 0f)
			{
				killTimer.StartTimer(secs);
			}
		}

		/// <summary>
		/// With a null root the current list is kept and its existing count is returned; otherwise
		/// the list is refilled from all children, inactive ones included.
		/// </summary>
		protected int InitializeConstraintsList(GameObject gobjAssetsRoot)
		{
			if (gobjAssetsRoot != null)
			{
				constraintsList.Clear();
				gobjAssetsRoot.GetComponentsInChildren(includeInactive: true, constraintsList);
			}
			return constraintsList.Count;
		}

		protected int InitializeAttachmentLocatorList(GameObject gobjAssetsRoot)
		{
			if (gobjAssetsRoot != null)
			{
				attachmentLocators.Clear();
				gobjAssetsRoot.GetComponentsInChildren(includeInactive: true, attachmentLocators);
			}
			return attachmentLocators.Count;
		}

		/// <summary>
		/// Moves the effect by position, rotation, both, or neither depending on the option, but
		/// always moves the audio position to the attachment; a null transform leaves everything
		/// unchanged, which the per-frame update relies on when no attachment was found.
		/// </summary>
		private void SnapToTransform(Transform xformFxAttachment, FxConstraintOption option)
		{
			if (xformFxAttachment != null)
			{
				switch (option)
				{
				case FxConstraintOption.SnapToPosition:
					SetFxPosition(xformFxAttachment.position);
					break;
				case FxConstraintOption.SnapToRotation:
					SetFxRotation(xformFxAttachment.rotation);
					break;
				case FxConstraintOption.SnapToPositionRotation:
					SetFxPosition(xformFxAttachment.position);
					SetFxRotation(xformFxAttachment.rotation);
					break;
				}

				AudioEventPosition = xformFxAttachment.position;
			}
		}

		/// <summary>
		/// True when the handle is invalid, missing from the entity database, or the entity is dead
		/// or removed; checked in that order so the database is not queried for an invalid handle.
		/// </summary>
		public bool IsBoundEntityInvalid(WorldState.IReadonly worldState)
		{
			EntityDB.IReadonly entityDBRo = worldState.GetEntityDBRo();
			if (BoundViewerEntityHandle.IsInvalid || !entityDBRo.GetHasEntity(BoundViewerEntityHandle))
			{
				return true;
			}
			if (EntityDBHelpers.IsDeadOrRemoved(worldState, BoundViewerEntityHandle))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only reports a bound handle whose viewer state controller is null or destroyed; an
		/// unbound effect returns false.
		/// </summary>
		public bool IsBoundEntityViewerInvalid()
		{
			if (BoundViewerEntityHandle.IsValid && BoundViewerFxStateController.IsNullOrDestroyed())
			{
				return true;
			}
			return false;
		}

		public virtual void BindEntityController(WorldUnitController unitController, FxHandle handle)
		{
			BindEntityControllerInternal(unitController, handle);
		}

		public virtual void BindEntityController(WorldInteractableController iactController, FxHandle handle)
		{
			BindEntityControllerInternal(iactController, handle);
		}

		public virtual void BindEntityController(WorldPickupController pickupCtrl, FxHandle handle)
		{
			BindEntityControllerInternal(pickupCtrl, handle);
		}

		public virtual void BindEntityController(WorldLootController lootCtrl, FxHandle handle)
		{
			BindEntityControllerInternal(lootCtrl, handle);
		}

		public virtual void BindEntityController(WorldTotemController totemCtrl, FxHandle handle)
		{
			BindEntityControllerInternal(totemCtrl, handle);
		}

		public virtual void BindEntityFxStateController(IDataViewerFxStateController viewerFxStateController, FxHandle handle)
		{
			BindEntityFxStateControllerInternal(viewerFxStateController);
		}

		/// <summary>
		/// Renderers are gathered before the state controller is bound, because that bind passes
		/// the list to the timeline's material tracks; only this unit path honors
		/// materialTweenOptions.
		/// </summary>
		protected void BindEntityControllerInternal(WorldUnitController unitController, FxHandle handle)
		{
			BoundUnitController = unitController;
			BoundViewerEntityHandle = unitController.EntityHandle;

			GatherBoundControllerRenderers(BoundUnitController, renderersList, materialTweenOptions);

			WorldUnitFxStateController unitFxStateCtrl = unitController.UnitFxStateController;
			if (unitFxStateCtrl != null)
			{
				BindEntityFxStateController(unitFxStateCtrl, handle);
			}
		}

		/// <summary>
		/// The public overload never passes gatherRenderers, so interactables reached through it
		/// bind no renderers to material tracks; a missing state controller leaves only the
		/// controller and handle set.
		/// </summary>
		protected void BindEntityControllerInternal(WorldInteractableController iactController, FxHandle handle, bool gatherRenderers = false)
		{
			BoundInteractableController = iactController;
			BoundViewerEntityHandle = iactController.EntityHandle;

			WorldInteractableFxStateController iactFxStateCtrl = iactController.InteractableFxStateController;
			if (iactFxStateCtrl != null)
			{
				if (gatherRenderers)
				{
					GatherBoundControllerRenderers(iactFxStateCtrl, renderersList, MaterialTweenOptions.All);
				}

				BindEntityFxStateController(iactFxStateCtrl, handle);
			}
		}

		protected void BindEntityControllerInternal(WorldPickupController pickupCtrl, FxHandle handle, bool gatherRenderers = false)
		{
			BoundPickupController = pickupCtrl;
			BoundViewerEntityHandle = pickupCtrl.EntityHandle;

			if (pickupCtrl.PickupFxStateController != null)
			{
				if (gatherRenderers)
				{
					GatherBoundControllerRenderers(pickupCtrl.PickupFxStateController, renderersList, MaterialTweenOptions.All);
				}

				BindEntityFxStateController(pickupCtrl.PickupFxStateController, handle);
			}
		}

		protected void BindEntityControllerInternal(WorldLootController lootCtrl, FxHandle handle, bool gatherRenderers = false)
		{
			BoundLootController = lootCtrl;
			BoundViewerEntityHandle = lootCtrl.EntityHandle;

			if (lootCtrl.LootFxStateController != null)
			{
				if (gatherRenderers)
				{
					GatherBoundControllerRenderers(lootCtrl.LootFxStateController, renderersList, MaterialTweenOptions.All);
				}

				BindEntityFxStateController(lootCtrl.LootFxStateController, handle);
			}
		}

		/// <summary>
		/// Unlike the interactable, pickup and loot paths, totems always gather renderers when they
		/// have a state controller.
		/// </summary>
		protected void BindEntityControllerInternal(WorldTotemController totemCtrl, FxHandle handle)
		{
			BoundTotemController = totemCtrl;
			BoundViewerEntityHandle = totemCtrl.EntityHandle;

			if (totemCtrl.TotemFxStateController != null)
			{
				GatherBoundControllerRenderers(totemCtrl.TotemFxStateController, renderersList, MaterialTweenOptions.All);
				BindEntityFxStateController(totemCtrl.TotemFxStateController, handle);
			}
		}

		/// <summary>
		/// Order matters: the audio position is set first, then an attachment is chosen and the
		/// root snapped, then constraint helpers are bound, then timeline tracks, and finally unit
		/// extensions. If the rig lacks the requested locator a warning is logged and the effect
		/// snaps to the entity root with position and rotation.
		/// </summary>
		protected void BindEntityFxStateControllerInternal(IDataViewerFxStateController viewerFxStateController)
		{
			BoundViewerFxStateController = viewerFxStateController;
			BoundViewerEntityHandle = viewerFxStateController.EntityHandle;
			AudioEventPosition = viewerFxStateController.RootTransform.position;

			// set Fx asset to constraint location, or to root stateCtrl if there is no constraint
			if (constraintLocationRoot != FxConstraintLocationOption.None)
			{
				Transform xformFxAttachment = null;
				if (viewerFxStateController.TryGetFxConstraintLocation(constraintLocationRoot, out xformFxAttachment))
				{
					FxControllerAttachmentTransform = xformFxAttachment;
				}
				else
				{
					Log.Warning(LogGroups.Engine, $"[VfxSystem] Rig for '{viewerFxStateController.DebugName}' model has no '{constraintLocationRoot}' location marker, VFX GameObject '{gameObject.name}' may be detached or positioned incorrectly");
				}
			}

			if (FxControllerAttachmentTransform == null)
			{
				SnapToTransform(viewerFxStateController.RootTransform, FxConstraintOption.SnapToPositionRotation);
			}
			else
			{
				SnapToTransform(FxControllerAttachmentTransform, constraintOptionRoot);
			}

			// Each child constraint helper binds to the same state controller, passing an invalid
			// FxHandle.
			foreach (FxConstraintHelper fxConstraint in constraintsList)
			{
				fxConstraint.BindEntityFxStateController(viewerFxStateController, FxHandle.Invalid);
			}

			BindEntityControllerToTimeline();

			// Extensions are told about the unit only when the state controller belongs to a unit
			// that still has its controller.
			if (viewerFxStateController is WorldUnitFxStateController unitFxStateCtrl)
			{
				if (unitFxStateCtrl.UnitController != null)
				{
					foreach (FxExtension fxExt in fxExtensions)
					{
						fxExt.OnBindEntityController(unitFxStateCtrl.UnitController);
					}
				}
			}
		}

		public virtual void UnbindEntityController()
		{
			UnbindEntityControllerInternal();
		}

		/// <summary>
		/// Reverses the bind: extensions are notified only when a unit state controller was bound,
		/// timeline bindings and constraint helpers are released, and all bound references and the
		/// attachment transform are cleared so a later bind starts fresh.
		/// </summary>
		protected void UnbindEntityControllerInternal()
		{
			if (BoundViewerFxStateController is WorldUnitFxStateController)
			{
				foreach (FxExtension fxExt in fxExtensions)
				{
					fxExt.OnUnbindEntityController();
				}
			}

			UnbindEntityControllerFromTimeline();

			foreach (FxConstraintHelper fxConstraint in constraintsList)
			{
				fxConstraint.UnbindEntityFxStateController();
			}

			renderersList.Clear();

			BoundViewerEntityHandle = EntityHandle.InvalidEntity;
			BoundViewerFxStateController = null;

			BoundUnitController = null;
			BoundInteractableController = null;
			BoundPickupController = null;
			BoundLootController = null;
			BoundTotemController = null;

			FxControllerAttachmentTransform = null;
		}

		public virtual void BindTargetingParams(Vector3 originPosition, Vector3 targetPosition)
		{
			BindTargetingParamsInternal(originPosition, targetPosition);
		}

		/// <summary>
		/// Extensions receive the raw positions, while the stored origin and destination include
		/// offsetRoot.
		/// </summary>
		protected void BindTargetingParamsInternal(Vector3 originPosition, Vector3 targetPosition)
		{
			TargetingPositionOrigin = originPosition;
			TargetingPositionDestination = targetPosition;

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnBindTargetingParams(originPosition, targetPosition);
			}
		}

		/// <summary>
		/// Clears the targeting transforms and entity but keeps the stored targeting positions.
		/// </summary>
		protected void UnbindTargetingParamsInternal()
		{
			TargetingTransformOrigin = null;
			TargetingTransformDestination = null;
			TargetedEntity = EntityHandle.InvalidEntity;

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnUnbindTargetingParams();
			}
		}

		public void GetTargetingEndpoints(out Vector3 startPosition, out Vector3 endPosition)
		{
			startPosition = GetTargetingStartPosition();
			endPosition = GetTargetingEndPosition();
		}

		/// <summary>
		/// A live origin transform wins over the stored position, so a moving origin is tracked
		/// each time this is read.
		/// </summary>
		protected Vector3 GetTargetingStartPosition()
		{
			if (TargetingTransformOrigin != null)
			{
				return TargetingTransformOrigin.position;
			}
			return TargetingPositionOrigin; // offset applied during Set function
		}

		protected Vector3 GetTargetingEndPosition()
		{
			if (TargetingTransformDestination != null)
			{
				return TargetingTransformDestination.position;
			}
			return TargetingPositionDestination; // offset applied during Set function
		}

		public virtual void BindCamera(CinemachineVirtualCamera setCamera, CinemachineBrain worldCameraBrain = null)
		{
			BindCameraInternal(setCamera, worldCameraBrain);
		}

		/// <summary>
		/// Only a virtual camera with a multi-channel Perlin noise component is used; its noise is
		/// bound to a camera shake track on the override director if valid, otherwise on the main
		/// director.
		/// </summary>
		protected void BindCameraInternal(CinemachineVirtualCamera camera, CinemachineBrain worldCameraBrain)
		{
			if (camera == null)
			{
				return;
			}

			CinemachineBasicMultiChannelPerlin perlinNoise = camera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
			if (perlinNoise == null)
			{
				return;
			}

			var director = GetValidDirector();
			if (director != null)
			{
				VisualEffectsSystem.TryBindAvailableTrack<VirtualCameraPerlinShakeTrack>(director, perlinNoise);
			}
		}

		public virtual void UnbindCamera()
		{
			UnbindCameraInternal();
		}

		protected void UnbindCameraInternal()
		{
			var director = GetValidDirector();
			if (director != null)
			{
				VisualEffectsSystem.TryClearTrackBindings<VirtualCameraPerlinShakeTrack>(director);
			}
		}

		protected virtual void BindEntityControllerToTimeline()
		{
			BindEntityControllerToTimelineInternal();
		}

		/// <summary>
		/// Binds each gathered renderer to a material tween track, a world-entity state controller
		/// to its state track, and the bound root transform to a scale tween track.
		/// RebindPlayableGraphOutputs pushes the new bindings into a graph that may already be
		/// built.
		/// </summary>
		protected void BindEntityControllerToTimelineInternal()
		{
			var director = GetValidDirector();
			if (director == null)
			{
				return;
			}

			// Bind a RendererMaterial track to each renderer
			foreach (Renderer renderer in renderersList)
			{
				VisualEffectsSystem.TryBindAvailableTrack<RendererMaterialPropTweenTrack>(director, renderer);
			}

			if (BoundViewerFxStateController != null)
			{
				if (BoundViewerFxStateController is WorldEntityFxStateController worldEntityFxStateCtrl)
				{
					VisualEffectsSystem.TryBindAvailableTrack<WorldEntityFxStateTrack>(director, worldEntityFxStateCtrl);
				}
				VisualEffectsSystem.TryBindAvailableTrack<TransformScaleTweenTrack>(director, BoundViewerFxStateController.RootTransform);
			}

			director.RebindPlayableGraphOutputs();
		}

		/// <summary>
		/// Clears all three entity track types even when only some were bound.
		/// </summary>
		protected virtual void UnbindEntityControllerFromTimeline()
		{
			var director = GetValidDirector();
			if (director == null)
			{
				return;
			}

			VisualEffectsSystem.TryClearTrackBindings<RendererMaterialPropTweenTrack>(director);
			VisualEffectsSystem.TryClearTrackBindings<TransformScaleTweenTrack>(director);
			VisualEffectsSystem.TryClearTrackBindings<WorldEntityFxStateTrack>(director);
		}

		/// <summary>
		/// Unity's overloaded null check makes these safe to read after the object is destroyed,
		/// returning "(null)" and 0.
		/// </summary>
		public string DebugName => this != null ? name : "(null)";

		public int SpawnId => this != null ? gameObject.GetInstanceID() : 0;

		public int ReplayId { get; private set; }

		public FxDespawnMode DespawnMode { get; set; }

		public int SpawnSimFrame { get; set; }

		public PredictionId PredictionId { get; set; }

		public float SpawnTime { get; set; }

		public FxAssetCategory AssetType { get; set; }

		public FxAssetTag AssetTag { get; set; }

		public Guid128Handle AssetGuidHandle { get; set; }

		public bool IsVfxInitialized { get; set; }

		public bool IsSpawned { get; set; }

		/// <summary>
		/// Uses activeSelf, so an effect whose parent is inactive still reports visible.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				if (this == null)
				{
					return false;
				}
				return gameObject.activeSelf;
			}
		}

		public bool CanPlay => IsVfxInitialized && IsSpawned && IsVisible;

		public virtual bool IsWaitingToPlay { get; set; }

		/// <summary>
		/// True if the main director is playing while CanPlay holds, or the override director or
		/// animator is playing, or else if any active particle system is playing. Example: a
		/// despawned effect with a playing main director and live particles reports true through
		/// the particle check.
		/// </summary>
		public virtual bool IsPlaying
		{
			get
			{
				if ((!CanPlay || !IsDirectorPlaying()) && !IsOverrideDirectorPlaying() && !IsAnimatorPlaying())
				{
					return IsParticleSystemPlaying();
				}
				return true;
			}
		}

		public bool IsDirectorPlaying()
		{
			return Director != null && Director.state == PlayState.Playing;
		}

		public bool IsOverrideDirectorPlaying()
		{
			return OverrideDirector != null && OverrideDirector.state == PlayState.Playing;
		}

		public virtual bool IsAnimatorPlaying()
		{
			if (FxStateAnimatorUpdater == null || !FxStateAnimatorUpdater.isActiveAndEnabled)
			{
				return false;
			}

			return FxStateAnimatorUpdater.IsAnimatorPlaying();
		}

		/// <summary>
		/// Particle systems on GameObjects inactive in the hierarchy are ignored even if their own
		/// state says playing.
		/// </summary>
		public bool IsParticleSystemPlaying()
		{
			if (particleComponentList != null)
			{
				foreach (ReplayParticleSystem ps in particleComponentList)
				{
					if (ps.gameObject.activeInHierarchy && ps.isPlaying)
					{
						return true;
					}
				}
			}
			return false;
		}

		public string IsPlayingDebug()
		{
			if (ReplayHelper.Replay.IsPlayingFull())
			{
				return "???";
			}
			else
			{
				return IsPlaying.ToString();
			}
		}

		public virtual void Spawn(bool isVisible = true)
		{
			if (!IsSpawned)
			{
				SpawnInternal(isVisible);
			}
		}

		/// <summary>
		/// Takes a new replay id on each spawn and resets local scale and position, so a reused
		/// instance does not keep its last placement relative to its parent.
		/// </summary>
		protected void SpawnInternal(bool isVisible)
		{
			IsSpawned = true;
			SpawnTime = UnityTime.Time.realtimeSinceStartup;
			ReplayId = ReplayHelper.Replay.GetNewFxControllerId();

			transform.localScale = Vector3.one;
			transform.localPosition = Vector3.zero;
			SetVisible(isVisible);

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnSpawn(isVisible);
			}
		}

		public virtual void Despawn(bool isVisible = true)
		{
			if (IsSpawned)
			{
				DespawnInternal(isVisible);
			}
		}

		/// <summary>
		/// Stop runs before IsSpawned is cleared because StopParticleSystems does nothing once the
		/// effect is not spawned. Then targeting, timers, prediction data, entity binding and
		/// camera binding are all reset before visibility is applied.
		/// </summary>
		protected void DespawnInternal(bool isVisible)
		{
			Stop();

			IsSpawned = false;

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnDespawn();
			}

			UnbindTargetingParamsInternal();

			DespawnMode = FxDespawnMode.AutoRelease;
			SpawnSimFrame = 0;
			PredictionId = PredictionId.Invalid;
			waitingToPlayTimer.StopTimer();
			IsWaitingToPlay = false;
			killTimer.StopTimer();
			SpawnTime = 0f;

			UnbindEntityController();
			UnbindCamera();

			SetVisible(isVisible);
		}

		public virtual void Play()
		{
			PlayInternal();
		}

		/// <summary>
		/// The GameObject is activated before particles start so they play on an active object; the
		/// director is rewound to 0 before Play so repeated plays start from the beginning. Audio
		/// plays only when the FMOD runtime is valid and an event is set.
		/// </summary>
		protected void PlayInternal()
		{
			IsWaitingToPlay = false;
			SetVisible(true);

			PlayParticleSystems();

			if (RuntimeManager.IsValid && IsAudioEventOnStartValid())
			{
				RuntimeManager.PlayOneShot(AudioEventOnStart, AudioEventPosition);
			}

			var director = GetValidDirector();
			if (director != null)
			{
				director.time = 0d;
				director.Play();
			}

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnPlay();
			}
		}

		/// <summary>
		/// A delay of zero or less plays at once; otherwise only the waiting flag is set and the
		/// update loop starts playback when the timer expires. A playOnAwake director gets a
		/// warning but still waits.
		/// </summary>
		public virtual void PlayDelayed(float delaySecs)
		{
			if (SetWaitingToPlayTimer(delaySecs))
			{
				if (IsOverrideDirectorValid() && OverrideDirector.playOnAwake)
				{
					// We cannot use playOnAwake on Director's bound to Controllers, we will have inconsisten timing behavior.
					Log.Warning(LogGroups.GameData, $"[FxController] Calling PlayDelayed() on asset '{DebugName}' with Override Director setting 'playOnAwake(true)'. Playback will be incorrect.");
				}
				else if (IsDirectorValid() && Director.playOnAwake)
				{
					// We cannot use playOnAwake on Director's bound to Controllers, we will have inconsisten timing behavior.
					Log.Warning(LogGroups.GameData, $"[FxController] Calling PlayDelayed() on asset '{DebugName}' with Director setting 'playOnAwake(true)'. Playback will be incorrect.");
				}

				IsWaitingToPlay = true;
			}
			else
			{
				Play();
			}
		}

		public virtual void Stop()
		{
			if (IsPlaying)
			{
				StopInternal();
			}
		}

		/// <summary>
		/// Only one director is stopped: the override director if it has an asset, otherwise the
		/// main one.
		/// </summary>
		protected void StopInternal(ParticleSystemStopBehavior behavior = default(ParticleSystemStopBehavior))
		{
			StopParticleSystems(behavior);

			if (OverrideDirector != null && IsOverrideDirectorValid())
			{
				OverrideDirector.Stop();
			}
			else if (Director != null && IsDirectorValid())
			{
				Director.Stop();
			}

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnStop();
			}
		}

		public virtual void Kill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
		{
			KillInternal(behavior);
		}

		/// <summary>
		/// Unlike Stop, this leaves directors running and touches only particles and extensions;
		/// the despawn mode is set to AutoRelease.
		/// </summary>
		protected void KillInternal(ParticleSystemStopBehavior behavior)
		{
			DespawnMode = FxDespawnMode.AutoRelease;
			StopParticleSystems(behavior);

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnKill(behavior);
			}
		}

		public virtual void SetVisible(bool isVisible)
		{
			SetVisibleInternal(isVisible);
		}

		/// <summary>
		/// Skips the call when the Unity object is destroyed, and only toggles activation when the
		/// state differs.
		/// </summary>
		protected void SetVisibleInternal(bool isVisible)
		{
			if (this == null)
			{
				return;
			}

			if (gameObject.activeSelf != isVisible)
			{
				gameObject.SetActive(isVisible);
			}
		}

		public virtual void SetGenericFxSize(GenericEntitySize size)
		{
		}

		/// <summary>
		/// Example: with offsetRoot (0,0.5,0), passing (3,0,0) places the effect at (3,0.5,0).
		/// </summary>
		public virtual void SetFxPosition(Vector3 position)
		{
			transform.position = position + offsetRoot;
		}

		public virtual Vector3 GetFxPosition()
		{
			return transform.position;
		}

		public virtual void SetFxRotation(Quaternion rotation)
		{
			transform.rotation = rotation;
		}

		public virtual Quaternion GetFxRotation()
		{
			return transform.rotation;
		}

		public virtual Transform GetFxTransform()
		{
			return transform;
		}

		public virtual void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
		{
			if (!IsVfxInitialized)
			{
				OnVfxSystemInitInternal(fxRequest, comps);
			}
		}

		/// <summary>
		/// IsVfxInitialized is set first; the children are scanned, inactive ones included, for the
		/// animator updater, constraints, locators, particles and extensions, and each extension is
		/// initialized last so it can read the collected components.
		/// </summary>
		protected void OnVfxSystemInitInternal(VisualEffectsSystem.State.IFxRequest fxRequest, VisualEffectsSystem.Components comps, OnCreateBehavior behavior = OnCreateBehavior.TrackChildParticleSystems)
		{
			IsVfxInitialized = true;

			VfxRequest = fxRequest;

			defaultAnimatorUpdater = GetComponentInChildren<AnimatorUpdater>(true);

			InitializeConstraintsList(base.gameObject);
			InitializeAttachmentLocatorList(base.gameObject);

			TrackParticleSystems(behavior);

			GetComponentsInChildren(true, fxExtensions);

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnVfxSystemInitController(this, fxRequest, comps);
			}
		}

		public virtual void VfxSystemDeinitController()
		{
			if (IsVfxInitialized)
			{
				OnVfxSystemDeinitInternal();
			}
		}

		/// <summary>
		/// Extensions are deinitialized first, while bindings still exist, then targeting, entity
		/// and camera bindings are released and the collected component lists and asset data are
		/// reset.
		/// </summary>
		protected void OnVfxSystemDeinitInternal()
		{
			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnVfxSystemDeinitController();
			}

			UnbindTargetingParamsInternal();
			UnbindEntityController();
			UnbindCamera();

			AssetType = FxAssetCategory.UNKNOWN;
			AssetTag = FxAssetTag.UNTAGGED;
			AssetGuidHandle.Invalidate();
			ParticleSystems = null;
			constraintsList.Clear();
			attachmentLocators.Clear();
			VfxRequest = null;

			IsVfxInitialized = false;
		}

		public virtual void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
		{
			VfxSystemUpdateControllerInternal(comps, deltaTime);
		}

		/// <summary>
		/// Each frame the root is re-snapped to the attachment when a constraint location is set; a
		/// missing attachment leaves the position unchanged. Pending delayed play fires before the
		/// kill check, so both can happen on the same frame.
		/// </summary>
		protected void VfxSystemUpdateControllerInternal(VisualEffectsSystem.Components comps, float deltaTime)
		{
			if (constraintLocationRoot != FxConstraintLocationOption.None)
			{
				SnapToTransform(FxControllerAttachmentTransform, constraintOptionRoot);
			}

			if (IsWaitingToPlay && waitingToPlayTimer.IsTimerExpired())
			{
				IsWaitingToPlay = false;
				waitingToPlayTimer.StopTimer();
				Play();
			}

			// IsTimerOn is checked so a timer that was never started is not treated as expired.
			if (killTimer.IsTimerOn() && killTimer.IsTimerExpired())
			{
				killTimer.StopTimer();
				Kill(ParticleSystemStopBehavior.StopEmittingAndClear);
			}

			foreach (FxExtension fxExt in fxExtensions)
			{
				fxExt.OnVfxSystemUpdateController(comps, deltaTime);
			}
		}

		public virtual void OnChanneledStatusEffectChange(int currentStackCount, WorldUnitController targetUnitController = null)
		{
		}

		public virtual void OnCancel()
		{
		}

		/// <summary>
		/// Only the first entry is checked for null; an initialized, spawned effect with an empty
		/// array reports false.
		/// </summary>
		public bool IsParticleSystemValid()
		{
			if (IsVfxInitialized && IsSpawned && particleComponentList != null && particleComponentList.Length > 0 && particleComponentList[0] != null)
			{
				return true;
			}
			return false;
		}

		protected void TrackParticleSystems(OnCreateBehavior behavior)
		{
			switch (behavior)
			{
				case OnCreateBehavior.TrackChildParticleSystems:
					{
						// Both particle systems and trails are collected from all children,
						// inactive ones included.
						particleComponentList = ReplayParticleSystemExtensions.ToReplayParticleSystems(GetComponentsInChildren<ParticleSystem>(includeInactive: true));
						trailComponentList = GetComponentsInChildren<TrailRenderer>(includeInactive: true);
						break;
					}
			}
		}

		/// <summary>
		/// Replaces only the particle array; the trail array keeps whatever it held.
		/// </summary>
		protected void TrackParticleSystemsFromRoot(Transform root)
		{
			if (root != null)
			{
				particleComponentList = ReplayParticleSystemExtensions.ToReplayParticleSystems(root.GetComponentsInChildren<ParticleSystem>(includeInactive: true));
			}
		}

		protected void InitializeParticleSystem()
		{
			if (particleComponentList == null)
			{
				return;
			}

			foreach (ReplayParticleSystem ps in particleComponentList)
			{
				ParticleSystem.MainModule mainModule = ps.main;
				mainModule.loop = false;
			}
		}

		/// <summary>
		/// Each system is rewound to time 0 before Play so a restart begins at the start of its
		/// emission.
		/// </summary>
		public void PlayParticleSystems()
		{
			if (IsVfxInitialized && IsSpawned && particleComponentList != null)
			{
				foreach (ReplayParticleSystem ps in particleComponentList)
				{
					ps.time = 0f; // should play from beginning
					ps.Play();
				}
			}
		}

		/// <summary>
		/// Trails are cleared only inside the particle guard, so they are skipped when the particle
		/// array is null.
		/// </summary>
		public void ClearParticleSystems()
		{
			if (IsVfxInitialized && IsSpawned && particleComponentList != null)
			{
				foreach (ReplayParticleSystem ps in particleComponentList)
				{
					ps.Clear();
				}

				if (trailComponentList != null)
				{
					foreach (TrailRenderer trail in trailComponentList)
					{
						trail.Clear();
					}
				}
			}
		}

		/// <summary>
		/// The default argument is the enum's zero value; children of each system are stopped as
		/// well.
		/// </summary>
		public void StopParticleSystems(ParticleSystemStopBehavior behavior = default(ParticleSystemStopBehavior))
		{
			if (IsVfxInitialized && IsSpawned && particleComponentList != null)
			{
				foreach (ReplayParticleSystem ps in particleComponentList)
				{
					ps.Stop(withChildren: true, behavior);
				}
			}
		}

		public bool IsDirectorValid()
		{
			return Director != null && Director.playableAsset != null;
		}

		public bool IsOverrideDirectorValid()
		{
			return OverrideDirector != null && OverrideDirector.playableAsset != null;
		}

		/// <summary>
		/// Returns 0 when no director is playing; when both are playing the override director's
		/// time wins because it is read last.
		/// </summary>
		public double GetDirectorTime()
		{
			var time = 0d;
			if (IsDirectorPlaying() && Director != null)
			{
				time = Director.time;
			}
			if (IsOverrideDirectorPlaying() && OverrideDirector != null)
			{
				time = OverrideDirector.time;
			}
			return time;
		}

		/// <summary>
		/// Evaluate after Stop applies the timeline at time 0 so bound objects show the first
		/// frame.
		/// </summary>
		protected void ResetDirector(PlayableDirector director)
		{
			if (director != null)
			{
				director.time = 0;
				director.Stop();
				director.Evaluate();
			}
		}

		/// <summary>
		/// The override director is preferred; a director counts only when it has a playable asset
		/// assigned.
		/// </summary>
		protected virtual PlayableDirector GetValidDirector()
		{
			if (IsOverrideDirectorValid())
			{
				return OverrideDirector;
			}
			else if (IsDirectorValid())
			{
				return Director;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Clears the results first so a rebind replaces the previous renderers. All collects
		/// active child renderers of the unit; WeaponOnly and BodyOnly ask the unit for equipment
		/// renderers of that type. Returns true when at least one renderer was found.
		/// </summary>
		protected bool GatherBoundControllerRenderers(WorldUnitController unitController, List<Renderer> results, MaterialTweenOptions materialOption = MaterialTweenOptions.All)
		{
			results.Clear();

			if (unitController != null)
			{
				switch (materialOption)
				{
					case MaterialTweenOptions.WeaponOnly:
						unitController.TryGetEquipmentRenderers(EquipmentType.Weapon, results);
						break;

					case MaterialTweenOptions.BodyOnly:
						unitController.TryGetEquipmentRenderers(EquipmentType.Body, results);
						break;

					default:
						unitController.GetComponentsInChildren(includeInactive: false, results);
						break;
				}
			}

			return results.Count > 0;
		}

		/// <summary>
		/// Collects every active child renderer of the state controller and returns true when at
		/// least one was found.
		/// </summary>
		protected bool GatherBoundControllerRenderers(WorldEntityFxStateController fxStateController, List<Renderer> results, MaterialTweenOptions materialOption = MaterialTweenOptions.All)
		{
			results.Clear();

			fxStateController.GetComponentsInChildren(includeInactive: false, results);

			return results.Count > 0;
		}

		public void SetAnchorPosition(Vector3 pos)
		{
			anchorPosition = pos;
		}

		public float DistanceFromAnchorPosition(Vector3 queryPosition)
		{
			return (queryPosition - anchorPosition).magnitude;
		}

		/// <summary>
		/// This method and its calls are compiled only when LANSALIX_DEVELOPMENT is defined.
		/// </summary>
		[System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
		protected void CheckDirectorSettings(PlayableDirector director)
		{
			// Flags a timeline asset whose duration is exactly zero.
			if (director != null
				&& director.playableAsset != null
				&& director.playableAsset.duration == 0d)
			{
				Log.Error(LogGroups.Gameplay, $"FX prefab '{name}' references Timeline '{director.playableAsset.name}' with Duration = 0, check asset settings");
			}
		}
	}
}
