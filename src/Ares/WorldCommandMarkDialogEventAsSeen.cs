/*
 * Carries a player's claim that an NPC dialogue event has been seen, together with the interacting
 * entity and the event's data id, as a three-field FlatBuffers table. Pack creates the id string
 * before any table is opened and then builds the table, and UnPackTo reads the three fields back
 * into the command. IsValidCommandFromClient checks several things in turn: the event data exists,
 * a non-repeatable event is still unseen, and the event was rolled for this interactable unless it
 * is the hub, prologue or an auto-triggered event. It also checks that the activating NPC matches
 * the interactable and that the player record conditions hold. Resolve passes the three values on
 * to DialogueHelper.MarkDialogueEventAsSeen.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;
using static LansaLix.Ares.EntityHandle;
namespace LansaLix.Ares
{
    public class WorldCommandMarkDialogEventAsSeen : WorldCommand
    {
        public struct FbWorldCommandMarkDialogEventAsSeen : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return this.__p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandMarkDialogEventAsSeen GetRootAsFbWorldCommandMarkDialogEventAsSeen(ByteBuffer _bb) { return GetRootAsFbWorldCommandMarkDialogEventAsSeen(_bb, new FbWorldCommandMarkDialogEventAsSeen()); }
            public static FbWorldCommandMarkDialogEventAsSeen GetRootAsFbWorldCommandMarkDialogEventAsSeen(ByteBuffer _bb, FbWorldCommandMarkDialogEventAsSeen obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { this.__p = new Table(_i, _bb); }
            public FbWorldCommandMarkDialogEventAsSeen __assign(int _i, ByteBuffer _bb) { this.__init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offsets 4, 6 and 8 map to slots 0, 1 and 2 used by the Add methods below,
            /// since offset = 4 + 2 × slot. An offset of 0 means the field is absent, and the
            /// handle properties then return null.
            /// </summary>
            public FbEntityHandle? PlayerHandle { get { int o = this.__p.__offset(4); return o != 0 ? (FbEntityHandle?)(new FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb) : null; } }
            public FbEntityHandle? InteractableHandle { get { int o = this.__p.__offset(6); return o != 0 ? (FbEntityHandle?)(new FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb) : null; } }
            /// <summary>
            /// Decodes the stored UTF-8 string on every access. An absent field gives null, not an
            /// empty string.
            /// </summary>
            public string NpcDialogueEventDataId { get { int o = this.__p.__offset(8); return o != 0 ? this.__p.__string(o + this.__p.bb_pos) : null; } }
            /// <summary>
            /// Both methods return the same string's raw bytes without decoding, one as a segment
            /// over the buffer and one as a fresh array. Both return null when the field is absent.
            /// </summary>
            public ArraySegment<byte>? GetNpcDialogueEventDataIdBytes() { return this.__p.__vector_as_arraysegment(8); }
            public byte[] GetNpcDialogueEventDataIdArray() { return this.__p.__vector_as_array<byte>(8); }

            /// <summary>
            /// The string offset must already exist, because FlatBuffers cannot create a string
            /// while a table is open; Pack creates it before calling here. Each entity handle is
            /// packed inline as the argument of its Add call, since a struct has to be written
            /// right before its slot.
            /// </summary>
            public static Offset<FbWorldCommandMarkDialogEventAsSeen> CreateFbWorldCommandMarkDialogEventAsSeen(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle playerHandle = default(EntityHandle),
                EntityHandle interactableHandle = default(EntityHandle),
                StringOffset npcDialogueEventDataIdOffset = default(StringOffset))
            {
                builder.StartTable(3);
                FbWorldCommandMarkDialogEventAsSeen.AddNpcDialogueEventDataId(builder, npcDialogueEventDataIdOffset);
                FbWorldCommandMarkDialogEventAsSeen.AddInteractableHandle(builder, FbEntityHandle.Pack(builder, interactableHandle, context));
                FbWorldCommandMarkDialogEventAsSeen.AddPlayerHandle(builder, FbEntityHandle.Pack(builder, playerHandle, context));
                return FbWorldCommandMarkDialogEventAsSeen.EndFbWorldCommandMarkDialogEventAsSeen(builder);
            }

            public static void StartFbWorldCommandMarkDialogEventAsSeen(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
            public static void AddNpcDialogueEventDataId(FlatBufferBuilder builder, StringOffset npcDialogueEventDataIdOffset) { builder.AddOffset(2, npcDialogueEventDataIdOffset.Value, 0); }
            public static Offset<FbWorldCommandMarkDialogEventAsSeen> EndFbWorldCommandMarkDialogEventAsSeen(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandMarkDialogEventAsSeen>(o);
            }
            public WorldCommandMarkDialogEventAsSeen UnPack()
            {
                var _o = new WorldCommandMarkDialogEventAsSeen();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandMarkDialogEventAsSeen UnPackTo(WorldCommandMarkDialogEventAsSeen _o)
            {
                // Absent handle fields become default(EntityHandle) rather than InvalidEntity. An
                // absent id becomes null rather than the field's empty-string initializer.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : default(EntityHandle);
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : default(EntityHandle);
                _o.npcDialogueEventDataId = this.NpcDialogueEventDataId;
                return _o;
            }
            public static Offset<FbWorldCommandMarkDialogEventAsSeen> Pack(FlatBufferBuilder builder, WorldCommandMarkDialogEventAsSeen _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandMarkDialogEventAsSeen>);
                // A null id writes no string, so the slot stays empty and unpacks as null. An
                // empty string is written and comes back as an empty string.
                var _npcDialogueEventDataId = _o.npcDialogueEventDataId == null ? default(StringOffset) : builder.CreateString(_o.npcDialogueEventDataId);
                return CreateFbWorldCommandMarkDialogEventAsSeen(
                    builder,
                    context,
                    _o.playerHandle,
                    _o.interactableHandle,
                    _npcDialogueEventDataId);
            }
        }

        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// The constructor does not assert this handle. Validation only inspects it through the
        /// rolled-event lookup and, for events with an activating NPC interactable, the
        /// interactable DB.
        /// </summary>
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        private string npcDialogueEventDataId = string.Empty;

        public WorldCommandMarkDialogEventAsSeen()
        {
        }

        public WorldCommandMarkDialogEventAsSeen(EntityHandle setPlayerHandle, EntityHandle setInteractableHandle, string setNpcDialogueEventDataId)
        {
            // Only the player handle and the id are asserted. The interactable handle is stored
            // unchecked.
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, $"Expected setPlayerHandle to be valid. {setPlayerHandle}");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setNpcDialogueEventDataId), "Expected setNpcDialogueEventDataId to be valid. " + setNpcDialogueEventDataId);

            playerHandle = setPlayerHandle;
            interactableHandle = setInteractableHandle;
            npcDialogueEventDataId = setNpcDialogueEventDataId;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandMarkDialogEventAsSeen;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return this.playerHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            InteractableDB.IReadonly interactableDBRo = worldStateRo.GetInteractableDBRo();
            PlayerRecordDBV2.IReadonly playerRecordDBRo = worldStateRo.GetPlayerRecordDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // The id must name existing NpcDialogueEventData. An unknown id is logged as a
            // malicious-bytes error and rejected before any later check uses the event.
            if (!assetLibrary.TryGetData<NpcDialogueEventData>(this.npcDialogueEventDataId, out var dialogueEventData))
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, "WorldCommandMarkDialogEventAsSeen: npcDialogueEventDataId not found [DDI] " + this.npcDialogueEventDataId);
                return false;
            }

            // A repeatable event skips the seen check and can be marked again. A non-repeatable
            // event this player has already seen is rejected.
            if (!dialogueEventData.CanRepeat && DialogueHelper.DialogEventHasBeenSeen(this.playerHandle, dialogueEventData, playerRecordDBRo))
            {
                return false;
            }

            // If this DialogueEvent is not a special cased character intro
            if (globalGameData.GetClientOnlyPropertiesData().HubInitialDialogueEvent != dialogueEventData && globalGameData.GetClientOnlyPropertiesData().PrologueDialogueEvent != dialogueEventData && !dialogueEventData.AutoTrigger)
            {
                // This block is reached only for events that are neither the hub initial nor the
                // prologue event and are not auto-triggered. For those events, the player must
                // have a rolled event for this interactable, or the command fails.
                if (!playerRecordDBRo.TryGetRolledDialogueEvent(this.playerHandle, this.interactableHandle, out string actualNPCDialogAssetId))
                {
                    return false;
                }

                // The rolled id must equal the sent id exactly. For example, a player rolled for
                // event A who sends event B is rejected.
                if (actualNPCDialogAssetId != this.npcDialogueEventDataId)
                {
                    return false;
                }
            }

            // The interactable check applies only when the event names an activating NPC that has
            // an interactable. Events without one put no constraint on the interactable handle
            // here.
            if (dialogueEventData.ActivatingNPC != null
                && dialogueEventData.ActivatingNPC.Interactable != null)
            {
                // Existence is checked first, so the guid lookup is only made for an entity the
                // interactable DB holds.
                if (!interactableDBRo.GetHasEntity(this.interactableHandle))
                {
                    return false;
                }

                string interactableGuid = interactableDBRo.GetInteractableDataGuid(this.interactableHandle);

                // The event's interactable guid must equal the guid stored for the sent entity,
                // otherwise the command is rejected.
                if (dialogueEventData.ActivatingNPC.Interactable.Guid != interactableGuid)
                {
                    return false;
                }
            }

            // Player record conditions are checked last; a failure here still rejects the whole
            // command.
            if (!DialogueHelper.ArePlayerRecordConditionsMetForDialogEvent(this.playerHandle, dialogueEventData, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // None of the validation checks are repeated here. The stored fields are passed
            // straight through to the helper.
            DialogueHelper.MarkDialogueEventAsSeen(playerHandle, interactableHandle, npcDialogueEventDataId, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            // Includes all three fields, so a logged command shows exactly what was sent.
            return $"{nameof(WorldCommandMarkDialogEventAsSeen)}-playerHandle:{this.playerHandle}-interactableHandle:{this.interactableHandle}-npcDialogueEventDataId:{this.npcDialogueEventDataId}";
        }
    }
}
