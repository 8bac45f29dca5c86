/*
 * Holds one chunk of an active stage: its entity handle, two lists of outgoing connections
 * (bridges and chunks), two unlock flags, relative and absolute layer numbers, a gameplay tag and
 * a flag for whether a chunk choice was made on it. GetVerifyHash folds every field into a
 * caller-supplied VerifyHash, and CopyTo overwrites another instance field by field. The nested
 * FbActiveStageChunk struct reads and writes the same fields as a FlatBuffers table. Pack turns an
 * instance into a table offset, and UnPack or UnPackTo turns a table back into an instance. The
 * nested IReadonly interface lists the getters.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{  
    /// <summary>
    /// The class implements IReadonly through its public getters, so callers holding that interface
    /// still get the chunk's own list objects.
    /// </summary>
    public class ActiveStageChunk : IVerifyHash, ICopyTo<ActiveStageChunk>, ActiveStageChunk.IReadonly
    {
        /// <summary>
        /// Leaves every field at its declared default: an invalid entity handle, an empty tag,
        /// empty lists, false flags and zero layers. UnPack relies on this and then overwrites each
        /// field.
        /// </summary>
        public ActiveStageChunk()
        {
        }

        /// <summary>
        /// Stores the given list objects themselves, so later changes the caller makes to them show
        /// up in this chunk and in its hash. The gameplay tag and the chunk-choice flag keep their
        /// defaults.
        /// </summary>
        public ActiveStageChunk(EntityHandle setEntityHandle, List<string> setPotentialChunkGuids,
            List<ActiveStageChunkConnection> setOutgoingBridges, List<ActiveStageChunkConnection> setOutgoingChunks, bool setIsUnlocked, bool setAreOutgoingConnectionsUnlocked, int setStageNodeId, int setRelativeLayer, int setAbsoluteLayer)
        {
            entityHandle = setEntityHandle;
            outgoingBridges = setOutgoingBridges;
            outgoingChunks = setOutgoingChunks;
            isUnlocked = setIsUnlocked;
            areOutgoingConnectionsUnlocked = setAreOutgoingConnectionsUnlocked;
            relativeLayer = setRelativeLayer;
            absoluteLayer = setAbsoluteLayer;
        }

        private bool isUnlocked;
        private bool areOutgoingConnectionsUnlocked;
        private int relativeLayer;
        private int absoluteLayer;
        /// <summary>
        /// Only SetChunkChoiceMadeOnThisChunk, CopyTo and UnPackTo write this field; no constructor
        /// argument reaches it.
        /// </summary>
        private bool chunkChoiceMadeOnThisChunk;

        /// <summary>
        /// Starts as EntityHandle.InvalidEntity. UnPackTo writes default(EntityHandle) instead when
        /// a table has no handle.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        
        /// <summary>
        /// Starts empty rather than null. After UnPackTo it is null when the table held no tag, and
        /// Pack then writes no string for it.
        /// </summary>
        private string gameplayTag = string.Empty;

        /// <summary>
        /// These list instances belong to this chunk. CopyTo fills the target's own lists instead
        /// of sharing these, while UnPackTo replaces them with new lists.
        /// </summary>
        private List<ActiveStageChunkConnection> outgoingBridges = new List<ActiveStageChunkConnection>();
        private List<ActiveStageChunkConnection> outgoingChunks = new List<ActiveStageChunkConnection>();
        
        /// <summary>
        /// Feeds each field, both lists included, into the caller's VerifyHash in a fixed order and
        /// returns the resulting hash value. A field added to the class takes part in the hash only
        /// if an Advance call for it is also added here.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(entityHandle);
            hash.AdvanceList(outgoingBridges);
            hash.AdvanceList(outgoingChunks);
            hash.Advance(isUnlocked);
            hash.Advance(areOutgoingConnectionsUnlocked);
            hash.Advance(relativeLayer);
            hash.Advance(absoluteLayer);
            hash.Advance(gameplayTag);
            hash.Advance(chunkChoiceMadeOnThisChunk);
            return hash.hash;
        }

        /// <summary>
        /// Overwrites copyTo with this chunk's state and returns copyTo. The list fields of copyTo
        /// are never reassigned; CoreUtilShared.CopyTo is handed copyTo's own list objects, so the
        /// two chunks do not end up holding the same list instance.
        /// </summary>
        public ActiveStageChunk CopyTo(ActiveStageChunk copyTo)
        {
            copyTo.entityHandle = entityHandle;
            CoreUtilShared.CopyTo(outgoingBridges, copyTo.outgoingBridges);
            CoreUtilShared.CopyTo(outgoingChunks, copyTo.outgoingChunks);
            copyTo.isUnlocked = isUnlocked;
            copyTo.areOutgoingConnectionsUnlocked = areOutgoingConnectionsUnlocked;
            copyTo.relativeLayer = relativeLayer;
            copyTo.absoluteLayer = absoluteLayer;
            copyTo.gameplayTag = gameplayTag;
            copyTo.chunkChoiceMadeOnThisChunk = chunkChoiceMadeOnThisChunk;
            return copyTo;
        }

        public EntityHandle GetEntityHandle()
        {
            return this.entityHandle;
        }
        
        /// <summary>
        /// Returns the stored list itself, not a copy. Adding to it changes this chunk, its hash
        /// and what Pack writes.
        /// </summary>
        public List<ActiveStageChunkConnection> GetOutgoingBridges()
        {
            return this.outgoingBridges;
        }

        /// <summary>
        /// Same live-list behaviour as GetOutgoingBridges.
        /// </summary>
        public List<ActiveStageChunkConnection> GetOutgoingChunks()
        {
            return this.outgoingChunks;
        }
        
        public bool IsUnlocked()
        {
            return isUnlocked;
        }

        public bool AreOutgoingConnectionsUnlocked()
        {
            return this.areOutgoingConnectionsUnlocked;
        }
        
        public int GetRelativeLayer() 
        {
            return relativeLayer;
        }
        
        public int GetAbsoluteLayer() 
        {
            return absoluteLayer;
        }
        
        public string GetGameplayTag()
        {
            return gameplayTag;
        }

        public bool GetChunkChoiceMadeOnThisChunk()
        {
            return chunkChoiceMadeOnThisChunk;
        }

        public void SetGameplayTag(string setGameplayTag)
        {
            gameplayTag = setGameplayTag;
        }
        
        public void SetIsUnlocked(bool setIsUnlocked) 
        {
            isUnlocked = setIsUnlocked;
        }

        public void SetRelativeLayer(int setLayer)
        {
            relativeLayer = setLayer;
        }

        public void SetAbsoluteLayer(int setLayer)
        {
            absoluteLayer = setLayer;
        }
        
        public void SetChunkChoiceMadeOnThisChunk(bool setNextChunkUnlocked) 
        {
            chunkChoiceMadeOnThisChunk = setNextChunkUnlocked;
        }
        
        public void SetAreOutgoingConnectionsUnlocked(bool setAreOutgoingConnectionsUnlocked) 
        {
            this.areOutgoingConnectionsUnlocked = setAreOutgoingConnectionsUnlocked;
        }

        /// <summary>
        /// Appends without checking for duplicates, so the same connection can appear twice and is
        /// then hashed and packed twice.
        /// </summary>
        public void AddOutgoingBridge(ActiveStageChunkConnection entityHandle)
        {
            this.outgoingBridges.Add(entityHandle);
        }

        public void AddOutgoingChunk(ActiveStageChunkConnection entityHandle)
        {
            this.outgoingChunks.Add(entityHandle);
        }
        
        /// <summary>
        /// A view over a FlatBuffers table holding one chunk. It wraps a ByteBuffer position and
        /// reads each field on demand, so its getters only work after __init or __assign has set
        /// that position.
        /// </summary>
        public struct FbActiveStageChunk : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbActiveStageChunk GetRootAsFbActiveStageChunk(ByteBuffer _bb) { return GetRootAsFbActiveStageChunk(_bb, new FbActiveStageChunk()); }
            /// <summary>
            /// The buffer starts with a 32-bit offset to the root table, relative to the current
            /// position; adding Position gives the table's absolute start.
            /// </summary>
            public static FbActiveStageChunk GetRootAsFbActiveStageChunk(ByteBuffer _bb, FbActiveStageChunk obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbActiveStageChunk __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
          
            /// <summary>
            /// Each getter looks up its vtable slot, and the slot is 4 plus twice the field id, so
            /// EntityHandle (id 0) uses 4 and AreOutgoingConnectionsUnlocked (id 8) uses 20. An
            /// offset of 0 means the field was not written, and the getter then returns null, 0 or
            /// false.
            /// </summary>
            public LansaLix.Ares.EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Returns null, not an empty string, when no tag was written.
            /// </summary>
            public string GameplayTag { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetGameplayTagBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetGameplayTagArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// Vector elements are 4-byte offsets, so element j sits at the vector start plus j*4
            /// and is followed through __indirect to its table. j must lie in
            /// 0..OutgoingBridgesLength-1.
            /// </summary>
            public LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection? OutgoingBridges(int j) { int o = __p.__offset(8); return o != 0 ? (LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection?)(new LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            /// <summary>
            /// Reports 0 when the vector is absent, so the UnPackTo loops run zero times.
            /// </summary>
            public int OutgoingBridgesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection? OutgoingChunks(int j) { int o = __p.__offset(10); return o != 0 ? (LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection?)(new LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int OutgoingChunksLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
            /// <summary>
            /// The builder does not store a scalar equal to its default, so a layer of 0 comes back
            /// through the o == 0 branch.
            /// </summary>
            public int RelativeLayer { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int AbsoluteLayer { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// Booleans are stored as one byte, and any nonzero byte reads as true.
            /// </summary>
            public bool ChunkChoiceMadeOnThisChunk { get { int o = __p.__offset(16); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsUnlocked { get { int o = __p.__offset(18); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public bool AreOutgoingConnectionsUnlocked { get { int o = __p.__offset(20); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

            /// <summary>
            /// Every string and vector offset must already exist, because FlatBuffers forbids
            /// creating them while a table is open; Pack creates them first and then calls this.
            /// The entity handle is a struct, so it is written inline here after StartTable.
            /// </summary>
            public static Offset<ActiveStageChunk.FbActiveStageChunk> CreateFbActiveStageChunk(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle entityHandle = default(EntityHandle),
                StringOffset gameplayTagOffset = default(StringOffset),
                VectorOffset outgoingBridgesOffset = default(VectorOffset),
                VectorOffset outgoingChunksOffset = default(VectorOffset),
                int relativeLayer = 0,
                int absoluteLayer = 0,
                bool chunkChoiceMadeOnThisChunk = false,
                bool isUnlocked = false,
                bool areOutgoingConnectionsUnlocked = false) {
                builder.StartTable(9);
                // The 4-byte ints and offsets are added before the 1-byte flags to keep alignment
                // padding small. The field ids passed to each Add method, not this call order,
                // decide where readers find each field.
                AddAbsoluteLayer(builder, absoluteLayer);
                AddRelativeLayer(builder, relativeLayer);
                AddOutgoingChunks(builder, outgoingChunksOffset);
                AddOutgoingBridges(builder, outgoingBridgesOffset);
                AddGameplayTag(builder, gameplayTagOffset);
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                AddAreOutgoingConnectionsUnlocked(builder, areOutgoingConnectionsUnlocked);
                AddIsUnlocked(builder, isUnlocked);
                AddChunkChoiceMadeOnThisChunk(builder, chunkChoiceMadeOnThisChunk);
                return EndFbActiveStageChunk(builder);
            }

            /// <summary>
            /// Manual alternative to CreateFbActiveStageChunk: call this, then the Add methods,
            /// then EndFbActiveStageChunk. The 9 must match the count of field ids 0 to 8.
            /// </summary>
            public static void StartFbActiveStageChunk(FlatBufferBuilder builder) { builder.StartTable(9); }
            /// <summary>
            /// Each Add passes a default of 0 or false, and the builder skips a value equal to that
            /// default. That is why the readers fall back to the same defaults.
            /// </summary>
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddGameplayTag(FlatBufferBuilder builder, StringOffset gameplayTagOffset) { builder.AddOffset(1, gameplayTagOffset.Value, 0); }
            public static void AddOutgoingBridges(FlatBufferBuilder builder, VectorOffset outgoingBridgesOffset) { builder.AddOffset(2, outgoingBridgesOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so elements are added from last to first, which
            /// leaves element 0 first in the finished vector. StartVector takes the 4-byte element
            /// size, the element count and a 4-byte alignment.
            /// </summary>
            public static VectorOffset CreateOutgoingBridgesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Adds the whole offset array in one call instead of element by element.
            /// </summary>
            public static VectorOffset CreateOutgoingBridgesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            /// <summary>
            /// After this call, exactly numElems offsets must be added, last element first, before
            /// EndVector is called.
            /// </summary>
            public static void StartOutgoingBridgesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddOutgoingChunks(FlatBufferBuilder builder, VectorOffset outgoingChunksOffset) { builder.AddOffset(3, outgoingChunksOffset.Value, 0); }
            public static VectorOffset CreateOutgoingChunksVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateOutgoingChunksVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.ActiveStageChunkConnection.FbActiveStageChunkConnection>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartOutgoingChunksVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddRelativeLayer(FlatBufferBuilder builder, int relativeLayer) { builder.AddInt(4, relativeLayer, 0); }
            public static void AddAbsoluteLayer(FlatBufferBuilder builder, int absoluteLayer) { builder.AddInt(5, absoluteLayer, 0); }
            public static void AddChunkChoiceMadeOnThisChunk(FlatBufferBuilder builder, bool chunkChoiceMadeOnThisChunk) { builder.AddBool(6, chunkChoiceMadeOnThisChunk, false); }
            public static void AddIsUnlocked(FlatBufferBuilder builder, bool isUnlocked) { builder.AddBool(7, isUnlocked, false); }
            public static void AddAreOutgoingConnectionsUnlocked(FlatBufferBuilder builder, bool areOutgoingConnectionsUnlocked) { builder.AddBool(8, areOutgoingConnectionsUnlocked, false); }
            /// <summary>
            /// Closes the table opened by StartTable(9) and wraps the returned position as a typed
            /// offset.
            /// </summary>
            public static Offset<ActiveStageChunk.FbActiveStageChunk> EndFbActiveStageChunk(FlatBufferBuilder builder) {
                return new Offset<ActiveStageChunk.FbActiveStageChunk>(builder.EndTable());
            }
            /// <summary>
            /// Builds a fresh ActiveStageChunk so UnPackTo starts from the class defaults.
            /// </summary>
            public ActiveStageChunk UnPack() {
                var _o = new ActiveStageChunk();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// Overwrites every field of _o from the table. Both lists are replaced with new list
            /// objects, so any list a caller got from _o earlier is no longer attached to it. A
            /// missing handle becomes default(EntityHandle), and a missing vector element becomes a
            /// null entry.
            /// </summary>
            public ActiveStageChunk UnPackTo(ActiveStageChunk _o)
            {
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                _o.gameplayTag = this.GameplayTag;
                _o.outgoingBridges = new List<ActiveStageChunkConnection>();
                for (var _j = 0; _j < this.OutgoingBridgesLength; ++_j) {_o.outgoingBridges.Add(this.OutgoingBridges(_j).HasValue ? this.OutgoingBridges(_j).Value.UnPack() : null);}
                _o.outgoingChunks = new List<ActiveStageChunkConnection>();
                for (var _j = 0; _j < this.OutgoingChunksLength; ++_j) {_o.outgoingChunks.Add(this.OutgoingChunks(_j).HasValue ? this.OutgoingChunks(_j).Value.UnPack() : null);}
                _o.relativeLayer = this.RelativeLayer;
                _o.absoluteLayer = this.AbsoluteLayer;
                _o.chunkChoiceMadeOnThisChunk = this.ChunkChoiceMadeOnThisChunk;
                _o.isUnlocked = this.IsUnlocked;
                _o.areOutgoingConnectionsUnlocked = this.AreOutgoingConnectionsUnlocked;
                return _o;
            }
            /// <summary>
            /// Returns offset 0 for a null chunk. Otherwise it first creates the tag string and
            /// both connection vectors, because they cannot be created inside an open table, and
            /// then hands their offsets to CreateFbActiveStageChunk.
            /// </summary>
            public static Offset<ActiveStageChunk.FbActiveStageChunk> Pack(FlatBufferBuilder builder, ActiveStageChunk _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<ActiveStageChunk.FbActiveStageChunk>);
                // A null tag writes no string and reads back as null. An empty tag writes a
                // zero-length string and reads back as empty.
                var _gameplayTag = _o.gameplayTag == null ? default(StringOffset) : builder.CreateString(_o.gameplayTag);
                var _outgoingBridges = default(VectorOffset);
                // A null list leaves the vector offset at its default, so the field is skipped and
                // UnPackTo produces an empty list. Each connection is packed into its own table
                // before the vector of their offsets is built; for a list of 2 connections, the
                // array holds 2 offsets and the vector keeps them in list order.
                if (_o.outgoingBridges != null) {
                    var __outgoingBridges = new Offset<ActiveStageChunkConnection.FbActiveStageChunkConnection>[_o.outgoingBridges.Count];
                    for (var _j = 0; _j < __outgoingBridges.Length; ++_j) { __outgoingBridges[_j] = ActiveStageChunkConnection.FbActiveStageChunkConnection.Pack(builder, _o.outgoingBridges[_j], context); }
                    _outgoingBridges = CreateOutgoingBridgesVector(builder, context, __outgoingBridges);
                }
                var _outgoingChunks = default(VectorOffset);
                if (_o.outgoingChunks != null) {
                    var __outgoingChunks = new Offset<ActiveStageChunkConnection.FbActiveStageChunkConnection>[_o.outgoingChunks.Count];
                    for (var _j = 0; _j < __outgoingChunks.Length; ++_j) { __outgoingChunks[_j] = ActiveStageChunkConnection.FbActiveStageChunkConnection.Pack(builder, _o.outgoingChunks[_j], context); }
                    _outgoingChunks = CreateOutgoingChunksVector(builder, context, __outgoingChunks);
                }
                return CreateFbActiveStageChunk(
                    builder, context,
                    _o.entityHandle,
                    _gameplayTag,
                    _outgoingBridges,
                    _outgoingChunks,
                    _o.relativeLayer,
                    _o.absoluteLayer,
                    _o.chunkChoiceMadeOnThisChunk,
                    _o.isUnlocked,
                    _o.areOutgoingConnectionsUnlocked);
            }
        }

        /// <summary>
        /// A getter-only view of a chunk, though the list getters still return the chunk's own
        /// lists.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle GetEntityHandle();
            List<ActiveStageChunkConnection> GetOutgoingBridges();
            List<ActiveStageChunkConnection> GetOutgoingChunks();
            bool IsUnlocked();
            bool AreOutgoingConnectionsUnlocked();
            string GetGameplayTag();
            bool GetChunkChoiceMadeOnThisChunk();
            int GetAbsoluteLayer();
            int GetRelativeLayer();
        }
    }
}
