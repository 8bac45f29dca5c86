/*
 * A client-sendable, predicted command in which a unit drops an item from one of its inventory
 * slots, picks up a loot entity, or does both. When the consume flag is set, it consumes that loot
 * instead of picking it up. CheckValidity does the existence checks. It runs both when a client
 * command is validated and again at the start of Resolve. Resolve then makes every drop check in
 * order: item data, the drop flags, the accessory status-effect rule, and combat. Only then does
 * it drop, and after that it picks up. A blocked step records a
 * WorldStateChangeLootInteractionBlocked with a localized message and returns. The nested
 * FlatBuffers struct serializes all five fields.
 */
using LansaLix;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.Networking;
using SO = LansaLix.Ares.SharedSOs;


namespace LansaLix.Ares
{
    public class WorldCommandPickUpAndDropLoot : WorldCommand
    {
        /// <summary>
        /// Set to true only by CreateForConsume; the public constructor sets it to false.
        /// </summary>
        private bool consumeAfterPickingUp;
        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// InvalidEntity means the command picks up nothing.
        /// </summary>
        private EntityHandle optionalLootEntHandleToPickUp = EntityHandle.InvalidEntity;
        /// <summary>
        /// Invalid means the command drops nothing. When this and the loot handle are both valid,
        /// one command does a drop followed by a pick-up.
        /// </summary>
        private WorldHandle.Handle<WorldHandle.Inventory> optionalInventoryToDropHandle = WorldHandle.Handle<WorldHandle.Inventory>.Invalid;
        /// <summary>
        /// Starts as Invalid until SetWorldCommandId assigns it; it is serialized along with the
        /// other fields.
        /// </summary>
        private WorldCommandId worldCommandId = WorldCommandId.Invalid;

        public WorldCommandPickUpAndDropLoot()
        {
        }

        /// <summary>
        /// Only the owner is asserted valid, because either optional handle may be invalid. If both
        /// are invalid, Resolve passes the validity check and then does nothing.
        /// </summary>
        public WorldCommandPickUpAndDropLoot(EntityHandle setUnitEntHandle, EntityHandle setLootEntHandle, WorldHandle.Handle<WorldHandle.Inventory> setInventoryToDropHandle)
        {
            Log.Assert(LogGroups.Gameplay, setUnitEntHandle.IsValid, "Expected setUnitEntHandle to be valid");

            ownerEntHandle = setUnitEntHandle;
            optionalLootEntHandleToPickUp = setLootEntHandle;
            optionalInventoryToDropHandle = setInventoryToDropHandle;
            consumeAfterPickingUp = false;
        }

        public static WorldCommandPickUpAndDropLoot CreateForConsume(EntityHandle setUnitEntHandle, EntityHandle setLootEntHandle)
        {
            // The object initializer runs after the constructor, so it overrides the false set
            // there. The invalid inventory handle means a consume command never drops an item.
            return new WorldCommandPickUpAndDropLoot(setUnitEntHandle, setLootEntHandle, WorldHandle.Handle<WorldHandle.Inventory>.Invalid) { consumeAfterPickingUp = true };
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandPickUpAndDropLoot;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns the owner unit as the player this command is bound to when it comes from a
        /// client.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return ownerEntHandle;
        }

        /// <summary>
        /// Returns true; the command also carries a WorldCommandId through its getter, setter and
        /// serialization.
        /// </summary>
        public override bool IsPredicted()
        {
            return true;
        }

        public override WorldCommandId GetWorldCommandId()
        {
            return worldCommandId;
        }

        public override void SetWorldCommandId(WorldCommandId setWorldCommandId)
        {
            worldCommandId = setWorldCommandId;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Uses the same checks that Resolve runs first.
            return CheckValidity(worldStateRo, assetLibrary);
        }

