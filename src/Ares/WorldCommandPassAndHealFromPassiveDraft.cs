/*
 * Defines a world command a client may send, which carries a player unit handle and an
 * interactable handle to StatusEffectHelper.PassAndHealFromPassiveDraft, and its FlatBuffers table
 * form. A command built from client bytes goes through IsValidCommandFromClient, which only checks
 * that the interactable exists in the world state, before Resolve runs. The nested struct keeps
 * both handles as inline structs in table slots 0 and 1. Pack and UnPackTo move them between the
 * object and a buffer.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandPassAndHealFromPassiveDraft : WorldCommand
    {
        /// <summary>
        /// The parameterless constructor leaves both handles invalid until UnPackTo fills them in
        /// from the buffer.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity; 

        public WorldCommandPassAndHealFromPassiveDraft()
        {
        }

        public WorldCommandPassAndHealFromPassiveDraft(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");

            playerUnitHandle = setPlayerUnitHandle;
            interactableHandle = setInteractableHandle;
        }

 
        /// <summary>
        /// Unlike a local-only command, this one has a real command type, so it can be told apart
        /// from other commands in serialized form.
        /// </summary>
        public override FbWorldCommandType GetFbType()
          => FbWorldCommandType.FbWorldCommandPassAndHealFromPassiveDraft;

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// The player unit handle is returned through the base-class hook for the one player this
        /// command belongs to. IsValidCommandFromClient does not check it itself.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerUnitHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // A handle missing from the interactable database is logged as malformed input and
            // rejected, so Resolve never sees it. Nothing here checks that the player unit exists.
            if (!worldStateRo.GetInteractableDBRo().GetHasEntity(interactableHandle))
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(WorldCommandPassAndHealFromPassiveDraft)}: interactable not found [DDI] {interactableHandle}");
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Both handles go to the helper unchanged, along with the engine, state, asset library
            // and change set.
            StatusEffectHelper.PassAndHealFromPassiveDraft(playerUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            return $"{GetType().Name}-PlayerUnitHandle:{playerUnitHandle}-InteractableHandle:{interactableHandle}";
        }


        public struct FbWorldCommandPassAndHealFromPassiveDraft : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft GetRootAsFbWorldCommandPassAndHealFromPassiveDraft(ByteBuffer _bb) { return GetRootAsFbWorldCommandPassAndHealFromPassiveDraft(_bb, new WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft()); }
            /// <summary>
            /// The root table sits at the buffer position plus the relative offset stored there.
            /// For example, position 8 holding 16 puts it at 24.
            /// </summary>
            public static WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft GetRootAsFbWorldCommandPassAndHealFromPassiveDraft(ByteBuffer _bb, WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
            public EntityHandle.FbEntityHandle? PlayerUnitHandle
            {
                get
                {
                    // Slots 4 and 6 correspond to field indexes 0 and 1. A zero offset means the
                    // handle was not written, and the getter returns null.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }
            public EntityHandle.FbEntityHandle? InteractableHandle
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }
        

            /// <summary>
            /// Two slots are reserved, one per handle. No strings or vectors are involved, so
            /// nothing has to be built before the table is started.
            /// </summary>
            public static void StartFbWorldCommandPassAndHealFromPassiveDraft(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
            public static Offset<WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft> EndFbWorldCommandPassAndHealFromPassiveDraft(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft>(o);
            }
            public WorldCommandPassAndHealFromPassiveDraft UnPack()
            {
                var _o = new WorldCommandPassAndHealFromPassiveDraft();
                UnPackTo(_o);
                return _o;
            }

            public WorldCommandPassAndHealFromPassiveDraft UnPackTo(WorldCommandPassAndHealFromPassiveDraft _o)
            {
                // An absent handle becomes default(EntityHandle) here rather than InvalidEntity.
                _o.playerUnitHandle = PlayerUnitHandle.HasValue ? PlayerUnitHandle.Value.UnPack() : default(EntityHandle);
                _o.interactableHandle = InteractableHandle.HasValue ? InteractableHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }

            public static Offset<WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft> Pack(FlatBufferBuilder builder, WorldCommandPassAndHealFromPassiveDraft _o, IFlatBufferContext context)
            {
                // A null command yields a zero offset and writes nothing to the builder.
                if (_o == null) return default(Offset<WorldCommandPassAndHealFromPassiveDraft.FbWorldCommandPassAndHealFromPassiveDraft>);
                StartFbWorldCommandPassAndHealFromPassiveDraft(builder);
                // Each handle struct is packed immediately before its Add call so it is stored
                // inline in the open table, in slot order 0 then 1.
                AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
                AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.interactableHandle, context));
                // The returned offset points to the finished table. The caller is responsible for
                // placing it in an enclosing table or finishing the buffer with it.
                return EndFbWorldCommandPassAndHealFromPassiveDraft(builder);
            }
        }
    }
}
