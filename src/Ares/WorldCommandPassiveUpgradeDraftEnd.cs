/*
 * Handles the command a client may send to finish a passive-upgrade draft, and converts it to and
 * from a FlatBuffers table. It names the player entity, the interactable the draft came from and
 * the chosen status effect GUID. IsValidCommandFromClient rejects the command when the
 * interactable is missing from the world state. Resolve grants a status effect only when
 * StatusEffectHelper.PassiveUpgradeDraftEnd reports success. The nested struct reads the three
 * fields from table slots 0 to 2. Pack creates the GUID string before opening the table and writes
 * each handle struct inline just before adding it.
 */
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
	public class WorldCommandPassiveUpgradeDraftEnd : WorldCommand
	{
		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandPassiveUpgradeDraftEnd;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		/// <summary>
		/// Only this player's client may send the command, and Resolve ends the draft for this same
		/// entity and gives the status effect to it.
		/// </summary>
		public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
		{
			return this.entityHandle;
		}

		/// <summary>
		/// Starts invalid, so a command built with the parameterless constructor holds no real
		/// entity until UnPackTo fills it.
		/// </summary>
		private EntityHandle entityHandle = EntityHandle.InvalidEntity;

		private EntityHandle interactableHandle = EntityHandle.InvalidEntity;

		/// <summary>
		/// Decoding a table that lacks this field sets it to null, not to the empty string it
		/// starts with.
		/// </summary>
		private string newStatusEffectGuid = string.Empty;

		/// <summary>
		/// UnPack builds through this constructor and then fills every field, so decoded commands
		/// never pass the validity assertion below.
		/// </summary>
		public WorldCommandPassiveUpgradeDraftEnd()
		{
		}

		/// <summary>
		/// Only the entity handle is asserted valid. IsValidCommandFromClient checks the
		/// interactable later, and the GUID is stored as given.
		/// </summary>
		public WorldCommandPassiveUpgradeDraftEnd(EntityHandle setEntityHandle, EntityHandle setInteractableHandle, string setNewStatusEffectGuid)
		{
			Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, "", LogOptions.None);
			this.entityHandle = setEntityHandle;
			this.interactableHandle = setInteractableHandle;
			this.newStatusEffectGuid = setNewStatusEffectGuid;
		}

		/// <summary>
		/// Examines the interactable alone; the entity handle and GUID are not looked at here. A
		/// missing interactable logs its handle as an error and returns false.
		/// </summary>
		public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			if (!worldStateRo.GetInteractableDBRo().GetHasEntity(this.interactableHandle))
			{
				Log.MaliciousBytesError(LogType.Error, string.Format("WorldCommandPassiveUpgradeDraftEnd: interactable not found [DDI] {0}", this.interactableHandle), LogOptions.None);
				return false;
			}
			return true;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// Read only after the helper returns true; on false it is ignored and nothing is
			// granted.
			ActivePassiveUpgradeDraftChoice activePassiveUpgradeDraftChoice;
			if (StatusEffectHelper.PassiveUpgradeDraftEnd(this.entityHandle, this.interactableHandle, this.newStatusEffectGuid, out activePassiveUpgradeDraftChoice, worldState))
			{
				// The player handle goes in as both of the first two arguments, and the status
				// effect data id comes from the choice the helper returned.
				StatusEffectHelper.AddStatusEffect(this.entityHandle, this.entityHandle, 1, activePassiveUpgradeDraftChoice.GetStatusEffectDataId(), (string)null, worldEngine, worldState, assetLibrary, worldStateChanges, (string)null);
			}
		}

		/// <summary>
		/// The class name is written out rather than taken from GetType(), giving output like
		/// WorldCommandPassiveUpgradeDraftEnd-EntityHandle:&lt;entity&gt;-InteractableHandle:&lt;interactable&gt;-NewStatusEffectGuid:&lt;guid&gt;.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}-EntityHandle:{1}-InteractableHandle:{2}-NewStatusEffectGuid:{3}", new object[]
			{
				"WorldCommandPassiveUpgradeDraftEnd",
				this.entityHandle,
				this.interactableHandle,
				this.newStatusEffectGuid
			});
		}

		/// <summary>
		/// A view over one serialized table. Slots 0, 1 and 2 are read through vtable offsets 4, 6
		/// and 8, which is 4 plus 2 per slot.
		/// </summary>
		public struct FbWorldCommandPassiveUpgradeDraftEnd : IFlatbufferObject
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

			public static WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd GetRootAsFbWorldCommandPassiveUpgradeDraftEnd(ByteBuffer _bb)
			{
				return WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd.GetRootAsFbWorldCommandPassiveUpgradeDraftEnd(_bb, default(WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd));
			}

			public static WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd GetRootAsFbWorldCommandPassiveUpgradeDraftEnd(ByteBuffer _bb, WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd obj)
			{
				// The int at Position holds the distance to the root table. If it reads 12, the
				// table starts at Position + 12.
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				this.__p = new Table(_i, _bb);
			}

			public WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd __assign(int _i, ByteBuffer _bb)
			{
				this.__init(_i, _bb);
				return this;
			}

			public EntityHandle.FbEntityHandle? EntityHandle
			{
				get
				{
					// A vtable offset of 0 means the field was never written, so the result is
					// null. Otherwise the handle struct sits inline, at the offset plus the table
					// position.
					int offset = this.__p.__offset(4);
					return (offset != 0) ? new EntityHandle.FbEntityHandle?(default(EntityHandle.FbEntityHandle).__assign(offset + this.__p.bb_pos, this.__p.bb)) : null;
				}
			}

			public EntityHandle.FbEntityHandle? InteractableHandle
			{
				get
				{
					int offset = this.__p.__offset(6);
					return (offset != 0) ? new EntityHandle.FbEntityHandle?(default(EntityHandle.FbEntityHandle).__assign(offset + this.__p.bb_pos, this.__p.bb)) : null;
				}
			}

			public string NewStatusEffectGuid
			{
				get
				{
					int offset = this.__p.__offset(8);
					// Returns null whenever Pack was given a null GUID, because that field is then
					// left out.
					if (offset == 0)
					{
						return null;
					}
					return this.__p.__string(offset + this.__p.bb_pos);
				}
			}

			/// <summary>
			/// Gives the GUID's UTF-8 bytes from slot 8 without building a string; the result is
			/// null when the field is absent.
			/// </summary>
			public ArraySegment<byte>? GetNewStatusEffectGuidBytes()
			{
				return this.__p.__vector_as_arraysegment(8);
			}

			/// <summary>
			/// Gives the same bytes copied into a new array, also null when the field is absent.
			/// </summary>
			public byte[] GetNewStatusEffectGuidArray()
			{
				return this.__p.__vector_as_array<byte>(8);
			}

			/// <summary>
			/// The string offset must already exist, because the builder throws if a string is
			/// created while a table is open. Each handle is packed directly before its Add call,
			/// since AddStruct only accepts a struct that was written immediately before it.
			/// </summary>
			public static Offset<WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd> CreateFbWorldCommandPassiveUpgradeDraftEnd(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle entityHandle = default(EntityHandle), EntityHandle interactableHandle = default(EntityHandle), StringOffset newStatusEffectGuidOffset = default(StringOffset))
			{
				builder.StartTable(3);
				WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd.AddNewStatusEffectGuid(builder, newStatusEffectGuidOffset);
				WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd.AddInteractableHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
				WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				return WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd.EndFbWorldCommandPassiveUpgradeDraftEnd(builder);
			}

			public static void StartFbWorldCommandPassiveUpgradeDraftEnd(FlatBufferBuilder builder)
			{
				builder.StartTable(3);
			}

			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset)
			{
				// An offset equal to the default 0 is skipped, which leaves the slot absent.
				builder.AddStruct(0, entityHandleOffset.Value, 0);
			}

			public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset)
			{
				builder.AddStruct(1, interactableHandleOffset.Value, 0);
			}

			public static void AddNewStatusEffectGuid(FlatBufferBuilder builder, StringOffset newStatusEffectGuidOffset)
			{
				// A default StringOffset has value 0, so the slot is omitted and reads back as
				// null.
				builder.AddOffset(2, newStatusEffectGuidOffset.Value, 0);
			}

			public static Offset<WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd> EndFbWorldCommandPassiveUpgradeDraftEnd(FlatBufferBuilder builder)
			{
				// Must close a table opened with StartTable(3). It returns the offset of the
				// finished table.
				return new Offset<WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd>(builder.EndTable());
			}

			public WorldCommandPassiveUpgradeDraftEnd UnPack()
			{
				WorldCommandPassiveUpgradeDraftEnd worldCommandPassiveUpgradeDraftEnd = new WorldCommandPassiveUpgradeDraftEnd();
				return this.UnPackTo(worldCommandPassiveUpgradeDraftEnd);
			}

			public WorldCommandPassiveUpgradeDraftEnd UnPackTo(WorldCommandPassiveUpgradeDraftEnd _o)
			{
				// Missing handle fields become default(EntityHandle), not the InvalidEntity the
				// fields start with.
				_o.entityHandle = ((this.EntityHandle != null) ? this.EntityHandle.Value.UnPack() : default(EntityHandle));
				_o.interactableHandle = ((this.InteractableHandle != null) ? this.InteractableHandle.Value.UnPack() : default(EntityHandle));
				_o.newStatusEffectGuid = this.NewStatusEffectGuid;
				return _o;
			}

			public static Offset<WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd> Pack(FlatBufferBuilder builder, WorldCommandPassiveUpgradeDraftEnd _o, IFlatBufferContext context)
			{
				// A null command gives a zero offset and writes nothing.
				if (_o == null)
				{
					return default(Offset<WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd>);
				}
				// A null GUID stays a zero offset, so the field is omitted and decodes to null. An
				// empty string is still written and decodes to an empty string.
				StringOffset newStatusEffectGuidOffset = (_o.newStatusEffectGuid != null) ? builder.CreateString(_o.newStatusEffectGuid) : default(StringOffset);
				return WorldCommandPassiveUpgradeDraftEnd.FbWorldCommandPassiveUpgradeDraftEnd.CreateFbWorldCommandPassiveUpgradeDraftEnd(builder, context, _o.entityHandle, _o.interactableHandle, newStatusEffectGuidOffset);
			}

			private Table __p;
		}
	}
}
