/*
 * Handles the command a client may send to reroll a passive draft, and converts it to and from a
 * FlatBuffers table. It names the player unit and the interactable the draft belongs to.
 * IsValidCommandFromClient rejects it when the interactable is missing from the world state.
 * Resolve hands both handles to StatusEffectHelper.RerollPassiveDraft, which does the reroll. The
 * nested struct reads the handles from table slots 0 and 1, and Pack writes each handle struct
 * inline just before adding it.
 */
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public class WorldCommandRerollPassiveDraft : WorldCommand
	{
		/// <summary>
		/// The player unit whose client alone may send this command. It starts invalid until a
		/// constructor or UnPackTo sets it.
		/// </summary>
		private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;

		private EntityHandle interactableHandle = EntityHandle.InvalidEntity;

		public WorldCommandRerollPassiveDraft()
		{
		}

		/// <summary>
		/// Both handles are asserted valid here. UnPack uses the parameterless constructor, so
		/// decoded commands skip these assertions.
		/// </summary>
		public WorldCommandRerollPassiveDraft(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid", LogOptions.None);
			Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid", LogOptions.None);
			this.playerUnitHandle = setPlayerUnitHandle;
			this.interactableHandle = setInteractableHandle;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandRerollPassiveDraft;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
		{
			return this.playerUnitHandle;
		}

		/// <summary>
		/// Only the interactable is looked up; the player unit handle is not examined here. A
		/// missing interactable logs its handle and returns false.
		/// </summary>
		public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			if (!worldStateRo.GetInteractableDBRo().GetHasEntity(this.interactableHandle))
			{
				Log.MaliciousBytesError(LogType.Error, string.Format("WorldCommandRerollPassiveDraft: interactable not found [DDI] {0}", this.interactableHandle), LogOptions.None);
				return false;
			}
			return true;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// The helper's result is not used; the command only forwards its two handles and the
			// world objects.
			StatusEffectHelper.RerollPassiveDraft(this.playerUnitHandle, this.interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public override string ToString()
		{
			// GetType().Name gives output such as
			// WorldCommandRerollPassiveDraft-PlayerUnitHandle:<unit>-InteractableHandle:<interactable>.
			return string.Format("{0}-PlayerUnitHandle:{1}-InteractableHandle:{2}", this.GetType().Name, this.playerUnitHandle, this.interactableHandle);
		}

		public struct FbWorldCommandRerollPassiveDraft : IFlatbufferObject
		{
			public ByteBuffer ByteBuffer
			{
				get
				{
					return this.__p.bb;
				}
			}

			public static void ValidateVersion()
			{
				FlatBufferConstants.FLATBUFFERS_1_12_0();
			}

			public static WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft GetRootAsFbWorldCommandRerollPassiveDraft(ByteBuffer _bb)
			{
				return WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft.GetRootAsFbWorldCommandRerollPassiveDraft(_bb, default(WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft));
			}

			public static WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft GetRootAsFbWorldCommandRerollPassiveDraft(ByteBuffer _bb, WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft obj)
			{
				// The int at Position is the distance to the root table. A value of 16 means the
				// table starts at Position + 16.
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				this.__p = new Table(_i, _bb);
			}

			public WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft __assign(int _i, ByteBuffer _bb)
			{
				this.__init(_i, _bb);
				return this;
			}

			public EntityHandle.FbEntityHandle? PlayerUnitHandle
			{
				get
				{
					// Slot 0 is at vtable offset 4. A value of 0 means absent and gives null;
					// otherwise the struct is read inline at the offset plus the table position.
					int offset = this.__p.__offset(4);
					return (offset != 0) ? new EntityHandle.FbEntityHandle?(default(EntityHandle.FbEntityHandle).__assign(offset + this.__p.bb_pos, this.__p.bb)) : null;
				}
			}

			public EntityHandle.FbEntityHandle? InteractableHandle
			{
				get
				{
					// Slot 1 is at vtable offset 6 and is read the same way.
					int offset = this.__p.__offset(6);
					return (offset != 0) ? new EntityHandle.FbEntityHandle?(default(EntityHandle.FbEntityHandle).__assign(offset + this.__p.bb_pos, this.__p.bb)) : null;
				}
			}

			public static void StartFbWorldCommandRerollPassiveDraft(FlatBufferBuilder builder)
			{
				// Opens a table with two slots, the player unit handle and the interactable
				// handle. It must be closed with EndFbWorldCommandRerollPassiveDraft.
				builder.StartTable(2);
			}

			public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset)
			{
				builder.AddStruct(0, playerUnitHandleOffset.Value, 0);
			}

			public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset)
			{
				builder.AddStruct(1, interactableHandleOffset.Value, 0);
			}

			public static Offset<WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft> EndFbWorldCommandRerollPassiveDraft(FlatBufferBuilder builder)
			{
				return new Offset<WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft>(builder.EndTable());
			}

			public WorldCommandRerollPassiveDraft UnPack()
			{
				WorldCommandRerollPassiveDraft worldCommandRerollPassiveDraft = new WorldCommandRerollPassiveDraft();
				return this.UnPackTo(worldCommandRerollPassiveDraft);
			}

			public WorldCommandRerollPassiveDraft UnPackTo(WorldCommandRerollPassiveDraft _o)
			{
				// Absent handles become default(EntityHandle) rather than the InvalidEntity the
				// fields start with.
				_o.playerUnitHandle = ((this.PlayerUnitHandle != null) ? this.PlayerUnitHandle.Value.UnPack() : default(EntityHandle));
				_o.interactableHandle = ((this.InteractableHandle != null) ? this.InteractableHandle.Value.UnPack() : default(EntityHandle));
				return _o;
			}

			public static Offset<WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft> Pack(FlatBufferBuilder builder, WorldCommandRerollPassiveDraft _o, IFlatBufferContext context)
			{
				// A null command gives a zero offset and writes nothing.
				if (_o == null)
				{
					return default(Offset<WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft>);
				}
				// Each handle is packed directly before its Add call, because AddStruct only
				// accepts the struct the builder has just written. Packing both handles first and
				// adding them afterwards would make the builder throw.
				WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft.StartFbWorldCommandRerollPassiveDraft(builder);
				WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
				WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft.AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.interactableHandle, context));
				return WorldCommandRerollPassiveDraft.FbWorldCommandRerollPassiveDraft.EndFbWorldCommandRerollPassiveDraft(builder);
			}

			private Table __p;
		}
	}
}
