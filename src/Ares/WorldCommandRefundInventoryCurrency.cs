/*
 * Carries a refund of one currency to one owner unit and serializes it as a three-field
 * FlatBuffers table. Pack writes it through CreateFbWorldCommandRefundInventoryCurrency, and
 * UnPackTo reads it back into a command object. Resolve only adds a WorldStateChangeGrantRefund
 * built from the owner and amount to worldStateChanges. It does not touch worldState directly.
 * CanBeSentFromClient returns false for this command.
 */
namespace LansaLix.Ares
{
	public class WorldCommandRefundInventoryCurrency : WorldCommand
	{
		public struct FbWorldCommandRefundInventoryCurrency : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;

			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandRefundInventoryCurrency GetRootAsFbWorldCommandRefundInventoryCurrency(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandRefundInventoryCurrency(_bb, new FbWorldCommandRefundInventoryCurrency()); }
			public static FbWorldCommandRefundInventoryCurrency GetRootAsFbWorldCommandRefundInventoryCurrency(FlatBuffers.ByteBuffer _bb, FbWorldCommandRefundInventoryCurrency obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public FbWorldCommandRefundInventoryCurrency __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Slot 4 is field index 0, matching AddOwnerUnitHandle. A result of 0 means the handle
			/// was not written, and the property returns null.
			/// </summary>
			public EntityHandle.FbEntityHandle? OwnerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public byte CurrencyType { get { int o = __p.__offset(6); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
			/// <summary>
			/// Slot 8 is field index 2. The table has no absolute field, so this command can only
			/// carry an amount, never a value to set.
			/// </summary>
			public long ValueDelta { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

			public static FlatBuffers.Offset<FbWorldCommandRefundInventoryCurrency> CreateFbWorldCommandRefundInventoryCurrency(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle ownerUnitHandle = default(EntityHandle),
				byte currencyType = 0,
				long valueDelta = 0)
			{
				// The 3 matches the highest field index, 2. The long is added first and the byte
				// last, which limits alignment padding. The handle struct is written inline while
				// the table is open.
				builder.StartTable(3);
				AddValueDelta(builder, valueDelta);
				AddOwnerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerUnitHandle, context));
				AddCurrencyType(builder, currencyType);
				return EndFbWorldCommandRefundInventoryCurrency(builder);
			}

			public static void StartFbWorldCommandRefundInventoryCurrency(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddOwnerUnitHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> ownerUnitHandleOffset) { builder.AddStruct(0, ownerUnitHandleOffset.Value, 0); }
			/// <summary>
			/// A currency byte of 0 equals the default, so it is left out of the table and reads
			/// back as 0.
			/// </summary>
			public static void AddCurrencyType(FlatBuffers.FlatBufferBuilder builder, byte currencyType) { builder.AddByte(1, currencyType, 0); }
			public static void AddValueDelta(FlatBuffers.FlatBufferBuilder builder, long valueDelta) { builder.AddLong(2, valueDelta, 0); }
			public static FlatBuffers.Offset<FbWorldCommandRefundInventoryCurrency> EndFbWorldCommandRefundInventoryCurrency(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<FbWorldCommandRefundInventoryCurrency>(o);
			}
			public WorldCommandRefundInventoryCurrency UnPack()
			{
				var _o = new WorldCommandRefundInventoryCurrency();
				return this.UnPackTo(_o);
			}

			public WorldCommandRefundInventoryCurrency UnPackTo(WorldCommandRefundInventoryCurrency _o)
			{
				// A missing handle becomes a default-constructed EntityHandle, not the
				// EntityHandle.InvalidEntity the field is initialized to.
				_o.ownerUnitHandle = this.OwnerUnitHandle.HasValue ? this.OwnerUnitHandle.Value.UnPack() : new EntityHandle();
				// The byte is cast straight to CurrencyType without a range check.
				_o.currencyType = (CurrencyType)this.CurrencyType;
				_o.valueDelta = this.ValueDelta;
				return _o;
			}
			public static FlatBuffers.Offset<FbWorldCommandRefundInventoryCurrency> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandRefundInventoryCurrency _o, IFlatBufferContext context)
			{
				// A null command yields the default offset, and nothing is written to the builder.
				if (_o == null)
					return default(FlatBuffers.Offset<FbWorldCommandRefundInventoryCurrency>);
				return CreateFbWorldCommandRefundInventoryCurrency(builder, context,
						_o.ownerUnitHandle,
						(byte)_o.currencyType,
						_o.valueDelta);
			}
		}


		CurrencyType currencyType;
		long valueDelta;

		EntityHandle ownerUnitHandle = EntityHandle.InvalidEntity;

		/// <summary>
		/// UnPack creates commands through this constructor, so deserialized refunds bypass all
		/// three asserts below.
		/// </summary>
		public WorldCommandRefundInventoryCurrency() { }

		public WorldCommandRefundInventoryCurrency(EntityHandle setOwnerUnitHandle, CurrencyType setCurrencyType, long setValueDelta)
		{
			Log.Assert(LogGroups.Gameplay, setOwnerUnitHandle.IsValid, "Expected setOwnerUnitHandle to be valid");
			Log.Assert(LogGroups.Gameplay, setCurrencyType != CurrencyType.NONE, "Expected setCurrencyType to be valid");
			// The assert checks only this constructor's amount. A value of 0 or less triggers it
			// here, but the same value arriving through UnPackTo is not checked.
			Log.Assert(LogGroups.Gameplay, setValueDelta > 0, "Expected setValueDelta > 0");

			this.ownerUnitHandle = setOwnerUnitHandle;
			this.currencyType = setCurrencyType;
			this.valueDelta = setValueDelta;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandRefundInventoryCurrency;
		}

		/// <summary>
		/// Returns false, while both Modify commands return true. This class does not override
		/// IsCheatFromClient, so WorldCommand's own version applies.
		/// </summary>
		public override bool CanBeSentFromClient()
		{
			return false;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// The refund is recorded as a world state change rather than applied through an
			// inventory helper. The owner and amount go into it, and false is passed to Add as
			// given.
			worldStateChanges.Add(new WorldStateChangeGrantRefund(ownerUnitHandle, valueDelta), false);
		}

		public override string ToString()
		{
			// System.Enum is fully qualified because this file has no using System. GetName
			// returns null for an undefined currency value, which prints as nothing.
			return $"{nameof(WorldCommandRefundInventoryCurrency)}-OwnerUnitHandle:{ownerUnitHandle}-CurrencyType:{System.Enum.GetName(typeof(CurrencyType), currencyType)}-ValueDelta:{valueDelta}";
		}
	}
}
