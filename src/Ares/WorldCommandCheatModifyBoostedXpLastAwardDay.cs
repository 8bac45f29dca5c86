/*
 * Defines a cheat command, which clients may send, that overwrites the day of the year on which a
 * player unit last received a boosted XP award in the world's boosted XP store. The day is
 * asserted in the constructor and clamped to 0..365 again in Resolve, so a value read from a
 * buffer that was never range-checked still lands in range. The nested FlatBuffers struct writes
 * the handle and day into a two-slot table and reads them back into a command through UnPack.
 * Resolve changes nothing and logs a warning when the store has no entry for the unit, and it
 * never touches the partial day deduction.
 */
namespace LansaLix.Ares
{
	using global::System;
	using global::FlatBuffers;
	
	public class WorldCommandCheatModifyBoostedXpLastAwardDay : WorldCommand
	{
		/// <summary>
		/// Starts invalid, so a command made with the parameterless constructor has no target until
		/// UnPackTo sets one.
		/// </summary>
		private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
	
		/// <summary>
		/// -1 marks an unset day; Resolve clamps it to 0. When the buffer lacks the field it reads
		/// as 0, not -1.
		/// </summary>
		private int dayOfYear = -1;
	
		public WorldCommandCheatModifyBoostedXpLastAwardDay()
		{
		}
	
		/// <summary>
		/// Asserts a valid handle and a zero-based day from 0 to 365, which is 366 possible values.
		/// </summary>
		public WorldCommandCheatModifyBoostedXpLastAwardDay(EntityHandle setPlayerUnitHandle, int setDayOfYear)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
			Log.Assert(LogGroups.Gameplay, setDayOfYear >= 0 && setDayOfYear < 366, "Expected setDayOfYear to be valid");
			this.playerUnitHandle = setPlayerUnitHandle;
			this.dayOfYear = setDayOfYear;
		}
	
		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandCheatModifyBoostedXpLastAwardDay;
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
		/// The last-award-day and partial-deduction lookup doubles as an existence check, and only
		/// the day is then written.
		/// </summary>
		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			BoostedXpDB boostedXpDB = worldState.GetBoostedXpDB();
			int prevDayOfYear;
			int prevPartialDayDeduction;
			// Both the day and the partial day deduction come back, but only the day is replaced;
			// the previous day is used for the log only, and the deduction stays as it is.
			if (boostedXpDB.TryGetBoostedXpLastAwardDayAndPartialDayDeduction(playerUnitHandle, out prevDayOfYear, out prevPartialDayDeduction))
			{
				// Clamping catches values that skipped the constructor's assert, such as the
				// default -1 or an unpacked value: -1 becomes 0 and 400 becomes 365.
				int safeDayOfYear = Math.Clamp(dayOfYear, 0, 365);
				Log.Info(LogGroups.Gameplay, $"Setting player {playerUnitHandle} boosted XP last award day of year to {safeDayOfYear}. Previous value: {prevDayOfYear}");
				boostedXpDB.SetBoostedXpLastAwardDayOfYear(playerUnitHandle, safeDayOfYear);
			}
			else
			{
				Log.Warning(LogGroups.Gameplay, $"Unable to get previous boosted XP last award day of year info for player unit {playerUnitHandle}");
			}
		}
	
		public override string ToString()
		{
			return $"{(object) "WorldCommandCheatModifyBoostedXp"}-PlayerUnitHandle:{this.playerUnitHandle}-DayOfYear:{this.dayOfYear}";
		}
	
		/// <summary>
		/// Reads the table in place, without copying: slot 0 holds the handle struct and slot 1 the
		/// day of the year.
		/// </summary>
		public struct FbWorldCommandCheatModifyBoostedXpLastAwardDay : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay GetRootAsFbWorldCommandCheatModifyBoostedXpLastAwardDay(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatModifyBoostedXpLastAwardDay(_bb, new WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay()); }
			public static WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay GetRootAsFbWorldCommandCheatModifyBoostedXpLastAwardDay(ByteBuffer _bb, WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
		
			public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			/// <summary>
			/// An absent field reads as 0, which is the value a day of 0 also gets, since it is not
			/// written by default.
			/// </summary>
			public int DayOfYear { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
		
			public static Offset<WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay> CreateFbWorldCommandCheatModifyBoostedXpLastAwardDay(FlatBufferBuilder builder,
				IFlatBufferContext context,
				EntityHandle playerUnitHandle = default(EntityHandle),
				int dayOfYear = 0)
			{
				// Adds the day first, then packs the handle struct inside the open table just
				// before AddStruct records it, because FlatBuffers stores structs in place.
				builder.StartTable(2);
				FbWorldCommandCheatModifyBoostedXpLastAwardDay.AddDayOfYear(builder, dayOfYear);
				FbWorldCommandCheatModifyBoostedXpLastAwardDay.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
				return FbWorldCommandCheatModifyBoostedXpLastAwardDay.EndFbWorldCommandCheatModifyBoostedXpLastAwardDay(builder);
			}
		
			public static void StartFbWorldCommandCheatModifyBoostedXpLastAwardDay(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
			/// <summary>
			/// A day of 0 equals the default and is not written unless the builder forces defaults.
			/// </summary>
			public static void AddDayOfYear(FlatBufferBuilder builder, int dayOfYear) { builder.AddInt(1, dayOfYear, 0); }
			public static Offset<WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay> EndFbWorldCommandCheatModifyBoostedXpLastAwardDay(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay>(o);
			}
			public WorldCommandCheatModifyBoostedXpLastAwardDay UnPack() {
				var _o = new WorldCommandCheatModifyBoostedXpLastAwardDay();
				this.UnPackTo(_o);
				return _o;
			}
			public WorldCommandCheatModifyBoostedXpLastAwardDay UnPackTo(WorldCommandCheatModifyBoostedXpLastAwardDay _o) {
				// An absent handle becomes a default-constructed EntityHandle, not InvalidEntity.
				_o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
				_o.dayOfYear = this.DayOfYear;
				return _o;
			}
			public static Offset<WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay> Pack(FlatBufferBuilder builder, WorldCommandCheatModifyBoostedXpLastAwardDay _o, IFlatBufferContext context) {
				// A null command writes nothing and yields the default offset.
				if (_o == null) return default(Offset<WorldCommandCheatModifyBoostedXpLastAwardDay.FbWorldCommandCheatModifyBoostedXpLastAwardDay>);
				return CreateFbWorldCommandCheatModifyBoostedXpLastAwardDay(
					builder,
					context,
					_o.playerUnitHandle,
					_o.dayOfYear);
			}
		}
	}
}
