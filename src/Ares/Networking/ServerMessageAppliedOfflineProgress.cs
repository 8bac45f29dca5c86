namespace LansaLix.Ares.Networking
{
    using System;
    
    using UnityEngine;

    using FlatBuffers;

    public class ServerMessageAppliedOfflineProgress : IServerMessage
    {
        private string playerSessionId = "";

        public ServerMessageAppliedOfflineProgress() {
        }

        public ServerMessageAppliedOfflineProgress(string setPlayerSessionId) {
            playerSessionId = setPlayerSessionId;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageAppliedOfflineProgress;
        }

        public string GetPlayerSessionId() {
            return playerSessionId;
        }

        public struct FbServerMessageAppliedOfflineProgress : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbServerMessageAppliedOfflineProgress GetRootAsFbServerMessageAppliedOfflineProgress(ByteBuffer _bb) { return GetRootAsFbServerMessageAppliedOfflineProgress(_bb, new FbServerMessageAppliedOfflineProgress()); }
            public static FbServerMessageAppliedOfflineProgress GetRootAsFbServerMessageAppliedOfflineProgress(ByteBuffer _bb, FbServerMessageAppliedOfflineProgress obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbServerMessageAppliedOfflineProgress __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public 
#if ENABLE_FLATBUFFERS_SPAN_ACCESSORS
        System.Span<byte>
#else
        string
#endif
 PlayerSessionId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if !ENABLE_FLATBUFFERS_SPAN_ACCESSORS
            public ArraySegment<byte>? GetPlayerSessionIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetPlayerSessionIdArray() { return __p.__vector_as_array<byte>(4); }

            public static Offset<ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress> CreateFbServerMessageAppliedOfflineProgress(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset playerSessionIdOffset = default)
            {
                builder.StartTable(1);
                AddPlayerSessionId(builder, playerSessionIdOffset);
                return EndFbServerMessageAppliedOfflineProgress(builder);
            }

            public static void StartFbServerMessageAppliedOfflineProgress(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddPlayerSessionId(FlatBufferBuilder builder, StringOffset playerSessionIdOffset) { builder.AddOffset(0, playerSessionIdOffset.Value, 0); }
            public static Offset<ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress> EndFbServerMessageAppliedOfflineProgress(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress>(o);
            }
            public ServerMessageAppliedOfflineProgress UnPack() {
                var _o = new ServerMessageAppliedOfflineProgress();
                return this.UnPackTo(_o);
            }
            public ServerMessageAppliedOfflineProgress UnPackTo(ServerMessageAppliedOfflineProgress _o) {
                _o.playerSessionId = this.PlayerSessionId;
                return _o;
            }
            public static Offset<ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress> Pack(FlatBufferBuilder builder, ServerMessageAppliedOfflineProgress _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<ServerMessageAppliedOfflineProgress.FbServerMessageAppliedOfflineProgress>);
                var _playerSessionId = _o.playerSessionId == null ? default(StringOffset) : builder.CreateString(_o.playerSessionId);
                return CreateFbServerMessageAppliedOfflineProgress(
                  builder,
                  context,
                  _playerSessionId);
            }
        }
    }
}
