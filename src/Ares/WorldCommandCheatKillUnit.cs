/*
 * Adds a client cheat command that kills a target unit on behalf of a source player unit, but only
 * when both units resolve to the same valid combat zone. An enemy-flagged target has CurrentHp set
 * to zero with the source recorded as its attacker, followed by a combat-resolution check. A
 * friendly-flagged target instead plays the global kill-local-player ability through the combat
 * action stack, after which its player action is ended. A missing or mismatched zone only logs a
 * warning and changes no state. The nested FlatBuffers struct stores the two handles as table
 * fields 0 and 1, in that order, and UnPack rebuilds the command from them.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.WorldHandle;
using FixedPointy;

namespace LansaLix.Ares
{
    public class WorldCommandCheatKillUnit : WorldCommand
    {
        /// <summary>
        /// The unit credited with the kill. In the friendly branch, only its board position is
        /// used.
        /// </summary>
        EntityHandle sourcePlayerUnitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// The unit that dies. Its team flags choose which branch Resolve takes.
        /// </summary>
        EntityHandle targetUnitHandle = EntityHandle.InvalidEntity;

        public WorldCommandCheatKillUnit() : base() {}
        /// <summary>
        /// Asserts that both handles are valid. UnPack skips this check by using the parameterless
        /// constructor.
        /// </summary>
        public WorldCommandCheatKillUnit(EntityHandle setSourcePlayerUnitHandle, EntityHandle setTargetUnitHandle) : base()
        {
            Log.Assert(LogGroups.Gameplay, setSourcePlayerUnitHandle.IsValid, "Expected setSourcePlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setTargetUnitHandle.IsValid, "Expected setTargetUnitHandle to be valid");
            sourcePlayerUnitHandle = setSourcePlayerUnitHandle;
            targetUnitHandle = setTargetUnitHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatKillUnit;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, 
                                     WorldState worldState, 
                                     AssetLibrary assetLibrary, 
                                     WorldStateChanges worldStateChanges)
        {	
            // Takes the writable combat DB because the enemy branch writes the attacker and the HP
            // stat through it.
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            WorldBoardDB.IReadonly worldBoardDB = worldState.GetWorldBoardDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // Looks up both zones before doing anything. An invalid handle from either lookup
            // lands in the final else branch and only logs.
            EntityHandle worldUnitCombatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(sourcePlayerUnitHandle);
            EntityHandle worldTargetUnitCombatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(targetUnitHandle);
            if (worldUnitCombatZoneEntityHandle.IsValid == true && worldTargetUnitCombatZoneEntityHandle.IsValid == true)
            {
                // Both units being in zones is not enough; they must be in the same zone.
                // Otherwise only the warning is logged.
                if (worldUnitCombatZoneEntityHandle == worldTargetUnitCombatZoneEntityHandle)
                {
                    Team targetTeam = unitCombatDb.GetTeam(targetUnitHandle);
                    // Enemy is tested first, so a team value carrying both Enemy and Friendly
                    // takes this branch. A value with neither flag does nothing and logs nothing.
                    if (targetTeam.HasFlag(Team.Enemy) == true)
                    {
                        unitCombatDb.SetMostRecentAttackerHandle(targetUnitHandle, sourcePlayerUnitHandle);
                        // Sets HP directly to 0, as the kill-enemies cheat does, then runs one
                        // combat-resolution check with the first flag true and the second false.
                        unitCombatDb.SetStat(targetUnitHandle, StatDataGuids.CurrentHp, 0);
                        
                        WorldEngineHelper.CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, true, false);
                    }
                    else if (targetTeam.HasFlag(Team.Friendly) == true)
                    {
                        // The position comes from the source unit, not the target. It is passed as
                        // both position arguments in the call below.
                        FixVec2 targetPos = worldBoardDB.GetEntityPosition(sourcePlayerUnitHandle);
                        AbilityData killLocalPlayerAbilityData = globalGameData.GetKillLocalPlayerAbilityData();
                        // The ability's own target info is passed on unchanged as the targeting
                        // data for the action-stack call.
                        TargetInfo.IReadonly emptyTargetInfo = killLocalPlayerAbilityData.GetTargetInfo();
                        
                        // Describes the target playing the kill ability for the Friendly team,
                        // with all three vectors zero.
                        WorldStateChangeUnitPlayAbility worldStateChangeUnitPlayAbility = new WorldStateChangeUnitPlayAbility(targetUnitHandle, killLocalPlayerAbilityData, false, false, 
                            FixVec2.Zero, FixVec2.Zero, FixVec2.Zero, Team.Friendly);
                        // The target is the acting unit. Both ability-in-use handles are Invalid,
                        // and the two trailing references before the change record are null.
                        CombatEngineHelper.AddAbilityToActionStackAndResolve(targetUnitHandle, targetPos, targetPos, FixVec2.Zero, emptyTargetInfo, true, false,
                            killLocalPlayerAbilityData, Ares.WorldHandle.Handle<Ares.WorldHandle.AbilityInUse>.Invalid, Ares.WorldHandle.Handle<Ares.WorldHandle.AbilityInUse>.Invalid, null, null, worldStateChangeUnitPlayAbility, worldEngine, worldState, assetLibrary, worldStateChanges);
                        // Ends the target's player action only after the ability has been added
                        // and resolved through the action stack.
                        WorldEngineHelper.EvalEndPlayerAction(targetUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
                else
                {
                    // The zones are valid but differ, for example a source in zone A and a target
                    // in zone B. Both handles are logged.
                    Log.Warning(LogGroups.Gameplay, $"Source unit and target unit are not in the same combat zone. SourceUnit.CombatZone: {worldUnitCombatZoneEntityHandle} - TargetUnit.CombatZone: {worldTargetUnitCombatZoneEntityHandle}");
                }
            }
            else
            {
                // Reached when either zone handle is invalid. Both are printed so the failing side
                // can be identified.
                Log.Warning(LogGroups.Gameplay, $"Could not get combat zone for source or target unit. SourceUnit.CombatZone: {worldUnitCombatZoneEntityHandle} - TargetUnit.CombatZone: {worldTargetUnitCombatZoneEntityHandle}");
            }
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandCheatKillUnit)}-SourcePlayerUnitHandle:{sourcePlayerUnitHandle}-TargetUnitHandle:{targetUnitHandle}";
        }
        
        public struct FbWorldCommandCheatKillUnit : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatKillUnit GetRootAsFbWorldCommandCheatKillUnit(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatKillUnit(_bb, new FbWorldCommandCheatKillUnit()); }
            public static FbWorldCommandCheatKillUnit GetRootAsFbWorldCommandCheatKillUnit(ByteBuffer _bb, FbWorldCommandCheatKillUnit obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatKillUnit __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 holds the source handle, matching field 0 written by
            /// AddSourcePlayerUnitHandle.
            /// </summary>
            public EntityHandle.FbEntityHandle? SourcePlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Vtable slot 6 holds the target handle, matching field 1 written by
            /// AddTargetUnitHandle.
            /// </summary>
            public EntityHandle.FbEntityHandle? TargetUnitHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Reserves two field slots, one for each handle.
            /// </summary>
            public static void StartFbWorldCommandCheatKillUnit(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddSourcePlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> sourcePlayerUnitHandleOffset) { builder.AddStruct(0, sourcePlayerUnitHandleOffset.Value, 0); }
            public static void AddTargetUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> targetUnitHandleOffset) { builder.AddStruct(1, targetUnitHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatKillUnit> EndFbWorldCommandCheatKillUnit(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatKillUnit>(o);
            }
            public WorldCommandCheatKillUnit UnPack() {
                var _o = new WorldCommandCheatKillUnit();
                return UnPackTo(_o);
            }
            public WorldCommandCheatKillUnit UnPackTo(WorldCommandCheatKillUnit _o) {
                // Each missing field falls back independently to a default EntityHandle, so one
                // handle can be present while the other is default.
                _o.sourcePlayerUnitHandle = SourcePlayerUnitHandle.HasValue ? SourcePlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.targetUnitHandle = TargetUnitHandle.HasValue ? TargetUnitHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            public static Offset<FbWorldCommandCheatKillUnit> Pack(FlatBufferBuilder builder, WorldCommandCheatKillUnit _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbWorldCommandCheatKillUnit>);
                StartFbWorldCommandCheatKillUnit(builder);
                // Each struct is written inline immediately before its Add call, because
                // FlatBuffers struct fields must be built inside the open table.
                AddSourcePlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.sourcePlayerUnitHandle, context));
                AddTargetUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.targetUnitHandle, context));
                return EndFbWorldCommandCheatKillUnit(builder);
            }
        }
    }
}
