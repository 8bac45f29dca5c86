/*
 * Moves three integers (a frame, a save-game hash and a save-game id) between a plain message
 * object and a FlatBuffers table. Pack writes the object's private fields through
 * CreateFbClientMessageSetLatestSaveGame. The nested struct reads a received buffer through
 * GetRoot, and UnPack copies its properties back into an object. GetFbMessageType returns the tag
 * that selects this struct for decoding.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking {
    public class ClientMessageSetLatestSaveGame : IFlatBufferMessageData {

        private int frame;
        private int saveGameHash;
        private int saveGameId;

        public ClientMessageSetLatestSaveGame() {

        }
        /// <summary>
        /// Stores the values without range checks. Zero is legal for each, but on the wire it
        /// cannot be told apart from an absent field.
        /// </summary>
        public ClientMessageSetLatestSaveGame(int frame, int saveGameHash, int saveGameId) {

            this.frame = frame;
            this.saveGameHash = saveGameHash;
            this.saveGameId = saveGameId;
        }

        public FbMessageType GetFbMessageType() {
            return FbMessageType.FbClientMessageSetLatestSaveGame;
        }

        public int GetFrame() {
            return frame;
        }

        public int GetSaveGameHash() {
            return saveGameHash;
        }

        public int GetSaveGameId() {
            return saveGameId;
        }
        
        public struct FbClientMessageSetLatestSaveGame : IFlatbufferObject {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbClientMessageSetLatestSaveGame GetRootAsFbClientMessageSetLatestSaveGame(ByteBuffer _bb) { return GetRootAsFbClientMessageSetLatestSaveGame(_bb, new FbClientMessageSetLatestSaveGame()); }
            /// <summary>
            /// The four bytes at the buffer's Position hold an offset relative to that position;
            /// for example, Position 0 holding 12 puts the root table at byte 12.
            /// </summary>
            public static FbClientMessageSetLatestSaveGame GetRootAsFbClientMessageSetLatestSaveGame(ByteBuffer _bb, FbClientMessageSetLatestSaveGame obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbClientMessageSetLatestSaveGame __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offsets 4, 6 and 8 are slots 0, 1 and 2 (4 + 2 × slot), matching the indices
            /// used by the Add methods; an offset of zero means the field was not written and reads
            /// as 0.
            /// </summary>
            public int Frame { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int SaveGameHash { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int SaveGameId { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<FbClientMessageSetLatestSaveGame> CreateFbClientMessageSetLatestSaveGame(FlatBufferBuilder builder,
                IFlatBufferContext context,
                int frame = 0,
                int saveGameHash = 0,
                int saveGameId = 0) {
                // The slot count of 3 must cover the highest slot index used; the slot named in
                // each Add call, not the call order, decides which field a value becomes.
                builder.StartTable(3);
                AddSaveGameId(builder, saveGameId);
                AddSaveGameHash(builder, saveGameHash);
                AddFrame(builder, frame);
                return EndFbClientMessageSetLatestSaveGame(builder);
            }

            public static void StartFbClientMessageSetLatestSaveGame(FlatBufferBuilder builder) { builder.StartTable(3); }
            /// <summary>
            /// A default of 0 lets the builder omit a zero value, which the readers above still
            /// return as 0.
            /// </summary>
            public static void AddFrame(FlatBufferBuilder builder, int frame) { builder.AddInt(0, frame, 0); }
            public static void AddSaveGameHash(FlatBufferBuilder builder, int saveGameHash) { builder.AddInt(1, saveGameHash, 0); }
            public static void AddSaveGameId(FlatBufferBuilder builder, int saveGameId) { builder.AddInt(2, saveGameId, 0); }
            public static Offset<FbClientMessageSetLatestSaveGame> EndFbClientMessageSetLatestSaveGame(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbClientMessageSetLatestSaveGame>(o);
            }
            public ClientMessageSetLatestSaveGame UnPack() {
                var _o = new ClientMessageSetLatestSaveGame();
                return UnPackTo(_o);
            }
            /// <summary>
            /// Overwrites all three fields, so a reused instance keeps none of its earlier values.
            /// </summary>
            public ClientMessageSetLatestSaveGame UnPackTo(ClientMessageSetLatestSaveGame _o) {
                _o.frame = this.Frame;
                _o.saveGameHash = this.SaveGameHash;
                _o.saveGameId = this.SaveGameId;
                return _o;
            }

            public static Offset<FbClientMessageSetLatestSaveGame> Pack(FlatBufferBuilder builder, ClientMessageSetLatestSaveGame _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbClientMessageSetLatestSaveGame>);
                return CreateFbClientMessageSetLatestSaveGame(
                  builder,
                  context,
                  _o.frame,
                  _o.saveGameHash,
                  _o.saveGameId);
            }
        }
    }
}
