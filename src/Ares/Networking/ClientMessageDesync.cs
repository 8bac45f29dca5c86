/*
 * Carries a desync report (the frame, the expected hash, the hash actually computed and a copy of
 * the world state) and converts it to and from a FlatBuffers table. The nested struct reads fields
 * lazily from a ByteBuffer through vtable offsets, builds tables with a FlatBufferBuilder, and
 * uses UnPack and Pack to move data between the table and the class's private fields. Pack builds
 * the nested world state table before this table starts, because a FlatBufferBuilder cannot build
 * two tables at once.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking {
  public class ClientMessageDesync : IFlatBufferMessageData {
    private int frameDesync;
    private int expectedVerifyHash;
    private int desyncVerifyHash;
    /// <summary>
    /// A default-constructed message starts with an empty WorldState rather than null, but UnPackTo
    /// can replace it with null when the buffer has no world state field.
    /// </summary>
    private WorldState worldStateDesync = new WorldState();

    public ClientMessageDesync() {
    }

    public ClientMessageDesync(int frameDesync, int expectedVerifyHash, int desyncVerifyHash, WorldState worldStateDesync) {
      this.frameDesync = frameDesync;
      this.expectedVerifyHash = expectedVerifyHash;
      this.desyncVerifyHash = desyncVerifyHash;
      // Checks that the supplied state really hashes to desyncVerifyHash before it is stored.
      Log.Assert(LogGroups.Engine, worldStateDesync.GetVerifyHash(new VerifyHash(null)) == desyncVerifyHash);
      // Writes into this message's own WorldState instance instead of keeping the caller's
      // reference.
      worldStateDesync.CopyTo(this.worldStateDesync);
      // Checks again after the copy, so a CopyTo that loses hashed data shows up here.
      Log.Assert(LogGroups.Engine, this.worldStateDesync.GetVerifyHash(new VerifyHash(null)) == desyncVerifyHash);
    }

    public FbMessageType GetFbMessageType() {
      return FbMessageType.FbClientMessageDesync;
    }

    public int GetFrameDesync() {
      return frameDesync;
    }

    public int GetExpectedVerifyHash() {
      return expectedVerifyHash;
    }

    public int GetDesyncVerifyHash() {
      return desyncVerifyHash;
    }

    public WorldState GetWorldStateDesync() {
      return worldStateDesync;
    }

    public struct FbClientMessageDesync : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbClientMessageDesync GetRootAsFbClientMessageDesync(ByteBuffer _bb) { return GetRootAsFbClientMessageDesync(_bb, new FbClientMessageDesync()); }
      /// <summary>
      /// The buffer starts with an int offset to the root table, counted from the current position,
      /// so the table begins at that value plus Position.
      /// </summary>
      public static FbClientMessageDesync GetRootAsFbClientMessageDesync(ByteBuffer _bb, FbClientMessageDesync obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbClientMessageDesync __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// The vtable slot is 4 + 2 * field index, so field 0 is 4 and the world state (field 3) is
      /// 10. A zero offset means the field was not written, and the reader returns 0.
      /// </summary>
      public int FrameDesync { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      public int ExpectedVerifyHash { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      public int DesyncVerifyHash { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      /// <summary>
      /// Unlike the int fields, an absent world state gives null rather than a default value.
      /// </summary>
      public WorldState.FbWorldState? WorldStateDesync { get { int o = __p.__offset(10); return o != 0 ? (WorldState.FbWorldState?)(new WorldState.FbWorldState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

      public static Offset<FbClientMessageDesync> CreateFbClientMessageDesync(FlatBufferBuilder builder,
          IFlatBufferContext context,
          int frameDesync = 0,
          int expectedVerifyHash = 0,
          int desyncVerifyHash = 0,
          Offset<WorldState.FbWorldState> worldStateDesyncOffset = default(Offset<WorldState.FbWorldState>)) {
        // The table has four fields. Each Add call passes its field index explicitly, so each
        // value lands in its slot regardless of the order of the calls.
        builder.StartTable(4);
        AddWorldStateDesync(builder, worldStateDesyncOffset);
        AddDesyncVerifyHash(builder, desyncVerifyHash);
        AddExpectedVerifyHash(builder, expectedVerifyHash);
        AddFrameDesync(builder, frameDesync);
        return EndFbClientMessageDesync(builder);
      }

      public static void StartFbClientMessageDesync(FlatBufferBuilder builder) { builder.StartTable(4); }
      /// <summary>
      /// A value equal to the default 0 is normally left out of the buffer, and FrameDesync then
      /// reads it back as 0 anyway.
      /// </summary>
      public static void AddFrameDesync(FlatBufferBuilder builder, int frameDesync) { builder.AddInt(0, frameDesync, 0); }
      public static void AddExpectedVerifyHash(FlatBufferBuilder builder, int expectedVerifyHash) { builder.AddInt(1, expectedVerifyHash, 0); }
      public static void AddDesyncVerifyHash(FlatBufferBuilder builder, int desyncVerifyHash) { builder.AddInt(2, desyncVerifyHash, 0); }
      public static void AddWorldStateDesync(FlatBufferBuilder builder, Offset<WorldState.FbWorldState> worldStateDesyncOffset) { builder.AddOffset(3, worldStateDesyncOffset.Value, 0); }
      public static Offset<FbClientMessageDesync> EndFbClientMessageDesync(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbClientMessageDesync>(o);
      }
      public ClientMessageDesync UnPack() {
        var _o = new ClientMessageDesync();
        return UnPackTo(_o);
      }
      public ClientMessageDesync UnPackTo(ClientMessageDesync _o) {
        _o.frameDesync = this.FrameDesync;
        _o.expectedVerifyHash = this.ExpectedVerifyHash;
        _o.desyncVerifyHash = this.DesyncVerifyHash;
        // Overwrites the initializer, so an absent field yields null and not an empty WorldState.
        _o.worldStateDesync = this.WorldStateDesync.HasValue ? this.WorldStateDesync.Value.UnPack() : null;
        return _o;
      }

      public static Offset<FbClientMessageDesync> Pack(FlatBufferBuilder builder, ClientMessageDesync _o, IFlatBufferContext context) {
        // A null message yields offset 0.
        if (_o == null) return default(Offset<FbClientMessageDesync>);
        // A null world state keeps offset 0, which AddOffset treats as its default and leaves out,
        // so unpacking it later gives null.
        var _world_state_desync = _o.worldStateDesync == null ? default(Offset<WorldState.FbWorldState>) : WorldState.FbWorldState.Pack(builder, _o.worldStateDesync, context);
        return CreateFbClientMessageDesync(
          builder,
          context,
          _o.frameDesync,
          _o.expectedVerifyHash,
          _o.desyncVerifyHash,
          _world_state_desync);
      }
    }
  }
}
