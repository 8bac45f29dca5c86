using FlatBuffers;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatSetPlayerUpgradeState : WorldCommand
    {
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private string jsonPlayerStateStringValue = string.Empty;
        public WorldCommandCheatSetPlayerUpgradeState()
        {
        }

        public WorldCommandCheatSetPlayerUpgradeState(EntityHandle setPlayerUnitHandle, string setJsonPlayerStateStringValue)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setJsonPlayerStateStringValue), "Expected setJsonPlayerStateStringValue to be valid");
            this.playerUnitHandle = setPlayerUnitHandle;
            this.jsonPlayerStateStringValue = setJsonPlayerStateStringValue;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatSetPlayerUpgradeState;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            PlayerUpgradeState playerUpgradeState = null;
            try
            {
                playerUpgradeState = JsonSerializerShared.Deserialize<PlayerUpgradeState>(jsonPlayerStateStringValue, null);
            }
            catch
            {
                Log.Error(LogGroups.Gameplay, "Failed to parse JSON for PlayerUpgradeStateHelper");
                return;
            }

            if (playerUpgradeState != null)
            {
                bool isValidPlayerUpgradeState = PlayerUpgradeStateHelper.IsPlayerUpgradeStateValid(playerUpgradeState, assetLibrary);
                if (isValidPlayerUpgradeState)
                {
                    PlayerUpgradeStateHelper.ApplyPlayerUpgradeState(playerUnitHandle, playerUpgradeState, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, "PlayerUpgradeStateHelper failed to pass validation");
                }
            }
        }

        public struct FbWorldCommandCheatSetPlayerUpgradeState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatSetPlayerUpgradeState GetRootAsFbWorldCommandCheatSetPlayerUpgradeState(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatSetPlayerUpgradeState(_bb, new FbWorldCommandCheatSetPlayerUpgradeState()); }
            public static FbWorldCommandCheatSetPlayerUpgradeState GetRootAsFbWorldCommandCheatSetPlayerUpgradeState(ByteBuffer _bb, FbWorldCommandCheatSetPlayerUpgradeState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatSetPlayerUpgradeState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerUnitHandle {
                get {
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }
            public string JsonPlayerStateStringValue {
                get {
                    int o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
#if ENABLE_SPAN_T
            public Span<byte> GetJsonPlayerStateStringValueBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
            public ArraySegment<byte>? GetJsonPlayerStateStringValueBytes() { return __p.__vector_as_arraysegment(6); }
#endif
            public byte[] GetJsonPlayerStateStringValueArray() { return __p.__vector_as_array<byte>(6); }
            public static Offset<WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState> CreateFbWorldCommandCheatSetPlayerUpgradeState(FlatBufferBuilder builder, IFlatBufferContext context,
              EntityHandle playerUnitHandle = default,
              StringOffset jsonPlayerStateStringValueOffset = default) {
                builder.StartTable(2);
                WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState.AddJsonPlayerStateStringValue(builder, jsonPlayerStateStringValueOffset);
                WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
                return WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState.EndFbWorldCommandCheatSetPlayerUpgradeState(builder);
            }

            public static void StartFbWorldCommandCheatSetPlayerUpgradeState(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddJsonPlayerStateStringValue(FlatBufferBuilder builder, StringOffset jsonPlayerStateStringValueOffset) { builder.AddOffset(1, jsonPlayerStateStringValueOffset.Value, 0); }
            public static Offset<WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState> EndFbWorldCommandCheatSetPlayerUpgradeState(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState>(o);
            }

            public WorldCommandCheatSetPlayerUpgradeState UnPack()
            {
                WorldCommandCheatSetPlayerUpgradeState _o = new WorldCommandCheatSetPlayerUpgradeState();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatSetPlayerUpgradeState UnPackTo(WorldCommandCheatSetPlayerUpgradeState _o)
            {
                _o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.jsonPlayerStateStringValue = this.JsonPlayerStateStringValue;

                return _o;
            }

            public static Offset<WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState> Pack(FlatBufferBuilder builder, WorldCommandCheatSetPlayerUpgradeState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandCheatSetPlayerUpgradeState.FbWorldCommandCheatSetPlayerUpgradeState>);
                StringOffset _jsonPlayerStateStringValueOffset = _o.jsonPlayerStateStringValue == null ? default(StringOffset) : builder.CreateString(_o.jsonPlayerStateStringValue);

                return CreateFbWorldCommandCheatSetPlayerUpgradeState(
                    builder,
                    context,
                    _o.playerUnitHandle,
                    _jsonPlayerStateStringValueOffset);
            }
        }
    }
}
