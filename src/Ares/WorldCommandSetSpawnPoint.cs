/*
 * Defines a world command that records a spawn position and rotation in the world generation
 * database, plus the FlatBuffers table that carries it. The two fixed-point values are set by the
 * constructor or by UnPackTo. Resolve writes them, position first, then rotation.
 * CanBeSentFromClient returns false, so a client may not submit it.
 */
using FixedPointy;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public class WorldCommandSetSpawnPoint : WorldCommand
	{
        //# Variables #//
        FixVec2 spawnPosition;
		/// <summary>
		/// Rotation is kept alongside the fixed-point position, and Resolve applies both together.
		/// </summary>
		Fix spawnRotation;

        //# Constructors #//
        public WorldCommandSetSpawnPoint() 
		{
			
		}

        public WorldCommandSetSpawnPoint(FixVec2 setSpawnPosition, Fix setSpawnRotation)
        {
			spawnPosition = setSpawnPosition;
			spawnRotation = setSpawnRotation;
        }

        //# Serialization #//
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSetSpawnPoint;
        }

        /// <summary>
        /// False means a client may not submit this command.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(
			WorldEngine worldEngine,
			WorldState worldState,
			AssetLibrary assetLibrary,
			WorldStateChanges worldStateChanges)
        {
			// Each call fetches the world generation DB again. Both setters receive the stored
			// values unchanged, with no range check in this method.
			worldState.GetWorldGenerationDB().SetSpawnPosition(spawnPosition);
			worldState.GetWorldGenerationDB().SetSpawnRotation(spawnRotation);
       }

		public struct FbWorldCommandSetSpawnPoint : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }

			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbWorldCommandSetSpawnPoint GetRootAsFbWorldCommandSetSpawnPoint(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetSpawnPoint(_bb, new FbWorldCommandSetSpawnPoint()); }
			public static FbWorldCommandSetSpawnPoint GetRootAsFbWorldCommandSetSpawnPoint(ByteBuffer _bb, FbWorldCommandSetSpawnPoint obj) { return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbWorldCommandSetSpawnPoint __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public FixVec2.FbFixVec2? SpawnPosition
			{
				get
				{
					int o = __p.__offset(4);
					if (o == 0)
					{
						return null;
					}
					return new FixVec2.FbFixVec2().__assign(o + __p.bb_pos, __p.bb);
				}
			}

			/// <summary>
			/// Field 1 sits at vtable offset 6. When it is absent this returns null, and UnPackTo
			/// then stores default(Fix).
			/// </summary>
			public Fix.FbFix? SpawnRotation
			{
				get
				{
					int o = __p.__offset(6);
					if (o == 0)
					{
						return null;
					}
					return new Fix.FbFix().__assign(o + __p.bb_pos, __p.bb);
				}
			}

			public static void StartFbWorldCommandSetSpawnPoint(FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddSpawnPosition(FlatBufferBuilder builder, Offset<FixVec2.FbFixVec2> spawnPositionOffset) { builder.AddStruct(0, spawnPositionOffset.Value, 0); }
			public static void AddSpawnRotation(FlatBufferBuilder builder, Offset<Fix.FbFix> spawnRotationOffset) { builder.AddStruct(1, spawnRotationOffset.Value, 0); }
			public static Offset<FbWorldCommandSetSpawnPoint> EndFbWorldCommandSetSpawnPoint(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbWorldCommandSetSpawnPoint>(o);
			}

			public WorldCommandSetSpawnPoint UnPack()
			{
				var _o = new WorldCommandSetSpawnPoint();
				return UnPackTo(_o);
			}

			public WorldCommandSetSpawnPoint UnPackTo(WorldCommandSetSpawnPoint _o)
			{
				_o.spawnPosition = SpawnPosition.HasValue ? SpawnPosition.Value.UnPack() : default(FixVec2);
				// Each missing field falls back independently, so a buffer with only a position
				// still yields a command with a default rotation.
				_o.spawnRotation = SpawnRotation.HasValue ? SpawnRotation.Value.UnPack() : default(Fix);
				return _o;
			}

			/// <summary>
			/// A null command writes nothing and returns the default offset. Otherwise both structs
			/// are packed inline inside the two-field table, position in slot 0 and rotation in
			/// slot 1.
			/// </summary>
			public static Offset<FbWorldCommandSetSpawnPoint> Pack(FlatBufferBuilder builder, WorldCommandSetSpawnPoint _o, IFlatBufferContext context)
			{
				if (_o == null)
				{
					return default(Offset<FbWorldCommandSetSpawnPoint>);
				}
				StartFbWorldCommandSetSpawnPoint(builder);
				AddSpawnPosition(builder, FixVec2.FbFixVec2.Pack(builder, _o.spawnPosition, context));
				AddSpawnRotation(builder, Fix.FbFix.Pack(builder, _o.spawnRotation, context));
				return EndFbWorldCommandSetSpawnPoint(builder);
			}
		}
    }
}
