/*
 * Carries one stage mutator guid from a client to the world simulation, in both object and
 * FlatBuffers form. A client builds the command with a guid, Pack writes it into a builder, and on
 * the receiving side the nested struct reads the buffer and UnPack rebuilds the command with the
 * parameterless constructor. Resolve then looks up the guid in the asset library and, only when it
 * names StageMutatorData, hands that data to WorldGenerationHelper.CheatAppendStageMutator, which
 * records its effects in worldStateChanges.
 */
using System;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Debug command that adds one stage mutator to the current stage; clients may send it, and it
    /// is flagged as a cheat.
    /// </summary>
    public class WorldCommandCheatAddStageMutator : WorldCommand
    {
        /// <summary>
        /// Holds the only payload. It starts empty, is set by the checked constructor or by
        /// UnPackTo, and can become null when a received buffer omits the field.
        /// </summary>
        private String stageMutatorGuid = String.Empty;

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public WorldCommandCheatAddStageMutator()
        {
        }

        public WorldCommandCheatAddStageMutator(string setStageMutatorGuid)
        {
            // Only this constructor checks the guid; the parameterless one used by UnPack does
            // not, so Resolve repeats the check.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setStageMutatorGuid), "Expected setStageMutatorGuid to be valid");

            stageMutatorGuid = setStageMutatorGuid;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatAddStageMutator;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            // A null or empty guid, or one with no StageMutatorData behind it, makes Resolve
            // return without touching the world state or recording changes.
            if (!string.IsNullOrEmpty(stageMutatorGuid) && assetLibrary.TryGetData(stageMutatorGuid, out StageMutatorData stageMutatorData))
            {
                WorldGenerationHelper.CheatAppendStageMutator(stageMutatorData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        public struct FbWorldCommandCheatAddStageMutator : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatAddStageMutator GetRootAsFbWorldCommandCheatAddStageMutator(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatAddStageMutator(_bb, new FbWorldCommandCheatAddStageMutator()); }
            /// <summary>
            /// The buffer's first int at Position is a relative offset to the root table, so the
            /// table starts at that value plus Position.
            /// </summary>
            public static FbWorldCommandCheatAddStageMutator GetRootAsFbWorldCommandCheatAddStageMutator(ByteBuffer _bb, FbWorldCommandCheatAddStageMutator obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatAddStageMutator __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is field index 0 as added by AddStageMutatorGuid; an offset of 0 means
            /// the field was never written, so the getter returns null.
            /// </summary>
            public String StageMutatorGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<Byte>? GetStageMutatorGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public Byte[] GetStageMutatorGuidArray() { return __p.__vector_as_array<Byte>(4); }

            public static Offset<FbWorldCommandCheatAddStageMutator> CreateFbWorldCommandCheatAddStageMutator(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset stageMutatorGuidOffset = default(StringOffset)) {
                // StartTable, the Add call and EndTable must run in this order on the same
                // builder, and the string must already be created before StartTable.
                builder.StartTable(1);
                AddStageMutatorGuid(builder, stageMutatorGuidOffset);
                return EndFbWorldCommandCheatAddStageMutator(builder);
            }

            public static void StartFbWorldCommandCheatAddStageMutator(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddStageMutatorGuid(FlatBufferBuilder builder, StringOffset stageMutatorGuidOffset) { builder.AddOffset(0, stageMutatorGuidOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatAddStageMutator> EndFbWorldCommandCheatAddStageMutator(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatAddStageMutator>(o);
            }
            public WorldCommandCheatAddStageMutator UnPack() {
                var _o = new WorldCommandCheatAddStageMutator();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandCheatAddStageMutator UnPackTo(WorldCommandCheatAddStageMutator _o) {
                _o.stageMutatorGuid = this.StageMutatorGuid;
                return _o;
            }
            public static Offset<FbWorldCommandCheatAddStageMutator> Pack(FlatBufferBuilder builder, WorldCommandCheatAddStageMutator _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbWorldCommandCheatAddStageMutator>);
                // A null guid writes a default offset, so the field is left out and reads back as
                // null, which Resolve treats like an empty guid.
                var _StageMutatorGuid = _o.stageMutatorGuid == null ? default(StringOffset) : builder.CreateString(_o.stageMutatorGuid);
                return CreateFbWorldCommandCheatAddStageMutator(builder, context,
                  _StageMutatorGuid);
            }
        }
    }
}
