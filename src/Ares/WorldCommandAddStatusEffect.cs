using System;
using FlatBuffers;
using Newtonsoft.Json.Linq;
using LansaLix;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public class WorldCommandAddStatusEffect : WorldCommand
	{
		public WorldCommandAddStatusEffect()
		{
		}

		public WorldCommandAddStatusEffect(EntityHandle setTargetEntHandle, EntityHandle setSourceEntHandle, int setStackCount, string setStatusDataId)
		{
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setStatusDataId), "Expected setStatusDataId to be valid");
			Log.Assert(LogGroups.Gameplay, setTargetEntHandle.IsValid, $"Expected setTargetEntHandle to be valid for statusDataID: {setStatusDataId}");
			Log.Assert(LogGroups.Gameplay, setSourceEntHandle.IsValid, $"Expected setSourceEntHandle to be valid for statusDataID: {setStatusDataId}");
			Log.Assert(LogGroups.Gameplay, setStackCount >= 0, $"Expected setStackCount to be valid for statusDataID: {setStatusDataId}");

			this.targetEntityHandle = setTargetEntHandle;
			this.sourceEntityHandle = setSourceEntHandle;
			this.stackCount = setStackCount;
			this.statusDataId = setStatusDataId;
		}

		public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandAddStatusEffect;
		public override bool CanBeSentFromClient() => false;

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			StatusEffectHelper.AddStatusEffect(sourceEntityHandle, targetEntityHandle, stackCount, statusDataId, null, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		EntityHandle targetEntityHandle = EntityHandle.InvalidEntity;
		EntityHandle sourceEntityHandle = EntityHandle.InvalidEntity;
		int stackCount = default;
		string statusDataId = "";

		public struct FbWorldCommandAddStatusEffect : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandAddStatusEffect GetRootAsFbWorldCommandAddStatusEffect(ByteBuffer _bb) { return GetRootAsFbWorldCommandAddStatusEffect(_bb, new FbWorldCommandAddStatusEffect()); }
			public static FbWorldCommandAddStatusEffect GetRootAsFbWorldCommandAddStatusEffect(ByteBuffer _bb, FbWorldCommandAddStatusEffect obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldCommandAddStatusEffect __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? TargetEntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public EntityHandle.FbEntityHandle? SourceEntityHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public int StackCount { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public string StatusDataId { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			#if ENABLE_SPAN_T
			public Span<byte> GetStatusDataIdBytes() { return __p.__vector_as_span<byte>(10); }
			#else
			public ArraySegment<byte>? GetStatusDataIdBytes() { return __p.__vector_as_arraysegment(10); }
			#endif
			public byte[] GetStatusDataIdArray() { return __p.__vector_as_array<byte>(10); }

			public static Offset<FbWorldCommandAddStatusEffect> CreateFbWorldCommandAddStatusEffect(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle targetEntityHandle = default(EntityHandle), EntityHandle sourceEntityHandle = default(EntityHandle), int stackCount = 0, StringOffset statusDataIdOffset = default(StringOffset)) {
				builder.StartTable(4);
				AddStatusDataId(builder, statusDataIdOffset);
				AddStackCount(builder, stackCount);
				AddSourceEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, sourceEntityHandle, context));
				AddTargetEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, targetEntityHandle, context));
				return EndFbWorldCommandAddStatusEffect(builder);
			}

			public static void StartFbWorldCommandAddStatusEffect(FlatBufferBuilder builder) { builder.StartTable(4); }
			public static void AddTargetEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> targetEntityHandleOffset) { builder.AddStruct(0, targetEntityHandleOffset.Value, 0); }
			public static void AddSourceEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> sourceEntityHandleOffset) { builder.AddStruct(1, sourceEntityHandleOffset.Value, 0); }
			public static void AddStackCount(FlatBufferBuilder builder, int stackCount) { builder.AddInt(2, stackCount, 0); }
			public static void AddStatusDataId(FlatBufferBuilder builder, StringOffset statusDataIdOffset) { builder.AddOffset(3, statusDataIdOffset.Value, 0); }
			public static Offset<FbWorldCommandAddStatusEffect> EndFbWorldCommandAddStatusEffect(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<FbWorldCommandAddStatusEffect>(o);
			}
			public WorldCommandAddStatusEffect UnPack() {
				var _o = new WorldCommandAddStatusEffect();
				return UnPackTo(_o);
			}
			public WorldCommandAddStatusEffect UnPackTo(WorldCommandAddStatusEffect _o) {
				_o.targetEntityHandle = this.TargetEntityHandle.HasValue ? this.TargetEntityHandle.Value.UnPack() : default(EntityHandle);
				_o.sourceEntityHandle = this.SourceEntityHandle.HasValue ? this.SourceEntityHandle.Value.UnPack() : default(EntityHandle);
				_o.stackCount = this.StackCount;
				_o.statusDataId = this.StatusDataId;
				return _o;
			}
			public static Offset<FbWorldCommandAddStatusEffect> Pack(FlatBufferBuilder builder, WorldCommandAddStatusEffect _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<FbWorldCommandAddStatusEffect>);
				var _statusDataId = _o.statusDataId == null ? default(StringOffset) : builder.CreateString(_o.statusDataId);
				return CreateFbWorldCommandAddStatusEffect(
					builder,
					context,
				 _o.targetEntityHandle,
				 _o.sourceEntityHandle,
				 _o.stackCount,
				 _statusDataId);
			}
		}
	}
}
