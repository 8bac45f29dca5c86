/*
 * Carries a request to cancel a pending item swap for one unit, naming the unit and, optionally,
 * the loot involved. It travels as a FlatBuffers table: the nested struct reads fields from a
 * ByteBuffer, UnPack copies them into the command's private fields, and Pack writes them back
 * through a builder. IsValidCommandFromClient and Resolve both call CheckValidity, so the state at
 * resolution is checked again. If that check passes and a loot handle is set, Resolve queues one
 * WorldStateChangeItemSwapCanceled.
 */
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.Logging;

namespace LansaLix.Ares
{
    public class WorldCommandCancelItemSwap : WorldCommand
    {
        /// <summary>
        /// Empty constructor used by UnPack; the fields keep their Invalid initial values until
        /// UnPackTo overwrites them.
        /// </summary>
        public WorldCommandCancelItemSwap()
        {
        }

        /// <summary>
        /// Only the owner is asserted valid. setLootEntHandle may be EntityHandle.InvalidEntity, in
        /// which case validation skips the loot lookup and Resolve adds no change.
        /// </summary>
        public WorldCommandCancelItemSwap(EntityHandle setUnitEntHandle, EntityHandle setLootEntHandle)
        {
            Log.Assert(LogGroups.Gameplay, setUnitEntHandle.IsValid, "Expected setUnitEntHandle to be valid");
            this.ownerEntHandle = setUnitEntHandle;
            this.canceledLootHandle = setLootEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCancelItemSwap;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns the owner unit's handle, binding the command to the same player whose swap it
        /// cancels.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return ownerEntHandle;
        }

        public override bool IsPredicted()
        {
            return true; // We need it to be predicted or else we notice the delay.
        }

        public override WorldCommandId GetWorldCommandId()
        {
            return this.worldCommandId;
        }

