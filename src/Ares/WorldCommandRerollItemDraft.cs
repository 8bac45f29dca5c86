/*
 * Handles the command a client may send to reroll an item draft, and converts it to and from a
 * FlatBuffers table. It names the player and the draft context. IsValidCommandFromClient rejects
 * it when the draft context is missing from the world state. Resolve passes both handles to
 * ItemDraftHelper.RerollItemDraft and adds no logic of its own. The nested struct reads the two
 * handles from table slots 0 and 1, and Pack writes each handle struct inline just before adding
 * it.
 */
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public class WorldCommandRerollItemDraft : WorldCommand
	{
		/// <summary>
		/// The player whose client alone may send this command. It starts invalid until a
		/// constructor or UnPackTo sets it.
		/// </summary>
		private EntityHandle playerHandle = EntityHandle.InvalidEntity;

		private EntityHandle draftContextHandle = EntityHandle.InvalidEntity;

		public WorldCommandRerollItemDraft()
		{
		}

		/// <summary>
		/// Both handles are asserted valid here. UnPack uses the parameterless constructor instead,
		/// so decoded commands skip these assertions.
		/// </summary>
		public WorldCommandRerollItemDraft(EntityHandle setPlayerHandle, EntityHandle setDraftContextHandle)
		{
			Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid", LogOptions.None);
			Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid, "Expected setDraftContextHandle to be valid", LogOptions.None);
			this.playerHandle = setPlayerHandle;
			this.draftContextHandle = setDraftContextHandle;
		}

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandRerollItemDraft;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
		{
			return this.playerHandle;
		}

		/// <summary>
		/// Only the draft context is looked up; the player handle is not checked here. A missing
		/// context logs its handle and returns false.
		/// </summary>
		public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			if (!worldStateRo.GetDraftContextDBRo().GetHasEntity(this.draftContextHandle))
			{
				Log.MaliciousBytesError(LogType.Error, string.Format("WorldCommandRerollItemDraft: draft context not found [DDI] {0}", this.draftContextHandle), LogOptions.None);
				return false;
			}
			return true;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// The helper's outcome is not inspected; this command only forwards its handles and
			// the world objects.
			ItemDraftHelper.RerollItemDraft(this.playerHandle, this.draftContextHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		public override string ToString()
		{
			// GetType().Name gives the runtime class name, for example
			// WorldCommandRerollItemDraft-PlayerHandle:<player>-DraftContextHandle:<context>.
			return string.Format("{0}-PlayerHandle:{1}-DraftContextHandle:{2}", this.GetType().Name, this.playerHandle, this.draftContextHandle);
		}

		public struct FbWorldCommandRerollItemDraft : IFlatbufferObject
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

			public static WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft GetRootAsFbWorldCommandRerollItemDraft(ByteBuffer _bb)
			{
				return WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft.GetRootAsFbWorldCommandRerollItemDraft(_bb, default(WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft));
			}

			public static WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft GetRootAsFbWorldCommandRerollItemDraft(ByteBuffer _bb, WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft obj)
			{
				// The int at Position is the distance to the root table. A value of 8 puts the
				// table at Position + 8.
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				this.__p = new Table(_i, _bb);
			}

			public WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft __assign(int _i, ByteBuffer _bb)
			{
				this.__init(_i, _bb);
				return this;
			}

			public EntityHandle.FbEntityHandle? PlayerHandle
			{
				get
				{
					// Slot 0 is at vtable offset 4. An offset of 0 means absent and gives null;
					// otherwise the inline struct is read at the offset plus the table position.
					int offset = this.__p.__offset(4);
					return (offset != 0) ? new EntityHandle.FbEntityHandle?(default(EntityHandle.FbEntityHandle).__assign(offset + this.__p.bb_pos, this.__p.bb)) : null;
				}
			}

			public EntityHandle.FbEntityHandle? DraftContextHandle
			{
				get
				{
					// Slot 1 is at vtable offset 6 and is read the same way.
					int offset = this.__p.__offset(6);
					return (offset != 0) ? new EntityHandle.FbEntityHandle?(default(EntityHandle.FbEntityHandle).__assign(offset + this.__p.bb_pos, this.__p.bb)) : null;
				}
			}

			public static void StartFbWorldCommandRerollItemDraft(FlatBufferBuilder builder)
			{
				// Opens a table with two slots, the player handle and the draft context handle. It
				// must be closed with EndFbWorldCommandRerollItemDraft.
				builder.StartTable(2);
			}

			public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset)
			{
				builder.AddStruct(0, playerHandleOffset.Value, 0);
			}

			public static void AddDraftContextHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> draftContextHandleOffset)
			{
				builder.AddStruct(1, draftContextHandleOffset.Value, 0);
			}

			public static Offset<WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft> EndFbWorldCommandRerollItemDraft(FlatBufferBuilder builder)
			{
				return new Offset<WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft>(builder.EndTable());
			}

			public WorldCommandRerollItemDraft UnPack()
			{
				WorldCommandRerollItemDraft worldCommandRerollItemDraft = new WorldCommandRerollItemDraft();
				return this.UnPackTo(worldCommandRerollItemDraft);
			}

			public WorldCommandRerollItemDraft UnPackTo(WorldCommandRerollItemDraft _o)
			{
				// An absent handle becomes default(EntityHandle), not the InvalidEntity the fields
				// start with.
				_o.playerHandle = ((this.PlayerHandle != null) ? this.PlayerHandle.Value.UnPack() : default(EntityHandle));
				_o.draftContextHandle = ((this.DraftContextHandle != null) ? this.DraftContextHandle.Value.UnPack() : default(EntityHandle));
				return _o;
			}

			public static Offset<WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft> Pack(FlatBufferBuilder builder, WorldCommandRerollItemDraft _o, IFlatBufferContext context)
			{
				// A null command gives a zero offset and writes nothing.
				if (_o == null)
				{
					return default(Offset<WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft>);
				}
				// No string is needed, so the table opens at once. Each handle must be packed
				// right before its Add call, because AddStruct accepts only the struct just
				// written, and moving a Pack call earlier would make the builder throw.
				WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft.StartFbWorldCommandRerollItemDraft(builder);
				WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerHandle, context));
				WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft.AddDraftContextHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.draftContextHandle, context));
				return WorldCommandRerollItemDraft.FbWorldCommandRerollItemDraft.EndFbWorldCommandRerollItemDraft(builder);
			}

			private Table __p;
		}
	}
}
