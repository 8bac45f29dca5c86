/*
 * Resets chosen player record values for one player as a client-sent cheat, then lets
 * interactables react. Resolve walks every PlayerRecordVariableData config in the asset library
 * and skips two lifetimes. It resets each remaining record whose scope matches one of the two
 * boolean flags, through the world's PlayerRecordDBV2. Only after the loop does it run
 * InteractableHelper.HandlePlayerRecordUpdateTrigger and queue a
 * WorldStateChangePlayerRecordUpdated, so both follow the resets. The nested struct carries the
 * handle and both flags as a three-field FlatBuffers table, and UnPack rebuilds the command from
 * it.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;

namespace LansaLix.Ares
{
    public class WorldCommandCheatResetPlayerRecord : WorldCommand
    {
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// These two flags pick what Resolve resets: this one covers Character-scope records and
        /// resetPlayerLevelRecord covers Player-scope ones. Both may be set at once.
        /// </summary>
        private bool resetCharacterLevelRecord;
        private bool resetPlayerLevelRecord;

        public WorldCommandCheatResetPlayerRecord() { }

        /// <summary>
        /// Only the handle is asserted. Any pair of flags is accepted, including both false.
        /// </summary>
        public WorldCommandCheatResetPlayerRecord(EntityHandle setPlayerHandle, bool setResetCharacterLevelRecord, bool setResetPlayerLevelRecord)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid");

            this.playerHandle = setPlayerHandle;
            this.resetCharacterLevelRecord = setResetCharacterLevelRecord;
            this.resetPlayerLevelRecord = setResetPlayerLevelRecord;
        }

        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandCheatResetPlayerRecord;

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            PlayerRecordDBV2 playerRecordDB = worldState.GetPlayerRecordDB();

            // reset the selected records
            var playerRecordConfigs = assetLibrary.GetDataList<PlayerRecordVariableData>();
            // For example, with resetCharacterLevelRecord true and resetPlayerLevelRecord false, a
            // Character-scope config with a lifetime other than the two skipped ones is reset. A
            // Player-scope config, or one with any other scope value, is left alone. With both
            // flags false nothing is reset, yet the trigger and the queued change below still run.
            foreach (var playerRecordConfig in playerRecordConfigs)
            {
                // The lifetime test runs before the scope test, so QuestObjectiveOnly and Queried
                // records are never reset by this command, whatever their scope or the flags.
                if (playerRecordConfig.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly ||
                    playerRecordConfig.Lifetime == PlayerRecordVariableLifetime.Queried)
                {
                    continue;
                }

                if ((playerRecordConfig.Scope == PlayerRecordVariableScope.Character && this.resetCharacterLevelRecord) ||
                    (playerRecordConfig.Scope == PlayerRecordVariableScope.Player && this.resetPlayerLevelRecord))
                {
                    // One reset per matching config, handled in the order GetDataList returns
                    // them.
                    playerRecordDB.ResetPlayerRecordValue(this.playerHandle, playerRecordConfig);
                }
            }

            // This call comes after the loop so the trigger check sees the reset values; moving it
            // earlier would let it act on the old ones.
            InteractableHelper.HandlePlayerRecordUpdateTrigger(this.playerHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

            // This change is queued even when no record was reset.
            worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(this.playerHandle), false);
        }

        public struct FbWorldCommandCheatResetPlayerRecord : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord GetRootAsFbWorldCommandCheatResetPlayerRecord(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatResetPlayerRecord(_bb, new WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord()); }
            public static WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord GetRootAsFbWorldCommandCheatResetPlayerRecord(FlatBuffers.ByteBuffer _bb, WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// A bool takes one byte, and any nonzero byte reads as true. An absent field reads as
            /// false.
            /// </summary>
            public bool ResetCharacterLevelRecord { get { int o = __p.__offset(6); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool ResetPlayerLevelRecord { get { int o = __p.__offset(8); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

            public static FlatBuffers.Offset<WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord> CreateFbWorldCommandCheatResetPlayerRecord(FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle playerHandle = default(EntityHandle),
                bool resetCharacterLevelRecord = false,
                bool resetPlayerLevelRecord = false)
            {
                // Fields may be added in any order, because the slot index passed to AddStruct or
                // AddBool, not the call order, fixes each field's vtable entry. The handle struct
                // is written inline here, between Start and End.
                builder.StartTable(3);
                FbWorldCommandCheatResetPlayerRecord.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
                FbWorldCommandCheatResetPlayerRecord.AddResetPlayerLevelRecord(builder, resetPlayerLevelRecord);
                FbWorldCommandCheatResetPlayerRecord.AddResetCharacterLevelRecord(builder, resetCharacterLevelRecord);
                return FbWorldCommandCheatResetPlayerRecord.EndFbWorldCommandCheatResetPlayerRecord(builder);
            }

            public static void StartFbWorldCommandCheatResetPlayerRecord(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            /// <summary>
            /// false equals the declared default, so a false flag is left out of the buffer and
            /// comes back as false through the getters' absent-field branch.
            /// </summary>
            public static void AddResetCharacterLevelRecord(FlatBuffers.FlatBufferBuilder builder, bool resetCharacterLevelRecord) { builder.AddBool(1, resetCharacterLevelRecord, false); }
            public static void AddResetPlayerLevelRecord(FlatBuffers.FlatBufferBuilder builder, bool resetPlayerLevelRecord) { builder.AddBool(2, resetPlayerLevelRecord, false); }
            public static FlatBuffers.Offset<WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord> EndFbWorldCommandCheatResetPlayerRecord(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord>(o);
            }

            public WorldCommandCheatResetPlayerRecord UnPack()
            {
                var _o = new WorldCommandCheatResetPlayerRecord();
                this.UnPackTo(_o);
                return _o;
            }

            public WorldCommandCheatResetPlayerRecord UnPackTo(WorldCommandCheatResetPlayerRecord _o)
            {
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                _o.resetCharacterLevelRecord = this.ResetCharacterLevelRecord;
                _o.resetPlayerLevelRecord = this.ResetPlayerLevelRecord;
                return _o;
            }

            public static FlatBuffers.Offset<WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandCheatResetPlayerRecord _o, IFlatBufferContext context)
            {
                // A null command yields the default offset. No strings or other objects must exist
                // before the table opens, so Pack goes straight to the Create helper.
                if (_o == null) return default(FlatBuffers.Offset<WorldCommandCheatResetPlayerRecord.FbWorldCommandCheatResetPlayerRecord>);
                return CreateFbWorldCommandCheatResetPlayerRecord(
                    builder,
                    context,
                    _o.playerHandle,
                    _o.resetCharacterLevelRecord,
                    _o.resetPlayerLevelRecord);
            }
        }
    }
}
