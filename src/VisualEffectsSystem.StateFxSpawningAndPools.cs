/*
 * Spawns, finds, plays, stops, binds, despawns and rolls back visual effects on behalf of the
 * state machine and client controllers, drawing instances from per-category object pools. A spawn
 * pulls an instance from a pool, registers it with TrackFxInstance to get an FxHandle, and stamps
 * it with the server sim frame and a prediction id. RollBackFxToSimFrame and
 * RollBackFxWithPredictionId later use those stamps to despawn effects and queue them for release.
 * Handle-based calls find instances by enumerating the active set, and ReleaseFxInstance hands
 * them back to their pool. Pool dictionaries are read and created under prefabRequestLock, and
 * per-RangeMode flag tables decide whether player and AI targeting indicators are enabled.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using Cinemachine;
using System;
using UnityEngine;
using AmountFilter = LansaLix.Ares.FxStatResourceChange.AmountFilter;
using ContextFilter = LansaLix.Ares.FxStatResourceChange.ContextFilter;


namespace LansaLix
{
    
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        public partial class State : State.IReadonly, State.IFxRequest
        {
            //---StateMachine/ClientController related---//
            public bool TrySpawnTargetingFx(WorldTotemController totemController, PredictionId predictionId, out FxHandle handle)
            {
                handle = FxHandle.Invalid;
                
                if(totemController.TotemFxStateController != null)
                {
                    // The custom indicator GUID comes from the totem's FX state controller. When
                    // that GUID is invalid or its spawn fails, control falls through to the
                    // default tagged targeting asset below, and that spawn overwrites handle.
                    Guid128Handle customTargetingGuid = new Guid128Handle(totemController.TotemFxStateController.AssetCustomTargetingFx);
                    if(customTargetingGuid.IsValid &&
                       TrySpawnFx(FxAssetCategory.Common, customTargetingGuid, FxDespawnMode.ManualRelease, predictionId, out handle, out FxTargetingController fxTargetingControllerCustom))
                    {
                        // Binding after a successful spawn ties the indicator to this totem under
                        // the handle just issued, so later handle lookups and the binding agree.
                        fxTargetingControllerCustom.BindEntityController(totemController, handle);
                        return true;
                    }
                }
                
                // The default indicator is tagged with the caller's predictionId, like the custom
                // indicator, so RollBackFxWithPredictionId for that id matches it.
                if (TrySpawnFx(FxAssetCategory.Common, FxAssetTag.PlayerAbilityTargeting, FxDespawnMode.ManualRelease, predictionId, out handle, out FxTargetingController fxTargetingController))
                {
                    fxTargetingController.BindEntityController(totemController, handle);
                    return true;
                }

                return false;
            }

            public bool TrySpawnMovementIndicatorFx(WorldUnitController unitController, out FxHandle handle, out FxIndicatorMovement instanceFxMoveIndicator)
            {
                // Only a WorldLocalPlayerUnitController gets a move indicator; every other unit
                // controller takes the else branch. The indicator is spawned with
                // PredictionId.Invalid rather than a caller-supplied id.
                if (unitController is WorldLocalPlayerUnitController && TrySpawnFx(FxAssetCategory.Common, FxAssetTag.PlayerMoveIndicator, FxDespawnMode.ManualRelease, PredictionId.Invalid, out handle, out instanceFxMoveIndicator))
                {
                    instanceFxMoveIndicator.BindEntityController(unitController, handle);
                    // The indicator receives the system's unitVirtualCamera and cameraBrain fields
                    // in addition to its unit binding.
                    instanceFxMoveIndicator.BindCamera(unitVirtualCamera, cameraBrain);
                    return true;
                }
                else
                {
                    // Both out values are reset here because the short-circuited condition may
                    // never have called TrySpawnFx to assign them.
                    instanceFxMoveIndicator = null;
                    handle = FxHandle.Invalid;
                    return false;
                }
            }
            
            public bool TrySpawnCosmeticFx(WorldUnitController unitController, Ares.SharedSOs.CosmeticData cosmeticData, PredictionId predictionId, out FxHandle handle, out FxStateCosmetic fxCosmeticInstance)
            {
                handle = FxHandle.Invalid;
                fxCosmeticInstance = null;
                
                // A null cosmeticData is rejected before any spawn is attempted, and both outs
                // stay at their invalid/null defaults.
                if(cosmeticData == null)
                {
                    Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Failed to spawn cosmetic prefab on player {unitController.EntityHandle}, invalid cosmetic data was passed");
                    return false;
                }
                
                if (TrySpawnFx(FxAssetCategory.Cosmetics, (Guid128Handle)cosmeticData.AssetAddress, FxDespawnMode.ManualRelease, predictionId, out handle, out fxCosmeticInstance, false))
                {
                    fxCosmeticInstance.BindEntityController(unitController, handle);
                    // Storing the cosmetic data on the instance lets KillAllCosmeticFx and
                    // KillAllUnitControllerCosmeticFx pass it back to UnregisterCosmeticFx later.
                    fxCosmeticInstance.CosmeticData = cosmeticData;
                    
                    //Additional FX optional pool load
                    if(!string.IsNullOrEmpty(fxCosmeticInstance.AssetAddressOptionalSpawnableFx))
                    {
                        // Convert.ToUInt32 throws OverflowException for a negative size, so a
                        // negative start or grow size configured on the cosmetic aborts the spawn
                        // path at this point.
                        var startSize = Convert.ToUInt32(fxCosmeticInstance.SpawnablePoolStartSize);
                        var growSize = Convert.ToUInt32(fxCosmeticInstance.SpawnablePoolGrowSize);
                    
                        // The result of the load is ignored, so the cosmetic still counts as
                        // spawned and true is returned even if this optional pool fails to load.
                        TryLoadFxAsync(FxAssetCategory.Cosmetics, fxCosmeticInstance.AssetAddressOptionalSpawnableFx, startSize, growSize);
                    }
                    return true;
                }
                else
                {
                    Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Failed to spawn cosmetic prefab for {cosmeticData.DebugName} on player {unitController.EntityHandle}");
                    return false;
                }
            }

            public void KillCosmeticFx(Ares.SharedSOs.CosmeticData cosmeticData, ref FxHandle handle)
            {
                DespawnFx(ref handle);
            }

            public void KillAllCosmeticFx(WorldUnitController unitController)
            {
                using FxControllerEnumerator<FxStateCosmetic> enumerator = GetActiveFxInstancesEnumerator<FxStateCosmetic>();
                // For each cosmetic instance the enumerator yields for this controller, the data
                // is unregistered before Despawn is called. This path only calls Despawn and does
                // not go through ReleaseFxInstance.
                while (enumerator.MoveNext(unitController))
                {
                    unitController.UnregisterCosmeticFx(enumerator.Current.CosmeticData);
                    enumerator.Current.Despawn();
                }
            }

            public void KillAllCosmeticEmoteFx(WorldUnitController unitController)
            {
                using FxControllerEnumerator<FxStateCosmeticEmote> enumerator = GetActiveFxInstancesEnumerator<FxStateCosmeticEmote>();
                // Mirrors KillAllCosmeticFx but enumerates FxStateCosmeticEmote instances instead.
                while (enumerator.MoveNext(unitController))
                {
                    unitController.UnregisterCosmeticFx(enumerator.Current.CosmeticData);
                    enumerator.Current.Despawn();
                }
            }
            
            public void KillAllUnitControllerCosmeticFx()
            {
                //Kill any cosmetic data that's bound to the player unit controller
                //We lose our reference to the unit controller once the player is destroyed, but the FX will live on
                using FxControllerEnumerator<FxStateCosmetic> enumerator = GetActiveFxInstancesEnumerator<FxStateCosmetic>();
                // The parameterless MoveNext visits every active FxStateCosmetic. Only instances
                // that still hold a bound unit controller are unregistered and despawned.
                while (enumerator.MoveNext())
                {
                    if(enumerator.Current.BoundUnitController != null)
                    {
                        enumerator.Current.BoundUnitController.UnregisterCosmeticFx(enumerator.Current.CosmeticData);
                        enumerator.Current.Despawn();
                    }
                }
            }
            
            // stage and ability spawn handling
            public bool TrySpawnAbilityFx<T>(Guid128Handle assetGuidHandle, PredictionId predictionId, out FxHandle handle, out T instance) where T : FxAbility
            {
                handle = FxHandle.Invalid;
                instance = null;
                
                // An invalid GUID fails immediately, before any pool lookup or synchronous load.
                if(!assetGuidHandle.IsValid)
                    return false;

                if (!HasFxPoolForAsset(FxAssetCategory.UnitAbilities, assetGuidHandle))
                {
                    // If the ability pool for this asset isn't preloaded then synchronously load it on demand
                    if (!TryLoadFxSynchronous(FxAssetCategory.UnitAbilities, assetGuidHandle, 1, 1))
                        return false;
                }
                
                // The instance is retrieved with visibility false and then spawned with
                // Spawn(false).
                if (TryGetFxInstanceFromPool(FxAssetCategory.UnitAbilities, assetGuidHandle, out instance, false))
                {
                    // Tracking happens before Spawn so the handle exists and is returned even
                    // though the instance is only now being started. Abilities use ManualRelease,
                    // so the caller must despawn them through the handle.
                    TrackFxInstance(instance, FxAssetCategory.UnitAbilities, FxDespawnMode.ManualRelease, assetGuidHandle, out handle);
                    instance.Spawn(false);
                    // SpawnSimFrame feeds RollBackFxToSimFrame and PredictionId feeds
                    // RollBackFxWithPredictionId; without these stamps a mispredicted ability
                    // would survive a rollback.
                    instance.SpawnSimFrame = this.simFrameServer;
                    instance.PredictionId = predictionId;
                    return true;
                }
                return false;
            }

            public bool TrySpawnStatResourceFx(string statDataGuid, ResourceType resourceType, AmountFilter amountFilter, GameplayChangeContext gameplayFilter, EntityType sourceEntityFilter, ContextFilter contextFilter, PredictionId predictionId, out FxHandle handle, out FxStatResourceChange instance)
            {
                if (TryGetFxStatResourceInstanceFromPool(statDataGuid, resourceType, amountFilter, gameplayFilter, sourceEntityFilter, contextFilter, out instance))
                {
                    // Stat-change effects are tracked with AutoRelease, unlike the ManualRelease
                    // spawns above. The GUID comes from the instance itself, because
                    // TryGetFxStatResourceInstanceFromPool set it from the pool key it matched.
                    TrackFxInstance(instance, FxAssetCategory.StatResourceChange, FxDespawnMode.AutoRelease, instance.AssetGuidHandle, out handle);
                    instance.Spawn();
                    instance.SpawnSimFrame = this.simFrameServer;
                    instance.PredictionId = predictionId;
                    return true;
                }
                
                // On failure, instance is already null from the pool search, so only the handle
                // needs resetting here.
                handle = FxHandle.Invalid;
                return false;
            }

            public void DespawnFx(ref FxHandle handle)
            {
                // An unknown or already invalid handle finds nothing, and no release happens.
                if(TryGetSpawnedFxInstance(handle, out FxController instanceFx))
                {
                    ReleaseFxInstance(instanceFx);
                }
                // The caller's handle is invalidated whether or not an instance was found, so a
                // second DespawnFx with the same variable is a no-op.
                handle.Invalidate();
            }
            
            /// <summary>
            /// Performs a "Soft" kill of the specified ParticleSystem FxController handle. Meaning it stops emission and does not clear out any remaining particles
            /// </summary>
            public void KillFx(ref FxHandle handle)
            {
                if (TryGetSpawnedFxInstance(handle, out FxController instanceFx))
                {
                    // The instance stays spawned and remains in the active set here; only the
                    // caller's handle is invalidated afterwards.
                    instanceFx.Kill(ParticleSystemStopBehavior.StopEmitting);
                }

                handle.Invalidate();
            }

            public void BindFxToUnit(FxHandle handle, WorldUnitController unitController)
            {
                if (TryGetSpawnedFxInstance(handle, out FxController instanceFx))
                {
                    // Does nothing if the handle no longer matches an active instance.
                    instanceFx.BindEntityController(unitController, handle);
                }
            }

            public void ReleaseFxInstance(FxController instance)
            {
                // A null instance is ignored, so callers may pass the result of a failed lookup.
                if (instance == null)
                    return;
                
                instance.Despawn();
                // Removing the instance from the active list stops handle and replay-id lookups
                // from finding it once it has gone back to its pool.
                activeFxInstances.List.Remove(instance);
                TryReleasePooledFxInstance(instance);
            }

            public bool PlayFx(FxHandle handle, Vector3 position, Quaternion rotation)
            {
                if (TryGetSpawnedFxInstance(handle, out FxController instanceFx))
                {
                    // Play runs before the position and rotation are applied, and all three act on
                    // the same instance. The method returns false, touching nothing, when the
                    // handle matches no active instance.
                    instanceFx.Play();
                    instanceFx.SetFxPosition(position);
                    instanceFx.SetFxRotation(rotation);
                    return true;
                }
                return false;
            }
            
            //@NOTE - This was updated to allow the FX to finish playing, but stop spawning new particles (where as Play() resumes the VFX)
            public bool StopFx(FxHandle handle)
            {
                if (TryGetSpawnedFxInstance(handle, out FxController instanceFx))
                {
                    // Stop does not release the instance, so the handle stays valid and PlayFx can
                    // resume the same effect.
                    instanceFx.Stop();
                    return true;
                }

                return false;
            }

            public bool TryGetSpawnedFxInstance<T>(FxHandle handle, out T instance) where T : FxController
            {
                using (FxControllerEnumerator<T> enumerator = GetActiveFxInstancesEnumerator<T>())
                {
                    // Only the first active instance of type T that the enumerator matches to the
                    // handle is returned. An instance of another type is not found through this
                    // generic overload.
                    if (enumerator.MoveNext(handle))
                    {
                        instance = enumerator.Current;
                        return true;
                    }

                    instance = default;
                    return false;
                }
            }
            
            public bool TryGetSpawnedFxInstance<T>(EntityHandle boundToEntityHandle, FxAssetCategory type, FxAssetTag tag, out T instance) where T : FxController
            {
                // If the tag has no registered GUID, the method returns false instead of
                // forwarding an invalid GUID, which the overload below would treat as "any asset".
                if (TryFindFxAssetGuidHandle(type, tag, out Guid128Handle assetGuidHandle))
                    return TryGetSpawnedFxInstance(boundToEntityHandle, assetGuidHandle, out instance);

                instance = default;
                return false;
            }
            
            public bool TryGetSpawnedFxInstance<T>(EntityHandle boundToEntityHandle, Guid128Handle assetGuidHandle, out T typedInstance) where T : FxController
            {
                using (FxControllerEnumerator<T> enumerator = GetActiveFxInstancesEnumerator<T>())
                {
                    while (enumerator.MoveNext(boundToEntityHandle))
                    {
                        // An invalid assetGuidHandle acts as a wildcard, returning the first
                        // instance of type T bound to the entity. A valid one also requires an
                        // exact asset match.
                        if (!assetGuidHandle.IsValid || enumerator.Current.AssetGuidHandle == assetGuidHandle)
                        {
                            typedInstance = enumerator.Current;
                            return true;
                        }
                    }
                    typedInstance = default;
                    return false;
                }
            }
            
            public FxController GetSpawnedFxInstanceWithReplayId(int replayId, bool expectToFind = true)
            {
                // Linear scan over the active set; the first instance with the given ReplayId
                // wins.
                foreach (FxController controller in activeFxInstances)
                {
                    if (controller.ReplayId == replayId)
                    {
                        return controller;
                    }
                }
                
                // The assertion condition is !expectToFind, so it only fails when a match was
                // expected. Either way the method then returns null.
                Log.Assert(LogGroups.Gameplay, !expectToFind, replayId.ToString());
                return null;
            }
            
            public void SetDespawnMode(FxHandle handle, FxDespawnMode mode)
            {
                // Does nothing if the handle matches no active instance.
                if (TryGetSpawnedFxInstance(handle, out FxController instanceFx))
                {
                    instanceFx.DespawnMode = mode;
                }
            }

            //---Specialized Functions---//
            public void BindFxConstraintHelpers(GameObject gobjTarget, GameObject gobjToBind)
            {
                // The search includes inactive children. If the target has no
                // WorldUnitFxStateController, nothing is bound.
                WorldUnitFxStateController unitFxStateController = gobjTarget.GetComponentInChildren<WorldUnitFxStateController>(true);
                if (unitFxStateController != null)
                {
                    // constraintHelperList is a shared scratch list. It is filled here, including
                    // inactive children, and cleared after use so it holds no helper references
                    // between calls.
                    gobjToBind.GetComponentsInChildren(true, constraintHelperList);
                    foreach(FxConstraintHelper constraintHelper in constraintHelperList)
                    {
                        // Helpers are bound with FxHandle.Invalid because they belong to a plain
                        // GameObject, not to a tracked FX instance.
                        constraintHelper.BindEntityFxStateController(unitFxStateController, FxHandle.Invalid);
                    }

                    constraintHelperList.Clear();
                }
            }
            
            public void UnbindFxConstraintHelpers(GameObject gobjToUnbind)
            {
                // A null object is ignored, and the shared scratch list is left untouched.
                if (gobjToUnbind == null)
                    return;
                
                gobjToUnbind.GetComponentsInChildren(true, constraintHelperList);
                foreach (FxConstraintHelper constraintHelper in constraintHelperList)
                {
                    constraintHelper.UnbindEntityFxStateController();
                }

                constraintHelperList.Clear();
            }

            public void RollBackFxToSimFrame(int simFrame)
            {
                foreach(FxController instanceFx in activeFxInstances)
                {
                    // The comparison is strictly greater than. Rolling back to frame 100 despawns
                    // instances spawned at 101 or later, while one spawned at 100 stays.
                    if (instanceFx.SpawnSimFrame > simFrame)
                    {
                        instanceFx.Despawn();
                        // Instances are queued rather than passed to ReleaseFxInstance, which
                        // removes from activeFxInstances.List; the queue keeps the collection
                        // being iterated from changing during the loop.
                        QueueFxForRelease(instanceFx);
                    }
                }
            }
            
            public void RollBackFxWithPredictionId<T>(PredictionId rollbackId) where T : FxController
            {
                using (FxControllerEnumerator<T> enumerator = GetActiveFxInstancesEnumerator<T>())
                {
                    while (enumerator.MoveNext())
                    {
                        // Only instances of type T are checked, and only an exact PredictionId
                        // match is despawned and queued for release.
                        if (enumerator.Current.PredictionId == rollbackId)
                        {
                            enumerator.Current.Despawn();
                            QueueFxForRelease(enumerator.Current);
                        }
                    }
                }
            }

            public void SetAllPlayerTargetingFxEnabled(bool isEnabled = true)
            {
                // Only the range modes listed here are written. Any other mode reads as disabled
                // in IsPlayerTargetingFxEnabled unless SetPlayerTargetingFxEnabled sets it.
                isEnabledPlayerTargeting[RangeMode.Radius] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.AnyInSingleLane] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.AnyInSingleRow] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.LineSlash] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.BackSlash] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.Star] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.XSlash] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.Orthogonal] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.Select_AnyXFacingUnits] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.Select_AnyYFacingUnits] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.Circle] = isEnabled;
                isEnabledPlayerTargeting[RangeMode.Square] = isEnabled;
            }

            public void SetPlayerTargetingFxEnabled(RangeMode rangeMode, bool isEnabled)
            {
                isEnabledPlayerTargeting[rangeMode] = isEnabled;
            }

            //@NOTE - Used as a safety condition for check to ensure an entry exists for the specified RangeMode
            public bool IsPlayerTargetingFxEnabled(RangeMode rangeMode)
            {
                // A mode with no entry counts as disabled, so a lookup never throws for an unset
                // RangeMode.
                if (isEnabledPlayerTargeting.TryGetValue(rangeMode, out bool result))
                    return result;
                return false;
            }

            public void SetAllAiTargetingFxEnabled(bool isEnabled = true)
            {
                isFxEnabledAiTargeting[RangeMode.Radius] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.LinearLong] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.SquareBackCorner] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.BackSlash] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.Star] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.XSlash] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.Orthogonal] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.Circle] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.RandomEnemy_InNextRow] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.RandomEnemy_InEitherNeighboringSlot] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.Select_AnyXFacingUnits] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.AllEnemy_ThisY] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.AllEnemy_ThisX] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.AllEnemy_NextX] = isEnabled;
                isFxEnabledAiTargeting[RangeMode.Square] = isEnabled;
                
                // The all-AI toggle also drives the direct-attack flag, which is stored apart from
                // the per-mode table.
                isFxEnabledAiDirectAttackTargeting = isEnabled;
            }

            public void SetAiDirectAttackTargetingEnabled(bool isEnabled = true)
            {
                isFxEnabledAiDirectAttackTargeting = isEnabled;
            }

            public bool IsAiUnitTargetingFxEnabled(AIActionTimingType actionTiming, RangeMode rangeMode)
            {
                // Direct-attack timing ignores rangeMode entirely and answers from the single
                // direct-attack flag.
                if (actionTiming == AIActionTimingType.OnNextTurnDirectAttack)
                    return isFxEnabledAiDirectAttackTargeting;
                
                if (isFxEnabledAiTargeting.TryGetValue(rangeMode, out bool result))
                    return result;
                
                return false;
            }

            public bool IsUnitMovementFxEnabled { get; set; } = true;

            public bool IsEnvironmentalFxEnabled { get; set; } = true;

            public int GetKwillLoadBalancingFrameCounter()
            {
                // The counter advances before it is returned. Starting from 0 with a window of 4,
                // successive calls return 1, 2, 3, 0, 1.
                loadBalancingFrameCounter = (loadBalancingFrameCounter + 1) % kwillLoadBalancingFrameWindow;
                
                return loadBalancingFrameCounter;
            }

            public bool InNarrativeStageMode { get; set; } = false;

            public void InitializeVfxSystemAssetDataResource(ResourceRegistrySystem.State.IReadonly resourceSystemRo)
            {
                // If the resource is missing, fxPersistantPrefabPoolRoot keeps its previous value.
                // This should run before persistent pools are created, because that root is handed
                // to each new pool.
                assetDataResource = resourceSystemRo.GetResource<VisualEffectsSystemData>("VisualEffectsSystemData");
                if (assetDataResource != null)
                    fxPersistantPrefabPoolRoot = assetDataResource.transform;
            }

            public void OnFxControllerInstantiated(FxController instance)
            {
                // Passed to each persistent pool's constructor as its instantiation callback, so
                // every instance the pool creates gets a reference to this state.
                instance.VfxSystemInitController(this);
            }
            
            public void OnFxControllerDestroy(FxController instance)
            {
                // Unity's overloaded null check also treats already-destroyed objects as null, so
                // an instance destroyed earlier is skipped instead of being deinitialized twice.
                if(instance != null && instance.gameObject != null)
                {
                    instance.VfxSystemDeinitController();
                    UnityEngine.Object.Destroy(instance.gameObject);
                }
            }
            
            //---Private Functions---//
            private bool TryFindFxAssetGuidHandle(FxAssetCategory category, FxAssetTag tag, out Guid128Handle assetGuidHandle)
            {
                assetGuidHandle = Guid128Handle.Invalid;
                
                // The pools are not registered yet
                if(IsVfxSystemInitializing())
                    return false;

                // Without loaded asset data, no list is searched and the handle stays invalid.
                if (assetDataResource != null)
                {
                    foreach (PooledFxAssetList fxAssetList in assetDataResource.PooledFxAssetLists)
                    {
                        if (fxAssetList.Category == category)
                        {
                            // The search stops at the first list of the matching category that
                            // resolves the tag. If none does, the result is whatever the last
                            // TryGetAssetGuid wrote, and only a valid handle counts as found.
                            if (fxAssetList.TryGetAssetGuid(tag, out assetGuidHandle))
                                break;
                        }
                    }
                }

                return assetGuidHandle.IsValid;
            }
            
            private bool TryGetFxInstanceFromPool<T>(FxAssetCategory category, FxAssetTag tag, out Guid128Handle assetGuidHandle, out T typedInstance, bool isVisible = true) where T : FxController
            {
                if (TryFindFxAssetGuidHandle(category, tag, out assetGuidHandle) &&
                    TryGetFxInstanceFromPool(category, assetGuidHandle, out typedInstance, isVisible))
                {
                    // The tag is recorded on the instance only after both the GUID lookup and the
                    // pool retrieval succeed.
                    typedInstance.AssetTag = tag;
                    return true;
                }
                typedInstance = null;
                return false;
            }
            
            private bool TryGetFxInstanceFromPool<T>(FxAssetCategory category, Guid128Handle assetGuidHandle, out T typedInstance, bool isVisible = true) where T : FxController
            {
                typedInstance = null;
                
                // An invalid GUID is logged and rejected before the lock is taken.
                if(!assetGuidHandle.IsValid)
                {
                    Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Request to retreive Fx prefab with an invalid assetGuidHandle: {category} (type: {typeof(T).Name})");
                    return false;
                }
                
                // The pool dictionaries are read under prefabRequestLock, the same lock
                // TryCreateFxPoolForPersistentPrefab and HasFxPoolForAsset hold, so a pool being
                // added cannot race this lookup.
                lock (prefabRequestLock)
                {
                    FxController instance = null;
                    // Damage, Cosmetics and Temporary share tempFxPools, while Common uses the
                    // persistent pools. A category not listed here leaves instance null, which
                    // leads to the warning below and a false return.
                    switch (category)
                    {
                        case FxAssetCategory.Common:
                            if (!persistentFxPools.TryGetValue(assetGuidHandle, out ObjectPoolPrefabs<FxController> persistentPool))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Unable to retrieve pool for: {category} (type: {typeof(T).Name}) (GUID: {assetGuidHandle})");
                                return false;
                            }
                            instance = persistentPool.Retrieve(isVisible);
                            break;
                        case FxAssetCategory.Damage:
                        case FxAssetCategory.Cosmetics:
                        case FxAssetCategory.Temporary:
                            if (!tempFxPools.TryGetValue(assetGuidHandle, out ObjectPoolPrefabs<FxController> tempPool))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Unable to retrieve pool for: {category} (type: {typeof(T).Name}) (GUID: {assetGuidHandle})");
                                return false;
                            }
                            instance = tempPool.Retrieve(isVisible);
                            break;
                        case FxAssetCategory.UnitStatusEffect:
                            if (!statusEffectFxPools.TryGetValue(assetGuidHandle, out ObjectPoolPrefabs<FxStatusEffect> statusEffectPool))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Unable to retrieve pool for: {category} (type: {typeof(T).Name}) (GUID: {assetGuidHandle})");
                                return false;
                            }
                            instance = statusEffectPool.Retrieve(isVisible);
                            break;
                        case FxAssetCategory.StatResourceChange:
                            if (!statChangeFxPools.TryGetValue(assetGuidHandle, out ObjectPoolPrefabs<FxStatResourceChange> statChangePool))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Unable to retrieve pool for: {category} (type: {typeof(T).Name}) (GUID: {assetGuidHandle})");
                                return false;
                            }

                            instance = statChangePool.Retrieve(isVisible);
                            break;
                        case FxAssetCategory.UnitAbilities:
                            if (!abilityFxPools.TryGetValue(assetGuidHandle, out ObjectPoolPrefabs<FxAbility> abilityPool))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Unable to retrieve pool for: {category} (type: {typeof(T).Name}) (GUID: {assetGuidHandle})");
                                return false;
                            }

                            instance = abilityPool.Retrieve(isVisible);
                            break;
                    }
                    
                    if (instance != null)
                    {
                        // Category and GUID are set before the type check, so even a mismatched
                        // instance carries them when handed back through
                        // TryReleasePooledFxInstance.
                        instance.AssetType = category;
                        instance.AssetGuidHandle = assetGuidHandle;
                        if (instance is T instanceFx)
                        {
                            typedInstance = instanceFx;
                        }
                        else
                        {
                            Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Retrieved Fx prefab is not of the requested type: {typeof(T).Name} (GUID: {assetGuidHandle})");
                            // A retrieved instance of the wrong type goes straight back to its
                            // pool, and typedInstance stays null.
                            TryReleasePooledFxInstance(instance);
                        }
                    }
                    else
                    {
                        Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Unable to retrieve Fx prefab from pool: {category} (type: {typeof(T).Name}) (GUID: {assetGuidHandle})");
                    }
                }

                // Success is judged only by whether a correctly typed instance was obtained.
                return typedInstance != null;
            }

            public bool TryGetFxStatResourceInstanceFromPool(string statDataGuid, ResourceType resourceType, AmountFilter amountFilter, GameplayChangeContext gameplayFilter, EntityType sourceEntityFilter, ContextFilter contextFilter, out FxStatResourceChange instance)
            {
                // Gives back the first instance customized to the base ResourceInstance type that is nested within the StatFx
                Predicate<FxStatResourceChange> findMatchingResourceChangeInstance = fxInstance =>
                {
                    // Every filter except the gameplay context requires an exact match; the checks
                    // end with the stat GUID string.
                    if(fxInstance.ResourceChangedType != resourceType)
                        return false;
                    
                    if(fxInstance.AmountChangedFilter != amountFilter)
                        return false;
                    
                    // A Default gameplay filter on the instance matches any context. Otherwise at
                    // least one flag must overlap: an instance filtering on flags A|B matches a
                    // request with B but not one with only C. A request value of 0 therefore
                    // matches only Default instances.
                    if(fxInstance.GameplayContextFilter != GameplayChangeContext.Default && (fxInstance.GameplayContextFilter & gameplayFilter) == 0)
                        return false;
                    
                    if(fxInstance.SourceEntityFilter != sourceEntityFilter)
                        return false;
                    
                    if(fxInstance.CustomContextFilter != contextFilter)
                        return false;
                    
                    if(fxInstance.StatGuid != statDataGuid)
                        return false;
                        
                    return true;
                };
                
                // Pools are tried in enumeration order, and the first pool that both reports a
                // match and yields a non-null instance wins.
                foreach (KeyValuePair<Guid128Handle, ObjectPoolPrefabs<FxStatResourceChange>> kvPair in statChangeFxPools)
                {
                    if(kvPair.Value.Find(findMatchingResourceChangeInstance))
                    {
                        // The instance comes from Retrieve on the pool that Find matched. If
                        // Retrieve returns null, the search moves on to the next pool.
                        instance = kvPair.Value.Retrieve();
                        if(instance != null)
                        {
                            instance.AssetType = FxAssetCategory.StatResourceChange;
                            instance.AssetGuidHandle = kvPair.Key;
                            return true;
                        }
                    }
                }
                
                instance = null;
                return false;
            }

            private bool HasFxPoolForAsset(FxAssetCategory type, Guid128Handle assetGuidHandle)
            {
                // An invalid GUID, or a category the switch does not list, returns false.
                if (assetGuidHandle.IsValid)
                {
                    lock (prefabRequestLock)
                    {
                        // Routes categories to the same dictionaries as TryGetFxInstanceFromPool,
                        // so a true answer here means that retrieval will look in an existing
                        // pool.
                        switch (type)
                        {
                            case FxAssetCategory.Common:
                                return persistentFxPools.ContainsKey(assetGuidHandle);
                            case FxAssetCategory.Damage:
                            case FxAssetCategory.Cosmetics:
                            case FxAssetCategory.Temporary:
                                return tempFxPools.ContainsKey(assetGuidHandle);
                            case FxAssetCategory.UnitStatusEffect:
                                return statusEffectFxPools.ContainsKey(assetGuidHandle);
                            case FxAssetCategory.StatResourceChange:
                                return statChangeFxPools.ContainsKey(assetGuidHandle);
                            case FxAssetCategory.UnitAbilities:
                                return abilityFxPools.ContainsKey(assetGuidHandle);
                        }
                    }
                }

                return false;
            }
            
            private bool TryCreateFxPoolForPersistentPrefab(FxController prefab, Guid128Handle assetGuidHandle, uint startsize = 1, uint growsize = 0)
            {
                lock (prefabRequestLock)
                {
                    // A null prefab, or a GUID that already has a persistent pool, creates
                    // nothing. The existing pool is kept and Add never sees a duplicate key.
                    if (prefab != null && !persistentFxPools.TryGetValue(assetGuidHandle, out ObjectPoolPrefabs<FxController> pool))
                    {
                        // New pools are parented under fxPersistantPrefabPoolRoot and capped at
                        // DEFAULT_MAX_POOLSIZE. Each instance they create is initialised through
                        // OnFxControllerInstantiated.
                        pool = new ObjectPoolPrefabs<FxController>(prefab, fxPersistantPrefabPoolRoot, startsize, growsize, DEFAULT_MAX_POOLSIZE, OnFxControllerInstantiated);
                        persistentFxPools.Add(assetGuidHandle, pool);
                    }
                }
                return true;
            }
        }
    }
}
