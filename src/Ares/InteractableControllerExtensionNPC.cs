/*
 * Drives an NPC-style interactable through a BotBlackboard shared with an optional BotBrain.
 * Initialization fills the blackboard with the interactable data, animation service, dialogue
 * animations and starting rotation. ECS dialogue events set blackboard flags. Each views-system
 * frame snapshots rotation, runs the brain, then applies any requested rotation. Child alias
 * controllers take this entity's handle and receive the forwarded init, events, per-frame updates,
 * deinitialization and Guid queries. Availability properties are read from which hiding or
 * summon-transition animations are currently active on the blackboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
	[RequireComponent( typeof( WorldInteractableController ) )]
	[AddComponentMenu( "Interactable Controller Extension NPC" )]
	public sealed class InteractableControllerExtensionNPC : InteractableControllerExtension
	{		
		[SerializeField]
		[Tooltip( "Embedded children Interactable Controllers used as aliases for this parent Interactable" )]
		private List<WorldInteractableController> aliasInteractableControllers = new();

		[SerializeField]
		[Tooltip( "Optional Utility AI setup for custom behaviors" )]
		private BotBrain optionalBotBrain;
		public BotBrain OptionalBotBrain { get { return optionalBotBrain; } }


		/// <summary>
		/// Created with the component and not reassigned here, so the brain, the state properties
		/// and the animation hooks all read and write this one instance. Deinitialization empties
		/// it with Clear() rather than discarding it.
		/// </summary>
		private BotBlackboard blackboard = new();
		public override BotBlackboard Blackboard { get { return blackboard; } }
		public override bool CanInteract
		{
			get
			{
				// Interaction is refused while the hiding animation or any summon transition is
				// playing. Without a blackboard or dialogue anims it is always allowed.
				if (blackboard != null && blackboard.NpcDialogueAnims != null)
				{
					if (BotBrainNpcUtils.IsAnimDataCurrentlyActive( blackboard, blackboard.NpcDialogueAnims.HidingAnim ) ||
						BotBrainNpcUtils.IsAnyAnimDataCurrentlyActive( blackboard, blackboard.NpcDialogueAnims.NpcAnimsSummonTransitions ))
						return false;
				}

				return true;
			}
		}
		/// <summary>
		/// Only ready once the hiding animation is active, that is, while the NPC is hidden. When
		/// no dialogue anims are set up it is always ready.
		/// </summary>
		public override bool ReadyToBeSummoned
		{
			get
			{
				// This is a 'first summon' check, so dont check for transition animations
				if (blackboard != null && blackboard.NpcDialogueAnims != null && 
					!BotBrainNpcUtils.IsAnimDataCurrentlyActive( blackboard, blackboard.NpcDialogueAnims.HidingAnim))
				{
					return false;
				}
				
				return true;
			}
		}
		/// <summary>
		/// Same test as CanInteract: blocked during hiding or any summon transition, otherwise
		/// ready.
		/// </summary>
		public override bool ReadyToBeDismissed
		{
			get
			{
				// dont dismiss during an existing transition, wait until interactable is done animating before attempting to dismiss
				if (blackboard != null && blackboard.NpcDialogueAnims != null)
				{
					if (BotBrainNpcUtils.IsAnimDataCurrentlyActive( blackboard, blackboard.NpcDialogueAnims.HidingAnim ) ||
						BotBrainNpcUtils.IsAnyAnimDataCurrentlyActive( blackboard, blackboard.NpcDialogueAnims.NpcAnimsSummonTransitions ))
						return false;
				}

				return true;
			}
		}
		public override bool IsHiding
		{ 
			get
			{
				// Reports hiding only while HidingAnim is active; with no dialogue anims it is
				// never hiding.
				if (blackboard != null && blackboard.NpcDialogueAnims != null)
				{
					if (BotBrainNpcUtils.IsAnimDataCurrentlyActive( blackboard, blackboard.NpcDialogueAnims.HidingAnim ))
						return true;
				}

				return false;
			}
		}

		#region extension hooks listeners
		/** Hook for monitoring service state transitions */
		public override void OnAnimationServiceInitialized() 
		{
			// Subscribes the same method group that OnAnimationServiceDeinitialized removes, so
			// the two calls match one listener.
			InteractableFxStateController?.FxStateAnimationService.NotifyAnimatorStateChanged.AddListener(OnAnimationServiceStateChanged);
		}
		/** Hook for detaching from result closure events */
		public override void OnAnimationServiceDeinitialized() 
		{
			InteractableFxStateController?.FxStateAnimationService.NotifyAnimatorStateChanged.RemoveListener(OnAnimationServiceStateChanged);
		}
		private void OnAnimationServiceStateChanged( int stateShortHash, int stateFullPathHash, AnimationClip clip, bool looped )
		{
			// Passes each animator state change, together with the shared blackboard, to the brain
			// when one is assigned.
			if (optionalBotBrain != null)
				optionalBotBrain.NotifyAnimationServiceStateChanged( stateShortHash, stateFullPathHash, clip, looped, blackboard );
		}
		#endregion

		#region init
		public override void InitRotation( float rotationDeg )
		{
			// Default and current yaw start equal, so the brain begins at its resting rotation.
			blackboard.SetFloat( BotBlackboard.ROT_DEG_DEFAULT, rotationDeg );
			blackboard.SetFloat( BotBlackboard.ROT_DEG_CURRENT, rotationDeg );
		}

		public override void InitPosition( Vector3 position )
		{
			blackboard.SetVector(BotBlackboard.POS_CURRENT, position );
		}

		public override void ResetForCurrentWorldState( NetworkSystem.State.IReadonly networkSystemRo = null, WorldEngine.IReadonly worldEngineRo = null, WorldState.IReadonly worldStateRo = null, AssetLibrary assetLibrary = null )
		{
			// refresh which dialogue animations are valid, based on updated WorldState bitflags
			if (networkSystemRo != null)
			{
				// Only refreshes when a network state is supplied, since the local entity handle
				// comes from it. The other arguments are passed through even if null.
				BotBrainNpcUtils.InitNpcDialogueAnims( networkSystemRo.LocalEntityHandleInWorld, worldEngineRo, worldStateRo, assetLibrary, blackboard );
			}
		}

		/// <summary>
		/// Computes the parent yaw from the body pivot's forward, or from the entity forward when
		/// there is no pivot, as Atan2(-Y, X) + 90. For example, forward (1, 0) gives Atan2(0, 1) +
		/// 90 = 90. A zero forward returns 0 instead of calling Atan2 on (0, 0).
		/// </summary>
		private Fix GetCurrentParentRotation()
		{
			WorldInteractableController interactableController = InteractableController;
			if (interactableController == null) return Fix.Zero;

			FixVec2 forward = interactableController.BodyRotationPivot ?
							  interactableController.BodyRotationPivot.forward.ToFixVec2() :
							  interactableController.GetEntityForwardDirection().ToFixVec2();

			if (forward != FixVec2.Zero)
				return FixMath.Atan2( forward.Y * -1, forward.X ) + 90;
			else
				return Fix.Zero;
		}

		/** Hook for monitoring successful Mono initialization */
		public override void OnEntityControllerFullyInitialized( )
		{
			// setup linked interactable data
			if (InteractableController != null)
			{
				// Caches data the same way as the base hook, and also hands it to the blackboard
				// for the brain.
				EntityPrefabLink linkComp = InteractableController.GetComponentInChildren<LansaLix.Ares.EntityPrefabLink>( );
				InteractableData interactableData = linkComp.BaseData as InteractableData;

				if (interactableData is not null)
				{
					this.interactableData = interactableData;
					blackboard.IactData = interactableData;
				}

				// if we have a rotation pivot, then set initial rotation from it
				if (InteractableController.BodyRotationPivot)
				{
					// Seeds both default and current yaw from the pivot, so the brain's resting
					// rotation is the authored one.
					InitRotation( GetCurrentParentRotation().ToFloat( ) );
				}

				foreach (WorldInteractableController alias in aliasInteractableControllers)
				{
					// Each alias adopts this entity's handle before its own initialization, which
					// is called with null context arguments.
					alias.EntityHandle = InteractableController.EntityHandle;
					alias.SetControllerFullyInitialized( null, null, null, null );

					//	for now anyway - alias entities need to gracefully bail out of creating their own Interactable data.
					alias.IsEmbeddedEntityAlias = true;
				}
			}

			// connect anim service
			if (InteractableFxStateController != null)
			{
				// The blackboard reads animation state through this service. Without an FX state
				// controller these stay unset and the state properties fall back to their
				// defaults.
				blackboard.AnimationService = InteractableFxStateController.FxStateAnimationService;
				blackboard.NpcDialogueAnims = InteractableFxStateController.OptionalNpcDialogueAnims;
			}

			// init Bot Brain (if any)
			if (optionalBotBrain != null)
			{
				// Interpolation defaults come from the brain and are set before the interpolator
				// is reset.
				blackboard.SetInterpolatorDefaults( optionalBotBrain.DefaultInterpMethod, optionalBotBrain.DefaultInterpConstant );
				blackboard.ResetInterpolator(  );

				// init default blackboard target references
				blackboard.BotEntityType = EntityType.Interactable;
				// Exposes both controllers to the brain through the blackboard, as its viewer
				// transform and its FX target.
				blackboard.iBotViewerXForm = InteractableController;
				blackboard.iBotViewerFxStateController = InteractableFxStateController;
			}
		}

		public override void OnEntityControllerDeinitialized( )
		{
			// Clears the shared blackboard first, then tears down aliases, then drops the
			// references so EntityHandle reports InvalidEntity.
			blackboard.Clear();

			foreach (WorldInteractableController alias in aliasInteractableControllers)
			{
				alias.DeinitializeController();
			}

			InteractableController = null;
			InteractableFxStateController = null;
		}

		/** This is for instances set with an Entity Reference from the Editor like InteractableControllerExtensionNPC */
		public override void InitDataViewerEntityTransform( FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotationDeg )
		{
			// Only the position and rotation arguments are used. Each alias is seeded from its own
			// authored transform, not from these values.
			InitRotation( setRotationDeg.ToFloat( ) );
			InitPosition( setWorldPosition.FixVec2ToVector3( ) );
			
			foreach (WorldInteractableController alias in aliasInteractableControllers)
			{
				alias.InteractableControllerExtension?.InitRotation( alias.transform.eulerAngles.y ) ;
				alias.InteractableControllerExtension?.InitPosition( alias.transform.position ) ;
			}
		}
		/** This is for instances set with an Entity Reference from the Editor like InteractableControllerExtensionNPC */
		public override void SetEntityWorldPositionInitial( FixVec2 setWorldPosition )
		{
			// Initial placement never interpolates, so the transform always snaps.
			SetEntityWorldPositionInternal( setWorldPosition, false );
		}

		public override void SetEntityWorldPosition( FixVec2 setWorldPosition, bool allowInterpolation )
		{
			SetEntityWorldPositionInternal( setWorldPosition, allowInterpolation );
		}

		private void SetEntityWorldPositionInternal( FixVec2 setWorldPosition, bool allowInterpolation )
		{
			// if not interpolating, then jump to position
			if (!allowInterpolation)
			{
				Vector3 jumpPosition = setWorldPosition.FixVec2ToVector3();
				if (blackboard.TryGetFloat( BotBlackboard.POS_OFFSET_UP, out float offsetUp ))
				{
					jumpPosition.y += offsetUp;
				}

				transform.position = jumpPosition;
			}

			// BotBrain can react
			if (optionalBotBrain != null)
				optionalBotBrain.NotifyPositionChanged( setWorldPosition, blackboard );
		}
		
		public override void NotifyEcsEvent( LansaLix.EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary )
		{
			// notify local, plus any interactable aliases that can receive the event
			switch (evt)
			{
				case EventNpcDialogueBehaviorActivated activatedEvt:
				{
					blackboard.SetBool( BotBlackboard.IS_NPC_DIALOGUE_ACTIVE, true );
					foreach (WorldInteractableController alias in aliasInteractableControllers)
					{
						alias.NotifyEcsEvent( evt, worldEngineRo, worldStateRo, assetLibrary );
					}
					break;
				}
				case EventNpcDialogueBehaviorFirstLine firstLineEvt:
				{
					// A first line flags new dialogue but leaves IS_NPC_DIALOGUE_ACTIVE to the
					// activated event, whereas a next line sets both flags.
					blackboard.SetBool( BotBlackboard.HAS_NEW_NPC_DIALOGUE, true );

					NpcDialogueData data = firstLineEvt.NpcData;
					if (data.Interactable != null)
					{
						foreach (WorldInteractableController alias in aliasInteractableControllers)
						{
							if (alias.IsScriptableObjectDataGuid( data.Interactable.Guid ))
							{
								alias.NotifyEcsEvent( evt, worldEngineRo, worldStateRo, assetLibrary );
								break;
							}
						}
					}
					break;
				}
				case EventNpcDialogueBehaviorNextLine nextLineEvt:
				{
					blackboard.SetBool( BotBlackboard.IS_NPC_DIALOGUE_ACTIVE, true );
					blackboard.SetBool( BotBlackboard.HAS_NEW_NPC_DIALOGUE, true );

					NpcDialogueData data = nextLineEvt.NpcData;
					if (data.Interactable != null)
					{
						foreach (WorldInteractableController alias in aliasInteractableControllers)
						{
							if (alias.IsScriptableObjectDataGuid( data.Interactable.Guid ))
							{
								alias.NotifyEcsEvent( evt, worldEngineRo, worldStateRo, assetLibrary );
								break;
							}
						}
					}
					break;
				}
				case EventNpcDialogueBehaviorDeactivated deactivatedEvt:
				{
					blackboard.SetBool( BotBlackboard.IS_NPC_DIALOGUE_ACTIVE, false );
					foreach (WorldInteractableController alias in aliasInteractableControllers)
					{
						alias.NotifyEcsEvent( evt, worldEngineRo, worldStateRo, assetLibrary );
					}
					break;
				}
				case EventOnPlayerRecordUpdated playerRecordUpdatedEvt:
				{
					WorldStateChangePlayerRecordUpdated changeArgs = playerRecordUpdatedEvt.WorldStateChange;

					// refresh which anims are valid, based on updated state
					BotBrainNpcUtils.TryPlayNpcDialogueAnimForPlayerRecord( changeArgs.PlayerUnitHandle, changeArgs.PlayerRecordId, worldEngineRo, worldStateRo, assetLibrary, blackboard );
					break;
				}
				default:
				{
					return;
				}
			}
		}
		#endregion

		public override bool IsScriptableObjectDataGuid( string queryGuid )
		{
			// Matches this entity's own data or any alias's data, so a Guid naming an alias also
			// resolves to this parent. Null or empty never matches.
			if (!string.IsNullOrEmpty( queryGuid ))
			{
				if (interactableData != null && interactableData.Guid == queryGuid)
				{
					return true;
				}

				foreach (WorldInteractableController alias in aliasInteractableControllers)
				{
					if (alias.IsScriptableObjectDataGuid( queryGuid ))
					{
						return true;
					}
				}
			}

			return false;
		}

		#region per-frame updating
		//  PER FRAME updating (comes from the System's Visual Update. In test scenarios use PhysicsUpdateController)
		public override void ViewsSystemUpdateController(ViewsSystem.Components comps, InteractionStateHandle currentState, float deltaTime)
		{
			WorldInteractableController localInteractableController = InteractableController;
			// A missing controller, a missing FX controller or an invalid handle skips the whole
			// frame, aliases included.
			if (localInteractableController == null)
			{
				return;
			}

			if (InteractableFxStateController == null)
			{
				return;
			}

			if (InteractableFxStateController.EntityHandle.IsInvalid)
			{
				return;
			}

			// snapshot values that our NPC blackboard Bot Brain will need
			if (optionalBotBrain != null)
			{
				// update blackboard with current forward
				Fix curRotation = GetCurrentParentRotation();
				// Current yaw is refreshed before the brain runs, so its decisions use this
				// frame's facing.
				blackboard.SetFloat( BotBlackboard.ROT_DEG_CURRENT, curRotation.ToFloat() );

				// update brain
				blackboard.CurrentInteractionState = currentState; 
				// The interaction state is stored on the blackboard before the brain update reads
				// it.
				optionalBotBrain.UpdateBotBrain( comps, InteractableFxStateController.EntityHandle, linkedToEntity, blackboard );
			}

			// listen for instant rotation updates that bypass the brain (via specific request made to blackboard)
			if (blackboard.TryGetBool( BotBlackboard.HAS_ROT_DEG_GOAL, out bool hasValue ) && hasValue)
			{
				// The goal flag is cleared before applying, so each request rotates once, and the
				// rotation is started with interpolation enabled.
				blackboard.SetBool( BotBlackboard.HAS_ROT_DEG_GOAL, false );
				if (blackboard.TryGetFloat( BotBlackboard.ROT_DEG_GOAL, out float yaw ))
				{
					localInteractableController.SetEntityRotation( yaw.ToFix(), true );
				}
			}

			// Quaternion based Rotation rules (optional)

			if (localInteractableController.IsInterpolatingTransformRotation)
			{
				// construct quaternion from original rotation we are interpolating towards
				Quaternion targetRotationQuaternion = Quaternion.Euler(0, localInteractableController.InterpolatingToWorldRotation.ToFloat(), 0);
				
				// rotate the preferred target
				if (localInteractableController.BodyRotationPivot)
				{
					// The pivot is rotated when present, otherwise the root transform.
					// AsQuaternion's result is negated into IsInterpolatingTransformRotation, so a
					// true return ends interpolation this frame. The step uses the replay system's
					// UnityTime delta rather than the deltaTime argument.
					localInteractableController.IsInterpolatingTransformRotation = !blackboard.Interpolator.AsQuaternion(
						localInteractableController.BodyRotationPivot.rotation,
						targetRotationQuaternion,
						LansaLix.ReplaySystem.UnityTime.Time.deltaTime,
						out Quaternion updatedRotation );

					localInteractableController.BodyRotationPivot.rotation = updatedRotation;
				}
				else
				{
					localInteractableController.IsInterpolatingTransformRotation = !blackboard.Interpolator.AsQuaternion(
						transform.rotation,
						targetRotationQuaternion,
						LansaLix.ReplaySystem.UnityTime.Time.deltaTime,
						out Quaternion updatedRotation );

					transform.rotation = updatedRotation;
				}
			}
			
			//  update embedded interactable aliases
			foreach (WorldInteractableController alias in aliasInteractableControllers)
			{
				// Aliases update last, after this entity's brain and rotation.
				alias.UpdateController(comps, deltaTime);
			}
		}
		#endregion

		public override void NotifyInteractionStateTransition( InteractionStateTransition transition )
		{
			// Forwards interaction state transitions to the brain along with the shared
			// blackboard.
			if (OptionalBotBrain != null)
				OptionalBotBrain.NotifyInteractionStateTransition( transition, blackboard );
		}
	}
}
