using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking {
    public class ClientMessageRequestFullSave : IFlatBufferMessageData {

        private string playerId = string.Empty;

        public ClientMessageRequestFullSave() {

        }
        public ClientMessageRequestFullSave(string setPlayerId) {
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setPlayerId));
            this.playerId = setPlayerId;
        }

        public FbMessageType GetFbMessageType() {
            return FbMessageType.FbClientMessageRequestFullSave;
        }

        public string GetPlayerId() {
            return playerId;
        }
        
        public struct FbClientMessageRequestFullSave : IFlatbufferObject {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbClientMessageRequestFullSave GetRootAsFbClientMessageRequestFullSave(ByteBuffer _bb) { return GetRootAsFbClientMessageRequestFullSave(_bb, new FbClientMessageRequestFullSave()); }
            public static FbClientMessageRequestFullSave GetRootAsFbClientMessageRequestFullSave(ByteBuffer _bb, FbClientMessageRequestFullSave obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbClientMessageRequestFullSave __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string PlayerId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPlayerIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetPlayerIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetPlayerIdArray() { return __p.__vector_as_array<byte>(4); }

            public static Offset<FbClientMessageRequestFullSave> CreateFbClientMessageRequestFullSave(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset playerIdOffset = default(StringOffset)) {
                builder.StartTable(1);
                AddPlayerId(builder, playerIdOffset);
                return EndFbClientMessageRequestFullSave(builder);
            }

            public static void StartFbClientMessageRequestFullSave(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddPlayerId(FlatBufferBuilder builder, StringOffset playerIdOffset) { builder.AddOffset(0, playerIdOffset.Value, 0); }
            public static Offset<FbClientMessageRequestFullSave> EndFbClientMessageRequestFullSave(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbClientMessageRequestFullSave>(o);
            }
            public ClientMessageRequestFullSave UnPack() {
                var _o = new ClientMessageRequestFullSave();
                return UnPackTo(_o);
            }
            public ClientMessageRequestFullSave UnPackTo(ClientMessageRequestFullSave _o) {
                _o.playerId = this.PlayerId;
                return _o;
            }

            public static Offset<FbClientMessageRequestFullSave> Pack(FlatBufferBuilder builder, ClientMessageRequestFullSave _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbClientMessageRequestFullSave>);
                var _playerId = _o.playerId == null ? default(StringOffset) : builder.CreateString(_o.playerId);
                return CreateFbClientMessageRequestFullSave(
                  builder,
                  context,
                  _playerId);
            }
        }
    }
}
