/*
 * Starts an item draft for a player from a draft definition held in the asset library. Unlike the
 * draft-end command, it reports that it cannot be sent from a client. It carries the definition
 * only as its Guid string, so Resolve must look it up again in the AssetLibrary before calling
 * ItemDraftHelper.BeginItemDraft. The nested FbWorldCommandItemDraftStart struct serializes the
 * two handles as inline structs and the Guid as a FlatBuffers string. UnPackTo writes all three
 * back into a new instance.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using FlatBuffers;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandItemDraftStart : WorldCommand
    {
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        private EntityHandle draftContextHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Only the Guid is kept, so the command stays serializable; the ItemDraftData itself is
        /// fetched again at resolve time.
        /// </summary>
        private string itemDraftDataGuid = string.Empty;

        public WorldCommandItemDraftStart() { }

        /// <summary>
        /// Unlike the two handles, setItemDraftData is not asserted; its Guid is read directly.
        /// </summary>
        public WorldCommandItemDraftStart(EntityHandle setPlayerHandle, EntityHandle setDraftContextHandle, ItemDraftData setItemDraftData)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid, "Expected setDraftContextHandle to be valid");

            playerHandle = setPlayerHandle;
            draftContextHandle = setDraftContextHandle;
            itemDraftDataGuid = setItemDraftData.Guid;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandItemDraftStart;
        }

        /// <summary>
        /// Because this returns false, the class has no IsValidCommandFromClient or player-binding
        /// override, unlike the client-sendable draft commands.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // A Guid that the asset library does not know makes Resolve do nothing at all: no log
            // is written and no draft is started.
            if (assetLibrary.TryGetData(itemDraftDataGuid, out ItemDraftData itemDraftData))
            {
                ItemDraftHelper.BeginItemDraft(playerHandle, draftContextHandle, itemDraftData, worldEngine, worldState, assetLibrary, worldStateChanges, false);
            }
        }

        #region Flatbuffers
        public struct FbWorldCommandItemDraftStart : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandItemDraftStart GetRootAsFbWorldCommandItemDraftStart(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandItemDraftStart(_bb, new FbWorldCommandItemDraftStart()); }
            public static FbWorldCommandItemDraftStart GetRootAsFbWorldCommandItemDraftStart(FlatBuffers.ByteBuffer _bb, FbWorldCommandItemDraftStart obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandItemDraftStart __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerHandle
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }
            public EntityHandle.FbEntityHandle? DraftContextHandle
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }
            /// <summary>
            /// Returns null rather than a string when the field is absent; otherwise the value is
            /// decoded from UTF-8 on every read.
            /// </summary>
            public string ItemDraftDataGuid
            {
                get
                {
                    int o = __p.__offset(8);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            /// <summary>
            /// Both give the raw UTF-8 bytes of the same field: the segment views the buffer
            /// without copying, while the array variant returns a fresh copy.
            /// </summary>
            public ArraySegment<byte>? GetItemDraftDataGuidBytes() { return __p.__vector_as_arraysegment(8); }
            public byte[] GetItemDraftDataGuidArray() { return __p.__vector_as_array<byte>(8); }

            /// <summary>
            /// The string offset must already exist: FlatBuffers does not allow creating a string
            /// while a table is open, so callers create it first, as Pack does. Fields go in by
            /// slot index, so adding the Guid before the handles does not move any slot.
            /// </summary>
            public static Offset<FbWorldCommandItemDraftStart> CreateFbWorldCommandItemDraftStart(FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle playerHandle = default,
                EntityHandle draftContextHandle = default,
                StringOffset itemDraftDataGuidOffset = default)
            {
                builder.StartTable(3);
                FbWorldCommandItemDraftStart.AddItemDraftDataGuid(builder, itemDraftDataGuidOffset);
                // Each handle is packed inside its Add call because AddStruct requires the struct
                // to be the last thing written into the open table.
                FbWorldCommandItemDraftStart.AddDraftContextHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, draftContextHandle, context));
                FbWorldCommandItemDraftStart.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
                return FbWorldCommandItemDraftStart.EndFbWorldCommandItemDraftStart(builder);
            }
            public static void StartFbWorldCommandItemDraftStart(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static void AddDraftContextHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> draftContextHandleOffset) { builder.AddStruct(1, draftContextHandleOffset.Value, 0); }
            public static void AddItemDraftDataGuid(FlatBuffers.FlatBufferBuilder builder, StringOffset itemDraftDataGuidOffset) { builder.AddOffset(2, itemDraftDataGuidOffset.Value, 0); }
            public static FlatBuffers.Offset<FbWorldCommandItemDraftStart> EndFbWorldCommandItemDraftStart(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<WorldCommandItemDraftStart.FbWorldCommandItemDraftStart>(o);
            }
            public WorldCommandItemDraftStart UnPack()
            {
                var _o = new WorldCommandItemDraftStart();
                return this.UnPackTo(_o);
            }
            public WorldCommandItemDraftStart UnPackTo(WorldCommandItemDraftStart _o)
            {
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                _o.draftContextHandle = this.DraftContextHandle.HasValue ? this.DraftContextHandle.Value.UnPack() : new EntityHandle();
                // An absent Guid field overwrites the initializer with null, which Resolve then
                // passes to the asset library lookup.
                _o.itemDraftDataGuid = this.ItemDraftDataGuid;
                return _o;
            }

            public static Offset<FbWorldCommandItemDraftStart> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandItemDraftStart _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<FbWorldCommandItemDraftStart>);
                // A null Guid gives offset 0, which AddOffset treats as the default and leaves
                // out, so it unpacks as null again.
                var _itemDraftDataGuid = _o.itemDraftDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.itemDraftDataGuid);
                return CreateFbWorldCommandItemDraftStart(
                    builder,
                    context,
                    _o.playerHandle,
                    _o.draftContextHandle,
                    _itemDraftDataGuid);
            }
        }
        #endregion
    }
}
