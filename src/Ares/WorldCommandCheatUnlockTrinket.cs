using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatUnlockTrinket : WorldCommand
    {
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatUnlockTrinket;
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

        public WorldCommandCheatUnlockTrinket()
        {
        }

        public WorldCommandCheatUnlockTrinket(EntityHandle setRequestingPlayerUnitHandle, TrinketData setTrinketData)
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
                && assetLibrary.TryGetData(this.trinketDataId, out TrinketData trinketData)
                && worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(this.requestingPlayerUnitHandle, out string characterClassDataId))
            {
                inventoryDB.TryUnlockTrinket(this.requestingPlayerUnitHandle, characterClassDataId, trinketData.Guid, false);
            }
        }
        

        public struct FbWorldCommandCheatUnlockTrinket : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatUnlockTrinket GetRootAsFbWorldCommandCheatUnlockTrinket(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatUnlockTrinket(_bb, new FbWorldCommandCheatUnlockTrinket()); }
            public static FbWorldCommandCheatUnlockTrinket GetRootAsFbWorldCommandCheatUnlockTrinket(ByteBuffer _bb, FbWorldCommandCheatUnlockTrinket obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatUnlockTrinket __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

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
            public static Offset<WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket> CreateFbWorldCommandCheatUnlockTrinket(FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle requestingPlayerUnitHandle = default,
              StringOffset trinketDataIdOffset = default) {
                builder.StartTable(2);
                WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket.AddTrinketDataId(builder, trinketDataIdOffset);
                WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket.AddRequestingPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, requestingPlayerUnitHandle, context));
                return WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket.EndFbWorldCommandCheatUnlockTrinket(builder);
            }

            public static void StartFbWorldCommandCheatUnlockTrinket(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddRequestingPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerUnitHandleOffset) { builder.AddStruct(0, requestingPlayerUnitHandleOffset.Value, 0); }
            public static void AddTrinketDataId(FlatBufferBuilder builder, StringOffset trinketDataIdOffset) { builder.AddOffset(1, trinketDataIdOffset.Value, 0); }
            public static Offset<WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket> EndFbWorldCommandCheatUnlockTrinket(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket>(o);
            }

            public WorldCommandCheatUnlockTrinket UnPack()
            {
                WorldCommandCheatUnlockTrinket _o = new WorldCommandCheatUnlockTrinket();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatUnlockTrinket UnPackTo(WorldCommandCheatUnlockTrinket _o)
            {
                _o.requestingPlayerUnitHandle = this.RequestingPlayerUnitHandle.HasValue ? this.RequestingPlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.trinketDataId = this.TrinketDataId;
                return _o;
            }

            public static Offset<WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket> Pack(FlatBufferBuilder builder, WorldCommandCheatUnlockTrinket _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandCheatUnlockTrinket.FbWorldCommandCheatUnlockTrinket>);
                StringOffset _trinketDataIdOffset = _o.trinketDataId == null ? default(StringOffset) : builder.CreateString(_o.trinketDataId);

                return CreateFbWorldCommandCheatUnlockTrinket(
                    builder,
                    context,
                    _o.requestingPlayerUnitHandle,
                    _trinketDataIdOffset);
            }
        }
    }
}
