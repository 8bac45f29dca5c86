/*
 * Keeps two per-player flags, chatting and submitting feedback, for registered entities in a list
 * of PlayerPropertyContext objects, and every lookup goes through a handle-keyed cache.
 * RegisterEntity and UnregisterEntity change the list and the cache together. The Get/Set pairs
 * find a context through FindPlayerPropertyContext; for an unknown handle a setter changes nothing
 * and a getter returns false. CopyTo and the nested FlatBuffers struct move only the list between
 * instances and clear the target's cache, which holds InitCache as the routine that refills it
 * from the list. IReadonly exposes the query methods alone.
 */
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class PlayerPropertyDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, PlayerPropertyDB.IReadonly
    {
        // standard DB systems are not copied yet, each system needs a way to rebuild cache efficiently when derived to
        [WsNotCopiedAttribute] EntityHandleCache<PlayerPropertyContext> playerContextsCache;
        /// <summary>
        /// This list is the authoritative state: CopyTo, GetVerifyHash and Pack all read it, and
        /// each entry should also be in the cache under its owner handle.
        /// </summary>
        List<PlayerPropertyContext> playerContexts = new List<PlayerPropertyContext>();
        public PlayerPropertyDB()
        {
            // InitCache is passed to the cache as the routine that fills it from playerContexts.
            playerContextsCache = new EntityHandleCache<PlayerPropertyContext>(InitCache);
        }
        public PlayerPropertyDB CopyTo(PlayerPropertyDB copyTo)
        {
            // The cache is cleared first so it keeps no entries pointing at the target's old
            // context objects once the list has been copied over.
            copyTo.playerContextsCache.Clear();
            playerContexts.CopyTo(copyTo.playerContexts);
            return copyTo;
        }
        
        public int GetVerifyHash(VerifyHash hash)
        {
            // Only the list is hashed, since the cache carries no state of its own.
            hash.AdvanceList(playerContexts);
            return hash.hash;
        }
        
        /// <summary>
        /// Walks the list in order and adds each context under the owner handle stored in it, so
        /// the cache ends up matching the list.
        /// </summary>
        private void InitCache()
        {
            foreach(PlayerPropertyContext playerContext in playerContexts) {
                playerContextsCache.Add(playerContext.GetOwnerEntityHandle(), playerContext);
            }
        }

        public void RegisterEntity(EntityHandle entHandle)
        {
            // Registration expects a new handle; the assert reports a second registration of the
            // same entity.
            Log.Assert(LogGroups.Gameplay, GetHasEntity(entHandle) == false);
            PlayerPropertyContext context = new PlayerPropertyContext();
            context.SetOwnerEntityHandle(entHandle);
            playerContexts.Add(context);
            // The context is keyed by the handle read back from it, which is the entHandle set two
            // lines up.
            playerContextsCache.Add(context.GetOwnerEntityHandle(), context);
        }
        public void UnregisterEntity(EntityHandle entHandle)
        {
            // Passing false means unregistering an unknown handle logs nothing and does nothing.
            var context = FindPlayerPropertyContext(entHandle, false);
            if (context != null) {
                // Both the list and the cache must drop the entry, or later lookups would find a
                // context that the list, the hash and packed state no longer have.
                playerContexts.Remove(context);
                playerContextsCache.Remove(context.GetOwnerEntityHandle());
            }
        }
        public bool GetHasEntity(EntityHandle entHandle)
        {
            return FindPlayerPropertyContext(entHandle, false) != null;
        }

        /// <summary>
        /// Every lookup uses the cache, never the list. With expectToFind true (the default), a
        /// miss logs an error with the handle's text; null is returned either way.
        /// </summary>
        private PlayerPropertyContext FindPlayerPropertyContext(EntityHandle entHandle, bool expectToFind = true)
        {
            var playerContext = playerContextsCache.Get(entHandle);
            if (playerContext == null && expectToFind) {
                Log.Error(LogGroups.Engine, entHandle.ToString());
            }
            return playerContext;
        }
    
        public void SetIsChatting(EntityHandle entHandle, bool setIsChatting)
        {
            // For an unregistered handle the error is logged and the null-conditional skips the
            // call, so nothing is stored.
            FindPlayerPropertyContext(entHandle)?.SetIsChatting(setIsChatting);
        }
        public bool GetIsChatting(EntityHandle entHandle)
        {
            // An unknown handle reads as false after the error is logged.
            return FindPlayerPropertyContext(entHandle)?.GetIsChatting() ?? false;
        }
        public void SetIsSubmittingFeedback(EntityHandle entHandle, bool setIsSubmittingFeedback)
        {
            FindPlayerPropertyContext(entHandle)?.SetIsSubmittingFeedback(setIsSubmittingFeedback);
        }
        public bool GetIsSubmittingFeedback(EntityHandle entHandle)
        {
            return FindPlayerPropertyContext(entHandle)?.GetIsSubmittingFeedback() ?? false;
        }

        public struct FbPlayerPropertyDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPlayerPropertyDB GetRootAsFbPlayerPropertyDB(ByteBuffer _bb) { return GetRootAsFbPlayerPropertyDB(_bb, new FbPlayerPropertyDB()); }
            /// <summary>
            /// Reads the root offset stored as an int at the buffer's current position and adds
            /// that position to reach the root table.
            /// </summary>
            public static FbPlayerPropertyDB GetRootAsFbPlayerPropertyDB(ByteBuffer _bb, FbPlayerPropertyDB obj) { return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbPlayerPropertyDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public PlayerPropertyContext.FbPlayerPropertyContext? PlayerContexts(int j)
            {
                // Vtable offset 4 is the table's first field slot; 0 means the vector was never
                // written.
                int offset = __p.__offset(4);
                if (offset == 0) {
                    return null;
                }
                // Each vector element is a 4-byte offset to a child table, so element j sits j * 4
                // past the vector start and __indirect follows it. j must stay below
                // PlayerContextsLength, because it is not checked here.
                return new PlayerPropertyContext.FbPlayerPropertyContext().__assign(__p.__indirect(__p.__vector(offset) + j * 4), __p.bb);
            }
            public int PlayerContextsLength
            {
                get {
                    int offset = __p.__offset(4);
                    // An absent vector reads as length 0, so loops over it do nothing.
                    return offset != 0 ? __p.__vector_len(offset) : 0;
                }
            }

            /// <summary>
            /// The table has one field. With the default VectorOffset (value 0), AddOffset matches
            /// its default of 0 and writes no field, so a DB packed from a null list reads back
            /// with PlayerContextsLength 0.
            /// </summary>
            public static Offset<FbPlayerPropertyDB> CreateFbPlayerPropertyDB(FlatBufferBuilder builder, IFlatBufferContext context, VectorOffset playerContextsOffset = default)
            {
                builder.StartTable(1);
                AddPlayerContexts(builder, playerContextsOffset);
                return EndFbPlayerPropertyDB(builder);
            }
            public static void StartFbPlayerPropertyDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddPlayerContexts(FlatBufferBuilder builder, VectorOffset playerContextsOffset) { builder.AddOffset(0, playerContextsOffset.Value, 0); }
            public static VectorOffset CreatePlayerContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerPropertyContext.FbPlayerPropertyContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // FlatBufferBuilder writes back to front, so adding from the last element down
                // leaves data[0] first. For example, [a, b, c] is added as c, b, a and reads back
                // as a, b, c.
                for (int i = data.Length - 1; i >= 0; i--) {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }
            public static VectorOffset CreatePlayerContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerPropertyContext.FbPlayerPropertyContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // Adds the whole offset array in one call instead of element by element.
                builder.Add(data);
                return builder.EndVector();
            }
            public static void StartPlayerContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbPlayerPropertyDB> EndFbPlayerPropertyDB(FlatBufferBuilder builder)
            {
                return new Offset<FbPlayerPropertyDB>(builder.EndTable());
            }

            public PlayerPropertyDB UnPack()
            {
                var db = new PlayerPropertyDB();
                return UnPackTo(db);
            }
            public PlayerPropertyDB UnPackTo(PlayerPropertyDB _o)
            {
                // Replaces the list and clears the cache.
                _o.playerContextsCache.Clear();
                _o.playerContexts = new List<PlayerPropertyContext>();
                for (int i = 0; i < PlayerContextsLength; i++) {
                    // Each entry is unpacked into a new PlayerPropertyContext in buffer order, so
                    // list order survives a pack/unpack round trip.
                    _o.playerContexts.Add(PlayerContexts(i).HasValue ? PlayerContexts(i).Value.UnPack() : null);
                }
                return _o;
            }
            public static Offset<FbPlayerPropertyDB> Pack(FlatBufferBuilder builder, PlayerPropertyDB _o, IFlatBufferContext context)
            {
                // A null DB packs to the default offset 0.
                if (_o == null) {
                    return default(Offset<FbPlayerPropertyDB>);
                }
                var playerContextsOffset = default(VectorOffset);
                if (_o.playerContexts != null) {
                    // Child tables are finished before this table starts, because a
                    // FlatBufferBuilder cannot build two tables at once; their offsets are
                    // collected first.
                    var contextOffsets = new Offset<PlayerPropertyContext.FbPlayerPropertyContext>[_o.playerContexts.Count];
                    for (int i = 0; i < contextOffsets.Length; i++) {
                        contextOffsets[i] = PlayerPropertyContext.FbPlayerPropertyContext.Pack(builder, _o.playerContexts[i], context);
                    }
                    playerContextsOffset = CreatePlayerContextsVector(builder, context, contextOffsets);
                }
                // If the list is null the vector offset stays 0, so no field is written.
                return CreateFbPlayerPropertyDB(builder, context, playerContextsOffset);
            }
        }
        
        /// <summary>
        /// Read-only view for callers that only query player flags.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entHandle);
            bool GetIsChatting(EntityHandle entHandle);
            bool GetIsSubmittingFeedback(EntityHandle entHandle);
        }
    }
}
