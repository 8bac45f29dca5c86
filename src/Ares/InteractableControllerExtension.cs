/*
 * Base for interactable extensions. It holds the controller and FX-state references handed in by
 * its owner, and caches the InteractableData from the prefab link once the controller is fully
 * initialized. That data's Guid can then be matched against a query. The virtual properties
 * default to an interactable that can always be interacted with, is never hiding, and is always
 * ready to be summoned or dismissed; derived classes override them along with the empty hooks.
 * OnEntityControllerDeinitialized drops the references, after which EntityHandle reports
 * InvalidEntity.
 */
using UnityEngine;

using FixedPointy;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using LansaLix.EcsEventSystem;

using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	/**
     * An extension to data-driven interactables that specifies additional behaviors and allows triggers/hooks for overloaded functionality.
     */
	public abstract class InteractableControllerExtension : EntityControllerExtension
	{
		// References to UI, graphics, vfx, etc.
		public WorldInteractableController InteractableController { get; set; }
		public WorldInteractableFxStateController InteractableFxStateController { get; set; }

		public virtual BotBlackboard Blackboard { get { return null; } }
		public virtual bool CanInteract { get { return true; } } 
		public virtual bool IsHiding { get { return false; } }
		public virtual bool ReadyToBeDismissed { get { return true; } }
		public virtual bool ReadyToBeSummoned { get { return true; } }


		protected InteractableData interactableData;

		protected EntityHandle linkedToEntity = EntityHandle.InvalidEntity;
		/// <summary>
		/// Falls back to InvalidEntity whenever no controller is attached, including after
		/// deinitialization nulls it.
		/// </summary>
		public override EntityHandle EntityHandle => InteractableController?.EntityHandle ?? EntityHandle.InvalidEntity;


		public override void OnEntityControllerFullyInitialized( )
		{
			if (InteractableController != null)
			{
				// Takes the first EntityPrefabLink in the controller's children. The field is only
				// overwritten when BaseData is an InteractableData, so any other data type leaves
				// an earlier cached value in place.
				EntityPrefabLink linkComp = InteractableController.GetComponentInChildren<LansaLix.Ares.EntityPrefabLink>( );
				InteractableData interactableData = linkComp.BaseData as InteractableData;
				if (interactableData is not null)
				{
					this.interactableData = interactableData;
				}
			}
		}

		/** Hook for instance cleanup */
		public override void OnEntityControllerDeinitialized( )
		{
			InteractableController = null;
			InteractableFxStateController = null;
		}

		public virtual void ViewsSystemUpdateController(ViewsSystem.Components comps, InteractionStateHandle currentState, float deltaTime) { }

		public virtual void NotifyInteractionStateTransition(InteractionStateTransition transition) { }

		public virtual void InitRotation( float rotationDeg ) { }

		public virtual void InitPosition( Vector3 position ) { }

		public virtual void ResetForCurrentWorldState(NetworkSystem.State.IReadonly networkSystemRo = null, WorldEngine.IReadonly worldEngineRo = null, WorldState.IReadonly worldStateRo = null, AssetLibrary assetLibrary = null) { }

		public virtual bool IsScriptableObjectDataGuid( string queryGuid )
		{
			// Null or empty queries never match, and a match needs cached data, so this stays
			// false until OnEntityControllerFullyInitialized has found an InteractableData.
			if (!string.IsNullOrEmpty( queryGuid ))
			{
				if (interactableData != null)
				{
					if (interactableData.Guid == queryGuid)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
