/*
 * Carries a player-record write that a client may send, checked on receipt, and converts it to and
 * from a three-field FlatBuffers table. IsValidCommandFromClient rejects a received command unless
 * the handle is a player in the combat database and the GUID resolves to whitelisted record data.
 * Resolve then passes the fields to PlayerRecordHelper.SetPlayerRecord.
 * GetPlayerHandleCanOnlyBeSentByThisClient exposes the same target handle for the sender
 * restriction its name describes. The nested struct reaches the private fields directly in Pack
 * and UnPackTo.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandSetPlayerRecord : WorldCommand
    {
        /// <summary>
        /// Holds the record value to write. The bool constructor stores 1 or 0, and a table without
        /// this field unpacks to 0.
        /// </summary>
        private int value;
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private string recordGuid = string.Empty;

        /// <summary>
        /// Used by UnPack, which fills every field through UnPackTo.
        /// </summary>
        public WorldCommandSetPlayerRecord() { }

        public WorldCommandSetPlayerRecord(EntityHandle setEntityHandle, string setRecordGuid, int setValue)
        {
            // These asserts report through the Gameplay log group when the handle is invalid or
            // the GUID is null or empty. The fields are assigned after them.
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, $"Expected setEntityHandle to be valid. {setEntityHandle}");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setRecordGuid), $"Expected setRecordGuid to be valid. {setRecordGuid}");
            entityHandle = setEntityHandle;
            recordGuid = setRecordGuid;
            value = setValue;
        }

        public WorldCommandSetPlayerRecord(EntityHandle setEntityHandle, string setRecordGuid, bool setValue)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, $"Expected setEntityHandle to be valid. {setEntityHandle}");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setRecordGuid), $"Expected setRecordGuid to be valid. {setRecordGuid}");
            entityHandle = setEntityHandle;
            recordGuid = setRecordGuid;
            // Booleans share the int field and its wire format: true stores 1 and false stores 0.
            value = setValue ? 1 : 0;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSetPlayerRecord;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Reports the command's own target handle, so the restriction applies to the same entity
        /// whose record would be changed.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return entityHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            // Rejects the command when the combat database does not list the handle as a player,
            // logging the failure through MaliciousBytesError before returning false.
            if (!UnitCombatDBHelper.GetUnitIsPlayer(worldStateRo.GetUnitCombatDBRo(), entityHandle))
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandSetPlayerRecord)}: player not found [DDI] {entityHandle}");
                return false;
            }

            bool whitelisted = false;
            // whitelisted stays false unless the GUID resolves to PlayerRecordVariableData and the
            // global whitelist accepts that data. An unknown GUID and a known but unlisted one are
            // both rejected below.
            PlayerRecordWhitelistData whiteListData = assetLibrary.GetOrLoadGlobalGameData().PlayerRecordWhitelistData;

            // The && means IsWhitelisted runs only on data that TryGetData actually found.
            if (assetLibrary.TryGetData(recordGuid, out PlayerRecordVariableData playerRecordVariableData, false) && whiteListData.IsWhitelisted(playerRecordVariableData))
            {
                whitelisted = true;
            }

            if (!whitelisted)
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandSetPlayerRecord)}: record not in whitelist [DDI] {recordGuid}");
                return false;
            }

            // Reached only after both checks pass: the entity is a player and the record is
            // whitelisted.
            return true;
        }

        /// <summary>
        /// Runs after validation and passes the stored handle, GUID and value, together with the
        /// world objects given here, to PlayerRecordHelper.SetPlayerRecord.
        /// </summary>
        public override void Resolve(
            WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            PlayerRecordHelper.SetPlayerRecord(
                entityHandle, recordGuid, value, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            // For a GUID of abc and a value of 0 this yields
            // WorldCommandSetPlayerRecord-EntityHandle:<handle text>-RecordGuid:abc-Value:0.
            return $"{nameof(WorldCommandSetPlayerRecord)}-{nameof(EntityHandle)}:{entityHandle}-RecordGuid:{recordGuid}-Value:{value}";
        }

        /// <summary>
        /// Read view over a serialized command. It holds only a table position inside a ByteBuffer
        /// and decodes each field when accessed.
        /// </summary>
        public struct FbWorldCommandSetPlayerRecord : IFlatbufferObject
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

            public static WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord GetRootAsFbWorldCommandSetPlayerRecord(ByteBuffer _bb)
            {
                return GetRootAsFbWorldCommandSetPlayerRecord(_bb, default(WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord));
            }

            public static WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord GetRootAsFbWorldCommandSetPlayerRecord(ByteBuffer _bb, WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord obj)
            {
                // The int at the buffer position is the root offset relative to that position. For
                // example, Position 0 holding 24 puts the table at 24.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    // Vtable offsets 4, 6 and 8 are fields 0, 1 and 2. An __offset of 0 means the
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
                    // A missing value reads as 0, the builder default, so a written 0 and an
                    // omitted one decode identically.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public static Offset<WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord> CreateFbWorldCommandSetPlayerRecord(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle entityHandle = default,
                StringOffset recordGuidOffset = default,
                int value = 0)
            {
                // The GUID offset must come from a string built before this call, because nothing
                // else may be built while the table is open. Pack does this first.
                builder.StartTable(3);
                WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord.AddValue(builder, value);
                WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord.AddRecordGuid(builder, recordGuidOffset);
                // Packing the handle as the argument writes the struct inline in the open table,
                // just before AddEntityHandle records its slot.
                WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                return WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord.EndFbWorldCommandSetPlayerRecord(builder);
            }


            public static void StartFbWorldCommandSetPlayerRecord(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddRecordGuid(FlatBufferBuilder builder, StringOffset recordGuidOffset) { builder.AddOffset(1, recordGuidOffset.Value, 0); }
            /// <summary>
            /// With a default of 0, the builder omits a 0 value unless it is forcing defaults.
            /// </summary>
            public static void AddValue(FlatBufferBuilder builder, int value) { builder.AddInt(2, value, 0); }
            public static Offset<WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord> EndFbWorldCommandSetPlayerRecord(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord>(o);
            }

            public WorldCommandSetPlayerRecord UnPack()
            {
                var _o = new WorldCommandSetPlayerRecord();
                return UnPackTo(_o);
            }

            public WorldCommandSetPlayerRecord UnPackTo(WorldCommandSetPlayerRecord _o)
            {
                // An absent handle becomes default(EntityHandle) and an absent GUID becomes null,
                // replacing the InvalidEntity and string.Empty initializers. A null GUID then
                // fails the TryGetData lookup during validation.
                _o.entityHandle = (this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle));
                _o.recordGuid = this.RecordGuid;
                _o.value = this.Value;
                return _o;
            }

            public static Offset<WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord> Pack(FlatBufferBuilder builder, WorldCommandSetPlayerRecord _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset of 0.
                if (_o == null) return default(Offset<WorldCommandSetPlayerRecord.FbWorldCommandSetPlayerRecord>);
                // A null GUID writes no string and unpacks as null. An empty GUID is written as a
                // zero-length string and stays empty.
                var _recordGuid = _o.recordGuid == null ? default(StringOffset) : builder.CreateString(_o.recordGuid);
                return CreateFbWorldCommandSetPlayerRecord(builder, context, _o.entityHandle, _recordGuid, _o.value);
            }
        };
    };
}
