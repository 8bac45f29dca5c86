/*
 * Reads and writes the FlatBuffers form of WorldCommandSetEquippedTrinkets, a table holding the
 * requesting player's EntityHandle as an inline struct and a vector of trinket id strings. Pack
 * first writes every string, then the vector of their offsets, and only then calls
 * CreateFbWorldCommandSetEquippedTrinkets to build the table. That order is needed because nested
 * objects cannot be written while a table is open. UnPackTo turns the buffer back into the class
 * and always gives it a fresh list.
 */
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public partial class WorldCommandSetEquippedTrinkets
    {
        public partial struct FbWorldCommandSetEquippedTrinkets : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSetEquippedTrinkets GetRootAsFbWorldCommandSetEquippedTrinkets(ByteBuffer _bb)
              { return GetRootAsFbWorldCommandSetEquippedTrinkets(_bb, new FbWorldCommandSetEquippedTrinkets()); }
            public static FbWorldCommandSetEquippedTrinkets GetRootAsFbWorldCommandSetEquippedTrinkets(ByteBuffer _bb, FbWorldCommandSetEquippedTrinkets obj)
              { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb)
              { __p = new Table(_i, _bb); }
            public FbWorldCommandSetEquippedTrinkets __assign(int _i, ByteBuffer _bb)
              { __init(_i, _bb); return this; }

            public LansaLix.Ares.EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Each vector element is a 4-byte offset to a string, so element j sits j * 4 bytes
            /// after the vector start. j must stay below TrinketDataIdsLength, which UnPackTo's
            /// loop ensures.
            /// </summary>
            public string TrinketDataIds(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            /// <summary>
            /// Reports 0 when the field is absent, so a command without ids unpacks to an empty
            /// list.
            /// </summary>
            public int TrinketDataIdsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<WorldCommandSetEquippedTrinkets.FbWorldCommandSetEquippedTrinkets> CreateFbWorldCommandSetEquippedTrinkets(FlatBufferBuilder builder,
                IFlatBufferContext context,
                LansaLix.Ares.EntityHandle requestingPlayerUnitHandle = default(LansaLix.Ares.EntityHandle),
                VectorOffset trinketDataIdsOffset = default(VectorOffset)) {
                builder.StartTable(2);
                // The vector offset is added before the handle. This lets the handle struct,
                // packed inside the next call, land directly before its AddStruct, as inline
                // structs require.
                FbWorldCommandSetEquippedTrinkets.AddTrinketDataIds(builder, trinketDataIdsOffset);
                FbWorldCommandSetEquippedTrinkets.AddRequestingPlayerUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, requestingPlayerUnitHandle, context));
                return FbWorldCommandSetEquippedTrinkets.EndFbWorldCommandSetEquippedTrinkets(builder);
            }

            public static void StartFbWorldCommandSetEquippedTrinkets(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            public static void AddTrinketDataIds(FlatBufferBuilder builder, VectorOffset trinketDataIdsOffset) { builder.AddOffset(1, trinketDataIdsOffset.Value, 0); }
            /// <summary>
            /// The builder writes backwards, so offsets are added from last to first to leave
            /// data[0] as element 0. Each element is 4 bytes with 4-byte alignment.
            /// </summary>
            public static VectorOffset CreateTrinketDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Copies the whole offset array in one call instead of adding the offsets one by one.
            /// </summary>
            public static VectorOffset CreateTrinketDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            /// <summary>
            /// Only opens the vector. The caller adds numElems offsets, last first, and closes the
            /// vector with EndVector.
            /// </summary>
            public static void StartTrinketDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<WorldCommandSetEquippedTrinkets.FbWorldCommandSetEquippedTrinkets> EndFbWorldCommandSetEquippedTrinkets(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandSetEquippedTrinkets.FbWorldCommandSetEquippedTrinkets>(o);
            }
            public WorldCommandSetEquippedTrinkets UnPack() {
                var _o = new WorldCommandSetEquippedTrinkets();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandSetEquippedTrinkets UnPackTo(WorldCommandSetEquippedTrinkets _o) {
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                // The list is replaced rather than appended to, so reusing _o never keeps earlier
                // ids.
                _o.trinketDataIds = new List<string>();
                for (var _j = 0; _j < this.TrinketDataIdsLength; ++_j) {_o.trinketDataIds.Add(this.TrinketDataIds(_j));}
                return _o;
            }
            public static Offset<WorldCommandSetEquippedTrinkets.FbWorldCommandSetEquippedTrinkets> Pack(FlatBufferBuilder builder, WorldCommandSetEquippedTrinkets _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<WorldCommandSetEquippedTrinkets.FbWorldCommandSetEquippedTrinkets>);
                var _trinketDataIds = default(VectorOffset);
                // A null list leaves the default vector offset, which the builder omits from the
                // table. An empty list still writes a zero-length vector.
                if (_o.trinketDataIds != null) {
                  var __trinketDataIds = new StringOffset[_o.trinketDataIds.Count];
                  for (var _j = 0; _j < __trinketDataIds.Length; ++_j) { __trinketDataIds[_j] = builder.CreateString(_o.trinketDataIds[_j]); }
                  _trinketDataIds = CreateTrinketDataIdsVector(builder, context, __trinketDataIds);
                }
                return CreateFbWorldCommandSetEquippedTrinkets(
                  builder,
                  context,
                  _o.requestingPlayerUnitHandle,
                  _trinketDataIds);
            }
        }
    }
}
