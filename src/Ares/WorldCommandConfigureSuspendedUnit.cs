/*
 * Strips a unit of every inventory item and of its first-time loot. Clients may not send this
 * command. The command is either built with a checked, valid entity handle, or built empty and
 * filled by the nested FlatBuffers struct's UnPack. Resolve walks each inventory state the
 * InventoryDB holds for that entity and removes it through InventoryDBHelper, then clears the
 * unit's first-time loot in UnitCombatDB. The nested struct reads and writes the single
 * entity-handle field, so the command can be written into a FlatBuffers buffer and read back.
 */
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /** Configures the suspended unit */
    public class WorldCommandConfigureSuspendedUnit : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity. Only the checked constructor or UnPackTo replace it, and
        /// Resolve uses whatever is stored without checking it.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Left empty for UnPack, which creates the command this way and then sets entityHandle
        /// through UnPackTo.
        /// </summary>
        public WorldCommandConfigureSuspendedUnit()
        {
        }
        
        public WorldCommandConfigureSuspendedUnit(EntityHandle setEntHandle)
        {
            // The handle is checked here because Resolve acts on it unchecked.
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            this.entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandConfigureSuspendedUnit;
        }

        public override bool CanBeSentFromClient()
        {
            return false;
        }
        
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InventoryDB inventoryDB = worldState.GetInventoryDB();
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();

            // GetList puts the entity's inventory handles into a pooled list, and the loop walks
            // that list rather than the DB's own result while items are being removed. The list
            // lives only inside this using block.
            using (GenericPools.GetList(out List<WorldHandle.Handle<WorldHandle.Inventory>> deferredInventoryHandles, inventoryDB.GetInventoryStates(entityHandle)))
            {
                foreach (WorldHandle.Handle<WorldHandle.Inventory> inventoryHandle in deferredInventoryHandles)
                {
                    // Both trailing flags are passed as false. An entity with no inventory states
                    // skips the loop and goes straight to clearing first-time loot.
                    InventoryDBHelper.RemoveInventoryItem(entityHandle, inventoryHandle, worldEngine, worldState, assetLibrary, worldStateChanges, false, false);
                }

                // Runs after every removal has finished, and runs even when the entity held no
                // items.
                unitCombatDB.ClearAllFirstTimeLoot(entityHandle);
            }
        }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Member Design", "CA1051:VisibleFieldsShouldBeCapitalized")]
        public struct FbWorldCommandConfigureSuspendedUnit: IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit GetRootAsFbWorldCommandConfigureSuspendedUnit(ByteBuffer _bb) { return GetRootAsFbWorldCommandConfigureSuspendedUnit(_bb, new WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit()); }
            /// <summary>
            /// Reads the 32-bit root offset stored at the buffer's current position and adds that
            /// position. For example, with Position 8 and a stored 16, the table starts at byte 24.
            /// </summary>
            public static WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit GetRootAsFbWorldCommandConfigureSuspendedUnit(ByteBuffer _bb, WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb);  }
            public WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit __assign(int _i, ByteBuffer _bb) { __init(_i, _bb);  return this; }

            /// <summary>
            /// Vtable slot 4 is field 0. A zero offset means the field was never written, so the
            /// getter returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static void StartFbWorldCommandConfigureSuspendedUnit(FlatBufferBuilder builder) {  builder.StartTable(1); }
            /// <summary>
            /// The struct offset must come from a FbEntityHandle.Pack call made inside the open
            /// table just before this, because FlatBuffers writes structs inline.
            /// </summary>
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit> EndFbWorldCommandConfigureSuspendedUnit(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit>(o);
            }
            public WorldCommandConfigureSuspendedUnit UnPack() {
                var _o = new WorldCommandConfigureSuspendedUnit();
                return this.UnPackTo(_o);
            }
            /// <summary>
            /// An absent handle field becomes new EntityHandle(), not the InvalidEntity value the
            /// field otherwise starts with.
            /// </summary>
            public WorldCommandConfigureSuspendedUnit UnPackTo(WorldCommandConfigureSuspendedUnit _o) { var __this = _o; __this.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();  return _o; }
            public static Offset<WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit> Pack(FlatBufferBuilder builder, WorldCommandConfigureSuspendedUnit _o, IFlatBufferContext context)
            {
                // A null command yields the default zero offset, and nothing is written.
                if (_o == null) return default(Offset<WorldCommandConfigureSuspendedUnit.FbWorldCommandConfigureSuspendedUnit>);
                StartFbWorldCommandConfigureSuspendedUnit(builder);
                // Pack runs between Start and End, so the struct lands inline in this table right
                // before AddStruct records it.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandConfigureSuspendedUnit(builder);
            }
        }
    }
}
