/*
 * Defines a cheat command that a client may send to kill a player unit, along with its FlatBuffers
 * table. The kill only happens while the unit is in a combat zone. Resolve plays the kill ability
 * from the global game data on the unit through the regular ability pipeline, then runs the
 * end-of-action evaluation so death is handled by existing logic. Outside combat it only logs.
 * Pack writes the unit handle as the table's only field, and UnPack reads it back into a new
 * command.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares {
    public class WorldCommandCheatKillPlayer : WorldCommand {
        /// <summary>
        /// Unit to kill. It stays InvalidEntity until the constructor or UnPackTo sets it.
        /// </summary>
        EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;

        public WorldCommandCheatKillPlayer() {
            // no data
        }

        public WorldCommandCheatKillPlayer(EntityHandle setPlayerUnitHandle) {
            // An invalid handle is only asserted on and is still stored.
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setLocalPlayerUnitHandle to be valid");

            playerUnitHandle = setPlayerUnitHandle;
        }

        public override FbWorldCommandType GetFbType() {
            return FbWorldCommandType.FbWorldCommandCheatKillPlayer;
        }

        /// <summary>
        /// This and IsCheatFromClient both return true, so clients may send the command and it is
        /// treated as a cheat when they do.
        /// </summary>
        public override bool CanBeSentFromClient() {
            return true;
        }

        public override bool IsCheatFromClient() {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {

            UnitCombatDB.IReadonly combatDbRo = worldState.GetUnitCombatDBRo();
            WorldBoardDB.IReadonly boardDbRo = worldState.GetWorldBoardDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // A valid combat-zone handle is the test for being in combat. Any other result falls
            // to the log-only branch, which changes no state.
            if( combatDbRo.GetCombatZoneEntityHandle( playerUnitHandle ).IsValid ) {
                // Local player is within combat! Just kill them, letting death logic carry it the rest of the way.

                FixVec2 localPlayerPos = boardDbRo.GetEntityPosition( playerUnitHandle );
                // The kill ability and its target info come from the global game data. What the
                // ability actually does is defined by that data, not here.
                AbilityData killLocalPlayerAbilityData = globalGameData.GetKillLocalPlayerAbilityData();
                TargetInfo.IReadonly killLocalPlayerTargetInfo = killLocalPlayerAbilityData.GetTargetInfo();

                // Describes the ability play for the change set: the unit is the caster, the team
                // is Friendly, both bool flags are false and all three vectors are zero.
                WorldStateChangeUnitPlayAbility wscUnitPlayAbility = new WorldStateChangeUnitPlayAbility( playerUnitHandle, killLocalPlayerAbilityData, false, false, FixVec2.Zero, FixVec2.Zero, FixVec2.Zero, Team.Friendly );

                // Source and target positions are both the unit's own position, so the ability
                // lands on the player itself. Both ability-in-use handles are Invalid and the two
                // null arguments are left empty. Changes go into the same worldStateChanges passed
                // to Resolve.
                CombatEngineHelper.AddAbilityToActionStackAndResolve(  playerUnitHandle, localPlayerPos, localPlayerPos, FixVec2.Zero, killLocalPlayerTargetInfo, true, false, killLocalPlayerAbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, null, null, wscUnitPlayAbility, worldEngine, worldState, assetLibrary, worldStateChanges );

                // Runs after the ability has resolved, so the end-of-action evaluation sees the
                // unit's new state.
                WorldEngineHelper.EvalEndPlayerAction( playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges );
            }
            else
            {
                // Must be out of combat and did not find the player in combat
                Log.Info( LogGroups.Gameplay, "Cannot kill local player while outside of combat" );
            }
        }

        /// <summary>
        /// Names the command and its target handle for log output.
        /// </summary>
        public override string ToString() {
            return $"{nameof( WorldCommandCheatKillPlayer )}-PlayerUnitHandle:{playerUnitHandle}";
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage ("ReaderWriter", "RWG010:Forbidden member", Justification = "Flatbuffers")]
        public struct FbWorldCommandCheatKillPlayer : IFlatbufferObject {
            #pragma warning disable ReaderWriter101   // keep the offset for safety. It could be used in the future. IDL can be updated.
            private Table __p;
            #pragma warning restore ReaderWriter101  // keep the offset for safety. It could be used in the future. IDL can be updated.
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatKillPlayer GetRootAsFbWorldCommandCheatKillPlayer(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatKillPlayer(_bb, new FbWorldCommandCheatKillPlayer()); }
            /// <summary>
            /// Reads the leading 32-bit root offset, measured from Position, and views the table
            /// that starts there.
            /// </summary>
            public static FbWorldCommandCheatKillPlayer GetRootAsFbWorldCommandCheatKillPlayer(ByteBuffer _bb, FbWorldCommandCheatKillPlayer obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatKillPlayer __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Field 0 sits at vtable slot 4. An offset of 0 means the field is absent, and null is
            /// returned.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static void StartFbWorldCommandCheatKillPlayer(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// FlatBuffers structs are stored inline, so the handle must be packed right before
            /// this call, inside the open table, as Pack does.
            /// </summary>
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatKillPlayer> EndFbWorldCommandCheatKillPlayer(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatKillPlayer>(o);
            }
            public WorldCommandCheatKillPlayer UnPack() {
                var _o = new WorldCommandCheatKillPlayer();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandCheatKillPlayer UnPackTo(WorldCommandCheatKillPlayer _o) {
                // An absent field becomes a default-constructed EntityHandle, not InvalidEntity.
                _o.playerUnitHandle = this.PlayerUnitHandle.HasValue ? this.PlayerUnitHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            public static Offset<FbWorldCommandCheatKillPlayer> Pack(FlatBufferBuilder builder, WorldCommandCheatKillPlayer _o, IFlatBufferContext context) {
                // A null command gives the zero offset without starting a table.
                if (_o == null) return default(Offset<FbWorldCommandCheatKillPlayer>);
                StartFbWorldCommandCheatKillPlayer(builder);
                AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerUnitHandle, context));
                return EndFbWorldCommandCheatKillPlayer(builder);
            }
        }
    }
}
