/*
 * Asks the world to drop a lootable item at the position of a given unit, and serializes that
 * request as a two-field FlatBuffers table. Pack writes the owner handle and item data id, and
 * GetRoot with UnPack restores them into an instance made with the parameterless constructor.
 * Resolve looks the id up in the asset library and, when that finds an ILootable, spawns it as
 * loot at the owner's current board position.
 */
using FlatBuffers;
using QFSW.QC;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatSpawnItem : WorldCommand
    {
        /// <summary>
        /// Used both as the unit whose position sets the spawn point and as the owner passed to
        /// SpawnLootItem.
        /// </summary>
        private EntityHandle ownerUnitHandle = EntityHandle.InvalidEntity;
        private string itemDataId = string.Empty;
        
        public WorldCommandCheatSpawnItem() { /* Required for automated deserialization */ }
        
        /// <summary>
        /// Only the handle is asserted. The id is stored unchecked and is first tested by the asset
        /// lookup in Resolve.
        /// </summary>
        public WorldCommandCheatSpawnItem( EntityHandle setOwnerUnitHandle, string setItemDataId )
        {
            Log.Assert(LogGroups.Gameplay, setOwnerUnitHandle.IsValid, "Expected setEntHandle to be valid");
            ownerUnitHandle = setOwnerUnitHandle;
            itemDataId = setItemDataId;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatSpawnItem;
        }
        
        /// <summary>
        /// Constant true for both overrides, so every instance is sendable from a client and
        /// flagged as a client cheat.
        /// </summary>
        public override bool CanBeSentFromClient() { return true; }

        public override bool IsCheatFromClient() { return true; }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            var worldBoardRo = worldState.GetWorldBoardDBRo();
            var navigationRo = worldEngine.GetNavigationRo();
            // The position is read once, from the read-only board view, before spawning, so the
            // loot is placed where the owner stands when the command resolves.
            var targetLocation = worldBoardRo.GetEntityPosition( ownerUnitHandle );
            // When TryGetData reports failure for this id as an ILootable, the command ends with
            // no change to the world and reports no error from here.
            if( assetLibrary.TryGetData(itemDataId, out ILootable ilootable) )
            {
                InteractableHelper.SpawnLootItem( ownerUnitHandle, ilootable, targetLocation, worldEngine, worldState, assetLibrary, worldStateChanges );
            }
        }
        
        /// <summary>
        /// Zero-copy view over the table, with OwnerUnitHandle in slot 0 (vtable offset 4) and
        /// ItemDataId in slot 1 (offset 6).
        /// </summary>
        public struct FbWorldCommandCheatSpawnItem : IFlatbufferObject
        {
            private Table __p;
            
            public ByteBuffer ByteBuffer => __p.bb;
            
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            
            public static WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem GetRootAsFbWorldCommandCheatSpawnItem(ByteBuffer _bb) => GetRootAsFbWorldCommandCheatSpawnItem(_bb, new WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem());
            public static WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem GetRootAsFbWorldCommandCheatSpawnItem(ByteBuffer _bb, WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem obj ) => obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);

            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            
            public WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }
        
            public EntityHandle.FbEntityHandle? OwnerUnitHandle
            {
                get
                {
                    int o = __p.__offset(4);
                    // An absent handle reads as null, and UnPackTo then substitutes a
                    // default-constructed EntityHandle.
                    return (o != 0) ? new EntityHandle.FbEntityHandle?(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : null;
                }
            }
            public string ItemDataId
            {
                get
                {
                    int o = __p.__offset(6);
                    // Returns null when the id was not written, which is what Pack does for a null
                    // itemDataId.
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetItemDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetItemDataIdArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// The id string must already be in the builder, while the owner handle struct is
            /// packed inline after StartTable, as FlatBuffers requires for structs.
            /// </summary>
            public static Offset<WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem> CreateFbWorldCommandCheatSpawnItem(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle ownerUnitHandle = default(EntityHandle), StringOffset itemDataIdOffset = default(StringOffset))
            {
                builder.StartTable(2);
                WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem.AddItemDataId(builder, itemDataIdOffset);
                WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem.AddOwnerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerUnitHandle, context));
                return WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem.EndFbWorldCommandCheatSpawnItem(builder);
            }
        
            public static void StartFbWorldCommandCheatSpawnItem(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddOwnerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerUnitHandleOffset) { builder.AddStruct(0, ownerUnitHandleOffset.Value, 0); }
            /// <summary>
            /// Offset 0 is the default, so a default StringOffset leaves the id field out of the
            /// table.
            /// </summary>
            public static void AddItemDataId(FlatBufferBuilder builder, StringOffset itemDataIdOffset) { builder.AddOffset(1, itemDataIdOffset.Value, 0); }
            public static Offset<WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem> EndFbWorldCommandCheatSpawnItem(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem>(o);
            }
            
            public WorldCommandCheatSpawnItem UnPack()
            {
                var _o = new WorldCommandCheatSpawnItem();
                this.UnPackTo(_o);
                return _o;
            }
            
            public WorldCommandCheatSpawnItem UnPackTo(WorldCommandCheatSpawnItem _o)
            {
                _o.ownerUnitHandle = this.OwnerUnitHandle.HasValue ? this.OwnerUnitHandle.Value.UnPack() : new EntityHandle();
                // Replaces the string.Empty initializer with null when the field is missing.
                _o.itemDataId = this.ItemDataId;
                return _o;
            }
            
            public static Offset<WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem> Pack(FlatBufferBuilder builder, WorldCommandCheatSpawnItem _o, IFlatBufferContext context)
            {
                if (_o == null)
                {
                    return default(Offset<WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem>);
                }
                // The string is created before the table is opened. An empty id still gets a
                // string written, so it reads back as empty rather than null.
                var _itemDataId = _o.itemDataId == null ? default(StringOffset) : builder.CreateString(_o.itemDataId);
                return WorldCommandCheatSpawnItem.FbWorldCommandCheatSpawnItem.CreateFbWorldCommandCheatSpawnItem(
                  builder,
                  context,
                  _o.ownerUnitHandle,
                  _itemDataId);
            }
        }
    }
}
