/*
 * Carries a request to give an entity items or take them away, and converts it to and from a
 * FlatBuffers table so it can travel as a world command. A sender builds it through the checked
 * constructor, and Pack writes its six fields into a builder. On the receiving side, GetRoot wraps
 * the buffer, UnPack copies the fields into a fresh instance made with the parameterless
 * constructor, and Resolve applies it to the world state. The remove flag chooses between creating
 * an item into the inventory and removing a stack count from the paper doll location.
 */
using FlatBuffers;
using QFSW.QC;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatAddOrRemoveItems : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity, so an instance made by the parameterless constructor has no
        /// usable target until UnPackTo fills it.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private EntityType itemType;
        /// <summary>
        /// Initialised to empty, but UnPackTo sets it to null when the buffer has no id field, and
        /// Pack then leaves the field out again.
        /// </summary>
        private string itemDataId = "";
        private int stackCount;
        private int lootLevel;
        private bool remove;
        
        /// <summary>
        /// UnPack calls this constructor and then has UnPackTo overwrite all six fields, so the
        /// field initializers only matter before that.
        /// </summary>
        public WorldCommandCheatAddOrRemoveItems() { /* Required for automated deserialization */ }
        
        /// <summary>
        /// The asserts state the contract: a valid entity, a non-None item type, a non-blank data
        /// id, and a stack count and loot level of zero or more. The values are then stored as
        /// given, with no clamping here.
        /// </summary>
        public WorldCommandCheatAddOrRemoveItems( EntityHandle setEntHandle, EntityType setItemType, string setEquipmentDataId, int setStackCount, int setLootLevel, bool setRemove )
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setItemType != EntityType.None, "Expected setItemType to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setEquipmentDataId), "Expected setEquipmentDataId to be valid");
            Log.Assert(LogGroups.Gameplay, setStackCount >= 0, "Expected setStackCount to be valid");
            Log.Assert(LogGroups.Gameplay, setLootLevel >= 0, "Expected setLootLevel to be valid");
            entityHandle = setEntHandle;
            itemType = setItemType;
            itemDataId = setEquipmentDataId;
            stackCount = setStackCount;
            lootLevel = setLootLevel;
            remove = setRemove;
        }
        
        /// <summary>
        /// Ties this command to its table type in FbWorldCommandType, which is the type that Pack
        /// and GetRoot below read and write.
        /// </summary>
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatAddOrRemoveItems;
        }
        
        /// <summary>
        /// Both overrides return constant true, so every instance of this command is marked as
        /// sendable from a client and as a client cheat.
        /// </summary>
        public override bool CanBeSentFromClient() { return true; }

        public override bool IsCheatFromClient() { return true; }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            // When adding, the stack count and loot level go to item creation. When removing, only
            // the data id and stack count are used, and the removal is aimed at the Paperdoll
            // location type.
            if( !remove )
            {
                // The item is created from the data id as
                // given. If an item is already on the paper doll, the new one may be swapped with
                // it rather than stacked in the inventory.
                InventoryDBHelper.CreateItemAndAddToInventoryOrSwapWithPaperDollItem( entityHandle, EntityHandle.InvalidEntity, itemDataId, stackCount, lootLevel, null, null, worldEngine, worldState, assetLibrary, worldStateChanges, false, false );
            }
            else
            {
                InventoryDBHelper.TryToRemoveItemFromLocationType(entityHandle, itemDataId, stackCount, true, InventoryLocationType.Paperdoll, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Read-only view over a serialized table in a ByteBuffer, which copies nothing until
        /// UnPack. Its six fields sit in slots 0 to 5, whose vtable offsets are 4, 6, 8, 10, 12 and
        /// 14 (4 + 2 × slot).
        /// </summary>
        public struct FbWorldCommandCheatAddOrRemoveItems : IFlatbufferObject
        {
            private Table __p;
            
            public ByteBuffer ByteBuffer => __p.bb;
            
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            
            public static WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems GetRootAsFbWorldCommandCheatAddOrRemoveItems(ByteBuffer _bb) => GetRootAsFbWorldCommandCheatAddOrRemoveItems(_bb, new WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems());
            /// <summary>
            /// The four bytes at the buffer position hold the root table's offset from that
            /// position. For example, position 0 holding 24 puts the table at byte 24.
            /// </summary>
            public static WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems GetRootAsFbWorldCommandCheatAddOrRemoveItems(ByteBuffer _bb, WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems obj ) => obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);

            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            
            public WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }
        
            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    // __offset returns 0 when the field has no vtable entry, and the getter then
                    // yields null instead of a struct view.
                    int o = __p.__offset(4);
                    return (o != 0) ? new EntityHandle.FbEntityHandle?(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : null;
                }
            }
            public byte ItemType
            {
                get
                {
                    int o = __p.__offset(6);
                    // The builder skips a field equal to its default, so an absent field reads as
                    // 0, which UnPackTo casts back to the EntityType whose value is 0.
                    return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0;
                }
            }
            public string ItemDataId
            {
                get
                {
                    int o = __p.__offset(8);
                    // Returns null, not an empty string, when the id was never written.
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            /// <summary>
            /// Gives the raw UTF-8 bytes of the slot-2 string without decoding them.
            /// </summary>
            public ArraySegment<byte>? GetItemDataIdBytes() { return __p.__vector_as_arraysegment(8); }
            public byte[] GetItemDataIdArray() { return __p.__vector_as_array<byte>(8); }
            
            public int StackCount
            {
                get
                {
                    int o = __p.__offset(10);
                    // Zero is both the builder default and the absent-field result, so a stack
                    // count of 0 round-trips without taking space in the buffer.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }
            public int LootLevel
            {
                get
                {
                    int o = __p.__offset(12);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }
            public bool Remove
            {
                get
                {
                    int o = __p.__offset(14);
                    // Any nonzero byte reads as true, and an absent field reads as false.
                    return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos);
                }
            }
            /// <summary>
            /// The caller passes a string offset that has already been written, because strings
            /// cannot be created while a table is open. The entity handle is a struct, so it is
            /// packed here between StartTable and EndTable, as FlatBuffers requires structs to be
            /// written inline. Each Add call names its own slot index, so the call order changes
            /// layout and padding but not which field gets which value.
            /// </summary>
            public static Offset<WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems> CreateFbWorldCommandCheatAddOrRemoveItems(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle entityHandle = default(EntityHandle), byte itemType = 0, StringOffset itemDataIdOffset = default(StringOffset), int stackCount = 0, int lootLevel = 0, bool remove = false)
            {
                builder.StartTable(6);
                WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.AddLootLevel(builder, lootLevel);
                WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.AddStackCount(builder, stackCount);
                WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.AddItemDataId(builder, itemDataIdOffset);
                WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.AddRemove(builder, remove);
                WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.AddItemType(builder, itemType);
                return WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.EndFbWorldCommandCheatAddOrRemoveItems(builder);
            }
        
            public static void StartFbWorldCommandCheatAddOrRemoveItems(FlatBufferBuilder builder) { builder.StartTable(6); }
            /// <summary>
            /// Each adder skips the write when the value equals the default given as its last
            /// argument, which is why absent fields read back as defaults.
            /// </summary>
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddItemType(FlatBufferBuilder builder, byte itemType) { builder.AddByte(1, itemType, 0); }
            public static void AddItemDataId(FlatBufferBuilder builder, StringOffset itemDataIdOffset) { builder.AddOffset(2, itemDataIdOffset.Value, 0); }
            public static void AddStackCount(FlatBufferBuilder builder, int stackCount) { builder.AddInt(3, stackCount, 0); }
            public static void AddLootLevel(FlatBufferBuilder builder, int lootLevel) { builder.AddInt(4, lootLevel, 0); }
            public static void AddRemove(FlatBufferBuilder builder, bool remove) { builder.AddBool(5, remove, false); }
            public static Offset<WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems> EndFbWorldCommandCheatAddOrRemoveItems(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems>(o);
            }
            
            public WorldCommandCheatAddOrRemoveItems UnPack()
            {
                var _o = new WorldCommandCheatAddOrRemoveItems();
                this.UnPackTo(_o);
                return _o;
            }
            
            public WorldCommandCheatAddOrRemoveItems UnPackTo(WorldCommandCheatAddOrRemoveItems _o)
            {
                // A missing handle becomes a default-constructed EntityHandle, not the
                // InvalidEntity that the field initializer gives.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
                _o.itemType = (EntityType) this.ItemType;
                _o.itemDataId = this.ItemDataId;
                _o.stackCount = this.StackCount;
                _o.lootLevel = this.LootLevel;
                _o.remove = this.Remove;
                return _o;
            }
            
            public static Offset<WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems> Pack(FlatBufferBuilder builder, WorldCommandCheatAddOrRemoveItems _o, IFlatBufferContext context)
            {
                // A null command writes nothing to the builder and returns the zero offset.
                if (_o == null)
                {
                    return default(Offset<WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems>);
                }
                // The string is written before CreateFbWorldCommandCheatAddOrRemoveItems opens the
                // table. A null id is left out and reads back as null, while an empty id is
                // written and reads back as empty.
                var _itemDataId = _o.itemDataId == null ? default(StringOffset) : builder.CreateString(_o.itemDataId);
                // The byte cast keeps only the low eight bits of the item type, so only EntityType
                // values from 0 to 255 come back unchanged from UnPackTo. For example, 300 reads
                // back as 44.
                return WorldCommandCheatAddOrRemoveItems.FbWorldCommandCheatAddOrRemoveItems.CreateFbWorldCommandCheatAddOrRemoveItems(
                  builder,
                  context,
                  _o.entityHandle,
                  (byte)_o.itemType,
                  _itemDataId,
                  _o.stackCount,
                  _o.lootLevel,
                  _o.remove);
            }
        }
    }
}
