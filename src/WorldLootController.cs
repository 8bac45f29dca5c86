/*
 * Presents one loot entity in the scene. It places and rotates the object from fixed-point
 * simulation values, and pushes the loot's rarity and color set onto its renderer. It also turns
 * hover, proximity and pickup events into a highlight on the WorldLootFxStateController that
 * shares its GameObject. That fx controller is looked up lazily and cached.
 * SetControllerFullyInitialized needs a valid EntityHandle and passes the handle and this
 * controller to it. RegisterDataViewers waits until the application is bound, and OnDestroy
 * deinitializes the fx controller and then removes the viewer registrations.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Unity adds a WorldLootFxStateController when this component is added, and the lazy lookup in
	/// LootFxStateController relies on that.
	/// </summary>
	[RequireComponent(typeof(WorldLootFxStateController))]
	public sealed class WorldLootController
		: MonoBehaviour, IEntityController, IHasUnityObjectNullCheck, IDataViewerEntityGeneral, IDataViewerEntityTransform, IDataViewerSupportsInteraction
		, WorldLootController.IReadonly
	{
		//
		// Serialized fields
		//

		[SerializeField]
		private float overheadDisplayHeight;

		/// <summary>
		/// Returned unchanged as Visuals through IReadonly.
		/// </summary>
		[AssertNotNull]
		[SerializeField]
		private GameObject visualsRoot;

		/// <summary>
		/// Optional: SetColorSet and SetRarity skip their renderer work when this is unset.
		/// </summary>
		[SerializeField]
		private Renderer visualsRenderer;

		/// <summary>
		/// Kept from RegisterDataViewers so UnregisterDataViewers unregisters from the same
		/// binding; if no binding was found it stays null and unregistering does nothing.
		/// </summary>
		private ApplicationBinding appBinding;

		private WorldLootFxStateController lootFxController;

		/// <summary>
		/// Highlight state from the last NotifyEcsEvent call; the fx controller is only called when
		/// the newly computed state differs from this.
		/// </summary>
		private bool previousHighlightValue;

		/// <summary>
		/// Set by hover events and kept until the next hover event.
		/// </summary>
		private bool isHovered;

		/// <summary>
		/// Set and cleared by the proximity available and unavailable events.
		/// </summary>
		private bool isProximityInteractAvailable;

		//
		// Properties
		//

		public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;

		public RarityType Rarity { get; set; }

		//
		// IReadonly
		//

		public Vector3 WorldPositionInitial { get; set; }

		public Vector3 WorldPosition => this.transform.position;

		public GameObject Visuals => this.visualsRoot;

		public WorldLootFxStateController LootFxStateController
		{
			get
			{
				// The component is fetched once and cached; if it is missing, the assert logs and
				// the field stays null, so every later access searches again.
				if (null == this.lootFxController)
				{
					this.lootFxController = this.GetComponent<WorldLootFxStateController>();
					Log.Assert(LogGroups.Gameplay, null != this.lootFxController, $"Expected to find a WorldLootFxStateController on {this.DebugName} prefab");
				}

				return this.lootFxController;
			}
		}

		/// <summary>
		/// Falls back to ItemWithRarity when no fx controller is present.
		/// </summary>
		public LootFxType FxType => null != this.LootFxStateController ? this.LootFxStateController.FxType : LootFxType.ItemWithRarity;

		private void OnDestroy()
		{
			this.DeinitializeController();
			this.UnregisterDataViewers();
		}

		public void RegisterDataViewers()
		{
			this.appBinding = DataViewerSourceExtensions.FindApplicationBinding(this.gameObject);
			if (null != this.appBinding)
			{
				// Registration runs in a callback, so viewers are registered only once the
				// application reports it is bound.
				this.appBinding.NotifyWhenAppBound(delegate
				{
					this.appBinding.RegisterAllViewers<WorldLootController>(this);
				});
			}
		}

		public void UnregisterDataViewers()
		{
			if (null != this.appBinding)
			{
				this.appBinding.UnRegisterAllViewers<WorldLootController>(this);
			}
		}

		public void SetColorSet(LansaLix.Ares.SharedSOs.ILootable lootData)
		{
			var colorSet = lootData.GetColorSet();
			// Each check guards a missing piece, so loot without a color set keeps its current
			// material colors; reading Renderer.material gives this renderer its own material
			// instance, so only this object is recolored.
			if (colorSet != null && this.visualsRenderer != null && this.visualsRenderer.material != null)
			{
				EquipmentVisualHelper.ApplyColorSet(this.visualsRenderer.material, colorSet);
			}
		}

		public RarityType GetRarity() => RarityType.None;
		public void SetRarity(LansaLix.Ares.SharedSOs.ILootable lootData)
		{
			this.Rarity = lootData.Rarity;	
			// Rarity is stored even when the fx controller or renderer is missing; only the visual
			// update is skipped.
			if (this.LootFxStateController != null && this.visualsRenderer != null)
			{
				this.LootFxStateController.SetRarity(this.Rarity, this.visualsRenderer);
			}
		} 

		public Transform GetFxAttachmentPoint(LansaLix.Ares.FxConstraintLocationOption option)
		{
			// Every option resolves to this object's own transform.
			return this.transform;
		}

		//
		// IEntityController
		//

		public string DebugName => !( this != null ) ? "(null)" : this.name;

		public GameObject GetGameObject => this.gameObject;

		public EntityType EntityType => EntityType.Loot;

		/// <summary>
		/// Reports ready at once, because this controller has no pending setup.
		/// </summary>
		public bool GetIsControllerFullyInitialized()
		{ 
			return true;
		}

		public void SetControllerFullyInitialized(LansaLix.NetworkSystem.State.IReadonly networkSystemRo = null, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo = null, LansaLix.Ares.WorldState.IReadonly worldStateRo = null, LansaLix.SharedDataLoader.AssetLibrary assetLibrary = null)
		{
			// Precondition: EntityHandle must be assigned before this call, because it is copied
			// into the fx controller below.
			Log.Assert(LogGroups.Gameplay, this.EntityHandle.IsValid, "Require EntityHandle to be valid");
			
			WorldLootFxStateController lootControllerFx = this.LootFxStateController;
			if (lootControllerFx != null)
			{
				lootControllerFx.EntityHandle = this.EntityHandle;
				lootControllerFx.LootController = this;
				
				// Called last, after the handle and back-reference are in place.
				lootControllerFx.OnEntityControllerFullyInitialized();
			}
		}

		public void DeinitializeController()
		{
			if (this.LootFxStateController != null)
				this.LootFxStateController.OnEntityControllerDeinitialized();
		}

		public void SetEntityVisible(bool setVisible)
		{
			// Hides by deactivating the whole GameObject; GetEntityVisible reads
			// activeInHierarchy, which is also false while a parent is inactive.
			this.gameObject.SetActive(setVisible);
		}

		public bool GetEntityVisible()
		{ 
			return this.gameObject.activeInHierarchy;
		}

		public void NotifyEcsEvent(LansaLix.EcsEventSystem.Event evt, LansaLix.Ares.WorldEngine.IReadonly worldEngineRo, LansaLix.Ares.WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
		{
			// A pickup only clears the highlight for the event that reports it; it is not stored,
			// so a later hover event can turn the highlight on again.
			bool wasPickedUp = false;
			// Hover events carry their own flag. Other events go to the switch, and unmatched ones
			// only recompute the highlight from the stored flags.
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
					case EcsEventSystem.EventOnPickUpLootCompleted _:	
						wasPickedUp = true;
						break;
				}
			}

			// Example: not hovered, proximity available and no pickup gives true; a pickup event
			// in that same state gives false.
			bool highlightValue = !wasPickedUp && (this.isHovered || this.isProximityInteractAvailable);
			// The change test uses the raw value, while the value sent is also gated by
			// CanInteract.
			if (this.previousHighlightValue != highlightValue && null != this.LootFxStateController)
			{
				this.LootFxStateController.SetHighlight(this.CanInteract && highlightValue);
			}

			// Stored even when no fx controller exists, so change detection continues once one is
			// found.
			this.previousHighlightValue = highlightValue;
		}

		public void UpdateController(ViewsSystem.Components comps, float deltaTime)
		{ 
			//	Intentionally left blank
		}

		//
		// DataViewerEntityTransform
		//

		public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation, Fix setRotationSpeed)
		{
			// Rotation speed is ignored; both overloads run the same three steps.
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
			return new Vector3(0.0f, this.overheadDisplayHeight, 0);
		}

		public Vector3 GetOverheadUiWorldPosition(AppViewersDB.IReadonly viewersDbRo = null)
		{
			// The offset turns with the object. For example, a height of 1.5 with no rotation at
			// position (2, 0, 3) gives (2, 1.5, 3).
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
			// allowInterpolation is ignored, so the object snaps to the new position.
			Vector3 newPositionWorld = setWorldPosition.FixVec2ToVector3();
			this.transform.position = newPositionWorld;
		}
		
		public void SetEntityWorldPositionInitial(FixVec2 setWorldPosition)
		{
			this.WorldPositionInitial = setWorldPosition.FixVec2ToVector3();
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

		public bool CanInteract => this.LootFxStateController != null && this.LootFxStateController.CanInteract;

		/// <summary>
		/// Delegates to the fx controller; without one it returns false but still sets location to
		/// this transform, so callers get a usable fallback.
		/// </summary>
		public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
		{
			if (this.LootFxStateController != null)
			{
				return this.LootFxStateController.TryGetFxConstraintLocation(option, out location);
			}
		
			location = this.transform;
			return false;
		}

		/// <summary>
		/// A view for other systems that exposes state without setters.
		/// </summary>
		public interface IReadonly
		{
			EntityHandle EntityHandle { get; }

			LootFxType FxType { get; }

			WorldLootFxStateController LootFxStateController { get; }

			Vector3 WorldPositionInitial { get; }

			Vector3 WorldPosition { get; }

			RarityType Rarity { get; }

			GameObject Visuals { get; }

			Transform GetFxAttachmentPoint(FxConstraintLocationOption option);

			bool CanInteract { get; }
		}
	}
}
