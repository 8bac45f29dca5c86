/*
 * Presents one pickup entity in the scene. It places the object from fixed-point simulation values
 * and turns hover and proximity events into a highlight on the WorldPickupFxStateController that
 * shares its GameObject. That fx controller is fetched lazily and cached.
 * SetControllerFullyInitialized needs a valid EntityHandle and hands the handle and this
 * controller to it. Viewer registration waits until the application is bound, and OnDestroy
 * deinitializes the fx controller before unregistering. Unlike loot, the highlight sent here is
 * not gated by CanInteract and has no pickup case, and the overhead offset is a fixed height.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Unity adds the fx state controller alongside this component, which the lazy lookup in
	/// PickupFxStateController relies on.
	/// </summary>
	[RequireComponent(typeof(WorldPickupFxStateController))]
	public sealed class WorldPickupController
		: MonoBehaviour, IEntityController, IHasUnityObjectNullCheck, IDataViewerEntityGeneral, IDataViewerEntityTransform, IDataViewerSupportsInteraction
		, IDataViewerPickup, WorldPickupController.IReadonly
	{
		/// <summary>
		/// Kept so UnregisterDataViewers removes registrations from the same binding; it stays null
		/// when none was found.
		/// </summary>
		private ApplicationBinding appBinding;

		private WorldPickupFxStateController pickupFxController;

		/// <summary>
		/// Highlight state from the last event; used so SetHighlight is only called on a change.
		/// </summary>
		private bool previousHighlightValue;

		private bool isHovered;

		private bool isProximityInteractAvailable;

		/// <summary>
		/// Set from outside; nothing in this class reads it, and it does not affect the highlight.
		/// </summary>
		public bool WasPickedUp { get; set; }

		private void OnDestroy()
		{
			this.DeinitializeController();
			this.UnregisterDataViewers();
		}

		public WorldPickupFxStateController PickupFxStateController
		{
			get
			{
				// Cached after the first successful lookup; while the component is missing, each
				// access searches again and the assert logs again.
				if (null == this.pickupFxController)
				{
					this.pickupFxController = this.GetComponent<WorldPickupFxStateController>();
					Log.Assert(LogGroups.Gameplay, null != this.pickupFxController, "Expected to find a WorldPickupFxStateController on " + this.DebugName + " prefab");
				}

				return this.pickupFxController;
			}
		}

		//
		// IEntityController
		//

		public string DebugName => this != null ? this.gameObject.name : "(null)";

		public GameObject GetGameObject => this.gameObject;

		public EntityType EntityType => EntityType.Pickup;

		public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;

		/// <summary>
		/// Always ready, because there is no deferred setup.
		/// </summary>
		public bool GetIsControllerFullyInitialized()
		{
			return true;
		}

		public void SetControllerFullyInitialized(LansaLix.NetworkSystem.State.IReadonly networkSystemRo = null, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo = null, LansaLix.Ares.WorldState.IReadonly worldStateRo = null, LansaLix.SharedDataLoader.AssetLibrary assetLibrary = null)
		{
			// Precondition: EntityHandle must be set before this call, because it is passed to the
			// fx controller.
			Log.Assert(LogGroups.Gameplay, this.EntityHandle.IsValid, "Require EntityHandle to be valid");

			WorldPickupFxStateController pickupControllerFx = this.PickupFxStateController;
			if (pickupControllerFx != null)
			{
				pickupControllerFx.EntityHandle = this.EntityHandle;
				pickupControllerFx.PickupController = this;

				// Called after the handle and back-reference are assigned.
				pickupControllerFx.OnEntityControllerFullyInitialized();
			}
		}

		public void SetEntityVisible(bool setVisible)
		{
			Log.Info(LogGroups.Animation, string.Format("Setting pickup isVisible-UnitHandle:{0}-setVisible:{1}", this.EntityHandle, setVisible));

			// Hiding deactivates the whole GameObject, so GetEntityVisible reports false until it
			// is shown again, and also while a parent is inactive.
			this.gameObject.SetActive(setVisible);
		}

		public bool GetEntityVisible()
		{
			return this.gameObject.activeInHierarchy;
		}

		public void RegisterDataViewers()
		{
			this.appBinding = DataViewerSourceExtensions.FindApplicationBinding(this.gameObject);
			if (null != this.appBinding)
			{
				// Registration is deferred until the application is bound.
				this.appBinding.NotifyWhenAppBound(delegate
				{ 
					this.appBinding.RegisterAllViewers<WorldPickupController>(this);
				});
			}
		}

		public void UnregisterDataViewers()
		{
			if (null != this.appBinding)
			{
				// Does nothing if RegisterDataViewers never found a binding.
				this.appBinding.UnRegisterAllViewers<WorldPickupController>(this);
			}
		}

		public void DeinitializeController()
		{
			if (this.PickupFxStateController != null)
			{
				this.PickupFxStateController.OnEntityControllerDeinitialized();
			}
		}

		public void NotifyEcsEvent(LansaLix.EcsEventSystem.Event evt, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo, LansaLix.Ares.WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
		{
			// Hover events set their flag directly; other events go to the switch, and unmatched
			// ones only recompute the highlight.
			EcsEventSystem.EventInputHoverEntity hoverEvent = evt as EcsEventSystem.EventInputHoverEntity;
			if (null != hoverEvent)
			{
				this.isHovered = hoverEvent.IsHovered;
			}
			else
			{
				switch (evt)
				{
					case EcsEventSystem.EventOnProximityInteractAvailable _:
						this.isProximityInteractAvailable = true;
						break;
					case EcsEventSystem.EventOnProximityInteractUnavailable _:
						this.isProximityInteractAvailable = false;
						break;
				}
			}

			// Example: hovered and proximity unavailable gives true; after hover ends with
			// proximity still unavailable it becomes false, so SetHighlight(false) is sent once.
			bool highlightValue = this.isHovered || this.isProximityInteractAvailable;
			// Only a change is pushed, so repeated events with the same result cost nothing.
			if (this.previousHighlightValue != highlightValue && null != this.PickupFxStateController)
			{
				this.PickupFxStateController.SetHighlight(highlightValue);
			}

			// Stored even without an fx controller, so change detection stays consistent.
			this.previousHighlightValue = highlightValue;
		}

		public void UpdateController(ViewsSystem.Components comps, float deltaTime)
		{
			//	Intentionally left blank
		}

		//
		// DataViewerEntityTransform
		//

		public Vector3 WorldPositionInitial { get; set; }

		/// <summary>
		/// Rotation speed is ignored; both overloads do the same work.
		/// </summary>
		public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation, Fix setRotationSpeed)
		{
			this.SetEntityWorldPosition(setWorldPosition, false);
			this.SetEntityWorldPositionInitial(setWorldPositionInitial);
			this.SetEntityRotation(setRotation, false);
		}

		public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation)
		{
			this.SetEntityWorldPosition(setWorldPosition, false);
			this.SetEntityWorldPositionInitial(setWorldPositionInitial);
			this.SetEntityRotation(setRotation, false);
		}

		public FixVec3 GetEntityWorldPosition()
		{
			return this.transform.position.ToFixVec3();
		}

		public Vector3 GetOverheadUiOffset()
		{
			// A fixed half unit above the pivot; unlike loot, it has no serialized height.
			return new Vector3(0.0f, 0.5f, 0);
		}

		public Vector3 GetOverheadUiWorldPosition(AppViewersDB.IReadonly viewersDbRo = null)
		{
			// The offset is rotated with the object, so it follows the object's up axis.
			return this.transform.position + this.transform.rotation * this.GetOverheadUiOffset();
		}

		public bool GetCanShowOverheadUi()
		{
			return true;
		}

		public NameplatePositionType GetNameplatePositionType()
		{
			return NameplatePositionType.Default;
		}

		public void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
		{
			// allowInterpolation is ignored; the position snaps.
			Vector3 newPositionWorld = setWorldPosition.FixVec2ToVector3();
			this.transform.position = newPositionWorld;
		}

		public void SetEntityWorldPositionInitial(FixVec2 setWorldPosition)
		{
			this.WorldPositionInitial =  setWorldPosition.FixVec2ToVector3();
		}

		public Quaternion GetEntityRotation()
		{
			return this.transform.localRotation;
		}

		public void SetEntityRotation(Fix setRotation, bool allowInterpolation = false)
		{
			// The fixed-point angle is used as degrees of yaw around Y.
			Quaternion rotationQuat = Quaternion.Euler(0.0f, ( float ) setRotation, 0.0f);
			this.transform.localRotation = rotationQuat;
		}

		/// <summary>
		/// Does nothing, so pickups keep their current facing.
		/// </summary>
		public void SetEntityRotationToFace(FixVec2 targetWorldPosition, bool allowInterpolation = false)
		{
			//	Intentionally left blank
		}

		public void SetEntityScale(FixVec3 setScale)
		{
			this.transform.localScale = new Vector3(( float ) setScale.X, ( float ) setScale.Y, ( float ) setScale.Z);
		}

		public FixVec3 GetEntityForwardDirection()
		{
			return this.transform.forward.ToFixVec3();
		}

		public FixVec3 GetEntityRightDirection()
		{
			return this.transform.right.ToFixVec3();
		}

		//
		// Readonly
		//

		public bool CanInteract => PickupFxStateController != null && PickupFxStateController.CanInteract;

		/// <summary>
		/// Without an fx controller, returns false with location set to this transform as a usable
		/// fallback.
		/// </summary>
		public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
		{
			if (this.PickupFxStateController != null)
			{
				return this.PickupFxStateController.TryGetFxConstraintLocation(option, out location);
			}

			location = this.transform;
			return false;
		}

		public interface IReadonly
		{
			/// <summary>
			/// This view also allows setting EntityHandle.
			/// </summary>
			EntityHandle EntityHandle { get; set; }

			string DebugName { get; }

			bool GetEntityVisible();

			bool GetIsControllerFullyInitialized();

			bool CanInteract { get; }

			bool WasPickedUp { get; }
		}
	}
}
