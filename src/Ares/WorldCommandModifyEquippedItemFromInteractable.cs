/*
 * Applies an interactable's equipment-modification actions to the item held in one of a unit's
 * inventory slots. IsValidCommandFromClient only confirms that the unit exists and has inventory
 * state for the slot. Resolve does the rest: it reads the slot's location, the interactable's data
 * and the equipped item's EquipmentData, and stops with a warning at the first missing piece or
 * failed filter. When every check passes, it pushes one action per modification wrapper onto the
 * action stack, resolves the stack, and records whether the vestige modification continues or
 * ends. The nested Fb struct stores the three handles as inline structs in a three-field table and
 * restores them through UnPackTo.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace LansaLix.Ares
{
    public class WorldCommandModifyEquippedItemFromInteractable : WorldCommand
    {
        /// <summary>
        /// The unit whose slot is modified, the interactable that supplies the modification data
        /// and source position, and the slot within the unit's inventory.
        /// </summary>
        EntityHandle unitEntityHandle      = EntityHandle.InvalidEntity;
        EntityHandle entityInteractable   = EntityHandle.InvalidEntity;
        Handle<Inventory> inventoryHandle   = Handle<Inventory>.Invalid;

        public WorldCommandModifyEquippedItemFromInteractable()
        {
        }
        public WorldCommandModifyEquippedItemFromInteractable(EntityHandle setEntHandle, Handle<Inventory> setInventoryHandle, EntityHandle setEntityInteractable)
        {
            Log.Assert( LogGroups.Gameplay, setEntHandle.IsValid,       "Expected setEntHandle to be valid" );
            Log.Assert( LogGroups.Gameplay, setEntityInteractable.IsValid,    "Expected set interactable guid to be valid" );
            Log.Assert( LogGroups.Gameplay, setInventoryHandle.IsValid, "Expected inventory handle to be valid" );

            unitEntityHandle      = setEntHandle;
            entityInteractable   = setEntityInteractable;
            inventoryHandle     = setInventoryHandle;
        }

        public override FbWorldCommandType   GetFbType()              => FbWorldCommandType.FbWorldCommandModifyEquippedItemFromInteractable;
        public override bool                 CanBeSentFromClient()    => true;

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (!worldStateRo.GetUnitCombatDBRo().GetHasEntity(unitEntityHandle))
            {
                Log.Warning(LogGroups.Gameflow, "Expected valid entity handle for WorldCommandModifyEquippedItemFromInteractable");
                return false;
            }

            // Checks the unit and the slot handle as a pair, not the slot handle alone.
            if (!worldStateRo.GetInventoryDBRo().HasInventoryState(unitEntityHandle , inventoryHandle))
            {
                Log.Warning(LogGroups.Gameflow, $"Player has no inventory state for handle {inventoryHandle} for WorldCommandModifyEquippedItemFromInteractable");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the unit again here rather than relying on validation. A unit missing from the
        /// combat DB returns without recording any change.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (!worldState.GetUnitCombatDBRo().GetHasEntity(unitEntityHandle))
            {
                return;
            }

            
            InventoryDB                     inventoryDB     = worldState.GetInventoryDB();
            EquipmentDB.IReadonly           equipmentRo     = worldState.GetEquipmentDBRo();
            InteractableDB.IReadonly        interactableRo  = worldState.GetInteractableDBRo();
            
            InventoryLocation               location        = inventoryDB.GetInventoryLocation(unitEntityHandle, inventoryHandle);
            // The interactable's board position becomes the source of every action pushed below.
            var                             source          = worldState.GetWorldBoardDBRo().GetEntityPosition(entityInteractable);
            var                             globalGameData  = assetLibrary.GetOrLoadGlobalGameData();
            
            var                             pActionStackDB = worldState.GetActionStackDB();

            // Only slots in an active equipment location are modified. For any other location,
            // Resolve ends without touching state or recording a change.
            if (location.Type.IsActiveEquipmentLocation())
            {
                if (!InteractableHelper.TryGetInteractableData(entityInteractable, interactableRo, assetLibrary, out var interactableData))
                {
                    Log.Warning(LogGroups.Gameflow, $"Failed to modify equipment, interactable data not found for {entityInteractable}");
                    return ;
                }
                // The item entity in the slot is needed to look up its equipment data id. An
                // invalid handle means there is no item to modify.
                var invSlotEntityHandle = inventoryDB.GetItemEntityHandle(unitEntityHandle, inventoryHandle, true);
                if (!invSlotEntityHandle.IsValid)
                {
                    Log.Warning(LogGroups.Gameflow, $"Failed to modify equipment, EntityHandle invalid for {invSlotEntityHandle}");
                    return ;
                }
                var equipGuid = equipmentRo.GetEquipmentDataId(invSlotEntityHandle);
                if (!assetLibrary.TryGetData<EquipmentData>(equipGuid, out var equipData, true))
                {
                    Log.Warning(LogGroups.Gameflow, $"Failed to modify equipment, Data not found for {equipGuid}");
                    return ;
                }
                
                // A None bound disables that side of the rarity filter. With min and max both
                // None, every rarity passes; with only a max set, items ranked above it fail.
                // Comparisons use the RarityType ordering.
                var minDropRarityFilter = interactableData.MinEquipmentModificationRarity;
                var maxDropRarityFilter = interactableData.MaxEquipmentModificationRarity;
                var equipRarity = equipData.Rarity;
                var equipRarityFilterCheck =
                    (minDropRarityFilter == RarityType.None || equipRarity >= minDropRarityFilter) &&
                    (maxDropRarityFilter == RarityType.None || equipRarity <= maxDropRarityFilter);
                // Droppable items always pass this check. Items that can't drop pass only when the
                // interactable allows untouchable modification.
                var interactableFilterCheck = interactableData.AllowUntouchableModification || equipData.CanDrop;
                var equipForceCannotDropCheck = inventoryDB.GetForceCannotDrop(unitEntityHandle,inventoryHandle,true);
                // The slot's force-cannot-drop flag rejects the item even when both filters pass.
                // For example, a droppable item of allowed rarity with the flag set is still
                // refused.
                if( !(equipRarityFilterCheck && interactableFilterCheck) || equipForceCannotDropCheck)
                {
                    Log.Warning(LogGroups.Gameflow, "Failed to modify equipment, Failed filters for " + equipData.Guid);
                    return;
                }
                
                // For equipment flagged by IsGrinderEasterEgg, the grinder action is swapped for
                // the action named by GrinderEasterEggActionDataGuid. It falls back to the grinder
                // action when that guid is null or its ActionData can't be loaded. All other
                // actions are pushed unchanged.
                bool isEasterEgg = globalGameData.IsGrinderEasterEgg( equipGuid );
                var grinderActionGuid = globalGameData.GrinderActionDataGuid;
                foreach (var actionWrapper in interactableData.EquipmentModificationActionWrappers)
                {
                    var action = actionWrapper.GetAction();
                    if (isEasterEgg && action.Guid == grinderActionGuid && globalGameData.GrinderEasterEggActionDataGuid != null)
                    {
                        if (assetLibrary.TryGetData<ActionData>(globalGameData.GrinderEasterEggActionDataGuid, out var specialAction, true))
                        {
                            action = specialAction;
                        }
                    }
                    // Actions are pushed in wrapper order, each carrying the unit, slot, source
                    // position and interactable data.
                    pActionStackDB.PushActionForEquipmentModification(unitEntityHandle, inventoryHandle, source, action, interactableData);
                }
                
                // All pushed actions resolve together under the PassiveAction trigger, using the
                // same worldStateChanges. This happens before the vestige outcome is added.
                worldEngine.ResolveActionStack(ActionStackResolutionTrigger.PassiveAction, worldState, worldStateChanges);

                // Only DestroyVestigeGainSetsPermanently records a continued modification; every
                // other VestigeModificationType records its end.
                if (interactableData.VestigeModificationType == VestigeModificationType.DestroyVestigeGainSetsPermanently) 
                {
                    worldStateChanges.Add(new WorldStateChangeVestigeModificationContinued(unitEntityHandle, entityInteractable), false);
                }
                else 
                {
                    worldStateChanges.Add(new WorldStateChangeVestigeModificationEnded(unitEntityHandle, entityInteractable), false);
                }
            }
        }

        public struct FbWorldCommandModifyEquippedItemFromInteractable : IFlatbufferObject {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandModifyEquippedItemFromInteractable GetRootAsFbWorldCommandModifyEquippedItemFromInteractable(ByteBuffer _bb) { return GetRootAsFbWorldCommandModifyEquippedItemFromInteractable(_bb, new FbWorldCommandModifyEquippedItemFromInteractable()); }
            public static FbWorldCommandModifyEquippedItemFromInteractable GetRootAsFbWorldCommandModifyEquippedItemFromInteractable(ByteBuffer _bb, FbWorldCommandModifyEquippedItemFromInteractable obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandModifyEquippedItemFromInteractable __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The three fields use slots 0, 1 and 2, which sit at vtable offsets 4, 6 and 8. A
            /// missing field reads as null.
            /// </summary>
            public EntityHandle.FbEntityHandle? UnitEntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? EntityInteractable { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FbHandleInven? InventoryHandle { get { int o = __p.__offset(8); return o != 0 ? (FbHandleInven?)(new FbHandleInven()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// There is no Create helper: Pack calls Start, the three Add methods and End directly.
            /// </summary>
            public static void StartFbWorldCommandModifyEquippedItemFromInteractable(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddUnitEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitEntityHandleOffset) { builder.AddStruct(0, unitEntityHandleOffset.Value, 0); }
            public static void AddEntityInteractable(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityInteractableOffset) { builder.AddStruct(1, entityInteractableOffset.Value, 0); }
            public static void AddInventoryHandle(FlatBufferBuilder builder, Offset<FbHandleInven> inventoryHandleOffset) { builder.AddStruct(2, inventoryHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandModifyEquippedItemFromInteractable> EndFbWorldCommandModifyEquippedItemFromInteractable(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandModifyEquippedItemFromInteractable>(o);
            }
            public WorldCommandModifyEquippedItemFromInteractable UnPack() {
                var _o = new WorldCommandModifyEquippedItemFromInteractable();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandModifyEquippedItemFromInteractable UnPackTo(WorldCommandModifyEquippedItemFromInteractable _o) {
                _o.unitEntityHandle = this.UnitEntityHandle.HasValue ? this.UnitEntityHandle.Value.UnPack() : default(EntityHandle);
                _o.entityInteractable = this.EntityInteractable.HasValue ? this.EntityInteractable.Value.UnPack() : default(EntityHandle);
                // A missing inventory handle unpacks to null, while missing entity handles become
                // default(EntityHandle).
                _o.inventoryHandle = this.InventoryHandle.HasValue ? this.InventoryHandle.Value.UnPack() : null;
                return _o;
            }
            /// <summary>
            /// Each struct is packed immediately before its AddStruct call, because structs are
            /// written inline inside the open table.
            /// </summary>
            public static Offset<FbWorldCommandModifyEquippedItemFromInteractable> Pack(FlatBufferBuilder builder, WorldCommandModifyEquippedItemFromInteractable _o, IFlatBufferContext context) {
                if (_o == null) return new Offset<FbWorldCommandModifyEquippedItemFromInteractable>();
                StartFbWorldCommandModifyEquippedItemFromInteractable(builder);
                AddUnitEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.unitEntityHandle, context));
                AddEntityInteractable(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.entityInteractable, context));
                AddInventoryHandle(builder, FbHandleInven.Pack(builder, _o.inventoryHandle, context));
                return EndFbWorldCommandModifyEquippedItemFromInteractable(builder);
            }
        }
    }
}
