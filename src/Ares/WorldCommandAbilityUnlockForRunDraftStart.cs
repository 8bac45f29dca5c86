/*
 * Starts an ability draft for a run. Resolve passes the drafting unit, the interactable and the
 * draft data id to AbilityDraftHelper.AbilityUnlockDraftStart along with the engine, the world
 * state, the asset library and the change list. Unlike the matching draft-end command, this one
 * reports FbWorldCommandType.NONE and refuses sending from a client. Its nested FlatBuffers struct
 * still provides Pack, UnPack and UnPackTo for its four fields.
 */
using System;
using System.Buffers;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using LogType = LansaLix.Logging.LogType;

namespace LansaLix.Ares
{
    public class WorldCommandAbilityUnlockForRunDraftStart : WorldCommand
    {
        private EntityHandle                    draftingUnitHandle       = EntityHandle.InvalidEntity;
        /// <summary>
        /// Asserted positive in the constructor, then carried through serialization and ToString.
        /// </summary>
        private int                             countAbilitiesToDraft;
        private EntityHandle                    interactableHandle       = EntityHandle.InvalidEntity;
        private string                          draftDataId              = string.Empty;

        /// <summary>
        /// Used by UnPack, which fills every field from the buffer.
        /// </summary>
        public WorldCommandAbilityUnlockForRunDraftStart() { }
        
        /// <summary>
        /// Asserts each argument before storing it: both handles must be valid, the count above
        /// zero and the draft data id non-empty.
        /// </summary>
        public WorldCommandAbilityUnlockForRunDraftStart(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, string draftDataId, int countAbilitiesToDraft)
        {
            Log.Assert(LogGroups.Gameplay, draftingUnitHandle.IsValid,          "Expected draftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, countAbilitiesToDraft > 0,           "Expected countAbilitiesToDraft > 0");
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid,          "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !String.IsNullOrEmpty(draftDataId),  "Expected draftDataId to be valid");
            this.draftingUnitHandle = draftingUnitHandle;
            this.countAbilitiesToDraft = countAbilitiesToDraft;
            this.interactableHandle = interactableHandle;
            this.draftDataId = draftDataId;
        }

        /// <summary>
        /// Returns NONE instead of a dedicated type, unlike the draft-end command, which reports
        /// its own table type.
        /// </summary>
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.NONE;
        }

        /// <summary>
        /// Returning false marks the command as one a client may not send.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDraftHelper.AbilityUnlockDraftStart(draftingUnitHandle, interactableHandle, draftDataId, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandAbilityUnlockForRunDraftStart)}-DraftingUnitHandle:{draftingUnitHandle}-InteractableHandle:{interactableHandle}-CountAbilitiesToDraft:{countAbilitiesToDraft}-DraftDataId:{draftDataId}";
        }
        
