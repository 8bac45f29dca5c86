/*
 * Controls the visual effects of a world pickup. It changes the pickup's size state each enemy
 * turn from its PickupData, and keeps a separate range-indicator effect that shows whether the
 * local entity is within pickup range. Init loads PickupData and registers a per-update range
 * check, Spawn creates the indicator and Despawn releases it. Activating Outro or PickedUp stops
 * the indicator's particles before the base state change.
 */
using UnityEngine;

namespace LansaLix.Ares
{
	[AddComponentMenu("World Pickup FxState Controller")]
	public sealed class WorldPickupFxStateController
	:	WorldEntityFxStateController
	{
		[SerializeField]
		[Space]
		private ArtemisAssetReferenceT<FxStateController> assetTargetInRangeFx = null;

		private WorldPickupController pickupController;
		/// <summary>
		/// Looked up by the entity's GUID on VFX init; while it is null no per-turn size state is
		/// applied.
		/// </summary>
		private SharedSOs.PickupData pickUpData;
		
		/// <summary>
		/// Handle and instance of the range indicator, set by TryGetRangeFxInstance and cleared by
		/// ReleaseRangeFxInstance.
		/// </summary>
		private FxHandle handleInRangeFx;
		private FxStateController instanceInRangeFx;

		public string AssetTargetInRangeFx => assetTargetInRangeFx?.AssetGUID ?? string.Empty;

		public WorldPickupController PickupController	
		{
			get => pickupController;
			set
			{
				IEntityController = value;
				pickupController = value;
			}
		}

		public override void Spawn()
		{
			if(!IsSpawned)
			{
				OnSpawnInternal();
				AnimationService.SampleService(0.2f);
				// The indicator is only created on a fresh spawn, so repeated Spawn calls do not
				// stack instances.
				TryGetRangeFxInstance();
			}
		}

		public override void Despawn()
		{
			if(IsSpawned)
			{
				// The indicator is released before the base despawn so it does not outlive the
				// pickup.
				ReleaseRangeFxInstance();
				OnDespawnInternal();
			}
		}

		public override void OnEntityControllerFullyInitialized()
		{
			if(PickupController != null)
			{
				OnEntityControllerFullyInitializedInternal();
			}
		}
		
		public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
		{
			OnVfxSystemInitInternal(fxRequest, comps);
			string id;
			if(comps != null)
			{
				// PickupData is only loaded when comps is given; with the default null comps the
				// field keeps its previous value.
				if(comps.scriptableObjectDbRo.TryGetGuid(EntityHandle, out id))
				{
					comps.assetLibrary.TryGetData<SharedSOs.PickupData>(id, out pickUpData);
				}
			}

			// Registered on every init; the callback itself returns early when no indicator
			// exists.
			RegisterVfxSystemUpdateCallback(VfxSystemUpdateCallback_CheckTargetInRange);
		}

		public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
		{
			OnVfxSystemUpdateControllerInternal(comps, deltaTime);
		}

		/// <summary>
		/// Runs each VFX update. It exits early when there is no indicator, the indicator is in its
		/// outro, or the pickup is Activated, and it hides the indicator while the pickup is
		/// unspawned or invisible. Otherwise it switches the indicator between TargetInRange and
		/// TargetOutOfRange, but only while the predicted board still holds the pickup and
		/// PickupHelper lets the local entity activate it; else the last range state stays.
		/// </summary>
		private void VfxSystemUpdateCallback_CheckTargetInRange(VisualEffectsSystem.Components comps)
		{
			if(instanceInRangeFx == null) 
			{ 
				return; 
			}
			if(instanceInRangeFx.IsOutroStateActive) 
			{ 
				return; 
			}

			if(IsFxStateActive(FxState.Activated))
			{
				return;
			}

			if(!IsSpawned || !IsVisible) 
			{ 
				instanceInRangeFx.SetVisible(false); 
				return; 
			}

			if(!instanceInRangeFx.IsVisible)
			{
				instanceInRangeFx.SetVisible(true);
			}

			EntityHandle localEntityHandle = comps.networkSystemRo.LocalEntityHandleInWorld;
			EntityHandle pickupEntityHandle = EntityHandle;
			if(!comps.worldBoardDbRoPredicted.GetHasEntity(pickupEntityHandle))
			{
				return;
			}

			PickupDB.IReadonly pickupDbRo = comps.pickupDbRoPredicted;
			UnitCombatDB.IReadonly unitCombatDbRo = comps.unitCombatDbRoPredicted;
			CombatZoneDB.IReadonly combatZoneDbRo = comps.combatZoneDbRoPredicted;
			if(!PickupHelper.CanActivatePickup(localEntityHandle, pickupEntityHandle, pickupDbRo, unitCombatDbRo, combatZoneDbRo))
			{
				return;
			}

			if(WorldEngineHelper.AreEntitiesWithinPickupRange(localEntityHandle, pickupEntityHandle, true, comps.worldStateRo, comps.assetLibrary, out _))
			{
				instanceInRangeFx.ActivateFxState(FxState.TargetInRange, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
			}
			else
			{
				instanceInRangeFx.ActivateFxState(FxState.TargetOutOfRange, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
			}
		}

		/// <summary>
		/// At the start of each enemy turn the size state is refreshed; if PickupData has no usable
		/// entry but exactly one turn remains, a persistent, non-exclusive Dying state is activated
		/// instead.
		/// </summary>
		public override void NotifyTurnPhaseAdvanced(TurnPhase newTurnPhase, VisualEffectsSystem.Components comps)
		{
			if(newTurnPhase != TurnPhase.StartEnemyTurn)
			{
				return;
			}
			int turnCountUntilRemoved;
			if(!TryActivateCurrentVisualState(comps, out turnCountUntilRemoved))
			{
				// Pickup is dying next turn
				if(turnCountUntilRemoved == 1)
				{
					ActivateFxState(FxState.Dying, PredictionId.Invalid, FxStateOption.PersistentActivation);
				}
			}
		}

		/// <summary>
		/// Indexes StatesPerTurn by the remaining turn count, so a count of 2 in a five-entry list
		/// selects entry 2. Returns false, reporting -1 when comps is missing or the entity is
		/// unknown, and also when no count is available, no PickupData is loaded or the count is
		/// past the list end. Outro and Spawn entries return true without activating anything.
		/// </summary>
		private bool TryActivateCurrentVisualState(VisualEffectsSystem.Components comps, out int turnCountUntilRemoved)
		{
			if(comps == null
			|| !comps.pickupDbRo.GetHasEntity(EntityHandle))
			{
				turnCountUntilRemoved = -1;
				return false;
			}
			if
			(
				comps.pickupDbRo.TryGetTurnCountUntilRemoved(EntityHandle, out turnCountUntilRemoved)
				&& pickUpData != null
				&& pickUpData.StatesPerTurn.Count > turnCountUntilRemoved
			)
			{
				switch(pickUpData.StatesPerTurn[turnCountUntilRemoved])
				{
					case SharedSOs.PickupData.VisualState.Dying:
						ActivateFxState(FxState.Dying, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
						break;
					case SharedSOs.PickupData.VisualState.Small:
						ActivateFxState(FxState.Small, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
						break;
					case SharedSOs.PickupData.VisualState.Medium:
						ActivateFxState(FxState.Medium, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
						break;
					case SharedSOs.PickupData.VisualState.Large:
						ActivateFxState(FxState.Large, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
						break;
					case SharedSOs.PickupData.VisualState.ExtraLarge:
						ActivateFxState(FxState.ExtraLarge, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
						break;
					case SharedSOs.PickupData.VisualState.Outro:
						break;
					case SharedSOs.PickupData.VisualState.Spawn:
						break;
				}
				return true;
			}
			return false;
		}

		private void TryGetRangeFxInstance()
		{	
			if(vfxRequest == null)
			{
				return;
			}
			
			// Nothing is spawned when the serialized GUID does not form a valid handle.
			var guidHandle = new Guid128Handle(AssetTargetInRangeFx);
			if(guidHandle.IsValid)
			{
				if(vfxRequest.TrySpawnFx<FxStateController>
				(
					FxAssetCategory.Temporary, 
					guidHandle, 
					FxDespawnMode.ManualRelease, 
					PredictionId.Invalid, 
					out handleInRangeFx, 
					out instanceInRangeFx
				))
				{
					// Requested with ManualRelease and despawned in ReleaseRangeFxInstance;
					// binding links the instance back to this controller.
					instanceInRangeFx.BindEntityFxStateController(this, handleInRangeFx);
				}
			}
		}

		private void ReleaseRangeFxInstance()
		{
			if(instanceInRangeFx != null)
			{
				instanceInRangeFx.Despawn(true);
				instanceInRangeFx = null;
			}

			// The handle is invalidated even when no instance existed.
			handleInRangeFx.Invalidate();	
		}

		// override to make in range go away when picked up
		public override bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
		{
			if(fxState == FxState.Outro ||fxState == FxState.PickedUp)
			{
				// The indicator reference is kept after Kill; it is only despawned and cleared on
				// Despawn.
				if(instanceInRangeFx != null)
				{
					instanceInRangeFx.Kill(ParticleSystemStopBehavior.StopEmitting);
				}
			}
			return base.ActivateFxState(fxState, predictionId, options);
		}
	}
}
