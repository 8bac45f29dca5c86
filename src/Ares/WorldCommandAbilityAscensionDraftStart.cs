/*
 * Defines a world command that starts an ability ascension draft for a drafting unit at an
 * interactable, named by a draft data id, and its FlatBuffers table form. The constructor stores
 * the three values, and Resolve passes them unchanged to AbilityAscensionDraftHelper. The nested
 * struct converts between the object and a buffer. Pack creates the string first, then builds a
 * three-slot table holding two inline entity handle structs and the string offset. UnPackTo reads
 * the same slots back into the private fields.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
	// !! COMMAND VERSIONING !!
	// This class of WorldCommand cannot be sent over the network and currently doesn't have any backwards compatibility
	//
	// REMINDER: when adding new fields or changing existing ones you need to follow the flatbuffers support guidelines described here:
	//           https://google.github.io/flatbuffers/flatbuffers_grpc_guide_use_cpp.html
	//           https://google.github.io/flatbuffers/flatbuffers_grpc_guide_use_python.html
	//           https://flatbuffers.dev/flatbuffers_internals.html#le_compatibility

	public class WorldCommandAbilityAscensionDraftStart : WorldCommand
    {
        /// <summary>
        /// These initializers are what the parameterless constructor leaves behind for UnPack.
        /// UnPackTo then overwrites all three fields.
        /// </summary>
        private EntityHandle draftingUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        private string draftDataId = string.Empty;

        public WorldCommandAbilityAscensionDraftStart()
        {
        }

        public WorldCommandAbilityAscensionDraftStart(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, string draftDataId)
        {
			Log.Assert(LogGroups.Gameplay, draftingUnitHandle.IsValid, "Expected draftingUnitHandle to be valid");
			Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
			Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(draftDataId), "Expected draftDataId to be valid");

            this.draftingUnitHandle = draftingUnitHandle;
            this.interactableHandle = interactableHandle;
            this.draftDataId = draftDataId;
        }

        /// <summary>
        /// NONE is returned instead of a command type of its own, which matches the false from
        /// CanBeSentFromClient.
        /// </summary>
        public override FbWorldCommandType GetFbType() => FbWorldCommandType.NONE;

		public override bool CanBeSentFromClient()
		{
			return false;
		}

		public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Resolve holds no logic of its own. The helper gets the stored fields together with
            // the engine, state, asset library and change set.
            AbilityAscensionDraftHelper.AbilityAscensionDraftStart(draftingUnitHandle, interactableHandle, draftDataId, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            // Uses the same layout as the other commands' ToString: class name, then each field as
            // Name:value joined by dashes.
            return $"{nameof(WorldCommandAbilityAscensionDraftStart)}-DraftingUnitHandle:{draftingUnitHandle}-InteractableHandle:{interactableHandle}-DraftDataId:{draftDataId}";
        }


		public struct FbWorldCommandAbilityAscensionDraftStart : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart GetRootAsFbWorldCommandAbilityAscensionDraftStart(ByteBuffer _bb) { return GetRootAsFbWorldCommandAbilityAscensionDraftStart(_bb, new WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart()); }
			/// <summary>
			/// The first int at the buffer position is a relative offset to the root table. For
			/// example, position 0 holding 12 puts the table at 12.
			/// </summary>
			public static WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart GetRootAsFbWorldCommandAbilityAscensionDraftStart(ByteBuffer _bb, WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
          
            public EntityHandle.FbEntityHandle? DraftingUnitHandle
			{
				get
				{
					// Vtable slot numbers are 4 + 2 × field index, so fields 0, 1 and 2 sit at 4,
					// 6 and 8. A result of 0 means the field was never written, and the getter
					// returns null.
					int o = __p.__offset(4);
					return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}
			public EntityHandle.FbEntityHandle? InteractableHandle
			{
				get
				{
					int o = __p.__offset(6);
					return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}
			/// <summary>
			/// This is null when slot 8 is absent. The two methods below expose the same string as
			/// raw UTF-8 bytes without building a string.
			/// </summary>
			public string DraftDataId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetDraftDataIdBytes() { return __p.__vector_as_arraysegment(8); }
			public byte[] GetDraftDataIdArray() { return __p.__vector_as_array<byte>(8); }

          

			public static Offset<WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart> CreateFbWorldCommandAbilityAscensionDraftStart(FlatBufferBuilder builder, IFlatBufferContext context,
               EntityHandle draftingUnitHandle = default(EntityHandle),
			   EntityHandle interactableHandle = default(EntityHandle),
			   StringOffset draftDataIdOffset = default(StringOffset))
			{
				// Nested objects cannot be built while a table is open. That is why the string
				// offset must already exist when this is called; Pack creates it beforehand.
				builder.StartTable(3);
				AddDraftDataId(builder, draftDataIdOffset);
				// FbEntityHandle.Pack writes the struct straight into the builder. It has to come
				// directly before its Add call so the struct lands inline in the open table.
				AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
				AddDraftingUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, draftingUnitHandle, context));
				return EndFbWorldCommandAbilityAscensionDraftStart(builder);
			}

			public static void StartFbWorldCommandAbilityAscensionDraftStart(FlatBufferBuilder builder) { builder.StartTable(3); }
			public static void AddDraftingUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> draftingUnitHandleOffset) { builder.AddStruct(0, draftingUnitHandleOffset.Value, 0); }
			public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
			/// <summary>
			/// A default StringOffset has value 0, equal to the default passed here. The slot is
			/// then left out, and DraftDataId reads back as null.
			/// </summary>
			public static void AddDraftDataId(FlatBufferBuilder builder, StringOffset draftDataIdOffset) { builder.AddOffset(2, draftDataIdOffset.Value, 0); }
			public static Offset<WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart> EndFbWorldCommandAbilityAscensionDraftStart(FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new Offset<WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart>(o);
			}
			public WorldCommandAbilityAscensionDraftStart UnPack()
			{
				var _o = new WorldCommandAbilityAscensionDraftStart();
				UnPackTo(_o);
				return _o;
			}
			
			public WorldCommandAbilityAscensionDraftStart UnPackTo(WorldCommandAbilityAscensionDraftStart _o)
			{
				// A missing handle field falls back to default(EntityHandle), not to the
				// InvalidEntity used by the field initializers.
				_o.draftingUnitHandle = DraftingUnitHandle.HasValue ? DraftingUnitHandle.Value.UnPack() : default(EntityHandle);
				_o.interactableHandle = InteractableHandle.HasValue ? InteractableHandle.Value.UnPack() : default(EntityHandle);
				_o.draftDataId = DraftDataId;
				return _o;
				}

			public static Offset<WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart> Pack(FlatBufferBuilder builder, WorldCommandAbilityAscensionDraftStart _o, IFlatBufferContext context)
			{
				if (_o == null) return default(Offset<WorldCommandAbilityAscensionDraftStart.FbWorldCommandAbilityAscensionDraftStart>);
				// For example, a null draftDataId gives a zero offset, so slot 8 is omitted.
				// UnPackTo then sets draftDataId to null, not string.Empty.
				var _draftDataId = _o.draftDataId == null ? default(StringOffset) : builder.CreateString(_o.draftDataId);
				return CreateFbWorldCommandAbilityAscensionDraftStart(
				  builder, context,
				  _o.draftingUnitHandle,
				  _o.interactableHandle,
				  _draftDataId);
			}
		}
	}
}
