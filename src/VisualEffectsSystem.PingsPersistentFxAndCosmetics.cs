/*
 * Turns player input, class changes and cosmetic world-state changes into spawned, bound and
 * released effect instances on the visual effects state. Ping handlers share one gate that decides
 * whether a ping is shown, then spawn a ping effect, choose its mode from the target, bind it to
 * an entity controller and play it, sometimes with a localized notification. Class-change handlers
 * rebuild per-class persistent effects and cosmetic effects in a fixed order, and cosmetic
 * handlers keep emote play state and weapon visibility in step with inventory data. Handlers that
 * return HandlerResult ask for the event to be queued while the effect system or the unit's viewer
 * is still initializing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
	public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
	{

		/// <summary>
		/// Rolls back effects tied to a prediction id after a misprediction. The entity's own
		/// effect state controller is rolled back only if its viewer exists and is alive; the
		/// global rollback of FxController instances on the next-but-one step runs regardless.
		/// </summary>
		private void UpdateHandler_RollbackEntityFxWithPredictionId( EntityHandle entityHandle, PredictionId rollbackId, Components comps )
		{
			if ( comps.viewersDb.TryGetViewer<IDataViewerFxStateController>( entityHandle, out var dataFxStateController ) && !dataFxStateController.IsNullOrDestroyed() )
			{
				dataFxStateController.RollBackFxStateWithPredictionId( rollbackId );
				// After rollback, this system no longer asks for removal of the entity's
				// controller to be delayed, so a pending removal can go ahead.
				comps.ctrlRequestRemoval.SetDelayEntityControllerRemovalForSystem( SystemId.VisualEffects, entityHandle, false );
			}
			comps.vfxState.RollBackFxWithPredictionId<FxController>( rollbackId );
		}
		
		//NOTE: malicious instigated interactions should not play ping Fx.
		private bool UpdateHandler_ShouldPlayPing( EntityHandle sourceHandle, bool wasInstigator, Components comps )
		{
			// A ping shows if it comes from a party member other than the local player, or if the
			// event marks its source as the instigator. For example, the local player's own ping
			// passes only through the second branch, while a remote party member's ping passes
			// even when it was not instigated.
			bool shouldPlayPingFx = false;
			if ( sourceHandle != comps.networkSystemRo.LocalEntityHandleInWorld && comps.partySystemRo.IsPartyMember( sourceHandle, comps.unitCombatDbRo ) )
			{
				shouldPlayPingFx = true;
			}
			else if ( wasInstigator )
			{
				shouldPlayPingFx = true;
			}
			return shouldPlayPingFx;
		}
		
		
		private void HandleEventInputSelectWorldPosition( EventInputSelectWorldPosition ev, bool wasQueued, Components comps )
		{
			// A ground click plays a one-shot effect at the clicked position, lifted from 2D to
			// 3D, with no rotation and no prediction id, so it is never rolled back.
			comps.vfxState.TryPlayFx( FxAssetCategory.Common, FxAssetTag.InputClickGround, ev.GetWorldPosition().FixVec2ToVector3(), Quaternion.identity, PredictionId.Invalid );
		}
		private void HandleEventInputPingWorldPosition( EventInputPingWorldPosition ev, bool wasQueued, Components comps )
		{
			// Every ping handler starts with the same gate, so they all follow one visibility
			// rule.
			if ( !UpdateHandler_ShouldPlayPing( ev.SourceEntityHandle, ev.WasInstigator, comps ) )
				return;
			
			// Nothing is shown if the spawn fails; the ping is placed at a fixed world point and
			// not bound to any entity.
			if ( comps.vfxState.TrySpawnFx<FxPing>( FxAssetCategory.Common, FxAssetTag.PingBasic, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxPing fxController ) )
			{
				fxController.SetMode( FxPing.Mode.WorldPos );
				fxController.SetFxPosition( ev.WorldPosition.FixVec2ToVector3() );
				fxController.Play();
			}
		}
		private void HandleEventInputPingTargetEntity( EventInputPingTargetEntity ev, bool wasQueued, Components comps )
		{
			if ( !UpdateHandler_ShouldPlayPing( ev.SourceEntityHandle, ev.WasInstigator, comps ) )
				return;
			
			FxPing fxPing = null;
			
			// An entity that already has a basic ping attached is not pinged again, which stops
			// repeated pings from stacking effects on one target.
			if ( comps.vfxState.TryGetSpawnedFxInstance<FxPing>( ev.TargetEntityHandle, FxAssetCategory.Common, FxAssetTag.PingBasic, out fxPing ) )
				return;

			// A target missing from the entity database maps to None, which matches no case below,
			// so nothing is spawned.
			EntityType entityType = comps.entityDbRo.GetHasEntity( ev.TargetEntityHandle ) ? comps.entityDbRo.GetEntityType( ev.TargetEntityHandle, true ) : EntityType.None;
			switch ( entityType )
			{
				case EntityType.Unit:
					if ( comps.entitiesSystem.WorldUnitControllers.TryGetValue( ev.TargetEntityHandle, out WorldUnitController worldUnitController ) )
					{
						// Only the height of the head's world position is used; x and z stay zero.
						// A head at y = 1.8 gives an offset of (0, 1.8, 0). If the unit has no
						// head location, the offset stays zero.
						Vector3 headOffset = Vector3.zero;
						if ( worldUnitController.TryGetFxConstraintLocation( FxConstraintLocationOption.Head, out Transform headLocation ) )
						{
							headOffset.y = headLocation.position.y;
						}

						if ( comps.vfxState.TrySpawnFx<FxPing>( FxAssetCategory.Common, FxAssetTag.PingBasic, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out fxPing ) )
						{
							// Units whose controller implements the AI viewer interface get the
							// enemy ping style; all other units get the player style.
							if ( worldUnitController is IDataViewerUnitAI ) fxPing.SetMode( FxPing.Mode.OnEnemy, headOffset, worldUnitController.GenericSize );
							else fxPing.SetMode( FxPing.Mode.OnPlayer, headOffset, worldUnitController.GenericSize );

							// Binding to the controller makes the ping follow the target, and the
							// returned handle lets the effect be released through the state.
							fxPing.BindEntityController( worldUnitController, fxHandle );
							fxPing.Play();
						}
					}

					break;
				
				case EntityType.Interactable:
					if ( comps.entitiesSystem.WorldInteractableControllers.TryGetValue( ev.TargetEntityHandle, out WorldInteractableController worldInteractableController ) )
					{
						if ( comps.vfxState.TrySpawnFx<FxPing>( FxAssetCategory.Common, FxAssetTag.PingBasic, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out fxPing ) )
						{
							// Interactables use their overhead UI offset and always count as
							// small, whatever their real size.
							fxPing.SetMode( FxPing.Mode.OnInteractable, worldInteractableController.GetOverheadUiOffset(), GenericEntitySize.Small );

							fxPing.BindEntityController( worldInteractableController, fxHandle );
							fxPing.Play();

							string interactableDataGuid = comps.interactableDbRo.GetInteractableDataGuid( ev.TargetEntityHandle );
							// The notification shows only when the interactable's data resolves
							// and its name key is non-empty and differs from the constant compared
							// below; otherwise only the visual ping plays.
							if ( comps.assetLibrary.TryGetData<InteractableData>( interactableDataGuid, out var interactableData, true ) )
							{
								if ( !String.IsNullOrEmpty( interactableData.NameKey ) && interactableData.NameKey != "EmptyString-00000000-00000000000000000000000000000000" )
								{
									// The notification text is the localized name of the pinged
									// object; the party, combat and viewer data passed along come
									// from the ping's source.
									fxPing.PlayNotification
									( ev.SourceEntityHandle,
										comps.partySystemRo,
										comps.localizationRo,
										comps.unitCombatDbRo,
										comps.viewersDb,
										comps.localizationRo.Localize( interactableData.NameKey )
									);
								}
							}
						}
					}
					break;

				case EntityType.Loot:
					if ( comps.entitiesSystem.WorldLootControllers.TryGetValue( ev.TargetEntityHandle, out WorldLootController worldLootController ) )
					{
						if ( comps.vfxState.TrySpawnFx<FxPing>( FxAssetCategory.Common, FxAssetTag.PingBasic, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out fxPing ) )
						{
							// Loot and pickups share the pickup ping style and differ only in
							// size: loot is medium and pickups are small.
							fxPing.SetMode( FxPing.Mode.OnPickup, worldLootController.GetOverheadUiOffset(), GenericEntitySize.Medium );

							fxPing.BindEntityController( worldLootController, fxHandle );
							fxPing.Play();
						}
					}

					break;

				case EntityType.Pickup:
					if ( comps.entitiesSystem.WorldPickupControllers.TryGetValue( ev.TargetEntityHandle, out WorldPickupController worldPickupController ) )
					{
						if ( comps.vfxState.TrySpawnFx<FxPing>( FxAssetCategory.Common, FxAssetTag.PingBasic, FxDespawnMode.AutoRelease, PredictionId.Invalid, out FxHandle fxHandle, out fxPing ) )
						{
							fxPing.SetMode( FxPing.Mode.OnPickup, worldPickupController.GetOverheadUiOffset(), GenericEntitySize.Small );

							fxPing.BindEntityController( worldPickupController, fxHandle );
							fxPing.Play();
						}
					}

					break;
			}
		}
		
		private void HandleEventInputPingAbilityHotbar( EventInputPingAbilityHotbar ev, bool wasQueued, Components comps )
		{
			if ( !UpdateHandler_ShouldPlayPing( ev.SourceEntityHandle, ev.WasInstigator, comps ) )
				return;
			
			// A hotbar ping marks the pinging unit itself, not a target, so it needs the source's
			// unit controller; without one nothing plays.
			if ( comps.entitiesSystem.WorldUnitControllers.TryGetValue( ev.SourceEntityHandle, out WorldUnitController worldUnitController ) )
			{
				Vector3 headOffset = Vector3.zero;
				if ( worldUnitController.TryGetFxConstraintLocation( FxConstraintLocationOption.Head, out Transform headLocation ) )
				{
					headOffset.y = headLocation.position.y;
				}

				if ( comps.vfxState.TrySpawnFx<FxPing>( FxAssetCategory.Common, FxAssetTag.PingBasic, FxDespawnMode.AutoRelease,
					    PredictionId.Invalid, out FxHandle fxHandle, out FxPing fxPing ) )
				{
					fxPing.SetMode( FxPing.Mode.OnPlayerViaAbilityHotbar, headOffset, worldUnitController.GenericSize );

					fxPing.BindEntityController( worldUnitController, fxHandle );
					fxPing.Play();

					// The ability handle is resolved to the ability data id in use. An empty id or
					// missing data skips the notification, but the ping effect has already played.
					string abilityDataGuid = comps.abilityDbRo.GetAbilityInUseDataId( ev.SourceEntityHandle, ev.AbilityHandle );
					if ( !String.IsNullOrEmpty( abilityDataGuid ) && comps.assetLibrary.TryGetData<AbilityData>( abilityDataGuid, out var abilityData, true ) )
					{
						if ( !String.IsNullOrEmpty( abilityData.NameKey )  && abilityData.NameKey != "EmptyString-00000000-00000000000000000000000000000000" )
						{
							fxPing.PlayNotification(
								ev.SourceEntityHandle,
								comps.partySystemRo,
								comps.localizationRo,
								comps.unitCombatDbRo,
								comps.viewersDb,
								comps.localizationRo.Localize( abilityData.NameKey )
							);
						}
					}
				}
			}
		}
		
		private void HandleEventInputPingInventoryHotbar( EventInputPingInventoryHotbar ev, bool wasQueued, Components comps )
		{
			if ( !UpdateHandler_ShouldPlayPing( ev.SourceEntityHandle, ev.WasInstigator, comps ) )
				return;
			
			if ( comps.entitiesSystem.WorldUnitControllers.TryGetValue( ev.SourceEntityHandle, out WorldUnitController worldUnitController ) )
			{
				Vector3 headOffset = Vector3.zero;
				if ( worldUnitController.TryGetFxConstraintLocation( FxConstraintLocationOption.Head, out Transform headLocation ) )
				{
					headOffset.y = headLocation.position.y;
				}

				if ( comps.vfxState.TrySpawnFx<FxPing>( FxAssetCategory.Common, FxAssetTag.PingBasic, FxDespawnMode.AutoRelease,
					    PredictionId.Invalid, out FxHandle fxHandle, out FxPing fxPing ) )
				{
					// Inventory hotbar pings reuse the ability hotbar ping mode; only the
					// notification text differs.
					fxPing.SetMode( FxPing.Mode.OnPlayerViaAbilityHotbar, headOffset, worldUnitController.GenericSize );

					fxPing.BindEntityController( worldUnitController, fxHandle );
					fxPing.Play();

					// The item handle is resolved to item data through the world state; if it does
					// not resolve, no notification is shown.
					if ( InventoryDBHelper.TryGetItemData( ev.ItemHandle, comps.worldStateRo, comps.assetLibrary, out IItemable item ) )
					{
						if ( !String.IsNullOrEmpty( item.NameKey )  && item.NameKey != "EmptyString-00000000-00000000000000000000000000000000" )
						{
							fxPing.PlayNotification(
								ev.SourceEntityHandle,
								comps.partySystemRo,
								comps.localizationRo,
								comps.unitCombatDbRo,
								comps.viewersDb,
								comps.localizationRo.Localize( item.NameKey )
							);
						}
					}
				}
			}
		}
		
		#region Fx
		
		/// <summary>
		/// Spawns the motion effect named by the controller's asset id as a temporary effect and
		/// binds it to that controller. It returns true only when the id is non-empty and the spawn
		/// succeeds.
		/// </summary>
		private bool UpdateHandler_TryAttachCustomMotionFx( IDataViewerFxStateController viewerFxStateController, Components comps )
		{
			if ( !String.IsNullOrEmpty( viewerFxStateController.AssetGuidMotionFx ) )
			{
				Guid128Handle assetGuidHandle = new Guid128Handle( viewerFxStateController.AssetGuidMotionFx );
				// With InvalidEntityRelease, the effect's lifetime is tied to the entity, not to a
				// timer.
				if ( comps.vfxState.TrySpawnFx<FxStateMotion>( FxAssetCategory.Temporary, assetGuidHandle, FxDespawnMode.InvalidEntityRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxStateMotion fxMotion ) )
				{
					fxMotion.BindEntityFxStateController( viewerFxStateController, fxHandle );
					fxMotion.Play();
					
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Spawns the unit's configured ability coordinator effect, if its effect state controller
		/// names one, and binds it. Unlike the motion effect, it is not played here.
		/// </summary>
		private bool UpdateHandler_TryAttachCustomAbilityCoordinatorFx( WorldUnitController unitController, Components comps )
		{
			WorldUnitFxStateController worldUnitFxStateController = unitController.UnitFxStateController;
			if ( worldUnitFxStateController != null && !String.IsNullOrEmpty( worldUnitFxStateController.AssetAbilityCoordinator ) )
			{
				Guid128Handle assetGuidHandle = new Guid128Handle( worldUnitFxStateController.AssetAbilityCoordinator );
				if ( comps.vfxState.TrySpawnFx<FxAbilityCoordinator>( FxAssetCategory.Temporary, assetGuidHandle, FxDespawnMode.InvalidEntityRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxAbilityCoordinator fxCoordinator ) )
				{
					fxCoordinator.BindEntityController( unitController, fxHandle );
					
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the unit's existing coordinator for this asset if there is one, otherwise spawns
		/// and binds a new one, so a unit keeps at most one coordinator per asset through this
		/// path. On failure the out value is set to null.
		/// </summary>
		private bool TryGetOrAttachAbilityCoordinatorFx( WorldUnitController unitController, Guid128Handle assetGuidHandle, out FxAbilityCoordinator fxCoordinatorInstance, Components comps )
		{
			if ( comps.vfxState.TryGetSpawnedFxInstance<FxAbilityCoordinator>( unitController.EntityHandle, assetGuidHandle, out fxCoordinatorInstance ) )
			{
				return true;
			}

			if ( comps.vfxState.TrySpawnFx<FxAbilityCoordinator>( FxAssetCategory.Common, assetGuidHandle, FxDespawnMode.InvalidEntityRelease, PredictionId.Invalid, out FxHandle fxHandle, out fxCoordinatorInstance ) )
			{
				fxCoordinatorInstance.BindEntityController( unitController, fxHandle );
				return true;
			}
			
			fxCoordinatorInstance = null;
			return false;
		}
		
		private void UpdateHandler_TryAttachPersistentFxForPlayers( WorldUnitController unitController, Components comps )
		{
			// All of the unit's coordinators are released before the class is read, so a unit
			// whose class changed does not keep the previous class's coordinator.
			comps.vfxState.ReleaseAllActiveFx<FxAbilityCoordinator>( unitController.EntityHandle, true );
			CharacterClassDB.IReadonly characterClassDbRo = comps.worldClient.GetWorldStateRo().GetCharacterClassDBRo();
			CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType( unitController.EntityHandle, characterClassDbRo, comps.assetLibrary, false );
			
			Guid128Handle assetGuidHandle = Guid128Handle.Invalid;
			// Only the two class types listed map to a coordinator asset; any other type leaves
			// the handle invalid and no coordinator is attached.
			switch ( characterClassType )
			{
				case CharacterClassType.C03 :
					assetGuidHandle = FxAssetGuid_ClairvoyantAbilityCoordinator;
					break;
				case CharacterClassType.C04 :
					assetGuidHandle = FxAssetGuid_WeaverAbilityCoordinator;
					break;
			}
			
			if ( assetGuidHandle.IsValid )
			{
				if ( TryGetOrAttachAbilityCoordinatorFx( unitController, assetGuidHandle, out FxAbilityCoordinator fxCoordinatorInstance, comps ) )
				{
					// A coordinator attached while the unit is already in combat is told so at
					// once, so it starts in its combat state.
					if ( CombatEngineHelper.IsUnitInCombat( unitController.EntityHandle, comps.unitCombatDbRo, comps.combatZoneDbRo ) )
					{
						fxCoordinatorInstance.OnEnterCombat();
					}
				}
			}


			// Motion effects get the same clear-then-reattach treatment, and only the one class
			// type listed maps to a motion asset.
			comps.vfxState.ReleaseAllActiveFx<FxStateMotion>( unitController.EntityHandle, true );
			Guid128Handle assetGuidMotionFx = Guid128Handle.Invalid;
			switch ( characterClassType )
			{
				case CharacterClassType.C03 :
					assetGuidMotionFx = FxAssetGuid_ClairvoyantMotionFx;
					break;
			}
			
			// Attach the motion FxHandles to the players. These FX are disabled by default and enabled when players dash.
			if ( assetGuidMotionFx.IsValid )
			{
				if ( comps.vfxState.TrySpawnFx<FxStateMotion>( FxAssetCategory.Common, assetGuidMotionFx, FxDespawnMode.InvalidEntityRelease, PredictionId.Invalid, out FxHandle fxHandle, out FxStateMotion fxMotion ) )
				{
					fxMotion.BindEntityController( unitController, fxHandle );
					fxMotion.Play();
				}
			}			
		}
		
		#endregion Fx
		
		
		#region Cosmetics

		/// <summary>
		/// Queued while the effect system initializes, so that the persistent and cosmetic effects
		/// can be spawned later. A missing unit controller still returns Success and drops the
		/// event.
		/// </summary>
		private HandlerResult HandleEventOnCharacterClassSet( EventOnCharacterClassSet ev, bool wasQueued, Components comps )
		{
			if ( comps.vfxState.IsVfxSystemInitializing() )
				return HandlerResult.QueueEvent;
			
			WorldStateChangeCharacterClassSet wsc = ev.WorldStateChange;
			
			WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController( wsc.UnitEntityHandle );
			if ( unitController != null )
			{
				// Persistent class effects are rebuilt first, then all cosmetic effects are killed
				// and re-attached from the inventory for the new class.
				UpdateHandler_TryAttachPersistentFxForPlayers( unitController, comps );
				UpdateHandler_ResetCosmeticFxForClassChange( comps, unitController );
			}
			
			return HandlerResult.Success;
		}
		
		private void HandleWscPlayerClassSelected( WorldStateChangeClassSelected wsc, Components comps )
		{
			WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController( wsc.PlayerUnitHandle );
			if ( unitController != null )
			{
				UpdateHandler_TryAttachPersistentFxForPlayers( unitController, comps );
				UpdateHandler_ResetCosmeticFxForClassChange( comps, unitController );
				
				// The class-change burst plays everywhere except the hub world; the persistent and
				// cosmetic rebuild above happens in every world.
				if ( !WorldGenerationHelper.IsCurrentWorldHub( comps.worldStateRo.GetWorldGenerationDBRo() ) )
				{
					TryPlayFxOnUnit( comps, unitController, FxAssetCategory.Common, FxAssetTag.PlayerClassChange, FxDespawnMode.AutoRelease );
				}
			}
		}
		
		private HandlerResult HandleEventOnCosmeticChanged( EventOnCosmeticChanged ev, bool wasQueued, Components comps )
		{
			if ( comps.vfxState.IsVfxSystemInitializing() )
				return HandlerResult.QueueEvent;
			
			WorldStateChangePlayerCosmeticChanged wsc = ev.WorldStateChange;
			
			// Also queued while the unit's viewer initializes, so cosmetics are attached only once
			// the unit can be shown.
			if ( ClientViewerHelper.IsViewerInitializing( wsc.UnitEntityHandle, comps.worldClient.GetWorldStateRo(), comps.viewersDb ) )
				return HandlerResult.QueueEvent;
			
			WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController( wsc.UnitEntityHandle );
			if ( unitController != null )
			{
				WorldPlayerUnitController playerWorldController = unitController as WorldPlayerUnitController;
				// Non-player controllers always pass; player controllers pass only when their
				// animation class matches the class in the change, so a cosmetic for a different
				// class is ignored.
				bool classTypeMatched = playerWorldController == null || playerWorldController.AnimationClassType == wsc.ClassType;
				
				bool isWorldUnitOfLocalCheater = UnitCombatDBHelper.ShouldDisplayAsCheater( unitController.EntityHandle, comps.networkSystemRo.LocalEntityHandle, comps.unitCombatDbRo );
				// A unit shown to the local player as a cheater has its cosmetic treated as
				// unequipped, so the effect is detached even if the change says attached.
				bool isCosmeticEquippedInInventoryDb = wsc.Attached && !isWorldUnitOfLocalCheater;
				
				if ( classTypeMatched && comps.assetLibrary.TryGetData<CosmeticData>( wsc.CosmeticDataId, out CosmeticData cosmeticData, true ) )
				{
					UpdateHandler_SetCosmeticFxIsAttached( isCosmeticEquippedInInventoryDb, unitController, cosmeticData, comps );
				}
			}
			
			return HandlerResult.Success;
		}

		private void HandleEventOnCosmeticCancel( EventOnCosmeticCancel ev, bool wasQueued, Components comps )
		{
			UpdateHandler_StopCosmeticEmoteFxOnLocalPlayer( ev.UnitEntHandle, ev.CosmeticDataId, comps );
		}

		private void HandleEventOnCosmeticPlayStateChanged( EventOnCosmeticPlayStateChanged ev, bool wasQueued, Components comps )
		{
			WorldStateChangeCosmeticPlaying wsc = ev.WorldStateChange;
			
			EntityHandle unitHandle = wsc.UnitEntityHandle;
			WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController( unitHandle );
			
			if ( unitController != null )
			{
				if ( comps.assetLibrary.TryGetData<CosmeticData>( wsc.CosmeticDataId, out CosmeticData cosmeticData, true ) )
				{
					// The weapon is shown or hidden using the anyActive value returned for the
					// unit's emote effects after this change.
					VfxRequest_SetCosmeticEmoteIsPlaying( wsc.Playing, true, unitController, cosmeticData, comps.vfxState, out bool anyActive );
					comps.vfxState.SetUnitWeaponVisible( VisualEffectsSystem.State.RequestContext.Animation, unitHandle, anyActive );
				}
			}
		}

		private void HandleEventGrantCosmeticVaultReward( EventGrantCosmeticVaultReward ev, bool wasQueued, Components comps )
		{
			WorldStateChangeGrantCosmeticVaultReward wsc = ev.WorldStateChange;
			EntityHandle playerHandle = wsc.PlayerUnitHandle;
			EntityHandle vaultInteractableHandle = wsc.InteractableHandle;
			
			WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController( playerHandle );
			// Spawns the reward-grant effect only when the player's controller exists; the vault
			// interactable controller is looked up and passed to it without a check here.
			if ( unitController != null &&
				comps.vfxState.TrySpawnFx<FxStatePlayerGrantedCosmetic>( FxAssetCategory.Common, FxAssetTag.PlayerGrantedCosmetic, FxDespawnMode.ManualRelease, PredictionId.Invalid,
				out FxHandle fxHandle, out FxStatePlayerGrantedCosmetic fxController ) )
			{
				WorldInteractableController interactableController = comps.entitiesSystem.GetWorldInteractableController( vaultInteractableHandle );
				
				fxController.BindEntityControllers( unitController, interactableController, fxHandle );
				// The reward guid is given to the effect after both controllers are bound and
				// before it plays.
				fxController.BindRewardGuidGranted( wsc.RewardGuid );
				fxController.Play();
			}
		}

		// NOTE For managing hiding cosmetics if they are not ready to be shown
		private void HandleEventOnPlayerRecordUpdated( EventOnPlayerRecordUpdated ev, bool wasQueued, Components comps )
		{
			WorldStateChangePlayerRecordUpdated wsc = ev.WorldStateChange;
			
			using ( VisualEffectsSystem.State.FxControllerEnumerator<FxStateCosmetic> iterator = comps.vfxState.GetActiveFxInstancesEnumerator<FxStateCosmetic>() )
			{
				// Only this player's cosmetic effects are visited. Effects whose update handlers
				// were turned off are turned back on once all their required conditions hold;
				// handlers that are already on are left alone.
				while ( iterator.MoveNext( wsc.PlayerUnitHandle ) )
				{
					if ( iterator.Current.DisableUpdateHandlers && iterator.Current.AreAllRequiredConditionsTrue( comps.worldClient.GetWorldEngineRo(), comps.worldClient.GetWorldStateRo(), comps.assetLibrary ) )
					{
						iterator.Current.DisableUpdateHandlers = false;
					}
				}
			}
		}

		/// <summary>
		/// Kill-then-reattach order matters: attaching first would leave effects from the previous
		/// class on the unit.
		/// </summary>
		private void UpdateHandler_ResetCosmeticFxForClassChange( Components comps, WorldUnitController unitController )
		{
			comps.vfxState.KillAllCosmeticFx( unitController );
			UpdateHandler_TryAttachCosmeticFxFromInventoryDb( unitController, comps );
		}
		
		private void UpdateHandler_TryAttachCosmeticFxFromInventoryDb( WorldUnitController unitController, Components comps )
		{
			// For now, AI Units aren't supported, and they don't need to be
			if ( unitController is WorldAIUnitController )
				return;
			
			// Units with no inventory record have no equipped cosmetics to read.
			if ( !comps.inventoryDbRo.GetHasEntity( unitController.EntityHandle ) )
				return;

			// Units shown to the local player as cheaters get no cosmetic effects at all.
			if ( UnitCombatDBHelper.ShouldDisplayAsCheater( unitController.EntityHandle, comps.networkSystemRo.LocalEntityHandle, comps.unitCombatDbRo ) )
				return;
			
			// The pooled list holds the attached cosmetic states and is returned to the pool when
			// the using block ends, so the enumeration must not escape it.
			using ( GenericPools.GetList( out List<CosmeticState> cosmeticStates ) )
			{
				foreach ( CosmeticState cosmeticState in CosmeticsHelper.GetAttachedCosmetics( cosmeticStates, unitController.EntityHandle, comps.inventoryDbRo, comps.characterClassDbRo, comps.assetLibrary ) )
				{
					if ( comps.assetLibrary.TryGetData<CosmeticData>( cosmeticState.GetCosmeticGuid(), out CosmeticData cosmeticData, true ) )
					{
						UpdateHandler_SetCosmeticFxIsAttached( true, unitController, cosmeticData, comps );
					}
				}
			}
		}
		
		// Attaching or removing cosmetics on the Player related to the cosmeticData
		private void UpdateHandler_SetCosmeticFxIsAttached( bool isEquipped,
			WorldUnitController unitController,
			CosmeticData cosmeticData,
			Components comps )
		{
			// Cosmetics in slots that are not VFX slots have no effect to attach or remove, so
			// they end here.
			if ( !CosmeticSlotTypeHelper.IsVfxSlot( cosmeticData.CosmeticSlotType ) )
				return;
			
			// Further work happens only when the attach or detach request reports success; a
			// detach has nothing more to do.
			if ( VfxRequest_SetCosmeticFxIsAttached( isEquipped, unitController, cosmeticData, comps.vfxState, out FxStateCosmetic fxState ) )
			{
				if ( isEquipped )
				{
					//NOTE in this scenario, Vfx is being re-attached after existing
					if ( fxState != null && !fxState.AreAllRequiredConditionsTrue( comps.worldClient.GetWorldEngineRo(), comps.worldClient.GetWorldStateRo(), comps.assetLibrary ) )
					{
						// A cosmetic whose conditions are not yet met stays attached but with
						// update handlers off; the player-record handler turns them back on later.
						fxState.DisableUpdateHandlers = true;
					}
					
					// After combat is done the cosmetics that are attached need to be checked to see if any of them are playing
					UpdateHandler_SetCosmeticEmoteFxIsPlayingFromInventoryDb( unitController, comps );
				}
			}
		}
		
		// These cosmetic NameTags are already initialized. We will reinitialize all emote cosmetic tags to read the playing tag
		private void UpdateHandler_SetCosmeticEmoteFxIsPlayingFromInventoryDb( WorldUnitController unitController, Components comps )
		{
			// Visits each active emote effect on the unit and re-marks as playing the one whose
			// guid equals the inventory's playing cosmetic id. An empty playing id marks none.
			using ( VisualEffectsSystem.State.FxControllerEnumerator<FxStateCosmeticEmote> iterator = comps.vfxState.GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>() )
			{
				while ( iterator.MoveNext( unitController ) )
				{
					CosmeticData cosmeticData = iterator.Current.CosmeticData;
					if ( cosmeticData != null && cosmeticData.CosmeticSlotType.IsEmoteSlot() )
					{
						if ( comps.inventoryDbRo.GetHasEntity( unitController.EntityHandle ) )
						{
							string playingCosmeticDataId = comps.inventoryDbRo.GetCosmeticDataIdPlaying( unitController.EntityHandle );
							if ( !String.IsNullOrEmpty( playingCosmeticDataId ) && playingCosmeticDataId == cosmeticData.Guid )
							{
								VfxRequest_SetCosmeticEmoteIsPlaying( true, false, unitController, cosmeticData, comps.vfxState, out bool anyActive );
								// Weapon visibility follows the anyActive result of each re-marked
								// emote.
								comps.vfxState.SetUnitWeaponVisible( VisualEffectsSystem.State.RequestContext.Animation, unitController.EntityHandle, anyActive );
							}
						}
					}
				}
			}
		}

		private void UpdateHandler_StopAllCosmeticEmoteFxOnLocalPlayer(EntityHandle unitHandle, Components comps )
		{
			// Only the local player's own emotes are stopped.
			if ( unitHandle != comps.networkSystemRo.LocalEntityHandleInWorld )
				return;

			using ( VisualEffectsSystem.State.FxControllerEnumerator<FxStateCosmeticEmote> iterator = comps.vfxState.GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>() )
			{
				while ( iterator.MoveNext( unitHandle ) )
				{
					if ( iterator.Current.IsPlaying )
					{
						// Each playing emote is stopped, and then the single-emote stop runs for
						// its guid, which updates weapon visibility and sends a stop command for
						// that cosmetic.
						iterator.Current.Stop();
						UpdateHandler_StopCosmeticEmoteFxOnLocalPlayer( unitHandle, iterator.Current.CosmeticDataGuid, comps );
					}
				}
			}
		}
		
		private void UpdateHandler_StopCosmeticEmoteFxOnLocalPlayer(EntityHandle unitHandle, string cosmeticDataGuid, Components comps )
		{
			// Acts only for the local player, since only it may buffer world commands for its own
			// unit.
			if ( unitHandle != comps.networkSystemRo.LocalEntityHandle )
				return;
			
			using ( VisualEffectsSystem.State.FxControllerEnumerator<FxStateCosmeticEmote> iterator = comps.vfxState.GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>() )
			{
				bool anyActiveCosmetics = false;
				// The scan only counts emotes still playing after the stop; the weapon is shown
				// only when none are left.
				while ( iterator.MoveNext( unitHandle ) )
				{
					if ( iterator.Current.IsPlaying )
					{
						anyActiveCosmetics = true;
					}
				}
				comps.vfxState.SetUnitWeaponVisible( VisualEffectsSystem.State.RequestContext.Animation, unitHandle, !anyActiveCosmetics );

				// A play-cosmetic command with both flags false is buffered for the given guid, so
				// the world state learns the emote has ended.
				WorldCommandPlayCosmetic cmd = new WorldCommandPlayCosmetic( unitHandle, cosmeticDataGuid, false, false );
				comps.worldClient.BufferWorldCommand( cmd );
			}
		}

		// Hide/show Kwills. This is done in an event since we are hiding cosmetics when we shouldn't be from Fx Pooling, and need to fix this when the online profile deserializes in
		private void UpdateHandler_HidePlayerKwill( bool isHidden, EntityHandle playerHandle, Components comps )
		{
			// Visits every cosmetic effect on the player and resizes only those in the Kwill slot.
			// Hiding scales them to 0.01 instead of deactivating them, so the object stays active
			// and is only shrunk; showing restores a scale of 1.
			using ( VisualEffectsSystem.State.FxControllerEnumerator<FxStateCosmetic> iterator = comps.vfxState.GetActiveFxInstancesEnumerator<FxStateCosmetic>() )
			{
				while ( iterator.MoveNext( playerHandle ) )
				{
					if ( iterator.Current.IsCosmeticSlotType( CosmeticSlotType.Kwill ) )
					{
						if ( isHidden )
						{
							GameObjectUtil.SetScale(iterator.Current.transform, .01f, .01f, .01f );
						}
						else
						{
							GameObjectUtil.SetScale(iterator.Current.transform, 1f, 1f, 1f );
						}
					}
				}
			}
		}
		
		#endregion Cosmetics
	}
}
