/*
 * Carries a client's pick of one item from an open draft to the game state. A client-built
 * instance is packed by the nested FbWorldCommandItemDraftEnd struct into a FlatBuffers table of
 * three inline entity-handle structs. On the receiving side UnPack rebuilds it by writing straight
 * into the private fields. IsValidCommandFromClient rejects the command when the draft context or
 * the chosen item cannot be found. Resolve then hands all three handles to
 * ItemDraftHelper.DraftItem, together with the world engine, state, asset library and change list.
 */
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandItemDraftEnd : WorldCommand
    {
        /// <summary>
        /// All three handles start invalid, so a parameterless instance such as the one UnPack
        /// creates holds no usable target until UnPackTo overwrites them.
        /// </summary>
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        private EntityHandle draftContextHandle = EntityHandle.InvalidEntity;
        private EntityHandle draftedItemHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Used by the FlatBuffers UnPack path, which fills the fields afterwards and so never
        /// passes through the validity asserts below.
        /// </summary>
        public WorldCommandItemDraftEnd() { }

        public WorldCommandItemDraftEnd(EntityHandle setPlayerHandle, EntityHandle setDraftContextHandle, EntityHandle setDraftedItemHandle)
        {
            // These asserts cover only commands built locally; decoded commands skip this
            // constructor and are checked by IsValidCommandFromClient instead.
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid, "Expected setDraftContextHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setDraftedItemHandle.IsValid, "Expected setDraftedItemHandle to be valid");

            playerHandle = setPlayerHandle;
            draftContextHandle = setDraftContextHandle;
            draftedItemHandle = setDraftedItemHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandItemDraftEnd;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Exposes the decoded playerHandle as the one player this command is bound to;
        /// IsValidCommandFromClient below does not check the player itself.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerHandle;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so a missing draft context is
        /// reported before the item is looked at; each failure logs the offending handle and
        /// returns false.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (!worldStateRo.GetDraftContextDBRo().GetHasEntity(draftContextHandle))
            {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandItemDraftEnd: draft context not found [DDI] {draftContextHandle}");
                return false;
            }

            // Only whether the item data resolves matters here; the out value is discarded, and
            // nothing here checks that the item belongs to this draft context.
            if (!InventoryDBHelper.TryGetItemData(draftedItemHandle, worldStateRo, assetLibrary, out _))
            {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandItemDraftEnd: draftedItemHandle not found [DDI] {draftedItemHandle}");
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            ItemDraftHelper.DraftItem(playerHandle, draftContextHandle, draftedItemHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            // Produces e.g.
            // WorldCommandItemDraftEnd-PlayerHandle:<h>-DraftContextHandle:<h>-DraftedItemHandle:<h>,
            // with each handle formatted by its own ToString.
            return $"{GetType().Name}-PlayerHandle:{playerHandle}-DraftContextHandle:{draftContextHandle}-DraftedItemHandle:{draftedItemHandle}";
        }

        #region Flatbuffers
        /// <summary>
        /// A view over one serialized table: it holds a position in a ByteBuffer and reads each
        /// field on demand instead of copying the data out.
        /// </summary>
        public struct FbWorldCommandItemDraftEnd : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            /// <summary>
            /// Referencing this version marker ties the struct to the FlatBuffers 1.12.0 runtime; a
            /// runtime without that member fails to build.
            /// </summary>
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandItemDraftEnd GetRootAsFbWorldCommandItemDraftEnd(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandItemDraftEnd(_bb, new FbWorldCommandItemDraftEnd()); }
            /// <summary>
            /// The buffer starts with a 32-bit offset to the root table, so the table lies at that
            /// value plus the current position; e.g. position 0 and a stored 12 puts the table at
            /// byte 12.
            /// </summary>
            public static FbWorldCommandItemDraftEnd GetRootAsFbWorldCommandItemDraftEnd(FlatBuffers.ByteBuffer _bb, FbWorldCommandItemDraftEnd obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandItemDraftEnd __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerHandle
            {
                get
                {
                    // Vtable offset 4 is field slot 0, because each slot takes 2 bytes after the
                    // 4-byte vtable header, so 6 and 8 below are slots 1 and 2; __offset returns 0
                    // when the field was never written.
                    int o = __p.__offset(4);
                    // The handle is a struct stored inline in the table, so the accessor is
                    // pointed at it in place rather than following a reference.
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
            public EntityHandle.FbEntityHandle? DraftedItemHandle
            {
                get
                {
                    int o = __p.__offset(8);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public static void StartFbWorldCommandItemDraftEnd(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
            /// <summary>
            /// AddStruct requires the struct to be the last thing written into the open table,
            /// which is why Pack builds each handle inside its Add call; slots 0, 1 and 2 here must
            /// match the offsets 4, 6 and 8 read above.
            /// </summary>
            public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static void AddDraftContextHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> draftContextHandleOffset) { builder.AddStruct(1, draftContextHandleOffset.Value, 0); }
            public static void AddDraftedItemHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> draftedItemHandleOffset) { builder.AddStruct(2, draftedItemHandleOffset.Value, 0); }
            public static FlatBuffers.Offset<FbWorldCommandItemDraftEnd> EndFbWorldCommandItemDraftEnd(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbWorldCommandItemDraftEnd>(o);
            }
            public WorldCommandItemDraftEnd UnPack()
            {
                var _o = new WorldCommandItemDraftEnd();
                return this.UnPackTo(_o);
            }
            public WorldCommandItemDraftEnd UnPackTo(WorldCommandItemDraftEnd _o)
            {
                // A missing field yields new EntityHandle() rather than keeping the InvalidEntity
                // initializer.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                _o.draftContextHandle = this.DraftContextHandle.HasValue ? this.DraftContextHandle.Value.UnPack() : new EntityHandle();
                _o.draftedItemHandle = this.DraftedItemHandle.HasValue ? this.DraftedItemHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            public static FlatBuffers.Offset<FbWorldCommandItemDraftEnd> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandItemDraftEnd _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset 0 instead of writing an empty table.
                if (_o == null) return default(FlatBuffers.Offset<FbWorldCommandItemDraftEnd>);

                StartFbWorldCommandItemDraftEnd(builder);
                AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerHandle, context));
                AddDraftContextHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.draftContextHandle, context));
                AddDraftedItemHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.draftedItemHandle, context));

                return EndFbWorldCommandItemDraftEnd(builder);
            }
        }
        #endregion
    }
}
