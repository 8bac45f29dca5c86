using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatLockTrinket : WorldCommand
    {
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatLockTrinket;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }
        
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;
        private string trinketDataId = String.Empty;

        public WorldCommandCheatLockTrinket()
        {
        }

        public WorldCommandCheatLockTrinket(EntityHandle setRequestingPlayerUnitHandle, TrinketData setTrinketData)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            this.requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
            this.trinketDataId = setTrinketData.Guid;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InventoryDB inventoryDB = worldState.GetInventoryDB();

            if (this.requestingPlayerUnitHandle.IsValid 
                && !string.IsNullOrEmpty(this.trinketDataId) 
                && assetLibrary.TryGetData(this.trinketDataId, out TrinketData trinketData))
            {
                inventoryDB.TryLockTrinket(this.requestingPlayerUnitHandle, trinketData.Guid);
            }
        }
        

        public struct FbWorldCommandCheatLockTrinket : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatLockTrinket GetRootAsFbWorldCommandCheatLockTrinket(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatLockTrinket(_bb, new FbWorldCommandCheatLockTrinket()); }
            public static FbWorldCommandCheatLockTrinket GetRootAsFbWorldCommandCheatLockTrinket(ByteBuffer _bb, FbWorldCommandCheatLockTrinket obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatLockTrinket __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? RequestingPlayerUnitHandle {
                get {
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }
            public string TrinketDataId {
                get {
                    int o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
#if ENABLE_SPAN_T
      public Span<byte> GetTrinketDataIdBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetTrinketDataIdBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetTrinketDataIdArray() { return __p.__vector_as_array<byte>(6); }
            public static Offset<WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket> CreateFbWorldCommandCheatLockTrinket(FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle requestingPlayerUnitHandle = default,
              StringOffset trinketDataIdOffset = default) {
                builder.StartTable(2);
                WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket.AddTrinketDataId(builder, trinketDataIdOffset);
                WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket.AddRequestingPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, requestingPlayerUnitHandle, context));
                return WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket.EndFbWorldCommandCheatLockTrinket(builder);
            }

            public static void StartFbWorldCommandCheatLockTrinket(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            public static void AddTrinketDataId(FlatBufferBuilder builder, StringOffset trinketDataIdOffset) { builder.AddOffset(1, trinketDataIdOffset.Value, 0); }
            public static Offset<WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket> EndFbWorldCommandCheatLockTrinket(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket>(o);
            }

            public WorldCommandCheatLockTrinket UnPack()
            {
                WorldCommandCheatLockTrinket _o = new WorldCommandCheatLockTrinket();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatLockTrinket UnPackTo(WorldCommandCheatLockTrinket _o)
            {
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.trinketDataId = this.TrinketDataId;
                return _o;
            }

            public static Offset<WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket> Pack(FlatBufferBuilder builder, WorldCommandCheatLockTrinket _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandCheatLockTrinket.FbWorldCommandCheatLockTrinket>);
                StringOffset _trinketDataIdOffset = _o.trinketDataId == null ? default(StringOffset) : builder.CreateString(_o.trinketDataId);

                return CreateFbWorldCommandCheatLockTrinket(
                    builder,
                    context,
                    _o.requestingPlayerUnitHandle,
                    _trinketDataIdOffset);
            }
        }
    }
}
