/*
 * Defines a cheat command that a client may send to jump the world to a given stage, carrying only
 * the stage GUID. Resolve passes that GUID to WorldGenerationHelper.ChangeStage along with fixed
 * values for every other argument. The nested FlatBuffers struct turns the command into a
 * serialized table through Pack and rebuilds it from that table through UnPack.
 */
using System;
using FlatBuffers;
using LansaLix.SharedDataLoader;

using static LansaLix.Log;

namespace LansaLix.Ares 
{
    public class WorldCommandCheatChangeStage : WorldCommand
    {
        /// <summary>
        /// Stays String.Empty when the parameterless constructor is used; UnPackTo sets it to null
        /// if the serialized table has no stage field.
        /// </summary>
        private String stageGuid = String.Empty; 
        
        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Marks the command as a cheat as well as allowing it to come from a client.
        /// </summary>
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public WorldCommandCheatChangeStage()
        {
        }

        public WorldCommandCheatChangeStage(string setStageGuid)
        {
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setStageGuid), "Expected setStageGuid to be valid");
            
            stageGuid = setStageGuid;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatChangeStage;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            // Passes true to continue from the previous stage, an empty mutator GUID, zero for
            // player count, challenge rating, seed and tier, and false for the vote flag.
            WorldGenerationHelper.ChangeStage(true, stageGuid, String.Empty, 0, 0, 0, 0, false, worldEngine,
                worldState, assetLibrary, worldStateChanges);
        }

        public struct FbWorldCommandCheatChangeStage : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatChangeStage GetRootAsFbWorldCommandCheatChangeStage(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatChangeStage(_bb, new FbWorldCommandCheatChangeStage()); }
            /// <summary>
            /// The first int at the buffer's Position holds the root table's offset relative to
            /// that position. Adding Position gives the table's absolute start: for example,
            /// Position 8 with a stored 12 puts the table at 20.
            /// </summary>
            public static FbWorldCommandCheatChangeStage GetRootAsFbWorldCommandCheatChangeStage(ByteBuffer _bb, FbWorldCommandCheatChangeStage obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatChangeStage __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is field 0. __offset returns 0 when that field was never written, and
            /// the property then returns null.
            /// </summary>
            public String StageGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<Byte>? GetStageGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public Byte[] GetStageGuidArray() { return __p.__vector_as_array<Byte>(4); }

            public static Offset<FbWorldCommandCheatChangeStage> CreateFbWorldCommandCheatChangeStage(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset stageGuidOffset = default(StringOffset)) {
                // Reserves one field slot, which matches the single field that AddStageGuid writes
                // at index 0.
                builder.StartTable(1);
                AddStageGuid(builder, stageGuidOffset);
                return EndFbWorldCommandCheatChangeStage(builder);
            }

            public static void StartFbWorldCommandCheatChangeStage(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddStageGuid(FlatBufferBuilder builder, StringOffset stageGuidOffset) { builder.AddOffset(0, stageGuidOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatChangeStage> EndFbWorldCommandCheatChangeStage(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatChangeStage>(o);
            }
            public WorldCommandCheatChangeStage UnPack() {
                var _o = new WorldCommandCheatChangeStage();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandCheatChangeStage UnPackTo(WorldCommandCheatChangeStage _o) {
                _o.stageGuid = this.StageGuid;
                return _o;
            }
            public static Offset<FbWorldCommandCheatChangeStage> Pack(FlatBufferBuilder builder, WorldCommandCheatChangeStage _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbWorldCommandCheatChangeStage>);
                // A null GUID leaves the default StringOffset. AddOffset skips a value of 0
                // because it equals the default 0, so StageGuid reads back as null.
                var _StageGuid = _o.stageGuid == null ? default(StringOffset) : builder.CreateString(_o.stageGuid);
                return CreateFbWorldCommandCheatChangeStage(builder, context,
                  _StageGuid);
            }
        }
    }
}
