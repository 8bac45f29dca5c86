/*
 * Carries a client-sent cheat that writes one integer into one player record on one entity, and
 * converts it to and from a three-field FlatBuffers table. A sender builds the command with a
 * constructor and Pack writes its fields into a FlatBufferBuilder. On receipt,
 * GetRootAsFbWorldCommandCheatSetPlayerRecord places the nested struct over the bytes, and UnPack
 * rebuilds the command. Resolve then hands the handle, GUID and value to
 * PlayerRecordHelper.SetPlayerRecord. The struct reaches the outer class's private fields directly
 * in Pack and UnPackTo, and the overrides mark the command as sendable from a client and as a
 * cheat.
 */
using FlatBuffers;
using LansaLix.Logging;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatSetPlayerRecord : WorldCommand
    {
        /// <summary>
        /// Holds the record value to write. The bool constructor stores booleans here as 1 or 0,
        /// and a table without this field unpacks to 0.
        /// </summary>
        private int value;
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private string recordGuid = string.Empty;

        /// <summary>
        /// Used by UnPack, which then fills every field through UnPackTo.
        /// </summary>
        public WorldCommandCheatSetPlayerRecord() { }

        public WorldCommandCheatSetPlayerRecord(EntityHandle setEntityHandle, string setRecordGuid, int setValue)
        {
            // Both asserts report through the Gameplay log group when the handle is invalid or the
            // GUID is null or empty. The fields are assigned after them.
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, $"Expected setEntityHandle to be valid. {setEntityHandle}");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setRecordGuid), $"Expected setRecordGuid to be valid. {setRecordGuid}");
            entityHandle = setEntityHandle;
            recordGuid = setRecordGuid;
            value = setValue;
        }

        public WorldCommandCheatSetPlayerRecord(EntityHandle setEntityHandle, string setRecordGuid, bool setValue)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, $"Expected setEntityHandle to be valid. {setEntityHandle}");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setRecordGuid), $"Expected setRecordGuid to be valid. {setRecordGuid}");
            entityHandle = setEntityHandle;
            recordGuid = setRecordGuid;
            // Booleans become integers so that both constructors share one field and one wire
            // format: true stores 1 and false stores 0.
            value = setValue ? 1 : 0;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatSetPlayerRecord;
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
        /// Applies the cheat by passing the stored handle, GUID and value, together with the world
        /// objects given here, to PlayerRecordHelper.SetPlayerRecord.
        /// </summary>
        public override void Resolve(
            WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            PlayerRecordHelper.SetPlayerRecord(
                entityHandle, recordGuid, value, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            // For a GUID of abc and a value of 1 this yields
            // WorldCommandCheatSetPlayerRecord-EntityHandle:<handle text>-RecordGuid:abc-Value:1.
            return $"{nameof(WorldCommandCheatSetPlayerRecord)}-{nameof(EntityHandle)}:{entityHandle}-RecordGuid:{recordGuid}-Value:{value}";
        }

        /// <summary>
        /// Read view over a serialized command. It holds only a table position inside a ByteBuffer
        /// and decodes each field when accessed, so field data is read from the buffer only when
        /// UnPack or a property asks for it.
        /// </summary>
        public struct FbWorldCommandCheatSetPlayerRecord : IFlatbufferObject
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

            public static WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord GetRootAsFbWorldCommandCheatSetPlayerRecord(ByteBuffer _bb)
            {
                return GetRootAsFbWorldCommandCheatSetPlayerRecord(_bb, default(WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord));
            }

            public static WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord GetRootAsFbWorldCommandCheatSetPlayerRecord(ByteBuffer _bb, WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord obj)
            {
                // The int at the buffer position is the root offset relative to that position, and
                // adding the position gives the table start. For example, Position 8 holding 12
                // puts the table at 20.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    // Vtable offsets 4, 6 and 8 are fields 0, 1 and 2, at 4 plus 2 per field
                    // index. __offset returns 0 for a field that was not written, and this getter
                    // then yields null.
                    int o = __p.__offset(4);
                    return o != 0 ? new EntityHandle.FbEntityHandle?(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : new EntityHandle.FbEntityHandle?();
                }
            }

            public string RecordGuid
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetRecordGuidBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetRecordGuidArray() { return __p.__vector_as_array<byte>(6); }

            public int Value
            {
                get
                {
                    int o = __p.__offset(8);
                    // A missing value reads as 0, the same as the builder default, so a written 0
                    // and an omitted one decode identically.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public static Offset<WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord> CreateFbWorldCommandCheatSetPlayerRecord(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle entityHandle = default,
                StringOffset recordGuidOffset = default,
                int value = 0)
            {
                // The GUID string must already be in the buffer, because FlatBuffers forbids
                // building other objects while a table is open. Pack creates the string before it
                // calls here.
                builder.StartTable(3);
                WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord.AddValue(builder, value);
                WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord.AddRecordGuid(builder, recordGuidOffset);
                // The handle struct is packed as the argument to AddEntityHandle, which writes it
                // inline in the open table just before its slot is recorded.
                WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                return WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord.EndFbWorldCommandCheatSetPlayerRecord(builder);
            }


            public static void StartFbWorldCommandCheatSetPlayerRecord(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddRecordGuid(FlatBufferBuilder builder, StringOffset recordGuidOffset) { builder.AddOffset(1, recordGuidOffset.Value, 0); }
            /// <summary>
            /// Because the default is 0, the builder omits a 0 value unless it is forcing defaults.
            /// </summary>
            public static void AddValue(FlatBufferBuilder builder, int value) { builder.AddInt(2, value, 0); }
            public static Offset<WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord> EndFbWorldCommandCheatSetPlayerRecord(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord>(o);
            }

            public WorldCommandCheatSetPlayerRecord UnPack()
            {
                var _o = new WorldCommandCheatSetPlayerRecord();
                return UnPackTo(_o);
            }

            public WorldCommandCheatSetPlayerRecord UnPackTo(WorldCommandCheatSetPlayerRecord _o)
            {
                // An absent handle becomes default(EntityHandle) and an absent GUID becomes null,
                // replacing the InvalidEntity and string.Empty initializers.
                _o.entityHandle = (this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle));
                _o.recordGuid = this.RecordGuid;
                _o.value = this.Value;
                return _o;
            }

            public static Offset<WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord> Pack(FlatBufferBuilder builder, WorldCommandCheatSetPlayerRecord _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset of 0.
                if (_o == null) return default(Offset<WorldCommandCheatSetPlayerRecord.FbWorldCommandCheatSetPlayerRecord>);
                // A null GUID is written as no string and unpacks as null. An empty GUID is
                // written as a zero-length string and unpacks as empty.
                var _recordGuid = _o.recordGuid == null ? default(StringOffset) : builder.CreateString(_o.recordGuid);
                return CreateFbWorldCommandCheatSetPlayerRecord(builder, context, _o.entityHandle, _recordGuid, _o.value);
            }
        };
    };
}
