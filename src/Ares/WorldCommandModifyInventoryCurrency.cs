/*
 * Carries a request to change one unit's balance of one currency, either by a signed delta or by
 * setting the value outright, and converts it to and from a FlatBuffers table. Pack writes the
 * object's four fields through CreateFbWorldCommandModifyInventoryCurrency. A reader struct
 * positioned by GetRootAs or __assign reads them back from the buffer, and UnPackTo copies them
 * into a command object. Resolve passes all four values, with the world objects it receives, to
 * InventoryDBHelper.ModifyInventoryCurrency.
 */
using System;

namespace LansaLix.Ares
{
	public class WorldCommandModifyInventoryCurrency : WorldCommand
	{
		public struct FbWorldCommandModifyInventoryCurrency : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;

			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandModifyInventoryCurrency GetRootAsFbWorldCommandModifyInventoryCurrency(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandModifyInventoryCurrency(_bb, new FbWorldCommandModifyInventoryCurrency()); }
			/// <summary>
			/// The 4 bytes at the buffer's Position hold the root table's offset relative to that
			/// Position, so adding Position gives the absolute start; for example, Position 0 with
			/// a stored 12 puts the table at byte 12.
			/// </summary>
			public static FbWorldCommandModifyInventoryCurrency GetRootAsFbWorldCommandModifyInventoryCurrency(FlatBuffers.ByteBuffer _bb, FbWorldCommandModifyInventoryCurrency obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public FbWorldCommandModifyInventoryCurrency __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// __offset takes a vtable slot, which is 4 + 2 × the field index used by the Add
			/// methods, so slots 4, 6, 8 and 10 match indices 0 to 3; a result of 0 means the field
			/// was never written, which gives null here and the default in the properties below.
			/// </summary>
			public EntityHandle.FbEntityHandle? OwnerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public byte CurrencyType { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
			public long ValueDelta { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
			public bool Absolute { get { int o = __p.__offset(10); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

			public static FlatBuffers.Offset<FbWorldCommandModifyInventoryCurrency> CreateFbWorldCommandModifyInventoryCurrency(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle ownerUnitHandle = default(EntityHandle),
				byte currencyType = 0,
				long valueDelta = 0,
				bool absolute = false)
			{
				// The 4 must cover the highest field index, 3. The long goes in first and the
				// byte-sized fields last, which keeps alignment padding small. A scalar equal to
				// its default (0 or false) is left out of the table, and the getter returns that
				// same default, so the value still reads back unchanged.
				builder.StartTable(4);
				AddValueDelta(builder, valueDelta);
				// The handle is a FlatBuffers struct, so it is written inline while the table is
				// open, not built beforehand like a string.
				AddOwnerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerUnitHandle, context));
				AddAbsolute(builder, absolute);
				AddCurrencyType(builder, currencyType);
				return EndFbWorldCommandModifyInventoryCurrency(builder);
			}

			public static void StartFbWorldCommandModifyInventoryCurrency(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(4); }
			public static void AddOwnerUnitHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> ownerUnitHandleOffset) { builder.AddStruct(0, ownerUnitHandleOffset.Value, 0); }
			public static void AddCurrencyType(FlatBuffers.FlatBufferBuilder builder, byte currencyType) { builder.AddByte(1, currencyType, 0); }
			public static void AddValueDelta(FlatBuffers.FlatBufferBuilder builder, long valueDelta) { builder.AddLong(2, valueDelta, 0); }
			public static void AddAbsolute(FlatBuffers.FlatBufferBuilder builder, bool absolute) { builder.AddBool(3, absolute, false); }
			public static FlatBuffers.Offset<FbWorldCommandModifyInventoryCurrency> EndFbWorldCommandModifyInventoryCurrency(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<FbWorldCommandModifyInventoryCurrency>(o);
			}
			public WorldCommandModifyInventoryCurrency UnPack()
			{
				var _o = new WorldCommandModifyInventoryCurrency();
				return this.UnPackTo(_o);
			}

			public WorldCommandModifyInventoryCurrency UnPackTo(WorldCommandModifyInventoryCurrency _o)
			{
				// A missing handle becomes a default-constructed EntityHandle, not the
				// EntityHandle.InvalidEntity the field starts with.
				_o.ownerUnitHandle = this.OwnerUnitHandle.HasValue ? this.OwnerUnitHandle.Value.UnPack() : new EntityHandle();
				// The cast does no range check, so any stored byte becomes a CurrencyType value.
				_o.currencyType = (CurrencyType)this.CurrencyType;
				_o.valueDelta = this.ValueDelta;
				_o.absolute = this.Absolute;
				return _o;
			}
			public static FlatBuffers.Offset<FbWorldCommandModifyInventoryCurrency> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandModifyInventoryCurrency _o, IFlatBufferContext context)
			{
				if (_o == null)
					return default(FlatBuffers.Offset<FbWorldCommandModifyInventoryCurrency>);
				return CreateFbWorldCommandModifyInventoryCurrency(builder, context,
						_o.ownerUnitHandle,
						(byte)_o.currencyType,
						_o.valueDelta,
						_o.absolute);
			}
		}

