using System;
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
    public class ClientProps : IFlatBufferMessageData
    {
        private bool forceSaveGame;
        private long clientTimeUtcSecs;
        private string playerSessionId = "";
        private string playerId = "";
        private string playerDisplayName = "";
        private string characterId = "";
        private string characterDisplayName = "";
        private string clientVersion = "";
        private byte[] saveGameFileBytes = Array.Empty<byte>();
        private byte[] playerSaveFileBytes = Array.Empty<byte>();
        
        
        public struct FbClientProps : IFlatbufferObject
        {

            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbClientProps GetRootAsFbClientProps(ByteBuffer _bb) { return GetRootAsFbClientProps(_bb, new FbClientProps()); }
            public static FbClientProps GetRootAsFbClientProps(ByteBuffer _bb, FbClientProps obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbClientProps __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string PlayerSessionId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetPlayerSessionIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
            public ArraySegment<byte>? GetPlayerSessionIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
            public byte[] GetPlayerSessionIdArray() { return __p.__vector_as_array<byte>(4); }
            public string PlayerId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetPlayerIdBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetPlayerIdBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetPlayerIdArray() { return __p.__vector_as_array<byte>(6); }
            public string PlayerDisplayName { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetPlayerDisplayNameBytes() { return __p.__vector_as_span<byte>(8, 1); }
#else
            public ArraySegment<byte>? GetPlayerDisplayNameBytes() { return __p.__vector_as_arraysegment(8); }
#endif
            public byte[] GetPlayerDisplayNameArray() { return __p.__vector_as_array<byte>(8); }
            public string CharacterId { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetCharacterIdBytes() { return __p.__vector_as_span<byte>(10, 1); }
#else
            public ArraySegment<byte>? GetCharacterIdBytes() { return __p.__vector_as_arraysegment(10); }
#endif
            public byte[] GetCharacterIdArray() { return __p.__vector_as_array<byte>(10); }
            public string CharacterDisplayName { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetCharacterDisplayNameBytes() { return __p.__vector_as_span<byte>(12, 1); }
#else
            public ArraySegment<byte>? GetCharacterDisplayNameBytes() { return __p.__vector_as_arraysegment(12); }
#endif
            public byte[] GetCharacterDisplayNameArray() { return __p.__vector_as_array<byte>(12); }
            public string ClientVersion { get { int o = __p.__offset(14); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetClientVersionBytes() { return __p.__vector_as_span<byte>(14, 1); }
#else
            public ArraySegment<byte>? GetClientVersionBytes() { return __p.__vector_as_arraysegment(14); }
#endif
            public byte[] GetClientVersionArray() { return __p.__vector_as_array<byte>(14); }
            public FbArrayByte.FbFbArrayByte? SaveGameFileBytes { get { int o = __p.__offset(16); return o != 0 ? (FbArrayByte.FbFbArrayByte?)(new FbArrayByte.FbFbArrayByte()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public bool ForceSaveGame { get { int o = __p.__offset(18); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public FbArrayByte.FbFbArrayByte? PlayerSaveFileBytes { get { int o = __p.__offset(20); return o != 0 ? (FbArrayByte.FbFbArrayByte?)(new FbArrayByte.FbFbArrayByte()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public long ClientTimeUtcSecs { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

            public static Offset<FbClientProps> CreateFbClientProps(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset playerSessionIdOffset = default,
                StringOffset playerIdOffset = default,
                StringOffset playerDisplayNameOffset = default,
                StringOffset characterIdOffset = default,
                StringOffset characterDisplayNameOffset = default,
                StringOffset clientVersionOffset = default,
                Offset<FbArrayByte.FbFbArrayByte> saveGameFileBytesOffset = default,
                bool forceSaveGame = false,
                Offset<FbArrayByte.FbFbArrayByte> playerSaveFileBytesOffset = default,
                long clientTimeUtcSecs = 0) {
              builder.StartTable(10);
              FbClientProps.AddClientTimeUtcSecs(builder, clientTimeUtcSecs);
              FbClientProps.AddPlayerSaveFileBytes(builder, playerSaveFileBytesOffset);
              FbClientProps.AddSaveGameFileBytes(builder, saveGameFileBytesOffset);
              FbClientProps.AddClientVersion(builder, clientVersionOffset);
              FbClientProps.AddCharacterDisplayName(builder, characterDisplayNameOffset);
              FbClientProps.AddCharacterId(builder, characterIdOffset);
              FbClientProps.AddPlayerDisplayName(builder, playerDisplayNameOffset);
              FbClientProps.AddPlayerId(builder, playerIdOffset);
              FbClientProps.AddPlayerSessionId(builder, playerSessionIdOffset);
              FbClientProps.AddForceSaveGame(builder, forceSaveGame);
              return FbClientProps.EndFbClientProps(builder);
            }
            
            public static void StartFbClientProps(FlatBufferBuilder builder) { builder.StartTable(10); }
            public static void AddPlayerSessionId(FlatBufferBuilder builder, StringOffset playerSessionIdOffset) { builder.AddOffset(0, playerSessionIdOffset.Value, 0); }
            public static void AddPlayerId(FlatBufferBuilder builder, StringOffset playerIdOffset) { builder.AddOffset(1, playerIdOffset.Value, 0); }
            public static void AddPlayerDisplayName(FlatBufferBuilder builder, StringOffset playerDisplayNameOffset) { builder.AddOffset(2, playerDisplayNameOffset.Value, 0); }
            public static void AddCharacterId(FlatBufferBuilder builder, StringOffset characterIdOffset) { builder.AddOffset(3, characterIdOffset.Value, 0); }
            public static void AddCharacterDisplayName(FlatBufferBuilder builder, StringOffset characterDisplayNameOffset) { builder.AddOffset(4, characterDisplayNameOffset.Value, 0); }
            public static void AddClientVersion(FlatBufferBuilder builder, StringOffset clientVersionOffset) { builder.AddOffset(5, clientVersionOffset.Value, 0); }
            public static void AddSaveGameFileBytes(FlatBufferBuilder builder, Offset<FbArrayByte.FbFbArrayByte> saveGameFileBytesOffset) { builder.AddOffset(6, saveGameFileBytesOffset.Value, 0); }
            public static void AddForceSaveGame(FlatBufferBuilder builder, bool forceSaveGame) { builder.AddBool(7, forceSaveGame, false); }
            public static void AddPlayerSaveFileBytes(FlatBufferBuilder builder, Offset<FbArrayByte.FbFbArrayByte> playerSaveFileBytesOffset) { builder.AddOffset(8, playerSaveFileBytesOffset.Value, 0); }
            public static void AddClientTimeUtcSecs(FlatBufferBuilder builder, long clientTimeUtcSecs) { builder.AddLong(9, clientTimeUtcSecs, 0); }
            public static Offset<FbClientProps> EndFbClientProps(FlatBufferBuilder builder) {
              int o = builder.EndTable();
              return new Offset<FbClientProps>(o);
            }
            public ClientProps UnPack() {
              var _o = new ClientProps();
              this.UnPackTo(_o);
              return _o;
            }
            public ClientProps UnPackTo(ClientProps _o) {
              _o.playerSessionId = this.PlayerSessionId;
              _o.playerId = this.PlayerId;
              _o.playerDisplayName = this.PlayerDisplayName;
              _o.characterId = this.CharacterId;
              _o.characterDisplayName = this.CharacterDisplayName;
              _o.clientVersion = this.ClientVersion;
              _o.saveGameFileBytes = (this.SaveGameFileBytes.HasValue ? (byte[])this.SaveGameFileBytes.Value.UnPack() : Array.Empty<byte>());
              _o.forceSaveGame = this.ForceSaveGame;
              _o.playerSaveFileBytes = (this.PlayerSaveFileBytes.HasValue ? (byte[])this.PlayerSaveFileBytes.Value.UnPack() : Array.Empty<byte>());
              _o.clientTimeUtcSecs = this.ClientTimeUtcSecs;
              return _o;
            }
            public static Offset<FbClientProps> Pack(FlatBufferBuilder builder, ClientProps _o, IFlatBufferContext context) {
              if (_o == null) return default(Offset<FbClientProps>);
              var _playerSessionId = _o.playerSessionId == null ? default(StringOffset) : builder.CreateString(_o.playerSessionId);
              var _playerId = _o.playerId == null ? default(StringOffset) : builder.CreateString(_o.playerId);
              var _playerDisplayName = _o.playerDisplayName == null ? default(StringOffset) : builder.CreateString(_o.playerDisplayName);
              var _characterId = _o.characterId == null ? default(StringOffset) : builder.CreateString(_o.characterId);
              var _characterDisplayName = _o.characterDisplayName == null ? default(StringOffset) : builder.CreateString(_o.characterDisplayName);
              var _clientVersion = _o.clientVersion == null ? default(StringOffset) : builder.CreateString(_o.clientVersion);
              var _saveGameFileBytes = _o.saveGameFileBytes == null ? default(Offset<FbArrayByte.FbFbArrayByte>) : FbArrayByte.FbFbArrayByte.Pack(builder, (FbArrayByte)_o.saveGameFileBytes, context);
              var _playerSaveFileBytes = _o.playerSaveFileBytes == null ? default(Offset<FbArrayByte.FbFbArrayByte>) : FbArrayByte.FbFbArrayByte.Pack(builder, (FbArrayByte)_o.playerSaveFileBytes, context);
              return FbClientProps.CreateFbClientProps(
                builder,
                context,
                _playerSessionId,
                _playerId,
                _playerDisplayName,
                _characterId,
                _characterDisplayName,
                _clientVersion,
                _saveGameFileBytes,
                _o.forceSaveGame,
                _playerSaveFileBytes,
                _o.clientTimeUtcSecs);
            }
        }
        
        
        public ClientProps() { }
        public ClientProps(string setPlayerSessionId, string setPlayerId, string setPlayerDisplayName, string setCharacterId, string setCharacterDisplayName, string setClientVersion, byte[] setSaveGameFileBytes, bool setForceSaveGame, byte[] setPlayerSaveFileBytes, DateTimeOffset setClientTimeUtc)
        {
          this.playerSessionId = setPlayerSessionId;
          this.playerId = setPlayerId;
          this.playerDisplayName = setPlayerDisplayName;
          this.characterId = setCharacterId;
          this.characterDisplayName = setCharacterDisplayName;
          this.clientVersion = setClientVersion;
          this.saveGameFileBytes = setSaveGameFileBytes ?? Array.Empty<byte>();
          this.forceSaveGame = setForceSaveGame;
          this.playerSaveFileBytes = setPlayerSaveFileBytes ?? Array.Empty<byte>();
          this.clientTimeUtcSecs = setClientTimeUtc.ToUnixTimeSeconds();
        }

        public string GetPlayerSessionId()
        {
          return this.playerSessionId;
        }
        
        public string GetPlayerId()
        {
          return this.playerId;
        }
        
        public string GetPlayerDisplayName()
        {
          return this.playerDisplayName;
        }
        
        public string GetCharacterId()
        {
          return this.characterId;
        }

        public string GetCharacterDisplayName()
        {
          return this.characterDisplayName;
        }
        
        public string GetClientVersion()
        {
            return this.clientVersion;
        }
        
        public bool HasSaveGameData()
        {
            return this.saveGameFileBytes.Length > 0;
        }

        public byte[] GetSaveGameFileBytes()
        {
            return this.saveGameFileBytes;
        }
        
        public bool IsForceSaveGame()
        {
            return this.forceSaveGame;
        }

        public bool HasPlayerSave()
        {
            return this.playerSaveFileBytes.Length > 0;
        }

        public byte[] GetPlayerSaveFileBytes()
        {
            return this.playerSaveFileBytes;
        }
        
        public long GetClientTimeUtcSecs()
        {
            return this.clientTimeUtcSecs;
        }
        
        public FbMessageType GetFbMessageType()
        {
            return FbMessageType.FbClientProps;
        }
    }
}
