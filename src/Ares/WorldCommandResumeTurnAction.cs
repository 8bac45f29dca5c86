/*
 * Lets a client put its own unit back into play by clearing that unit's ended-turn flag during a
 * player turn. The same validity check runs when a client submits the command and again when the
 * command is resolved against mutable state. If that state has changed in between, resolving does
 * nothing. A successful resolve records a resume-turn change.
 */
using LansaLix.Logging;
using FlatBuffers;

namespace LansaLix.Ares
{
    public partial class WorldCommandResumeTurnAction : WorldCommand
    {
        /// <summary>
        /// The unit whose turn resumes; it is also the only player handle allowed to send this
        /// command.
        /// </summary>
        private EntityHandle entityHandle;

        public WorldCommandResumeTurnAction() : base()
        {
        }

        public WorldCommandResumeTurnAction(EntityHandle setEntHandle)
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandResumeTurnAction;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return entityHandle;
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            return CheckValidity(worldStateRo, assetLibrary, out _);
        }

        /// <summary>
        /// On return, combatZoneHandle is invalid if the entity is unknown; otherwise it holds the
        /// looked-up zone, even when the turn check fails.
        /// </summary>
        private bool CheckValidity(WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, out EntityHandle combatZoneHandle)
        {
            CombatZoneDB.IReadonly combatZoneDBRO = worldStateRo.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly castSpellDB = worldStateRo.GetUnitCombatDBRo();

            combatZoneHandle = EntityHandle.InvalidEntity;
            // The sending client supplies the handle, so an unknown entity is logged as malicious
            // bytes.
            if (!castSpellDB.GetHasEntity(entityHandle))
            {
                Log.MaliciousBytesError(LogType.Warning, $"WorldCommandResumeTurnAction sent but the entity: {nameof(entityHandle)} does not exist [DDI] {entityHandle}");
                return false;
            }

            combatZoneHandle = castSpellDB.GetCombatZoneEntityHandle(entityHandle);
            // The || short-circuits, so the turn phase is read only for a valid zone; the log
            // below guards its read the same way, printing INITIAL otherwise.
            var castingInInvalidCombatZone = combatZoneHandle.IsInvalid || !combatZoneDBRO.GetTurnPhase(combatZoneHandle).IsPlayerTurn();
            if (castingInInvalidCombatZone)
            {
                Log.Warning(LogGroups.Gameplay, $"WorldCommandResumeTurnAction sent but it's not the player's turn: {entityHandle}, combat zone {combatZoneHandle}, phase {(combatZoneHandle.IsValid ? combatZoneDBRO.GetTurnPhase(combatZoneHandle) : TurnPhase.INITIAL)}");
                return false;
            }

            return true;
        }

        public override void Resolve(WorldEngine worldEngine,
                                     WorldState worldState,
                                     LansaLix.SharedDataLoader.AssetLibrary assetLibrary,
                                     WorldStateChanges worldStateChanges)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();

            // Validation repeats here because the state may have changed since the command
            // arrived.
            if (!CheckValidity(worldState, assetLibrary, out _))
            {
                return;
            }

            // The flag is cleared before the change is recorded, so the recorded change matches
            // the new state.
            unitCombatDB.SetHasEndedTurnState(entityHandle, false);

            var change = new WorldStateChangeResumeTurnAction(entityHandle);
            worldStateChanges.Add(change, false);
        }
    }
}
