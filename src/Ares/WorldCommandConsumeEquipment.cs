/*
 * Lets a client ask the world to consume the equipment item held in one of its player's inventory
 * slots. IsValidCommandFromClient accepts the command only when the player is in the unit combat
 * database, is not dead, and the inventory handle resolves to an item entity for that player.
 * Resolve passes both handles to InventoryDBHelper.HandleConsumeEquipment. The nested struct
 * carries the two handles as inline structs in a two-field FlatBuffers table, and Pack builds that
 * table directly with Start, Add and End.
 */
using LansaLix.Ares.WorldHandle;
using LansaLix.Logging;

namespace LansaLix.Ares
{
    public class WorldCommandConsumeEquipment : WorldCommand
    {
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Used only together with playerHandle, in both the item lookup in
        /// IsValidCommandFromClient and the call in Resolve.
        /// </summary>
        private Handle<Inventory> inventoryHandle = Handle<Inventory>.Invalid;

        public WorldCommandConsumeEquipment() { }

        public WorldCommandConsumeEquipment(EntityHandle setPlayerHandle, Handle<Inventory> setInventoryHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");
            Log.Assert(LogGroups.Gameplay, setInventoryHandle.IsValid, "Expected setInventoryHandle to be valid.");

            playerHandle = setPlayerHandle;
            inventoryHandle = setInventoryHandle;
        }

        public override bool CanBeSentFromClient() => true;
        /// <summary>
        /// Returns the same player that the checks and Resolve act on.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() => playerHandle;

        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandConsumeEquipment;

        /// <summary>
        /// Returns false at the first failed check. Only a missing player is logged, as an error
        /// that carries the handle; a dead player or a failed item lookup is rejected silently.
        /// </summary>
        public override bool IsValidCommandFromClient(
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            UnitCombatDB.IReadonly unitCombatRo = worldStateRo.GetUnitCombatDBRo();
            InventoryDB.IReadonly inventoryRo = worldStateRo.GetInventoryDBRo();

            if (!unitCombatRo.GetHasEntity(playerHandle))
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"Player not found in world [DDI] {playerHandle}");
                return false;
            }

            // This runs after the existence check, so GetIsDead is only asked about a player the
            // combat database holds.
            if (unitCombatRo.GetIsDead(playerHandle))
            {
                return false;
            }

            // An InvalidEntity result means no item entity was found for this player and inventory
            // handle, and the command is rejected.
            EntityHandle itemEntHandle = inventoryRo.GetItemEntityHandle(playerHandle, inventoryHandle, false);
            if (itemEntHandle == EntityHandle.InvalidEntity)
            {
                return false;
            }

            return true;
        }

        public override void Resolve(
            WorldEngine worldEngine,
            WorldState worldState,
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            // Nothing is checked here, because the preconditions live in IsValidCommandFromClient.
            InventoryDBHelper.HandleConsumeEquipment(playerHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public struct FbWorldCommandConsumeEquipment : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment GetRootAsFbWorldCommandConsumeEquipment(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandConsumeEquipment(_bb, new WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment()); }
            public static WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment GetRootAsFbWorldCommandConsumeEquipment(FlatBuffers.ByteBuffer _bb, WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Both getters return null when their field is absent (offset 0), and UnPackTo then
            /// applies its own fallback for each.
            /// </summary>
            public FbHandleInven? InventoryHandle { get { int o = __p.__offset(6); return o != 0 ? (FbHandleInven?)(new FbHandleInven()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            /// <summary>
            /// Two slots: 0 for the player handle and 1 for the inventory handle, matching the
            /// vtable offsets 4 and 6 that the getters read.
            /// </summary>
            public static void StartFbWorldCommandConsumeEquipment(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static void AddInventoryHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FbHandleInven> inventoryHandleOffset) { builder.AddStruct(1, inventoryHandleOffset.Value, 0); }
            public static FlatBuffers.Offset<WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment> EndFbWorldCommandConsumeEquipment(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment>(o);
            }
            public WorldCommandConsumeEquipment UnPack()
            {
                var _o = new WorldCommandConsumeEquipment();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandConsumeEquipment UnPackTo(WorldCommandConsumeEquipment _o)
            {
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                _o.inventoryHandle = (Handle<Inventory>)(this.InventoryHandle.HasValue ? this.InventoryHandle.Value.UnPack() : null);
                return _o;
            }
            public static FlatBuffers.Offset<WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandConsumeEquipment _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<WorldCommandConsumeEquipment.FbWorldCommandConsumeEquipment>);
                // Both values are structs serialized inline between Start and End. Nothing must be
                // created before the table opens, so Pack can start it at once.
                StartFbWorldCommandConsumeEquipment(builder);
                AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerHandle, context));
                AddInventoryHandle(builder, FbHandleInven.Pack(builder, (FbHandleInvenT)_o.inventoryHandle, context));
                return EndFbWorldCommandConsumeEquipment(builder);
            }
        }
    }
}
