using System.Runtime.CompilerServices;

using UnityEngine;

using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using LansaLix.ReplaySystem;
using FixedPointy;
using UnityEngine.Events;
using LansaLix.Ares.SharedSOs;
using static LansaLix.NetworkSystem.State;
using LansaLix.EcsEventSystem;
using System.Linq;

namespace LansaLix.Ares
{
	/**
	 * An extension to data-driven creatures that specifies additional behaviors and allows triggers/hooks for overloaded functionality.
	 * NOTE: This is not an Art Component, but actually an Engineering Component as it bridges Unity and Sim and other layers.
	 * This was originally an Interface, but it ended up being certain Viewers should get a copy of their Dependent Extensions (Game Viewer included), so it became a base class.
	 */
	public abstract class EntityControllerExtension : MonoBehaviour
	{
		public abstract EntityHandle EntityHandle { get; }
		/// <summary>
		/// Unity's overloaded null check makes this return "(null)" for a destroyed component
		/// instead of throwing when name is read.
		/// </summary>
		public string              DebugName  => this != null ? name : "(null)";

		/** Allows for de-coupled Viewers */
		public virtual void RegisterDataViewers(ApplicationBinding appBinding) { }

		/** Allows for de-coupled Viewers - DO NOT FORGET TO GRACEFULLY LEAVE :) */
		public virtual void UnregisterDataViewers(ApplicationBinding appBinding) { }

		/** Hook for monitoring successful Mono initialization */
		public virtual void OnEntityControllerFullyInitialized( ) { }

		/** Hook for instance cleanup */
		public virtual void OnEntityControllerDeinitialized( ) { }

		/** Hooks for listening to animation service state transition behavior for this entity */
		public virtual void OnAnimationServiceInitialized() {}
		public virtual void OnAnimationServiceDeinitialized() {}

		/** This is for instances set with an Entity Reference from the Editor like InteractableControllerExtensionNPC */
		public virtual void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotationDeg) { }

		public virtual void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation) { }

		public virtual void SetEntityWorldPositionInitial( FixVec2 setWorldPosition ) { }

		/// <summary>
		/// By default the position comes from the Unity transform, converted to fixed point.
		/// Subclasses that keep their own position should override this.
		/// </summary>
		public virtual FixVec3 GetEntityWorldPosition()
		{
			return transform.position.ToFixVec3( );
		}

		/// <summary>
		/// Interpolation is off by default, so callers that omit the flag get an instant rotation
		/// in implementations that honour it.
		/// </summary>
		public virtual void SetEntityRotation(Fix setRotationDeg, bool allowInterpolation = false ) { }

		public virtual void NotifyEcsEvent(LansaLix.EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary){ }

		public virtual void ViewsSystemUpdateController(ViewsSystem.Components comps, float deltaTime) { }
	}
}
