using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    /// <summary>
    /// The registry of live world entities: every entity is created here first, which hands out
    /// its handle and records its type, and the other databases register it afterwards. Handles
    /// count up from 1 and are never reused, so a stale handle can't name a newer entity. The two
    /// lists run in parallel: the same index names the same entity, in creation order.
    /// </summary>
    public class EntityDB : IWorldStateSystemReadonly, IVerifyHash, EntityDB.IReadonly
    {
        /// <summary>
        /// Not copied with the world state; CopyTo clears the target's cache, and the cache is
        /// rebuilt from the copied lists through InitCache.
        /// </summary>
        [WsNotCopied]
        Dictionary<EntityHandle, int> entityIndexCache = new Dictionary<EntityHandle, int>();

        private List<EntityHandle> activeEntities = new List<EntityHandle>();
        private List<EntityType> activeEntityTypes = new List<EntityType>();
        private int nextEntityHandle = 1;

        public EntityDB CopyTo(EntityDB copyTo)
        {
            copyTo.entityIndexCache.Clear();

            CoreUtilShared.ShallowCopyTo(activeEntities, copyTo.activeEntities);
            CoreUtilShared.ShallowCopyTo(activeEntityTypes, copyTo.activeEntityTypes);
            copyTo.nextEntityHandle = nextEntityHandle;

            return copyTo;
        }

        /// <summary>
        /// The next handle is hashed too, so two worlds that created a different number of
        /// entities never hash alike even after removals.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceStructList(activeEntities);
            for (int i = 0; i < activeEntityTypes.Count; i++)
            {
                hash.Advance((int)activeEntityTypes[i]);
            }
            hash.Advance(nextEntityHandle);
            return hash.hash;
        }

        private void InitCache()
        {
            entityIndexCache.Clear();
            for (int i = 0; i < activeEntities.Count; i++)
            {
                entityIndexCache[activeEntities[i]] = i;
            }
        }

        private bool TryGetIndex(EntityHandle entHandle, out int index)
        {
            // An empty cache next to a non-empty list means it was cleared by a copy or an unpack.
            if (entityIndexCache.Count != activeEntities.Count)
            {
                InitCache();
            }
            return entityIndexCache.TryGetValue(entHandle, out index);
        }

        public EntityHandle AddEntity(EntityType entityType)
        {
            EntityHandle entHandle = new EntityHandle(nextEntityHandle);
            nextEntityHandle++;

            activeEntities.Add(entHandle);
            activeEntityTypes.Add(entityType);
            if (entityIndexCache.Count == activeEntities.Count - 1)
            {
                entityIndexCache[entHandle] = activeEntities.Count - 1;
            }
            return entHandle;
        }

        /// <summary>
        /// An unknown handle does nothing. The remaining entities keep their creation order.
        /// </summary>
        public void RemoveEntity(EntityHandle entHandle)
        {
            if (TryGetIndex(entHandle, out int index))
            {
                activeEntities.RemoveAt(index);
                activeEntityTypes.RemoveAt(index);
                // Every later index moved down by one.
                entityIndexCache.Clear();
            }
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            return TryGetIndex(entHandle, out _);
        }

        /// <summary>
        /// None for an unknown handle; expectToFind only adds an assertion naming the handle.
        /// </summary>
        public EntityType GetEntityType(EntityHandle entHandle, bool expectToFind = false)
        {
            if (TryGetIndex(entHandle, out int index))
            {
                return activeEntityTypes[index];
            }
            Log.Assert(LogGroups.Gameplay, !expectToFind, entHandle.ToString());
            return EntityType.None;
        }

        public IReadOnlyList<EntityHandle> GetActiveEntities()
        {
            return activeEntities;
        }

        // Interfaces //
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entHandle);
            EntityType GetEntityType(EntityHandle entHandle, bool expectToFind = false);
            IReadOnlyList<EntityHandle> GetActiveEntities();
        }

        #region FlatBuffers
        public struct FbEntityDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbEntityDB GetRootAsFbEntityDB(ByteBuffer _bb) { return GetRootAsFbEntityDB(_bb, new FbEntityDB()); }
            public static FbEntityDB GetRootAsFbEntityDB(ByteBuffer _bb, FbEntityDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbEntityDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? ActiveEntities(int j) { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(__p.__vector(o) + j * 4, __p.bb) : null; }
            public int ActiveEntitiesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            public EntityType ActiveEntityTypes(int j) { int o = __p.__offset(6); return o != 0 ? (EntityType)__p.bb.Get(__p.__vector(o) + j * 1) : (EntityType)0; }
            public int ActiveEntityTypesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public int NextEntityHandle { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<FbEntityDB> CreateFbEntityDB(FlatBufferBuilder builder,
                IFlatBufferContext context,
                VectorOffset activeEntitiesOffset = default(VectorOffset),
                VectorOffset activeEntityTypesOffset = default(VectorOffset),
                int nextEntityHandle = 0)
            {
                builder.StartTable(3);
                AddNextEntityHandle(builder, nextEntityHandle);
                AddActiveEntityTypes(builder, activeEntityTypesOffset);
                AddActiveEntities(builder, activeEntitiesOffset);
                return EndFbEntityDB(builder);
            }

            public static void StartFbEntityDB(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddActiveEntities(FlatBufferBuilder builder, VectorOffset activeEntitiesOffset) { builder.AddOffset(0, activeEntitiesOffset.Value, 0); }
            public static void StartActiveEntitiesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddActiveEntityTypes(FlatBufferBuilder builder, VectorOffset activeEntityTypesOffset) { builder.AddOffset(1, activeEntityTypesOffset.Value, 0); }
            /// <summary>
            /// Bytes are pushed last to first because the builder writes backwards, so element 0 is
            /// read back first.
            /// </summary>
            public static VectorOffset CreateActiveEntityTypesVector(FlatBufferBuilder builder, IFlatBufferContext context, EntityType[] data) { builder.StartVector(1, data.Length, 1); for (int i = data.Length - 1; i >= 0; i--) builder.AddByte((byte)data[i]); return builder.EndVector(); }
            public static void StartActiveEntityTypesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(1, numElems, 1); }
            public static void AddNextEntityHandle(FlatBufferBuilder builder, int nextEntityHandle) { builder.AddInt(2, nextEntityHandle, 0); }
            public static Offset<FbEntityDB> EndFbEntityDB(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbEntityDB>(o);
            }

            public EntityDB UnPack()
            {
                var _o = new EntityDB();
                return UnPackTo(_o);
            }
            public EntityDB UnPackTo(EntityDB _o)
            {
                _o.entityIndexCache.Clear();
                _o.activeEntities = new List<EntityHandle>();
                for (var _j = 0; _j < this.ActiveEntitiesLength; ++_j) { _o.activeEntities.Add(this.ActiveEntities(_j).HasValue ? this.ActiveEntities(_j).Value.UnPack() : EntityHandle.InvalidEntity); }
                _o.activeEntityTypes = new List<EntityType>();
                for (var _j = 0; _j < this.ActiveEntityTypesLength; ++_j) { _o.activeEntityTypes.Add(this.ActiveEntityTypes(_j)); }
                _o.nextEntityHandle = this.NextEntityHandle;
                return _o;
            }

            public static Offset<FbEntityDB> Pack(FlatBufferBuilder builder, EntityDB _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbEntityDB>);
                var _activeEntities = default(VectorOffset);
                if (_o.activeEntities != null)
                {
                    // Structs are written inline, last to first, so they read back in list order.
                    StartActiveEntitiesVector(builder, _o.activeEntities.Count);
                    for (var _j = _o.activeEntities.Count - 1; _j >= 0; --_j) { EntityHandle.FbEntityHandle.Pack(builder, _o.activeEntities[_j], context); }
                    _activeEntities = builder.EndVector();
                }
                var _activeEntityTypes = default(VectorOffset);
                if (_o.activeEntityTypes != null)
                {
                    _activeEntityTypes = CreateActiveEntityTypesVector(builder, context, _o.activeEntityTypes.ToArray());
                }
                return CreateFbEntityDB(builder,
                    context,
                    _activeEntities,
                    _activeEntityTypes,
                    _o.nextEntityHandle);
            }
        }
        #endregion
    }
}