        /// <summary>
        /// Checks that the owner entity exists. If the loot handle is valid, its data id must
        /// resolve to ILootable data. If the drop handle is valid, the owner's slot must hold a
        /// valid item entity. Each failure logs and returns false; an invalid optional handle skips
        /// its check.
        /// </summary>
        private bool CheckValidity(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            EntityDB.IReadonly entityDBRo = worldStateRo.GetEntityDBRo();
            LootDB.IReadonly lootDBRo = worldStateRo.GetLootDBRo();
            InventoryDB.IReadonly inventoryDBRo = worldStateRo.GetInventoryDBRo();
            if (!entityDBRo.GetHasEntity(ownerEntHandle))
            {
                // A missing owner is logged through MaliciousBytesError at Error level, while the
                // two failures below log warnings.
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"{nameof(EntityDB)} does not have ownerEntHandle [DDI] {ownerEntHandle}");
                return false;
            }
            if (optionalLootEntHandleToPickUp.IsValid)
            {
                string lootDataId = lootDBRo.GetItemDataId(optionalLootEntHandleToPickUp);
                // Only whether the lookup succeeds matters here.
                if (!assetLibrary.TryGetData(lootDataId, out SO.ILootable LootableData))
                {
                    Log.Warning(LogGroups.Gameplay, $"{nameof(WorldCommandPickUpAndDropLoot)}: loot not found for optionalLootEntHandleToPickUp [DDI] {optionalLootEntHandleToPickUp}");
                    return false;
                }
            }
            if (optionalInventoryToDropHandle.IsValid)
            {
                if (inventoryDBRo.GetItemEntityHandle(ownerEntHandle, optionalInventoryToDropHandle).IsInvalid)
                {
                    Log.Warning(LogGroups.Gameplay, $"{nameof(WorldCommandPickUpAndDropLoot)}: item not found for optionalInventoryToDropHandle [DDI] {optionalInventoryToDropHandle}");
                    return false;
                }
            }
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();
            InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();
            LootDB.IReadonly lootDBRo = worldState.GetLootDBRo();
            StatusEffectDB.IReadonly statusEffectDB = worldState.GetStatusEffectDBRo();
            SO.GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();


            // The checks run again on the state passed to Resolve; a failure returns without
            // recording any blocked-interaction change.
            if (!CheckValidity(worldState, assetLibrary))
            {
                return;
            }

            // Looked up once and reused in every blocked-interaction change below; it is
            // InvalidEntity when no drop was requested.
            EntityHandle itemEntityHandleTrunk = optionalInventoryToDropHandle.IsValid ? inventoryDBRo.GetItemEntityHandle(ownerEntHandle, optionalInventoryToDropHandle) : EntityHandle.InvalidEntity;

            if (optionalInventoryToDropHandle.IsValid)
            {
                // If the item data is missing, the command stops with only a warning and records
                // no blocked change for the client.
                if (!InventoryDBHelper.TryGetItemData(itemEntityHandleTrunk, worldState, assetLibrary, out SO.IItemable ItemToDropData))
                {
                    Log.Warning(LogGroups.Gameplay, $"Blocking player from dropping loot. Item data not found for itemEntHandle [DDI] {itemEntityHandleTrunk}");
                    return;
                }

                bool canItemDrop = ItemToDropData.CanDrop;
                bool forceCannotDrop = inventoryDBRo.GetForceCannotDrop(ownerEntHandle, optionalInventoryToDropHandle);

                // The drop is blocked if either the item's CanDrop data is false or the per-slot
                // force flag is set for this owner and slot.
                if (!canItemDrop || forceCannotDrop)
                {
                    worldStateChanges.Add(new WorldStateChangeLootInteractionBlocked(ownerEntHandle, optionalLootEntHandleToPickUp, itemEntityHandleTrunk, MsgLocalizedText.Create(MsgLocKey.CannotBeDropped)), false);
                    Log.Info(LogGroups.Gameplay, $"Blocking player from dropping loot that has {nameof(SO.IItemable.CanDrop)} set to false [DDI] player: {ownerEntHandle} item: {ItemToDropData.DebugName}");
                    return; // Bail out if an inventory item was going to be dropped, but it can't be dropped
                }

                // An accessory that cannot be consumed but can be dropped is held back while the
                // owner has the status effect whose id is CannotDropAnyVestigeStatusEffectDataId
                // in the global game data.
                if (ItemToDropData is SO.EquipmentData equipmentDataToDrop
                    && !equipmentDataToDrop.CanConsume 
                    && equipmentDataToDrop.CanDrop 
                    && equipmentDataToDrop.EquipmentType == EquipmentType.Accessory 
                    && statusEffectDB.TryFindStatusEffectInstanceHandle(ownerEntHandle, globalGameData.GetKnownStatusEffectsData().CannotDropAnyVestigeStatusEffectDataId, out _))
                {
                    worldStateChanges.Add(new WorldStateChangeLootInteractionBlocked(ownerEntHandle, optionalLootEntHandleToPickUp, itemEntityHandleTrunk, MsgLocalizedText.Create(MsgLocKey.CannotDropVestigesStatusEffects)), false);
                    Log.Info(LogGroups.Gameplay, $"Blocking player from dropping vestiges while status effect is active [DDI] player: {ownerEntHandle} item: {ItemToDropData.DebugName}");
                    return;
                }
            }

