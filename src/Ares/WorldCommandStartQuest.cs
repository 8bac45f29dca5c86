/*
 * A quest-start request that travels as a FlatBuffers table and is applied to the world as a
 * command. To send it, `Pack` writes the guid string and then the table with
 * `CreateFbWorldCommandStartQuest`. On receipt, `GetRootAsFbWorldCommandStartQuest` locates the
 * table and `UnPack` copies its fields into a new `WorldCommandStartQuest`.
 * `IsValidCommandFromClient` then gates the command, and `Resolve` starts the quest through
 * `QuestHelper`. The `worldCommandId` field is read and replaced through the `GetWorldCommandId`
 * and `SetWorldCommandId` overrides.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
	public class WorldCommandStartQuest : WorldCommand
	{
		/// <summary>
		/// Holds no data of its own; each getter looks up a vtable slot in the shared buffer. Field
		/// ids 0 to 4 sit at vtable offsets 4 to 12 (4 + 2 × id), so id 2, the guid, is read with
		/// `__offset(8)`.
		/// </summary>
		public struct FbWorldCommandStartQuest : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer => __p.bb;
			public static void ValidateVersion()
			{
				FlatBufferConstants.FLATBUFFERS_1_12_0();
			}

			public static FbWorldCommandStartQuest GetRootAsFbWorldCommandStartQuest(ByteBuffer _bb)
			{
				return GetRootAsFbWorldCommandStartQuest(_bb, default(FbWorldCommandStartQuest));
			}

			public static FbWorldCommandStartQuest GetRootAsFbWorldCommandStartQuest(ByteBuffer _bb, FbWorldCommandStartQuest obj)
			{
				// The buffer starts with a relative offset to the root table. For example,
				// position 0 holding 24 puts the table at byte 24.
				return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
			}

			public void __init(int _i, ByteBuffer _bb)
			{
				__p = new Table(_i, _bb);
			}

			public FbWorldCommandStartQuest __assign(int _i, ByteBuffer _bb)
			{
				__init(_i, _bb);
				return this;
			}

			public EntityHandle.FbEntityHandle? PlayerHandle {
				get {
					int offset = __p.__offset(4);
					// A zero vtable entry means the writer omitted the field, so callers must
					// handle null rather than a default handle.
					return (offset == 0)
						? null
						: (EntityHandle.FbEntityHandle?)new EntityHandle.FbEntityHandle().__assign(
							offset + __p.bb_pos, __p.bb);
				}
			}

			public EntityHandle.FbEntityHandle? InteractableHandle {
				get {
					int offset = __p.__offset(6);
					return (offset == 0)
						? null
						: (EntityHandle.FbEntityHandle?)new EntityHandle.FbEntityHandle().__assign(
							offset + __p.bb_pos, __p.bb);
				}
			}

			public string QuestDataGuid {
				get {
					int offset = __p.__offset(8);
					// Yields null when absent, which is not the same as the empty string the
					// command field starts with.
					return (offset != 0) ? __p.__string(offset + __p.bb_pos) : null;
				}
			}

			public ArraySegment<byte>? GetQuestDataGuidBytes()
			{
				return __p.__vector_as_arraysegment(8);
			}

			public byte[] GetQuestDataGuidArray()
			{
				return __p.__vector_as_array<byte>(8);
			}

			public WorldCommandId.FbWorldCommandId? WorldCommandId {
				get {
					int offset = __p.__offset(10);
					return (offset == 0)
						? null
						: (WorldCommandId.FbWorldCommandId?)new WorldCommandId.FbWorldCommandId().__assign(
							offset + __p.bb_pos, __p.bb);
				}
			}

			public bool Cheat {
				get {
					int offset = __p.__offset(12);
					// An absent field reads as false, matching the writer, which omits false.
					return offset != 0 && 0 != __p.bb.Get(offset + __p.bb_pos);
				}
			}

			public static Offset<FbWorldCommandStartQuest> CreateFbWorldCommandStartQuest(FlatBufferBuilder builder,
				IFlatBufferContext context, EntityHandle playerHandle = default(EntityHandle),
				EntityHandle interactableHandle = default(EntityHandle),
				StringOffset questDataGuidOffset = default(StringOffset),
				WorldCommandId worldCommandId = default(WorldCommandId), bool cheat = false)
			{
				// The table is declared with 5 slots, matching the highest field id 4 plus one.
				builder.StartTable(5);
				AddWorldCommandId(builder, LansaLix.Ares.WorldCommandId.FbWorldCommandId.Pack(builder, worldCommandId, context));
				AddQuestDataGuid(builder, questDataGuidOffset);
				AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
				AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
				AddCheat(builder, cheat);
				return EndFbWorldCommandStartQuest(builder);
			}

			public static void StartFbWorldCommandStartQuest(FlatBufferBuilder builder)
			{
				builder.StartTable(5);
			}

			public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset)
			{
				builder.AddStruct(0, playerHandleOffset.Value, 0);
			}

			public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset)
			{
				builder.AddStruct(1, interactableHandleOffset.Value, 0);
			}

			public static void AddQuestDataGuid(FlatBufferBuilder builder, StringOffset questDataGuidOffset)
			{
				builder.AddOffset(2, questDataGuidOffset.Value, 0);
			}

			public static void AddWorldCommandId(FlatBufferBuilder builder, Offset<WorldCommandId.FbWorldCommandId> worldCommandIdOffset)
			{
				builder.AddStruct(3, worldCommandIdOffset.Value, 0);
			}

			public static void AddCheat(FlatBufferBuilder builder, bool cheat)
			{
				// With a default of false, a false value is normally not stored and decodes
				// through the absent path above.
				builder.AddBool(4, cheat, default(bool));
			}

			public static Offset<FbWorldCommandStartQuest> EndFbWorldCommandStartQuest(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<FbWorldCommandStartQuest>(o);
			}

			public WorldCommandStartQuest UnPack()
			{
				WorldCommandStartQuest worldCommandStartQuest = new WorldCommandStartQuest();
				return UnPackTo(worldCommandStartQuest);
			}

			public WorldCommandStartQuest UnPackTo(WorldCommandStartQuest _o)
			{
				// Absent handles become `new EntityHandle()`, not the `InvalidEntity` the fields
				// are initialised with, so the unpacked value depends on which path is taken.
				_o.playerHandle = (PlayerHandle.HasValue ? PlayerHandle.Value.UnPack() : new EntityHandle());
				_o.interactableHandle = (InteractableHandle.HasValue ? InteractableHandle.Value.UnPack() : new EntityHandle());
				// Overwrites the field's empty-string start value, with null if the guid was
				// omitted.
				_o.questDataGuid = QuestDataGuid;
				_o.worldCommandId = (WorldCommandId.HasValue ? WorldCommandId.Value.UnPack() : new WorldCommandId());
				_o.cheat = Cheat;
				return _o;
			}

			public static Offset<FbWorldCommandStartQuest> Pack(FlatBufferBuilder builder, WorldCommandStartQuest _o, IFlatBufferContext context)
			{
				if (_o == null) {
					// A null command yields the zero offset and writes nothing.
					return default(Offset<FbWorldCommandStartQuest>);
				}

				// The string has to be built here, before `CreateFbWorldCommandStartQuest` opens
				// the table, because FlatBuffers forbids creating a string while a table is under
				// construction. A null guid gives offset 0, which equals the `AddOffset` default.
				// The field is therefore left out, and the receiver reads null.
				StringOffset questDataGuidOffset = (_o.questDataGuid == null) ? default(StringOffset) : builder.CreateString(_o.questDataGuid);
				return CreateFbWorldCommandStartQuest(builder, context, _o.playerHandle, _o.interactableHandle, questDataGuidOffset, _o.worldCommandId, _o.cheat);
			}
		}

		private bool cheat;

		public override FbWorldCommandType GetFbType()
		{
			return FbWorldCommandType.FbWorldCommandStartQuest;
		}

		public override bool CanBeSentFromClient()
		{
			return true;
		}

		public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
		{
			return playerHandle;
		}

		public override bool IsPredicted() {
			return true;
		}

		public override WorldCommandId GetWorldCommandId() {
			return worldCommandId;
		}

		public override void SetWorldCommandId(WorldCommandId setWorldCommandId) {
			worldCommandId = setWorldCommandId;
		}

		private EntityHandle playerHandle = EntityHandle.InvalidEntity;
		private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
		private string questDataGuid = String.Empty;
		private WorldCommandId worldCommandId = WorldCommandId.Invalid;

		public WorldCommandStartQuest() : base() {}

		public WorldCommandStartQuest(EntityHandle setPlayerHandle, EntityHandle setInteractableHandle, string setQuestDataGuid, bool setCheat = false) : base()
		{
			playerHandle = setPlayerHandle;
			interactableHandle = setInteractableHandle;
			questDataGuid = setQuestDataGuid;
			cheat = setCheat;
		}

		public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
		{
			// The cheat flag skips the quest checks only while cheats are enabled. Otherwise the
			// flag has no effect here and `QuestHelper` decides.
			if (CoreUtilShared.AreCheatsEnabled() && cheat) {
				return true;
			}
			return QuestHelper.IsStartQuestValidCommand(playerHandle, interactableHandle, questDataGuid, worldEngineRo, worldStateRo, assetLibrary);
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// `interactableHandle` and `cheat` are not passed on, so they only influence
			// validation, not the outcome.
			QuestHelper.StartQuest(playerHandle, questDataGuid, true, worldEngine, worldState, assetLibrary, worldStateChanges, false);
		}

		public override string ToString() {
			// The interactable handle, cheat flag and command id are left out of this text.
			return $"{nameof(WorldCommandStartQuest)}-EntityHandle:{playerHandle}-QuestDataGuid:{questDataGuid}";
		}
	}
}
