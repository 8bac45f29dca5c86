/*
 * Base component for extensions attached to an effect controller; it holds the parent controller,
 * the effect request and the bound entity. Each public virtual hook passes to a protected
 * non-virtual Internal method, so a subclass that overrides a hook can still run the base
 * bookkeeping directly. Binding fills in the unit controller, its effect state controller and the
 * entity handle. Deinit clears the parent and request and unbinds the entity, which returns the
 * handle to InvalidEntity. IsSpawned is kept in step with spawn and despawn.
 */
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
	[AddComponentMenu("")]
	public abstract class FxExtension : MonoBehaviour, IFxControllerExtension {
		/// <summary>
		/// Reports false unless a subclass overrides it.
		/// </summary>
		public virtual bool IsPlaying { get; }
		public bool IsVfxInitialized { get; set; }
		public bool IsSpawned { get; set; }

		protected VisualEffectsSystem.State.IFxRequest vfxRequest;
		protected FxController parentFxController;

		// bindings
		protected EntityHandle boundViewerEntityHandle;
		protected IDataViewerFxStateController boundViewerFxStateController;
		protected WorldUnitController boundUnitController;

		public virtual void OnBindEntityController(WorldUnitController unitController) {
			OnBindEntityControllerInternal(unitController);
		}

		/// <summary>
		/// unitController must be non-null. When the unit has an effect state controller, the
		/// handle is read again from that controller, overwriting the one just taken from the unit
		/// controller.
		/// </summary>
		protected void OnBindEntityControllerInternal(WorldUnitController unitController) {
			boundUnitController = unitController;
			boundViewerEntityHandle = unitController.EntityHandle;
			if (unitController.UnitFxStateController != null) {
				OnBindEntityController(unitController.UnitFxStateController);
			}
		}

		/// <summary>
		/// Can be called on its own to bind only a state controller; it leaves boundUnitController
		/// unchanged.
		/// </summary>
		public void OnBindEntityController(IDataViewerFxStateController viewerFxStateController) {
			boundViewerFxStateController = viewerFxStateController;
			boundViewerEntityHandle = viewerFxStateController.EntityHandle;
		}

		public virtual void OnUnbindEntityController() {
			boundUnitController = null;
			boundViewerFxStateController = null;
			boundViewerEntityHandle = EntityHandle.InvalidEntity;
		}

		public virtual void OnBindTargetingParams(Vector3 originPosition, Vector3 targetPosition) {
			OnBindTargetParamsInternal(originPosition, targetPosition);
		}

		protected void OnBindTargetParamsInternal(Vector3 originPosition, Vector3 targetPosition) {
		}

		public virtual void OnUnbindTargetingParams() {
			OnUnbindTargetingParamsInternal();
		}

		protected void OnUnbindTargetingParamsInternal() {
		}

		public virtual void OnSpawn(bool isVisible = true) {
			OnSpawnInternal(isVisible);
		}

		protected void OnSpawnInternal(bool isVisible) {
			IsSpawned = true;
		}

		public virtual void OnDespawn() {
			OnDespawnInternal();
		}

		protected void OnDespawnInternal() {
			IsSpawned = false;
		}

		public virtual void OnPlay()
		{ }

		public virtual void OnKill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
		{ }

		public virtual void OnStop() { }

		public virtual void OnVfxSystemInitController(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null) {
			OnVfxSystemInitInternal(parent, fxRequest, comps);
		}

		protected void OnVfxSystemInitInternal(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest, VisualEffectsSystem.Components comps) {
			parentFxController = parent;
			vfxRequest = fxRequest;
		}

		public virtual void OnVfxSystemDeinitController() {
			OnVfxSystemDeinitInternal();
		}

		/// <summary>
		/// Unbinding runs before the parent and request are cleared, so an override of
		/// OnUnbindEntityController still sees both.
		/// </summary>
		protected void OnVfxSystemDeinitInternal() {
			OnUnbindEntityController();
			parentFxController = null;
			vfxRequest = null;
		}

		public virtual void OnVfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime) {
			VfxSystemUpdateControllerInternal(comps, deltaTime);
		}

		protected void VfxSystemUpdateControllerInternal(VisualEffectsSystem.Components comps, float deltaTime) {
		}

		public virtual void OnViewsSystemUpdateController(ViewsSystem.Components comps, float deltaTime) {
			ViewsSystemUpdateControllerInternal(comps, deltaTime);
		}

		protected void ViewsSystemUpdateControllerInternal(ViewsSystem.Components comps, float deltaTime) {
		}
	}
}