            // The owner is in combat when its combat zone handle is valid. A drop request in
            // combat stops the whole command, so a pick-up in the same command does not happen
            // either.
            if (optionalInventoryToDropHandle.IsValid)
            {
                EntityHandle combatZoneHandle = unitCombatDBRo.GetCombatZoneEntityHandle(ownerEntHandle);
                if (!combatZoneHandle.IsInvalid)
                {
                    worldStateChanges.Add(new WorldStateChangeLootInteractionBlocked(ownerEntHandle, optionalLootEntHandleToPickUp, itemEntityHandleTrunk, MsgLocalizedText.Create(MsgLocKey.NotWhileInCombat)), false);
                    Log.Info(LogGroups.Gameplay, $"Blocking player from dropping loot while in combat [DDI] player: {ownerEntHandle}");
                    return;
                }
            }

            // The drop runs only after every drop check above has passed; any earlier return
            // leaves both the drop and the pick-up undone.
            if (optionalInventoryToDropHandle.IsValid)
            {
                InventoryDBHelper.DropInventoryItem(ownerEntHandle, optionalInventoryToDropHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // The pick-up comes after the drop within the same Resolve.
            if (optionalLootEntHandleToPickUp.IsValid)
            {
                // The consume path has no combat check. HandleSuccessfulLootPickUp runs only when
                // TryHandleConsumeEquipment returns true; if it returns false, nothing further is
                // recorded here.
                if (consumeAfterPickingUp)
                {
                    if (InventoryDBHelper.TryHandleConsumeEquipment(ownerEntHandle, optionalLootEntHandleToPickUp, worldEngine, worldState, assetLibrary, worldStateChanges))
                    {
                        // The loot data id is read after the consume attempt, then passed on for
                        // the successful pick-up.
                        string lootDataId = lootDBRo.GetItemDataId(optionalLootEntHandleToPickUp);
                        InventoryDBHelper.HandleSuccessfulLootPickUp(ownerEntHandle, optionalLootEntHandleToPickUp, lootDataId, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
                else
                {
                    // This is the same combat query made before the drop. Here it only limits
                    // equipment: other loot is picked up in combat without any slot check.
                    EntityHandle combatZoneHandle = unitCombatDBRo.GetCombatZoneEntityHandle(ownerEntHandle);
                    if (combatZoneHandle.IsValid)
                    {
                        bool lootIsEquipment = false;
                        string lootDataId = lootDBRo.GetItemDataId(optionalLootEntHandleToPickUp);
                        // equipmentData is read later only when lootIsEquipment is true, because
                        // the || in the next condition stops early for non-equipment.
                        if (assetLibrary.TryGetData(lootDataId, out SO.EquipmentData equipmentData))
                        {
                            lootIsEquipment = true;
                        }

                        // While in combat, equipment can only be picked up into an empty slot
                        if (!lootIsEquipment || InventoryDBHelper.HasEmptySlotForEquipment(ownerEntHandle, equipmentData, worldState, assetLibrary))
                        {
                            InventoryDBHelper.PickUpLoot(ownerEntHandle, optionalLootEntHandleToPickUp, 0, out _, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        else
                        {
                            // The message is InventoryFull. When no drop was requested,
                            // itemEntityHandleTrunk is InvalidEntity here.
                            worldStateChanges.Add(new WorldStateChangeLootInteractionBlocked(ownerEntHandle, optionalLootEntHandleToPickUp, itemEntityHandleTrunk, MsgLocalizedText.Create(MsgLocKey.InventoryFull)), false);
                            Log.Info(LogGroups.Gameplay, $"Blocking player from swapping loot while in combat [DDI] player: {ownerEntHandle}");
                        }
                    }
                    else
                    {
                        // Out of combat, loot is picked up with the same call as the in-combat
                        // path, but without the empty-slot check.
                        InventoryDBHelper.PickUpLoot(ownerEntHandle, optionalLootEntHandleToPickUp, 0, out _, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        public override string ToString()
        {
            // Lists the three handles. The consume flag and the command id are not included.
            return $"{nameof(WorldCommandPickUpAndDropLoot)}-OwnerEntHandle:{ownerEntHandle}-OptionalLootEntHandleToPickUp:{optionalLootEntHandleToPickUp}-OptionalInventoryToDropHandle:{optionalInventoryToDropHandle}";
        }

        /// <summary>
        /// A FlatBuffers table view for this command with five slots: the owner handle, loot
        /// handle, inventory handle and command id as inline structs, plus the consume bool.
        /// </summary>
        public struct FbWorldCommandPickUpAndDropLoot : FlatBuffers.IFlatbufferObject
    {
      private FlatBuffers.Table __p;
      public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandPickUpAndDropLoot GetRootAsFbWorldCommandPickUpAndDropLoot(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandPickUpAndDropLoot(_bb, new FbWorldCommandPickUpAndDropLoot()); }
      public static FbWorldCommandPickUpAndDropLoot GetRootAsFbWorldCommandPickUpAndDropLoot(FlatBuffers.ByteBuffer _bb, FbWorldCommandPickUpAndDropLoot obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandPickUpAndDropLoot __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// Vtable offsets 4, 6, 8, 10 and 12 are slots 0 to 4. Each getter returns null when its
      /// field was not written.
      /// </summary>
      public LansaLix.Ares.EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public LansaLix.Ares.EntityHandle.FbEntityHandle? OptionalLootEntHandleToPickUp { get { int o = __p.__offset(6); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public LansaLix.Ares.FbHandleInven? OptionalInventoryToDropHandle { get { int o = __p.__offset(8); return o != 0 ? (LansaLix.Ares.FbHandleInven?)(new LansaLix.Ares.FbHandleInven()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public LansaLix.Ares.WorldCommandId.FbWorldCommandId? WorldCommandId { get { int o = __p.__offset(10); return o != 0 ? (LansaLix.Ares.WorldCommandId.FbWorldCommandId?)(new LansaLix.Ares.WorldCommandId.FbWorldCommandId()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      /// <summary>
      /// The bool is stored as one byte, and any non-zero value reads as true. An absent field
      /// reads as false.
      /// </summary>
      public bool ConsumeAfterPickingUp { get { int o = __p.__offset(12); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

      /// <summary>
      /// Each struct is packed inside the open table, just before it is added to its slot. Slots
      /// are filled in reverse order, from the command id down to the owner, and the bool comes
      /// last.
      /// </summary>
      public static FlatBuffers.Offset<LansaLix.Ares.WorldCommandPickUpAndDropLoot.FbWorldCommandPickUpAndDropLoot> CreateFbWorldCommandPickUpAndDropLoot(FlatBuffers.FlatBufferBuilder builder,
          IFlatBufferContext context,
          EntityHandle ownerEntHandle = default(EntityHandle),
          EntityHandle optionalLootEntHandleToPickUp = default(EntityHandle),
          FbHandleInvenT optionalInventoryToDropHandle = null,
          WorldCommandId worldCommandId = default(WorldCommandId),
          bool consumeAfterPickingUp = false) {
        builder.StartTable(5);
        AddWorldCommandId(builder, LansaLix.Ares.WorldCommandId.FbWorldCommandId.Pack(builder, worldCommandId, context));
        AddOptionalInventoryToDropHandle(builder, FbHandleInven.Pack(builder, optionalInventoryToDropHandle, context));
        AddOptionalLootEntHandleToPickUp(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, optionalLootEntHandleToPickUp, context));
        AddOwnerEntHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
        // The default passed to AddBool is false, so a false flag is not written. The getter then
        // reads the missing field as false.
        AddConsumeAfterPickingUp(builder, consumeAfterPickingUp);
        return EndFbWorldCommandPickUpAndDropLoot(builder);
      }

      /// <summary>
      /// StartTable(5) must match the five slots the Add methods fill.
      /// </summary>
      public static void StartFbWorldCommandPickUpAndDropLoot(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(5); }
      public static void AddOwnerEntHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
      public static void AddOptionalLootEntHandleToPickUp(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> optionalLootEntHandleToPickUpOffset) { builder.AddStruct(1, optionalLootEntHandleToPickUpOffset.Value, 0); }
      public static void AddOptionalInventoryToDropHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.FbHandleInven> optionalInventoryToDropHandleOffset) { builder.AddStruct(2, optionalInventoryToDropHandleOffset.Value, 0); }
      public static void AddWorldCommandId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.WorldCommandId.FbWorldCommandId> worldCommandIdOffset) { builder.AddStruct(3, worldCommandIdOffset.Value, 0); }
      public static void AddConsumeAfterPickingUp(FlatBuffers.FlatBufferBuilder builder, bool consumeAfterPickingUp) { builder.AddBool(4, consumeAfterPickingUp, false); }
      public static FlatBuffers.Offset<LansaLix.Ares.WorldCommandPickUpAndDropLoot.FbWorldCommandPickUpAndDropLoot> EndFbWorldCommandPickUpAndDropLoot(FlatBuffers.FlatBufferBuilder builder) {
        return new FlatBuffers.Offset<LansaLix.Ares.WorldCommandPickUpAndDropLoot.FbWorldCommandPickUpAndDropLoot>(builder.EndTable());
      }
      public WorldCommandPickUpAndDropLoot UnPack() {
        var _o = new WorldCommandPickUpAndDropLoot();
        this.UnPackTo(_o);
        return _o;
      }
      public WorldCommandPickUpAndDropLoot UnPackTo(WorldCommandPickUpAndDropLoot _o) {
        // If the owner handle is missing from the buffer, it becomes a new default EntityHandle
        // rather than InvalidEntity.
        _o.ownerEntHandle = this.OwnerEntHandle.HasValue ? this.OwnerEntHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
        _o.optionalLootEntHandleToPickUp = this.OptionalLootEntHandleToPickUp.HasValue ? this.OptionalLootEntHandleToPickUp.Value.UnPack() : new LansaLix.Ares.EntityHandle();
        // When the inventory field is absent, null is passed through the explicit conversion to
        // Handle<Inventory>. The other struct fields get new default values instead.
        _o.optionalInventoryToDropHandle = (LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.Inventory>)(this.OptionalInventoryToDropHandle.HasValue ? this.OptionalInventoryToDropHandle.Value.UnPack() : null);
        _o.worldCommandId = this.WorldCommandId.HasValue ? this.WorldCommandId.Value.UnPack() : new LansaLix.Ares.WorldCommandId();
        // The flag is copied straight from the getter, so an absent flag unpacks as false.
        _o.consumeAfterPickingUp = this.ConsumeAfterPickingUp;
        return _o;
      }
      public static FlatBuffers.Offset<LansaLix.Ares.WorldCommandPickUpAndDropLoot.FbWorldCommandPickUpAndDropLoot> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandPickUpAndDropLoot _o, IFlatBufferContext context) {
        // A null command packs to a default offset, and nothing is written to the builder.
        if (_o == null) return default(FlatBuffers.Offset<LansaLix.Ares.WorldCommandPickUpAndDropLoot.FbWorldCommandPickUpAndDropLoot>);
        return CreateFbWorldCommandPickUpAndDropLoot(
          builder,
          context,
          _o.ownerEntHandle,
          _o.optionalLootEntHandleToPickUp,
          (FbHandleInvenT)_o.optionalInventoryToDropHandle,
          _o.worldCommandId,
          _o.consumeAfterPickingUp);
      }
    }

    }
}
