/*
 * Keeps pools of visual-effect prefab instances, filled from prefabs loaded through Addressables
 * and keyed by a 128-bit asset handle. Loading runs either synchronously, waiting on the handle,
 * or asynchronously, where the pool is built later inside a deferred callback. Both paths check
 * the result, then route the prefab by category to one of the pool creators. Pool creation,
 * instance release and pool teardown all lock the shared prefabRequestLock, while load-handle
 * caches and instance-tracking lists are used without it. Separate calls release instances,
 * destroy pools and release loaded Addressables, so a caller picks how much to tear down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using LansaLix.Ares;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public partial class VisualEffectsSystem : EcsSystem<VisualEffectsSystem.Components>
    {
        public partial class State : State.IReadonly, State.IFxRequest
        {
            //------------------------------------------------------------------------------
            // fx instance management
            //------------------------------------------------------------------------------

            bool TryCreateFxStatChangePoolForPrefab(FxStatResourceChange prefab, Guid128Handle assetGuidHandle,
                uint startsize = 2, uint growsize = 1)
            {
                // Stat-change pools sit under the persistent pool root, and ClearPersistentFxPools
                // destroys them, not ClearTemporaryFxPools. The lock makes the check and the add
                // one step, so two callers cannot both add a pool for the same handle.
                lock (this.prefabRequestLock)
                {
                    // A null prefab or an existing key leaves the dictionary unchanged, yet the
                    // method still returns true.
                    if (prefab != null && !this.statChangeFxPools.ContainsKey(assetGuidHandle))
                    {
                        // DEFAULT_MAX_POOLSIZE caps every pool built in this file, and
                        // OnFxControllerInstantiated is handed to the pool for each instance it
                        // creates.
                        var pool = new ObjectPoolPrefabs<FxStatResourceChange>(prefab, this.fxPersistantPrefabPoolRoot,
                            startsize, growsize, DEFAULT_MAX_POOLSIZE,
                            OnFxControllerInstantiated);
                        this.statChangeFxPools.Add(assetGuidHandle, pool);
                    }
                }

                // The result means only that the call finished, not that a pool was added; callers
                // cannot tell a duplicate or null prefab from a new pool.
                return true;
            }

            /// <summary>
            /// Status-effect pools hang under the temporary root and are destroyed by
            /// ClearTemporaryFxPools; with the defaults a pool starts at 2 instances and grows by
            /// 1.
            /// </summary>
            private bool TryCreateFxPoolForStatusEffectPrefab(FxStatusEffect prefab, Guid128Handle assetGuidHandle,
                uint startsize = 2, uint growsize = 1)
            {
                lock (this.prefabRequestLock)
                {
                    if (prefab != null && !this.statusEffectFxPools.ContainsKey(assetGuidHandle))
                    {
                        var pool = new ObjectPoolPrefabs<FxStatusEffect>(prefab, this.fxTemporaryPrefabPoolRoot,
                            startsize, growsize, DEFAULT_MAX_POOLSIZE,
                            OnFxControllerInstantiated);
                        this.statusEffectFxPools.Add(assetGuidHandle, pool);
                    }
                }

                return true;
            }

            /// <summary>
            /// Builds the ability pool under the lock, then, for cast abilities, preloads their
            /// optional impact and victim effects.
            /// </summary>
            private bool TryCreateFxPoolForAbilityPrefab(FxAbility prefab, Guid128Handle assetGuidHandle,
                uint startsize = 2, uint growsize = 1)
            {
                lock (this.prefabRequestLock)
                {
                    if (prefab != null && !this.abilityFxPools.ContainsKey(assetGuidHandle))
                    {
                        var pool = new ObjectPoolPrefabs<FxAbility>(prefab, this.fxTemporaryPrefabPoolRoot, startsize,
                            growsize, DEFAULT_MAX_POOLSIZE,
                            OnFxControllerInstantiated);
                        this.abilityFxPools.Add(assetGuidHandle, pool);
                    }
                }

                // This runs outside the lock and even when the pool already existed; repeat calls
                // stay cheap because TryLoadFxSynchronous returns early once a GUID's handle is
                // cached.
                if (prefab is FxAbilityCast castAbility)
                {
                    // The impact effect is loaded into the UnitAbilities category with this pool's
                    // start and grow sizes, so it lands in abilityFxPools and needs an FxAbility
                    // component.
                    var impactFxGuid = (Guid128Handle)castAbility.AssetAddressOptionalImpactFx;
                    if (impactFxGuid.IsValid) this.TryLoadFxSynchronous(FxAssetCategory.UnitAbilities, impactFxGuid, startsize, growsize);
                    
                    // The victim effect goes to the Damage category, which puts it in tempFxPools;
                    // an invalid handle skips the load.
                    var victimFxGuid = (Guid128Handle)castAbility.AssetAddressOptionalVictimFx;
                    if (victimFxGuid.IsValid) this.TryLoadFxSynchronous(FxAssetCategory.Damage, victimFxGuid, startsize, growsize);
                }
                

                return true;
            }

            /// <summary>
            /// Temporary pools default to 1 instance with a grow size of 0, smaller than the other
            /// creators' defaults of 2 and 1. Damage, Cosmetics and Temporary all share
            /// tempFxPools.
            /// </summary>
            private bool TryCreateFxPoolForTempPrefab(FxController prefab, Guid128Handle assetGuidHandle,
                uint startsize = 1, uint growsize = 0)
            {
                lock (this.prefabRequestLock)
                {
                    if (prefab != null && !this.tempFxPools.ContainsKey(assetGuidHandle))
                    {
                        // Generic FxController pools take any controller prefab, so one dictionary
                        // serves three categories.
                        var pool = new ObjectPoolPrefabs<FxController>(prefab, this.fxTemporaryPrefabPoolRoot,
                            startsize, growsize, DEFAULT_MAX_POOLSIZE, OnFxControllerInstantiated);
                        this.tempFxPools.Add(assetGuidHandle, pool);
                    }
                }

                return true;
            }

            /// <summary>
            /// Hands an instance back to the pool chosen by its AssetType and AssetGuidHandle. It
            /// returns false when no matching pool exists or the instance is not the subclass that
            /// pool holds.
            /// </summary>
            private bool TryReleasePooledFxInstance(FxController instance)
            {
                lock (this.prefabRequestLock)
                {
                    // Categories with no case here, and UNKNOWN after its warning, fall through to
                    // the false result.
                    switch (instance.AssetType)
                    {
                        case FxAssetCategory.Common:
                            // Common instances go back to persistentFxPools, which
                            // ReleaseAllPersistentFxPoolInstances and ClearPersistentFxPools also
                            // handle.
                            if (this.persistentFxPools.TryGetValue(instance.AssetGuidHandle, out var persistentPool))
                            {
                                persistentPool.Release(instance);
                                return true;
                            }

                            break;

                        case FxAssetCategory.UnitAbilities:
                            // The type test is needed because abilityFxPools holds FxAbility
                            // pools; an UnitAbilities instance that is a plain FxController cannot
                            // be returned and yields false.
                            if (instance is FxAbility abilityFx &&
                                this.abilityFxPools.TryGetValue(instance.AssetGuidHandle, out var abilityPool))
                            {
                                abilityPool.Release(abilityFx);
                                return true;
                            }

                            break;

                        case FxAssetCategory.UnitStatusEffect:
                            if (instance is FxStatusEffect statusFx &&
                                this.statusEffectFxPools.TryGetValue(instance.AssetGuidHandle, out var statusPool))
                            {
                                statusPool.Release(statusFx);
                                return true;
                            }

                            break;

                        // These three categories share tempFxPools, matching how both load paths
                        // build their pools, so the category alone does not pick among them.
                        case FxAssetCategory.Damage:
                        case FxAssetCategory.Cosmetics:
                        case FxAssetCategory.Temporary:
                            if (this.tempFxPools.TryGetValue(instance.AssetGuidHandle, out var tempPool))
                            {
                                tempPool.Release(instance);
                                return true;
                            }

                            break;

                        // For example, an FxStatResourceChange whose handle was never pooled fails
                        // TryGetValue, breaks out and the method returns false.
                        case FxAssetCategory.StatResourceChange:
                            if (instance is FxStatResourceChange resourceFx &&
                                this.statChangeFxPools.TryGetValue(instance.AssetGuidHandle, out var resouceFxPool))
                            {
                                resouceFxPool.Release(resourceFx);
                                return true;
                            }

                            break;
                        
                        // Logs the instance's DebugName so an untagged effect can be found;
                        // nothing is released.
                        case FxAssetCategory.UNKNOWN:
                            Log.Warning(LogGroups.Gameplay,
                                $"[VfxSystem] Attempting to release Fx instance with (FxAssetType == UNKNOWN): {instance.DebugName}");
                            break;
                    }
                }

                // Reached on any miss, so a false result means the instance stayed out of every
                // pool.
                return false;
            }




            
            /// <summary>
            /// Records a spawned instance as active and builds its handle from the instance's
            /// SpawnId plus the given category and asset handle. The handle is returned through an
            /// out parameter.
            /// </summary>
            public void TrackFxInstance(FxController instance, FxAssetCategory type, FxDespawnMode mode, Guid128Handle assetGuidHandle, out FxHandle handle)
            {
                // The handle carries the category and asset handle, not a reference to the
                // instance, so a later lookup must match on SpawnId.
                handle = new FxHandle(instance.SpawnId, type, assetGuidHandle);
                instance.DespawnMode = mode;
                // The instance is only added to the active list; removing it from that list on
                // despawn happens elsewhere.
                this.activeFxInstances.List.Add(instance);
            }

            /// <summary>
            /// Queued instances wait here until a caller reads GetFxQueuedForRelease and then calls
            /// ClearFxReleaseQueue.
            /// </summary>
            public void QueueFxForRelease(FxController instance)
            {
                this.inactiveFxControlInstances.Add(instance);
            }

            /// <summary>
            /// The live list comes back, not a copy, so changes the caller makes show up in the
            /// queue and the next ClearFxReleaseQueue empties what the caller holds.
            /// </summary>
            public List<FxController> GetFxQueuedForRelease()
            {
                return inactiveFxControlInstances; 
            }

            public void ClearFxReleaseQueue()
            { 
                this.inactiveFxControlInstances.Clear(); 
            }

            /// <summary>
            /// Empties the active list, the release queue and abilityPlayedTrackingList without
            /// returning any instance to a pool; pooled objects stay checked out until a pool-level
            /// ReleaseAll or DestroyAll.
            /// </summary>
            public void ClearFxInstanceTracking()
            {
                this.activeFxInstances.List.Clear();
                this.inactiveFxControlInstances.Clear();
                this.abilityPlayedTrackingList.Clear();
            }




            //------------------------------------------------------------------------------
            // asset pool management
            //------------------------------------------------------------------------------


            public void ClearTemporaryFxPools()
            {
                // Tears down the status-effect, ability and temporary pools. Each pool first takes
                // back every instance and then destroys them, passing OnFxControllerDestroy,
                // before its dictionary is emptied.
                lock (this.prefabRequestLock)
                {
                    // After this method, releasing one of the old instances finds no pool and
                    // returns false.
                    foreach (var pool in this.statusEffectFxPools.Values)
                    {
                        pool.ReleaseAll();
                        pool.DestroyAll(OnFxControllerDestroy);
                    }

                    this.statusEffectFxPools.Clear();

                    foreach (var pool in this.abilityFxPools.Values)
                    {
                        pool.ReleaseAll();
                        pool.DestroyAll(OnFxControllerDestroy);
                    }

                    this.abilityFxPools.Clear();

                    foreach (var pool in this.tempFxPools.Values)
                    {
                        pool.ReleaseAll();
                        pool.DestroyAll(OnFxControllerDestroy);
                    }

                    this.tempFxPools.Clear();
                }
            }

            /// <summary>
            /// Returns every instance of the stat-change and Common pools but keeps the pools and
            /// their instances, so later spawns can reuse them without loading again.
            /// </summary>
            public void ReleaseAllPersistentFxPoolInstances()
            {
                lock (this.prefabRequestLock)
                {
                    // Stat-change pools are paired with persistentFxPools here and in
                    // ClearPersistentFxPools, never with the temporary set.
                    foreach (var pool in this.statChangeFxPools.Values)
                    {
                        pool.ReleaseAll();
                    }

                    foreach (var pool in this.persistentFxPools.Values)
                    {
                        pool.ReleaseAll();
                    }
                }
            }

            /// <summary>
            /// Same release-then-destroy order as ClearTemporaryFxPools, applied to the stat-change
            /// and Common pools, which are then removed so a later load can build them again.
            /// </summary>
            public void ClearPersistentFxPools()
            {
                lock (this.prefabRequestLock)
                {
                    foreach (var pool in this.statChangeFxPools.Values)
                    {
                        pool.ReleaseAll();
                        pool.DestroyAll(OnFxControllerDestroy);
                    }

                    this.statChangeFxPools.Clear();

                    foreach (var pool in this.persistentFxPools.Values)
                    {
                        pool.ReleaseAll();
                        pool.DestroyAll(OnFxControllerDestroy);
                    }

                    this.persistentFxPools.Clear();
                }
            }

            /// <summary>
            /// Releases every cached handle from loadedFxPrefabs, the cache both
            /// TryLoadFxSynchronous and TryLoadFxAsync fill, then empties it so the next load for
            /// the same key starts a new Addressables request.
            /// </summary>
            public void ReleaseTemporaryLoadedFxAddressables()
            {
                foreach (var p in this.loadedFxPrefabs)
                {
                    // Pools built from these prefabs are not touched here, so
                    // ClearTemporaryFxPools is the call that destroys their instances.
                    p.Value.AddressablesRelease();
                }

                this.loadedFxPrefabs.Clear();

                // Unity's Resources.UnloadUnusedAssets then frees assets nothing references any
                // more; it runs once, after all handles are released.
                Resources.UnloadUnusedAssets();
            }

            /// <summary>
            /// Does the same for loadedPersistentFxPrefabs, the cache only TryLoadPersistentFxAsync
            /// fills.
            /// </summary>
            public void ReleaseLoadedPersistentFxAddressables()
            {
                foreach (var p in this.loadedPersistentFxPrefabs)
                {
                    p.Value.AddressablesRelease();
                }

                this.loadedPersistentFxPrefabs.Clear();

                Resources.UnloadUnusedAssets();
            }



            //------------------------------------------------------------------------------
            // asset loading
            //
            // fx assets by their address (scene ref)
            //------------------------------------------------------------------------------


            public bool TryLoadPersistentFxAsync(FxAssetCategory type, string assetAddress, uint poolSizeStart = 1,
                uint poolSizeGrow = 1)
            {
                // Unlike TryLoadFxAsync, this path makes no initialization check and caches in
                // loadedPersistentFxPrefabs; a null or empty address returns false before anything
                // is stored.
                if (string.IsNullOrEmpty(assetAddress)) return false;
                // A start size of 0 becomes 1 and 3 stays 3, so a new pool always starts with at
                // least one instance.
                poolSizeStart = (uint)Mathf.Max(poolSizeStart, 1);

                // A cached address returns true at once, so calling twice for the same address
                // starts only one load and builds at most one pool.
                if (!this.loadedPersistentFxPrefabs.TryGetValue(assetAddress, out var loadedAsset))
                {
                    try
                    {
                        // The handle is cached before the load finishes, so calls made while it is
                        // still pending already see it as loaded.
                        this.loadedPersistentFxPrefabs[assetAddress] =
                            loadedAsset = new(Addressables.LoadAssetAsync<GameObject>(assetAddress));
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogGroups.AssetLoading, CoreUtil.FormatExceptionString("VfxSystem", $"Error Loading asset: {assetAddress}", e));
                        return false;
                    }
                    
                    // Not awaited: the method returns while the load runs, and the pool is built
                    // later in a deferred callback.
                    TryLoadFxAsync_AwaitComplete(loadedAsset, assetAddress, type, poolSizeStart, poolSizeGrow);
                }

                // True means a load is pending or already cached, not that a pool exists yet.
                return true;
            }
            
            
            /// <summary>
            /// Sometimes it's 'easier' to get fx assets on the fly using
            /// their asset GUIDs
            /// </summary>
            bool TryLoadFxSynchronous(FxAssetCategory type, Guid128Handle assetGuidHandle, uint poolSizeStart = 1,
                uint poolSizeGrow = 1)
            {
                // The profiling sample covers the whole method, including the blocking wait for
                // the load.
                using (new ProfilingUtils.Sample("VisualEffecsSystemAssets.TryLoadFxSynchronous"))
                {
                    // An invalid handle fails at once, before any log or load.
                    if (assetGuidHandle.IsValid == false) return false;
                
                    // During initialization the request is logged and refused rather than queued,
                    // so the caller has to ask again later.
                    if (IsVfxSystemInitializing())
                    {
                        Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Skipping Load request for Fx prefab {assetGuidHandle}: System is still initializing");
                        return false;
                    }
                
                    // The handle is turned into an asset GUID string, which serves both as the
                    // Addressables key and as the key in loadedFxPrefabs.
                    var assetGuid = assetGuidHandle.ToAssetGuidString();
                    // A cached GUID returns true without building a pool, even if an earlier
                    // attempt for it failed.
                    if (!this.loadedFxPrefabs.TryGetValue(assetGuid, out var handle))
                    {
                        GameObject loadedAsset = null;
                        try
                        {
                            // The handle is stored before the wait, so the cache entry already
                            // exists if WaitForCompletion throws.
                            this.loadedFxPrefabs[assetGuid] =
                                handle = new(Addressables.LoadAssetAsync<GameObject>(assetGuid));
                            
                            // WaitForCompletion blocks the calling thread until the asset is
                            // loaded.
                            loadedAsset = handle.WaitForCompletion();
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogGroups.AssetLoading,CoreUtil.FormatExceptionString("VfxSystem", $"Error Loading asset: {assetGuid}", e));
                            return false;
                        }
                        
                        // An invalid handle is checked apart from a failed status, because the
                        // status is only read after the handle is known to be valid.
                        if (!handle.IsValid())
                        {
                            Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Discarding TryLoadFxSynchronous attempt for asset GUID '{(string.IsNullOrEmpty(assetGuid) ? "(unknown)" : assetGuid)}', operation handle invalid");
                            return false;
                        }

                        // A load counts as good only when the status is Succeeded and a GameObject
                        // came back.
                        if (handle.Status != AsyncOperationStatus.Succeeded || loadedAsset == null)
                        {
                            Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Failed to load FX prefab: {handle.DebugName}");
                            return false;
                        }

                        // The same floor of 1 applies on this path, so a caller passing 0 still
                        // gets one instance.
                        poolSizeStart = (uint)Mathf.Max(poolSizeStart, 1);

                        // Stays false for categories with no case below, such as
                        // StatResourceChange here, so those end in the failure warning.
                        var createState = false;
                        // The category picks the component the prefab must carry and the pool
                        // dictionary it goes into; a missing component logs a warning and leaves
                        // createState false.
                        switch (type)
                        {
                            case FxAssetCategory.Common:
                                if (!loadedAsset.TryGetComponent(out FxController persistantPrefab))
                                {
                                    Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxController)}) component needed for '{type}' pools: {handle.DebugName}");
                                }
                                else
                                {
                                    createState = TryCreateFxPoolForPersistentPrefab(persistantPrefab, assetGuidHandle,
                                        poolSizeStart, poolSizeGrow);
                                }

                                break;
                            
                            case FxAssetCategory.Damage:
                            case FxAssetCategory.Cosmetics:
                            case FxAssetCategory.Temporary:
                                if (!loadedAsset.TryGetComponent(out FxController tempPrefab))
                                {
                                    Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxController)}) component needed for '{type}' pools: {handle.DebugName}");
                                }
                                else
                                {
                                    createState = TryCreateFxPoolForTempPrefab(tempPrefab, assetGuidHandle, poolSizeStart,
                                        poolSizeGrow);
                                }

                                break;

                            case FxAssetCategory.UnitAbilities:
                                if (!loadedAsset.TryGetComponent(out FxAbility abilityPrefab))
                                {
                                    Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxAbility)}) component needed for '{type}' pools: {handle.DebugName}");
                                }
                                else
                                {
                                    createState = TryCreateFxPoolForAbilityPrefab(abilityPrefab, assetGuidHandle,
                                        poolSizeStart, poolSizeGrow);
                                }

                                break;
                            case FxAssetCategory.UnitStatusEffect:
                                if (!loadedAsset.TryGetComponent(out FxStatusEffect statusEffectFxPrefab))
                                {
                                    Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxStatusEffect)}) component needed for '{type}' pools: {handle.DebugName}");
                                }
                                else
                                {
                                    createState = TryCreateFxPoolForStatusEffectPrefab(statusEffectFxPrefab,
                                        assetGuidHandle, poolSizeStart, poolSizeGrow);
                                }

                                break;

                        }

                        // Reached for a missing component or an unhandled category; the handle
                        // stays in loadedFxPrefabs.
                        if (!createState)
                        {
                            Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Failed to create pool for FX prefab: {handle.DebugName}");
                            return false;
                        }
                    }
                    
                    // Also reached when the GUID was already cached, where no pool work is done.
                    return true;
                }
            }
            

            /// <summary>
            /// Starts a non-blocking load keyed by address, sharing loadedFxPrefabs with the
            /// synchronous path.
            /// </summary>
            public bool TryLoadFxAsync(FxAssetCategory type, string assetAddress, uint poolSizeStart = 1, uint poolSizeGrow = 1)
            {
                if (string.IsNullOrEmpty(assetAddress)) return false;
                
                // Refuses to start while the system initializes and, unlike TryLoadFxSynchronous,
                // logs nothing.
                if (IsVfxSystemInitializing())
                {
                    return false;
                }

                // For example, poolSizeStart 0 becomes 1 here; it is clamped again inside the
                // deferred callback.
                poolSizeStart = (uint) Mathf.Max(poolSizeStart, 1);

                // An address that is already cached returns true without starting a second load.
                if (!this.loadedFxPrefabs.TryGetValue(assetAddress, out var loadedAsset))
                {
                    try
                    {
                        this.loadedFxPrefabs[assetAddress] =
                            loadedAsset = new(Addressables.LoadAssetAsync<GameObject>(assetAddress));
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogGroups.AssetLoading,CoreUtil.FormatExceptionString("VfxSystem", $"Error Loading asset: {assetAddress}", e));
                        return false;
                    }
                    
                    // Runs in the background; any failure shows up only as a later log, not in
                    // this method's result.
                    TryLoadFxAsync_AwaitComplete(loadedAsset, assetAddress, type, poolSizeStart, poolSizeGrow);
                }

                // A true result means only that the load was started or already cached.
                return true;
            }

            /// <summary>
            /// An async void method, so the caller cannot await it and an exception it throws does
            /// not come back to the caller. It waits for the load, then queues the check and pool
            /// creation on DeferredCallbacks, so the pools are changed when those callbacks run
            /// rather than where the await resumes.
            /// </summary>
            async void TryLoadFxAsync_AwaitComplete(ReplayAsyncOperationHandle<GameObject> loadedAsset, string assetAddress, FxAssetCategory type, uint poolSizeStart,
                uint poolSizeGrow)
            {
                // RecPlayAwait is the awaiting call both load paths use on a
                // ReplayAsyncOperationHandle.
                await loadedAsset.RecPlayAwait();

                // The callback's argument goes unused; everything it needs is captured from this
                // method's parameters.
                this.DeferredCallbacks.AddCallback(_ =>
                {
                    // The handle may have become invalid before the callback runs, for example
                    // once ReleaseTemporaryLoadedFxAddressables has released it, so it is checked
                    // again here.
                    if (loadedAsset.IsValid() == false)
                    {
                        Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Discarding TryLoadFxAsync attempt for asset GUID '{(string.IsNullOrEmpty(assetAddress) ? "(unknown)" : assetAddress)}', operation handle invalid");
                        return;
                    }
                    
                    // Result is read only after IsValid has passed.
                    var prefab = loadedAsset.Result;

                    // A failed status or a null prefab ends the callback with a warning, and
                    // nothing is returned to the caller.
                    if (loadedAsset.Status != AsyncOperationStatus.Succeeded || prefab == null)
                    {
                        Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Failed to load FX prefab: {loadedAsset.DebugName}");
                        return;
                    }

                    // The address string is converted into the handle used as the pool key, so an
                    // instance is only found at release time if its AssetGuidHandle matches this
                    // key.
                    var assetGuidHandle = (Guid128Handle) assetAddress;
                    poolSizeStart = (uint)Mathf.Max(poolSizeStart, 1);

                    // Unlike TryLoadFxSynchronous, this switch also covers StatResourceChange.
                    var createState = false;
                    switch (type)
                    {
                        case FxAssetCategory.Common:
                            if (!prefab.TryGetComponent(out FxController persistantPrefab))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxController)}) component needed for '{type}' pools: {loadedAsset.DebugName}");
                            }
                            else
                            {
                                createState = TryCreateFxPoolForPersistentPrefab(persistantPrefab, assetGuidHandle,
                                    poolSizeStart, poolSizeGrow);
                            }

                            break;

                        case FxAssetCategory.Damage:
                        case FxAssetCategory.Cosmetics:
                        case FxAssetCategory.Temporary:
                            if (!prefab.TryGetComponent(out FxController tempPrefab))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxController)}) component needed for '{type}' pools: {loadedAsset.DebugName}");
                            }
                            else
                            {
                                createState = TryCreateFxPoolForTempPrefab(tempPrefab, assetGuidHandle, poolSizeStart,
                                    poolSizeGrow);
                            }

                            break;

                        case FxAssetCategory.UnitAbilities:
                            if (!prefab.TryGetComponent(out FxAbility abilityPrefab))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxAbility)}) component needed for '{type}' pools: {loadedAsset.DebugName}");
                            }
                            else
                            {
                                createState = TryCreateFxPoolForAbilityPrefab(abilityPrefab, assetGuidHandle,
                                    poolSizeStart, poolSizeGrow);
                            }

                            break;

                        case FxAssetCategory.UnitStatusEffect:
                            if (!prefab.TryGetComponent(out FxStatusEffect statusEffectFxPrefab))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxStatusEffect)}) component needed for '{type}' pools: {loadedAsset.DebugName}");
                            }
                            else
                            {
                                createState = TryCreateFxPoolForStatusEffectPrefab(statusEffectFxPrefab,
                                    assetGuidHandle,
                                    poolSizeStart, poolSizeGrow);
                            }

                            break;
                        
                        // Stat-change prefabs need an FxStatResourceChange component and go into
                        // the persistent-rooted statChangeFxPools.
                        case FxAssetCategory.StatResourceChange:
                            if (!prefab.TryGetComponent(out FxStatResourceChange resourceFxPrefab))
                            {
                                Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Prefab missing ({nameof(FxStatResourceChange)}) component needed for '{type}' pools: {loadedAsset.DebugName}");
                            }
                            else
                            {
                                createState = TryCreateFxStatChangePoolForPrefab(resourceFxPrefab,
                                    assetGuidHandle,
                                    poolSizeStart, poolSizeGrow);
                            }

                            break;
                    }

                    // A failure here is only logged, with the prefab name; the loaded handle stays
                    // cached.
                    if (!createState)
                    {
                        Log.Warning(LogGroups.AssetLoading, $"[VfxSystem] Failed to create pool for FX prefab: {prefab.name}");
                    }
                });
            }
        }
    }
}
