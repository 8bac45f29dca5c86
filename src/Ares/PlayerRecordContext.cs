/*
 * Holds one entity's player record: bool, byte and integer variable sets keyed by set id, rolled
 * dialogue event entries keyed by interactable handle, a history list of interactables that have
 * rolled an event, saved hub dialogue events, a patch version and two flags. The lists are the
 * stored state, and each keyed list has a lookup cache that its Init callback fills from that
 * list. Each method here that changes a cached list writes to both the list and its cache, so
 * lookups match the list contents. GetVerifyHash and CopyTo cover the stored fields and skip the
 * caches, and CopyTo clears the destination's caches. The nested FbPlayerRecordContext struct
 * reads and writes the same fields as a FlatBuffers table: Pack builds the child vectors and
 * tables before it opens the table, and UnPackTo replaces the lists and clears their caches.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    /// <summary>
    /// Implements IVerifyHash and ICopyTo so that its stored fields can be folded into a hash and
    /// copied into another instance of the same type.
    /// </summary>
    public class PlayerRecordContext : IVerifyHash, ICopyTo<PlayerRecordContext>
    {
        /// <summary>
        /// Entity this record belongs to. It is set only by the constructor overload, CopyTo or
        /// UnPackTo, and it appears in the error text that FindRolledDialogueEvent logs.
        /// </summary>
        private EntityHandle entityHandle;
        /// <summary>
        /// Plain integer stored for the Get/SetPatchVersion pair. Nothing in this class reads its
        /// meaning. It defaults to 0 and is written to table slot 1.
        /// </summary>
        private int patchVersion;
        /// <summary>
        /// Stored bool sets, mirrored in boolVariableSetsCache by SetId. The Load and TryGet paths
        /// add a set only after removing or failing to find one with the same id, so those paths
        /// keep one set per id.
        /// </summary>
        private List<PlayerRecordBoolVariableSet> boolVariableSets = new List<PlayerRecordBoolVariableSet>();
        private List<PlayerRecordByteVariableSet> byteVariableSets = new List<PlayerRecordByteVariableSet>();
        private List<PlayerRecordIntegerVariableSet> integerVariableSets = new List<PlayerRecordIntegerVariableSet>();
        /// <summary>
        /// Replaced as a whole object by LoadSavedHubRolledDialogueEvents. It can become null after
        /// UnPackTo when the buffer has no such table, and Pack then writes nothing for it.
        /// </summary>
        private PlayerRecordSavedHubRolledDialogueEvents savedHubRolledDialogueEvents = new PlayerRecordSavedHubRolledDialogueEvents();
        /// <summary>
        /// Currently rolled entries, mirrored in rolledDialogueEventsCache keyed by each entry's
        /// InteractableHandle. Add and Remove change both together.
        /// </summary>
        private List<PlayerRecordRolledDialogueEventEntry> rolledDialogueEvents = new List<PlayerRecordRolledDialogueEventEntry>();
        /// <summary>
        /// History of interactables that have rolled an event. It has no cache and nothing in this
        /// class removes from it, so membership checks scan the list.
        /// </summary>
        private List<EntityHandle> interactablesThatHaveRolledDialogueEvents = new List<EntityHandle>();
        private bool introRunCompleted;
        private bool shouldRerollDialogueEvents;
        /// <summary>
        /// The four caches are derived from the lists. They are marked WsNotCopied, left out of the
        /// hash and never serialized, so only the lists carry state between copies and saves.
        /// </summary>
        [WsNotCopied] private EntityHandleCache<PlayerRecordRolledDialogueEventEntry> rolledDialogueEventsCache;
        [WsNotCopied] private WorldSystemCache<int, PlayerRecordBoolVariableSet> boolVariableSetsCache;
        [WsNotCopied] private WorldSystemCache<int, PlayerRecordByteVariableSet> byteVariableSetsCache;
        [WsNotCopied] private WorldSystemCache<int, PlayerRecordIntegerVariableSet> integerVariableSetsCache;
        
        public EntityHandle EntityHandle => entityHandle;
        public PlayerRecordSavedHubRolledDialogueEvents SavedHubRolledDialogueEvents => savedHubRolledDialogueEvents;
        public bool IntroRunCompleted => introRunCompleted;
        public bool ShouldRerollDialogueEvents => shouldRerollDialogueEvents;

        /// <summary>
        /// The caches are created in the constructor rather than at their declarations because a C#
        /// field initializer cannot refer to instance methods such as the Init callbacks. Each
        /// cache is given the method that refills it from its list.
        /// </summary>
        public PlayerRecordContext()
        {
            rolledDialogueEventsCache = new EntityHandleCache<PlayerRecordRolledDialogueEventEntry>(InitRolledDialogueEventsCache);
            boolVariableSetsCache = new WorldSystemCache<int, PlayerRecordBoolVariableSet>(InitBoolVariableSetsCache);
            byteVariableSetsCache = new WorldSystemCache<int, PlayerRecordByteVariableSet>(InitByteVariableSetsCache);
            integerVariableSetsCache = new WorldSystemCache<int, PlayerRecordIntegerVariableSet>(InitIntegerVariableSetsCache);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the caches exist before the handle is set.
        /// </summary>
        public PlayerRecordContext(EntityHandle setEntityHandle) : this()
        {
            entityHandle = setEntityHandle;
        }

        /// <summary>
        /// Adds every entry in the current list to the cache under its InteractableHandle. It reads
        /// the field when it runs, so after UnPackTo swaps in a new list it fills from the new
        /// list.
        /// </summary>
        private void InitRolledDialogueEventsCache()
        {
            foreach (PlayerRecordRolledDialogueEventEntry eventEntry in rolledDialogueEvents)
            {
                rolledDialogueEventsCache.Add(eventEntry.InteractableHandle, eventEntry);
            }
        }

        /// <summary>
        /// Adds each bool set in the current list to the cache under its SetId. The byte and
        /// integer callbacks below do the same for their lists.
        /// </summary>
        private void InitBoolVariableSetsCache()
        {
            foreach (PlayerRecordBoolVariableSet variableSet in boolVariableSets)
            {
                boolVariableSetsCache.Add(variableSet.SetId, variableSet);
            }
        }

        private void InitByteVariableSetsCache()
        {
            foreach (PlayerRecordByteVariableSet variableSet in byteVariableSets)
            {
                byteVariableSetsCache.Add(variableSet.SetId, variableSet);
            }
        }

        private void InitIntegerVariableSetsCache()
        {
            foreach (PlayerRecordIntegerVariableSet variableSet in integerVariableSets)
            {
                integerVariableSetsCache.Add(variableSet.SetId, variableSet);
            }
        }

        /// <summary>
        /// Looks the set up through the cache, widening the short id to the int key. Example: if id
        /// 7 is absent, a call without createIfNecessary leaves result null and returns false,
        /// while a call with createIfNecessary appends a new set with id 7 to the list and the
        /// cache and returns true.
        /// </summary>
        public bool TryGetBoolVariableSetWithId(short setId, out PlayerRecordBoolVariableSet result, bool createIfNecessary = false)
        {
            PlayerRecordBoolVariableSet matchingVariableSet = boolVariableSetsCache.Get(setId);

            // A new set is created only on a miss, so an existing set is never replaced here.
            if (createIfNecessary && matchingVariableSet == null)
            {
                matchingVariableSet = new PlayerRecordBoolVariableSet(setId);
                boolVariableSets.Add(matchingVariableSet);
                boolVariableSetsCache.Add(matchingVariableSet.SetId, matchingVariableSet);
            }

            // Without creation, a miss leaves result null and returns false.
            result = matchingVariableSet;
            return result != null;
        }
        
        /// <summary>
        /// Same lookup-or-create pattern as the bool version, applied to the integer sets and their
        /// cache.
        /// </summary>
        public bool TryGetIntegerVariableSetWithId(short setId, out PlayerRecordIntegerVariableSet result, bool createIfNecessary = false)
        {
            PlayerRecordIntegerVariableSet matchingVariableSet = integerVariableSetsCache.Get(setId);

            if (createIfNecessary && matchingVariableSet == null)
            {
                matchingVariableSet = new PlayerRecordIntegerVariableSet(setId);
                integerVariableSets.Add(matchingVariableSet);
                integerVariableSetsCache.Add(matchingVariableSet.SetId, matchingVariableSet);
            }

            result = matchingVariableSet;
            return result != null;
        }

        /// <summary>
        /// Same lookup-or-create pattern as the bool version, applied to the byte sets and their
        /// cache.
        /// </summary>
        public bool TryGetByteVariableSetWithId(short setId, out PlayerRecordByteVariableSet result, bool createIfNecessary = false)
        {
            PlayerRecordByteVariableSet matchingVariableSet = byteVariableSetsCache.Get(setId);

            if (createIfNecessary && matchingVariableSet == null)
            {
                matchingVariableSet = new PlayerRecordByteVariableSet(setId);
                byteVariableSets.Add(matchingVariableSet);
                byteVariableSetsCache.Add(matchingVariableSet.SetId, matchingVariableSet);
            }

            result = matchingVariableSet;
            return result != null;
        }
        
        /// <summary>
        /// Folds each stored field into the passed hash object in a fixed order, then returns its
        /// hash member. Two contexts compared by this value must feed the same fields in the same
        /// order. The caches are left out because they only mirror the lists.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(entityHandle);
            hash.Advance(patchVersion);
            hash.AdvanceList(boolVariableSets);
            hash.AdvanceList(byteVariableSets);
            hash.AdvanceList(integerVariableSets);
            hash.Advance(savedHubRolledDialogueEvents);
            hash.AdvanceList(rolledDialogueEvents);
            // The handle list holds value-type handles, so it goes through the struct-list
            // overload instead of AddRange-style list hashing.
            hash.AdvanceStructList(interactablesThatHaveRolledDialogueEvents);
            hash.Advance(introRunCompleted);
            hash.Advance(shouldRerollDialogueEvents);
            return hash.hash;
        }

        /// <summary>
        /// Overwrites dest's stored fields with this instance's fields and returns dest.
        /// </summary>
        public PlayerRecordContext CopyTo(PlayerRecordContext dest)
        {
            // The destination caches are cleared first because dest's lists are about to be
            // overwritten, and the cached entries would no longer match them.
            dest.rolledDialogueEventsCache.Clear();
            dest.boolVariableSetsCache.Clear();
            dest.integerVariableSetsCache.Clear();
            dest.byteVariableSetsCache.Clear();
            
            dest.entityHandle = entityHandle;
            dest.patchVersion = patchVersion;
            // Each list's CopyTo extension fills the matching destination list. The destination
            // keeps its own list objects.
            boolVariableSets.CopyTo(dest.boolVariableSets);
            byteVariableSets.CopyTo(dest.byteVariableSets);
            integerVariableSets.CopyTo(dest.integerVariableSets);
            savedHubRolledDialogueEvents.CopyTo(dest.savedHubRolledDialogueEvents);
            rolledDialogueEvents.CopyTo(dest.rolledDialogueEvents);
            // The handle list is copied with ShallowCopyTo, because its elements are handle
            // values.
            interactablesThatHaveRolledDialogueEvents.ShallowCopyTo(dest.interactablesThatHaveRolledDialogueEvents);
            dest.introRunCompleted = introRunCompleted;
            dest.shouldRerollDialogueEvents = shouldRerollDialogueEvents;
            return dest;
        }

        /// <summary>
        /// Appends the byte, then bool, then integer sets to the caller's list without clearing it.
        /// Anything already in the list stays ahead of them.
        /// </summary>
        public void GetAllVariableSets(List<IPlayerRecordVariableSet> allVariableSets)
        {
            allVariableSets.AddRange(byteVariableSets);
            allVariableSets.AddRange(boolVariableSets);
            allVariableSets.AddRange(integerVariableSets);
        }

        /// <summary>
        /// Counts only the three variable set lists. Example: an entity with one rolled dialogue
        /// event, a completed intro run and no sets returns false.
        /// </summary>
        public bool DoesEntityHaveAnyRecords()
        {
            return byteVariableSets.Count > 0 || boolVariableSets.Count > 0 || integerVariableSets.Count > 0;
        }

        /// <summary>
        /// Replaces any bool set with the same SetId with a new instance built from the argument,
        /// so the stored set is not the caller's object. Example: with ids [3, 5] stored, loading
        /// id 5 leaves [3, new 5]. The old set is removed from both the list and the cache before
        /// the new one is added, which keeps one set per id.
        /// </summary>
        public void LoadBoolVariableSet(PlayerRecordBoolVariableSet variableSet)
        {
            boolVariableSets.RemoveAll(i => i.SetId == variableSet.SetId);
            boolVariableSetsCache.Remove(variableSet.SetId);
            PlayerRecordBoolVariableSet newVariableSet = new PlayerRecordBoolVariableSet(variableSet);
            boolVariableSets.Add(newVariableSet);
            boolVariableSetsCache.Add(newVariableSet.SetId, newVariableSet);
        }

        /// <summary>
        /// Same remove-then-add replacement as LoadBoolVariableSet, applied to the byte sets.
        /// </summary>
        public void LoadByteVariableSet(PlayerRecordByteVariableSet variableSet)
        {
            byteVariableSets.RemoveAll(i => i.SetId == variableSet.SetId);
            byteVariableSetsCache.Remove(variableSet.SetId);
            PlayerRecordByteVariableSet newVariableSet = new PlayerRecordByteVariableSet(variableSet);
            byteVariableSets.Add(newVariableSet);
            byteVariableSetsCache.Add(newVariableSet.SetId, newVariableSet);
        }

        /// <summary>
        /// Same remove-then-add replacement as LoadBoolVariableSet, applied to the integer sets.
        /// </summary>
        public void LoadIntegerVariableSet(PlayerRecordIntegerVariableSet variableSet)
        {
            integerVariableSets.RemoveAll(i => i.SetId == variableSet.SetId);
            integerVariableSetsCache.Remove(variableSet.SetId);
            PlayerRecordIntegerVariableSet newVariableSet = new PlayerRecordIntegerVariableSet(variableSet);
            integerVariableSets.Add(newVariableSet);
            integerVariableSetsCache.Add(newVariableSet.SetId, newVariableSet);
        }

        /// <summary>
        /// Builds a fresh saved-hub object from the two arguments and discards the previous one.
        /// There is no cache to update.
        /// </summary>
        public void LoadSavedHubRolledDialogueEvents(int runsCompletedWhenEventsRolled, List<string> dialogueEventGuids)
        {
            savedHubRolledDialogueEvents = new PlayerRecordSavedHubRolledDialogueEvents(runsCompletedWhenEventsRolled, dialogueEventGuids);
        }

        /// <summary>
        /// Sets introRunCompleted. This field is exposed through the IntroRunCompleted property.
        /// </summary>
        public void LoadPrologueRunCompleted(bool setCompleted)
        {
            introRunCompleted = setCompleted;
        }

        public void SetShouldRerollDialogueEvents(bool setShouldRerollDialogueEvents)
        {
            shouldRerollDialogueEvents = setShouldRerollDialogueEvents;
        }
        
        /// <summary>
        /// Appends a new entry to the list and records it in the cache under the same handle, so
        /// HasRolledDialogueEvent and RemoveRolledDialogueEvent can find it. This method does not
        /// touch the history list; AddInteractableHasRolledDialogueEvent is a separate call.
        /// </summary>
        public void AddRolledDialogueEvent(EntityHandle interactableHandle, string npcDialogueEventDataId)
        {
            PlayerRecordRolledDialogueEventEntry newRolledDialogueEventEntry = new PlayerRecordRolledDialogueEventEntry(interactableHandle, npcDialogueEventDataId);
            rolledDialogueEvents.Add(newRolledDialogueEventEntry);
            rolledDialogueEventsCache.Add(interactableHandle, newRolledDialogueEventEntry);
        }

        /// <summary>
        /// Uses the cache to find the exact stored entry, then removes that entry from the list and
        /// the handle from the cache. An unknown handle does nothing. The history list is left
        /// alone, so HasRolledDialogueEventEverThisRun stays true after a removal.
        /// </summary>
        public void RemoveRolledDialogueEvent(EntityHandle interactableHandle)
        {
            if (rolledDialogueEventsCache.TryGet(interactableHandle, out PlayerRecordRolledDialogueEventEntry matchingEntry))
            {
                rolledDialogueEvents.Remove(matchingEntry);
                rolledDialogueEventsCache.Remove(interactableHandle);
            }
        }

        /// <summary>
        /// Answers from the cache alone, without scanning the list.
        /// </summary>
        public bool HasRolledDialogueEvent(EntityHandle interactableHandle)
        {
            return rolledDialogueEventsCache.Contains(interactableHandle);
        }

        /// <summary>
        /// Passes expectToFind as false, so a miss is not logged. On a miss the out value is an
        /// empty string and the method returns false.
        /// </summary>
        public bool TryGetRolledDialogueEvent(EntityHandle interactableHandle, out string npcDialogueEventDataId)
        {
            PlayerRecordRolledDialogueEventEntry matchingEntry = FindRolledDialogueEvent(interactableHandle, false);
            npcDialogueEventDataId = matchingEntry != null ? matchingEntry.NpcDialogueEventDataId : string.Empty;
            return matchingEntry != null;
        }
        
        /// <summary>
        /// Checks the history list rather than the current entries, so the answer can be true for
        /// an interactable whose entry has since been removed.
        /// </summary>
        public bool HasRolledDialogueEventEverThisRun(EntityHandle interactableHandle)
        {
            return interactablesThatHaveRolledDialogueEvents.Contains(interactableHandle);
        }
        
        /// <summary>
        /// The Contains guard keeps the history list free of duplicate handles.
        /// </summary>
        public void AddInteractableHasRolledDialogueEvent(EntityHandle interactableHandle)
        {
            if (!interactablesThatHaveRolledDialogueEvents.Contains(interactableHandle))
            {
                interactablesThatHaveRolledDialogueEvents.Add(interactableHandle);
            }
        }
        
        /// <summary>
        /// Looks the handle up in the cache and returns null on a miss. When expectToFind is true,
        /// the miss is logged as an error naming both the interactable handle and this record's
        /// entity handle.
        /// </summary>
        private PlayerRecordRolledDialogueEventEntry FindRolledDialogueEvent(EntityHandle interactableHandle, bool expectToFind = true)
        {
            PlayerRecordRolledDialogueEventEntry result = rolledDialogueEventsCache.Get(interactableHandle);

            if (result == null && expectToFind)
            {
                Log.Error(LogGroups.Gameplay, $"Could not find {interactableHandle} in {nameof(PlayerRecordContext)} for {entityHandle}");
            }
            
            return result;
        }

        /// <summary>
        /// Returns the stored patch version. SetPatchVersion below writes it with no range check.
        /// </summary>
        public int GetPatchVersion()
        {
            return patchVersion;
        }

        public void SetPatchVersion(int setPatchVersion)
        {
            patchVersion = setPatchVersion;
        }
        
        /// <summary>
        /// Read and write view over a FlatBuffers table holding this class's fields. The accessors
        /// read straight from the ByteBuffer at computed offsets.
        /// </summary>
        public struct FbPlayerRecordContext : IFlatbufferObject
        {
            /// <summary>
            /// Table position and buffer that every accessor below reads through.
            /// </summary>
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPlayerRecordContext GetRootAsFbPlayerRecordContext(ByteBuffer _bb) { return GetRootAsFbPlayerRecordContext(_bb, new FbPlayerRecordContext()); }
            /// <summary>
            /// Reads the root table's offset as an int at the buffer's current position and adds
            /// that position to find the table.
            /// </summary>
            public static FbPlayerRecordContext GetRootAsFbPlayerRecordContext(ByteBuffer _bb, FbPlayerRecordContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbPlayerRecordContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            /// <summary>
            /// The vtable offsets 4, 6, ..., 22 map to slots 0 through 9 as 4 + 2 × slot; for
            /// example, offset 14 is slot 5, which AddSavedHubRolledDialogueEvents writes. An
            /// offset of 0 means the field is absent. The entity handle is a struct stored inline,
            /// so it is read at o + bb_pos with no indirection.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// An absent field reads as 0. AddPatchVersion skips writing 0, so a stored 0 also
            /// comes back as 0.
            /// </summary>
            public int PatchVersion { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// Vector of tables: __vector gives the start of the elements, each element is a 4-byte
            /// offset at j × 4, and __indirect follows it to the table. The index j is not checked
            /// here, so callers bound it with BoolVariableSetsLength.
            /// </summary>
            public PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet? BoolVariableSets(int j) { int o = __p.__offset(8); return o != 0 ? (PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet?)(new PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int BoolVariableSetsLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public PlayerRecordByteVariableSet.FbPlayerRecordByteVariableSet? ByteVariableSets(int j) { int o = __p.__offset(10); return o != 0 ? (PlayerRecordByteVariableSet.FbPlayerRecordByteVariableSet?)(new PlayerRecordByteVariableSet.FbPlayerRecordByteVariableSet()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int ByteVariableSetsLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
            public PlayerRecordIntegerVariableSet.FbPlayerRecordIntegerVariableSet? IntegerVariableSets(int j) { int o = __p.__offset(12); return o != 0 ? (PlayerRecordIntegerVariableSet.FbPlayerRecordIntegerVariableSet?)(new PlayerRecordIntegerVariableSet.FbPlayerRecordIntegerVariableSet()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int IntegerVariableSetsLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// Single child table reached through one indirect offset. It reads as null when the
            /// field is absent.
            /// </summary>
            public PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents? SavedHubRolledDialogueEvents { get { int o = __p.__offset(14); return o != 0 ? (PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents?)(new PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry? RolledDialogueEvents(int j) { int o = __p.__offset(16); return o != 0 ? (PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry?)(new PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int RolledDialogueEventsLength { get { int o = __p.__offset(16); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// Vector of structs: the elements sit inline at a 4-byte stride, so there is no
            /// __indirect, unlike the table vectors above.
            /// </summary>
            public EntityHandle.FbEntityHandle? InteractablesThatHaveRolledDialogueEvents(int j) { int o = __p.__offset(18); return o != 0 ? (EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(__p.__vector(o) + j * 4, __p.bb) : null; }
            public int InteractablesThatHaveRolledDialogueEventsLength { get { int o = __p.__offset(18); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// A bool is a single byte where nonzero means true. An absent field reads as false.
            /// </summary>
            public bool IntroRunCompleted { get { int o = __p.__offset(20); return o != 0 && __p.bb.Get(o + __p.bb_pos) != 0; } }
            public bool ShouldRerollDialogueEvents { get { int o = __p.__offset(22); return o != 0 && __p.bb.Get(o + __p.bb_pos) != 0; } }

            /// <summary>
            /// Builds the whole table in one call. Every vector and child-table offset passed in
            /// must already be finished, because FlatBuffers cannot build another object while a
            /// table is open.
            /// </summary>
            public static Offset<FbPlayerRecordContext> CreateFbPlayerRecordContext(FlatBufferBuilder builder,
                                                                                    IFlatBufferContext context,
                                                                                    EntityHandle entityHandle = default(EntityHandle),
                                                                                    int patchVersion = 0,
                                                                                    VectorOffset boolVariableSetsOffset = default(VectorOffset),
                                                                                    VectorOffset byteVariableSetsOffset = default(VectorOffset),
                                                                                    VectorOffset integerVariableSetsOffset = default(VectorOffset),
                                                                                    Offset<PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents> savedHubRolledDialogueEventsOffset = default(Offset<PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents>),
                                                                                    VectorOffset rolledDialogueEventsOffset = default(VectorOffset),
                                                                                    VectorOffset interactablesThatHaveRolledDialogueEventsOffset = default(VectorOffset),
                                                                                    bool introRunCompleted = false,
                                                                                    bool shouldRerollDialogueEvents = false) {
                // Opens a table with 10 slots, matching slots 0 through 9 used by the Add methods.
                builder.StartTable(10);
                // The 4-byte offsets and the int are added first and the 1-byte bools last, which
                // limits alignment padding inside the table.
                AddInteractablesThatHaveRolledDialogueEvents(builder, interactablesThatHaveRolledDialogueEventsOffset);
                AddRolledDialogueEvents(builder, rolledDialogueEventsOffset);
                AddSavedHubRolledDialogueEvents(builder, savedHubRolledDialogueEventsOffset);
                AddIntegerVariableSets(builder, integerVariableSetsOffset);
                AddByteVariableSets(builder, byteVariableSetsOffset);
                AddBoolVariableSets(builder, boolVariableSetsOffset);
                AddPatchVersion(builder, patchVersion);
                // Structs must be written inline while the table is open, so the entity handle is
                // packed here rather than before StartTable.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                AddShouldRerollDialogueEvents(builder, shouldRerollDialogueEvents);
                AddIntroRunCompleted(builder, introRunCompleted);
                return EndFbPlayerRecordContext(builder);
            }

            /// <summary>
            /// Start of the manual build path. After it, the caller adds fields with the Add
            /// methods and finishes with EndFbPlayerRecordContext.
            /// </summary>
            public static void StartFbPlayerRecordContext(FlatBufferBuilder builder) { builder.StartTable(10); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            /// <summary>
            /// The builder omits the field when the value equals the default 0, which is why the
            /// reader treats an absent field as 0.
            /// </summary>
            public static void AddPatchVersion(FlatBufferBuilder builder, int patchVersion) { builder.AddInt(1, patchVersion, 0); }
            public static void AddBoolVariableSets(FlatBufferBuilder builder, VectorOffset boolVariableSetsOffset) { builder.AddOffset(2, boolVariableSetsOffset.Value, 0); }
            /// <summary>
            /// The builder writes from the end of the buffer toward the front, so adding the
            /// offsets from last to first leaves them in the original order. StartVector(4, n, 4)
            /// declares 4-byte elements with 4-byte alignment.
            /// </summary>
            public static VectorOffset CreateBoolVariableSetsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Adds the whole offset array in one call instead of element by element.
            /// </summary>
            public static VectorOffset CreateBoolVariableSetsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartBoolVariableSetsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddByteVariableSets(FlatBufferBuilder builder, VectorOffset byteVariableSetsOffset) { builder.AddOffset(3, byteVariableSetsOffset.Value, 0); }
            public static VectorOffset CreateByteVariableSetsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordByteVariableSet.FbPlayerRecordByteVariableSet>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateByteVariableSetsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordByteVariableSet.FbPlayerRecordByteVariableSet>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartByteVariableSetsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddIntegerVariableSets(FlatBufferBuilder builder, VectorOffset integerVariableSetsOffset) { builder.AddOffset(4, integerVariableSetsOffset.Value, 0); }
            public static VectorOffset CreateIntegerVariableSetsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordIntegerVariableSet.FbPlayerRecordIntegerVariableSet>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateIntegerVariableSetsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordIntegerVariableSet.FbPlayerRecordIntegerVariableSet>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartIntegerVariableSetsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddSavedHubRolledDialogueEvents(FlatBufferBuilder builder, Offset<PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents> savedHubRolledDialogueEventsOffset) { builder.AddOffset(5, savedHubRolledDialogueEventsOffset.Value, 0); }
            public static void AddRolledDialogueEvents(FlatBufferBuilder builder, VectorOffset rolledDialogueEventsOffset) { builder.AddOffset(6, rolledDialogueEventsOffset.Value, 0); }
            public static VectorOffset CreateRolledDialogueEventsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateRolledDialogueEventsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartRolledDialogueEventsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddInteractablesThatHaveRolledDialogueEvents(FlatBufferBuilder builder, VectorOffset interactablesThatHaveRolledDialogueEventsOffset) { builder.AddOffset(7, interactablesThatHaveRolledDialogueEventsOffset.Value, 0); }
            /// <summary>
            /// Struct vectors have only a Start method. Pack opens the vector and writes each
            /// handle inline itself.
            /// </summary>
            public static void StartInteractablesThatHaveRolledDialogueEventsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            /// <summary>
            /// A false value is not stored, because false is the default, and it reads back as
            /// false from the absent field.
            /// </summary>
            public static void AddIntroRunCompleted(FlatBufferBuilder builder, bool introRunCompleted) { builder.AddBool(8, introRunCompleted, false); }
            public static void AddShouldRerollDialogueEvents(FlatBufferBuilder builder, bool shouldRerollDialogueEvents) { builder.AddBool(9, shouldRerollDialogueEvents, false); }
            /// <summary>
            /// Closes the open table and wraps the returned position as a typed offset.
            /// </summary>
            public static Offset<FbPlayerRecordContext> EndFbPlayerRecordContext(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbPlayerRecordContext>(o);
            }
            /// <summary>
            /// The new instance gets its caches from the parameterless constructor, and UnPackTo
            /// then fills its stored fields.
            /// </summary>
            public PlayerRecordContext UnPack() {
                var _o = new PlayerRecordContext();
                UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// Only the stored fields are replaced. The lookup caches are cleared here, so any
            /// correctness depends on the caches refilling from the new lists through their Init
            /// callbacks.
            /// </summary>
            public PlayerRecordContext UnPackTo(PlayerRecordContext _o) {
                // If the table has no handle, the result is the default handle.
                _o.entityHandle = EntityHandle.HasValue ? EntityHandle.Value.UnPack() : default(EntityHandle);
                _o.patchVersion = PatchVersion;
                _o.boolVariableSetsCache.Clear();
                // A fresh list replaces the old one. Its cache was cleared just before, and
                // InitBoolVariableSetsCache reads the field, so it refills from the new list.
                _o.boolVariableSets = new List<PlayerRecordBoolVariableSet>();
                // An element that reads as absent is stored as a null entry.
                for(int _j = 0; _j < BoolVariableSetsLength; ++_j) {_o.boolVariableSets.Add(BoolVariableSets(_j).HasValue ? BoolVariableSets(_j).Value.UnPack() : null);}
                _o.byteVariableSetsCache.Clear();
                _o.byteVariableSets = new List<PlayerRecordByteVariableSet>();
                for(int _j = 0; _j < ByteVariableSetsLength; ++_j) {_o.byteVariableSets.Add(ByteVariableSets(_j).HasValue ? ByteVariableSets(_j).Value.UnPack() : null);}
                _o.integerVariableSetsCache.Clear();
                _o.integerVariableSets = new List<PlayerRecordIntegerVariableSet>();
                for(int _j = 0; _j < IntegerVariableSetsLength; ++_j) {_o.integerVariableSets.Add(IntegerVariableSets(_j).HasValue ? IntegerVariableSets(_j).Value.UnPack() : null);}
                // This becomes null when the buffer has no saved-hub table.
                _o.savedHubRolledDialogueEvents = SavedHubRolledDialogueEvents.HasValue ? SavedHubRolledDialogueEvents.Value.UnPack() : null;
                _o.rolledDialogueEventsCache.Clear();
                _o.rolledDialogueEvents = new List<PlayerRecordRolledDialogueEventEntry>();
                for(int _j = 0; _j < RolledDialogueEventsLength; ++_j) {_o.rolledDialogueEvents.Add(RolledDialogueEvents(_j).HasValue ? RolledDialogueEvents(_j).Value.UnPack() : null);}
                // The history list has no cache, so there is nothing to clear before replacing it.
                _o.interactablesThatHaveRolledDialogueEvents = new List<EntityHandle>();
                // An absent element is stored as the default handle rather than null.
                for(int _j = 0; _j < InteractablesThatHaveRolledDialogueEventsLength; ++_j) {_o.interactablesThatHaveRolledDialogueEvents.Add(InteractablesThatHaveRolledDialogueEvents(_j).HasValue ? InteractablesThatHaveRolledDialogueEvents(_j).Value.UnPack() : default(EntityHandle));}
                // Both flags read false when they are absent from the table.
                _o.introRunCompleted = IntroRunCompleted;
                _o.shouldRerollDialogueEvents = ShouldRerollDialogueEvents;
                return _o;
            }
            /// <summary>
            /// Serializes the instance's stored fields into the builder. A null instance gives the
            /// default offset, which a parent table treats as an absent field.
            /// </summary>
            public static Offset<FbPlayerRecordContext> Pack(FlatBufferBuilder builder, PlayerRecordContext _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbPlayerRecordContext>);
                // Each child vector is fully built before CreateFbPlayerRecordContext opens the
                // parent table. A null list leaves its offset at the default, and the field is
                // then omitted.
                var _boolVariableSets = default(VectorOffset);
                if (_o.boolVariableSets != null) {
                    var __boolVariableSets = new Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet>[_o.boolVariableSets.Count];
                    // Each set is packed as its own table first, and the resulting offsets are
                    // then gathered into the vector.
                    for (int _j = 0; _j < __boolVariableSets.Length; ++_j) { __boolVariableSets[_j] = PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet.Pack(builder, _o.boolVariableSets[_j], context); }
                    _boolVariableSets = CreateBoolVariableSetsVector(builder, context, __boolVariableSets);
                }
                var _byteVariableSets = default(VectorOffset);
                if (_o.byteVariableSets != null) {
                    var __byteVariableSets = new Offset<PlayerRecordByteVariableSet.FbPlayerRecordByteVariableSet>[_o.byteVariableSets.Count];
                    for (int _j = 0; _j < __byteVariableSets.Length; ++_j) { __byteVariableSets[_j] = PlayerRecordByteVariableSet.FbPlayerRecordByteVariableSet.Pack(builder, _o.byteVariableSets[_j], context); }
                    _byteVariableSets = CreateByteVariableSetsVector(builder, context, __byteVariableSets);
                }
                var _integerVariableSets = default(VectorOffset);
                if (_o.integerVariableSets != null) {
                    var __integerVariableSets = new Offset<PlayerRecordIntegerVariableSet.FbPlayerRecordIntegerVariableSet>[_o.integerVariableSets.Count];
                    for (int _j = 0; _j < __integerVariableSets.Length; ++_j) { __integerVariableSets[_j] = PlayerRecordIntegerVariableSet.FbPlayerRecordIntegerVariableSet.Pack(builder, _o.integerVariableSets[_j], context); }
                    _integerVariableSets = CreateIntegerVariableSetsVector(builder, context, __integerVariableSets);
                }
                // The saved-hub child table is packed only when present. Otherwise its default
                // offset leaves the field out.
                var _savedHubRolledDialogueEvents = _o.savedHubRolledDialogueEvents == null ? default(Offset<PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents>) : PlayerRecordSavedHubRolledDialogueEvents.FbPlayerRecordSavedHubRolledDialogueEvents.Pack(builder, _o.savedHubRolledDialogueEvents, context);
                var _rolledDialogueEvents = default(VectorOffset);
                if (_o.rolledDialogueEvents != null) {
                    var __rolledDialogueEvents = new Offset<PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry>[_o.rolledDialogueEvents.Count];
                    for (int _j = 0; _j < __rolledDialogueEvents.Length; ++_j) { __rolledDialogueEvents[_j] = PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry.Pack(builder, _o.rolledDialogueEvents[_j], context); }
                    _rolledDialogueEvents = CreateRolledDialogueEventsVector(builder, context, __rolledDialogueEvents);
                }
                var _interactablesThatHaveRolledDialogueEvents = default(VectorOffset);
                if (_o.interactablesThatHaveRolledDialogueEvents != null) {
                    // Handles are structs, so they are written inline inside the open vector. The
                    // loop runs from last to first so that they read back in list order.
                    StartInteractablesThatHaveRolledDialogueEventsVector(builder, _o.interactablesThatHaveRolledDialogueEvents.Count);
                    for (int _j = _o.interactablesThatHaveRolledDialogueEvents.Count - 1; _j >= 0; --_j) { LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.interactablesThatHaveRolledDialogueEvents[_j], context); }
                    _interactablesThatHaveRolledDialogueEvents = builder.EndVector();
                }
                // Hands the finished child offsets and the scalar fields to the one-call builder,
                // which opens and closes the table.
                return CreateFbPlayerRecordContext(builder,
                                                   context,
                                                   _o.entityHandle,
                                                   _o.patchVersion,
                                                   _boolVariableSets,
                                                   _byteVariableSets,
                                                   _integerVariableSets,
                                                   _savedHubRolledDialogueEvents,
                                                   _rolledDialogueEvents,
                                                   _interactablesThatHaveRolledDialogueEvents,
                                                   _o.introRunCompleted,
                                                   _o.shouldRerollDialogueEvents);
            }
        }
    }
}
