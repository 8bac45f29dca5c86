/*
 * Carries a player's pick that ends an ability draft for the current run, moving it as a
 * FlatBuffers table and applying it on resolve. A client builds the command with the public
 * constructor, which ties it to an interactable, or with CreateForCheat. Pack serializes its five
 * fields, and UnPack/UnPackTo rebuild an instance through the parameterless constructor by writing
 * the private fields directly. Resolve does not repeat the checks made in
 * IsValidCommandFromClient. It has AbilityDraftHelper consume the draft choice, then swaps the
 * chosen ability into the slot.
 */
using System;
using System.Buffers;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using LogType = LansaLix.Logging.LogType;

namespace LansaLix.Ares
{
    public class WorldCommandAbilityUnlockForRunDraftEnd : WorldCommand
    {
        /// <summary>
        /// Unit whose draft ends; it receives the ability and is also the handle returned as the
        /// only sender.
        /// </summary>
        private EntityHandle                    draftingUnitHandle       = EntityHandle.InvalidEntity;
        /// <summary>
        /// Stays InvalidEntity for cheat commands, which is why validation skips the interactable
        /// check when isForCheat is set.
        /// </summary>
        private EntityHandle                    interactableHandle       = EntityHandle.InvalidEntity;
        private string                          newAbilityDataId         = string.Empty;
        /// <summary>
        /// Ability location index to fill; -1 until set, and validation accepts only 0 through 20
        /// inclusive.
        /// </summary>
        private int                             slot                     = -1;

        /// <summary>
        /// Set by CreateForCheat or by UnPackTo from the buffer; it bypasses the draft bookkeeping
        /// and requires cheats to be enabled where the command is validated.
        /// </summary>
        private bool                            isForCheat               = false;
        
        /// <summary>
        /// Used by UnPack, which then overwrites every field from the buffer.
        /// </summary>
        public WorldCommandAbilityUnlockForRunDraftEnd() { }
        
        /// <summary>
        /// Normal draft path: chains to the private constructor for the unit, id and slot, then
        /// asserts and stores the interactable that holds the draft.
        /// </summary>
        public WorldCommandAbilityUnlockForRunDraftEnd(EntityHandle setDraftingUnitHandle, EntityHandle setInteractableHandle, string setNewAbilityDataId, int setSlot) : this(setDraftingUnitHandle, setNewAbilityDataId, setSlot)
        {
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            interactableHandle = setInteractableHandle;
        }

        /// <summary>
        /// Goes through the private constructor, so interactableHandle stays InvalidEntity; the
        /// object initializer sets isForCheat after the constructor's asserts have run.
        /// </summary>
        public static WorldCommandAbilityUnlockForRunDraftEnd CreateForCheat(
            EntityHandle setDraftingUnitHandle,
            string setNewAbilityDataId,
            int setSlot)
        {
            return new WorldCommandAbilityUnlockForRunDraftEnd(
                setDraftingUnitHandle,
                setNewAbilityDataId,
                setSlot)
                { isForCheat = true };
        }

