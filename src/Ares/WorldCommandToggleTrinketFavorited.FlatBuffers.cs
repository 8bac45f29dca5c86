/*
 * Reads and writes the FlatBuffers form of WorldCommandToggleTrinketFavorited, a table with the
 * requesting player's EntityHandle as an inline struct in slot 0 and one trinket id string in slot
 * 1. Pack writes the string before CreateFbWorldCommandToggleTrinketFavorited opens the table,
 * because strings cannot be written while a table is being built. UnPackTo copies both fields back
 * into the class.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public partial class WorldCommandToggleTrinketFavorited
    {
        public partial struct FbWorldCommandToggleTrinketFavorited : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandToggleTrinketFavorited GetRootAsFbWorldCommandToggleTrinketFavorited(ByteBuffer _bb)
              { return GetRootAsFbWorldCommandToggleTrinketFavorited(_bb, new FbWorldCommandToggleTrinketFavorited()); }
            /// <summary>
            /// The root offset stored at Position is relative to that position, so Position is
            /// added to reach the table.
            /// </summary>
            public static FbWorldCommandToggleTrinketFavorited GetRootAsFbWorldCommandToggleTrinketFavorited(ByteBuffer _bb, FbWorldCommandToggleTrinketFavorited obj)
              { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb)
              { __p = new Table(_i, _bb); }
            public FbWorldCommandToggleTrinketFavorited __assign(int _i, ByteBuffer _bb)
              { __init(_i, _bb); return this; }

            public LansaLix.Ares.EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// The string is reached through the offset stored in the field. Null comes back when
            /// the field is absent.
            /// </summary>
            public string TrinketDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Returns the raw UTF-8 bytes of the id without building a string, or null when the
            /// field is absent.
            /// </summary>
            public ArraySegment<byte>? GetTrinketDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetTrinketDataIdArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<WorldCommandToggleTrinketFavorited.FbWorldCommandToggleTrinketFavorited> CreateFbWorldCommandToggleTrinketFavorited(FlatBufferBuilder builder,
                IFlatBufferContext context,
                LansaLix.Ares.EntityHandle requestingPlayerUnitHandle = default(LansaLix.Ares.EntityHandle),
                StringOffset trinketDataIdOffset = default(StringOffset)) {
                builder.StartTable(2);
                // The string offset is added first, so the handle struct packed in the next call
                // is written right before its AddStruct, as inline structs require.
                FbWorldCommandToggleTrinketFavorited.AddTrinketDataId(builder, trinketDataIdOffset);
                FbWorldCommandToggleTrinketFavorited.AddRequestingPlayerUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, requestingPlayerUnitHandle, context));
                return FbWorldCommandToggleTrinketFavorited.EndFbWorldCommandToggleTrinketFavorited(builder);
            }

            public static void StartFbWorldCommandToggleTrinketFavorited(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            /// <summary>
            /// This is slot 1. An offset of 0 equals the default and is not written.
            /// </summary>
            public static void AddTrinketDataId(FlatBufferBuilder builder, StringOffset trinketDataIdOffset) { builder.AddOffset(1, trinketDataIdOffset.Value, 0); }
            public static Offset<WorldCommandToggleTrinketFavorited.FbWorldCommandToggleTrinketFavorited> EndFbWorldCommandToggleTrinketFavorited(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandToggleTrinketFavorited.FbWorldCommandToggleTrinketFavorited>(o);
            }
            public WorldCommandToggleTrinketFavorited UnPack() {
                var _o = new WorldCommandToggleTrinketFavorited();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandToggleTrinketFavorited UnPackTo(WorldCommandToggleTrinketFavorited _o) {
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                // An absent id unpacks to null, which replaces the string.Empty default. Resolve
                // treats null and empty alike.
                _o.trinketDataId = this.TrinketDataId;
                return _o;
            }
            public static Offset<WorldCommandToggleTrinketFavorited.FbWorldCommandToggleTrinketFavorited> Pack(FlatBufferBuilder builder, WorldCommandToggleTrinketFavorited _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<WorldCommandToggleTrinketFavorited.FbWorldCommandToggleTrinketFavorited>);
                // A null id gives the default StringOffset, and the builder then leaves the field
                // out of the table.
                var _trinketDataId = _o.trinketDataId == null ? default(StringOffset) : builder.CreateString(_o.trinketDataId);
                return CreateFbWorldCommandToggleTrinketFavorited(
                  builder,
                  context,
                  _o.requestingPlayerUnitHandle,
                  _trinketDataId);
            }
        }
    }
}
