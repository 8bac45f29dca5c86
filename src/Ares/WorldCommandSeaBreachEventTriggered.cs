/*
 * Represents a client's choice at a sea breach event, naming the acting player unit, the sea
 * breach interactable and the chosen event interactable. A client may send it, and it is bound to
 * the player unit it names. Validation requires the event choice interactable to exist in the
 * interactable database. Resolve then hands all three handles to SeaBreachHelper together with the
 * world state and change set. The nested FlatBuffers struct reads the three handles as inline
 * structs from a received buffer, unpacks them into a new command, and packs a command back into a
 * three-field table.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandSeaBreachEventTriggered : WorldCommand
    {
        /// <summary>
        /// All three handles start invalid. The parameterless constructor, which UnPack uses,
        /// leaves them that way until UnPackTo assigns the wire values.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private EntityHandle seaBreachInteractableHandle = EntityHandle.InvalidEntity;
        private EntityHandle eventChoiceInteractableHandle = EntityHandle.InvalidEntity;

        public WorldCommandSeaBreachEventTriggered()
        {
        }

        public WorldCommandSeaBreachEventTriggered(EntityHandle setPlayerUnitHandle, EntityHandle setSeaBreachInteractableHandle, EntityHandle setEventChoiceInteractableHandle)
        {
            // These asserts cover only locally built commands; commands decoded from the wire skip
            // this constructor.
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setSeaBreachInteractableHandle.IsValid, "Expected seaBreachInteractableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setEventChoiceInteractableHandle.IsValid, "Expected setEventChoiceInteractableHandle to be valid");

            playerUnitHandle = setPlayerUnitHandle;
            seaBreachInteractableHandle = setSeaBreachInteractableHandle;
            eventChoiceInteractableHandle = setEventChoiceInteractableHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSeaBreachEventTriggered;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Exposes the player unit handle as the one player this command is bound to when a client
        /// sends it.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerUnitHandle;
        }

        /// <summary>
        /// Only the event choice interactable is looked up here; the player unit and sea breach
        /// handles are not checked. A missing interactable is logged through the malicious-bytes
        /// channel and the command is rejected.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (!worldStateRo.GetInteractableDBRo().GetHasEntity(eventChoiceInteractableHandle))
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"WorldCommandSeaBreachEventTriggered: interactable not found [DDI] {eventChoiceInteractableHandle}");
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // All game effects of the choice come from the helper; this command does nothing
            // beyond passing its handles and context on.
            SeaBreachHelper.TriggerSeaBreachEventChoice(playerUnitHandle, seaBreachInteractableHandle, eventChoiceInteractableHandle, worldState, assetLibrary, worldStateChanges);
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandSeaBreachEventTriggered)}-PlayerUnitHandle:{playerUnitHandle}-SeaBreachInteractableHandle:{seaBreachInteractableHandle}-EventChoiceInteractableHandle:{eventChoiceInteractableHandle}";
        }


        // NOTE: This gets used on the server when it receives a command on the wire.
        public struct FbWorldCommandSeaBreachEventTriggered : IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSeaBreachEventTriggered GetRootAsFbWorldCommandSeaBreachEventTriggered(ByteBuffer _bb) { return GetRootAsFbWorldCommandSeaBreachEventTriggered(_bb, new FbWorldCommandSeaBreachEventTriggered()); }
            /// <summary>
            /// The root int at the buffer's position is the table offset relative to that position,
            /// so the two are added to get the table's absolute start.
            /// </summary>
            public static FbWorldCommandSeaBreachEventTriggered GetRootAsFbWorldCommandSeaBreachEventTriggered(ByteBuffer _bb, FbWorldCommandSeaBreachEventTriggered obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandSeaBreachEventTriggered __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offsets 4, 6 and 8 are slots 0, 1 and 2, matching AddPlayerUnitHandle,
            /// AddSeaBreachInteractableHandle and AddEventChoiceInteractableHandle. A stored struct
            /// is read in place at the table position plus its offset. A missing one gives null.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? SeaBreachInteractableHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? EventChoiceInteractableHandle { get { int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            /// <summary>
            /// The table has three slots, one per handle. It must be started before any Add call
            /// and closed with EndFbWorldCommandSeaBreachEventTriggered.
            /// </summary>
            public static void StartFbWorldCommandSeaBreachEventTriggered(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddSeaBreachInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> seaBreachInteractableHandleOffset) { builder.AddStruct(1, seaBreachInteractableHandleOffset.Value, 0); }
            public static void AddEventChoiceInteractableHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> eventChoiceInteractableHandleOffset) { builder.AddStruct(2, eventChoiceInteractableHandleOffset.Value, 0); }
            public static Offset<WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered> EndFbWorldCommandSeaBreachEventTriggered(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered>(o);
            }

            public WorldCommandSeaBreachEventTriggered UnPack()
            {
                var _o = new WorldCommandSeaBreachEventTriggered();
                return UnPackTo(_o);
            }
            public WorldCommandSeaBreachEventTriggered UnPackTo(WorldCommandSeaBreachEventTriggered _o)
            {
                // A handle missing from the buffer becomes default(EntityHandle) rather than the
                // InvalidEntity value the fields start with.
                _o.playerUnitHandle = PlayerUnitHandle.HasValue ? PlayerUnitHandle.Value.UnPack() : default(EntityHandle);
                _o.seaBreachInteractableHandle = SeaBreachInteractableHandle.HasValue ? SeaBreachInteractableHandle.Value.UnPack() : default(EntityHandle);
                _o.eventChoiceInteractableHandle = EventChoiceInteractableHandle.HasValue ? EventChoiceInteractableHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }

            public static Offset<WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered> Pack(FlatBufferBuilder builder, WorldCommandSeaBreachEventTriggered _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered>);
                // FlatBuffers stores structs inline in their table. Each handle is therefore
                // packed inside the open table, immediately before its Add call, rather than ahead
                // of the StartFbWorldCommandSeaBreachEventTriggered call as strings or sub-tables
                // would be.
                StartFbWorldCommandSeaBreachEventTriggered(builder);
                WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered.AddPlayerUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
                WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered.AddSeaBreachInteractableHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.seaBreachInteractableHandle, context));
                WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered.AddEventChoiceInteractableHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.eventChoiceInteractableHandle, context));
                return WorldCommandSeaBreachEventTriggered.FbWorldCommandSeaBreachEventTriggered.EndFbWorldCommandSeaBreachEventTriggered(builder);
            }
        }
    }
}
