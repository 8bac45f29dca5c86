using System.Collections.Generic;
using LansaLix.Ares;
using UnityEngine;
using EVHandlerResult = LansaLix.EcsEventSystem.HandlerResult;
using GameObject  = UnityEngine.GameObject;

namespace LansaLix
{
    /// <summary>
    ///     Handles all vfx / fx data viewers'
    /// </summary>
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        // ------------------------------------------------------------
        // VFX SYSTEM COMPONENTS
        // ------------------------------------------------------------
        #region Systems

        // -------------------------------------------
        // HANDLERS - VFX-SPECIFIC STATE TASKS

        private void UpdateHandler_TriggerStageChangeOutro(Components comps)
        {
            // Trigger outro fx on the local player's voted portal
            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerInteractable> portalInteractables))
            {
                foreach (IDataViewerInteractable interactable in portalInteractables)
                {
                    if (interactable.InteractableControllerExtension is not InteractableControllerExtensionPortal portalExt)
                    {
                        continue;
                    }
                    if (interactable is not WorldInteractableController worldInteractableController)
                    {
                        continue;
                    }

                    // If this portal is the local player's voted target, we play the WaitForHost Portal FX.
                    // But, we only play this on the 1st available selected portal we find.
                    // multiple portals shouldn't be hooked up to the same variable so this should be okay...

                    bool isLocalPlayerVotingTarget = (interactable.EntityHandle == comps.vfxState.localPlayerVotingTargetEntity);
                    // Only the portal matching the local player's vote plays the outro. Every
                    // other portal in the list has its highlight turned off and its visuals forced
                    // closed.
                    if (isLocalPlayerVotingTarget)
                    {
                        // Play WaitForHost FX
                        WorldInteractableFxStateController ctrl = worldInteractableController.InteractableFxStateController;
                        if (ctrl != null)
                        {
                            bool spawned = comps.vfxState.TrySpawnFx(
                                FxAssetCategory.Temporary, ctrl.AssetGuidOutroFx,
                                FxDespawnMode.AutoRelease, PredictionId.Invalid,
                                out FxHandle playFxHandle, out FxOutroWorldPortal playOutroFx, true);
                            if (spawned)
                            {
                                // If this portal is decorated with a portal opening effects, grab it's
                                // final VFX position (so our Outro FX can play the ring contract towards the final position)
                                Vector3 portalOpenedFxPosition;
                                // The portal extension's opened position has to be stored before
                                // the bind calls below, because they read PortalOpenedFxPosition
                                // back from the extension. Without a decoration, whatever value
                                // the extension already holds is used.
                                if (UpdateHandler_TryGetPortalDecorationFxPosition(comps, out portalOpenedFxPosition))
                                {
                                    portalExt.SetPortalOpenedFxPosition(portalOpenedFxPosition);
                                }
                                
                                playOutroFx.BindEntityController(worldInteractableController, playFxHandle);
                                playOutroFx.BindTargetingParams(worldInteractableController.transform.position, portalExt.PortalOpenedFxPosition);
                                playOutroFx.SetFxPositionPortalOpened(portalExt.PortalOpenedFxPosition);
                                // The 9.5 second kill timer is below the 10.0 second stage outro
                                // timer started for objectives complete. That leaves the portal
                                // outro about 0.5 seconds to end by itself before the timeout
                                // despawns it.
                                playOutroFx.SetKillTimer(9.5f);  // failsafe

                                playOutroFx.Play();
                            }
                        }
                    }
                    else
                    {
                        // Disable Highlights and close the VfxOrb, only for other (not local player)
                        worldInteractableController.InteractableFxStateController?.SetHighlight(false);
                        worldInteractableController.SetVisualOverrideStateClosed(true);
                    }
                }
            }
        }

        // -------------------------------------------
        // HANDLERS - Game Events
        
        private void HandleEventOnStageObjectivesComplete(EcsEventSystem.EventOnStageObjectivesComplete ev, bool wasQueued, Components comps)
        {
            // -------------------------------------------
            // Outro - Start Timer & Request EndRun Wait

            VfxSystemMode_OnEndRunOutroBegin(comps);

            // This timer bounds both the end-run wait and the portal outro wait. Once it expires,
            // both stop waiting whatever effects are still playing.
            comps.vfxState.gameStateChangeOutroTimer.StartTimer(10.0f);
            // This holds the end of the run for this system. VfxSystem_ProcessEndRunOutro is what
            // releases the hold again.
            comps.scheduling.RequestEndRunWaitForSystem( SystemId.VisualEffects, true);
        }

        /// <summary>
        /// Releases the end-run hold once no live fx controller is in its outro state, or once the
        /// outro timer has expired. It returns without releasing while any valid entity is still in
        /// its outro, so it has to be called again on later updates.
        /// </summary>
        private void VfxSystem_ProcessEndRunOutro(Components comps)
        {
            bool isQuitTimerExpired = comps.vfxState.gameStateChangeOutroTimer.IsTimerExpired();
            // When the timer has expired the scan is skipped entirely, and the hold is released
            // even if outros are still active.
            if( !isQuitTimerExpired && comps.viewersDb.TryGetViewers( out IList<IDataViewerFxStateController> fxControllers ))
            {
                foreach( IDataViewerFxStateController fxController in fxControllers )
                {
                    if( fxController.IsNullOrDestroyed())
                    {
                        continue;
                    }

                    // Destroyed controllers and controllers with an invalid entity handle never
                    // hold the wait.
                    bool isValidEntity = fxController.EntityHandle.IsValid;
                    bool isActive = fxController.IsOutroStateActive;
                    if( isValidEntity && isActive )
                    {
                        // Keep waiting
                        return;
                    }
                }
            }

            comps.scheduling.RequestEndRunWaitForSystem( SystemId.VisualEffects, false);
        }

        /// <summary>
        /// Leaves both flags false while effects are still playing, which the caller takes as "keep
        /// waiting". A timeout sets both isTimedOut and isCompleted. Either way of finishing stops
        /// the timer and clears the voting target.
        /// </summary>
        private void UpdateHandler_ProcessPortalOutroCommon(Components comps, out bool isCompleted, out bool isTimedOut)
        {
            isCompleted = false;
            isTimedOut = false;

            // -------------------------------------------
            // Portal Spiral Outro Effects - Completion

            if (comps.vfxState.gameStateChangeOutroTimer.IsTimerExpired())
            {
                // Force end everything @ timeout (failsafes should handle)
                Log.Info(LogGroups.Gameflow, "[VfxSystem] Portal OutroFx - TIMED OUT waiting for completion, auto-terminating");

                using State.FxControllerEnumerator<FxOutroWorldPortal> portalEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxOutroWorldPortal>();
                // On timeout only the first active portal outro is despawned, but every active
                // player outro is despawned.
                if (portalEnumerator.MoveNext())
                {
                    portalEnumerator.Current.Despawn(true);
                }

                using State.FxControllerEnumerator<FxOutroUnitPlayer> outroPlayerEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxOutroUnitPlayer>();
                while (outroPlayerEnumerator.MoveNext())
                {
                    outroPlayerEnumerator.Current.Despawn(true);
                }

                isTimedOut = true;
            }
            else
            {
                // World Portal: Wait for portal temporary reset FX to complete

                using State.FxControllerEnumerator<FxOutroWorldPortal> portalEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxOutroWorldPortal>();
                // Only the first active portal outro is checked. While it is still playing,
                // nothing below runs on this update.
                if (portalEnumerator.MoveNext())
                {
                    if (portalEnumerator.Current.IsPlaying)
                    {
                        return;
                    }
                }

                // Unit Player: Wait for Director active FX to complete
                // ...This will Vanish and Cleanup FX governing the unit + associated particles

                using State.FxControllerEnumerator<FxOutroUnitPlayer> outroPlayerEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxOutroUnitPlayer>();
                // Players are checked in order, and the method returns at the first one whose
                // director is still playing. Players earlier in the order have already had Kill
                // called, so they can get Kill again on later updates until every director has
                // finished.
                while (outroPlayerEnumerator.MoveNext())
                {
                    if (outroPlayerEnumerator.Current.IsDirectorPlaying())
                    {
                        return;
                    }

                    // Force stop particles directly attached (e.g. status effects, aura, etc.)
                    // NOTE: OutroFx setup a VFX Asset override that should kill any lingering particles
                    // ... but we want to make sure we precisely reset their lifetime so they don't bleed outside of any Static FX LODs
                    outroPlayerEnumerator.Current.Kill(ParticleSystemStopBehavior.StopEmitting);
                }
            }
            
            // Reached from the timeout branch and once every outro has finished. Both paths reset
            // the same state.
            comps.vfxState.gameStateChangeOutroTimer.StopTimer();
            // Clearing the target means a later stage change does not reuse this stage's vote.
            comps.vfxState.localPlayerVotingTargetEntity = EntityHandle.InvalidEntity;
            isCompleted = true;
        }
        
        /// <summary>
        /// Returns the opened marker of the first portal decoration found. With no decorations it
        /// returns false and leaves the position at Vector3.zero.
        /// </summary>
        private bool UpdateHandler_TryGetPortalDecorationFxPosition(Components comps, out Vector3 portalOpenedPlacementPosition)
        {
            portalOpenedPlacementPosition = Vector3.zero;
            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerPortalDecoration> portalDecorations))
            {
                foreach (IDataViewerPortalDecoration portalDecoration in portalDecorations)
                {
                    portalOpenedPlacementPosition = portalDecoration.PortalOpenedPlacementMarker.position;
                    return true;
                }
            }

            return false;
        }

        // -------------------------------------------
        // HANDLERS - Entity: Units

        private void HandleEventOnUnitAdded(EcsEventSystem.EventOnUnitAdded ev, bool wasQueued, Components comps)
        {
            EntityHandle entityHandle = ev.WorldStateChange.EntityHandle;
            // Spawning of this unit's controller is held on behalf of VisualEffects while the FX
            // for its AI abilities load.
            comps.ctrlRequestSpawning.SetDelayEntityControllerSpawningForSystem(SystemId.VisualEffects, entityHandle, true);

            // Load FX for AI abilities, ensuring combat FX are ready before the first turn
            TryLoadFxAsyncAiAbilities(comps, entityHandle);
        }
        
        private void HandleEventOnUnitPreSpawningDone(EcsEventSystem.EventOnUnitPreSpawningDone ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitPreSpawningDone worldStateChangeData = ev.WorldStateChange;
            
            // Kill spawn puddle
            // NOTE: If spawn-in effects are later enabled (e.g. Puddle Spawn-In FX), then the WorldUnitController will need to call this
            //       after its spawn in effect has completed.  Otherwise, the puddle will be killed before the unit can spawn.
            if (comps.vfxState.TryGetSpawnedFxInstance(worldStateChangeData.UnitHandle, FxAssetCategory.Common, FxAssetTag.EnemySpawnPuddle, out FxStateController fxController))
            {
                // Assumption is that Units Only use the 3D Puddles
                fxController.Kill(ParticleSystemStopBehavior.StopEmitting);
            }
            
            // Enable Spawn-Ready (Since PreSpawning Done signals completion of any units' preparatory spawn-in effects)
            WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController(worldStateChangeData.UnitHandle);
            if (unitController != null)
            {
                WorldUnitFxStateController fxStateController = unitController.UnitFxStateController;
                if (fxStateController != null)
                {
                    // This undoes the CanSpawn = false set when the puddle started.
                    fxStateController.CanSpawn = true;
                }
            }
        }
        
        private void HandleEventOnUnitRespawned(EcsEventSystem.EventOnUnitRespawned ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitRespawned worldStateChangeData = ev.WorldStateChange;
            
            WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController(worldStateChangeData.UnitEntityHandle);
            if (unitController != null)
            {
                // Cancel lingering outro / attack effects
                comps.vfxState.ReleaseAllActiveFx<FxOutro>(worldStateChangeData.UnitEntityHandle, true);

                // Respawn fx
                WorldUnitFxStateController fxStateController = unitController.UnitFxStateController;
                if (fxStateController != null)
                {
                    fxStateController.Respawn();
                }
            }
        }

        private void HandleEventOnUnitDied(EcsEventSystem.EventOnUnitDied ev, bool wasQueued, Components comps)
        {
            WorldStateChangeUnitDeath worldStateChangeData = ev.WorldStateChange;
            EntityHandle unitEntityHandle = worldStateChangeData.UnitEntityHandle;
            
            // Shared Outro Start
            comps.vfxState.ReleaseAllActiveFx<FxStatusEffect>(unitEntityHandle, true);

            // Force Stop Any Cosmetic Emote Planning VFX on local player's killed unit
            // ...fx shouldn't be on units other than player
            if( unitEntityHandle == comps.networkSystemRo.LocalEntityHandleInWorld)
            {
                // The local player's emote fx are stopped before the controller check, so a
                // missing controller does not leave them running.
                UpdateHandler_StopAllCosmeticEmoteFxOnLocalPlayer( unitEntityHandle, comps);
            }

            WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(unitEntityHandle);
            if( worldUnitController == null)
            {
                return;
            }
            
            if (worldUnitController is IDataViewerUnitPlayer)
            {
                // Players get the player outro with true here. The removal and destruction paths
                // pass false.
                UpdateHandler_TriggerPlayerOutroFxState(worldUnitController, PredictionId.Invalid, 0.0f, comps, true);
            }
            else
            {
                // Disable Highlights / Outro Entity FX
                UpdateHandler_TriggerEntityOutroFxState(unitEntityHandle, PredictionId.Invalid, comps, FxState.INVALID, !worldStateChangeData.SkipDeathEffects);
            }
        }
        
        private void HandleEventOnUnitRemoved(EcsEventSystem.EventOnUnitRemoved ev, bool wasQueued, Components comps)
        {
            EntityHandle unitEntityHandle = ev.WorldStateChange.EntityHandle;
            // Ability casts and status effects are released before the controller lookup, so a
            // removed unit without a controller still loses them.
            comps.vfxState.ReleaseAllActiveFx<FxAbilityCast>(unitEntityHandle, true);
            comps.vfxState.ReleaseAllActiveFx<FxStatusEffect>(unitEntityHandle, true);
            
            WorldUnitController worldUnitController = comps.entitiesSystem.GetWorldUnitController(unitEntityHandle);
            if( worldUnitController == null)
            {
                return;
            }

            // Non-player units get no outro here. Their outro comes from the death or destruction
            // handlers.
            if( worldUnitController is IDataViewerUnitPlayer)
            {
                // OUTRO PLAYER
                UpdateHandler_TriggerPlayerOutroFxState(worldUnitController, PredictionId.Invalid, 0.0f, comps, false);
            }
        }

        // -------------------------------------------
        // HANDLERS - Entity: Pickups
        
        private void HandleEventOnPickupAdded(EcsEventSystem.EventOnPickupAdded ev, bool wasQueued, Components comps)
        {
            EntityHandle pickupEntityHandle = ev.WorldStateChange.EntityHandle;
            comps.ctrlRequestSpawning.SetDelayEntityControllerSpawningForSystem( SystemId.VisualEffects, pickupEntityHandle, true);
        }

        private void HandleEventOnPickupRemoved(EcsEventSystem.EventOnPickupRemoved ev, bool wasQueued, Components comps)
        {
            EntityHandle pickupEntityHandle = ev.WorldStateChange.PickupHandle;
            PredictionFlowType predictionType = ev.PredictionFlowType;

            // There is no default branch, so flow types not listed here do nothing.
            switch (predictionType)
            {
                case PredictionFlowType.RealNotPredicted:
                case PredictionFlowType.Prediction:
                case PredictionFlowType.RealAfterMisprediction:
                {
                    // Remove pickup - Trigger Outro FX unless we dynamically know we were removed via pickup
                    // NOTE: This will incorrectly run if a route node pickup well has completed and is being destroyed,
                    //       but we need to update our handling for the 1st real enemy 1st combat when the pickup well is reused
                    FxState outroState = FxState.Outro;
                    // If the viewer is missing or destroyed, the plain Outro state is used because
                    // WasPickedUp cannot be read.
                    if( comps.viewersDb.TryGetViewer( pickupEntityHandle, out IDataViewerPickup pickupWorldController ) && !pickupWorldController.IsNullOrDestroyed())
                    {
                        outroState = pickupWorldController.WasPickedUp
                            ? FxState.PickedUp
                            : FxState.Outro;
                    }

                    UpdateHandler_TriggerEntityOutroFxState(pickupEntityHandle, ev.PredictionId, comps, outroState);
                    break;
                }

                // In these flows, fx tagged with this prediction id are rolled back instead of
                // starting another outro.
                case PredictionFlowType.Misprediction:
                case PredictionFlowType.RealAfterPrediction:
                {
                    UpdateHandler_RollbackEntityFxWithPredictionId(pickupEntityHandle, ev.PredictionId, comps);
                    break;
                }
            }
        }
        
        private void HandleEventOnPickUpLootCompleted(EcsEventSystem.EventOnPickUpLootCompleted ev, bool wasQueued, Components comps)
        {
            EntityHandle entityHandle = ev.WorldStateChange.LootEntHandle;

            switch (ev.PredictionFlowType)
            {
                case PredictionFlowType.RealNotPredicted:
                case PredictionFlowType.Prediction:
                case PredictionFlowType.RealAfterMisprediction:
                {
                    // FxState.INVALID is passed here, the same value the non-player death path uses
                    // for its outro state.
                    UpdateHandler_TriggerEntityOutroFxState(entityHandle, ev.PredictionId, comps, FxState.INVALID);
                    break;
                }

                case PredictionFlowType.Misprediction:
                case PredictionFlowType.RealAfterPrediction:
                {
                    UpdateHandler_RollbackEntityFxWithPredictionId(entityHandle, ev.PredictionId, comps);
                    break;
                }
            }
        }
        
        private void HandleEventOnPickupActivated(EcsEventSystem.EventOnPickupActivated ev, bool wasQueued, Components comps)
        {
            WorldStateChangePickupActivated data = ev.WorldStateChange;
            
            // Activated is only triggered on pickups that define it. It is exclusive, so it
            // replaces whichever state was active before.
            if( comps.viewersDb.TryGetViewer( data.PickupHandle, out IDataViewerFxStateController pickupViewer) && pickupViewer.HasFxState( FxState.Activated))
            {
                pickupViewer.ActivateFxState(FxState.Activated, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
            }
        }
        
        private void HandleEventOnLootRemoved(EcsEventSystem.EventOnLootRemoved ev, bool wasQueued, Components comps)
        {
            // Loot removal has no prediction handling, so the outro always uses
            // PredictionId.Invalid.
            UpdateHandler_TriggerEntityOutroFxState(ev.WorldStateChange.LootHandle, PredictionId.Invalid, comps);
        }

        // -------------------------------------------
        // HANDLERS - Entity: Totems
        
        private void HandleEventOnTotemAdded(EcsEventSystem.EventOnTotemAdded ev, bool wasQueued, Components comps)
        {
            WorldStateChangeTotemAdded worldStateChangeData = ev.WorldStateChange;
            comps.ctrlRequestSpawning.SetDelayEntityControllerSpawningForSystem( SystemId.VisualEffects, worldStateChangeData.TotemHandle, true);
        }

        private void HandleEventOnTotemRemoved(EcsEventSystem.EventOnTotemRemoved ev, bool wasQueued, Components comps)
        {
            EntityHandle totemHandle = ev.WorldStateChange.TotemHandle;
            UpdateHandler_TriggerEntityOutroFxState(totemHandle, PredictionId.Invalid, comps);
            
            // Legacy Totem I shared aura's owners.
            // ...may be used for all totems ability aura's in the future
            using (State.FxControllerEnumerator<FxTotemAura> fxAuraEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxTotemAura>())
            {
                // This overload takes the totem handle and visits auras matched to that totem. The
                // auras stop emitting, so their live particles finish naturally.
                while (fxAuraEnumerator.MoveNext(totemHandle))
                {
                    fxAuraEnumerator.Current.Kill(ParticleSystemStopBehavior.StopEmitting);
                }
                
                using State.FxControllerEnumerator<FxAbilityCoordinatorClairvoyant> fxClairvoyantEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxAbilityCoordinatorClairvoyant>();
                // Only the first active Clairvoyant coordinator is told to drop this totem.
                if (fxClairvoyantEnumerator.MoveNext())
                {
                    fxClairvoyantEnumerator.Current.ClearTrackedTotemController(totemHandle);
                }
            }
        }

        private void SetTotemVisuals(EntityHandle creatorEntity, WorldTotemController totemController, Ares.SharedSOs.CosmeticData cosmeticData, Components comps)
        {
            if (comps.clientAssetDb.TryInstantiate(creatorEntity, cosmeticData.GetAssetUnequippedIdentifier(), out GameObject go))
            {
                totemController.AttachVisuals(go);
            }
        }

        // -------------------------------------------
        // HANDLERS - Entity: Any
        // ...Mixed Pickup, Unit, Totem (ask yourself what else you might expect here...)

        private EVHandlerResult HandleEventControllerFullyInitialized(EcsEventSystem.EventControllerFullyInitialized ev, bool wasQueued, Components comps)
        {
            // Before the system has initialized, the event is queued and handled again later
            // rather than dropped.
            if( !comps.vfxState.IsVfxSystemInitialized())
            {
                return EVHandlerResult.QueueEvent;
            }
            
            // -------------------------------------------
            // Play Intro FX

            EntityHandle entityHandle = ev.GetEntityHandle();
            if (comps.viewersDb.TryGetViewer(entityHandle, out IDataViewerFxStateController viewerFxController))
            {
                if (viewerFxController.IsNullOrDestroyed())
                {
                    // Try again later once prefab spawns
                    Log.Info(LogGroups.GameData, $"[VfxSystem] EventControllerFullyInitialized - Controller tests Null or Destroyed, deferring Init until prefab is ready: {entityHandle}");
                    // Returning Success consumes the event. Intro setup for this controller then
                    // depends on a later event arriving once the prefab exists.
                    return EVHandlerResult.Success;
                }
                
                // Dead or removed entities get CanSpawn = false and never reach the intro setup
                // below.
                if( EntityDBHelpers.IsDeadOrRemoved(comps.worldClient.GetWorldStateRo(), entityHandle))
                {
                    // If entity is dead or removed, disable spawning
                    // ...this is legacy code - not sure we can hit this condition since we process the queue in strict order across both EntSpawn & VFX
                    // ...the player controllers are currently marked as active on initial display, which may have overridden this dead unit setting and spawned the unit
                    //    (...which would then require us to kill the puddle on the unit)
                    viewerFxController.CanSpawn = false;
                    Log.Info(LogGroups.Gameflow, $"[VfxSystem] EventControllerFullyInitialized - Disable Spawning for Dead or Removed Entity: {viewerFxController.EntityHandle} {viewerFxController.DebugName}");
                    return EVHandlerResult.Success;
                }
                
                // Intro setup runs only for a live controller whose entity is neither dead nor
                // removed.
                UpdateHandler_InitializeAndTriggerEntityIntroFxState(viewerFxController, comps);
                
                // -------------------------------------------
                // Refresh UI State

                // Moved from WorldUnitController - don't think we need this, but maybe for summons after minion is replaced, etc.
                if (comps.entitiesSystem.WorldUnitControllers.TryGetValue(entityHandle, out WorldUnitController unitController))
                {
                    // Turn off any lingering intent UI
                    unitController.ResetAIIntentUIActive();
                }
            }
            else
            {
                // GetHasEntity is checked first because the entity may already be gone from the
                // db. In that case the type falls back to None.
                EntityType entityType = comps.entityDbRo.GetHasEntity(entityHandle) ? comps.entityDbRo.GetEntityType(entityHandle) : EntityType.None;
                // Only these types are expected to have an fx viewer. Other types are skipped
                // without a warning.
                if (entityType == EntityType.Unit ||
                    entityType == EntityType.Interactable ||
                    entityType == EntityType.CombatZone   ||
                    entityType == EntityType.Pickup)
                {
                    Log.Warning(LogGroups.GameData, $"[VfxSystem] EventControllerFullyInitialized - Unable to retrieve IDataViewerFxStateController from ViewersDB: {entityHandle} (type: {entityType})");
                }
            }

            return EVHandlerResult.Success;
        }
        
        /// <summary>
        /// Runs VfxSystemInitController first and only then starts the intro for the entity's type.
        /// Types without a case here are initialized but get no intro.
        /// </summary>
        private void UpdateHandler_InitializeAndTriggerEntityIntroFxState(IDataViewerFxStateController viewerFxController, Components comps)
        {
            // Setup HoverHighlaters, WorldVFXIcons, etc.
            viewerFxController.VfxSystemInitController(comps.GetVisualEffectsStateRequest(), comps);
            
            // Trigger intro for unit, pickup, totem, etc.
            EntityHandle entityHandle = viewerFxController.EntityHandle;
            // Missing entities map to None, which matches no case, so nothing beyond the init call
            // above runs.
            EntityType entityType = comps.entityDbRo.GetHasEntity(entityHandle) ? comps.entityDbRo.GetEntityType(entityHandle) : EntityType.None;
            switch (entityType)
            {
                case EntityType.Unit:
                {
                    WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController(entityHandle);
                    if (unitController != null)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] InitAndTriggerEntityIntro-Unit: {entityHandle} {unitController.DebugName}");
                        
                        // Prepare Spawning Immediately
                        // For Test Arena, gladiators, we may leave it up to a test side (and effect may be fake)
                        if( comps.unitCombatDbRo.GetHasEntity( entityHandle) &&
                            comps.unitCombatDbRo.IsPreSpawned( entityHandle) &&
                            (comps.unitCombatDbRo.GetIsInitialWave( entityHandle) || UpdateHandler_UnitPreSpawningBegin( unitController, comps)))
                        {
                            // ... for Initial Wave, we need EntitySystem to get controller, pool it, and wait for preSpawn to complete
                        }
                        else
                        {
                            UpdateHandler_TriggerUnitIntroFxState(unitController, comps);
                        }
                    }
                    break;
                }
                    
                case EntityType.Interactable:
                {
                    WorldInteractableController worldController = comps.entitiesSystem.GetWorldInteractableController(entityHandle);
                    if (worldController != null)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] InitAndTriggerEntityIntro-Interactable: {entityHandle} {viewerFxController.DebugName}");
                        UpdateHandler_TriggerInteractableIntroFxState(worldController, comps);
                    }
                    break;
                }
                
                case EntityType.Pickup:
                {
                    WorldPickupController worldController = comps.entitiesSystem.GetWorldPickupController(entityHandle);
                    if (worldController != null)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] InitAndTriggerEntityIntro-Pickup: {entityHandle} {viewerFxController.DebugName}");
                        UpdateHandler_TriggerPickupIntroFxState(worldController, comps);
                    }
                    break;
                }

                case EntityType.Loot:
                {
                    WorldLootController worldController = comps.entitiesSystem.GetWorldLootController(entityHandle);
                    if (worldController != null)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] InitAndTriggerEntityIntro-Loot: {entityHandle} {viewerFxController.DebugName}");

                        WorldLootFxStateController worldLootFxStateController = worldController.LootFxStateController;
                        if( worldLootFxStateController != null)
                        {
                            // The loot is spawned before any intro fx is attached.
                            worldLootFxStateController.Spawn();

                            // A custom intro takes priority. The default loot intro is only tried
                            // when no custom one was attached.
                            if (!UpdateHandler_TryAttachCustomIntroFx(worldLootFxStateController, comps))
                            {
                                UpdateHandler_TryAttachDefaultLootIntroFx(worldController, comps);
                            }   
                        }
                    }
                    break;
                }
                
                case EntityType.Totem:
                {
                    WorldTotemController worldController = comps.entitiesSystem.GetWorldTotemController(entityHandle);
                    if (worldController != null)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] InitAndTriggerEntityIntro-Totem: {entityHandle} {viewerFxController.DebugName}");
                        UpdateHandler_TriggerTotemIntroFxState(worldController, comps);
                    }
                    break;
                }
                
                case EntityType.CombatZone:
                {
                    Log.Info(LogGroups.Gameflow, $"[VfxSystem] InitAndTriggerEntityIntro-CombatZone: {entityHandle} {viewerFxController.DebugName}");
                    // Every combat zone is spawned, but active combat is only switched on for the
                    // zone that holds the local player's unit.
                    viewerFxController.Spawn();
                    
                    // Combat Intro Start - Combat Zone Intro Trigger
                    if (comps.unitCombatDbRo.GetHasEntity(comps.networkSystemRo.LocalEntityHandleInWorld) &&
                        comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.networkSystemRo.LocalEntityHandleInWorld) == entityHandle)
                    {
                        if (comps.viewersDb.TryGetViewer(entityHandle, out IDataViewerCombatZone combatZoneViewer))
                        {
                            combatZoneViewer.SetCombatZoneActiveCombat(true);
                        }
                    }
                    break;
                }
                
                case EntityType.Decoration:
                {
                    WorldDecorationController worldController = comps.entitiesSystem.GetWorldDecorationController(entityHandle);
                    if (worldController != null)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] InitAndTriggerEntityIntro-Deco: {entityHandle} {viewerFxController.DebugName}");

                        // Cinematic Decoration Setup
                        if (worldController.DecorationControllerExtension is IDataViewerCinematicDecoration cinematicDecoDataViewer)
                        {
                            // Only VillainBattle cinematics register the cinematic controller and
                            // touch the music.
                            if (cinematicDecoDataViewer.CinematicType == FxCinematicType.Villain)
                            {
                                // Set Controller
                                comps.vfxState.RegisterVillainCinematicController( cinematicDecoDataViewer);

                                // Cancel Combat Music
                                // ...NOTE: We're pre-empting the Cinematic Intro Outro FX Setup since we need to trigger this before it's Init is done.
                                //          Our existing FX structure API doesn't allow us to send commands to the FxController or EntityController and manage predictionId through the respective Intro / Outro lifetimes.
                                //          Ideally, we would send a Audio Volume Change request just like the legacy system that bumpted up victory music
                                //          (...and vacated combat music loop which we don't replay on victory)
                                if (cinematicDecoDataViewer.HasCinematic(FxState.CinematicIntro))
                                {
                                    // Combat music auto start stays disabled until this decoration
                                    // is queued for destruction, where it is turned back on.
                                    comps.audioRequest.SetCombatMusicAutoStartEnabled(false);
                                }
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// The entity is checked as a unit, then a totem, then a pickup, then a combat zone, then a
        /// cinematic decoration. Only the first match is handled.
        /// </summary>
        private void HandleEventControllerQueuedForDestruction(EcsEventSystem.EventControllerQueuedForDestruction ev, bool wasQueued, Components comps)
        {
            EntityHandle entityHandle = ev.EntityHandle;
            
            WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController(entityHandle);
            if (unitController != null)
            {
                if (unitController is IDataViewerUnitPlayer)
                {
                    UpdateHandler_TriggerPlayerOutroFxState(unitController, PredictionId.Invalid, 0.0f, comps, false);
                }
                else
                {
                    UpdateHandler_TriggerEntityOutroFxState(entityHandle, PredictionId.Invalid, comps);
                }
            }
            else if (comps.entitiesSystem.GetWorldTotemController(entityHandle) != null)
            {
                UpdateHandler_TriggerEntityOutroFxState(entityHandle, PredictionId.Invalid, comps);
            }
            else if (comps.entitiesSystem.GetWorldPickupController(entityHandle) != null)
            {
                UpdateHandler_TriggerEntityOutroFxState(entityHandle, PredictionId.Invalid, comps);
            }
            else if (comps.entitiesSystem.GetCombatZoneController(entityHandle) != null)
            {
                UpdateHandler_TriggerEntityOutroFxState(entityHandle, PredictionId.Invalid, comps);
            }
            else if( comps.viewersDb.TryGetViewer( entityHandle, out IDataViewerCinematicDecoration cinematicDecoViewer))
            {
                // Villain Cinematic Decoration
                // ...Restore Combat Music
                // NOTE:    Functionality moved from Combat Music Browser, which relied on a CinematicController->Finish relationship that needed rewriting.
                //          Specifically, we needed the VisualEffectsSystem to handle manual restoration of Combat Music once the Decoration was removed.
                comps.audioRequest.SetCombatMusicAutoStartEnabled(true);
                // Music is restored and the registered villain controller is cleared together. Any
                // cinematic decoration viewer reaching this branch does both, whatever its
                // cinematic type.
                comps.vfxState.ClearRegisteredVillainCinematicController();
            }
        }
        
        private void HandleEventOnCombatZoneHidden(EcsEventSystem.EventOnCombatZoneHidden ev, bool wasQueued, Components comps)
        {
            EntityHandle combatZoneHandle = ev.WorldStateChange.CombatZoneEntityHandle;
            
            // The outro only runs while the zone controller still exists. The targeting outros
            // below run either way.
            if (comps.entitiesSystem.GetCombatZoneController(combatZoneHandle) != null)
            {
                UpdateHandler_TriggerEntityOutroFxState(combatZoneHandle, PredictionId.Invalid, comps);
            }

            // Cancel enemy targeting bar pings while in shop or getting loot
            using (State.FxControllerEnumerator<FxTargetingControllerEnemy> fxTargetingCtrlEnumerator = comps.vfxState.GetActiveFxInstancesEnumerator<FxTargetingControllerEnemy>())
            {
                while (fxTargetingCtrlEnumerator.MoveNext())
                {
                    // Each targeting fx keeps its own prediction id, so the outro stays tied to
                    // the prediction that created it.
                    fxTargetingCtrlEnumerator.Current.ActivateFxState(FxState.Outro, fxTargetingCtrlEnumerator.Current.PredictionId, FxStateOption.ExclusiveActivation );
                }
            }
        }

        /// <summary>
        /// Releases every player outro, then respawns each live player with its visuals hidden.
        /// Destroyed viewers and viewers without an fx state controller are skipped.
        /// </summary>
        private void UpdateHandler_RespawnAllPlayers(Components comps)
        {
            // Cancel any lingering player outro effects
            comps.vfxState.ReleaseAllActiveFx<FxOutroUnitPlayer>(true);

            if (comps.viewersDb.TryGetViewers(out IList<IDataViewerUnitPlayer> playerViewers))
            {
                foreach (IDataViewerUnitPlayer playerViewer in playerViewers)
                {
                    if (playerViewer.IsNullOrDestroyed())
                    {
                        continue;
                    }

                    WorldUnitFxStateController fxStateController = playerViewer.UnitFxStateController;
                    if (fxStateController != null)
                    {
                        Log.Info(LogGroups.Gameflow, $"[VfxSystem] PlayerUnit OutroFX - Respawning player: {fxStateController.EntityHandle} [{playerViewer.DebugNetworkType}]");
                        fxStateController.Respawn();
                        // Visibility is turned off after Respawn, so the respawn does not leave
                        // the player shown.
                        fxStateController.SetVisible(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the puddle fx spawned. CanSpawn is set to false before the spawn
        /// attempt, whatever its outcome.
        /// </summary>
        private bool UpdateHandler_UnitPreSpawningBegin(WorldUnitController unitController, Components comps)
        {
            // Hold the unit back until its spawn puddle is done
            WorldUnitFxStateController fxStateController = unitController.UnitFxStateController;
            if (fxStateController != null)
            {
                fxStateController.CanSpawn = false;
            }

            bool spawned = comps.vfxState.TrySpawnFx(
                FxAssetCategory.Common, FxAssetTag.EnemySpawnPuddle,
                FxDespawnMode.InvalidEntityRelease, PredictionId.Invalid,
                out FxHandle puddleFxHandle, out FxController puddleFx, true);
            if (spawned)
            {
                // Binding the unit handle is what lets the pre-spawning-done handler find this
                // puddle and kill it.
                puddleFx.BoundViewerEntityHandle = unitController.EntityHandle;
                puddleFx.SetFxPosition(unitController.transform.position);
                // The puddle gets a random yaw between 0 and 360 degrees around the vertical axis.
                // Pitch and roll stay at zero.
                puddleFx.SetFxRotation(Quaternion.Euler(0.0f, Random.Range(0.0f, 360.0f), 0.0f));
                puddleFx.Play();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks for a unit, then an interactable, then a pickup, and runs only the first intro
        /// found. Other entity types get no intro from this method.
        /// </summary>
        private void UpdateHandler_TriggerEntityIntroFxState(IDataViewerFxStateController viewer, Components comps)
        {
            WorldUnitController unitController = comps.entitiesSystem.GetWorldUnitController(viewer.EntityHandle);
            if (unitController != null)
            {
                UpdateHandler_TriggerUnitIntroFxState(unitController, comps);
                return;
            }

            WorldInteractableController interactableController = comps.entitiesSystem.GetWorldInteractableController(viewer.EntityHandle);
            if (interactableController != null)
            {
                UpdateHandler_TriggerInteractableIntroFxState(interactableController, comps);
                return;
            }

            WorldPickupController pickupController = comps.entitiesSystem.GetWorldPickupController(viewer.EntityHandle);
            if (pickupController != null)
            {
                UpdateHandler_TriggerPickupIntroFxState(pickupController, comps);
            }
        }

        #endregion 
    }
}    
