/*
 * Defines a cheat command sent from the client that names a single unit and converts to and from a
 * FlatBuffers table holding only that handle. It reports that it may be sent from the client and
 * that it is a cheat. The nested struct keeps that one handle in table slot 0, at vtable offset 4.
 * UnPackTo reads the slot back into the command and Pack writes it.
 */
using FlatBuffers;
using LansaLix.Logging;

namespace LansaLix.Ares
{
	public class WorldCommandCheatDeleteInventory : WorldCommand
	{
		/// <summary>
		/// Starts invalid, so a command made with the parameterless constructor carries no unit
		/// until UnPackTo sets this field.
		/// </summary>
		private EntityHandle unitEntityHandle = EntityHandle.InvalidEntity;

		public WorldCommandCheatDeleteInventory()
		{
		}

		public WorldCommandCheatDeleteInventory(EntityHandle setEntHandle)
		{
			Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid", LogOptions.None,
				".ctor", @"C:\jenkins\workspace\LansaLix_artemis_production\ArtemisClientUnity\Assets\Scripts\WorldEngine\WorldCommands\Cheats\WorldCommandCheatDeleteInventory.cs", 17);
			unitEntityHandle = setEntHandle;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandCheatDeleteInventory;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		/// <summary>
		/// Marks the command as a cheat, in addition to allowing the client to send it.
		/// </summary>
		public override bool IsCheatFromClient()
		{
			return true;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
		}

		public struct FbWorldCommandCheatDeleteInventory : IFlatbufferObject
		{
			private Table __p;

			public ByteBuffer ByteBuffer
			{
				get { return this.__p.bb; }
			}

			public static void ValidateVersion()
			{
				FlatBufferConstants.FLATBUFFERS_1_12_0();
			}

			public static WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory GetRootAsFbWorldCommandCheatDeleteInventory(ByteBuffer _bb)
			{
				return GetRootAsFbWorldCommandCheatDeleteInventory(_bb, default(WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory));
			}

			public static WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory GetRootAsFbWorldCommandCheatDeleteInventory(
				ByteBuffer _bb,
				WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory obj)
			{
				// Adds the 32-bit root offset stored at Position to Position itself, which gives
				// the absolute location of the table.
				return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				this.__p = new Table(_i, _bb);
			}

			public WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			public EntityHandle.FbEntityHandle? UnitEntityHandle
			{
				get
				{
					// Offset 4 is slot 0; when it is 0 the handle is absent and null is returned.
					int o = this.__p.__offset(4);
					return o == 0 ? null : (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb);
				}
			}

			/// <summary>
			/// The table has exactly one slot, filled by AddUnitEntityHandle between this call and
			/// the End call.
			/// </summary>
			public static void StartFbWorldCommandCheatDeleteInventory(FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddUnitEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitEntityHandleOffset) { builder.AddStruct(0, unitEntityHandleOffset.Value, 0); }
			public static Offset<WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory> EndFbWorldCommandCheatDeleteInventory(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory>(o);
			}

			public WorldCommandCheatDeleteInventory UnPack()
			{
				var _o = new WorldCommandCheatDeleteInventory();
				return UnPackTo(_o);
			}

			public WorldCommandCheatDeleteInventory UnPackTo(WorldCommandCheatDeleteInventory _o)
			{
				// An absent handle becomes a default-constructed EntityHandle, replacing the
				// invalid value set at construction.
				_o.unitEntityHandle = this.UnitEntityHandle.HasValue ? this.UnitEntityHandle.Value.UnPack() : new EntityHandle();
				return _o;
			}

			public static Offset<WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory> Pack(
				FlatBufferBuilder builder,
				WorldCommandCheatDeleteInventory _o,
				IFlatBufferContext context)
			{
				// A null command writes nothing and returns the default offset.
				if (_o == null) return default(Offset<WorldCommandCheatDeleteInventory.FbWorldCommandCheatDeleteInventory>);
				StartFbWorldCommandCheatDeleteInventory(builder);
				AddUnitEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.unitEntityHandle, context));
				return EndFbWorldCommandCheatDeleteInventory(builder);
			}
		}
	}
}
