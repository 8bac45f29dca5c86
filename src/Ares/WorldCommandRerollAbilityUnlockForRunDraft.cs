/*
 * Forwards a client's reroll request for an interactable's ability unlock draft to
 * AbilityDraftHelper.RerollAbilityUnlockDraft. The client sends its unit handle and the
 * interactable's handle. IsValidCommandFromClient only confirms that the interactable exists, and
 * Resolve then passes both handles, unchanged, to the helper along with the world engine, state,
 * asset library and change list. The nested FbWorldCommandRerollAbilityUnlockForRunDraft struct
 * packs the pair as a two-slot FlatBuffers table. UnPack writes the decoded handles straight into
 * a new command's fields.
 */
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandRerollAbilityUnlockForRunDraft : WorldCommand
    {
        /// <summary>
        /// playerUnitHandle also serves as the bound player handle returned by
        /// GetPlayerHandleCanOnlyBeSentByThisClient, so the unit handle is what the command is tied
        /// to.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Used by UnPack, which sets both fields afterwards without the asserts in the other
        /// constructor.
        /// </summary>
        public WorldCommandRerollAbilityUnlockForRunDraft() { }

        public WorldCommandRerollAbilityUnlockForRunDraft(EntityHandle setPlayerUnitHandle, EntityHandle setInteractableHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setInteractableHandle.IsValid, "Expected setInteractableHandle to be valid");

            playerUnitHandle = setPlayerUnitHandle;
            interactableHandle = setInteractableHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandRerollAbilityUnlockForRunDraft;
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
        /// Only the interactable's existence is checked here; the player unit is not looked up, and
        /// nothing here checks that the interactable holds a draft.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (!worldStateRo.GetInteractableDBRo().GetHasEntity(interactableHandle))
            {
                // Logs the handle that was not found before rejecting the command.
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandRerollAbilityUnlockForRunDraft: interactable not found [DDI] {interactableHandle}");
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDraftHelper.RerollAbilityUnlockDraft(playerUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            // Produces e.g.
            // WorldCommandRerollAbilityUnlockForRunDraft-PlayerUnitHandle:<h>-InteractableHandle:<h>.
            return $"{GetType().Name}-PlayerUnitHandle:{playerUnitHandle}-InteractableHandle:{interactableHandle}";
        }

        #region Flatbuffers
        public struct FbWorldCommandRerollAbilityUnlockForRunDraft : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandRerollAbilityUnlockForRunDraft GetRootAsFbWorldCommandRerollAbilityUnlockForRunDraft(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandRerollAbilityUnlockForRunDraft(_bb, new FbWorldCommandRerollAbilityUnlockForRunDraft()); }
            /// <summary>
            /// The leading 32-bit root offset is added to the current position to locate the table,
            /// so the same bytes read correctly from any starting position.
            /// </summary>
            public static FbWorldCommandRerollAbilityUnlockForRunDraft GetRootAsFbWorldCommandRerollAbilityUnlockForRunDraft(FlatBuffers.ByteBuffer _bb, FbWorldCommandRerollAbilityUnlockForRunDraft obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandRerollAbilityUnlockForRunDraft __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerUnitHandle
            {
                get
                {
                    // Offset 4 is slot 0 and 6 below is slot 1; a 0 result means the field was
                    // left out, and the getter then returns null instead of a handle.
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
            /// StartTable(2) reserves exactly the two slots used by the Add methods below; adding a
            /// third field needs a larger count here.
            /// </summary>
            public static void StartFbWorldCommandRerollAbilityUnlockForRunDraft(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// AddStruct writes the slot only when the offset differs from the default 0, and the
            /// handle must have been written into the open table just before this call.
            /// </summary>
            public static void AddPlayerUnitHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddInteractableHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> interactableHandleOffset) { builder.AddStruct(1, interactableHandleOffset.Value, 0); }
            public static FlatBuffers.Offset<FbWorldCommandRerollAbilityUnlockForRunDraft> EndFbWorldCommandRerollAbilityUnlockForRunDraft(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbWorldCommandRerollAbilityUnlockForRunDraft>(o);
            }
            public WorldCommandRerollAbilityUnlockForRunDraft UnPack()
            {
                var _o = new WorldCommandRerollAbilityUnlockForRunDraft();
                return this.UnPackTo(_o);
            }
            public WorldCommandRerollAbilityUnlockForRunDraft UnPackTo(WorldCommandRerollAbilityUnlockForRunDraft _o)
            {
                // Missing fields give new EntityHandle() instead of keeping the InvalidEntity
                // initializer.
                _o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.interactableHandle = this.InteractableHandle.HasValue ? this.InteractableHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            public static FlatBuffers.Offset<FbWorldCommandRerollAbilityUnlockForRunDraft> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandRerollAbilityUnlockForRunDraft _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset 0 and no table is started.
                if (_o == null) return default(FlatBuffers.Offset<FbWorldCommandRerollAbilityUnlockForRunDraft>);

                StartFbWorldCommandRerollAbilityUnlockForRunDraft(builder);
                AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
                AddInteractableHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.interactableHandle, context));

                return EndFbWorldCommandRerollAbilityUnlockForRunDraft(builder);
            }
        }
        #endregion
    }
}
