/*
 * Keeps Addressables load handles for GameObject prefabs and Sprites, keyed first by owner id and
 * then by asset name, so callers can start loads, query their state, clone or fetch loaded results
 * and release them. A load call records its handle before awaiting. When the owner is an
 * EntityHandle, it posts an EventAssetLoaded to the given EventDB once the await resumes. The
 * TryInstantiate overloads only succeed once IsResourceLoadedImpl or IsSpriteLoadedImpl sees a
 * valid, finished, successful handle. Unload methods release handles and drop owners whose maps
 * become empty, and Dump renders both tables as text.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public class ClientAssetDB : ClientAssetDB.IReadonly
    {
        /// <summary>
        /// Name used when a caller loads, unloads or instantiates without naming the asset, so an
        /// owner with a single asset can ignore names altogether.
        /// </summary>
        public const string DEFAULT_ASSET_NAME = "default";

        /// <summary>
        /// Maps owner id to asset name to GameObject load handle. An entry is added the moment a
        /// load starts, so it also holds handles still in flight or that failed. An owner's inner
        /// map is never left empty, because loads add an entry right after creating it and the
        /// unload methods remove emptied maps.
        /// </summary>
        private Dictionary<IClientAssetOwnerId, Dictionary<string, ReplayAsyncOperationHandle<GameObject>>> _resourceLoadState = new Dictionary<IClientAssetOwnerId, Dictionary<string, ReplayAsyncOperationHandle<GameObject>>>();
        /// <summary>
        /// Same shape as _resourceLoadState, but for Sprite loads. The two tables are independent,
        /// so one owner and name can hold both a prefab and a sprite.
        /// </summary>
        private Dictionary<IClientAssetOwnerId, Dictionary<string, ReplayAsyncOperationHandle<Sprite>>> _spriteLoadState = new Dictionary<IClientAssetOwnerId, Dictionary<string, ReplayAsyncOperationHandle<Sprite>>>();

        /// <summary>
        /// The Count check also covers an owner map that exists but holds no entries.
        /// </summary>
        public bool HasAnyResource(IClientAssetOwnerId ownerId)
        {
            return _resourceLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap) && entityLoadedAssetMap.Count > 0;
        }

        public bool HasAnySprite(IClientAssetOwnerId ownerId)
        {
            return _spriteLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap) && entityLoadedAssetMap.Count > 0;
        }

        /// <summary>
        /// True as soon as a load has been requested for the name, even while it is pending or
        /// after it failed; IsResourceLoaded tells whether the result is usable.
        /// </summary>
        public bool HasResource(IClientAssetOwnerId ownerId, string assetName)
        {
            return _resourceLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap) && entityLoadedAssetMap.ContainsKey(assetName);
        }

        public bool HasSprite(IClientAssetOwnerId ownerId, string assetName)
        {
            return _spriteLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap) && entityLoadedAssetMap.ContainsKey(assetName);
        }

        /// <summary>
        /// Discards the handle that IsResourceLoadedImpl outputs and keeps only its valid, done and
        /// succeeded check.
        /// </summary>
        public bool IsResourceLoaded(IClientAssetOwnerId ownerId, string assetName)
        {
            return IsResourceLoadedImpl(ownerId, assetName, out _);
        }

        public bool IsSpriteLoaded(IClientAssetOwnerId ownerId, string assetName)
        {
            return IsSpriteLoadedImpl(ownerId, assetName, out _);
        }

        /// <summary>
        /// Starts loading the prefab at assetAddress under ownerId and assetName. Being async void,
        /// it returns to the caller at the first await and cannot be awaited; completion is
        /// signalled only by the EventAssetLoaded it posts. A name already present for the owner,
        /// loaded or pending, makes the call do nothing, even if assetAddress differs.
        /// </summary>
        public async void LoadResource(IClientAssetOwnerId ownerId, EventDB eventDB, string assetAddress, string assetName = DEFAULT_ASSET_NAME)
        {
            Log.Assert(LogGroups.AssetLoading, ownerId.IsValid);
            Log.Assert(LogGroups.AssetLoading, !string.IsNullOrEmpty(assetAddress));
            if (!_resourceLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap))
            {
                entityLoadedAssetMap = new Dictionary<string, ReplayAsyncOperationHandle<GameObject>>();
                _resourceLoadState[ownerId] = entityLoadedAssetMap;
            }

            if (!entityLoadedAssetMap.TryGetValue(assetName, out var loadedAsset))
            {
                // The handle is stored before the await, so a second call with the same name
                // during the load finds it and returns without starting a duplicate load or
                // posting a second event.
                entityLoadedAssetMap[assetName] = loadedAsset = new ReplayAsyncOperationHandle<GameObject>(Addressables.LoadAssetAsync<GameObject>(assetAddress));
                await loadedAsset.RecPlayAwait();
                // Only EntityHandle owners get an EventAssetLoaded; other IClientAssetOwnerId
                // kinds have to poll IsResourceLoaded.
                if (ownerId is EntityHandle entityId)
                {
                    eventDB.AddEvent(EventAssetLoaded.Create(entityId, assetName));
                }
            }
        }

        /// <summary>
        /// Sprite counterpart of LoadResource, using _spriteLoadState, with the same no-op rule for
        /// names already present and the same event posting.
        /// </summary>
        public async void LoadSprite(IClientAssetOwnerId ownerId, EventDB eventDB, string assetAddress, string assetName = DEFAULT_ASSET_NAME)
        {
            Log.Assert(LogGroups.AssetLoading, ownerId.IsValid);
            Log.Assert(LogGroups.AssetLoading, !string.IsNullOrEmpty(assetAddress));
            if (!_spriteLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap))
            {
                entityLoadedAssetMap = new Dictionary<string, ReplayAsyncOperationHandle<Sprite>>();
                _spriteLoadState[ownerId] = entityLoadedAssetMap;
            }

            if (!entityLoadedAssetMap.TryGetValue(assetName, out var loadedAsset))
            {
                entityLoadedAssetMap[assetName] = loadedAsset = new ReplayAsyncOperationHandle<Sprite>(Addressables.LoadAssetAsync<Sprite>(assetAddress));
                await loadedAsset.RecPlayAwait();
                if (ownerId is EntityHandle entityId)
                {
                    eventDB.AddEvent(EventAssetLoaded.Create(entityId, assetName));
                }
            }
        }

        /// <summary>
        /// Releases one handle through AddressablesRelease and forgets it; an unknown owner or name
        /// does nothing.
        /// </summary>
        public void UnloadResource(IClientAssetOwnerId ownerId, string assetName = DEFAULT_ASSET_NAME)
        {
            if (TryGetLoadedAsset(ownerId, assetName, out var entityLoadedAssetMap, out var loadedAsset))
            {
                loadedAsset.AddressablesRelease();
                entityLoadedAssetMap.Remove(assetName);
                // Removing the owner once its map is empty keeps owners with no assets from
                // accumulating in the table.
                if (entityLoadedAssetMap.Count == 0)
                {
                    _resourceLoadState.Remove(ownerId);
                }
            }
        }

        public void UnloadSprite(IClientAssetOwnerId ownerId, string assetName = DEFAULT_ASSET_NAME)
        {
            if (TryGetLoadedSprite(ownerId, assetName, out var entityLoadedAssetMap, out var loadedAsset))
            {
                loadedAsset.AddressablesRelease();
                entityLoadedAssetMap.Remove(assetName);
                if (entityLoadedAssetMap.Count == 0)
                {
                    _spriteLoadState.Remove(ownerId);
                }
            }
        }

        public void UnloadAllResources(IClientAssetOwnerId ownerId)
        {
            if (_resourceLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap))
            {
                // Handles are only read inside this loop. The map is cleared afterwards because
                // removing entries while enumerating Keys would throw InvalidOperationException.
                foreach (string assetName in entityLoadedAssetMap.Keys)
                {
                    if (TryGetLoadedAsset(ownerId, assetName, out var loadedAsset))
                    {
                        loadedAsset.AddressablesRelease();
                    }
                }

                entityLoadedAssetMap.Clear();
                if (entityLoadedAssetMap.Count == 0)
                {
                    _resourceLoadState.Remove(ownerId);
                }
            }
        }

        public void UnloadAllSprites(IClientAssetOwnerId ownerId)
        {
            if (_spriteLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap))
            {
                // Same read-then-clear order as UnloadAllResources, for the same enumeration
                // reason.
                foreach (string assetName in entityLoadedAssetMap.Keys)
                {
                    if (TryGetLoadedSprite(ownerId, assetName, out var loadedAsset))
                    {
                        loadedAsset.AddressablesRelease();
                    }
                }

                entityLoadedAssetMap.Clear();
                if (entityLoadedAssetMap.Count == 0)
                {
                    _spriteLoadState.Remove(ownerId);
                }
            }
        }

        /// <summary>
        /// Releases every GameObject handle of every owner, then empties the table in one step.
        /// Sprites are untouched, so a full teardown calls UnloadAllSpritesForEveryEntity as well.
        /// </summary>
        public void UnloadAllResourcesForEveryEntity()
        {
            foreach (var entityLoadedAssetMap in _resourceLoadState.Values)
            {
                foreach (ReplayAsyncOperationHandle<GameObject> loadedAsset in entityLoadedAssetMap.Values)
                {
                    loadedAsset.AddressablesRelease();
                }
            }

            _resourceLoadState.Clear();
        }

        public void UnloadAllSpritesForEveryEntity()
        {
            foreach (var entityLoadedAssetMap in _spriteLoadState.Values)
            {
                foreach (var loadedAsset in entityLoadedAssetMap.Values)
                {
                    loadedAsset.AddressablesRelease();
                }
            }

            _spriteLoadState.Clear();
        }

        /// <summary>
        /// Fills the caller's list rather than allocating one; the list is cleared first, so an
        /// unknown owner yields an empty list. Only GameObject names are searched, pending ones
        /// included. Example: names default, fx_hit and fx_trail with prefix fx_ give fx_hit and
        /// fx_trail, in dictionary enumeration order.
        /// </summary>
        public void GetAssetNamesWithPrefix(IClientAssetOwnerId ownerId, string prefix, List<string> assetNamesResult)
        {
            assetNamesResult.Clear();
            if (_resourceLoadState.TryGetValue(ownerId, out var entityLoadedAssetMap))
            {
                foreach (string assetName in entityLoadedAssetMap.Keys)
                {
                    if (assetName.StartsWith(prefix))
                    {
                        assetNamesResult.Add(assetName);
                    }
                }
            }
        }

        /// <summary>
        /// Clones the loaded prefab with Object.Instantiate. The clone belongs to the caller, while
        /// the prefab handle stays in the table until unloaded. Returns false with value null when
        /// the asset is unknown, pending or failed.
        /// </summary>
        public bool TryInstantiate(IClientAssetOwnerId ownerId, string assetName, out GameObject value)
        {
            bool didInstantiate = false;
            value = null;
            if (IsResourceLoadedImpl(ownerId, assetName, out var loadedAsset))
            {
                value = Object.Instantiate(loadedAsset.Result);
                didInstantiate = true;
            }
            return didInstantiate;
        }

        /// <summary>
        /// Unlike the GameObject overloads, this returns the loaded Sprite object itself rather
        /// than a clone, so every caller shares the one Sprite held by the handle.
        /// </summary>
        public bool TryInstantiate(IClientAssetOwnerId ownerId, string assetName, out Sprite value)
        {
            bool didInstantiate = false;
            value = null;
            if (IsSpriteLoadedImpl(ownerId, assetName, out var loadedAsset))
            {
                value = loadedAsset.Result;
                didInstantiate = true;
            }
            return didInstantiate;
        }

        /// <summary>
        /// Same as the basic overload but parents the clone under parent. The following overloads
        /// differ only in which Object.Instantiate variant they call.
        /// </summary>
        public bool TryInstantiate(IClientAssetOwnerId ownerId, string assetName, out GameObject value, Transform parent)
        {
            bool didInstantiate = false;
            value = null;
            if (IsResourceLoadedImpl(ownerId, assetName, out var loadedAsset))
            {
                value = Object.Instantiate(loadedAsset.Result, parent);
                didInstantiate = true;
            }
            return didInstantiate;
        }

        public bool TryInstantiate(IClientAssetOwnerId ownerId, string assetName, out GameObject value, Transform parent, bool instantiateInWorldSpace)
        {
            bool didInstantiate = false;
            value = null;
            if (IsResourceLoadedImpl(ownerId, assetName, out var loadedAsset))
            {
                value = Object.Instantiate(loadedAsset.Result, parent, instantiateInWorldSpace);
                didInstantiate = true;
            }
            return didInstantiate;
        }

        public bool TryInstantiate(IClientAssetOwnerId ownerId, string assetName, out GameObject value, Vector3 position, Quaternion rotation)
        {
            bool didInstantiate = false;
            value = null;
            if (IsResourceLoadedImpl(ownerId, assetName, out var loadedAsset))
            {
                value = Object.Instantiate(loadedAsset.Result, position, rotation);
                didInstantiate = true;
            }
            return didInstantiate;
        }

        public bool TryInstantiate(IClientAssetOwnerId ownerId, string assetName, out GameObject value, Vector3 position, Quaternion rotation, Transform parent)
        {
            bool didInstantiate = false;
            value = null;
            if (IsResourceLoadedImpl(ownerId, assetName, out var loadedAsset))
            {
                value = Object.Instantiate(loadedAsset.Result, position, rotation, parent);
                didInstantiate = true;
            }
            return didInstantiate;
        }

        /// <summary>
        /// These overloads forward DEFAULT_ASSET_NAME, matching loads made with the default
        /// parameter of LoadResource.
        /// </summary>
        public bool TryInstantiate(IClientAssetOwnerId ownerId, out GameObject value)
        {
            return TryInstantiate(ownerId, DEFAULT_ASSET_NAME, out value);
        }

        public bool TryInstantiate(IClientAssetOwnerId ownerId, out GameObject value, Transform parent)
        {
            return TryInstantiate(ownerId, DEFAULT_ASSET_NAME, out value, parent);
        }

        public bool TryInstantiate(IClientAssetOwnerId ownerId, out GameObject value, Transform parent, bool instantiateInWorldSpace)
        {
            return TryInstantiate(ownerId, DEFAULT_ASSET_NAME, out value, parent, instantiateInWorldSpace);
        }

        public bool TryInstantiate(IClientAssetOwnerId ownerId, out GameObject value, Vector3 position, Quaternion rotation)
        {
            return TryInstantiate(ownerId, DEFAULT_ASSET_NAME, out value, position, rotation);
        }

        public bool TryInstantiate(IClientAssetOwnerId ownerId, out GameObject value, Vector3 position, Quaternion rotation, Transform parent)
        {
            return TryInstantiate(ownerId, DEFAULT_ASSET_NAME, out value, position, rotation, parent);
        }

        /// <summary>
        /// Succeeds only for a handle that IsValid, IsDone and has Status Succeeded. A pending or
        /// failed handle still comes out in loadedAsset with a false result, so callers read
        /// loadedAsset.Result only when true is returned.
        /// </summary>
        private bool IsResourceLoadedImpl(IClientAssetOwnerId ownerId, string assetName, out ReplayAsyncOperationHandle<GameObject> loadedAsset)
        {
            bool isLoaded = false;
            if (TryGetLoadedAsset(ownerId, assetName, out loadedAsset))
            {
                if (loadedAsset.IsValid() && loadedAsset.IsDone && loadedAsset.Status == AsyncOperationStatus.Succeeded)
                {
                    isLoaded = true;
                }
            }
            return isLoaded;
        }

        private bool IsSpriteLoadedImpl(IClientAssetOwnerId ownerId, string assetName, out ReplayAsyncOperationHandle<Sprite> loadedAsset)
        {
            bool isLoaded = false;
            if (TryGetLoadedSprite(ownerId, assetName, out loadedAsset))
            {
                if (loadedAsset.IsValid() && loadedAsset.IsDone && loadedAsset.Status == AsyncOperationStatus.Succeeded)
                {
                    isLoaded = true;
                }
            }
            return isLoaded;
        }

        /// <summary>
        /// Shortcut over the four-argument lookup for callers that do not need the owner's inner
        /// map.
        /// </summary>
        private bool TryGetLoadedAsset(IClientAssetOwnerId ownerId, string assetName, out ReplayAsyncOperationHandle<GameObject> loadedAsset)
        {
            return TryGetLoadedAsset(ownerId, assetName, out var _, out loadedAsset);
        }

        private bool TryGetLoadedSprite(IClientAssetOwnerId ownerId, string assetName, out ReplayAsyncOperationHandle<Sprite> loadedAsset)
        {
            return TryGetLoadedSprite(ownerId, assetName, out var _, out loadedAsset);
        }

        private bool TryGetLoadedAsset(IClientAssetOwnerId ownerId, string assetName, out Dictionary<string, ReplayAsyncOperationHandle<GameObject>> entityLoadedAssetMap, out ReplayAsyncOperationHandle<GameObject> loadedAsset)
        {
            // Set to default first so the out parameter is defined when the owner lookup fails.
            loadedAsset = default;
            // When the owner is absent, && stops after the first TryGetValue, which leaves
            // entityLoadedAssetMap null.
            return _resourceLoadState.TryGetValue(ownerId, out entityLoadedAssetMap) && entityLoadedAssetMap.TryGetValue(assetName, out loadedAsset);
        }

        private bool TryGetLoadedSprite(IClientAssetOwnerId ownerId, string assetName, out Dictionary<string, ReplayAsyncOperationHandle<Sprite>> entityLoadedAssetMap, out ReplayAsyncOperationHandle<Sprite> loadedAsset)
        {
            loadedAsset = default;
            return _spriteLoadState.TryGetValue(ownerId, out entityLoadedAssetMap) && entityLoadedAssetMap.TryGetValue(assetName, out loadedAsset);
        }

        /// <summary>
        /// The header counts include every owner in each table, while DumpAssetDict lists only
        /// owners with entries. With full false, each owner gets one line with its asset count;
        /// with full true, each asset name and its handle's DebugName follow.
        /// </summary>
        public string Dump(bool full)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Dump {GetType().Name}:");
            sb.AppendLine($"  GameObjects ({_resourceLoadState.Count})");
            DumpAssetDict(_resourceLoadState, sb, full);

            sb.AppendLine($"  Sprites ({_spriteLoadState.Count})");
            DumpAssetDict(_spriteLoadState, sb, full);
            return sb.ToString();
        }

        /// <summary>
        /// Generic over the handle's result type, so the same routine prints both the GameObject
        /// and the Sprite tables.
        /// </summary>
        private static void DumpAssetDict<T>(Dictionary<IClientAssetOwnerId, Dictionary<string, ReplayAsyncOperationHandle<T>>> assetDict, StringBuilder sb, bool full)
        {
            foreach (KeyValuePair<IClientAssetOwnerId, Dictionary<string, ReplayAsyncOperationHandle<T>>> pair in assetDict)
            {
                // only println if there are assets
                if (pair.Value.Count > 0)
                {
                    sb.AppendLine($"    {pair.Key} ({pair.Value.Count})");

                    // only iterate over each assetName if we are dumping the full report, otherwise skip it.
                    if (full)
                    {
                        foreach (KeyValuePair<string, ReplayAsyncOperationHandle<T>> assetPair in pair.Value)
                        {
                            sb.AppendLine("      " + assetPair.Key + ", " + assetPair.Value.DebugName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Query-only view of the database: it offers the Has, IsLoaded, prefix lookup and Dump
        /// members, but no loading, unloading or instantiation.
        /// </summary>
        public interface IReadonly
        {
            bool HasAnyResource(IClientAssetOwnerId ownerId);
            bool HasAnySprite(IClientAssetOwnerId ownerId);

            bool HasResource(IClientAssetOwnerId ownerId, string assetName);
            bool HasSprite(IClientAssetOwnerId ownerId, string assetName);

            bool IsResourceLoaded(IClientAssetOwnerId ownerId, string assetName);
            bool IsSpriteLoaded(IClientAssetOwnerId ownerId, string assetName);

            void GetAssetNamesWithPrefix(IClientAssetOwnerId ownerId, string prefix, List<string> assetNamesResult);

            string Dump(bool full);
        }
    }
}
