/*
 * A command that asks the world to reroll the ability upgrade draft offered to a player unit at an
 * interactable. It carries only the two entity handles and travels as a FlatBuffers table: Pack
 * writes the handles as inline structs, and UnPack rebuilds the command from a received buffer.
 * Before resolving a command that came from a client, IsValidCommandFromClient checks that the
 * interactable exists. Resolve then hands both handles to
 * AbilityDraftHelper.RerollAbilityUpgradeDraft, and GetPlayerHandleCanOnlyBeSentByThisClient
 * reports the player unit as the one that owns the command.
 */
namespace LansaLix.Ares 
{
    using FlatBuffers;
    using LansaLix.SharedDataLoader;

    /// <summary>
    /// Rerolls the ability upgrade draft offered to the player at the interactable
    /// </summary>
    public class WorldCommandRerollAbilityUpgradeDraft : WorldCommand
    {
        /// <summary>
        /// Both handles start as InvalidEntity, so an instance made by the parameterless
        /// constructor holds invalid handles until UnPackTo or the other constructor assigns them.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// UnPack uses this constructor and then fills the fields from the buffer through UnPackTo.
        /// </summary>
        public WorldCommandRerollAbilityUpgradeDraft() { }

        public WorldCommandRerollAbilityUpgradeDraft(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle)
        {
            // The asserts report an invalid handle to the Gameplay log group, and the assignments
            // below still store whatever was passed in.
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");

            this.playerUnitHandle = setPlayerUnitHandle;
            this.interactableHandle = setInteractableHandle;
        }

        public struct FbWorldCommandRerollAbilityUpgradeDraft : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft GetRootAsFbWorldCommandRerollAbilityUpgradeDraft(ByteBuffer _bb) { return GetRootAsFbWorldCommandRerollAbilityUpgradeDraft(_bb, new WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft()); }
            public static WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft GetRootAsFbWorldCommandRerollAbilityUpgradeDraft(ByteBuffer _bb, WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// FlatBuffers places field index i at vtable offset 4 + 2i, so offset 4 is field 0
            /// (player unit) and 6 is field 1 (interactable). When the field is absent, __offset
            /// returns 0 and the getter yields null.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            /// <summary>
            /// StartTable(2) reserves two field slots, matching indices 0 and 1 used by the Add
            /// methods below.
            /// </summary>
            public static void StartFbWorldCommandRerollAbilityUpgradeDraft(FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// AddStruct writes the struct inline, so its Pack call must run between StartTable and
            /// EndTable, right before this Add. Pack does this by nesting the call in the argument.
            /// </summary>
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
            public static Offset<WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft> EndFbWorldCommandRerollAbilityUpgradeDraft(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft>(o);
            }
            public WorldCommandRerollAbilityUpgradeDraft UnPack()
            {
                var _o = new WorldCommandRerollAbilityUpgradeDraft();
                this.UnPackTo(_o);
                return _o;
            }

            public WorldCommandRerollAbilityUpgradeDraft UnPackTo(WorldCommandRerollAbilityUpgradeDraft _o)
            {
                // When the field is missing, the fallback is a default-constructed EntityHandle,
                // not EntityHandle.InvalidEntity.
                _o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static FlatBuffers.Offset<WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft> Pack(FlatBufferBuilder builder, WorldCommandRerollAbilityUpgradeDraft _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset (0) and writes nothing into the
                // builder.
                if (_o == null) return default(FlatBuffers.Offset<WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft>);
                // The order of Start, the two inline Adds and End must stay together. Packing a
                // handle outside this window would break the inline struct rule above.
                WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft.StartFbWorldCommandRerollAbilityUpgradeDraft(builder);
                WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft.AddPlayerUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
                WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft.AddInteractableHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.interactableHandle, context));
                return WorldCommandRerollAbilityUpgradeDraft.FbWorldCommandRerollAbilityUpgradeDraft.EndFbWorldCommandRerollAbilityUpgradeDraft(builder);
            }
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandRerollAbilityUpgradeDraft;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return this.playerUnitHandle;
        }

        /// <summary>
        /// Only the interactable is checked here. If it is not in the interactable DB, the command
        /// is logged as malicious bytes and rejected, which keeps Resolve from running.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var interactableDBReadonly = worldStateRo.GetInteractableDBRo();

            if (!interactableDBReadonly.GetHasEntity(interactableHandle))
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"WorldCommandRerollAbilityUpgradeDraft: interactable not found [DDI] {interactableHandle}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// All reroll logic lives in AbilityDraftHelper. This command only forwards its two handles
        /// along with the engine, state, asset library and change list.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDraftHelper.RerollAbilityUpgradeDraft(playerUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            // GetType().Name prints the runtime type, so a subclass would show its own name, not
            // this class's name.
            return string.Format("{0}-PlayerUnitHandle:{1}-InteractableHandle:{2}", this.GetType().Name, this.playerUnitHandle, this.interactableHandle);
        }
    }
}
