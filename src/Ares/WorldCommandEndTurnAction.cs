/*
 * Handles a player's request to end their turn in a combat zone. CheckValidity is used both to
 * screen the command from a client and at the start of Resolve. It requires the entity to exist in
 * UnitCombatDB and to belong to a valid combat zone in a player-turn phase. Resolve may then play
 * an equipped end-turn emote through a nested command, and it adds an end-turn state change. It
 * updates a player record when the unit has moved since its last combat position, then marks the
 * turn ended. If the zone's player phase can now end, it evaluates the player action and then the
 * end of the player turn.
 */
using FlatBuffers;
using LansaLix.Ares;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using FixedPointy;

namespace LansaLix.Ares
{
    public class WorldCommandEndTurnAction : WorldCommand
    {
        /// <summary>
        /// Has no initializer, so it holds a default EntityHandle until the constructor or UnPackTo
        /// sets it.
        /// </summary>
        private EntityHandle entityHandle;
        
        //for deserialization use only
        public WorldCommandEndTurnAction()
        {
            
        }
        
        public WorldCommandEndTurnAction(EntityHandle setEntHandle)
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            this.entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandEndTurnAction;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Ties the command to the entity whose turn it ends, so the command is bound to the client
        /// owning that handle.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return this.entityHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Client screening only needs the yes/no answer, so the combat zone handle is
            // discarded.
            return CheckValidity(worldStateRo, assetLibrary, out EntityHandle _);
        }

        private bool CheckValidity(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out EntityHandle combatZoneHandle)
        {
            CombatZoneDB.IReadonly combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly unitCombatDb = worldStateRo.GetUnitCombatDBRo();
            combatZoneHandle = EntityHandle.InvalidEntity;
            
            if (!unitCombatDb.GetHasEntity(entityHandle))
            {
                Log.MaliciousBytesError(LogType.Warning, "WorldCommandEndTurnAction sent but the entity: does not exist [DDI] " + entityHandle);
                return false;
            }

            combatZoneHandle = unitCombatDb.GetCombatZoneEntityHandle(entityHandle);

            // Short-circuiting means GetTurnPhase is called only with a valid zone handle. The log
            // message uses the same guard and falls back to TurnPhase.INITIAL.
            if (combatZoneHandle.IsInvalid || !combatZoneDbRo.GetTurnPhase(combatZoneHandle).IsPlayerTurn())
            {
                Log.Warning(LogGroups.Gameplay, $"WorldCommandEndTurnAction sent but it's not the player's turn: {entityHandle}, combat zone {combatZoneHandle}, phase {(combatZoneHandle.IsValid ? combatZoneDbRo.GetTurnPhase(combatZoneHandle) : TurnPhase.INITIAL)}");
                return false;
            }

            return true;
        }
        
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            InventoryDB.IReadonly inventoryDbRo = worldState.GetInventoryDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
            
            // Resolve repeats the checks and does nothing on failure. The check also provides
            // combatZoneHandle, which is used at the end.
            if (!CheckValidity(worldState, assetLibrary, out EntityHandle combatZoneHandle))
            {
                return;
            }

            int playerCount = worldGenerationDbRo.GetMaxPlayerCount();
            // The end-turn emote plays only in sessions allowing more than one player, and only
            // if one is equipped.
            if (playerCount > 1
                && CosmeticsHelper.TryGetCosmeticInSlot(entityHandle, CosmeticSlotType.EmoteEndTurn, inventoryDbRo, characterClassDbRo, assetLibrary, out SharedSOs.CosmeticData waypointCosmeticData))
            {
                // Resolved at once through the engine, so the emote's changes go into
                // worldStateChanges before the end-turn change added below.
                WorldCommand wc = new WorldCommandPlayCosmetic(entityHandle, waypointCosmeticData.Guid);
                worldEngine.ResolveWorldCommand(wc, worldState, worldStateChanges);
            }

            WorldStateChangeEndTurnAction worldStateChangeEndTurnEarlyAction = new WorldStateChangeEndTurnAction(entityHandle);
            
            worldStateChanges.Add(worldStateChangeEndTurnEarlyAction);

            FixVec2 lastPositionInCombat = unitCombatDb.GetLastWorldPositionInCombat(entityHandle);
            FixVec2 pos = worldState.GetWorldBoardDBRo().GetEntityPosition(entityHandle);
            if (!unitCombatDb.GetHasEndedTurnState(entityHandle))
            {
                // The distance is scaled by 10 and floored. A move of 0.05 gives 0.5, which floors
                // to 0 and makes no update, while a move of 0.1 gives 1 and updates. The threshold
                // is about a tenth of a world unit, within fixed-point precision.
                if ((int)FixMath.Floor((pos - lastPositionInCombat).GetMagnitude() * 10) > 0)
                {
                    PlayerRecordHelper.UpdatePlayerRecord(entityHandle, "m4Epsoze", worldEngine, worldState, assetLibrary, worldStateChanges, true);
                }
            }

            // Set after the movement check so that check sees the state from before this command.
            unitCombatDb.SetHasEndedTurnState(entityHandle, true);
            
            // Runs only once the helper allows the zone's player phase to end. Start-player-action
            // is evaluated before the end of the turn.
            if (WorldEngineHelper.CanEndPlayerTurnPhase(combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges))
            {
                WorldEngineHelper.EvalStartPlayerAction(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                WorldEngineHelper.EvalEndPlayerTurn(combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Reads and writes a one-slot table holding the entity handle struct.
        /// </summary>
        public struct FbWorldCommandEndTurnAction : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandEndTurnAction GetRootAsFbWorldCommandEndTurnAction(ByteBuffer _bb) { return GetRootAsFbWorldCommandEndTurnAction(_bb, new FbWorldCommandEndTurnAction()); }
            public static FbWorldCommandEndTurnAction GetRootAsFbWorldCommandEndTurnAction(ByteBuffer _bb, FbWorldCommandEndTurnAction obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandEndTurnAction __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Returns null when the vtable shows no handle was written.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static void StartFbWorldCommandEndTurnAction(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandEndTurnAction> EndFbWorldCommandEndTurnAction(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandEndTurnAction>(o);
            }
            public WorldCommandEndTurnAction UnPack()
            {
                var _o = new WorldCommandEndTurnAction();
                return this.UnPackTo(_o);
            }
            public WorldCommandEndTurnAction UnPackTo(WorldCommandEndTurnAction _o)
            {
                var __EntityHandle = this.EntityHandle;
                // A missing handle unpacks as a default-constructed EntityHandle.
                _o.entityHandle = __EntityHandle.HasValue ? __EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            public static Offset<FbWorldCommandEndTurnAction> Pack(FlatBufferBuilder builder, WorldCommandEndTurnAction _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandEndTurnAction>);
                // Builds the table directly with Start, Add and End instead of a Create helper.
                // The handle struct is packed inline between them.
                FbWorldCommandEndTurnAction.StartFbWorldCommandEndTurnAction(builder);
                FbWorldCommandEndTurnAction.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return FbWorldCommandEndTurnAction.EndFbWorldCommandEndTurnAction(builder);
            }
        }
    }
}
