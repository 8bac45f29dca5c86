/*
 * Defines a client-sendable world command that asks to reroll the ability ascension draft a player
 * unit has open at an interactable. IsValidCommandFromClient vets the command against a read-only
 * world state before it is applied. Resolve then passes both handles to
 * AbilityAscensionDraftHelper.RerollAbilityAscensionDraft, which does the work against the live
 * world state and records the results in worldStateChanges. The nested FlatBuffers struct writes
 * the two handles as struct fields in slots 0 and 1, and rebuilds a command from them on the
 * receiving side.
 */
using FlatBuffers;
using LansaLix.Logging;

namespace LansaLix.Ares
{
    public class WorldCommandRerollAbilityAscensionDraft : WorldCommand
    {
        /// <summary>
        /// Also returned by GetPlayerHandleCanOnlyBeSentByThisClient, so it names the unit whose
        /// client is tied to this command.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        
        /// <summary>
        /// Leaves both handles at InvalidEntity; UnPack uses it and then overwrites the fields from
        /// the buffer.
        /// </summary>
        public WorldCommandRerollAbilityAscensionDraft()
        {
        }

        public WorldCommandRerollAbilityAscensionDraft(
            EntityHandle setPlayerUnitHandle,
            EntityHandle setInteractableHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");
            
            playerUnitHandle = setPlayerUnitHandle;
            interactableHandle = setInteractableHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandRerollAbilityAscensionDraft;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerUnitHandle;
        }

        /// <summary>
        /// Only checks that the interactable handle exists in the interactable database; returning
        /// false rejects the command and logs it as bad input.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo,
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            // Check interactable is valid
            var interactableRo = worldStateRo.GetInteractableDBRo();
            if (!interactableRo.GetHasEntity(interactableHandle))
            {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandRerollAbilityAscensionDraft: interactable not found [DDI] {interactableHandle}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns nothing and ignores any outcome of the helper, so the command has no further
        /// effect of its own here.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityAscensionDraftHelper.RerollAbilityAscensionDraft(playerUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary,
                worldStateChanges);
        }
        
        public override string ToString()
        {
            // GetType().Name prints the runtime type name, so a subclass would show its own name.
            return $"{GetType().Name}-PlayerUnitHandle:{playerUnitHandle}-InteractableHandle:{interactableHandle}";
        }

        public struct FbWorldCommandRerollAbilityAscensionDraft : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandRerollAbilityAscensionDraft GetRootAsFbWorldCommandRerollAbilityAscensionDraft(ByteBuffer _bb) { return GetRootAsFbWorldCommandRerollAbilityAscensionDraft(_bb, new FbWorldCommandRerollAbilityAscensionDraft()); }
            public static FbWorldCommandRerollAbilityAscensionDraft GetRootAsFbWorldCommandRerollAbilityAscensionDraft(ByteBuffer _bb, FbWorldCommandRerollAbilityAscensionDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandRerollAbilityAscensionDraft __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offsets 4 and 6 correspond to field slots 0 and 1 (4 + 2 × slot); an offset
            /// of 0 means the field is absent and the getter returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? InteractableHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Reserves two field slots, matching AddPlayerUnitHandle (slot 0) and
            /// AddInteractableHandle (slot 1).
            /// </summary>
            public static void StartFbWorldCommandRerollAbilityAscensionDraft(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandRerollAbilityAscensionDraft> EndFbWorldCommandRerollAbilityAscensionDraft(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandRerollAbilityAscensionDraft>(o);
            }
            public WorldCommandRerollAbilityAscensionDraft UnPack()
            {
                var _o = new WorldCommandRerollAbilityAscensionDraft();
                this.UnPackTo(_o);
                return _o;
            }
            
            public WorldCommandRerollAbilityAscensionDraft UnPackTo(WorldCommandRerollAbilityAscensionDraft _o) {
                // A missing handle becomes new EntityHandle() instead of keeping the InvalidEntity
                // value set by the field initializer.
                _o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            
            public static Offset<FbWorldCommandRerollAbilityAscensionDraft> Pack(FlatBufferBuilder builder, WorldCommandRerollAbilityAscensionDraft _o, IFlatBufferContext context) {
                // A null command produces a default offset and writes no table.
                if (_o == null) return default(Offset<FbWorldCommandRerollAbilityAscensionDraft>);
                // Each handle is packed immediately before its Add call, because a FlatBuffers
                // struct field must be written inline inside the open table, just before its slot
                // is recorded. Packing both handles first and adding them afterwards would break
                // that layout.
                StartFbWorldCommandRerollAbilityAscensionDraft(builder);
                AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
                AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.interactableHandle, context));
                return EndFbWorldCommandRerollAbilityAscensionDraft(builder);
            }
        }
    }
}
