using System;

using FlatBuffers;


namespace LansaLix.Ares.Networking
{	
	public class ClientPropsRequest : IFlatBufferMessageData
	{	
		public int SaveGameId { get { return saveGameId;  } }
		private int saveGameId;

		public string SaveGamePlayerId { get { return saveGamePlayerId;  } }
		private string saveGamePlayerId = "";

		public ClientPropsRequest() {
		}

		public ClientPropsRequest( int setSaveGameId, string setSaveGamePlayerId ) {
			saveGameId = setSaveGameId;
            saveGamePlayerId = setSaveGamePlayerId;
		}
		
		
		public FbMessageType GetFbMessageType()
		{
			return FbMessageType.FbClientPropsRequest;
		}
		
		public struct FbClientPropsRequest : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbClientPropsRequest GetRootAsFbClientPropsRequest(ByteBuffer _bb) { return GetRootAsFbClientPropsRequest(_bb, new FbClientPropsRequest()); }
			public static FbClientPropsRequest GetRootAsFbClientPropsRequest(ByteBuffer _bb, FbClientPropsRequest obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbClientPropsRequest __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public int SaveGameId { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public string SaveGamePlayerId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
			public Span<byte> GetSaveGamePlayerIdBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
			public ArraySegment<byte>? GetSaveGamePlayerIdBytes() { return __p.__vector_as_arraysegment(6); }
#endif
			public byte[] GetSaveGamePlayerIdArray() { return __p.__vector_as_array<byte>(6); }
			
			public static Offset<FbClientPropsRequest> CreateFbClientPropsRequest(FlatBufferBuilder builder,
				IFlatBufferContext context,
				int saveGameId = 0,
				StringOffset saveGamePlayerIdOffset = default(StringOffset)) {
				builder.StartTable(2);
				AddSaveGamePlayerId(builder, saveGamePlayerIdOffset);
				AddSaveGameId(builder, saveGameId);
				return EndFbClientPropsRequest(builder);
			}
			
			public static void StartFbClientPropsRequest(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddSaveGameId(FlatBufferBuilder builder, int saveGameId) { builder.AddInt(0, saveGameId, 0); }
			public static void AddSaveGamePlayerId(FlatBufferBuilder builder, StringOffset saveGamePlayerIdOffset) { builder.AddOffset(1, saveGamePlayerIdOffset.Value, 0); }
			public static Offset<FbClientPropsRequest> EndFbClientPropsRequest(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<FbClientPropsRequest>(o);
			}
			public ClientPropsRequest UnPack() {
				var _o = new ClientPropsRequest();
				return UnPackTo(_o);
			}
			public ClientPropsRequest UnPackTo(ClientPropsRequest _o) {
				_o.saveGameId = this.SaveGameId;
				_o.saveGamePlayerId = this.SaveGamePlayerId;
				return _o;
			}
			
			public static Offset<FbClientPropsRequest> Pack(FlatBufferBuilder builder, ClientPropsRequest _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<FbClientPropsRequest>);
				var _saveGamePlayerId = _o.saveGamePlayerId == null ? default(StringOffset) : builder.CreateString(_o.saveGamePlayerId);
                return CreateFbClientPropsRequest(
				  builder,
				  context,
				  _o.saveGameId,
                  _saveGamePlayerId);
			}
		}
	}
}
