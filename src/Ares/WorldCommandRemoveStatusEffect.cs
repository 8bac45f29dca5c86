using System;
using FlatBuffers;
using Newtonsoft.Json.Linq;
using LansaLix;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public class WorldCommandRemoveStatusEffect : WorldCommand
	{
		public WorldCommandRemoveStatusEffect()
		{
		}

		public WorldCommandRemoveStatusEffect(EntityHandle setEntHandle, int setStackCount, string setStatusDataId, Handle<StatusEffect> setInstanceHandle)
		{
			Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
			Log.Assert(LogGroups.Gameplay, setStackCount >= 0, "Expected setStackCount to be valid");
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setStatusDataId), "Expected setStatusDataId to be valid");

			this.entityHandle = setEntHandle;
			this.stackCount = setStackCount;
			this.statusDataId = setStatusDataId;
			this.statusInstanceHandle = setInstanceHandle;
		}

		public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandRemoveStatusEffect;
		public override bool CanBeSentFromClient() => false;

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			StatusEffectHelper.RemoveStatusEffect(entityHandle, stackCount, statusDataId, statusInstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		EntityHandle entityHandle = EntityHandle.InvalidEntity;
		int stackCount = default;
		string statusDataId = "";
		Handle<StatusEffect> statusInstanceHandle = Handle<StatusEffect>.Invalid;

		public struct FbWorldCommandRemoveStatusEffect : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandRemoveStatusEffect GetRootAsFbWorldCommandRemoveStatusEffect(ByteBuffer _bb) { return GetRootAsFbWorldCommandRemoveStatusEffect(_bb, new FbWorldCommandRemoveStatusEffect()); }
			public static FbWorldCommandRemoveStatusEffect GetRootAsFbWorldCommandRemoveStatusEffect(ByteBuffer _bb, FbWorldCommandRemoveStatusEffect obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldCommandRemoveStatusEffect __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public int StackCount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public string StatusDataId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			#if ENABLE_SPAN_T
			public Span<byte> GetStatusDataIdBytes() { return __p.__vector_as_span<byte>(8); }
			#else
			public ArraySegment<byte>? GetStatusDataIdBytes() { return __p.__vector_as_arraysegment(8); }
			#endif
			public byte[] GetStatusDataIdArray() { return __p.__vector_as_array<byte>(8); }
			public FbHandleStatusEffect? StatusInstanceHandle { get { int o = __p.__offset(10); return o != 0 ? (FbHandleStatusEffect?)(new FbHandleStatusEffect()).__assign(o + __p.bb_pos, __p.bb) : null; } }

			public static Offset<FbWorldCommandRemoveStatusEffect> CreateFbWorldCommandRemoveStatusEffect(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle entityHandle = default(EntityHandle), int stackCount = 0, StringOffset statusDataIdOffset = default(StringOffset), FbHandleStatusEffectT statusInstanceHandle = null) {
				builder.StartTable(4);
				AddStatusInstanceHandle(builder, FbHandleStatusEffect.Pack(builder, statusInstanceHandle, context));
				AddStatusDataId(builder, statusDataIdOffset);
				AddStackCount(builder, stackCount);
				AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				return EndFbWorldCommandRemoveStatusEffect(builder);
			}

			public static void StartFbWorldCommandRemoveStatusEffect(FlatBufferBuilder builder) { builder.StartTable(4); }
			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddStackCount(FlatBufferBuilder builder, int stackCount) { builder.AddInt(1, stackCount, 0); }
			public static void AddStatusDataId(FlatBufferBuilder builder, StringOffset statusDataIdOffset) { builder.AddOffset(2, statusDataIdOffset.Value, 0); }
			public static void AddStatusInstanceHandle(FlatBufferBuilder builder, Offset<FbHandleStatusEffect> statusInstanceHandleOffset) { builder.AddStruct(3, statusInstanceHandleOffset.Value, 0); }
			public static Offset<FbWorldCommandRemoveStatusEffect> EndFbWorldCommandRemoveStatusEffect(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<FbWorldCommandRemoveStatusEffect>(o);
			}
			public WorldCommandRemoveStatusEffect UnPack() {
				var _o = new WorldCommandRemoveStatusEffect();
				return UnPackTo(_o);
			}
			public WorldCommandRemoveStatusEffect UnPackTo(WorldCommandRemoveStatusEffect _o) {
				_o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
				_o.stackCount = this.StackCount;
				_o.statusDataId = this.StatusDataId;
				_o.statusInstanceHandle = (Handle<StatusEffect>)(this.StatusInstanceHandle.HasValue ? this.StatusInstanceHandle.Value.UnPack() : null);
				return _o;
			}
			public static Offset<FbWorldCommandRemoveStatusEffect> Pack(FlatBufferBuilder builder, WorldCommandRemoveStatusEffect _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<FbWorldCommandRemoveStatusEffect>);
				var _statusDataId = _o.statusDataId == null ? default(StringOffset) : builder.CreateString(_o.statusDataId);
				return CreateFbWorldCommandRemoveStatusEffect(
					builder,
					context,
				 _o.entityHandle,
				 _o.stackCount,
				 _statusDataId,
				 (FbHandleStatusEffectT)_o.statusInstanceHandle);
			}
		}
	}
}