        /// <summary>
        /// Table view with four fields; like the draft-end struct, it reads the buffer on each
        /// access instead of caching values.
        /// </summary>
        public struct FbWorldCommandAbilityUnlockForRunDraftStart : IFlatbufferObject
        {
          private Table __p;
          public ByteBuffer ByteBuffer { get { return __p.bb; } }
          public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
          public static FbWorldCommandAbilityUnlockForRunDraftStart GetRootAsFbWorldCommandAbilityUnlockForRunDraftStart(ByteBuffer _bb) { return GetRootAsFbWorldCommandAbilityUnlockForRunDraftStart(_bb, new FbWorldCommandAbilityUnlockForRunDraftStart()); }
          /// <summary>
          /// The uoffset at Position plus Position gives the start of the root table.
          /// </summary>
          public static FbWorldCommandAbilityUnlockForRunDraftStart GetRootAsFbWorldCommandAbilityUnlockForRunDraftStart(ByteBuffer _bb, FbWorldCommandAbilityUnlockForRunDraftStart obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
          public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
          public FbWorldCommandAbilityUnlockForRunDraftStart __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

          /// <summary>
          /// vtable offsets 4, 6, 8 and 10 map to fields 0 through 3; an absent field yields null
          /// for handles and the string and 0 for the count.
          /// </summary>
          public EntityHandle.FbEntityHandle? DraftingUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
          public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
          public int CountAbilitiesToDraft { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
          public string DraftDataId { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
          public ArraySegment<byte>? GetDraftDataIdBytes() { return __p.__vector_as_arraysegment(10); }
          public byte[] GetDraftDataIdArray() { return __p.__vector_as_array<byte>(10); }

          /// <summary>
          /// The draft data id string must already exist before the table opens, which Pack
          /// ensures. Each handle struct is packed immediately before its AddStruct because structs
          /// are stored inline in the table.
          /// </summary>
          public static Offset<FbWorldCommandAbilityUnlockForRunDraftStart> CreateFbWorldCommandAbilityUnlockForRunDraftStart(FlatBufferBuilder builder, IFlatBufferContext context,
            EntityHandle draftingUnitHandle = default,
            EntityHandle interactableHandle = default,
            int countAbilitiesToDraft = 0,
            StringOffset draftDataIdOffset = default) {
            builder.StartTable(4);
            AddDraftDataId(builder, draftDataIdOffset);
            AddCountAbilitiesToDraft(builder, countAbilitiesToDraft);
            AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
            AddDraftingUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, draftingUnitHandle, context));
            return EndFbWorldCommandAbilityUnlockForRunDraftStart(builder);
          }

          public static void StartFbWorldCommandAbilityUnlockForRunDraftStart(FlatBufferBuilder builder) { builder.StartTable(4); }
          public static void AddDraftingUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> draftingUnitHandleOffset) { builder.AddStruct(0, draftingUnitHandleOffset.Value, 0); }
          public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
          /// <summary>
          /// A count of 0 equals the default and is not written; the getter then returns 0 anyway.
          /// </summary>
          public static void AddCountAbilitiesToDraft(FlatBufferBuilder builder, int countAbilitiesToDraft) { builder.AddInt(2, countAbilitiesToDraft, 0); }
          public static void AddDraftDataId(FlatBufferBuilder builder, StringOffset draftDataIdOffset) { builder.AddOffset(3, draftDataIdOffset.Value, 0); }
          public static Offset<FbWorldCommandAbilityUnlockForRunDraftStart> EndFbWorldCommandAbilityUnlockForRunDraftStart(FlatBufferBuilder builder) {
            int o = builder.EndTable();
            return new Offset<FbWorldCommandAbilityUnlockForRunDraftStart>(o);
          }
          public WorldCommandAbilityUnlockForRunDraftStart UnPack() {
            var _o = new WorldCommandAbilityUnlockForRunDraftStart();
            return UnPackTo(_o);
          }
          public WorldCommandAbilityUnlockForRunDraftStart UnPackTo(WorldCommandAbilityUnlockForRunDraftStart _o) {
            // Missing handles become default(EntityHandle), and a missing id becomes null rather
            // than string.Empty.
            _o.draftingUnitHandle = this.DraftingUnitHandle.HasValue ? this.DraftingUnitHandle.Value.UnPack() : default;
            _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : default;
            _o.countAbilitiesToDraft = this.CountAbilitiesToDraft;
            _o.draftDataId = this.DraftDataId;
            return _o;
          }
          public static Offset<FbWorldCommandAbilityUnlockForRunDraftStart> Pack(FlatBufferBuilder builder, WorldCommandAbilityUnlockForRunDraftStart _o, IFlatBufferContext context) {
            // Null input yields a default offset instead of a table.
            if (_o == null) return default(Offset<FbWorldCommandAbilityUnlockForRunDraftStart>);
            var _draftDataId = _o.draftDataId == null ? default(StringOffset) : builder.CreateString(_o.draftDataId);
            return CreateFbWorldCommandAbilityUnlockForRunDraftStart(
              builder,
              context,
              _o.draftingUnitHandle,
              _o.interactableHandle,
              _o.countAbilitiesToDraft,
              _draftDataId);
          }
        }
    }
}
