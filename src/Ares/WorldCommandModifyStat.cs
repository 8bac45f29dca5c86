/*
 * Carries a request to change one stat, named by a GUID string, on one entity, either by an int
 * delta or by setting an absolute value, tagged with a GameplayChangeContext. It converts this
 * request to and from a FlatBuffers table. Pack creates the GUID string first and then fills the
 * five-field table, and UnPackTo reads each field back, with absent fields becoming null, 0 or
 * false. Resolve picks StatHelper.ModifyStatAbsolute or StatHelper.ModifyStatDelta by the absolute
 * flag and passes the rest of the command's state to it.
 */
using System;

namespace LansaLix.Ares
{
	public class WorldCommandModifyStat : WorldCommand
	{
		public struct FbWorldCommandModifyStat : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;

			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandModifyStat GetRootAsFbWorldCommandModifyStat(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandModifyStat(_bb, new FbWorldCommandModifyStat()); }
			public static FbWorldCommandModifyStat GetRootAsFbWorldCommandModifyStat(FlatBuffers.ByteBuffer _bb, FbWorldCommandModifyStat obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public FbWorldCommandModifyStat __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			/// <summary>
			/// The string is decoded from the buffer on each access, and the property returns null,
			/// not an empty string, when the field was not written.
			/// </summary>
			public string StatDataGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			/// <summary>
			/// Both this and the next method expose the raw UTF-8 bytes of the same field (slot 6)
			/// without decoding them.
			/// </summary>
			public ArraySegment<byte>? GetStatDataGuidBytes() { return __p.__vector_as_arraysegment(6); }
			public byte[] GetStatDataGuidArray() { return __p.__vector_as_array<byte>(6); }
			public int ValueDelta { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public bool Absolute { get { int o = __p.__offset(10); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
			/// <summary>
			/// Slot 12 is field index 4, the highest one, which is why StartTable is given 5.
			/// </summary>
			public uint ChangeContext { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }

			public static FlatBuffers.Offset<FbWorldCommandModifyStat> CreateFbWorldCommandModifyStat(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle entityHandle = default(EntityHandle),
				FlatBuffers.StringOffset statDataGuidOffset = default(FlatBuffers.StringOffset),
				int valueDelta = 0,
				bool absolute = false,
				uint changeContext = 0)
			{
				// The GUID string must already be in the buffer, because FlatBuffers allows no
				// string creation between StartTable and EndTable, so Pack creates it before
				// calling this method. The handle is a struct and is written inline during the
				// build. Widest scalars go first and the bool last, which limits padding.
				builder.StartTable(5);
				AddChangeContext(builder, changeContext);
				AddValueDelta(builder, valueDelta);
				AddStatDataGuid(builder, statDataGuidOffset);
				// The full namespace path is needed here: in this expression the simple name
				// EntityHandle would bind to this struct's EntityHandle property instead of the
				// type.
				AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				AddAbsolute(builder, absolute);
				return EndFbWorldCommandModifyStat(builder);
			}

			public static void StartFbWorldCommandModifyStat(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(5); }
			public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddStatDataGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset statDataGuidOffset) { builder.AddOffset(1, statDataGuidOffset.Value, 0); }
			public static void AddValueDelta(FlatBuffers.FlatBufferBuilder builder, int valueDelta) { builder.AddInt(2, valueDelta, 0); }
			public static void AddAbsolute(FlatBuffers.FlatBufferBuilder builder, bool absolute) { builder.AddBool(3, absolute, false); }
			public static void AddChangeContext(FlatBuffers.FlatBufferBuilder builder, uint changeContext) { builder.AddUint(4, changeContext, 0); }
			public static FlatBuffers.Offset<FbWorldCommandModifyStat> EndFbWorldCommandModifyStat(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<FbWorldCommandModifyStat>(o);
			}
			public WorldCommandModifyStat UnPack()
			{
				var _o = new WorldCommandModifyStat();
				return this.UnPackTo(_o);
			}

			public WorldCommandModifyStat UnPackTo(WorldCommandModifyStat _o)
			{
				// An absent handle becomes a default EntityHandle.
				_o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
				// An absent GUID assigns null, which replaces the field's "" initializer.
				_o.statDataGuid = this.StatDataGuid;
				_o.valueDelta = this.ValueDelta;
				_o.absolute = this.Absolute;
				// The uint is cast to GameplayChangeContext with no check that it names a defined
				// member.
				_o.changeContext = (GameplayChangeContext)this.ChangeContext;
				return _o;
			}

			public static FlatBuffers.Offset<FbWorldCommandModifyStat> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandModifyStat _o, IFlatBufferContext context)
			{
				if (_o == null)
					return default(FlatBuffers.Offset<FbWorldCommandModifyStat>);
				// A null GUID is never written and reads back as null, while "" is written as an
				// empty string and reads back as "".
				var _statDataGuid = _o.statDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.statDataGuid);
				return CreateFbWorldCommandModifyStat(builder, context,
						_o.entityHandle,
						_statDataGuid,
						_o.valueDelta,
						_o.absolute,
						(uint)_o.changeContext);
			}
		}

		int valueDelta;
		bool absolute;
		GameplayChangeContext changeContext;

		EntityHandle entityHandle = EntityHandle.InvalidEntity;
		string statDataGuid = "";

		/// <summary>
		/// UnPack uses this constructor, so deserialized commands skip the handle and GUID asserts.
		/// </summary>
		public WorldCommandModifyStat() { }

		// Relative
		public WorldCommandModifyStat(EntityHandle setEntHandle, string setStatDataGuid, int setValueDelta, GameplayChangeContext context)
		{
			Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setStatDataGuid), "Expected setStatDataGuid to be valid");

			this.entityHandle = setEntHandle;
			this.statDataGuid = setStatDataGuid;
			this.valueDelta = setValueDelta;
			this.changeContext = context;
		}

		// Absolute
		public WorldCommandModifyStat(EntityHandle setEntHandle, string setStatDataGuid, int setValueDelta, bool setAbsolute, GameplayChangeContext context = GameplayChangeContext.NONE)
		{
			Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setStatDataGuid), "Expected setStatDataGuid to be valid");

			this.entityHandle = setEntHandle;
			this.statDataGuid = setStatDataGuid;
			this.valueDelta = setValueDelta;
			// With setAbsolute false this constructor matches the relative one, except that
			// context may be omitted and then defaults to GameplayChangeContext.NONE.
			this.absolute = setAbsolute;
			this.changeContext = context;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandModifyStat;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		public override bool IsCheatFromClient()
		{
			return true;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// The branch between setting and adding is made here, and both helpers receive the
			// same arguments, including the trailing false.
			if (absolute)
			{
				StatHelper.ModifyStatAbsolute(entityHandle, statDataGuid, valueDelta, changeContext, worldEngine, worldState, assetLibrary, worldStateChanges, false);
			}
			else
			{
				StatHelper.ModifyStatDelta(entityHandle, statDataGuid, valueDelta, changeContext, worldEngine, worldState, assetLibrary, worldStateChanges, false);
			}
		}

		public override string ToString()
		{
			// changeContext is not part of this text. The label switches on absolute just as in
			// the currency command: for example, relative 3 prints "ValueDelta:3".
			return $"{nameof(WorldCommandModifyStat)}-EntityHandle:{entityHandle}-StatDataGuid:{statDataGuid}-{(absolute ? "Value: " + valueDelta : "ValueDelta:" + valueDelta)}";
		}
	}
}
