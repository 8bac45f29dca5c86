/*
 * Moves a player entity back onto the navigation mesh near the centre of the combat it belongs to.
 * It is a cheat command that clients may send, and it carries its own FlatBuffers form. Resolve
 * finds the combat zone entity for the player and reads that entity's board position. It then asks
 * the read-only navigation view for the closest mesh point within recenterLeniency and writes that
 * point as both the player's board position and its last world position in combat. The nested
 * struct reads and writes the serialized table, and UnPack rebuilds a command with the
 * parameterless constructor followed by UnPackTo.
 */
using FixedPointy;
using FlatBuffers;
using LansaLix;
using LansaLix.Ares.Navigation;

namespace LansaLix.Ares
{
    public class WorldCommandCheatRecenterCombatPlayer : WorldCommand
    {
        /// <summary>
        /// Starts invalid, so a command made by the parameterless constructor names no entity until
        /// UnPackTo or the other constructor sets it.
        /// </summary>
        EntityHandle entityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Search radius for the nav-mesh lookup, in board position units. It is serialized as
        /// well, so a received command with this field present uses the sender's value instead of
        /// this initializer.
        /// </summary>
        Fix recenterLeniency = new Fix(50);

        public WorldCommandCheatRecenterCombatPlayer() { }

        public WorldCommandCheatRecenterCombatPlayer(EntityHandle setEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, message: "Expected setEntityHandle to be valid");
            entityHandle = setEntityHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatRecenterCombatPlayer;
        }
        public override bool CanBeSentFromClient()
        {
            return true;
        }
        public override bool IsCheatFromClient() { return true; }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldStateNavigation.IReadonly navigationReadonly = worldEngine.GetNavigationRo();

            // The combat handle is looked up before the validity check below. If the lookup gives
            // an invalid handle, the method returns after an info log and nothing is moved.
            EntityHandle combatEntityHandle = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(entityHandle);
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();

            if (combatEntityHandle.IsInvalid)
            {
                Log.Info(LogGroups.Gameplay, "Unable to recenter player because combat does not have a valid handle");
                return;
            }

            FixVec2 combatCenterPosition = worldState.GetWorldBoardDBRo().GetEntityPosition(combatEntityHandle);
            // newPosition is used only on a true result. Both stores below get the same point, so
            // the board position and the remembered combat position stay equal.
            if (navigationReadonly.GetClosestPointOnNavMesh(combatCenterPosition, recenterLeniency, out FixVec2 newPosition))
            {
                worldBoardDB.SetEntityPosition(entityHandle, newPosition);
                unitCombatDB.SetLastWorldPositionInCombat(entityHandle, newPosition);
            }
            else
            {
                // The log reports the leniency that was actually used, which may have come from
                // the serialized command rather than the default 50.
                Log.Info(LogGroups.Gameplay, $"Unable to recenter player because there are no valid points within {recenterLeniency} units of the combat center");
            }
        }
        public override string ToString()
        {
            return $"{GetType().Name} -entityId:{entityHandle}";
        }

        public struct FbWorldCommandCheatRecenterCombatPlayer : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            /// <summary>
            /// The root table's offset is stored as an int at the buffer's current Position,
            /// relative to that Position, so the table starts at that int plus Position.
            /// </summary>
            public static WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer GetRootAsFbWorldCommandCheatRecenterCombatPlayer(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatRecenterCombatPlayer(_bb, new WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer()); }
            public static WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer GetRootAsFbWorldCommandCheatRecenterCombatPlayer(ByteBuffer _bb, WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slots 4 and 6 belong to fields 0 and 1. A slot offset of 0 means the field
            /// was never written, and these getters return null for it.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? RecenterLeniency { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            /// <summary>
            /// The table has two fields: entityHandle in slot 0 and recenterLeniency in slot 1.
            /// </summary>
            public static void StartFbWorldCommandCheatRecenterCombatPlayer(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddRecenterLeniency(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> recenterLeniencyOffset) { builder.AddStruct(1, recenterLeniencyOffset.Value, 0); }
            public static Offset<WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer> EndFbWorldCommandCheatRecenterCombatPlayer(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer>(o);
            }

            public WorldCommandCheatRecenterCombatPlayer UnPack()
            {
                var _o = new WorldCommandCheatRecenterCombatPlayer();
                return this.UnPackTo(_o);
            }

            public WorldCommandCheatRecenterCombatPlayer UnPackTo(WorldCommandCheatRecenterCombatPlayer _o)
            {
                WorldCommandCheatRecenterCombatPlayer __obj = _o;
                // A missing handle becomes default(EntityHandle), overwriting the InvalidEntity
                // initializer.
                __obj.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                WorldCommandCheatRecenterCombatPlayer __obj2 = _o;
                // A missing leniency becomes default(Fix), replacing the 50 that the field
                // initializer set when UnPack called the parameterless constructor.
                __obj2.recenterLeniency = this.RecenterLeniency.HasValue ? this.RecenterLeniency.Value.UnPack() : default(FixedPointy.Fix);
                return _o;
            }

            public static Offset<WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer> Pack(FlatBufferBuilder builder, WorldCommandCheatRecenterCombatPlayer _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset instead of throwing.
                if (_o == null) return default(Offset<WorldCommandCheatRecenterCombatPlayer.FbWorldCommandCheatRecenterCombatPlayer>);
                StartFbWorldCommandCheatRecenterCombatPlayer(builder);
                // Each struct is packed as the argument of its Add call. A struct field must be
                // written inline right before AddStruct attaches it to the open table, so nothing
                // else may be written in between.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                AddRecenterLeniency(builder, FixedPointy.Fix.FbFix.Pack(builder, _o.recenterLeniency, context));
                return EndFbWorldCommandCheatRecenterCombatPlayer(builder);
            }
        }
    }
}
