/*
 * Holds every registered owner's FriendshipContext in a list, with an EntityHandleCache keyed by
 * owner handle for lookups. Per-NPC reads and writes take an owner handle, find that owner's
 * context through the cache and delegate to FriendshipContext. The list is what gets copied,
 * hashed and serialized, while the cache is filled from it by InitCache. For that reason, every
 * path that edits or replaces the list also updates or clears the cache. An owner must be
 * registered with RegisterEntity before its values can be set, and queries on unregistered owners
 * assert and return defaults.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public class FriendshipDB : IWorldStateSystem, IWorldStateSystemReadonly, ICopyTo<FriendshipDB>, IVerifyHash, FriendshipDB.IReadonly
    {
        public FriendshipDB()
        {
            // The cache is handed InitCache, which fills it from the list.
            friendshipContextsCache = new EntityHandleCache<FriendshipContext>(InitCache);
        }

        /// <summary>
        /// Adds each context under its owner handle. This relies on owner handles in the list being
        /// unique, which RegisterEntity asserts.
        /// </summary>
        private void InitCache()
        {
            foreach ( var friendshipContext in friendshipContexts )
            {
                friendshipContextsCache.Add( friendshipContext.GetOwnerEntityHandle(), friendshipContext );
            }
        }

        /// <summary>
        /// Looks up through the cache only. When expectToFind is true, a miss logs an assertion
        /// carrying the handle's text but still returns null, so every caller must handle null.
        /// </summary>
        private FriendshipContext FindFriendshipContext( EntityHandle entHandle, bool expectToFind = true )
        {
            var result = friendshipContextsCache.Get( entHandle );

            Log.Assert( LogGroups.Engine, result != null || expectToFind == false, entHandle.ToString() );
            return result;
        }

        /// <summary>
        /// Clears the target's cache rather than copying it, because it would still map to the
        /// target's old contexts. The list copy is delegated to CoreUtilShared.CopyTo.
        /// </summary>
        public FriendshipDB CopyTo( FriendshipDB copyTo )
        {
            copyTo.friendshipContextsCache.Clear();
            CoreUtilShared.CopyTo( this.friendshipContexts, copyTo.friendshipContexts );
            return copyTo;
        }

        /// <summary>
        /// Passes expectToFind as false, so probing for an absent owner does not assert.
        /// </summary>
        public bool GetHasEntity( EntityHandle entHandle )
        {
            return FindFriendshipContext( entHandle, false ) != null;
        }

        /// <summary>
        /// Hashes only the list, because the cache is derived from it and does not affect the hash.
        /// </summary>
        public int GetVerifyHash( VerifyHash hash )
        {
            hash.AdvanceList( friendshipContexts );

            return hash.hash;
        }

        /// <summary>
        /// Asserts that the handle is new, then adds a fresh context owned by it to both the list
        /// and the cache so the two stay in step.
        /// </summary>
        public void RegisterEntity( EntityHandle entHandle )
        {
            Log.Assert( LogGroups.Gameplay, !GetHasEntity( entHandle ) );
            var friendshipContext = new FriendshipContext();
            friendshipContext.SetOwnerEntityHandle( entHandle );
            friendshipContexts.Add( friendshipContext );

            friendshipContextsCache.Add( friendshipContext.GetOwnerEntityHandle(), friendshipContext );
        }

        /// <summary>
        /// Ignores an unknown handle without asserting. It removes the context from the list by
        /// reference and from the cache by the context's own owner handle.
        /// </summary>
        public void UnregisterEntity( EntityHandle entHandle )
        {
            var foundEntry = FindFriendshipContext( entHandle, false );
            if ( foundEntry != null )
            {
                friendshipContexts.Remove( foundEntry );
                friendshipContextsCache.Remove( foundEntry.GetOwnerEntityHandle() );
            }
        }

        /// <summary>
        /// An unknown owner triggers the assert and reads as 0 points, the same default a known
        /// owner gets for an NPC with no record.
        /// </summary>
        public int GetFriendshipPoints( EntityHandle entHandle, string npcGuid )
        {
            var foundEntry = FindFriendshipContext( entHandle );
            if ( foundEntry == null )
            {
                return 0;
            }

            return foundEntry.GetFriendshipPoints( npcGuid );
        }

        /// <summary>
        /// An unknown owner reads as level 1, matching FriendshipContext's default for a missing
        /// record.
        /// </summary>
        public int GetFriendshipLevel( EntityHandle entHandle, string npcGuid )
        {
            var foundEntry = FindFriendshipContext( entHandle );
            if ( foundEntry == null )
            {
                return 1;
            }

            return foundEntry.GetFriendshipLevel( npcGuid );
        }

        /// <summary>
        /// For an unknown owner, the assert fires and the write is dropped. No context is created
        /// here, only in RegisterEntity.
        /// </summary>
        public void SetFriendshipPoints( EntityHandle entHandle, string npcGuid, int friendshipPoints )
        {
            var foundEntry = FindFriendshipContext( entHandle );
            foundEntry?.SetFriendshipPoints( npcGuid, friendshipPoints );
        }

        public void SetFriendshipLevel( EntityHandle entHandle, string npcGuid, int friendshipLevel )
        {
            var foundEntry = FindFriendshipContext( entHandle );
            foundEntry?.SetFriendshipLevel( npcGuid, friendshipLevel );
        }

        /// <summary>
        /// Only appends to results, so an unknown owner leaves the list unchanged.
        /// </summary>
        public void GetFriendshipStates( EntityHandle entHandle, List<FriendshipState.IReadonly> results )
        {
            var foundEntry = FindFriendshipContext( entHandle );
            foundEntry?.GetFriendshipStates( results );
        }

        /// <summary>
        /// A read-only view that exposes the queries and CopyTo, but none of the setters and
        /// neither register nor unregister.
        /// </summary>
        public interface IReadonly
        {
            int GetVerifyHash( VerifyHash hash );
            bool GetHasEntity( EntityHandle entHandle );
            FriendshipDB CopyTo( FriendshipDB copyTo );
            int GetFriendshipPoints( EntityHandle entHandle, string npcGuid );
            int GetFriendshipLevel( EntityHandle entHandle, string npcGuid );
            void GetFriendshipStates( EntityHandle entHandle, List<FriendshipState.IReadonly> results );
        }

        /// <summary>
        /// Must map exactly the contexts in friendshipContexts, keyed by each context's owner
        /// handle.
        /// </summary>
        [WsNotCopied]
        private EntityHandleCache<FriendshipContext> friendshipContextsCache;

        /// <summary>
        /// Kept in registration order, with removals closed up. This is the order that is hashed
        /// and serialized.
        /// </summary>
        private List<FriendshipContext> friendshipContexts = new List<FriendshipContext>();

        /// <summary>
        /// A FlatBuffers view of the DB: a table with one slot holding a vector of context tables.
        /// The cache has no field and is never serialized.
        /// </summary>
        public struct FbFriendshipDB : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;

            public FlatBuffers.ByteBuffer ByteBuffer
            {
                get
                {
                    return __p.bb;
                }
            }

            public static void ValidateVersion() => FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();

            public static FbFriendshipDB GetRootAsFbFriendshipDB(FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbFriendshipDB(_bb, new FbFriendshipDB());
            }

            public static FbFriendshipDB GetRootAsFbFriendshipDB(FlatBuffers.ByteBuffer _bb,
                FbFriendshipDB obj)
            {
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init( int _i, FlatBuffers.ByteBuffer _bb)
            {
                __p = new FlatBuffers.Table(_i, _bb);
            }

            public FbFriendshipDB __assign( int _i, FlatBuffers.ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Vtable offset 4 is slot 0. Each element is a 4-byte offset that is followed to a
            /// context table, and callers keep j below FriendshipContextsLength.
            /// </summary>
            public FriendshipContext.FbFriendshipContext? FriendshipContexts(int j)
            {
                var o = __p.__offset(4);
                return o != 0 ? (FriendshipContext.FbFriendshipContext?)(new FriendshipContext.FbFriendshipContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }

            public int FriendshipContextsLength
            {
                get
                {
                    var o = __p.__offset(4);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// The vector must be built before the table is opened. With the default offset 0, the
            /// field is left out and reads back as no contexts.
            /// </summary>
            public static FlatBuffers.Offset<FriendshipDB.FbFriendshipDB> CreateFbFriendshipDB( FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.VectorOffset friendshipContextsOffset = default )
            {
                builder.StartTable(1);
                FriendshipDB.FbFriendshipDB.AddFriendshipContexts(builder, friendshipContextsOffset);
                return FriendshipDB.FbFriendshipDB.EndFbFriendshipDB(builder);
            }

            public static void StartFbFriendshipDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddFriendshipContexts(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset friendshipContextsOffset) { builder.AddOffset(0, friendshipContextsOffset.Value, 0); }
            /// <summary>
            /// Elements are added last to first because the builder writes back to front, which
            /// keeps list order in the buffer.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateFriendshipContextsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<FriendshipContext.FbFriendshipContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static FlatBuffers.VectorOffset CreateFriendshipContextsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<FriendshipContext.FbFriendshipContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartFriendshipContextsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<FriendshipDB.FbFriendshipDB> EndFbFriendshipDB(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FriendshipDB.FbFriendshipDB>(o);
            }

            public FriendshipDB UnPack()
            {
                // A new DB gets its cache from the constructor. UnPackTo replaces the list and
                // clears the cache.
                var _o = new FriendshipDB();
                return this.UnPackTo(_o);
            }

            public FriendshipDB UnPackTo( FriendshipDB _o )
            {
                // Clearing the cache before the list is swapped means no replaced context stays
                // reachable by handle. An element without a value becomes a null list entry.
                _o.friendshipContextsCache.Clear();
                _o.friendshipContexts = new List<FriendshipContext>();
                for (var _j = 0; _j < this.FriendshipContextsLength; ++_j)
                {
                    _o.friendshipContexts.Add(this.FriendshipContexts(_j).HasValue ? this.FriendshipContexts(_j).Value.UnPack() : null);
                }

                return _o;
            }

            /// <summary>
            /// Each context is packed into its own table first, then the vector, then the DB table.
            /// A null DB gives offset 0, and a null list leaves the field out.
            /// </summary>
            public static FlatBuffers.Offset<FriendshipDB.FbFriendshipDB> Pack( FlatBuffers.FlatBufferBuilder builder, FriendshipDB _o, IFlatBufferContext context )
            {
                if (_o == null) return default(FlatBuffers.Offset<FriendshipDB.FbFriendshipDB>);
                var __friendshipContexts = default(FlatBuffers.VectorOffset);
                if (_o.friendshipContexts != null)
                {
                    var __friendshipContextsOffsets = new FlatBuffers.Offset<FriendshipContext.FbFriendshipContext>[_o.friendshipContexts.Count];
                    for (var _j = 0; _j < __friendshipContextsOffsets.Length; ++_j)
                    {
                        __friendshipContextsOffsets[_j] = FriendshipContext.FbFriendshipContext.Pack(builder, _o.friendshipContexts[_j], context);
                    }

                    __friendshipContexts = FriendshipDB.FbFriendshipDB.CreateFriendshipContextsVector(builder, context, __friendshipContextsOffsets);
                }

                return FriendshipDB.FbFriendshipDB.CreateFbFriendshipDB(builder,
                    context,
                    __friendshipContexts);
            }
        }
    }
}
