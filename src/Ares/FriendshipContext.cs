/*
 * Keeps one owner entity's friendship records, one FriendshipState per NPC guid, in a list that is
 * searched linearly. Reads fall back to defaults (0 points, level 1) for an NPC with no record,
 * and writes create the record on first use. CopyTo and GetVerifyHash cover the same two fields,
 * the owner handle and the state list, so snapshots and their hashes stay comparable. The nested
 * FbFriendshipContext struct maps those two fields onto a FlatBuffers table, with the owner in
 * slot 0 and the state vector in slot 1. Pack writes a context into a builder, and UnPack or
 * UnPackTo rebuild one from a buffer.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace LansaLix.Ares
{
    public class FriendshipContext : ICopyTo<FriendshipContext>, IVerifyHash
    {
        public EntityHandle GetOwnerEntityHandle()
        {
            return ownerEntHandle;
        }

        public void SetOwnerEntityHandle( EntityHandle setOwnerEntHandle )
        {
            ownerEntHandle = setOwnerEntHandle;
        }

        /// <summary>
        /// Compares guids with string equality and returns the first match. The setters below only
        /// append when nothing matches, so there is at most one record per guid. With no match,
        /// result is null and false is returned.
        /// </summary>
        public bool TryFindFriendshipStateForNpc( string npcGuid, out FriendshipState result )
        {
            foreach ( var friendshipState in friendshipStates )
            {
                if ( friendshipState.GetNpcGuid() == npcGuid )
                {
                    result = friendshipState;
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// An NPC with no record reads as 0 points, and reading never creates a record.
        /// </summary>
        public int GetFriendshipPoints( string npcGuid )
        {
            if ( TryFindFriendshipStateForNpc( npcGuid, out var friendshipState ) )
            {
                return friendshipState.GetFriendshipPoints();
            }

            return 0;
        }

        /// <summary>
        /// The default is level 1, not 0, when the NPC has no record. FriendshipDB returns the same
        /// default for an unknown owner.
        /// </summary>
        public int GetFriendshipLevel( string npcGuid )
        {
            if ( TryFindFriendshipStateForNpc( npcGuid, out var friendshipState ) )
            {
                return friendshipState.GetFriendshipLevel();
            }

            return 1;
        }

        /// <summary>
        /// Updates the matching record in place, or appends a new one carrying the guid and points.
        /// A new record's level keeps FriendshipState's own initial value.
        /// </summary>
        public void SetFriendshipPoints( string npcGuid, int friendshipPoints )
        {
            if ( TryFindFriendshipStateForNpc( npcGuid, out var friendshipState ) )
            {
                friendshipState.SetFriendshipPoints( friendshipPoints );
                return;
            }

            var newFriendshipState = new FriendshipState();
            newFriendshipState.SetNpcGuid( npcGuid );
            newFriendshipState.SetFriendshipPoints( friendshipPoints );

            friendshipStates.Add( newFriendshipState );
        }

        /// <summary>
        /// Uses the same find-or-append pattern as SetFriendshipPoints but sets only the level, so
        /// a new record keeps FriendshipState's initial points.
        /// </summary>
        public void SetFriendshipLevel( string npcGuid, int friendshipLevel )
        {
            if ( TryFindFriendshipStateForNpc( npcGuid, out var friendshipState ) )
            {
                friendshipState.SetFriendshipLevel( friendshipLevel );
                return;
            }

            var newFriendshipState = new FriendshipState();
            newFriendshipState.SetNpcGuid( npcGuid );
            newFriendshipState.SetFriendshipLevel( friendshipLevel );

            friendshipStates.Add( newFriendshipState );
        }

        /// <summary>
        /// Appends to results without clearing it, so a caller that reuses a list must clear it
        /// first. The entries are the live records seen through their read-only interface, not
        /// copies.
        /// </summary>
        public void GetFriendshipStates( List<FriendshipState.IReadonly> results )
        {
            results.AddRange( friendshipStates );
        }

        /// <summary>
        /// Copies the owner handle and hands the state list to CoreUtilShared.CopyTo to fill the
        /// target's list. It returns the target so calls can be chained.
        /// </summary>
        public FriendshipContext CopyTo( FriendshipContext copyTo )
        {
            copyTo.ownerEntHandle = ownerEntHandle;
            CoreUtilShared.CopyTo( friendshipStates, copyTo.friendshipStates );
            return copyTo;
        }

        /// <summary>
        /// The owner handle is hashed before the list, so changing this order would change every
        /// hash value.
        /// </summary>
        public int GetVerifyHash( VerifyHash hash )
        {
            hash.Advance( ownerEntHandle );
            hash.AdvanceList( friendshipStates );

            return hash.hash;
        }

        /// <summary>
        /// Holds InvalidEntity until SetOwnerEntityHandle is called, which
        /// FriendshipDB.RegisterEntity does right after construction.
        /// </summary>
        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;

        private List<FriendshipState> friendshipStates = new List<FriendshipState>();

        /// <summary>
        /// A view over a FlatBuffers table. __p holds the buffer and the table's position, and
        /// every accessor reads from the buffer on demand instead of copying data out.
        /// </summary>
        public struct FbFriendshipContext : FlatBuffers.IFlatbufferObject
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

            /// <summary>
            /// Reads the 32-bit offset stored at the buffer's current position and adds that
            /// position to it to locate the root table.
            /// </summary>
            public static FbFriendshipContext GetRootAsFbFriendshipContext(FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbFriendshipContext(_bb, new FbFriendshipContext());
            }

            public static FbFriendshipContext GetRootAsFbFriendshipContext(FlatBuffers.ByteBuffer _bb,
                FbFriendshipContext obj)
            {
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init( int _i, FlatBuffers.ByteBuffer _bb)
            {
                __p = new FlatBuffers.Table(_i, _bb);
            }

            public FbFriendshipContext __assign( int _i, FlatBuffers.ByteBuffer _bb )
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Vtable offset 4 is field slot 0, and a zero offset means the field was not written,
            /// so null is returned. The handle is an inline struct, so it is addressed directly at
            /// o + bb_pos rather than through __indirect.
            /// </summary>
            public EntityHandle.FbEntityHandle? OwnerEntHandle
            {
                get
                {
                    var o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign( o + __p.bb_pos, __p.bb) : null;
                }
            }
            /// <summary>
            /// Vtable offset 6 is slot 1. Each vector element is a 4-byte offset that __indirect
            /// follows to a state table. Callers keep j below FriendshipStatesLength.
            /// </summary>
            public FriendshipState.FbFriendshipState? FriendshipStates(int j)
            {
                var o = __p.__offset(6);
                return o != 0 ? (FriendshipState.FbFriendshipState?)(new FriendshipState.FbFriendshipState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }

            /// <summary>
            /// An absent vector reads as length 0, so an omitted field and an empty list unpack the
            /// same way.
            /// </summary>
            public int FriendshipStatesLength
            {
                get
                {
                    var o = __p.__offset(6);
                    return o != 0 ? __p.__vector_len(o) : 0;
                }
            }

            /// <summary>
            /// The states vector must already be built, because FlatBuffers cannot create nested
            /// objects while a table is open. The owner handle is a struct, so it is packed inside
            /// the open table and added straight after. With default arguments the vector offset is
            /// 0 and the handle is default.
            /// </summary>
            public static FlatBuffers.Offset<FriendshipContext.FbFriendshipContext> CreateFbFriendshipContext( FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle ownerEntHandle = default, FlatBuffers.VectorOffset friendshipStatesOffset = default )
            {
                builder.StartTable(2);
                FriendshipContext.FbFriendshipContext.AddFriendshipStates(builder, friendshipStatesOffset);
                FriendshipContext.FbFriendshipContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
                return FriendshipContext.FbFriendshipContext.EndFbFriendshipContext(builder);
            }

            public static void StartFbFriendshipContext(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// Structs are stored inline, so the handle struct has to be the last thing written
            /// before this call.
            /// </summary>
            public static void AddOwnerEntHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
            /// <summary>
            /// The last argument is the default value, and FlatBuffers skips writing a value equal
            /// to it. A zero vector offset therefore leaves slot 1 absent.
            /// </summary>
            public static void AddFriendshipStates(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset friendshipStatesOffset) { builder.AddOffset(1, friendshipStatesOffset.Value, 0); }
            /// <summary>
            /// The builder writes back to front, so elements are added from last to first to keep
            /// list order in the buffer. The arguments 4, n and 4 are element size in bytes,
            /// element count and alignment.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateFriendshipStatesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<FriendshipState.FbFriendshipState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Builds the same vector, but copies the whole offset array in one call instead of
            /// looping.
            /// </summary>
            public static FlatBuffers.VectorOffset CreateFriendshipStatesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<FriendshipState.FbFriendshipState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartFriendshipStatesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static FlatBuffers.Offset<FriendshipContext.FbFriendshipContext> EndFbFriendshipContext(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FriendshipContext.FbFriendshipContext>(o);
            }

            public FriendshipContext UnPack()
            {
                var _o = new FriendshipContext();
                return this.UnPackTo(_o);
            }

            /// <summary>
            /// Overwrites both fields of the target and gives it a new list rather than clearing
            /// the old one, so lists taken from it earlier keep their contents. A missing owner
            /// field becomes new EntityHandle(), not InvalidEntity. An element without a value is
            /// stored as null.
            /// </summary>
            public FriendshipContext UnPackTo( FriendshipContext _o )
            {
                _o.ownerEntHandle = this.OwnerEntHandle.HasValue ? this.OwnerEntHandle.Value.UnPack() : new EntityHandle();
                _o.friendshipStates = new List<FriendshipState>();
                for (var _j = 0; _j < this.FriendshipStatesLength; ++_j)
                {
                    _o.friendshipStates.Add(this.FriendshipStates(_j).HasValue ? this.FriendshipStates(_j).Value.UnPack() : null);
                }

                return _o;
            }

            /// <summary>
            /// Returns offset 0 for a null context. Each state is packed first, then the vector,
            /// and only then is the table opened in CreateFbFriendshipContext. A null list leaves
            /// the states field out, and it reads back as an empty list.
            /// </summary>
            public static FlatBuffers.Offset<FriendshipContext.FbFriendshipContext> Pack( FlatBuffers.FlatBufferBuilder builder, FriendshipContext _o, IFlatBufferContext context )
            {
                if (_o == null) return default(FlatBuffers.Offset<FriendshipContext.FbFriendshipContext>);
                var __friendshipStates = default(FlatBuffers.VectorOffset);
                if (_o.friendshipStates != null)
                {
                    var __friendshipStatesOffsets = new FlatBuffers.Offset<FriendshipState.FbFriendshipState>[_o.friendshipStates.Count];
                    for (var _j = 0; _j < __friendshipStatesOffsets.Length; ++_j)
                    {
                        __friendshipStatesOffsets[_j] = FriendshipState.FbFriendshipState.Pack(builder, _o.friendshipStates[_j], context);
                    }

                    __friendshipStates = FriendshipContext.FbFriendshipContext.CreateFriendshipStatesVector(builder, context, __friendshipStatesOffsets);
                }

                return FriendshipContext.FbFriendshipContext.CreateFbFriendshipContext(builder,
                    context,
                    _o.ownerEntHandle,
                    __friendshipStates);

            }
        }
    }
}