		CurrencyType currencyType;
		long valueDelta;
		bool absolute;

		/// <summary>
		/// Stays EntityHandle.InvalidEntity for a command built by the parameterless constructor
		/// until UnPackTo overwrites it.
		/// </summary>
		EntityHandle ownerUnitHandle = EntityHandle.InvalidEntity;

		/// <summary>
		/// UnPack uses this constructor, so deserialized commands skip the owner and NONE-currency
		/// asserts below.
		/// </summary>
		public WorldCommandModifyInventoryCurrency() { }

		// Relative
		public WorldCommandModifyInventoryCurrency(EntityHandle setOwnerUnitHandle, CurrencyType setCurrencyType, long setValueDelta)
		{
			Log.Assert(LogGroups.Gameplay, setOwnerUnitHandle.IsValid, "Expected setOwnerUnitHandle to be valid");
			Log.Assert(LogGroups.Gameplay, setCurrencyType != CurrencyType.NONE, "Expected setCurrencyType to be valid");

			this.ownerUnitHandle = setOwnerUnitHandle;
			this.currencyType = setCurrencyType;
			this.valueDelta = setValueDelta;
		}

		// Absolute
		public WorldCommandModifyInventoryCurrency(EntityHandle setOwnerUnitHandle, CurrencyType setCurrencyType, long setValueDelta, bool setAbsolute)
		{
			Log.Assert(LogGroups.Gameplay, setOwnerUnitHandle.IsValid, "Expected setOwnerUnitHandle to be valid");
			Log.Assert(LogGroups.Gameplay, setCurrencyType != CurrencyType.NONE, "Expected setCurrencyType to be valid");

			this.ownerUnitHandle = setOwnerUnitHandle;
			this.currencyType = setCurrencyType;
			this.valueDelta = setValueDelta;
			this.absolute = setAbsolute;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandModifyInventoryCurrency;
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
			// The absolute flag goes through unchanged, so InventoryDBHelper decides between
			// adding and setting; WorldCommandModifyStat makes that choice itself.
			InventoryDBHelper.ModifyInventoryCurrency(ownerUnitHandle, currencyType, valueDelta, absolute, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public override string ToString()
		{
			// Enum.GetName gives null for a value outside CurrencyType, which prints as nothing.
			// The label follows absolute: absolute 500 prints "Value: 500", and a relative -50
			// prints "ValueDelta:-50".
			return $"{nameof(WorldCommandModifyInventoryCurrency)}-OwnerUnitHandle:{ownerUnitHandle}-CurrencyType:{Enum.GetName(typeof(CurrencyType), currencyType)}-{(absolute ? "Value: " + valueDelta : "ValueDelta:" + valueDelta)}";
		}
	}
}
