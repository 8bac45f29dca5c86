/*
 * Turns simulation events and per-frame updates into visual effects: status-effect fx follow stack
 * changes, ability cast fx are spawned ahead of a play event and started when the unit plays the
 * ability, and ambient moat fx are spawned around the local player on a timer. The cast flow has
 * two steps. UpdateHandler_PrepareFxForAbilityPlayed spawns and configures the instance and
 * records its handle on the AbilityPlayedInfo. HandleEventOnUnitPlayedAbility later finds that
 * handle among the active instances and plays it. Shared state lives in comps.vfxState: active
 * instances, environmental timers, the spawn offset and the update mode that the VfxSystemMode
 * handlers step through. Static range helpers, debug reports and trace logging complete the file.
 */
using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LansaLix
{
    //  VISUALEFFECTSSYSTEM __________________________________________________
    //  High level systemic design. Manages entity visualization and sound
    //  effects of events via presentation-ecs, visual state db, and animator-
    //  behaviour components.

    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        //  EVENT HANDLERS _________________________________________________
        private EcsEventSystem.HandlerResult HandleEventOnUnitStatusEffectStacksRemoved(EcsEventSystem.EventOnUnitStatusEffectStacksRemoved ev, bool wasQueued, Components comps)
        {
            var event_at = ev.WorldStateChange;
            var effectConfig = event_at.StatusEffectData;
            var unitHandle = event_at.TargetUnitEntityHandle;

            // grab asset. if not here, leave.
            Ares.Guid128Handle assetGuidHandle = new Ares.Guid128Handle(effectConfig.AssetAddressStatusEffectFx);
            // A status effect with no fx asset configured returns Success, so the event is
            // consumed rather than queued.
            if (!assetGuidHandle.IsValid)
            {
                return (EcsEventSystem.HandlerResult.Success);
            }

            // Queue the event for as long as the villain cinematic is playing.
            if (comps.vfxState.IsWaitingForVillainCinematicToFinish(Ares.FxState.CinematicIntro))
            {
                // A queued event arrives again later and runs the same checks; the handler does
                // not branch on wasQueued.
                return (EcsEventSystem.HandlerResult.QueueEvent);
            }

            // remove effect if exists
            using (var iterator = comps.vfxState.GetActiveFxInstancesEnumerator<Ares.FxStatusEffect>())
            {
                // The enumerator is advanced with the unit handle, so this loop visits the
                // status-effect fx instances tied to the target unit.
                while (iterator.MoveNext(unitHandle))
                {
                    var fxController = iterator.Current;
                    if (assetGuidHandle != fxController.AssetGuidHandle)
                    {
                        continue;
                    }
                    // An instance must match both the fx asset handle and, through Matches, the
                    // status effect config before stacks are removed from it.
                    if (!fxController.Matches(effectConfig))
                    {
                        continue;
                    }
                    // When the stacks reach zero, the fx is kept if a different caster still holds
                    // positive stacks of the same StatusDataId on this unit. The early return also
                    // skips the refresh pass below. Example: caster A drops to 0 while caster B
                    // still has 2 stacks, so the handler returns Success without touching any
                    // instance.
                    if (
                        event_at.NewStacksValue == 0 &&
                        comps.statusEffectDbRo.GetHasEntity(unitHandle)
                    )
                    {
                        foreach (var status in comps.statusEffectDbRo.GetStatusEffects(unitHandle))
                        {
                            if (
                                status.Stacks > 0 &&
                                status.SourceUnitEntityHandle != event_at.CasterUnitEntityHandle &&
                                status.StatusDataId == effectConfig.Guid
                            )
                            {
                                // Status effect still applied by another source
                                return (EcsEventSystem.HandlerResult.Success);
                            }
                        }
                    }
                    // Each matching instance receives the new stack total, including zero.
                    fxController.OnStatusEffectStacksRemoved(event_at.NewStacksValue);
                }
                
                // notify plus these cases. note this also acts to refresh anything that is supposed to change when stacks are changed
                iterator.Reset();
                // The second pass runs after Reset and visits every status-effect fx on the unit,
                // not only the matching ones, so all of them refresh after any stack change.
                while (iterator.MoveNext(unitHandle))
                {
                    var fxController = iterator.Current;
                    fxController.OnRefreshStatusEffectVisuals();
                }
            }
            return (EcsEventSystem.HandlerResult.Success);
        }

        private void UpdateHandler_TryAttachStatusEffectFxFromDb(Components comps, WorldUnitController unitController = null)
        {
            // Rebuilds status-effect visuals from the status db. For each status with positive
            // stacks, resolvable data, a valid fx asset and no instance yet spawned for that unit
            // and asset, it spawns one and seeds it with the current stacks. With the default null
            // controller the call does nothing.
            if (unitController == null)
            {
                return;
            }

            var unitHandle = unitController.EntityHandle;
            if (comps.statusEffectDbRo.GetHasEntity(unitHandle) == false)
            {
                return;
            }

            foreach (var status in comps.statusEffectDbRo.GetStatusEffects(unitHandle)) // status effect state
            {
                if (status.Stacks <= 0)
                {
                    continue;
                }

                // Statuses whose data cannot be resolved from the asset library are skipped rather
                // than failing the whole pass.
                if (!comps.assetLibrary.TryGetData(status.StatusDataId, out Ares.SharedSOs.StatusEffectData statusData, true))
                {
                    continue;
                }

                Ares.Guid128Handle assetGuidHandle = new Ares.Guid128Handle(statusData.AssetAddressStatusEffectFx);
                if (!assetGuidHandle.IsValid)
                {
                    continue;
                }

                // Skipping assets that already have an instance on this unit keeps repeated calls
                // from spawning duplicate fx.
                if (comps.vfxState.TryGetSpawnedFxInstance(unitHandle, assetGuidHandle, out Ares.FxStatusEffect _))
                {
                    continue;
                }

                // The existing stack count is replayed through OnStatusEffectStacksAdded, so the
                // new instance reflects stacks applied before it existed.
                if (TrySpawnStatusEffectFx(comps, unitHandle, unitController, assetGuidHandle, statusData, PredictionId.Invalid, out Ares.FxStatusEffect fxController))
                {
                    fxController.OnStatusEffectStacksAdded(status.Stacks);
                }
            }
        }

        private void UpdateHandler_StopEndTurnEmoteIfNecessary(Components comps)
        {
            // Nothing happens until the local player has a valid handle in the world.
            var playerHandle = comps.networkSystemRo.LocalEntityHandleInWorld;

            if (playerHandle.IsInvalid)
            {
                return;
            }
            
            // Looks up the cosmetic equipped in the EmoteEndTurn slot; without one there is
            // nothing to stop.
            var hasEmoteCosmetic = (Ares.CosmeticsHelper.TryGetCosmeticInSlot(comps.networkSystemRo.LocalEntityHandleInWorld, Ares.CosmeticSlotType.EmoteEndTurn, comps.inventoryDbRo, comps.characterClassDbRo, comps.assetLibrary, out Ares.SharedSOs.CosmeticData emoteCosmeticData));
            if (hasEmoteCosmetic)
            {
                var currentlyPlayingCosmeticId = comps.inventoryDbRo.GetCosmeticDataIdPlaying(playerHandle);
                // The emote fx stop only if the equipped end-turn emote is the cosmetic currently
                // playing; any other playing cosmetic is left running.
                if (currentlyPlayingCosmeticId == emoteCosmeticData.Guid)
                {
                    UpdateHandler_StopCosmeticEmoteFxOnLocalPlayer(playerHandle, emoteCosmeticData.Guid, (comps));
                }
            }
        }
        
        private void HandleEventOnAbilityUnlocked(EcsEventSystem.EventOnAbilityUnlocked ev, bool wasQueued, Components comps)
        {
            // Only starts an async fx load for the unlocked ability's data; nothing is spawned
            // here.
            var event_at = ev.WorldStateChange;

            TryLoadFxAsyncForPlayerAbility(comps, event_at.AbilityData);
        }

        private void HandleEventOnAbilityAscended(EcsEventSystem.EventOnAbilityAscended ev, bool wasQueued, Components comps)
        {
            var event_at = ev.WorldStateChange;
            
            // Loads fx for the ability being ascended to, then passes the previous ability id to
            // UpgradeAbility. A unit without a world controller still gets the fx load.
            TryLoadFxAsyncForPlayerAbilityDataId(comps, event_at.ToAbilityDataId);

            var worldUnitController = comps.entitiesSystem.GetWorldUnitController(ev.WorldStateChange.SourceEntityHandle);
            if (worldUnitController != null)
            {
                worldUnitController.UpgradeAbility(ev.WorldStateChange.FromAbilityDataId);
            }
        }
        
        
        private void HandleEventOnAbilityUpgraded(EcsEventSystem.EventOnAbilityUpgraded ev, bool wasQueued, Components comps)
        {
            // Unlike the ascend path, this passes the current ability's Guid to UpgradeAbility and
            // loads no fx.
            var worldUnitController = comps.entitiesSystem.GetWorldUnitController(ev.WorldStateChange.SourceEntityHandle);
            if (worldUnitController != null)
            {
                worldUnitController.UpgradeAbility(ev.WorldStateChange.AbilityData.Guid);
            }
        }
        
        
        private void HandleEventAbilityActivate(EcsEventSystem.EventAbilityActivate ev, bool wasQueued, Components comps)
        {
            // Any ability activation stops all cosmetic emote fx on the local player; the event's
            // contents are not inspected.
            UpdateHandler_StopAllCosmeticEmoteFxOnLocalPlayer(comps.networkSystemRo.LocalEntityHandleInWorld, (comps));
        }

        //  -----------------------------------------------------------------------

        private void HandleEventOnUnitPlayedAbility(EcsEventSystem.EventOnUnitPlayedAbility ev, bool wasQueued, Components comps)
        {
            // Acts only on an ability that vfxState tracks for this caster with ReadyToPlay
            // status. A play that is not tracked produces no cast fx here.
            var event_at = ev.WorldStateChange;
            var casterHandle = event_at.UnitEntityHandle;

            if (!comps.vfxState.TryGetTrackedAbility(casterHandle, event_at.AbilityData.Guid, AbilityPlayedInfo.Status.ReadyToPlay, out var abilityPlayedInfo))
            {
                return;
            }

            // fxController is the bool result of the viewer lookup, not an fx instance; a missing
            // or destroyed viewer ends the handler.
            var fxController = comps.viewersDb.TryGetViewer(casterHandle, out IDataViewerFxStateController fxViewer);
            if (!fxController || fxViewer.IsNullOrDestroyed())
            {
                return;
            }

            using (var iterator = comps.vfxState.GetActiveFxInstancesEnumerator<Ares.FxAbilityCast>())
            {
                // Kill active channeled casts when we begin a new ability
                while (iterator.MoveNext(fxViewer.EntityHandle))
                {
                    // Casts that have finished playing are ignored; only running ones can be cut.
                    if (iterator.Current.IsPlaying == false)
                    {
                        continue;
                    }
                    
                    var playbackMode = iterator.Current.AbilityPlaybackMode;
                    // No need to kill one-shot casts since they will overlap
                    if (playbackMode == Ares.FxAbilityCast.FxPlaybackMode.OneShot)
                    {
                        continue;
                    }
                    
                    // Only channeled casts are cut. Playing casts in any other mode besides OneShot
                    // keep running alongside the new one.
                    if (playbackMode == Ares.FxAbilityCast.FxPlaybackMode.Channeled)
                    {
                        iterator.Current.Kill(ParticleSystemStopBehavior.StopEmitting);
                    }
                }

                // cast active abilities
                fxViewer.NotifyEcsEvent(ev, comps.worldStateRo, comps.assetLibrary);

                // Play the cast fx spawned during the earlier preparation
                iterator.Reset();
                // Reset rewinds the same enumerator, which is now keyed by the fx handle stored
                // during preparation. Only the first match is bound and played.
                if (iterator.MoveNext(abilityPlayedInfo.fxHandle))
                {
                    var fxInstance = iterator.Current;
                
                    // Target info can come from a mutation instead of the ability's default,
                    // depending on the caster's status effects. The extra out value is discarded.
                    var targetInfo = Ares.AbilityDBHelper.GetTargetInfoDefaultOrMutation(
                        abilityPlayedInfo.abilityData,
                        casterHandle,
                        comps.statusEffectDbRo,
                        out var _
                    );

                    // Order here: reset the despawn mode to the default, bind the camera and
                    // played info, then positions from the viewer root to the target. After that
                    // comes OnParamBindingComplete and finally Play, so the instance starts with
                    // every parameter bound.
                    fxInstance.DespawnMode = fxInstance.DefaultDespawnMode;
                    fxInstance.BindCamera(comps.vfxState.unitVirtualCamera, null);
                    fxInstance.BindAbilityPlayedInfo(abilityPlayedInfo);
                    fxInstance.BindAbilityTargetParams(fxViewer.RootTransform.position, abilityPlayedInfo.targetPosition, targetInfo);
                    fxInstance.OnParamBindingComplete(comps);
                    fxInstance.Play();

                    // The TryGet result is not checked; whatever the out value holds is used for
                    // the playback speed sync.
                    event_at.AbilityData.TryGetAnimationTypeTag(out var animationTag);
                    fxInstance.SynchronizePlaybackSpeed(animationTag.AnimationType, animationTag.CustomAnimationTypeTag, comps.scheduling);
                }
            }
        }
        

        private void HandleEventAbilityAnimationOnImpact(EcsEventSystem.EventAbilityAnimationOnImpact ev, bool wasQueued, Components comps)
        {
            // Relays the impact marker to every active ability-cast fx of the caster, including
            // casts that are not currently playing.
            var casterHandle = ev.UnitEntityHandle;

            using (var iterator = comps.vfxState.GetActiveFxInstancesEnumerator<Ares.FxAbilityCast>())
            {
                while (iterator.MoveNext(casterHandle))
                {
                    var fxController = iterator.Current;
                    fxController.OnAnimImpactMarker();
                }
            }
        }

        private void HandleEventOnUnitTeleported(EcsEventSystem.EventOnUnitTeleported ev, bool wasQueued, Components comps)
        {
            // A teleport turns off cutscene mode on the unit's player viewer, if the unit has one.
            if (comps.viewersDb.TryGetViewer(ev.WorldStateChange.UnitHandle, out IDataViewerUnitPlayer abilityCasterController))
            {
                abilityCasterController.CutsceneMode = false;
            }
        }

        //  ECS HELPER METHODS _____________________________________________

        private bool UpdateHandler_PrepareFxForAbilityPlayed(AbilityPlayedInfo abilityPlayed, Components comps)
        {
            // Spawns and configures the cast fx before the play event arrives. Returns false when
            // the ability data, the fx asset or the caster's viewer is missing, or when the
            // spawned instance is rejected and released. When TrySpawnAbilityFx itself fails, the
            // method still returns true.
            if (!abilityPlayed.HasValidAbilityData)
            {
                return false;
            }

            Ares.Guid128Handle fxGuid = (Ares.Guid128Handle)abilityPlayed.abilityData.AssetAddressCastFx;
            if (!fxGuid.IsValid)
            {
                return false;
            }

            var casterHandle = abilityPlayed.caster;
            var fxController = comps.viewersDb.TryGetViewer(casterHandle, out IDataViewerFxStateController fxViewer);
            if (!fxController || fxViewer.IsNullOrDestroyed())
            {
                return false;
            }

            // Passing PredictionId.Invalid gives the spawn no prediction id.
            if (comps.vfxState.TrySpawnAbilityFx(fxGuid, PredictionId.Invalid, out Ares.FxHandle fxHandle, out Ares.FxAbilityCast abilityCastInstance))
            {
                // A cast played from an action node never keeps fx whose trigger mode is
                // PlayedByInstigatorUnitOnly.
                if (abilityPlayed.wasPlayedFromActionNode && abilityCastInstance.AbilityFxTriggerMode == Ares.FxAbilityCast.FxTriggerMode.PlayedByInstigatorUnitOnly)
                {
                    comps.vfxState.ReleaseFxInstance(abilityCastInstance);
                    return false;
                }

                // confirm there are targets, otherwise release
                if(abilityPlayed.HasTargets == false && abilityCastInstance.AbilityFxTriggerFilter == Ares.FxAbilityCast.FxTriggerFilters.PlayOnlyIfHitsTargets)
                {
                    comps.vfxState.ReleaseFxInstance(abilityCastInstance);
                    return false;
                }
                
                // The binding result is ignored; the instance stays spawned even if no controller
                // could be bound for the caster.
                UpdateHandler_BindEntityController(casterHandle, (abilityCastInstance), fxHandle, comps);
               
                using (var coordinatorIterator = comps.vfxState.GetActiveFxInstancesEnumerator<Ares.FxAbilityCoordinator>())
                {
                    // Only the first coordinator instance active on the caster's viewer entity is
                    // bound to the cast.
                    if (coordinatorIterator.MoveNext(fxViewer.EntityHandle))
                    {
                        abilityCastInstance.BindAbilityCoordinator(coordinatorIterator.Current);
                    }

                    // HandleEventOnUnitPlayedAbility later finds this instance through
                    // abilityPlayedInfo.fxHandle.
                    abilityPlayed.SetFxHandle(fxHandle);

                    // remember the damage fx configured on the cast
                    if (abilityCastInstance.TryGetDamageFxAssetGuid(out Ares.Guid128Handle damageFxGuid))
                    {
                        abilityPlayed.SetDamageFx(damageFxGuid, abilityCastInstance.DamageVictimFxTrigger);
                    }
                }
            }
            return true;
        }

        //  -----------------------------------------------------------------------
        private bool UpdateHandler_BindEntityController(Ares.EntityHandle entHandleOwner, Ares.IFxController targetFxInstance, Ares.FxHandle fxHandle, Components comps)
        {
            // Binds the fx to the world controller of the owner entity, chosen by entity type.
            // Returns false when the entity is unknown, its type is not Unit, Interactable,
            // Pickup, Loot or Totem, or no controller exists for it.
            if (comps.entityDbRo.GetHasEntity(entHandleOwner))
            {
                switch (comps.entityDbRo.GetEntityType(entHandleOwner, true))
                {
                    case Ares.EntityType.Unit:
                        var unitController = comps.entitiesSystem.GetWorldUnitController(entHandleOwner);
                        if (unitController == null)
                        {
                            return false;
                        }
                        targetFxInstance.BindEntityController(unitController, fxHandle);
                        break;
                    
                    case Ares.EntityType.Interactable:
                        var interactableController = comps.entitiesSystem.GetWorldInteractableController(entHandleOwner);
                        if (interactableController == null)
                        {
                            return false;
                        }
                        targetFxInstance.BindEntityController(interactableController, fxHandle);
                        break;

                    case Ares.EntityType.Pickup:
                        var pickupController = comps.entitiesSystem.GetWorldPickupController(entHandleOwner);
                        if (pickupController == null)
                        {
                            return false;
                        }
                        targetFxInstance.BindEntityController(pickupController, fxHandle);
                        break;

                    case Ares.EntityType.Loot:
                        var lootController = comps.entitiesSystem.GetWorldLootController(entHandleOwner);
                        if (lootController == null)
                        {
                            return false;
                        }
                        targetFxInstance.BindEntityController((lootController), fxHandle);
                        break;
                    case Ares.EntityType.Totem:
                        var totemController = comps.entitiesSystem.GetWorldTotemController(entHandleOwner);
                        if (totemController == null)
                        {
                            return false;
                        }
                        targetFxInstance.BindEntityController((totemController), fxHandle);
                        break;
                    default:
                        return false;
                }
                return true;
            }
            return false;
        }

        //  -----------------------------------------------------------------------
        //  VISUALREPRESENTATION ___________________________________________

        private void VfxSystem_UpdateFxEnvironmental(Components comps)
        {
            // Per-frame ambient update: exits unless environmental fx are enabled and the system
            // is initialized. It then recomputes the movement-based spawn offset and spawns one
            // burst each time the delay timer has expired.
            if (!comps.vfxState.IsEnvironmentalFxEnabled)
            {
                return;
            }
            
            // Initialization.
            if (comps.vfxState.IsVfxSystemInitialized() == false)
            {
                return;
            }

            // Spawn ambient fx once the spawn delay timer has expired.
            UpdateFxEnvironmental_UpdateSpawnOffset(comps);

            if (comps.vfxState.HasEnviroFxSpawnDelayTimerExpired())
            {
                // The timer is refreshed before the burst, so the next burst is scheduled even if
                // this one spawns nothing.
                comps.vfxState.RefreshEnviroFxSpawnDelayTimer(false);
                
                // One Burst per spawning
                UpdateFxEnvironmental_SpawnWorldElement(comps);
            }
        }

        private void UpdateFxEnvironmental_UpdateSpawnOffset(Components comps)
        {
            // Tracks how far the local player has moved since the last recorded position. Once
            // that distance reaches envSpawnOffsetTriggerDist, the offset becomes the movement
            // direction scaled by maxEnvFxFixRadius. Example: a move from (0,0) to (3,4) with
            // trigger 5 gives direction (0.6,0.8), and with radius 10 the offset is (6,8).
            if (comps.worldBoardDbRoPredicted.GetEntityIsMoving(comps.networkSystemRo.LocalEntityHandle))
            {
                var playerPos = comps.worldBoardDbRoPredicted.GetEntityPosition(comps.networkSystemRo.LocalEntityHandle);
                var playerVelocity = playerPos - comps.vfxState.envPrevLocalPlayerPos;
                if (playerVelocity.GetMagnitude() >= comps.vfxState.envSpawnOffsetTriggerDist)
                {
                    // The reference position moves only when the trigger distance is reached, so
                    // small steps add up until they cross it.
                    comps.vfxState.envPrevLocalPlayerPos = playerPos;
                    playerVelocity = playerVelocity.Normalize();
                    comps.vfxState.envSpawnOffset = new FixedPointy.FixVec2(playerVelocity.X * comps.vfxState.maxEnvFxFixRadius, playerVelocity.Y * comps.vfxState.maxEnvFxFixRadius);

                    var spawnFollowCount = 0;
                    var itemList = comps.vfxState.activeFxInstances.List;
                    for (int index = 0; index < itemList.Count; index++)
                    {
                        var activeFxInstance = itemList[index];
                        if (activeFxInstance.AssetGuidHandle == comps.vfxState.envMoatAssetGuidHandle)
                        {
                            activeFxInstance.Kill(ParticleSystemStopBehavior.StopEmitting);

                            // The count is compared before it is incremented. With maxEnvFxSpawned
                            // = 3 the loop breaks after stopping the fourth matching instance, so
                            // at most maxEnvFxSpawned + 1 moat fx are stopped.
                            if (spawnFollowCount++ >= comps.vfxState.maxEnvFxSpawned)
                            {
                                break;
                            }
                        }
                    }
                    // refresh timer
                    comps.vfxState.RefreshEnviroFxSpawnDelayTimer(true);
                }
            }
            else
            {
                // While the player is not moving, the offset resets to zero so bursts center on
                // the player; the stored previous position is left unchanged.
                comps.vfxState.envSpawnOffset = FixedPointy.FixVec2.Zero;
            }
        }

        private void UpdateFxEnvironmental_SpawnWorldElement(Components comps)
        {
            // Spawn environmental fx in view radius around the local player.
            if (comps.vfxState.envMoatAssetGuidHandle.IsValid == false)
            {
                return;
            }
            
            var playerPos = comps.worldBoardDbRoPredicted.GetEntityPosition(comps.networkSystemRo.LocalEntityHandle);
            // The nav mesh instance containing the player is the one every candidate is snapped
            // against.
            if (!comps.navigationRo.TryGetNavMeshInstanceWithPointInBounds(playerPos, out var navMeshInstanceHandle))
            {
                // skip the whole thing when player is off grid
                return;
            }
            else
            {
                // The spawn count and each candidate position come from vfxState, which chooses
                // the burst size and spread.
                var spawnCount = comps.vfxState.GetEnviroFxSpawnCount();
                for (int index = 0; index < spawnCount; ++index)
                {
                    var fxBaseWorlRoot = comps.vfxState.GetEnviroFxSpawnPos(playerPos);

                    if (!comps.navigationRo.GetClosestPointOnNavMesh(navMeshInstanceHandle, fxBaseWorlRoot, FixedPointy.Fix.Half, out var raycastResultPt))
                    {
                        var raycastResult = default(Ares.RaycastResult);
                        if (!comps.navigationRo.Raycast(navMeshInstanceHandle, playerPos, fxBaseWorlRoot, ref raycastResult))
                        {
                            continue;
                        }

                        raycastResultPt = raycastResult.Position;
                    }
                    if (comps.vfxState.TrySpawnFx(FxAssetCategory.Temporary, comps.vfxState.envMoatAssetGuidHandle, Ares.FxDespawnMode.AutoRelease, PredictionId.Invalid, out Ares.FxHandle fxHandle, out Ares.FxController fxController, true))
                    {
                        // The spawn offset is added after snapping, so the final position can lie
                        // off the nav mesh.
                        raycastResultPt += comps.vfxState.envSpawnOffset;
                        fxController.SetFxPosition(raycastResultPt.FixVec2ToVector3());
                        fxController.Play();
                    }
                }
            }
        }

        

        //  COMPONENT HELPERS ______________________________________________

        public static bool HasTargetInRange(Components comps, Ares.EntityHandle instigator, Ares.SharedSOs.TargetInfo.IReadonly targetInfo, FixedPointy.FixVec2 targetPosition, bool usePredicted = false)
        {
            // Answers whether any Friendly-team unit other than the instigator satisfies
            // targetInfo, judged with the instigator's team at targetPosition. Units on other
            // teams are never checked, whatever the instigator's own team. usePredicted only
            // switches the world-board db used for existence checks; ContainsTarget reads
            // comps.worldStateRo.
            if (targetInfo == null)
            {
                return false;
            }
            
            var worldDb = usePredicted ? comps.worldBoardDbRoPredicted : comps.worldBoardDbRo;
            var combatDb = comps.unitCombatDbRo;
            var totemDb = comps.totemDbRo;

            if (!worldDb.GetHasEntity(instigator) || !combatDb.GetHasEntity(instigator))
            {
                return false;
            }

            var instigatorTeam = combatDb.GetTeam(instigator);
            foreach (var unit in combatDb.GetUnitsOnTeam(Ares.Team.Friendly))
            {
                if (unit == instigator)
                {
                    continue;
                }

                // Friendly units missing from the chosen world db are skipped rather than ending
                // the search.
                if (!worldDb.GetHasEntity(unit))
                {
                    continue;
                }

                if (Ares.TargetSelector.ContainsTarget(instigator, instigatorTeam, unit, targetInfo, false, targetPosition, out var _, comps.worldStateRo))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HasTargetInRange(Components comps, Ares.EntityHandle instigatorUnit, Ares.EntityHandle targetUnit, Ares.SharedSOs.TargetInfo.IReadonly targetInfo, FixedPointy.FixVec2 targetPosition, bool usePredicted = false)
        {
            // Single-target variant: a unit never counts as its own target, and both units must
            // exist in the chosen world db and in the combat db.
            if (targetInfo == null)
            {
                return false;
            }

            if (instigatorUnit == targetUnit)
            {
                return false;
            }

            var worldDb = usePredicted ? comps.worldBoardDbRoPredicted : comps.worldBoardDbRo;
            var combatDb = comps.unitCombatDbRo;
            

            if (!worldDb.GetHasEntity(instigatorUnit) || !combatDb.GetHasEntity(instigatorUnit))
            {
                return false;
            }

            if (!worldDb.GetHasEntity(targetUnit) || !combatDb.GetHasEntity(targetUnit))
            {
                return false;
            }

            var instigatorTeam = combatDb.GetTeam(instigatorUnit);

            if (Ares.TargetSelector.ContainsTarget(instigatorUnit, instigatorTeam, targetUnit, targetInfo, false, targetPosition, out var _, comps.worldStateRo))
            {
                return true;
            }

            return false;
        }

        public static bool HasTargetInRange(Components comps, Ares.EntityHandle instigatorUnit, Ares.EntityHandle targetUnit, Ares.AIActionTimingType actionTimingType, float maxAbilityDistance, bool usePredicted = false)
        {
            // Distance-only check that applies to OnNextTurnDirectAttack timing; every other
            // timing type returns false. The fixed-point distance and radius are converted to
            // float before comparing.
            if (instigatorUnit == targetUnit)
            {
                return false;
            }
            
            if (actionTimingType == Ares.AIActionTimingType.OnNextTurnDirectAttack)
            {
                var worldDb = usePredicted ? comps.worldBoardDbRoPredicted : comps.worldBoardDbRo;
                var combatDb = comps.unitCombatDbRo;

                if (!worldDb.GetHasEntity(instigatorUnit))
                {
                    return false;
                }

                if (!worldDb.GetHasEntity(targetUnit))
                {
                    return false;
                }

                var instigatorPos = worldDb.GetEntityPosition(instigatorUnit);
                var targetPos = worldDb.GetEntityPosition(targetUnit);
                var distanceBetween = (instigatorPos - targetPos).GetMagnitude();

                // A target missing from the combat db counts with radius zero. Example: units 5
                // apart, max distance 4, radius 1.5 gives 5 <= 5.5, so the result is true.
                var targetRadius = combatDb.GetHasEntity(targetUnit) ? combatDb.GetTargetingRadius(targetUnit) : FixedPointy.Fix.Zero;

                if (distanceBetween.ToFloat() <= maxAbilityDistance + targetRadius.ToFloat())
                {
                    return true;
                }
            }
            return false;
        }
        
        // UI Indicator Helpers
        public static bool TryGetMaxRangeForAiEvaluationBlocks(System.Collections.Generic.IReadOnlyList<Ares.SharedSOs.AIState> aiStates, out FixedPointy.Fix maxRange)
        {
            // Scans every ability action in every evaluation block of every AI state for the
            // largest max target range. Returns false when there are none or every range is zero
            // or less, leaving maxRange at zero.
            maxRange = FixedPointy.Fix.Zero;
            foreach (var aiState in aiStates)
            {
                foreach (var evalBlock in aiState.EvaluationBlocks)
                {
                    var actions = evalBlock.GetActions();
                    foreach (var setActions in actions)
                    {
                        // Actions that carry no ability, or whose ability resolves to null, add
                        // nothing to the maximum.
                        if (setActions.TryGetAbility(out var actionAbility))
                        {
                            var ability = actionAbility.GetAbility();
                            if (ability == null)
                            {
                                continue;
                            }
                            var targetInfo = ability.GetTargetInfo();
                            var distanceToTarget = targetInfo.GetRangeRo().GetMaxRange();

                            if (distanceToTarget > maxRange)
                            {
                                maxRange = distanceToTarget;
                            }
                        }
                    }
                }
            }
            return maxRange > FixedPointy.Fix.Zero;
        }

        //  WORLDSTATECHANGE DEBUG _________________________________________
        private void Debug_ReportWorldStateChanges(Components comps, GameState gameState)
        {
            // Logs each of the latest world state changes as a warning, tagged with the game
            // state. Remote player movement frames and action begin/end entries are skipped.
            var latestWorldStateChange = comps.runSimSystemRo.GetLatestWorldStateChanges();
            foreach (var worldStateChange in latestWorldStateChange.WorldStateChangesListRo)
            {
                if (worldStateChange is Ares.WorldStateChangeRemotePlayerMovementFrame || worldStateChange is Ares.WorldStateChangeActionBegin || worldStateChange is Ares.WorldStateChangeActionEnd)
                {
                    continue;
                }
                Log.Warning(LogGroups.Gameplay, $"[VfxSystem] (gameState: {gameState}) - WSC: {worldStateChange}");
            }
        }

        public string Debug_ReportActiveFx(Components comps, string seperator)
        {
            // Builds the active instance count, then, for each non-null instance, the separator,
            // its debug name and its age in seconds to two decimals. Example with separator ", ":
            // "2, A 1.25, B 0.40".
            var fxLogStb = new StringBuilder();
            fxLogStb.Append(comps.vfxState.activeFxInstances.List.Count);
            
            foreach (var mappedFx in comps.vfxState.activeFxInstances)
            {
                if (mappedFx == null)
                {
                    continue;
                }

                // Age is measured in real time since startup, so it is not affected by time scale.
                var lifetime = (ReplaySystem.UnityTime.Time.realtimeSinceStartup - mappedFx.SpawnTime);
                fxLogStb.Append(seperator + mappedFx.DebugName + " " + lifetime.ToString("f2"));
            }

            return fxLogStb.ToString();
        }

        //  FX TRACE ASSETLOG ______________________________________________

        [Conditional("FX_TRACE_LOG")]
        public static void TraceLog(string message)
        {
            // Calls are removed at compile time unless FX_TRACE_LOG is defined, and their
            // arguments are then not evaluated either.
            Log.Warning(LogGroups.Engine, string.Format("{0}  @Time:{1:N3}", message, Time.time), LogOptions.DontCollectWarning);
        }

        [Conditional("FX_TRACE_LOG")]
        public static void TraceLog(string message, Transform fxInstance, string fxNameFilter)
        {
            // The name filter applies only when both an instance and a non-empty filter are given;
            // otherwise the message is logged.
            if (fxInstance != null && !string.IsNullOrEmpty(fxNameFilter) && !fxInstance.name.Contains(fxNameFilter))
            {
                return;
            }

            Log.Warning(LogGroups.Engine, string.Format("{0}  @Time:{1:N3}", message, Time.time), LogOptions.DontCollectWarning);
        }
        
        [Conditional("FX_TRACE_LOG")]
        public static void TraceLog(string message, string traceName)
        {
            // Filters by the DEBUG_TRACE_FILTER field: a trace name that does not contain it is
            // dropped, while an empty name or an empty filter lets the message through.
            if (!string.IsNullOrEmpty(traceName) && !string.IsNullOrEmpty(DEBUG_TRACE_FILTER) && !traceName.Contains(DEBUG_TRACE_FILTER))
            {
                return;
            }
            Log.Warning(LogGroups.Engine, string.Format("{0}  @Time:{1:N3}", message, Time.time), LogOptions.DontCollectWarning);
        }

        /// <summary>
        /// Calls to this method are removed unless LANSALIX_DEVELOPMENT is defined.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        public static void TraceLogForced(string message)
        {
            Log.Warning(LogGroups.Engine, string.Format("{0}  @Time:{1:N3}", message, Time.time), LogOptions.DontCollectWarning);
        }
        

        //  [DEBUG] TESTING ________________________________________________
        [Conditional("LANSALIX_DEVELOPMENT")]
        private void Debug_UpdateTestFx(Components comps)
        {
        }

        //  VFXSYSTEM : APP, WORLD, PANEL, ... HANDLERS ____________________

        private void VfxSystemMode_OnInitializeAppBegin(Components comps)
        {
            // App init step one: switches to Initializing and sets up the asset data resource.
            // VfxSystemMode_OnInitializeAppAssetPools follows as step two and switches to Loading.
            Log.Info(LogGroups.Gameflow, "[VfxSystem] Initializing App(1/2): Preparing Common FxPoolData assets");
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.Initializing;

            comps.vfxState.InitializeVfxSystemAssetDataResource(comps.resourceSystemRo);
        }

        private void VfxSystemMode_OnInitializeAppAssetPools(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] Initializing App(2/2): Loading Common FxPoolData assets");
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.Loading;

            GenerateVfxStateCommonAssetPools(comps);
        }

        private void VfxSystemMode_OnInitializeWorldBegin(Components comps)
        {
            // Each world start passes through Initializing, then Loading while pools are
            // generated, then Gameplay.
            Log.Info(LogGroups.Gameflow, "[VfxSystem] Initializing(1/3): Preparing for GameState.World");
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.Initializing;
            // The screen-shake preference is read once per world start; changes made during the
            // world are not picked up by this handler.
            screenShakeDisabled = comps.preferencesSystem.AccessibilitySettings.isScreenShakeDisabled;
        }

        private void VfxSystemMode_OnInitializeWorldGenerateAssetPools(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] Loading(2/3): Loading Temporary FxPoolData assets for GameState.World");
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.Loading;

            // The pool root and cameras come from the WorldController resource. If the resource is
            // missing, these fields keep their previous values and pool generation still runs.
            var controller = comps.resourceSystemRo.GetResource<WorldController>("WorldController");
            if (controller != null)
            {
                comps.vfxState.fxTemporaryPrefabPoolRoot = controller.GetWorldContainerFx();
                comps.vfxState.cameraBrain               = controller.GetCameraBrain();
                comps.vfxState.unitVirtualCamera         = controller.GetLocalUnitCamera();
            }

            // Ability pools are generated before environmental pools.
            GenerateVfxStateAbilityAssetPools(comps);

            GenerateVfxStateEnvironmentalAssetPools(comps);
        }

        private void VfxSystemMode_OnReadyForWorldGameplay(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] Loading(3/3): Completed baseline asset loading, ready for GameState.World");
            // Gameplay mode marks the end of the three-step world load.
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.Gameplay;
        }

        private void VfxSystemMode_OnWorldChangeOutroBegin(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] WorldChange OutroFx - BEGIN Sequence");
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.WaitingForWorldChangeOutro;
        }

        private void VfxSystemMode_OnWorldChangeOutroEnd(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] WorldChange OutroFx - END Sequence");
            // A world change outro ends in Idle, unlike the stage change outro, which returns to
            // Gameplay.
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.Idle;
        }

        private void VfxSystemMode_OnStageChangeOutroBegin(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] StageChange OutroFx - BEGIN Sequence");
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.WaitingForStageChangeOutro;
        }

        private void VfxSystemMode_OnStageChangeOutroEnd(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] StageChange OutroFx - END Sequence");
            // After a stage change outro the system goes straight back to Gameplay without passing
            // through the load steps again.
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.Gameplay;
        }

        private void VfxSystemMode_OnEndRunOutroBegin(Components comps)
        {
            Log.Info(LogGroups.Gameflow, "[VfxSystem] End Run OutroFx - BEGIN Sequence");
            comps.vfxState.updateMode = VisualEffectsSystem.State.UpdateMode.WaitingForEndRunOutro;
        }
    }
}
