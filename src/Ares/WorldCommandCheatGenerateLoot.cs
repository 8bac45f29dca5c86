using FixedPointy;
using FlatBuffers;
using Newtonsoft.Json.Linq;
using LansaLix;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
	public class WorldCommandCheatGenerateLoot : WorldCommand
	{
		public WorldCommandCheatGenerateLoot()
		{
		}

		public WorldCommandCheatGenerateLoot(FixVec2 setWorldPosition, string setLootTableDataId)
		{
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setLootTableDataId), "Expected setLootTableDataId to be valid");

			this.worldPosition = setWorldPosition;
			this.lootTableDataId = setLootTableDataId;
			this.exclusiveUnitHandle = EntityHandle.InvalidEntity;
		}

		public WorldCommandCheatGenerateLoot(FixVec2 setWorldPosition, string setLootTableDataId, EntityHandle setExclusiveUnitHandle)
		{
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setLootTableDataId), "Expected setLootTableDataId to be valid");
			Log.Assert(LogGroups.Gameplay, setExclusiveUnitHandle != EntityHandle.InvalidEntity, "Expected setExclusiveUnitHandle to be valid");

			this.worldPosition = setWorldPosition;
			this.lootTableDataId = setLootTableDataId;
			this.exclusiveUnitHandle = setExclusiveUnitHandle;
		}

		public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandCheatGenerateLoot;
		public override bool CanBeSentFromClient() => true;
		public override bool IsCheatFromClient() => true;

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			GenerateLootHelper.GeneratePlayerSpecificLoot(worldPosition, lootTableDataId, exclusiveUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public override string ToString()
		{
			return $"{GetType().Name}-lootTableDataId:{lootTableDataId}-worldPosition:{worldPosition}";
		}

		FixVec2 worldPosition = default;
		string lootTableDataId = "";
		EntityHandle exclusiveUnitHandle = EntityHandle.InvalidEntity;

		public struct FbWorldCommandCheatGenerateLoot : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandCheatGenerateLoot GetRootAsFbWorldCommandCheatGenerateLoot(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatGenerateLoot(_bb, new FbWorldCommandCheatGenerateLoot()); }
			public static FbWorldCommandCheatGenerateLoot GetRootAsFbWorldCommandCheatGenerateLoot(ByteBuffer _bb, FbWorldCommandCheatGenerateLoot obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldCommandCheatGenerateLoot __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public FixedPointy.FixVec2.FbFixVec2? WorldPosition { get { int o = __p.__offset(4); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public string LootTableDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			#if ENABLE_SPAN_T
			public Span<byte> GetLootTableDataIdBytes() { return __p.__vector_as_span<byte>(6); }
			#else
			public ArraySegment<byte>? GetLootTableDataIdBytes() { return __p.__vector_as_arraysegment(6); }
			#endif
			public byte[] GetLootTableDataIdArray() { return __p.__vector_as_array<byte>(6); }
			public EntityHandle.FbEntityHandle? ExclusiveUnitHandle { get { int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

			public static Offset<FbWorldCommandCheatGenerateLoot> CreateFbWorldCommandCheatGenerateLoot(FlatBufferBuilder builder, IFlatBufferContext context, FixedPointy.FixVec2 worldPosition = default(FixedPointy.FixVec2), StringOffset lootTableDataIdOffset = default(StringOffset), EntityHandle exclusiveUnitHandle = default(EntityHandle)) {
				builder.StartTable(3);
				AddExclusiveUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, exclusiveUnitHandle, context));
				AddLootTableDataId(builder, lootTableDataIdOffset);
				AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
				return EndFbWorldCommandCheatGenerateLoot(builder);
			}

			public static void StartFbWorldCommandCheatGenerateLoot(FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddWorldPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset) { builder.AddStruct(0, worldPositionOffset.Value, 0); }
			public static void AddLootTableDataId(FlatBufferBuilder builder, StringOffset lootTableDataIdOffset) { builder.AddOffset(1, lootTableDataIdOffset.Value, 0); }
			public static void AddExclusiveUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> exclusiveUnitHandleOffset) { builder.AddStruct(2, exclusiveUnitHandleOffset.Value, 0); }
			public static Offset<FbWorldCommandCheatGenerateLoot> EndFbWorldCommandCheatGenerateLoot(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<FbWorldCommandCheatGenerateLoot>(o);
			}
			public WorldCommandCheatGenerateLoot UnPack() {
				var _o = new WorldCommandCheatGenerateLoot();
				return UnPackTo(_o);
			}
			public WorldCommandCheatGenerateLoot UnPackTo(WorldCommandCheatGenerateLoot _o) {
				_o.worldPosition = this.WorldPosition.HasValue ? this.WorldPosition.Value.UnPack() : default(FixedPointy.FixVec2);
				_o.lootTableDataId = this.LootTableDataId;
				_o.exclusiveUnitHandle = this.ExclusiveUnitHandle.HasValue ? this.ExclusiveUnitHandle.Value.UnPack() : default(EntityHandle);
				return _o;
			}
			public static Offset<FbWorldCommandCheatGenerateLoot> Pack(FlatBufferBuilder builder, WorldCommandCheatGenerateLoot _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<FbWorldCommandCheatGenerateLoot>);
				var _lootTableDataId = _o.lootTableDataId == null ? default(StringOffset) : builder.CreateString(_o.lootTableDataId);
				return CreateFbWorldCommandCheatGenerateLoot(
					builder,
					context,
				 _o.worldPosition,
				 _lootTableDataId,
				 _o.exclusiveUnitHandle);
			}
		}
	};
};
