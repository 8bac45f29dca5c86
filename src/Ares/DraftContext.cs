/*
 * DraftContext holds one entity handle and one quest data id, which are read through properties or
 * the IReadonly view and changed only through the two setters. CopyTo and GetVerifyHash handle
 * both fields in the same order, so copies and hashes stay in step. The nested FbDraftContext
 * struct maps the same two fields onto a FlatBuffers table. Pack writes a DraftContext into a
 * builder, and UnPack or UnPackTo read one back from a buffer.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class DraftContext : IVerifyHash, ICopyTo<DraftContext>, DraftContext.IReadonly
    {
        /// <summary>
        /// Starts as EntityHandle.InvalidEntity, so a new context refers to no entity until
        /// SetInteractableHandle is called.
        /// </summary>
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        private string questDataId = string.Empty;

        public EntityHandle InteractableHandle => interactableHandle;
        public string QuestDataId => questDataId;
        
        public void SetInteractableHandle(EntityHandle setInteractableHandle)
        {
            interactableHandle = setInteractableHandle;
        }

        public void SetQuestDataId(string setQuestDataId)
        {
            questDataId = setQuestDataId;
        }
        
        /// <summary>
        /// Overwrites both fields of an existing dest instead of allocating a new one, and returns
        /// dest so calls can be chained. The string reference is shared, which works because C#
        /// strings are immutable.
        /// </summary>
        public DraftContext CopyTo(DraftContext dest)
        {
            dest.interactableHandle = interactableHandle;
            dest.questDataId = questDataId;
            return dest;
        }
        
        /// <summary>
        /// The handle is fed in before the id, and swapping the two calls changes the resulting
        /// hash value.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(interactableHandle);
            hash.Advance(questDataId);
            return hash.hash;
        }
        public struct FbDraftContext : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer
            {
                get { return __p.bb; }
            }

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbDraftContext GetRootAsFbDraftContext(ByteBuffer _bb)
            {
                return GetRootAsFbDraftContext(_bb, new FbDraftContext());
            }

            public static FbDraftContext GetRootAsFbDraftContext(ByteBuffer _bb, FbDraftContext obj)
            {
                // The root table offset is a 32-bit value stored at the buffer's current position
                // and counted from that position. Adding Position turns it into the table's
                // absolute start.
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbDraftContext __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }


            public EntityHandle.FbEntityHandle? InteractableHandle
            {
                get
                {
                    // Vtable slot 4 belongs to field 0. __offset returns 0 when the field was not
                    // written, and the property then yields null.
                    int o = __p.__offset(4);
                    // The handle is a struct stored inline in the table, so its position is o plus
                    // bb_pos with no indirection.
                    return o != 0 ? (EntityHandle.FbEntityHandle?) new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public string QuestDataId
            {
                get
                {
                    int o = __p.__offset(6);
                    // A missing field gives null here, not string.Empty.
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            /// <summary>
            /// Returns the raw UTF-8 bytes of field slot 6 without decoding them into a string.
            /// </summary>
            public ArraySegment<byte>? GetQuestDataIdBytes()
            {
                return __p.__vector_as_arraysegment(6);
            }

            public byte[] GetQuestDataIdArray()
            {
                return __p.__vector_as_array<byte>(6);
            }

            public static Offset<FbDraftContext> CreateFbDraftContext(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle interactableHandle = default,
                StringOffset questDataIdOffset = default)
            {
                // Two slots are reserved: slot 0 holds the handle and slot 1 holds the id. The
                // string offset is passed in because a string must be created before the table
                // starts. The handle struct is written by FbEntityHandle.Pack while the table is
                // still open, because AddStruct records a struct placed inline.
                builder.StartTable(2);
                FbDraftContext.AddQuestDataId(builder, questDataIdOffset);
                FbDraftContext.AddInteractableHandle(builder,
                    EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
                return FbDraftContext.EndFbDraftContext(builder);
            }

            public static void StartFbDraftContext(FlatBufferBuilder builder)
            {
                builder.StartTable(2);
            }

            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset)
            {
                builder.AddStruct(0, interactableHandleOffset.Value, 0);
            }

            public static void AddQuestDataId(FlatBufferBuilder builder, StringOffset questDataIdOffset)
            {
                builder.AddOffset(1, questDataIdOffset.Value, 0);
            }

            public static Offset<FbDraftContext> EndFbDraftContext(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbDraftContext>(o);
            }

            public DraftContext UnPack()
            {
                var _o = new DraftContext();
                return this.UnPackTo(_o);
            }

            public DraftContext UnPackTo(DraftContext _o)
            {
                // When the buffer has no handle, the field gets new EntityHandle() rather than the
                // InvalidEntity value set by the field initializer.
                _o.interactableHandle = this.InteractableHandle.HasValue
                    ? this.InteractableHandle.Value.UnPack()
                    : new EntityHandle();
                // A missing id field sets questDataId to null.
                _o.questDataId = this.QuestDataId;
                return _o;
            }

            public static Offset<FbDraftContext> Pack(FlatBufferBuilder builder, DraftContext _o,
                IFlatBufferContext context)
            {
                // A null source packs to the default offset, and no table is written.
                if (_o == null) return default(Offset<FbDraftContext>);
                // Only a null id is left out of the buffer. An empty string is still written as a
                // string.
                var _questDataId = _o.questDataId == null
                    ? default(StringOffset)
                    : builder.CreateString(_o.questDataId);
                return CreateFbDraftContext(
                    builder,
                    context,
                    _o.interactableHandle,
                    _questDataId);
            }
        }
        
        /// <summary>
        /// A read-only view of the two fields, with no setters.
        /// </summary>
        public interface IReadonly
        {
            EntityHandle InteractableHandle { get; }
            string QuestDataId { get; }
        }
    }
}