        /// <summary>
        /// Shared by both entry points; slot is stored without a range check, which happens later
        /// in IsValidCommandFromClient.
        /// </summary>
        private WorldCommandAbilityUnlockForRunDraftEnd(EntityHandle setDraftingUnitHandle, string setNewAbilityDataId, int setSlot)
        {
            Log.Assert(LogGroups.Gameplay, setDraftingUnitHandle.IsValid,               "Expected setDraftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !String.IsNullOrEmpty(setNewAbilityDataId),  "Expected setNewAbilityDataId to be valid");
            draftingUnitHandle = setDraftingUnitHandle;
            newAbilityDataId = setNewAbilityDataId;
            slot = setSlot;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandAbilityUnlockForRunDraftEnd;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return draftingUnitHandle;
        }

        /// <summary>
        /// Screens a client-sent command in order: the cheat flag against the build, the
        /// interactable's existence on the normal path only, the ability data id in the asset
        /// library, then the slot range. The first failure logs and returns false. The cheat test
        /// comes first, so a cheat command on a non-cheat build is rejected before anything else
        /// about it is examined.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            InteractableDB.IReadonly ro = worldStateRo.GetInteractableDBRo();
            
            if (isForCheat && !CoreUtilShared.AreCheatsEnabled())
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandAbilityUnlockForRunDraftEnd)}: Cheat version sent on a non-cheats build");
                return false;
            }

            if (!isForCheat && !ro.GetHasEntity(interactableHandle))
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandAbilityUnlockForRunDraftEnd)}: interactable not found [DDI] {interactableHandle}");
                return false;
            }

            AbilityData abilityData;
            if (!assetLibrary.TryGetData(newAbilityDataId, out abilityData, false))
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandAbilityUnlockForRunDraftEnd)}: newAbilityDataId not found [DDI] {newAbilityDataId}");
                return false;
            }

            // Example: slot -1 or 21 is rejected, while slot 0 and slot 20 pass.
            if (slot < 0 || slot > 20)
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandAbilityUnlockForRunDraftEnd)}: slot seems like an invalid draft choice index: [DDI] {slot}");
                return false;
            }
            
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDB abilityDB = worldState.GetAbilityDB();
            
            ActiveAbilityUnlockDraftChoice outUsedUpDraftChoice = null;
            // On the normal path AbilityUnlockDraftEnd consumes the draft choice and hands it back
            // through outUsedUpDraftChoice; the short-circuit means the cheat path never calls it
            // and leaves the choice null.
            bool success = isForCheat || AbilityDraftHelper.AbilityUnlockDraftEnd(
                    draftingUnitHandle,
                    interactableHandle,
                    newAbilityDataId,
                    slot,
                    out outUsedUpDraftChoice,
                    worldState);
            if (success)
            {
                // The normal path takes the id from the consumed choice rather than from
                // newAbilityDataId, so the granted ability is the one the draft held; only cheats
                // use the sent id directly.
                string abilityDataId = (isForCheat ? newAbilityDataId : outUsedUpDraftChoice.GetAbilityDataId());

                // A unit that already has an ability in use with this data id gets nothing
                // further: no record update, no slot change and no drafted-in-run entry.
                bool isUnitAlreadyHaveAbility = abilityDB.FindAbilityInUseByDataId(draftingUnitHandle, abilityDataId).IsValid;
                if (!isUnitAlreadyHaveAbility
                    && assetLibrary.TryGetData(abilityDataId, out AbilityData abilityDataToGive, true))
                {
                    PlayerRecordHelper.UpdatePlayerRecord(draftingUnitHandle, "E3Qj4x8u", worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    // Whatever occupies the slot is removed first and the result is ignored, so
                    // the new ability is created at that location index whether or not the removal
                    // succeeded.
                    Handle<AbilityInUse> destroyAbility = abilityDB.GetAbilityInUseAtLocationIndex(draftingUnitHandle, slot);
                    _ = AbilityDBHelper.TryRemoveAbilityInUse(draftingUnitHandle, destroyAbility, worldEngine, worldState, assetLibrary, worldStateChanges);
                    AbilityDBHelper.CreateAbilityInUse(draftingUnitHandle, abilityDataToGive, slot, worldEngine, worldState, assetLibrary, worldStateChanges);

                    // Records the ability as drafted in this run and emits a drafted change that
                    // carries the resolved AbilityData.
                    abilityDB.AddAbilityDraftedInRun(draftingUnitHandle, abilityDataId);
                    worldStateChanges.Add(new WorldStateChangeAbilityDrafted(draftingUnitHandle, abilityDataToGive), false);
                }
            }
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandAbilityUnlockForRunDraftEnd)}-DraftingUnitHandle:{draftingUnitHandle}-InteractableHandle:{interactableHandle}-NewAbilityDataId:{newAbilityDataId}-Slot:{slot}";
        }
        
        /// <summary>
        /// FlatBuffers table view over a ByteBuffer; it holds only a position, so its accessors
        /// read the buffer on each call.
        /// </summary>
        public struct FbWorldCommandAbilityUnlockForRunDraftEnd : IFlatbufferObject
        {
          private Table __p;
          public ByteBuffer ByteBuffer { get { return __p.bb; } }
          public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
          public static FbWorldCommandAbilityUnlockForRunDraftEnd GetRootAsFbWorldCommandAbilityUnlockForRunDraftEnd(ByteBuffer _bb) { return GetRootAsFbWorldCommandAbilityUnlockForRunDraftEnd(_bb, new FbWorldCommandAbilityUnlockForRunDraftEnd()); }
          /// <summary>
          /// The root uoffset stored at Position is added to Position to find where the table
          /// starts.
          /// </summary>
          public static FbWorldCommandAbilityUnlockForRunDraftEnd GetRootAsFbWorldCommandAbilityUnlockForRunDraftEnd(ByteBuffer _bb, FbWorldCommandAbilityUnlockForRunDraftEnd obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
          public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
          public FbWorldCommandAbilityUnlockForRunDraftEnd __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

          /// <summary>
          /// vtable offsets 4, 6, 8, 10 and 12 are fields 0 through 4; a zero from __offset means
          /// the field is absent, and the getter then returns null, 0 or false.
          /// </summary>
          public EntityHandle.FbEntityHandle? DraftingUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
          public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
          public string NewAbilityDataId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
          public ArraySegment<byte>? GetNewAbilityDataIdBytes() { return __p.__vector_as_arraysegment(8); }
          public byte[] GetNewAbilityDataIdArray() { return __p.__vector_as_array<byte>(8); }
          public int Slot { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
          public bool IsForCheat { get { int o = __p.__offset(12); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

          /// <summary>
          /// The string must be created before StartTable, as Pack does, because FlatBuffers cannot
          /// nest object creation inside an open table. Each handle struct is packed immediately
          /// before its AddStruct, since structs are stored inline in the table.
          /// </summary>
          public static Offset<FbWorldCommandAbilityUnlockForRunDraftEnd> CreateFbWorldCommandAbilityUnlockForRunDraftEnd(FlatBufferBuilder builder, IFlatBufferContext context,
            EntityHandle draftingUnitHandle = default,
            EntityHandle interactableHandle = default,
            StringOffset newAbilityDataIdOffset = default,
            int slot = 0,
            bool isForCheat = false) {
            builder.StartTable(5);
            AddSlot(builder, slot);
            AddNewAbilityDataId(builder, newAbilityDataIdOffset);
            AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, interactableHandle, context));
            AddDraftingUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, draftingUnitHandle, context));
            AddIsForCheat(builder, isForCheat);
            return EndFbWorldCommandAbilityUnlockForRunDraftEnd(builder);
          }

          public static void StartFbWorldCommandAbilityUnlockForRunDraftEnd(FlatBufferBuilder builder) { builder.StartTable(5); }
          public static void AddDraftingUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> draftingUnitHandleOffset) { builder.AddStruct(0, draftingUnitHandleOffset.Value, 0); }
          public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
          public static void AddNewAbilityDataId(FlatBufferBuilder builder, StringOffset newAbilityDataIdOffset) { builder.AddOffset(2, newAbilityDataIdOffset.Value, 0); }
          /// <summary>
          /// Values equal to the default (0 or false) are not written, so slot 0 and a false cheat
          /// flag read back through the getters' defaults.
          /// </summary>
          public static void AddSlot(FlatBufferBuilder builder, int slot) { builder.AddInt(3, slot, 0); }
          public static void AddIsForCheat(FlatBufferBuilder builder, bool isForCheat) { builder.AddBool(4, isForCheat, false); }
          public static Offset<FbWorldCommandAbilityUnlockForRunDraftEnd> EndFbWorldCommandAbilityUnlockForRunDraftEnd(FlatBufferBuilder builder) {
            int o = builder.EndTable();
            return new Offset<FbWorldCommandAbilityUnlockForRunDraftEnd>(o);
          }
          public WorldCommandAbilityUnlockForRunDraftEnd UnPack() {
            var _o = new WorldCommandAbilityUnlockForRunDraftEnd();
            return UnPackTo(_o);
          }
          public WorldCommandAbilityUnlockForRunDraftEnd UnPackTo(WorldCommandAbilityUnlockForRunDraftEnd _o) {
            // Absent handles become default(EntityHandle), and an absent id becomes null rather
            // than string.Empty.
            _o.draftingUnitHandle = this.DraftingUnitHandle.HasValue ? this.DraftingUnitHandle.Value.UnPack() : default;
            _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : default;
            _o.newAbilityDataId = this.NewAbilityDataId;
            _o.slot = this.Slot;
            _o.isForCheat = this.IsForCheat;
            return _o;
          }
          public static Offset<FbWorldCommandAbilityUnlockForRunDraftEnd> Pack(FlatBufferBuilder builder, WorldCommandAbilityUnlockForRunDraftEnd _o, IFlatBufferContext context) {
            // Null input yields a default offset instead of a table.
            if (_o == null) return default(Offset<FbWorldCommandAbilityUnlockForRunDraftEnd>);
            var _newAbilityDataId = _o.newAbilityDataId == null ? default(StringOffset) : builder.CreateString(_o.newAbilityDataId);
            return CreateFbWorldCommandAbilityUnlockForRunDraftEnd(
              builder,
              context,
              _o.draftingUnitHandle,
              _o.interactableHandle,
              _newAbilityDataId,
              _o.slot,
              _o.isForCheat);
          }
        }
    }
}
