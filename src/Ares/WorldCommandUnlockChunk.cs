using FlatBuffers;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandUnlockChunk : WorldCommand
    {
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandUnlockChunk;
        }

        public override bool CanBeSentFromClient()
        {
            return false;
        }

        private string chunkGuid = string.Empty;

        public WorldCommandUnlockChunk()
        {
        }

        public WorldCommandUnlockChunk(string setChunkGuid)
        {
            chunkGuid = setChunkGuid;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if( string.IsNullOrEmpty(chunkGuid) )
            {
                Log.Error(LogGroups.Gameplay, $"Can not unlock chunk; the interactable isn't pointing to a valid chunk for some reason.");
                return;
            }

            // If we're unlocking a new chunk, any players that have voting channeling on the battle/reward, its time to knock them off.
            PlayerVotingHelper.EndChannelingForAllPlayersInRun(worldState, worldStateChanges, null);


            if ( worldState.GetWorldGenerationDB().TryGetPendingChunkChoiceForChunkGuid(chunkGuid, out PendingChunkChoice pendingChunkChoice) )
            {
                WorldGenerationHelper.CreateBridgeIfNecessaryAndUnlockChunk(
                    pendingChunkChoice.GetGameplayTag(),
                    chunkGuid,
                    pendingChunkChoice.GetCombatRewardInteractables(),
                    worldState.GetWorldGenerationDBRo().GetLastUnlockedChunk(),
                    worldEngine,
                    worldState,
                    assetLibrary,
                    worldStateChanges);
            }
            else
            {
                WorldGenerationHelper.CreateBridgeIfNecessaryAndUnlockChunk(
                    string.Empty,
                    chunkGuid,
                    Array.Empty<string>(),
                    worldState.GetWorldGenerationDBRo().GetLastUnlockedChunk(),
                    worldEngine,
                    worldState,
                    assetLibrary,
                    worldStateChanges);
            }
        }


        // NOTE: This gets used on the server when it receives a command on the wire.
        public struct FbWorldCommandUnlockChunk : IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandUnlockChunk GetRootAsFbWorldCommandUnlockChunk(ByteBuffer _bb) { return GetRootAsFbWorldCommandUnlockChunk(_bb, new FbWorldCommandUnlockChunk()); }
            public static FbWorldCommandUnlockChunk GetRootAsFbWorldCommandUnlockChunk(ByteBuffer _bb, FbWorldCommandUnlockChunk obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandUnlockChunk __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string ChunkGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetChunkGuidBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetChunkGuidBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetChunkGuidArray() { return __p.__vector_as_array<byte>(4); }
            public static Offset<FbWorldCommandUnlockChunk> CreateFbWorldCommandUnlockChunk(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset chunkGuidOffset = default(StringOffset))
            {
                builder.StartTable(1);
                AddChunkGuid(builder, chunkGuidOffset);
                return EndFbWorldCommandUnlockChunk(builder);
            }

            public static void StartFbWorldCommandUnlockChunk(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddChunkGuid(FlatBufferBuilder builder, StringOffset chunkGuidOffset) { builder.AddOffset(0, chunkGuidOffset.Value, 0); }
            public static Offset<FbWorldCommandUnlockChunk> EndFbWorldCommandUnlockChunk(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandUnlockChunk>(o);
            }

            public WorldCommandUnlockChunk UnPack()
            {
                var _o = new WorldCommandUnlockChunk();
                return UnPackTo(_o);
            }
            public WorldCommandUnlockChunk UnPackTo(WorldCommandUnlockChunk _o)
            {
                _o.chunkGuid = ChunkGuid;
                return _o;
            }

            public static Offset<FbWorldCommandUnlockChunk> Pack(FlatBufferBuilder builder, WorldCommandUnlockChunk _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandUnlockChunk>);
                var _chunkGuid = _o.chunkGuid == null ? default(StringOffset) : builder.CreateString(_o.chunkGuid);
                return CreateFbWorldCommandUnlockChunk(builder, context, _chunkGuid);
            }
        }

    }
}