        public override void SetWorldCommandId(WorldCommandId setWorldCommandId)
        {
            this.worldCommandId = setWorldCommandId;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            return CheckValidity(worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Fails when the owner entity is not in the EntityDB, or when a valid loot handle's data
        /// id has no ILootable in the asset library. An invalid loot handle is not an error. For
        /// example, with the owner present and canceledLootHandle invalid, it returns true without
        /// reading the LootDB.
        /// </summary>
        private bool CheckValidity(WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            EntityDB.IReadonly entityDb = worldStateRo.GetEntityDBRo();
            LootDB.IReadonly lootDB = worldStateRo.GetLootDBRo();

            if (!entityDb.GetHasEntity(ownerEntHandle))
            {
                Log.MaliciousBytesError(LogType.Error, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} does not have ownerEntHandle [DDI] {1}", nameof(EntityDB), ownerEntHandle));
                return false;
            }
            
            if (this.canceledLootHandle.IsValid)
            {
                string lootDataId = lootDB.GetItemDataId(canceledLootHandle);
                if (!assetLibrary.TryGetData(lootDataId, out SharedSOs.ILootable canceledLoot))
                {
                    Log.Warning(LogGroups.Gameplay, string.Format("WorldCommandCancelLootPickup: loot not found for canceledLootHandle [DDI] {0}", canceledLootHandle));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns with no change when CheckValidity fails on the current state. The change is only
        /// queued into worldStateChanges, not applied here, and takes its id from
        /// worldEngine.CreateWscId.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (!CheckValidity(worldState, assetLibrary))
            {
                return;
            }

            if(canceledLootHandle.IsValid)
            {
                worldStateChanges.Add(new WorldStateChangeItemSwapCanceled(ownerEntHandle, canceledLootHandle, worldEngine.CreateWscId(typeof(WorldStateChangeItemSwapCanceled))));
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}-OwnerEntHandle:{1}-canceledLootHandle:{2}-OptionalInventoryToDropHandle", nameof(WorldCommandCancelItemSwap), ownerEntHandle, canceledLootHandle);
        }

        /// <summary>
        /// Read view over one serialized command: __p holds the table position and buffer, and each
        /// property looks its field up through the vtable on every access.
        /// </summary>
        public struct FbWorldCommandCancelItemSwap : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCancelItemSwap GetRootAsFbWorldCommandCancelItemSwap(ByteBuffer _bb) { return GetRootAsFbWorldCommandCancelItemSwap(_bb, new FbWorldCommandCancelItemSwap()); }
            /// <summary>
            /// The first int at the buffer's Position is the root table's offset relative to that
            /// Position; e.g. Position 0 and a stored 12 place the table at byte 12.
            /// </summary>
            public static FbWorldCommandCancelItemSwap GetRootAsFbWorldCommandCancelItemSwap(ByteBuffer _bb, FbWorldCommandCancelItemSwap obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCancelItemSwap __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offsets 4, 6 and 8 are slots 0, 1 and 2 (4 + 2 × slot), matching the slot
            /// indexes in the Add methods below. An offset of 0 means the field is absent and the
            /// property returns null.
            /// </summary>
            public LansaLix.Ares.EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public LansaLix.Ares.EntityHandle.FbEntityHandle? CanceledLootHandle { get { int o = __p.__offset(6); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public LansaLix.Ares.WorldCommandId.FbWorldCommandId? WorldCommandId { get { int o = __p.__offset(8); return o != 0 ? (LansaLix.Ares.WorldCommandId.FbWorldCommandId?)(new LansaLix.Ares.WorldCommandId.FbWorldCommandId()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            /// <summary>
            /// A table is built as StartFbWorldCommandCancelItemSwap, then the Add calls, then
            /// EndFbWorldCommandCancelItemSwap; StartTable(3) reserves the three slots.
            /// </summary>
            public static void StartFbWorldCommandCancelItemSwap(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
            public static void AddCanceledLootHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> canceledLootHandleOffset) { builder.AddStruct(1, canceledLootHandleOffset.Value, 0); }
            public static void AddWorldCommandId(FlatBufferBuilder builder, Offset<LansaLix.Ares.WorldCommandId.FbWorldCommandId> worldCommandIdOffset) { builder.AddStruct(2, worldCommandIdOffset.Value, 0); }
            public static Offset<FbWorldCommandCancelItemSwap> EndFbWorldCommandCancelItemSwap(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCancelItemSwap>(o);
            }
            public WorldCommandCancelItemSwap UnPack()
            {
                var _o = new WorldCommandCancelItemSwap();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// As a nested type it sets the command's private fields directly. An absent field
            /// becomes the type's default value rather than the Invalid initializer.
            /// </summary>
            public WorldCommandCancelItemSwap UnPackTo(WorldCommandCancelItemSwap _o)
            {
                _o.ownerEntHandle = this.OwnerEntHandle.HasValue? this.OwnerEntHandle.Value.UnPack() : default;
                _o.canceledLootHandle = this.CanceledLootHandle.HasValue? this.CanceledLootHandle.Value.UnPack() : default;
                _o.worldCommandId = this.WorldCommandId.HasValue? this.WorldCommandId.Value.UnPack() : default;
                return _o;
            }

            /// <summary>
            /// A null command yields a default offset and writes nothing. Each handle is packed
            /// while the table is open, since struct fields are stored inline in it.
            /// </summary>
            public static Offset<LansaLix.Ares.WorldCommandCancelItemSwap.FbWorldCommandCancelItemSwap> Pack(FlatBufferBuilder builder, WorldCommandCancelItemSwap _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<LansaLix.Ares.WorldCommandCancelItemSwap.FbWorldCommandCancelItemSwap>);
                StartFbWorldCommandCancelItemSwap(builder);
                AddOwnerEntHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.ownerEntHandle, context));
                AddCanceledLootHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.canceledLootHandle, context));
                AddWorldCommandId(builder, LansaLix.Ares.WorldCommandId.FbWorldCommandId.Pack(builder, _o.worldCommandId, context));
                return EndFbWorldCommandCancelItemSwap(builder);
            }
        }

        /// <summary>
        /// These three fields are the whole serialized state; CheckValidity, Resolve and ToString
        /// read only these.
        /// </summary>
        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
        private EntityHandle canceledLootHandle = EntityHandle.InvalidEntity;
        private WorldCommandId worldCommandId = WorldCommandId.Invalid;
    }
}
