/*
 * Defines a cheat command, which clients may send, that changes a player unit's earned boosted XP
 * in the world's boosted XP store. It either adds a non-negative delta or sets an absolute value,
 * and the result is clamped between zero and the balance data's accrual maximum. The nested
 * FlatBuffers struct writes the handle, amount and mode into a table and reads them back into a
 * command through UnPack. If the store holds no entry for the handle, Resolve changes nothing and
 * only logs a warning.
 */
namespace LansaLix.Ares
{
	using global::System;
	using global::FlatBuffers;
	
	public class WorldCommandCheatModifyBoostedXp : WorldCommand
	{
		/// <summary>
		/// Either the delta to add or the target value, depending on absolute; it is only
		/// interpreted in Resolve.
		/// </summary>
		private int amount;
	
		/// <summary>
		/// When true, amount replaces the stored value; when false, amount is added, and a negative
		/// amount counts as zero.
		/// </summary>
		private bool absolute;
	
		/// <summary>
		/// Starts invalid so that a command made with the parameterless constructor points at no
		/// unit until UnPackTo fills it in.
		/// </summary>
		private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
	
		/// <summary>
		/// Leaves every field at its default; UnPack uses this and then fills the fields from the
		/// buffer.
		/// </summary>
		public WorldCommandCheatModifyBoostedXp()
		{
		}
	
		/// <summary>
		/// Asserts a valid handle and, in absolute mode only, a non-negative amount; a negative
		/// relative amount passes the assert but Resolve treats it as zero.
		/// </summary>
		public WorldCommandCheatModifyBoostedXp(EntityHandle setPlayerUnitHandle, int setAmount, bool setAbsolute)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
			Log.Assert(LogGroups.Gameplay, !setAbsolute || setAmount >= 0, "Expected boosted XP to be 0 or higher when setting absolute value");
			this.playerUnitHandle = setPlayerUnitHandle;
			this.amount = setAmount;
			this.absolute = setAbsolute;
		}
	
		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandCheatModifyBoostedXp;
		}
	
		public override bool CanBeSentFromClient()
		{
			return true;
		}
	
		public override bool IsCheatFromClient()
		{
			return true;
		}
	
		/// <summary>
		/// Reads the unit's current value, works out the new one from the mode and amount, clamps
		/// it and writes it back into the same store.
		/// </summary>
		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			BoostedXpDB boostedXpDB = worldState.GetBoostedXpDB();
			LansaLix.Ares.SharedSOs.BoostedXpBalanceData balanceData = assetLibrary.GetOrLoadGlobalGameData().GetBoostedXpBalanceData();
			int prevBoostedXp;
			// The value is only updated when the store already has one for this unit; Resolve
			// never creates an entry.
			if (boostedXpDB.TryGetBoostedXpEarned(playerUnitHandle, out prevBoostedXp))
			{
				// Relative mode can never lower the value: an amount of -20 becomes 0, so the
				// previous value is kept (still clamped below). Absolute mode passes amount
				// through as given.
				int safeDelta = absolute ? amount : Math.Max(0, amount);
				// With AccrualMax 100: previous 80 plus 50 gives 130, clamped to 100; absolute 120
				// gives 100; absolute -5 gives 0.
				int newBoostedXp = Math.Clamp(absolute ? safeDelta : prevBoostedXp + safeDelta, 0, balanceData.AccrualMax);
				Log.Info(LogGroups.Gameplay, $"Setting player {playerUnitHandle} boosted XP to {newBoostedXp}. Previous value: {prevBoostedXp}. Specified delta was: {amount}. Absolute: {absolute}");
				boostedXpDB.SetBoostedXpEarned(playerUnitHandle, newBoostedXp);
			}
			else
			{
				Log.Warning(LogGroups.Gameplay, $"Unable to get previous boosted XP info for player unit {playerUnitHandle}");
			}
		}
	
		public override string ToString()
		{
			return $"{(object) "WorldCommandCheatModifyBoostedXp"}-PlayerUnitHandle:{this.playerUnitHandle}-Amount:{this.amount}-Absolute:{this.absolute}";
		}
	
		/// <summary>
		/// Reads the table in place without copying it, and holds only the buffer and the table
		/// position. Slot 0 holds the handle struct, slot 1 the amount and slot 2 the absolute
		/// flag.
		/// </summary>
		public struct FbWorldCommandCheatModifyBoostedXp : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp GetRootAsFbWorldCommandCheatModifyBoostedXp(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatModifyBoostedXp(_bb, new WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp()); }
			/// <summary>
			/// Reads the root offset stored at the buffer's current position and adds that position
			/// to get the table start.
			/// </summary>
			public static WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp GetRootAsFbWorldCommandCheatModifyBoostedXp(ByteBuffer _bb, WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
		
			/// <summary>
			/// Vtable offsets 4, 6 and 8 correspond to slots 0, 1 and 2; an absent field reads as
			/// null, 0 or false.
			/// </summary>
			public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public int Amount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public bool Absolute { get { int o = __p.__offset(8); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
		
			public static Offset<WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp> CreateFbWorldCommandCheatModifyBoostedXp(FlatBufferBuilder builder,
				IFlatBufferContext context,
				EntityHandle playerUnitHandle = default(EntityHandle),
				int amount = 0,
				bool absolute = false)
			{
				// Adds the amount first, then packs the handle struct inside the open table just
				// before AddStruct records it, because FlatBuffers stores structs in place rather
				// than by reference.
				builder.StartTable(3);
				FbWorldCommandCheatModifyBoostedXp.AddAmount(builder, amount);
				FbWorldCommandCheatModifyBoostedXp.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
				FbWorldCommandCheatModifyBoostedXp.AddAbsolute(builder, absolute);
				return FbWorldCommandCheatModifyBoostedXp.EndFbWorldCommandCheatModifyBoostedXp(builder);
			}
		
			public static void StartFbWorldCommandCheatModifyBoostedXp(FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
			/// <summary>
			/// An amount equal to the default 0 is not written unless the builder forces defaults,
			/// so it reads back as 0 through the absent-field path.
			/// </summary>
			public static void AddAmount(FlatBufferBuilder builder, int amount) { builder.AddInt(1, amount, 0); }
			public static void AddAbsolute(FlatBufferBuilder builder, bool absolute) { builder.AddBool(2, absolute, false); }
			public static Offset<WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp> EndFbWorldCommandCheatModifyBoostedXp(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp>(o);
			}
			public WorldCommandCheatModifyBoostedXp UnPack() {
				var _o = new WorldCommandCheatModifyBoostedXp();
				this.UnPackTo(_o);
				return _o;
			}
			public WorldCommandCheatModifyBoostedXp UnPackTo(WorldCommandCheatModifyBoostedXp _o) {
				// An absent handle becomes a default-constructed EntityHandle, not InvalidEntity.
				_o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
				_o.amount = this.Amount;
				_o.absolute = this.Absolute;
				return _o;
			}
			public static Offset<WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp> Pack(FlatBufferBuilder builder, WorldCommandCheatModifyBoostedXp _o, IFlatBufferContext context) {
				// A null command writes nothing and yields the default offset.
				if (_o == null) return default(Offset<WorldCommandCheatModifyBoostedXp.FbWorldCommandCheatModifyBoostedXp>);
				return CreateFbWorldCommandCheatModifyBoostedXp(
					builder,
					context,
					_o.playerUnitHandle,
					_o.amount,
					_o.absolute);
			}
		}
	}
}
