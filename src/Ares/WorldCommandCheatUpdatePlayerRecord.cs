/*
 * Carries a client-sent cheat that asks for one player record on one entity to be updated, and
 * converts it to and from a two-field FlatBuffers table. Pack writes the handle and GUID into a
 * FlatBufferBuilder. On receipt, GetRootAsFbWorldCommandCheatUpdatePlayerRecord places the nested
 * struct over the bytes, and UnPack rebuilds the command. Resolve then calls
 * PlayerRecordHelper.UpdatePlayerRecord. The struct reaches the outer class's private fields
 * directly in Pack and UnPackTo, and the overrides mark the command as sendable from a client and
 * as a cheat.
 */
using FlatBuffers;
using LansaLix.Logging;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatUpdatePlayerRecord : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity, and UnPackTo overwrites it on a command made by the
        /// parameterless constructor.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private string recordGuid = string.Empty;

        public WorldCommandCheatUpdatePlayerRecord() { }

        public WorldCommandCheatUpdatePlayerRecord(EntityHandle setEntityHandle, string setRecordGuid)
        {
            // These asserts report through the Gameplay log group when the handle is invalid or
            // the GUID is null or empty. The fields are assigned after them.
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, $"Expected setEntityHandle to be valid. {setEntityHandle}");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setRecordGuid), $"Expected setRecordGuid to be valid. {setRecordGuid}");
            entityHandle = setEntityHandle;
            recordGuid = setRecordGuid;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatUpdatePlayerRecord;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        /// <summary>
        /// Passes the stored handle and GUID, the world objects given here and a fixed true to
        /// PlayerRecordHelper.UpdatePlayerRecord.
        /// </summary>
        public override void Resolve(
            WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            PlayerRecordHelper.UpdatePlayerRecord(
                entityHandle, recordGuid, worldEngine, worldState, assetLibrary, worldStateChanges, true);
        }

        public override string ToString()
        {
            // For a GUID of abc this yields
            // WorldCommandCheatUpdatePlayerRecord-EntityHandle:<handle text>-RecordGuid:abc.
            return $"{nameof(WorldCommandCheatUpdatePlayerRecord)}-{nameof(EntityHandle)}:{entityHandle}-RecordGuid:{recordGuid}";
        }

        /// <summary>
        /// Read view over a serialized command. It holds only a table position inside a ByteBuffer
        /// and decodes each field when accessed.
        /// </summary>
        public struct FbWorldCommandCheatUpdatePlayerRecord : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer
            {
                get
                {
                    return __p.bb;
                }
            }

            public static void ValidateVersion()
            {
                // Refers to a FlatBuffers library member, so the code fails to build against a
                // runtime that lacks that member.
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord GetRootAsFbWorldCommandCheatUpdatePlayerRecord(ByteBuffer _bb)
            {
                return GetRootAsFbWorldCommandCheatUpdatePlayerRecord(_bb, default(WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord));
            }

            public static WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord GetRootAsFbWorldCommandCheatUpdatePlayerRecord(ByteBuffer _bb, WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord obj)
            {
                // The int at the buffer position is the root offset relative to that position. For
                // example, Position 4 holding 16 puts the table at 20.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    // Vtable offset 4 is field 0 and 6 is field 1. An __offset of 0 means the
                    // field was not written, and this getter then yields null.
                    int o = __p.__offset(4);
                    return o != 0 ? new EntityHandle.FbEntityHandle?(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : new EntityHandle.FbEntityHandle?();
                }
            }

            public string RecordGuid
            {
                get
                {
                    int o = __p.__offset(6);
                    // An absent GUID reads as null rather than as an empty string.
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetRecordGuidBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetRecordGuidArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord> CreateFbWorldCommandCheatUpdatePlayerRecord(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle entityHandle = default,
                StringOffset recordGuidOffset = default)
            {
                // StartTable(2) reserves field 0 for the handle and field 1 for the GUID. The GUID
                // string must be built before this call, since no other object may be created
                // while the table is open.
                builder.StartTable(2);
                WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord.AddRecordGuid(builder, recordGuidOffset);
                // Packing the handle as the argument writes the struct inline in the open table,
                // just before AddEntityHandle records its slot.
                WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                return WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord.EndFbWorldCommandCheatUpdatePlayerRecord(builder);
            }


            public static void StartFbWorldCommandCheatUpdatePlayerRecord(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddRecordGuid(FlatBufferBuilder builder, StringOffset recordGuidOffset) { builder.AddOffset(1, recordGuidOffset.Value, 0); }
            public static Offset<WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord> EndFbWorldCommandCheatUpdatePlayerRecord(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord>(o);
            }

            public WorldCommandCheatUpdatePlayerRecord UnPack()
            {
                var _o = new WorldCommandCheatUpdatePlayerRecord();
                return UnPackTo(_o);
            }

            public WorldCommandCheatUpdatePlayerRecord UnPackTo(WorldCommandCheatUpdatePlayerRecord _o)
            {
                // An absent handle becomes default(EntityHandle) and an absent GUID becomes null,
                // replacing the InvalidEntity and string.Empty initializers.
                _o.entityHandle = (this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle));
                _o.recordGuid = this.RecordGuid;
                return _o;
            }

            public static Offset<WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord> Pack(FlatBufferBuilder builder, WorldCommandCheatUpdatePlayerRecord _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset of 0.
                if (_o == null) return default(Offset<WorldCommandCheatUpdatePlayerRecord.FbWorldCommandCheatUpdatePlayerRecord>);
                // A null GUID writes no string and unpacks as null. An empty GUID is written as a
                // zero-length string and stays empty.
                var _recordGuid = _o.recordGuid == null ? default(StringOffset) : builder.CreateString(_o.recordGuid);
                return CreateFbWorldCommandCheatUpdatePlayerRecord(builder, context, _o.entityHandle, _recordGuid);
            }
        };
    };
}
