/*
 * Represents one directed link from a stage chunk: the handle of the target chunk and a
 * StageWalkDirection. It hashes and copies both fields. The nested FbActiveStageChunkConnection
 * struct reads, packs and unpacks the same pair as a two-field FlatBuffers table, carrying the
 * direction as a single byte.
 */
using FlatBuffers;

namespace LansaLix.Ares
{
    public class ActiveStageChunkConnection : IVerifyHash, ICopyTo<ActiveStageChunkConnection>
    {
        public EntityHandle GetChunkHandle() { return this.chunkHandle; }
        public StageWalkDirection GetDirection() { return this.direction; }

        /// <summary>
        /// Leaves chunkHandle at default(EntityHandle) and direction at the enum's zero value;
        /// UnPack fills both afterwards.
        /// </summary>
        public ActiveStageChunkConnection()
        {
        }

        public ActiveStageChunkConnection(EntityHandle setChunkHandle, StageWalkDirection setDirection)
        {
            this.chunkHandle = setChunkHandle;
            this.direction = setDirection;
        }

        public ActiveStageChunkConnection CopyTo(ActiveStageChunkConnection copyTo)
        {
            copyTo.chunkHandle = this.chunkHandle;
            copyTo.direction = this.direction;
            return copyTo;
        }

        /// <summary>
        /// Hashes the handle, then the direction cast to byte, the same one-byte form used in the
        /// buffer.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.chunkHandle);
            hash.Advance((byte)this.direction);
            return hash.hash;
        }
        
        private EntityHandle chunkHandle;
        private StageWalkDirection direction;
        
        /// <summary>
        /// Slot 4 holds the handle struct (field id 0) and slot 6 holds the direction byte (field
        /// id 1). An absent slot reads as null or 0.
        /// </summary>
        public struct FbActiveStageChunkConnection : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbActiveStageChunkConnection GetRootAsFbActiveStageChunkConnection(ByteBuffer _bb) { return GetRootAsFbActiveStageChunkConnection(_bb, new FbActiveStageChunkConnection()); }
            public static FbActiveStageChunkConnection GetRootAsFbActiveStageChunkConnection(ByteBuffer _bb, FbActiveStageChunkConnection obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbActiveStageChunkConnection __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public LansaLix.Ares.EntityHandle.FbEntityHandle? ChunkHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public byte Direction { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }

            public static Offset<ActiveStageChunkConnection.FbActiveStageChunkConnection> CreateFbActiveStageChunkConnection(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle chunkHandle = default(EntityHandle),
                byte direction = 0) {
                // The handle struct is packed inline between StartTable(2) and EndTable. A
                // direction of 0 equals the default, so it is not stored and reads back as 0.
                builder.StartTable(2);
                AddChunkHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, chunkHandle, context));
                AddDirection(builder, direction);
                return EndFbActiveStageChunkConnection(builder);
            }

            public static void StartFbActiveStageChunkConnection(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddChunkHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> chunkHandleOffset) { builder.AddStruct(0, chunkHandleOffset.Value, 0); }
            public static void AddDirection(FlatBufferBuilder builder, byte direction) { builder.AddByte(1, direction, 0); }
            public static Offset<ActiveStageChunkConnection.FbActiveStageChunkConnection> EndFbActiveStageChunkConnection(FlatBufferBuilder builder) {
                return new Offset<ActiveStageChunkConnection.FbActiveStageChunkConnection>(builder.EndTable());
            }
            public ActiveStageChunkConnection UnPack() {
                var _o = new ActiveStageChunkConnection();
                this.UnPackTo(_o);
                return _o;
            }
            public ActiveStageChunkConnection UnPackTo(ActiveStageChunkConnection _o) {
                _o.chunkHandle = this.ChunkHandle.HasValue ? this.ChunkHandle.Value.UnPack() : default(EntityHandle);
                // Casts the stored byte straight back to StageWalkDirection.
                _o.direction = (LansaLix.Ares.StageWalkDirection)this.Direction;
                return _o;
            }
            public static Offset<ActiveStageChunkConnection.FbActiveStageChunkConnection> Pack(FlatBufferBuilder builder, ActiveStageChunkConnection _o, IFlatBufferContext context) {
                // Returns offset 0 for a null connection, the same value as default(Offset<...>).
                if (_o == null) return default(Offset<ActiveStageChunkConnection.FbActiveStageChunkConnection>);
                return CreateFbActiveStageChunkConnection(
                    builder, context,
                    _o.chunkHandle,
                    (byte)_o.direction);
            }
        }
    }
}
