/*
 * Lets a client report that its interactable system is ready, carrying only the sending player's
 * handle in a one-field FlatBuffers table. The nested struct reads and writes that handle, and
 * UnPack and Pack move it between the table and the command object. The command may be sent from a
 * client, is not treated as a cheat, and passes validation without reading any state. Resolving it
 * only sets a quest re-evaluation flag for that player in the quest DB and adds nothing to
 * worldStateChanges itself.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;
using static LansaLix.Ares.EntityHandle;

namespace LansaLix.Ares
{
    public class WorldCommandNotifyInteractableSystemReady : WorldCommand
    {
        /// <summary>
        /// The struct is a read-only view over the serialized bytes; it stores only a buffer
        /// reference and a table position, not copied values.
        /// </summary>
        public struct FbWorldCommandNotifyInteractableSystemReady : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return this.__p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandNotifyInteractableSystemReady GetRootAsFbWorldCommandNotifyInteractableSystemReady(ByteBuffer _bb) { return GetRootAsFbWorldCommandNotifyInteractableSystemReady(_bb, new FbWorldCommandNotifyInteractableSystemReady()); }
            /// <summary>
            /// Follows the root offset stored at the buffer's position to the start of the table.
            /// </summary>
            public static FbWorldCommandNotifyInteractableSystemReady GetRootAsFbWorldCommandNotifyInteractableSystemReady(ByteBuffer _bb, FbWorldCommandNotifyInteractableSystemReady obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { this.__p = new Table(_i, _bb); }
            public FbWorldCommandNotifyInteractableSystemReady __assign(int _i, ByteBuffer _bb) { this.__init(_i, _bb); return this; }

            /// <summary>
            /// Offset 4 is slot 0, the slot AddPlayerHandle writes. A missing handle reads as null.
            /// </summary>
            public FbEntityHandle? PlayerHandle { get { int o = this.__p.__offset(4); return o != 0 ? (FbEntityHandle?)(new FbEntityHandle()).__assign(o + this.__p.bb_pos, this.__p.bb) : null; } }

            public static void StartFbWorldCommandNotifyInteractableSystemReady(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// Pack builds the handle struct inline right before this slot is added, as FlatBuffers
            /// requires for structs.
            /// </summary>
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandNotifyInteractableSystemReady> EndFbWorldCommandNotifyInteractableSystemReady(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandNotifyInteractableSystemReady>(o);
            }
            public WorldCommandNotifyInteractableSystemReady UnPack()
            {
                var _o = new WorldCommandNotifyInteractableSystemReady();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandNotifyInteractableSystemReady UnPackTo(WorldCommandNotifyInteractableSystemReady _o)
            {
                // A missing handle unpacks as default(EntityHandle), replacing the InvalidEntity
                // initializer.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }
            public static Offset<FbWorldCommandNotifyInteractableSystemReady> Pack(FlatBufferBuilder builder, WorldCommandNotifyInteractableSystemReady _o, IFlatBufferContext context)
            {
                // A null command returns offset 0 and opens no table.
                if (_o == null) return default(Offset<FbWorldCommandNotifyInteractableSystemReady>);
                StartFbWorldCommandNotifyInteractableSystemReady(builder);
                AddPlayerHandle(builder, FbEntityHandle.Pack(builder, _o.playerHandle, context));
                return EndFbWorldCommandNotifyInteractableSystemReady(builder);
            }
        }

        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        public WorldCommandNotifyInteractableSystemReady()
        {
        }

        public WorldCommandNotifyInteractableSystemReady(EntityHandle setPlayerHandle)
        {
            // Only this constructor asserts the handle. Commands made by UnPack skip the assert
            // and keep whatever handle the bytes held.
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");

            this.playerHandle = setPlayerHandle;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return false;
        }

        /// <summary>
        /// Accepts every command without reading world state or the handle.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return true;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandNotifyInteractableSystemReady;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return this.playerHandle;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestDB questDB = worldState.GetQuestDB();
            // Only sets a flag for this player in the quest DB; nothing is appended to
            // worldStateChanges here.
            questDB.SetShouldEvalQuestChanges(this.playerHandle);
        }

        public override string ToString()
        {
            // The string names the command type and the player handle it carries.
            return $"{nameof(WorldCommandNotifyInteractableSystemReady)} for PlayerHandle:{this.playerHandle}";
        }
    }
}
