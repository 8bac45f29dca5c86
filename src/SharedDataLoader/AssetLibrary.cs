/*
 * Maps the entries of an asset manifest to lazily loaded asset objects and hands them out by name,
 * data id, asset id or data type. Initialize must run first: it builds the manifest through the
 * subclass and fills the lookup dictionaries that the other lookups read. A request for an entry
 * with no attached asset goes to LoadAsset, which creates the object, registers it on its entry
 * and then drains a queue holding that asset and any asset the deserializers add, each read from
 * the subclass as binary data or YAML text. Loaded objects stay on their manifest entries, so
 * later requests return the same instance until Clear detaches them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LansaLix.Ares.SharedSOs;

#nullable enable

namespace LansaLix.SharedDataLoader
{
    public abstract class AssetLibrary
    {
        bool _initialized;
        bool _buildFbMode;
        AssetLibraryManifest? _manifest;
        /// <summary>
        /// Holds only entries whose file id equals DefaultObjectFileID.
        /// </summary>
        Dictionary<string, AssetLibraryManifest.Entry>? _nameToEntry;
        Dictionary<AssetID, AssetLibraryManifest.Entry>? _assetIDToEntry;
        Dictionary<string, AssetLibraryManifest.Entry>? _dataIdToEntry;
        Dictionary<Type, List<AssetLibraryManifest.Entry>>? _baseDataTypeToEntries;
        /// <summary>
        /// Caches, per requested type, the list built by CreateDataList, so each type's list is
        /// built once.
        /// </summary>
        Dictionary<Type, object>? _baseDataTypeToBaseDatas;
        TimeSpan _loadingTimeSoFar;
        /// <summary>
        /// Counts every entry deserialized by LoadAsset, including referenced entries loaded along
        /// the way.
        /// </summary>
        int _numEntriesLoaded;

        public bool TraceLoadingAssets { get; set; }
        /// <summary>
        /// Passed to every binary deserializer this library opens.
        /// </summary>
        protected ClassFieldCache _fieldCache = new ClassFieldCache();

        QuestRegistry? _questRegistry;

        /// <summary>
        /// Entries with this file id are the only ones reachable through GetOrLoadAsset by name.
        /// </summary>
        static long DefaultObjectFileID = 11400000;

        public AssetLibrary(bool buildFbMode)
        {
            _buildFbMode = buildFbMode;
        }

        public void Initialize()
        {
            // Repeated calls do nothing, so the manifest and dictionaries are built once.
            if (_initialized)
            {
                return;
            }

            _manifest = CreateManifest();

            InitDictionaries();

            // Runs after InitDictionaries because loading GlobalGameData needs the name lookup; in
            // build mode no quest registry is made.
            if (!_buildFbMode)
            {
                _questRegistry = new QuestRegistry(GetOrLoadGlobalGameData());
            }

            _initialized = true;
        }

        protected abstract AssetLibraryManifest CreateManifest();
        protected abstract YamlTextResult LoadYamlTextOrBinary(AssetLibraryManifest.Entry entry);

        /// <summary>
        /// Subclasses return true to have YAML loads also produce a binary copy for
        /// WriteBinaryToCacheFile.
        /// </summary>
        protected virtual bool ShouldWriteBinary()
        {
            return false;
        }

        protected virtual void WriteBinaryToCacheFile(SoBinarySerializer binarySerializer, AssetLibraryManifest.Entry? entry)
        {
        }

        /// <summary>
        /// Returns the number of entries loaded by the asset libary. This is needed because some entries
        /// are imported (ie not owned by this library) but may not be utilized.
        /// </summary>
        public int GetNumEntriesLoaded()
        {
            return _numEntriesLoaded;
        }

        /// <summary>
        /// Detaches loaded objects so the next request reloads them; dictionaries, the per-type
        /// lists in _baseDataTypeToBaseDatas and _numEntriesLoaded are left as they are.
        /// </summary>
        public void Clear()
        {
            foreach (var entry in _manifest.entries)
            {
                entry.asset = null;
            }
        }

        void InitDictionaries()
        {
            Log.Info(LogGroups.Engine, $"Begin creating asset library dictionaries - manifest entry count: {_manifest.entries.Count}");
            _nameToEntry = new Dictionary<string, AssetLibraryManifest.Entry>();
            _dataIdToEntry = new Dictionary<string, AssetLibraryManifest.Entry>();
            _baseDataTypeToEntries = new Dictionary<Type, List<AssetLibraryManifest.Entry>>();
            _baseDataTypeToBaseDatas = new Dictionary<Type, object>();
            foreach (var entry in _manifest.entries)
            {
                // Only entries with the default file id are indexed by name; a later entry with
                // the same name replaces an earlier one.
                if (entry.assetID._fileID == DefaultObjectFileID)
                {
                    _nameToEntry[entry.name] = entry;
                }
                // Entries with a null or empty data id are not indexed; for a repeated data id the
                // last entry wins.
                if (!string.IsNullOrEmpty(entry.dataId))
                {
                    _dataIdToEntry[entry.dataId] = entry;
                }
                // Grouped under the entry's exact classType, so GetDataList<T> finds only entries
                // whose class is exactly T, not subclasses of it.
                if (typeof(BaseData).IsAssignableFrom(entry.classType))
                {
                    if (!_baseDataTypeToEntries.TryGetValue(entry.classType, out var entries))
                    {
                        entries = new List<AssetLibraryManifest.Entry>();
                        _baseDataTypeToEntries.Add(entry.classType, entries);
                    }
                    entries.Add(entry);
                }
            }

            // ToDictionary throws on a duplicate key, so every manifest entry needs a distinct
            // guid and file id pair.
            _assetIDToEntry = _manifest.entries.ToDictionary(entry => entry.assetID);
            Log.Info(LogGroups.Engine, $"End creating asset library dictionaries");
        }

        public GlobalGameData GetOrLoadGlobalGameData()
        {
            // Falls back to a new default instance when the asset is missing or of another type.
            return GetOrLoadAsset<GlobalGameData>("GlobalTuning/GlobalGameData") ?? new GlobalGameData();
        }

        public QuestRegistry GetQuestRegistry()
        {
            // Null when Initialize has not run or the library is in build mode.
            return _questRegistry!;
        }

        public T? GetOrLoadAsset<T>(string name) where T : UnityEngine.UnityAsset
        {
            // A missing name and an asset of another type both give null and fire the assert.
            T? asset = FindEntryFromName(name) is AssetLibraryManifest.Entry entry ? GetOrLoadAsset(entry) as T : null;
            Log.Assert(LogGroups.AssetLoading, asset != null, name);
            return asset;
        }

        public bool TryGetData<T>(string dataId, out T baseDataOut, bool expectToFind = true) where T : class
        {
            T? baseData = null;

            AssetLibraryManifest.Entry? entry = null;
            // Null, empty or whitespace ids count as not found without touching the dictionary.
            if (!string.IsNullOrWhiteSpace(dataId) && _dataIdToEntry.TryGetValue(dataId, out entry))
            {
                baseData = GetOrLoadAsset(entry) as T;
            }

            // Only asserts when the caller expects the id; "???" marks an id with no manifest
            // entry.
            bool assert = expectToFind && baseData == null;
            if (assert)
            {
                Log.Assert(LogGroups.AssetLoading, !assert, $"guid {dataId} data type {entry?.className ?? "???"}, cast to {typeof(T)}");
            }

            baseDataOut = baseData;
            return baseData != null;
        }

        /// <summary>
        /// Appends to results without clearing them; with includeNullOnFailure the positions stay
        /// aligned, so ids [a, x, c] with x missing give [A, null, C] and return false.
        /// </summary>
        public bool TryGetDataList<T>(List<string> dataIds, List<T> results, bool expectToFind = true, bool includeNullOnFailure = false)
            where T : BaseData
        {
            var allFound = true;
            foreach (var dataId in dataIds)
            {
                if (TryGetData<T>(dataId, out var baseData, expectToFind))
                {
                    results.Add(baseData);
                }
                else
                {
                    if (includeNullOnFailure)
                    {
                        results.Add(null);
                    }

                    allFound = false;
                }
            }
            return allFound;
        }

        public bool TryGetDataList<T>(IEnumerable<string> dataIds, List<T> results, bool expectToFind = true, bool includeNullOnFailure = false)
            where T : BaseData
        {
            bool allFound = true;
            // A List<string> goes to the other overload; any other sequence is walked here with
            // the same rules.
            if (dataIds is List<string> dataIdsList)
            {
                allFound = TryGetDataList(dataIdsList, results, expectToFind, includeNullOnFailure);
            }
            else
            {
                foreach (var dataId in dataIds)
                {
                    if (TryGetData<T>(dataId, out var baseData, expectToFind))
                    {
                        results.Add(baseData);
                    }
                    else
                    {
                        if (includeNullOnFailure)
                        {
                            results.Add(null);
                        }

                        allFound = false;
                    }
                }
            }
            return allFound;
        }

        /// <summary>
        /// Lazy: each id is looked up and loaded only when the caller advances the enumeration, and
        /// failures yield nothing unless includeNullOnFailure is set.
        /// </summary>
        public IEnumerable<T> GetAndEnumerateDataList<T>(IEnumerable<string> dataIds, bool expectToFind = true, bool includeNullOnFailure = false)
            where T : BaseData
        {
            foreach (var dataId in dataIds)
            {
                if (TryGetData<T>(dataId, out var baseData, expectToFind))
                {
                    yield return baseData;
                }
                else
                {
                    if (includeNullOnFailure)
                    {
                        yield return null;
                    }
                }
            }
        }

        public IReadOnlyList<T> GetDataList<T>() where T : BaseData
        {
            // The first call for a type builds and stores its list; later calls return that same
            // list.
            if (!_baseDataTypeToBaseDatas.TryGetValue(typeof(T), out var baseDataList))
            {
                baseDataList = CreateDataList<T>();
                _baseDataTypeToBaseDatas.Add(typeof(T), baseDataList);
            }
            // The assert and empty fallback cover a stored object that is not an IReadOnlyList<T>.
            var dataList = baseDataList as IReadOnlyList<T>;
            Log.Assert(LogGroups.AssetLoading, dataList != null, nameof(T));
            return dataList ?? Array.Empty<T>();
        }

        private IReadOnlyList<T> CreateDataList<T>() where T : BaseData
        {
            if (!_baseDataTypeToEntries.TryGetValue(typeof(T), out var entries))
            {
                return Array.Empty<T>();
            }

            List<T> assets = new List<T>();
            foreach (var entry in entries)
            {
                // Entries whose loaded object is not a T are left out of the list.
                if (GetOrLoadAsset(entry) is T asset)
                {
                    assets.Add(asset);
                }
            }
            return assets;
        }

        /// <summary>
        /// Forces every manifest entry through GetOrLoadAsset and logs the elapsed time.
        /// </summary>
        public void LoadAll()
        {
            Stopwatch beginLoadingTime = Stopwatch.StartNew();
            foreach (var entry in _manifest.entries)
            {
                GetOrLoadAsset(entry);
            }
            Log.Info(LogGroups.AssetLoading, $"AssetLibrary.LoadAll: {beginLoadingTime.Elapsed}");
        }

        private UnityEngine.UnityAsset? GetOrLoadAsset(AssetLibraryManifest.Entry entry)
        {
            // Any attached object, including a stub set by AddAssetStub, counts as present and is
            // returned without loading.
            if (!entry.HasAsset())
            {
                LoadAsset(entry);
            }
            Log.Assert(LogGroups.AssetLoading, entry.asset != null, entry.name);
            return entry.asset;
        }

        private UnityEngine.UnityAsset LoadAsset(AssetLibraryManifest.Entry entry)
        {
            if (TraceLoadingAssets)
            {
                Log.Info(LogGroups.AssetLoading, $"AssetLibrary.LoadAsset: {entry.name} ({_manifest.entries.IndexOf(entry)})");
            }

            var loadStart = Stopwatch.StartNew();

            // New instance will be instantiated with its guid and file id already set which lets the deserializer 
            // potentially pick a stub object out of the dictionary rather than instantiating something new.
            var asset = (Activator.CreateInstance(entry.classType) as UnityEngine.UnityAsset);
            // Guid and file id are set before AddAssetStub so the stub is registered on this entry
            // and references back to it resolve to this same instance.
            asset.SetGuid(entry.assetID._guid);
            asset.SetFileID(entry.assetID._fileID);
            AddAssetStub(asset);

            var toLoadQueue = new Queue<UnityEngine.UnityAsset>();
            toLoadQueue.Enqueue(asset);
            // The deserializers receive this queue and library, so referenced assets they add are
            // loaded in this same loop; objects already marked IsLoaded are skipped so each is
            // deserialized once.
            while (toLoadQueue.Count > 0)
            {
                var loadAsset = toLoadQueue.Dequeue();
                if (!loadAsset.IsLoaded)
                {
                    var loadEntry = FindEntryFromGuid(loadAsset.GetGuid(), loadAsset.GetFileID(), false);
                    if (loadEntry == null)
                    {
                        // The deserializer instantiates UnknownAsset instances when the asset is not 
                        // in the loaded manifest. This can happen for some assets when there are scenes
                        // in need of loading that have asset references unrelated to the rest of 
                        // the scene.
                        Log.Assert(LogGroups.AssetLoading, loadAsset is UnityEngine.UnknownAsset, $"File Missing. GUID {loadAsset.GetGuid()}, File ID {loadAsset.GetFileID()}");
                    }
                    else
                    {
                        if (TraceLoadingAssets && loadEntry != entry)
                        {
                            Log.Info(LogGroups.AssetLoading, $"AssetLibrary.LoadAsset: Loading referenced asset {loadEntry.name} ({_manifest.entries.IndexOf(loadEntry)})");
                        }

                        var assetData = LoadYamlTextOrBinary(loadEntry);
                        // Binary data wins over YAML; in build mode binary is not deserialized,
                        // yet the asset is still marked loaded below.
                        if (assetData.HasBinaryData())
                        {
                            if (!_buildFbMode)
                            {
                                var binaryDeserializer = new SoBinaryDeserializer();
                                binaryDeserializer.Open(assetData.binaryData!, _fieldCache, false);
                                binaryDeserializer.Deserialize(loadAsset, loadEntry.assetID._guid, loadEntry.ToString(), toLoadQueue, this);
                                binaryDeserializer.Close();
                            }
                        }
                        else if (assetData.HasYamlText())
                        {
                            if (TraceLoadingAssets)
                            {
                                Log.Info(LogGroups.AssetLoading, $"Loading from text: {loadEntry}");
                            }

                            SoBinarySerializer? binarySerializer = null;
                            // The YAML CRC is stored in the binary output so a later load can tell
                            // whether the cached binary still matches the text.
                            if (ShouldWriteBinary())
                            {
                                Log.Assert(LogGroups.AssetLoading, assetData.IsYamlCrcValid(), "");
                                binarySerializer = new SoBinarySerializer();
                                binarySerializer.Open(assetData.yamlCrc);
                            }

                            // yamlTextIndex is where this entry's document starts in the text; the
                            // header lines are put back in front because the substring drops them.
                            var loadText = assetData.yamlText!.Substring(loadEntry.yamlTextIndex);
                            loadText = "%YAML 1.1\n" + // following TAG assumes version 1.1 for GlobalGameSettings.asset but it's actually the default so no harm done
                            "%TAG !u! tag:unity3d.com,2011:\n" + // Unity specific YAML TAG for multiple YAML 'documents' identified by !u!xxxxx entries
                            loadText;
                            var result = DeserializeUnityAsset.Deserialize(loadAsset, loadEntry.assetID._guid, loadEntry.ToString(), loadText, toLoadQueue, this, binarySerializer);
                            Log.Assert(LogGroups.AssetLoading, result, "");

                            // Written only after deserialization, when the serializer holds the
                            // fields it collected.
                            if (binarySerializer != null)
                            {
                                binarySerializer.Close();
                                WriteBinaryToCacheFile(binarySerializer, loadEntry);
                            }
                        }

                        // Set even when the subclass returned neither binary nor text, so such an
                        // asset is not retried in this loop.
                        loadAsset.IsLoaded = true;
                        _numEntriesLoaded++;
                    }
                }
            }

            // Accumulates across calls, giving the total in the trace message.
            _loadingTimeSoFar += loadStart.Elapsed;
            if (TraceLoadingAssets)
            {
                Log.Info(LogGroups.AssetLoading, $"AssetLibrary.LoadAsset done: {loadStart.Elapsed}, total {_loadingTimeSoFar}, " +
                    $"{entry.name}, loaded ({_numEntriesLoaded}/{_manifest.entries.Count})");
            }

            return asset;
        }

        public Type GetClassTypeByGuid(string guid, long fileID)
        {
            var loadEntry = FindEntryFromGuid(guid, fileID);
            if (loadEntry == null)
            {
                // Returns null for an unknown guid and file id, after the assert in
                // FindEntryFromGuid.
                return null;
            }

            return loadEntry.classType;
        }

        public AssetLibraryManifest.Entry? FindEntryFromGuid(string guid, long fileID, bool expectToFind = true)
        {
            // The key matches only when both file id and guid are equal, per AssetID.Equals.
            AssetLibraryManifest.Entry entry = _assetIDToEntry.TryGetValue(new AssetID(fileID, guid), out var loadEntry) ? loadEntry : null;
            Log.Assert(LogGroups.AssetLoading, !expectToFind || entry != null, $"{guid} {fileID}");
            return entry;
        }

        private AssetLibraryManifest.Entry? FindEntryFromName(string name, bool expectToFind = true)
        {
            AssetLibraryManifest.Entry entry = _nameToEntry.TryGetValue(name, out var loadEntry) ? loadEntry : null;
            Log.Assert(LogGroups.AssetLoading, !expectToFind || entry != null, name);
            return entry;
        }

        private UnityEngine.UnityAsset? FindAsset(string guid, long fileID, bool expectToFind = true)
        {
            return FindEntryFromGuid(guid, fileID, expectToFind)?.asset;
        }

        public bool HasAsset(string guid, long fileID)
        {
            return FindAsset(guid, fileID, false) != null;
        }

        public void AddAssetStub(UnityEngine.UnityAsset assetStub)
        {
            var loadEntry = FindEntryFromGuid(assetStub.GetGuid(), assetStub.GetFileID(), false);
            // Entry may be null if this asset lib was built from a shared asset lib that doesn't have the entry
            if (loadEntry != null)
            {
                // Asserts the entry had no object yet, but assigns the stub either way.
                Log.Assert(LogGroups.AssetLoading, !loadEntry.HasAsset(), "");
                loadEntry.asset = assetStub;
            }
        }

        public UnityEngine.UnityAsset GetAssetOrAddStub(UnityEngine.UnityAsset assetStub)
        {
            // Returns the already registered object, so every reference to one guid and file id
            // shares a single instance.
            var asset = FindAsset(assetStub.GetGuid(), assetStub.GetFileID(), false);
            if (asset != null)
            {
                return asset;
            }
            else
            {
                AddAssetStub(assetStub);
                return assetStub;
            }
        }
    }
}
