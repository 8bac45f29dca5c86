/*
 * Keeps a registry of draft contexts keyed by entity handle, held in two parallel lists where the
 * handle at index i owns the context at index i. RegisterEntity adds an empty context. One
 * InitWith call then binds it to either an interactable handle or a quest data id, and the query
 * methods locate it by handle and report which kind it is. Reverse lookups scan the contexts
 * linearly for a matching interactable or quest id. A failed lookup is logged as an error only
 * when the caller passes expectToFind as true. The same two lists are copied to another instance,
 * fed into a verification hash, and packed to or unpacked from a FlatBuffers table that stores
 * them as two vectors in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class DraftContextDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, DraftContextDB.IReadonly
    {
        /// <summary>
        /// Read-only view for callers that may query draft contexts but must not register, remove
        /// or initialise them.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle draftContextHandle);
            IReadOnlyList<EntityHandle> GetActiveDraftContextHandles();
            /// <summary>
            /// On every lookup, expectToFind only controls whether a missing handle is logged as an
            /// error. The return value reports whether the draft context exists either way.
            /// </summary>
            bool TryGetIsInteractable(EntityHandle draftContextHandle, out bool value, bool expectToFind = true);
            bool TryGetIsInteractable(EntityHandle draftContextHandle, out bool isInteractable, out EntityHandle interactableHandle, bool expectToFind = true);
            bool TryGetIsQuest(EntityHandle draftContextHandle, out bool value, bool expectToFind = true);
            bool TryGetIsQuest(EntityHandle draftContextHandle, out bool isQuest, out string questDataId, bool expectToFind = true);
            bool TryGetInteractableHandle(EntityHandle draftContextHandle, out EntityHandle value, bool expectToFind = true);
            bool TryGetQuestDataId(EntityHandle draftContextHandle, out string value, bool expectToFind = true);
            bool TryGetDraftContextHandleForInteractable(EntityHandle interactableHandle, out EntityHandle value, bool expectToFind = true);
            bool TryGetDraftContextHandleForQuest(string questDataId, out EntityHandle value, bool expectToFind = true);
        }


        /// <summary>
        /// Kept index-aligned with activeDraftContexts: every add and remove touches both lists at
        /// the same index, so a handle's position is also the position of its context.
        /// </summary>
        private List<EntityHandle> activeDraftContextHandles = new List<EntityHandle>();
        private List<DraftContext> activeDraftContexts = new List<DraftContext>();
        
        /// <summary>
        /// Passes expectToFind as false because a missing handle is the normal case here. A handle
        /// that is already present is not added again; it only produces an error naming its
        /// existing index.
        /// </summary>
        public void RegisterEntity(EntityHandle draftContextHandle)
        {
            int indexOfExistingDraftContext;
            if (!TryGetIndexOf(draftContextHandle, out indexOfExistingDraftContext, false))
            {
                activeDraftContextHandles.Add(draftContextHandle);
                // The new entry is unbound. AssertIsNotInitialized treats a context with an
                // invalid interactable handle and a null or empty quest id as unbound, so either
                // InitWith call can still succeed on it.
                activeDraftContexts.Add(new DraftContext());
                return;
            }

            Log.Error(LogGroups.Gameplay, string.Format("Tried to add draft context twice: {0} - previously at index: {1}", draftContextHandle, indexOfExistingDraftContext));
        }

        /// <summary>
        /// An unknown handle is silently ignored. Removing at one index from both lists keeps them
        /// aligned, and every later entry shifts down by one.
        /// </summary>
        public void UnregisterEntity(EntityHandle draftContextHandle)
        {
            int indexOfDraftContext;
            if (TryGetIndexOf(draftContextHandle, out indexOfDraftContext, false))
            {
                activeDraftContextHandles.RemoveAt(indexOfDraftContext);
                activeDraftContexts.RemoveAt(indexOfDraftContext);
            }
        }

        public bool GetHasEntity(EntityHandle draftContextHandle)
        {
            return activeDraftContextHandles.Contains(draftContextHandle);
        }

        /// <summary>
        /// Returns the live field rather than a snapshot, so callers see later registrations and
        /// removals. It must not be kept across them if the positions matter.
        /// </summary>
        public IReadOnlyList<EntityHandle> GetActiveDraftContextHandles()
        {
            return activeDraftContextHandles;
        }

        /// <summary>
        /// Logs an error if the handle was never registered. It refuses to rebind a context that
        /// already holds an interactable or a quest, so through these calls a context gets at most
        /// one binding.
        /// </summary>
        public void InitWithInteractable(EntityHandle draftContextHandle, EntityHandle setInteractableHandle)
        {
            int indexOfDraftContext;
            if (TryGetIndexOf(draftContextHandle, out indexOfDraftContext, true))
            {
                // DraftContext is a reference type (UnPackTo stores null in this list), so setting
                // the handle on this local changes the stored entry.
                DraftContext draftContext = activeDraftContexts[indexOfDraftContext];
                if (AssertIsNotInitialized(draftContextHandle, draftContext))
                {
                    draftContext.SetInteractableHandle(setInteractableHandle);
                }
            }
        }

        public void InitWithQuest(EntityHandle draftContextHandle, string setQuestDataId)
        {
            int indexOfDraftContext;
            if (TryGetIndexOf(draftContextHandle, out indexOfDraftContext, true))
            {
                DraftContext draftContext = activeDraftContexts[indexOfDraftContext];
                if (AssertIsNotInitialized(draftContextHandle, draftContext))
                {
                    draftContext.SetQuestDataId(setQuestDataId);
                }
            }
        }

        /// <summary>
        /// Overload for callers who only need to know whether the context is for an interactable;
        /// the handle is read and discarded.
        /// </summary>
        public bool TryGetIsInteractable(EntityHandle draftContextHandle, out bool value, bool expectToFind = true)
        {
            EntityHandle unusedHandle;
            return TryGetIsInteractableImpl(draftContextHandle, out value, out unusedHandle, expectToFind);
        }

        public bool TryGetIsInteractable(EntityHandle draftContextHandle, out bool isInteractable, out EntityHandle interactableHandle, bool expectToFind = true)
        {
            return TryGetIsInteractableImpl(draftContextHandle, out isInteractable, out interactableHandle, expectToFind);
        }

        public bool TryGetIsQuest(EntityHandle draftContextHandle, out bool value, bool expectToFind = true)
        {
            string unusedQuestDataId;
            return TryGetIsQuestImpl(draftContextHandle, out value, out unusedQuestDataId, expectToFind);
        }

        public bool TryGetIsQuest(EntityHandle draftContextHandle, out bool isQuest, out string questDataId, bool expectToFind = true)
        {
            return TryGetIsQuestImpl(draftContextHandle, out isQuest, out questDataId, expectToFind);
        }

        /// <summary>
        /// Returns true whenever the draft context exists, even when it is not bound to an
        /// interactable. In that case value holds the stored, invalid handle, so callers must still
        /// check it. The mismatch is logged only when expectToFind is true.
        /// </summary>
        public bool TryGetInteractableHandle(EntityHandle draftContextHandle, out EntityHandle value, bool expectToFind = true)
        {
            bool unusedIsInteractable;
            bool foundDraftContext = TryGetIsInteractableImpl(draftContextHandle, out unusedIsInteractable, out value, expectToFind);
            if (expectToFind && foundDraftContext && !unusedIsInteractable)
            {
                Log.Error(LogGroups.Gameplay, string.Format("Found draft context: {0} - but context was not initialized, or was not for interactable", draftContextHandle));
            }

            return foundDraftContext;
        }

        /// <summary>
        /// As with the interactable variant, true only means the context exists. value may be null
        /// or empty when the context is unbound or bound to an interactable.
        /// </summary>
        public bool TryGetQuestDataId(EntityHandle draftContextHandle, out string value, bool expectToFind = true)
        {
            bool unusedIsQuest;
            bool foundDraftContext = TryGetIsQuestImpl(draftContextHandle, out unusedIsQuest, out value, expectToFind);
            if (expectToFind && foundDraftContext && !unusedIsQuest)
            {
                Log.Error(LogGroups.Gameplay, string.Format("Found draft context: {0} - but context was not initialized, or was not for quest", draftContextHandle));
            }

            return foundDraftContext;
        }

        /// <summary>
        /// Linear scan over all contexts in registration order. The first context whose stored
        /// interactable handle equals the argument wins, and its owner is taken from the same index
        /// in the handle list.
        /// </summary>
        public bool TryGetDraftContextHandleForInteractable(EntityHandle interactableHandle, out EntityHandle value, bool expectToFind = true)
        {
            bool foundDraftContext = false;
            // Gives value a defined result when nothing matches, so callers ignoring the return
            // still get InvalidEntity.
            value = EntityHandle.InvalidEntity;
            for (int i = 0; i < activeDraftContexts.Count; ++i)
            {
                if (activeDraftContexts[i].InteractableHandle == interactableHandle)
                {
                    value = activeDraftContextHandles[i];
                    foundDraftContext = true;
                    break;
                }
            }

            if (!foundDraftContext && expectToFind)
            {
                Log.Error(LogGroups.Gameplay, string.Format("Expected to find draft context for interactable: {0}", interactableHandle));
            }

            return foundDraftContext;
        }

        public bool TryGetDraftContextHandleForQuest(string questDataId, out EntityHandle value, bool expectToFind = true)
        {
            bool foundDraftContext = false;
            value = EntityHandle.InvalidEntity;
            for (int i = 0; i < activeDraftContexts.Count; ++i)
            {
                // String equality here compares by value, so any id with the same characters
                // matches. The first matching context in list order is returned.
                if (activeDraftContexts[i].QuestDataId == questDataId)
                {
                    value = activeDraftContextHandles[i];
                    foundDraftContext = true;
                    break;
                }
            }

            if (!foundDraftContext && expectToFind)
            {
                Log.Error(LogGroups.Gameplay, "Expected to find draft context for quest: " + questDataId);
            }

            return foundDraftContext;
        }
        
        /// <summary>
        /// Writes both lists into the target's existing lists through the shared copy helpers and
        /// returns the target so the call can be chained. The source lists are left untouched.
        /// </summary>
        public DraftContextDB CopyTo(DraftContextDB copyTo)
        {
            CoreUtilShared.ShallowCopyTo<EntityHandle>(activeDraftContextHandles, copyTo.activeDraftContextHandles);
            CoreUtilShared.CopyTo<DraftContext>(activeDraftContexts, copyTo.activeDraftContexts);
            return copyTo;
        }
        
        /// <summary>
        /// Serialized form of the database: a table with two fields. Slot 0 (vtable offset 4) holds
        /// the handle vector and slot 1 (vtable offset 6) holds the context vector.
        /// </summary>
        public struct FbDraftContextDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbDraftContextDB GetRootAsFbDraftContextDB(ByteBuffer _bb) { return GetRootAsFbDraftContextDB(_bb, new FbDraftContextDB()); }
            /// <summary>
            /// The buffer starts at its current position with a 4-byte offset to the root table, so
            /// the table lies at that offset plus the position.
            /// </summary>
            public static FbDraftContextDB GetRootAsFbDraftContextDB(ByteBuffer _bb, FbDraftContextDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbDraftContextDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Handles are stored inline as 4-byte structs, so element j starts at the vector start
            /// plus j*4. For j = 2 that is byte 8 of the vector data. Returns null only when the
            /// whole field is absent.
            /// </summary>
            public EntityHandle.FbEntityHandle? ActiveDraftContextHandles(int j) { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(__p.__vector(o) + j * 4, __p.bb) : null; }
            /// <summary>
            /// Reports zero when the field is absent, which makes loops over the vector safe for
            /// buffers written without it.
            /// </summary>
            public int ActiveDraftContextHandlesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// Contexts are tables, so the vector holds 4-byte offsets, and each element is reached
            /// through __indirect instead of being read in place.
            /// </summary>
            public DraftContext.FbDraftContext? ActiveDraftContexts(int j) { int o = __p.__offset(6); return o != 0 ? (DraftContext.FbDraftContext?)(new DraftContext.FbDraftContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int ActiveDraftContextsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            
            public static Offset<FbDraftContextDB> CreateFbDraftContextDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset activeDraftContextHandlesOffset = default(VectorOffset),
                VectorOffset activeDraftContextsOffset = default(VectorOffset))
            {
                // Each field is placed by its slot number, not by the order of the Add calls, so
                // contexts may be added before handles.
                builder.StartTable(2);
                AddActiveDraftContexts(builder, activeDraftContextsOffset);
                AddActiveDraftContextHandles(builder, activeDraftContextHandlesOffset);
                return EndFbDraftContextDB(builder);
            }
            
            public static void StartFbDraftContextDB(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddActiveDraftContextHandles(FlatBufferBuilder builder, VectorOffset activeDraftContextHandlesOffset) { builder.AddOffset(0, activeDraftContextHandlesOffset.Value, 0); }
            /// <summary>
            /// Element size 4 and alignment 4 match the inline 4-byte handle struct read back in
            /// ActiveDraftContextHandles.
            /// </summary>
            public static void StartActiveDraftContextHandlesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddActiveDraftContexts(FlatBufferBuilder builder, VectorOffset activeDraftContextsOffset) { builder.AddOffset(1, activeDraftContextsOffset.Value, 0); }

            public static VectorOffset CreateActiveDraftContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<DraftContext.FbDraftContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // The builder grows toward the front of the buffer, so offsets are added from the
                // last one to the first; data[0] then ends up as element 0.
                for (int i = data.Length - 1; i >= 0; i--) { builder.AddOffset(data[i].Value); }
                return builder.EndVector();
            }

            public static VectorOffset CreateActiveDraftContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<DraftContext.FbDraftContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // Writes the whole offset array in one call instead of looping. The array is
                // expected to be in the order the vector should have.
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartActiveDraftContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbDraftContextDB> EndFbDraftContextDB(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbDraftContextDB>(o);
            }
            
            public DraftContextDB UnPack()
            {
                var _o = new DraftContextDB();
                return this.UnPackTo(_o);
            }
            
            public DraftContextDB UnPackTo(DraftContextDB _o)
            {
                // Replaces the target's lists with new ones rather than appending, so any earlier
                // contents of _o are dropped. An absent field yields an empty list.
                _o.activeDraftContextHandles = new List<EntityHandle>();
                // An element that cannot be read becomes a default EntityHandle, so the handle
                // list keeps the same length as the vector.
                for (var _j = 0; _j < this.ActiveDraftContextHandlesLength; ++_j) {_o.activeDraftContextHandles.Add(this.ActiveDraftContextHandles(_j).HasValue ? this.ActiveDraftContextHandles(_j).Value.UnPack() : default);}
                _o.activeDraftContexts = new List<DraftContext>();
                // An unreadable context becomes null, which keeps index alignment with the handle
                // list but leaves a null entry for later code to meet.
                for (var _j = 0; _j < this.ActiveDraftContextsLength; ++_j) {_o.activeDraftContexts.Add(this.ActiveDraftContexts(_j).HasValue ? this.ActiveDraftContexts(_j).Value.UnPack() : null);}
                return _o;
            }
            
            public static Offset<DraftContextDB.FbDraftContextDB> Pack(FlatBufferBuilder builder, DraftContextDB _o, IFlatBufferContext context)
            {
                // A null database packs to the default offset, so a parent table can leave this
                // field empty.
                if (_o == null) return default(Offset<FbDraftContextDB>);
                var _activeDraftContextHandles = default(VectorOffset);
                if (_o.activeDraftContextHandles != null)
                {
                    // Handle structs have to be written inline between StartVector and EndVector,
                    // and in reverse order so that index 0 comes first when read.
                    StartActiveDraftContextHandlesVector(builder, _o.activeDraftContextHandles.Count);
                    for (var _j = _o.activeDraftContextHandles.Count - 1; _j >= 0; --_j) { EntityHandle.FbEntityHandle.Pack(builder, _o.activeDraftContextHandles[_j], context); }
                    _activeDraftContextHandles = builder.EndVector();
                }
                var _activeDraftContexts = default(VectorOffset);
                if (_o.activeDraftContexts != null)
                {
                    // Each context is packed as its own table before the vector is started,
                    // because FlatBuffers does not allow building a table while a vector is open.
                    var __activeDraftContexts = new Offset<DraftContext.FbDraftContext>[_o.activeDraftContexts.Count];
                    for (var _j = 0; _j < __activeDraftContexts.Length; ++_j) { __activeDraftContexts[_j] = DraftContext.FbDraftContext.Pack(builder, _o.activeDraftContexts[_j], context); }
                    _activeDraftContexts = CreateActiveDraftContextsVector(builder, context, __activeDraftContexts);
                }
                // The table is created last, after both child vectors exist, because it can only
                // refer to offsets that are already in the buffer.
                return CreateFbDraftContextDB(builder, context,
                    _activeDraftContextHandles,
                    _activeDraftContexts);
            }
        }

        /// <summary>
        /// Shared body of the interactable queries. Outputs start as false and InvalidEntity, and
        /// are overwritten only when the handle is found. isInteractable comes purely from whether
        /// the stored handle is valid, so a context holding InvalidEntity reports false yet still
        /// returns true.
        /// </summary>
        private bool TryGetIsInteractableImpl(EntityHandle draftContextHandle, out bool isInteractable, out EntityHandle interactableHandle, bool expectToFind)
        {
            bool foundDraftContext = false;
            isInteractable = false;
            interactableHandle = EntityHandle.InvalidEntity;
            int indexOfDraftContext;
            if (TryGetIndexOf(draftContextHandle, out indexOfDraftContext, expectToFind))
            {
                interactableHandle = activeDraftContexts[indexOfDraftContext].InteractableHandle;
                isInteractable = interactableHandle.IsValid;
                foundDraftContext = true;
            }

            return foundDraftContext;
        }

        /// <summary>
        /// Shared body of the quest queries. questDataId is copied from the context, and isQuest is
        /// true only for a non-empty id: both null and "" count as not a quest, while "q1" counts
        /// as one.
        /// </summary>
        private bool TryGetIsQuestImpl(EntityHandle draftContextHandle, out bool isQuest, out string questDataId, bool expectToFind)
        {
            bool foundDraftContext = false;
            isQuest = false;
            questDataId = null;
            int indexOfDraftContext;
            if (TryGetIndexOf(draftContextHandle, out indexOfDraftContext, expectToFind))
            {
                questDataId = activeDraftContexts[indexOfDraftContext].QuestDataId;
                isQuest = !string.IsNullOrEmpty(questDataId);
                foundDraftContext = true;
            }

            return foundDraftContext;
        }
        
        /// <summary>
        /// IndexOf uses EntityHandle equality and returns the first position or -1. Since
        /// RegisterEntity rejects duplicates, the first position is the only one.
        /// </summary>
        private bool TryGetIndexOf(EntityHandle draftContextHandle, out int index, bool expectToFind)
        {
            index = activeDraftContextHandles.IndexOf(draftContextHandle);
            bool foundIndex = index != -1;
            if (!foundIndex && expectToFind)
            {
                Log.Error(LogGroups.Gameplay, string.Format("Expected to find draft context: {0}", draftContextHandle));
            }

            return foundIndex;
        }

        /// <summary>
        /// The interactable check runs first, so a context somehow holding both bindings logs only
        /// the interactable message. Returns true only when neither binding is set.
        /// </summary>
        private static bool AssertIsNotInitialized(EntityHandle draftContextHandle, DraftContext draftContext)
        {
            bool assertPassed = true;
            if (draftContext.InteractableHandle.IsValid)
            {
                Log.Error(LogGroups.Gameplay, string.Format("Found draft context: {0} - but context was already initialized for interactable", draftContextHandle));
                assertPassed = false;
            }
            else if (!string.IsNullOrEmpty(draftContext.QuestDataId))
            {
                Log.Error(LogGroups.Gameplay, string.Format("Found draft context: {0} - but context was already initialized for quest", draftContextHandle));
                assertPassed = false;
            }

            return assertPassed;
        }

        /// <summary>
        /// Feeds both lists into the supplied hash, handles first and then contexts, and returns
        /// the hash's accumulated value. Nothing outside these two lists affects the result.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(this.activeDraftContextHandles);
            hash.AdvanceList(this.activeDraftContexts);
            return hash.hash;
        }
    }
}
