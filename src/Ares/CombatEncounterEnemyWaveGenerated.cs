/*
 * Keeps a spawn threshold and an ordered list of spawn commands. It moves them between the live
 * object, a verification hash, and a FlatBuffers table read through the nested Fb struct. Pack
 * writes each command first, gathers their offsets into a vector, and only then opens the wave
 * table, because the builder cannot nest table construction. UnPackTo reads the fields back and
 * rebuilds the list in index order, so a round trip keeps both the threshold and the command order
 * that the hash depends on.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
	/// <summary>
	/// One enemy wave of a generated combat encounter: the spawn commands of its enemies, and the
	/// value of dead enemies at which it is sent in. World generation makes it, the combat zone
	/// keeps it, and the combat engine resolves its commands when the wave is due.
	/// </summary>
	public class CombatEncounterEnemyWaveGenerated : IVerifyHash, ICopyTo<CombatEncounterEnemyWaveGenerated>
	{
		/// <summary>
		/// Zero is both the field default and the FlatBuffers default, so a wave with threshold 0
		/// is written without the field and still reads back as 0.
		/// </summary>
		int enemyValueToSpawnWave;
		/// <summary>
		/// Never null on a wave built by either constructor; UnPackTo points the field at a new
		/// list instead of clearing this one.
		/// </summary>
		List<WorldCommandSpawnUnit> enemies = new List<WorldCommandSpawnUnit>();

		public CombatEncounterEnemyWaveGenerated()
		{
		}

		/// <summary>
		/// The commands are copied, so later changes to the caller's list or commands don't reach
		/// the wave.
		/// </summary>
		public CombatEncounterEnemyWaveGenerated(int setEnemyValueToSpawnWave, IReadOnlyList<WorldCommandSpawnUnit> setEnemies)
		{
			enemyValueToSpawnWave = setEnemyValueToSpawnWave;
			setEnemies.CopyTo(enemies);
		}

		public int GetEnemyValueToSpawnWave()
		{
			return enemyValueToSpawnWave;
		}

		public IReadOnlyList<WorldCommandSpawnUnit> GetEnemies()
		{
			return enemies;
		}

		public CombatEncounterEnemyWaveGenerated CopyTo(CombatEncounterEnemyWaveGenerated copyTo)
		{
			copyTo.enemyValueToSpawnWave = enemyValueToSpawnWave;
			// Fills the target's own list, so the two waves don't share a list after the copy.
			enemies.CopyTo(copyTo.enemies);
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash)
		{
			// The threshold goes in before the list, and the commands go in by index, so
			// reordering either one changes the hash; every peer must hash in the same order.
			hash.Advance(enemyValueToSpawnWave);
			hash.AdvanceList(enemies);
			return hash.hash;
		}

		public struct FbCombatEncounterEnemyWaveGenerated : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbCombatEncounterEnemyWaveGenerated GetRootAsFbCombatEncounterEnemyWaveGenerated(ByteBuffer _bb) { return GetRootAsFbCombatEncounterEnemyWaveGenerated(_bb, new FbCombatEncounterEnemyWaveGenerated()); }
			/// <summary>
			/// The first int at the buffer position is the root table's offset from that position;
			/// for example, Position 8 with a stored value of 16 puts the table at 24.
			/// </summary>
			public static FbCombatEncounterEnemyWaveGenerated GetRootAsFbCombatEncounterEnemyWaveGenerated(ByteBuffer _bb, FbCombatEncounterEnemyWaveGenerated obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbCombatEncounterEnemyWaveGenerated __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public int EnemyValueToSpawnWave { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			/// <summary>
			/// Slot j sits at the vector start plus j*4 and holds a relative offset, which
			/// __indirect follows to the command's table; j must stay below EnemiesLength.
			/// </summary>
			public WorldCommandSpawnUnit.FbWorldCommandSpawnUnit? Enemies(int j) { int o = __p.__offset(6); return o != 0 ? (WorldCommandSpawnUnit.FbWorldCommandSpawnUnit?)(new WorldCommandSpawnUnit.FbWorldCommandSpawnUnit()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int EnemiesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

			public static Offset<FbCombatEncounterEnemyWaveGenerated> CreateFbCombatEncounterEnemyWaveGenerated(FlatBufferBuilder builder, IFlatBufferContext context,
				int enemyValueToSpawnWave = 0,
				VectorOffset enemiesOffset = default(VectorOffset))
			{
				// Two vtable slots; the slot numbers passed to the Add calls, not the order of the
				// calls, decide where each field is read back.
				builder.StartTable(2);
				AddEnemies(builder, enemiesOffset);
				AddEnemyValueToSpawnWave(builder, enemyValueToSpawnWave);
				return EndFbCombatEncounterEnemyWaveGenerated(builder);
			}

			public static void StartFbCombatEncounterEnemyWaveGenerated(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddEnemyValueToSpawnWave(FlatBufferBuilder builder, int enemyValueToSpawnWave) { builder.AddInt(0, enemyValueToSpawnWave, 0); }
			/// <summary>
			/// A default VectorOffset has value 0, which matches the default, so no field is
			/// written; EnemiesLength then reads 0 and the wave unpacks to an empty list.
			/// </summary>
			public static void AddEnemies(FlatBufferBuilder builder, VectorOffset enemiesOffset) { builder.AddOffset(1, enemiesOffset.Value, 0); }
			/// <summary>
			/// Offsets are pushed last to first because the builder writes backwards, so the
			/// commands read back in list order.
			/// </summary>
			public static VectorOffset CreateEnemiesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<WorldCommandSpawnUnit.FbWorldCommandSpawnUnit>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			/// <summary>
			/// Callers who use this instead of CreateEnemiesVector must add numElems offsets last
			/// to first and call EndVector before starting the table.
			/// </summary>
			public static void StartEnemiesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<FbCombatEncounterEnemyWaveGenerated> EndFbCombatEncounterEnemyWaveGenerated(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbCombatEncounterEnemyWaveGenerated>(o);
			}

			public CombatEncounterEnemyWaveGenerated UnPack()
			{
				var _o = new CombatEncounterEnemyWaveGenerated();
				return UnPackTo(_o);
			}
			public CombatEncounterEnemyWaveGenerated UnPackTo(CombatEncounterEnemyWaveGenerated _o)
			{
				_o.enemyValueToSpawnWave = this.EnemyValueToSpawnWave;
				// Lists already handed out by GetEnemies keep their old contents, since the field
				// now points at a fresh list.
				_o.enemies = new List<WorldCommandSpawnUnit>();
				for (var _j = 0; _j < this.EnemiesLength; ++_j) { _o.enemies.Add(this.Enemies(_j).HasValue ? this.Enemies(_j).Value.UnPack() : null); }
				return _o;
			}
			public static Offset<FbCombatEncounterEnemyWaveGenerated> Pack(FlatBufferBuilder builder, CombatEncounterEnemyWaveGenerated _o, IFlatBufferContext context)
			{
				// A null wave gives offset 0, which a parent's AddOffset treats as an absent
				// field.
				if (_o == null) return default(Offset<FbCombatEncounterEnemyWaveGenerated>);
				var _enemies = default(VectorOffset);
				if (_o.enemies != null)
				{
					var __enemies = new Offset<WorldCommandSpawnUnit.FbWorldCommandSpawnUnit>[_o.enemies.Count];
					// Each command's table is finished here, before CreateEnemiesVector opens the
					// vector, because the builder allows only one open object at a time.
					for (var _j = 0; _j < __enemies.Length; ++_j) { __enemies[_j] = WorldCommandSpawnUnit.FbWorldCommandSpawnUnit.Pack(builder, _o.enemies[_j], context); }
					_enemies = CreateEnemiesVector(builder, context, __enemies);
				}
				return CreateFbCombatEncounterEnemyWaveGenerated(builder, context,
					_o.enemyValueToSpawnWave,
					_enemies);
			}
		}
	}
}
