/*
 * Stores one record that pairs an entity handle with a dialogue-event data id, and gives it a
 * verify hash, a field copy and a nested FlatBuffers table for serialization. To write, Pack
 * creates the id string first; CreateFbPlayerRecordRolledDialogueEventEntry then opens a two-field
 * table, adds both fields and ends the table. To read,
 * GetRootAsFbPlayerRecordRolledDialogueEventEntry wraps a buffer, and UnPack or UnPackTo copies
 * the fields back into a managed instance.
 */
using System;
using LansaLix;

namespace LansaLix.Ares
{
    public class PlayerRecordRolledDialogueEventEntry : IVerifyHash, ICopyTo<PlayerRecordRolledDialogueEventEntry>
    {
        public EntityHandle InteractableHandle => interactableHandle;
        public string NpcDialogueEventDataId => npcDialogueEventDataId;

        /// <summary>
        /// Starts as InvalidEntity, so an entry made with the parameterless constructor refers to
        /// no entity until it is set.
        /// </summary>
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts empty rather than null, but UnPackTo stores null when the buffer lacks the id.
        /// </summary>
        private string npcDialogueEventDataId = String.Empty;

        public PlayerRecordRolledDialogueEventEntry()
        {
        }

        /// <summary>
        /// Stores both values as given, with no validation.
        /// </summary>
        public PlayerRecordRolledDialogueEventEntry(EntityHandle setInteractableHandle, string setNpcDialogueEventDataId)
        {
            interactableHandle = setInteractableHandle;
            npcDialogueEventDataId = setNpcDialogueEventDataId;
        }

        /// <summary>
        /// Feeds the handle and then the id into the caller's hash, in that fixed order, and
        /// returns its hash field.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(interactableHandle);
            hash.Advance(npcDialogueEventDataId);

            return hash.hash;
        }

        /// <summary>
        /// Overwrites both fields of dest and returns dest. The id string reference is shared,
        /// which is harmless because strings are immutable.
        /// </summary>
        public PlayerRecordRolledDialogueEventEntry CopyTo(PlayerRecordRolledDialogueEventEntry dest)
        {
            dest.interactableHandle = interactableHandle;
            dest.npcDialogueEventDataId = npcDialogueEventDataId;
            return dest;
        }

        public struct FbPlayerRecordRolledDialogueEventEntry : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer => __p.bb;
            public static void ValidateVersion() => FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
            public static FbPlayerRecordRolledDialogueEventEntry GetRootAsFbPlayerRecordRolledDialogueEventEntry(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbPlayerRecordRolledDialogueEventEntry(_bb, new FbPlayerRecordRolledDialogueEventEntry()); }
            /// <summary>
            /// The buffer begins with an int offset to the root table. Adding the current position
            /// turns that relative offset into an absolute table location.
            /// </summary>
            public static FbPlayerRecordRolledDialogueEventEntry GetRootAsFbPlayerRecordRolledDialogueEventEntry(FlatBuffers.ByteBuffer _bb, FbPlayerRecordRolledDialogueEventEntry obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbPlayerRecordRolledDialogueEventEntry __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is field 0. __offset returns 0 when the field is absent, which gives
            /// null. Structs are stored inline, so the value sits at o plus the table position.
            /// </summary>
            public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 6 is field 1. The result is null when the id was never written.
            /// </summary>
            public string NpcDialogueEventDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetNpcDialogueEventDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            /// <summary>
            /// Unlike the segment view above, this returns a new byte array copied from the buffer.
            /// </summary>
            public byte[] GetNpcDialogueEventDataIdArray() { return __p.__vector_as_array<byte>(6); }
            public static FlatBuffers.Offset<PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry> CreateFbPlayerRecordRolledDialogueEventEntry(FlatBuffers.FlatBufferBuilder builder,
                                                                                                                                                                     IFlatBufferContext context,
                                                                                                                                                                     EntityHandle interactableHandle = default,
                                                                                                                                                                     FlatBuffers.StringOffset npcDialogueEventDataIdOffset = default)
            {
                // Reserves two field slots. The id string must already exist because the builder
                // cannot create objects while a table is open.
                builder.StartTable(2);
                FbPlayerRecordRolledDialogueEventEntry.AddNpcDialogueEventDataId(builder, npcDialogueEventDataIdOffset);
                // The handle struct is packed in the argument position, immediately before
                // AddStruct, because FlatBuffers structs have to be written inline inside the open
                // table.
                FbPlayerRecordRolledDialogueEventEntry.AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
                return FbPlayerRecordRolledDialogueEventEntry.EndFbPlayerRecordRolledDialogueEventEntry(builder);
            }

            public static void StartFbPlayerRecordRolledDialogueEventEntry(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddInteractableHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(0, interactableHandleOffset.Value, 0); }
            /// <summary>
            /// A default StringOffset has value 0, which equals the default argument, so nothing is
            /// written and readers see null.
            /// </summary>
            public static void AddNpcDialogueEventDataId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset npcDialogueEventDataIdOffset) { builder.AddOffset(1, npcDialogueEventDataIdOffset.Value, 0); }
            public static FlatBuffers.Offset<PlayerRecordRolledDialogueEventEntry.FbPlayerRecordRolledDialogueEventEntry> EndFbPlayerRecordRolledDialogueEventEntry(FlatBuffers.FlatBufferBuilder builder)
            {
                // EndTable writes the vtable for the fields added since StartTable and returns the
                // table's offset.
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbPlayerRecordRolledDialogueEventEntry>(o);
            }

            public PlayerRecordRolledDialogueEventEntry UnPack()
            {
                var _o = new PlayerRecordRolledDialogueEventEntry();
                return this.UnPackTo(_o);
            }

            public PlayerRecordRolledDialogueEventEntry UnPackTo(PlayerRecordRolledDialogueEventEntry _o)
            {
                // A missing handle becomes a default-constructed EntityHandle, not the
                // InvalidEntity value that a new instance starts with.
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : new EntityHandle();
                _o.npcDialogueEventDataId = this.NpcDialogueEventDataId;
                return _o;
            }

            public static FlatBuffers.Offset<FbPlayerRecordRolledDialogueEventEntry> Pack(FlatBuffers.FlatBufferBuilder builder, PlayerRecordRolledDialogueEventEntry _o, IFlatBufferContext context)
            {
                // A null entry yields offset 0, and a parent table adding that offset leaves the
                // field out.
                if (_o == null) return default(FlatBuffers.Offset<FbPlayerRecordRolledDialogueEventEntry>);
                // The string is built here, before CreateFbPlayerRecordRolledDialogueEventEntry
                // starts the table. A null id skips creation, so it round-trips as null.
                var _NpcDialogueEventDataId = _o.npcDialogueEventDataId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.npcDialogueEventDataId);
                return CreateFbPlayerRecordRolledDialogueEventEntry(
                  builder,
                  context,
                  _o.interactableHandle,
                  _NpcDialogueEventDataId);
            }
        }
    }
}
