/*
 * Defines four client-sendable ping commands: world position, ability hotbar slot, inventory
 * hotbar item and target entity. Each command carries the pinging entity's handle and one payload
 * value. Each command also names that entity as the only player whose client may send it, and
 * accepts any payload without checking it. Resolve leaves the world state untouched and only
 * records a matching WorldStateChangePing object in the change list. Each nested FlatBuffers
 * struct stores both values as inline struct fields. Pack must therefore write each struct between
 * StartTable and the matching Add call, and UnPackTo turns absent fields into default values.
 */
using System;
using FixedPointy;
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandPingWorldPosition : WorldCommand
    {
        /// <summary>
        /// Starts at FixVec2.Zero for a command built by the parameterless constructor. Decoding
        /// always replaces it, with new FixVec2() when the field is absent.
        /// </summary>
        private FixVec2 pingPosition = FixVec2.Zero;
        /// <summary>
        /// Starts as InvalidEntity. GetPlayerHandleCanOnlyBeSentByThisClient hands this value to
        /// the caller, which decides whether the sending client owns it.
        /// </summary>
        private EntityHandle sourceEntityHandle = EntityHandle.InvalidEntity;

        public WorldCommandPingWorldPosition() { }
        /// <summary>
        /// The handle and the position are stored as given. Neither is validated here or in
        /// IsValidCommandFromClient.
        /// </summary>
        public WorldCommandPingWorldPosition(EntityHandle sourceEntityHandle, FixVec2 pingPosition)
        {
            this.sourceEntityHandle = sourceEntityHandle;
            this.pingPosition = pingPosition;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandPingWorldPosition;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns the pinging entity as the one player whose client may send this command. The
        /// comparison with the actual sender happens in the caller, not in this class.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return sourceEntityHandle;
        }

        /// <summary>
        /// Always true. Apart from CanBeSentFromClient and the source-handle restriction, nothing
        /// about the position is checked against the world state.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }

        /// <summary>
        /// worldState is not modified. The method only adds a WorldStateChangePingWorldPosition
        /// holding the same two values, with false as the second argument to Add.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var worldStateChange = new WorldStateChangePingWorldPosition(sourceEntityHandle, pingPosition);
            worldStateChanges.Add(worldStateChange, false);
        }
        
        public struct FbWorldCommandPingWorldPosition : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition GetRootAsFbWorldCommandPingWorldPosition(ByteBuffer _bb) { return GetRootAsFbWorldCommandPingWorldPosition(_bb, new WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition()); }
            /// <summary>
            /// Reads the 32-bit root offset at Position and adds Position to find the table, then
            /// points the supplied struct at it. No copy of the buffer is made.
            /// </summary>
            public static WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition GetRootAsFbWorldCommandPingWorldPosition(ByteBuffer _bb, WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            public EntityHandle.FbEntityHandle? SourceEntityHandle { get {
                    // Struct fields are stored inline in the table, so the accessor points
                    // directly at o + bb_pos instead of following an offset. A missing vtable slot
                    // returns null.
                    int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec2.FbFixVec2? PingPosition { get {
            int o = __p.__offset(6); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            
            /// <summary>
            /// Two slots: index 0 for the source handle and index 1 for the ping position.
            /// </summary>
            public static void StartFbWorldCommandPingWorldPosition(FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// FlatBufferBuilder.AddStruct requires the struct to be the object written most
            /// recently. For that reason Pack serializes each struct immediately before the Add
            /// call that takes its offset.
            /// </summary>
            public static void AddSourceEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> sourceEntityHandleOffset) { builder.AddStruct(0, sourceEntityHandleOffset.Value, 0); }
            public static void AddPingPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> pingPositionOffset) { builder.AddStruct(1, pingPositionOffset.Value, 0); }
            
            public static Offset<WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition> EndFbWorldCommandPingWorldPosition(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition>(o);
            }
            
            public WorldCommandPingWorldPosition UnPack() {
                var _o = new WorldCommandPingWorldPosition();
                return this.UnPackTo(_o);
            }

            public WorldCommandPingWorldPosition UnPackTo(WorldCommandPingWorldPosition _o) {
                // An absent field becomes new EntityHandle() rather than the InvalidEntity
                // initializer. UnPackTo overwrites the field in every case, so the initializer
                // never survives decoding.
                _o.sourceEntityHandle = SourceEntityHandle == null ? new EntityHandle() : SourceEntityHandle.Value.UnPack();
                // An absent position becomes new FixVec2(). When present, the FlatBuffers struct
                // is unpacked into a FixVec2 value.
                _o.pingPosition = PingPosition == null ? new FixedPointy.FixVec2() : PingPosition.Value.UnPack();
                return _o;
            }

            public static Offset<WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition> Pack(FlatBufferBuilder builder, WorldCommandPingWorldPosition _o, IFlatBufferContext context)
            {
                // A null command returns the default offset without starting a table. This keeps
                // the builder out of an unfinished table.
                if (_o == null) return default(Offset<WorldCommandPingWorldPosition.FbWorldCommandPingWorldPosition>);

                // The steps must run in this order: StartTable, pack a struct, add it, pack the
                // next struct, add it, EndTable. Packing both structs before either Add would
                // break the inline-struct requirement of AddStruct.
                StartFbWorldCommandPingWorldPosition(builder);
                AddSourceEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.sourceEntityHandle, context));
                AddPingPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, _o.pingPosition, context));
                return EndFbWorldCommandPingWorldPosition(builder);
            }
        }
    }
    
    public class WorldCommandPingAbilityHotbar : WorldCommand
    {
        private EntityHandle sourceEntityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts as the Invalid handle. Decoding replaces it with the result of an explicit
        /// conversion from the unpacked FlatBuffers handle.
        /// </summary>
        private WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;

        public WorldCommandPingAbilityHotbar() { }
        /// <summary>
        /// Pairs the pinging entity with the ability-in-use handle that the hotbar ping refers to.
        /// Neither value is checked against the world state.
        /// </summary>
        public WorldCommandPingAbilityHotbar(EntityHandle sourceEntityHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle)
        {
            this.sourceEntityHandle = sourceEntityHandle;
            this.abilityHandle = abilityHandle;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandPingAbilityHotbar;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// As with the other pings, the source handle limits which client may send this command.
        /// The ability handle is not checked for ownership.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return sourceEntityHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }

        /// <summary>
        /// Records a WorldStateChangePingAbilityHotbar carrying the source and ability handles. Add
        /// receives false, and the world state itself is left unchanged.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var worldStateChange = new WorldStateChangePingAbilityHotbar(sourceEntityHandle, abilityHandle);
            worldStateChanges.Add(worldStateChange, false);
        }
        
        public struct FbWorldCommandPingAbilityHotbar : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar GetRootAsFbWorldCommandPingAbilityHotbar(ByteBuffer _bb) { return GetRootAsFbWorldCommandPingAbilityHotbar(_bb, new WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar()); }
            /// <summary>
            /// Root lookup for a buffer whose root is this table. The offset at Position is
            /// relative to Position itself.
            /// </summary>
            public static WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar GetRootAsFbWorldCommandPingAbilityHotbar(ByteBuffer _bb, WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            public EntityHandle.FbEntityHandle? SourceEntityHandle { get {
                    int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Written with Nullable&lt;&gt; instead of the ? suffix, but it is the same nullable
            /// inline-struct accessor as SourceEntityHandle. A missing slot 6 gives null.
            /// </summary>
            public Nullable<FbHandleAbilityInUse> AbilityHandle { get {
                int o = __p.__offset(6); return o != 0 ? (FbHandleAbilityInUse?)(new FbHandleAbilityInUse()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            
            public static void StartFbWorldCommandPingAbilityHotbar(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddSourceEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> sourceEntityHandleOffset) { builder.AddStruct(0, sourceEntityHandleOffset.Value, 0); }
            /// <summary>
            /// Slot 1 holds the ability handle as an inline struct. As with slot 0, its offset must
            /// come from a struct written just before this call.
            /// </summary>
            public static void AddAbilityHandle(FlatBufferBuilder builder, Offset<FbHandleAbilityInUse> abilityHandleOffset) { builder.AddStruct(1, abilityHandleOffset.Value, 0); }
            public static Offset<WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar> EndFbWorldCommandPingAbilityHotbar(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar>(o);
            }
            
            public WorldCommandPingAbilityHotbar UnPack() {
                var _o = new WorldCommandPingAbilityHotbar();
                return this.UnPackTo(_o);
            }

            public WorldCommandPingAbilityHotbar UnPackTo(WorldCommandPingAbilityHotbar _o) {
                _o.sourceEntityHandle = SourceEntityHandle == null ? new EntityHandle() : SourceEntityHandle.Value.UnPack();
                // When the field is absent, AbilityHandle?.UnPack() yields null. That null then
                // passes through the explicit conversion to WorldHandle.Handle<AbilityInUse>,
                // unlike the entity handle, which falls back to new EntityHandle().
                _o.abilityHandle = (WorldHandle.Handle<WorldHandle.AbilityInUse>)AbilityHandle?.UnPack();
                return _o;
            }
            
            public static Offset<WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar> Pack(FlatBufferBuilder builder, WorldCommandPingAbilityHotbar _o, IFlatBufferContext context)
            {
                // A null command produces the default offset and writes nothing to the builder.
                if (_o == null) return default(Offset<WorldCommandPingAbilityHotbar.FbWorldCommandPingAbilityHotbar>);

                StartFbWorldCommandPingAbilityHotbar(builder);
                AddSourceEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.sourceEntityHandle, context));
                // The command's handle goes through an explicit conversion to
                // FbHandleAbilityInUseT before packing. The struct is written inline right before
                // AddAbilityHandle, as AddStruct requires.
                AddAbilityHandle(builder, FbHandleAbilityInUse.Pack(builder, (FbHandleAbilityInUseT)_o.abilityHandle, context));
                return EndFbWorldCommandPingAbilityHotbar(builder);
            }
        }
    }

    public class WorldCommandPingInventoryHotbar : WorldCommand
    {
        private EntityHandle sourceEntityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts as InvalidEntity. It identifies the pinged inventory item as an entity, not as a
        /// slot index.
        /// </summary>
        private EntityHandle itemHandle = EntityHandle.InvalidEntity;

        public WorldCommandPingInventoryHotbar() { }
        /// <summary>
        /// Both arguments are entity handles, so swapping them would compile without error. The
        /// first one must be the pinging player.
        /// </summary>
        public WorldCommandPingInventoryHotbar(EntityHandle sourceEntityHandle, EntityHandle itemHandle)
        {
            this.sourceEntityHandle = sourceEntityHandle;
            this.itemHandle = itemHandle;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandPingInventoryHotbar;
        }
                
        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Only the source handle is returned. The item handle is not compared with the sender, so
        /// any item handle is accepted.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return sourceEntityHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }
        
        /// <summary>
        /// Adds a WorldStateChangePingInventoryHotbar holding the source and item handles, with
        /// false passed to Add.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var worldStateChange = new WorldStateChangePingInventoryHotbar(sourceEntityHandle, itemHandle);
            worldStateChanges.Add(worldStateChange, false);
        }
        
        public struct FbWorldCommandPingInventoryHotbar : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar GetRootAsFbWorldCommandPingInventoryHotbar(ByteBuffer _bb) { return GetRootAsFbWorldCommandPingInventoryHotbar(_bb, new WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar()); }
            public static WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar GetRootAsFbWorldCommandPingInventoryHotbar(ByteBuffer _bb, WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            public EntityHandle.FbEntityHandle? SourceEntityHandle { get {
                    // Slot 4 is the source handle, read inline. A missing slot gives null, and
                    // UnPackTo turns that null into new EntityHandle().
                    int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? ItemHandle { get {
                // Same layout as SourceEntityHandle but reads vtable slot 6 (field index 1).
                int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            
            /// <summary>
            /// Two slots for the two entity-handle structs.
            /// </summary>
            public static void StartFbWorldCommandPingInventoryHotbar(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddSourceEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> sourceEntityHandleOffset) { builder.AddStruct(0, sourceEntityHandleOffset.Value, 0); }
            public static void AddItemHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> itemHandleOffset) { builder.AddStruct(1, itemHandleOffset.Value, 0); }
            public static Offset<WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar> EndFbWorldCommandPingInventoryHotbar(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar>(o);
            }
            
            public WorldCommandPingInventoryHotbar UnPack() {
                var _o = new WorldCommandPingInventoryHotbar();
                return this.UnPackTo(_o);
            }

            public WorldCommandPingInventoryHotbar UnPackTo(WorldCommandPingInventoryHotbar _o) {
                _o.sourceEntityHandle = SourceEntityHandle == null ? new EntityHandle() : SourceEntityHandle.Value.UnPack();
                // An absent item handle becomes new EntityHandle(), the same fallback used for the
                // source handle.
                _o.itemHandle = ItemHandle == null ? new EntityHandle() : ItemHandle.Value.UnPack();
                return _o;
            }

            public static Offset<WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar> Pack(FlatBufferBuilder builder, WorldCommandPingInventoryHotbar _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandPingInventoryHotbar.FbWorldCommandPingInventoryHotbar>);

                // Each EntityHandle struct is packed right before its Add call, because AddStruct
                // rejects a struct that was not the object written most recently.
                StartFbWorldCommandPingInventoryHotbar(builder);
                AddSourceEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.sourceEntityHandle, context));
                AddItemHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.itemHandle, context));
                return EndFbWorldCommandPingInventoryHotbar(builder);
            }
        }
    }
    
    public class WorldCommandPingTargetEntity : WorldCommand
    {
        private EntityHandle sourceEntityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts as InvalidEntity. It identifies the entity being pinged, which may be any entity
        /// the client names.
        /// </summary>
        private EntityHandle targetEntityHandle = EntityHandle.InvalidEntity;

        public WorldCommandPingTargetEntity() { }
        /// <summary>
        /// Source first, then target. Both are entity handles, so the order of the arguments is not
        /// checked by the type system.
        /// </summary>
        public WorldCommandPingTargetEntity(EntityHandle sourceEntityHandle, EntityHandle targetEntityHandle)
        {
            this.sourceEntityHandle = sourceEntityHandle;
            this.targetEntityHandle = targetEntityHandle;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandPingTargetEntity;
        }
                
        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        /// <summary>
        /// Restricts sending to the client of the pinging entity. The target handle plays no part
        /// in that restriction.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return sourceEntityHandle;
        }

        /// <summary>
        /// Always true. The target entity is not checked for existence or visibility here.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }
        
        /// <summary>
        /// Adds a WorldStateChangePingTargetEntity with the source and target handles. false is
        /// passed to Add and the world state is not modified.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var worldStateChange = new WorldStateChangePingTargetEntity(sourceEntityHandle, targetEntityHandle);
            worldStateChanges.Add(worldStateChange, false);
        }

        public struct FbWorldCommandPingTargetEntity : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity GetRootAsFbWorldCommandPingTargetEntity(ByteBuffer _bb) { return GetRootAsFbWorldCommandPingTargetEntity(_bb, new WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity()); }
            /// <summary>
            /// Returns a view over the root table in _bb. The struct keeps a reference to the
            /// buffer, so the buffer must stay unchanged while the view is in use.
            /// </summary>
            public static WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity GetRootAsFbWorldCommandPingTargetEntity(ByteBuffer _bb, WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            public EntityHandle.FbEntityHandle? SourceEntityHandle { get {
                    int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? TargetEntityHandle { get {
                // Reads the target handle inline from slot 6. An absent field gives null.
                int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            
            public static void StartFbWorldCommandPingTargetEntity(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddSourceEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> sourceEntityHandleOffset) { builder.AddStruct(0, sourceEntityHandleOffset.Value, 0); }
            /// <summary>
            /// Field index 1, the target handle. Its offset must be that of a struct written
            /// immediately before this call.
            /// </summary>
            public static void AddTargetEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> targetEntityHandleOffset) { builder.AddStruct(1, targetEntityHandleOffset.Value, 0); }
            public static Offset<WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity> EndFbWorldCommandPingTargetEntity(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity>(o);
            }
            
            public WorldCommandPingTargetEntity UnPack() {
                var _o = new WorldCommandPingTargetEntity();
                return this.UnPackTo(_o);
            }

            public WorldCommandPingTargetEntity UnPackTo(WorldCommandPingTargetEntity _o) {
                _o.sourceEntityHandle = SourceEntityHandle == null ? new EntityHandle() : SourceEntityHandle.Value.UnPack();
                // Both handles fall back to new EntityHandle() when absent, so a table missing
                // both fields decodes to two default handles.
                _o.targetEntityHandle = TargetEntityHandle == null ? new EntityHandle() : TargetEntityHandle.Value.UnPack();
                return _o;
            }

            public static Offset<WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity> Pack(FlatBufferBuilder builder, WorldCommandPingTargetEntity _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandPingTargetEntity.FbWorldCommandPingTargetEntity>);

                // The same StartTable, pack, add, pack, add, EndTable sequence as the other pings.
                // Reordering these calls would break the inline-struct requirement of AddStruct.
                StartFbWorldCommandPingTargetEntity(builder);
                AddSourceEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.sourceEntityHandle, context));
                AddTargetEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.targetEntityHandle, context));
                return EndFbWorldCommandPingTargetEntity(builder);
            }
        }
    }
}
