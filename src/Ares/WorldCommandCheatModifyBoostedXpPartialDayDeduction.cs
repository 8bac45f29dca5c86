/*
 * Defines a cheat command, which clients may send, that changes a player unit's boosted XP partial
 * day deduction in the world's boosted XP store. Like the boosted XP command, it either adds a
 * non-negative delta or sets an absolute value. The result is only floored at zero; it has no
 * upper bound. The nested FlatBuffers struct writes the handle, amount and mode into a three-slot
 * table and reads them back into a command through UnPack. Resolve needs an existing entry for the
 * unit: without one it logs a warning and changes nothing, and it leaves the stored last award day
 * unchanged.
 */
namespace LansaLix.Ares
{
	using global::System;
	using global::FlatBuffers;
	
	public class WorldCommandCheatModifyBoostedXpPartialDayDeduction : WorldCommand
	{
		/// <summary>
		/// Either the delta to add or the new deduction, depending on absolute; it is only
		/// interpreted in Resolve.
		/// </summary>
		private int amount;
	
		/// <summary>
		/// When true, amount replaces the stored deduction; when false, amount is added, and a
		/// negative amount counts as zero.
		/// </summary>
		private bool absolute;
	
		/// <summary>
		/// Starts invalid, so a command made with the parameterless constructor has no target until
		/// UnPackTo sets one.
		/// </summary>
		private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
	
		public WorldCommandCheatModifyBoostedXpPartialDayDeduction()
		{
		}
	
		/// <summary>
		/// Asserts a valid handle and, in absolute mode only, a non-negative amount; a negative
		/// relative amount passes the assert but has no effect in Resolve.
		/// </summary>
		public WorldCommandCheatModifyBoostedXpPartialDayDeduction(EntityHandle setPlayerUnitHandle, int setAmount, bool setAbsolute)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
			Log.Assert(LogGroups.Gameplay, !setAbsolute || setAmount >= 0, "Expected boosted XP partial day deduction to be 0 or higher when setting absolute value");
			this.playerUnitHandle = setPlayerUnitHandle;
			this.amount = setAmount;
			this.absolute = setAbsolute;
		}
	
		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction;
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
		/// Reads the stored deduction through the combined day-and-deduction lookup, computes the
		/// new value from the mode and writes back only the deduction.
		/// </summary>
		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			BoostedXpDB boostedXpDB = worldState.GetBoostedXpDB();
			LansaLix.Ares.SharedSOs.BoostedXpBalanceData balanceData = assetLibrary.GetOrLoadGlobalGameData().GetBoostedXpBalanceData();
			int prevPartialDayDeduction;
			int prevDayOfYear;
			// The lookup acts as an existence check; the last award day comes back as well but is
			// neither used nor written.
			if (boostedXpDB.TryGetBoostedXpLastAwardDayAndPartialDayDeduction(playerUnitHandle, out prevDayOfYear, out prevPartialDayDeduction))
			{
				// Relative mode can only raise the deduction: -10 becomes 0, so the previous value
				// stays. Absolute mode passes amount through as given.
				int safeDelta = absolute ? amount : Math.Max(0, amount);
				// Example: previous 30 plus a relative 15 gives 45; absolute 7 gives 7 whatever
				// the previous value was.
				int newPartialDayDeduction = absolute ? safeDelta : prevPartialDayDeduction + safeDelta;
				// This is the only bound applied: an absolute -3 is stored as 0, and no maximum
				// caps large values.
				int newPartialDayDeductionNonNeg = Math.Max(0, newPartialDayDeduction);
				Log.Info(LogGroups.Gameplay, $"Setting player {playerUnitHandle} boosted XP partial day deduction to {newPartialDayDeductionNonNeg}. Previous value: {prevPartialDayDeduction}. Specified delta was: {amount}. Absolute: {absolute}");
				boostedXpDB.SetBoostedXpPartialDayDeduction(playerUnitHandle, newPartialDayDeductionNonNeg);
			}
			else
			{
				Log.Warning(LogGroups.Gameplay, $"Unable to get previous boosted XP partial day deduction info for player unit {playerUnitHandle}");
			}
		}
	
		public override string ToString()
		{
			return $"{(object) "WorldCommandCheatModifyBoostedXpPartialDayDeduction"}-PlayerUnitHandle:{this.playerUnitHandle}-Amount:{this.amount}-Absolute:{this.absolute}";
		}
	
		/// <summary>
		/// Reads the table in place, without copying: slot 0 holds the handle struct, slot 1 the
		/// amount and slot 2 the absolute flag.
		/// </summary>
		public struct FbWorldCommandCheatModifyBoostedXpPartialDayDeduction : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction GetRootAsFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(_bb, new WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction()); }
			public static WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction GetRootAsFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(ByteBuffer _bb, WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
		
			public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public int Amount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			/// <summary>
			/// An absent flag reads as false, so a buffer without it resolves in relative mode.
			/// </summary>
			public bool Absolute { get { int o = __p.__offset(8); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
		
			public static Offset<WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction> CreateFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(FlatBufferBuilder builder,
				IFlatBufferContext context,
				EntityHandle playerUnitHandle = default(EntityHandle),
				int amount = 0,
				bool absolute = false)
			{
				// Adds the amount first, then packs the handle struct inside the open table just
				// before AddStruct records it, because FlatBuffers stores structs in place.
				builder.StartTable(3);
				FbWorldCommandCheatModifyBoostedXpPartialDayDeduction.AddAmount(builder, amount);
				FbWorldCommandCheatModifyBoostedXpPartialDayDeduction.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
				FbWorldCommandCheatModifyBoostedXpPartialDayDeduction.AddAbsolute(builder, absolute);
				return FbWorldCommandCheatModifyBoostedXpPartialDayDeduction.EndFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(builder);
			}
		
			public static void StartFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
			/// <summary>
			/// An amount equal to the default 0 is not written unless the builder forces defaults,
			/// so it reads back as 0.
			/// </summary>
			public static void AddAmount(FlatBufferBuilder builder, int amount) { builder.AddInt(1, amount, 0); }
			public static void AddAbsolute(FlatBufferBuilder builder, bool absolute) { builder.AddBool(2, absolute, false); }
			public static Offset<WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction> EndFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction>(o);
			}
			public WorldCommandCheatModifyBoostedXpPartialDayDeduction UnPack() {
				var _o = new WorldCommandCheatModifyBoostedXpPartialDayDeduction();
				this.UnPackTo(_o);
				return _o;
			}
			public WorldCommandCheatModifyBoostedXpPartialDayDeduction UnPackTo(WorldCommandCheatModifyBoostedXpPartialDayDeduction _o) {
				// An absent handle becomes a default-constructed EntityHandle, not InvalidEntity.
				_o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
				_o.amount = this.Amount;
				_o.absolute = this.Absolute;
				return _o;
			}
			public static Offset<WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction> Pack(FlatBufferBuilder builder, WorldCommandCheatModifyBoostedXpPartialDayDeduction _o, IFlatBufferContext context) {
				// A null command writes nothing and yields the default offset.
				if (_o == null) return default(Offset<WorldCommandCheatModifyBoostedXpPartialDayDeduction.FbWorldCommandCheatModifyBoostedXpPartialDayDeduction>);
				return CreateFbWorldCommandCheatModifyBoostedXpPartialDayDeduction(
					builder,
					context,
					_o.playerUnitHandle,
					_o.amount,
					_o.absolute);
			}
		}
	}
}
