/*
 * Tracks respawn orbs as a list of RespawnOrbContext objects, each keyed by its owner handle and
 * recording which unit that orb should respawn. Registering and unregistering keep the list and a
 * handle-keyed cache in step. Lookups go through FindRespawnOrbContext on the cache, while
 * GetRespawnOrbs and the hash walk the list. CopyTo and the FlatBuffers struct move only the list
 * between instances and clear the target's cache, which holds InitCache as the routine that
 * refills it from the list.
 */
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class RespawnOrbDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, RespawnOrbDB.IReadonly
    {
        // standard DB systems are not copied yet, each system needs a way to rebuild cache efficiently when derived to
        [WsNotCopiedAttribute] EntityHandleCache<RespawnOrbContext> respawnOrbContextsCache;
        /// <summary>
        /// This list is the authoritative orb state; the cache must hold each entry here under its
        /// UnitOwnerEntHandle.
        /// </summary>
        List<RespawnOrbContext> respawnOrbContexts = new List<RespawnOrbContext>();
        
        public RespawnOrbDB()
        {
            // InitCache is passed to the cache as the routine that fills it from
            // respawnOrbContexts.
            respawnOrbContextsCache = new EntityHandleCache<RespawnOrbContext>(InitCache);
        }
        public RespawnOrbDB CopyTo(RespawnOrbDB copyTo)
        {
            // The cache is cleared so no entry still points at the target's old contexts once the
            // copy overwrites its list.
            copyTo.respawnOrbContextsCache.Clear();
            respawnOrbContexts.CopyTo(copyTo.respawnOrbContexts);
            return copyTo;
        }
        
        public int GetVerifyHash(VerifyHash hash)
        {
            // Only the list is hashed; each context hashes its owner, then its unit.
            hash.AdvanceList(respawnOrbContexts);
            return hash.hash;
        }
        
        private void InitCache()
        {
            // Keys each context by its owner handle, the same key RegisterEntity uses.
            foreach(RespawnOrbContext respawnOrbContext in respawnOrbContexts) {
                respawnOrbContextsCache.Add(respawnOrbContext.UnitOwnerEntHandle, respawnOrbContext);
            }
        }
        public void RegisterEntity(EntityHandle entHandle)
        {
            // Registration expects a new owner; the assert reports a duplicate registration.
            Log.Assert(LogGroups.Gameplay, GetHasEntity(entHandle) == false);
            // The constructor asserts entHandle is valid and takes it as the owner, with no unit
            // to respawn set yet.
            RespawnOrbContext context = new(entHandle);
            respawnOrbContexts.Add(context);
            respawnOrbContextsCache.Add(context.UnitOwnerEntHandle, context);
        }
        public void UnregisterEntity(EntityHandle entHandle)
        {
            // Passing false lets an unknown handle be unregistered silently.
            RespawnOrbContext context = FindRespawnOrbContext(entHandle, false);
            if (context != null) {
                respawnOrbContexts.Remove(context);
                // The cache key entHandle equals the context's owner handle, because the lookup
                // found the context under that key.
                respawnOrbContextsCache.Remove(entHandle);
            }
        }
    
        public bool GetHasEntity(EntityHandle ownerEntHandle)
        {
            return FindRespawnOrbContext(ownerEntHandle, false) != null;
        }
        
        public void SetUnitToRespawnEntHandle(EntityHandle ownerEntHandle, EntityHandle unitToRespawnEntHandle)
        {
            // For an unknown owner the assert fires and the null-conditional skips the store.
            FindRespawnOrbContext(ownerEntHandle)?.SetUnitToRespawnEntHandle(unitToRespawnEntHandle);
        }
        public EntityHandle GetUnitToRespawnEntHandle(EntityHandle ownerEntHandle)
        {
            RespawnOrbContext context = FindRespawnOrbContext(ownerEntHandle);
            // An unknown owner returns InvalidEntity, the same value an orb with no unit set
            // returns, so this value alone can't tell the two cases apart.
            return context != null ? context.UnitToRespawnEntHandle : EntityHandle.InvalidEntity;
        }        
        /// <summary>
        /// Lazy iterator over the list in list order. Registering or unregistering while
        /// enumerating changes the list, and the enumeration then throws InvalidOperationException.
        /// </summary>
        public IEnumerable<EntityHandle> GetRespawnOrbs()
        {
            foreach (RespawnOrbContext respawnOrbContext in respawnOrbContexts)
            {
                yield return respawnOrbContext.UnitOwnerEntHandle;
            }
        }

        /// <summary>
        /// A miss with expectToFind true is reported through Log.Assert with the handle's text, not
        /// through Log.Error as in the player DB; null is returned either way.
        /// </summary>
        private RespawnOrbContext FindRespawnOrbContext(EntityHandle ownerEntHandle, bool expectToFind = true)
        {
            var context = respawnOrbContextsCache.Get(ownerEntHandle);
            Log.Assert(LogGroups.Gameplay, !expectToFind || context != null, ownerEntHandle.ToString());
            return context;
        }

        public struct FbRespawnOrbDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbRespawnOrbDB GetRootAsFbRespawnOrbDB(ByteBuffer _bb) { return GetRootAsFbRespawnOrbDB(_bb, new FbRespawnOrbDB()); }
            public static FbRespawnOrbDB GetRootAsFbRespawnOrbDB(ByteBuffer _bb, FbRespawnOrbDB obj) { return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbRespawnOrbDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public RespawnOrbContext.FbRespawnOrbContext? RespawnOrbContexts(int j)
            {
                // Vtable offset 4 holds one vector of 4-byte offsets to child tables. j must stay
                // below RespawnOrbContextsLength.
                int offset = __p.__offset(4);
                if (offset == 0) {
                    return null;
                }
                return new RespawnOrbContext.FbRespawnOrbContext().__assign(__p.__indirect(__p.__vector(offset) + j * 4), __p.bb);
            }
            public int RespawnOrbContextsLength
            {
                get {
                    int offset = __p.__offset(4);
                    return offset != 0 ? __p.__vector_len(offset) : 0;
                }
            }

            /// <summary>
            /// With the default vector offset 0 no field is written, and the table reads back with
            /// length 0.
            /// </summary>
            public static Offset<FbRespawnOrbDB> CreateFbRespawnOrbDB(FlatBufferBuilder builder, IFlatBufferContext context, VectorOffset respawnOrbContextsOffset = default)
            {
                builder.StartTable(1);
                AddRespawnOrbContexts(builder, respawnOrbContextsOffset);
                return EndFbRespawnOrbDB(builder);
            }
            public static void StartFbRespawnOrbDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddRespawnOrbContexts(FlatBufferBuilder builder, VectorOffset respawnOrbContextsOffset) { builder.AddOffset(0, respawnOrbContextsOffset.Value, 0); }
            public static VectorOffset CreateRespawnOrbContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<RespawnOrbContext.FbRespawnOrbContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // Elements are added last to first because the builder writes back to front; [a,
                // b] is added as b, a and reads back as a, b.
                for (int i = data.Length - 1; i >= 0; i--) {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }
            public static VectorOffset CreateRespawnOrbContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<RespawnOrbContext.FbRespawnOrbContext>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }
            public static void StartRespawnOrbContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbRespawnOrbDB> EndFbRespawnOrbDB(FlatBufferBuilder builder)
            {
                return new Offset<FbRespawnOrbDB>(builder.EndTable());
            }

            public RespawnOrbDB UnPack()
            {
                var db = new RespawnOrbDB();
                return UnPackTo(db);
            }
            public RespawnOrbDB UnPackTo(RespawnOrbDB _o)
            {
                // Rebuilds the list and clears the cache.
                _o.respawnOrbContextsCache.Clear();
                // A new list is filled in buffer order, and the cache was cleared above so it
                // keeps no entries for the old contexts.
                _o.respawnOrbContexts = new List<RespawnOrbContext>();
                for (int i = 0; i < RespawnOrbContextsLength; i++) {
                    // Each context unpacks its owner and unit handles; a missing handle becomes
                    // default(EntityHandle).
                    _o.respawnOrbContexts.Add(RespawnOrbContexts(i).HasValue ? RespawnOrbContexts(i).Value.UnPack() : null);
                }
                return _o;
            }
            public static Offset<FbRespawnOrbDB> Pack(FlatBufferBuilder builder, RespawnOrbDB _o, IFlatBufferContext context)
            {
                if (_o == null) {
                    return default(Offset<FbRespawnOrbDB>);
                }
                var respawnOrbContextsOffset = default(VectorOffset);
                if (_o.respawnOrbContexts != null) {
                    // All child tables are packed before CreateFbRespawnOrbDB starts this table,
                    // because the builder cannot nest table construction.
                    var contextOffsets = new Offset<RespawnOrbContext.FbRespawnOrbContext>[_o.respawnOrbContexts.Count];
                    for (int i = 0; i < contextOffsets.Length; i++) {
                        contextOffsets[i] = RespawnOrbContext.FbRespawnOrbContext.Pack(builder, _o.respawnOrbContexts[i], context);
                    }
                    // If the list is null this is skipped, the offset stays 0 and no vector is
                    // written.
                    respawnOrbContextsOffset = CreateRespawnOrbContextsVector(builder, context, contextOffsets);
                }
                return CreateFbRespawnOrbDB(builder, context, respawnOrbContextsOffset);
            }
        }
        
        /// <summary>
        /// Read-only view for callers that query orbs but don't set units.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle ownerEntHandle);
            EntityHandle GetUnitToRespawnEntHandle(EntityHandle ownerEntHandle);
            IEnumerable<EntityHandle> GetRespawnOrbs();
        }
    }
}
