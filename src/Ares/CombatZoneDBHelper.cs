/*
 * Creates combat zone entities and answers turn-phase questions about a zone or about the zone a
 * player is in. CreateCombatZone registers the new entity in the entity, board and combat zone
 * databases and records a WorldStateChangeCombatZoneAdded. It then spawns the combat start vote
 * interactable at the zone's position, passing the zone handle. The player queries resolve the
 * zone through GetCombatZoneHandle and read its CombatState turn phase. They return false when the
 * handle is invalid or the zone has no combat state.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class CombatZoneDBHelper
    {
        /// <summary>
        /// Creates a new combat zone entity that needs to be triggered.
        /// </summary>
        public static EntityHandle CreateCombatZone(FixVec2 worldPosition,
            string encounterGuid,
            Fix triggerRadius,
            Fix fenceRadius,
            int enemyValueWinCondition,
            IReadOnlyList<CombatEncounterEnemyWaveGenerated> enemyWaves,
            IReadOnlyList<StageRecordUpdate>? stageRecordUpdates,
            IReadOnlyList<string>? playerRecordUpdates,
            IReadOnlyList<string>? playerRecordUpdatesOnLoss,
            List<string> interactablesToSpawnOnVictory,
            string lootToSpawnOnVictoryGuid,
            string? blightDataGuid,
            CombatZoneRingType combatZoneRingType,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            EntityDB entityDb = worldState.GetEntityDB();
            WorldBoardDB worldBoardDb = worldState.GetWorldBoardDB();
            CombatZoneDB combatZoneDb = worldState.GetCombatZoneDB();
            GlobalGameData gameData = assetLibrary.GetOrLoadGlobalGameData();

            // Each DB registers the new handle before the calls that write that DB's data for it:
            // position on the board, then InitCombatZone.
            EntityHandle combatZoneHandle = entityDb.AddEntity(EntityType.CombatZone);
            worldBoardDb.RegisterEntity(combatZoneHandle);
            worldBoardDb.SetEntityPosition(combatZoneHandle, worldPosition);
            combatZoneDb.RegisterEntity(combatZoneHandle);
            combatZoneDb.InitCombatZone(combatZoneHandle,
                encounterGuid,
                triggerRadius,
                fenceRadius,
                enemyValueWinCondition,
                enemyWaves,
                stageRecordUpdates,
                playerRecordUpdates,
                playerRecordUpdatesOnLoss,
                interactablesToSpawnOnVictory,
                lootToSpawnOnVictoryGuid,
                blightDataGuid,
                combatZoneRingType);

            // The change carries the position, both radii and the ring type; the rest of the init
            // data is kept only in the combat zone DB.
            worldStateChanges.Add(new WorldStateChangeCombatZoneAdded(combatZoneHandle, worldPosition, triggerRadius, fenceRadius, combatZoneRingType), skipLogging: false);

            InteractableData combatVoteData = gameData.GetCombatStartVote();
            // The vote interactable spawns at the zone's own position and is passed
            // combatZoneHandle, with empty strings for two string arguments and CurrencyType.NONE.
            InteractableHelper.SpawnInteractable(worldPosition,
                Fix.Zero,
                combatVoteData.Guid,
                string.Empty,
                string.Empty,
                CurrencyType.NONE,
                combatZoneHandle,
                worldEngine,
                worldState,
                assetLibrary,
                worldStateChanges);

            return combatZoneHandle;
        }

        /// <summary>
        /// True once the turn phase of the player's zone reports that combat has started;
        /// IsInActiveCombat tests IsCombatActive instead of HasCombatStarted.
        /// </summary>
        public static bool IsInCombat(EntityHandle playerHandle, UnitCombatDB.IReadonly unitCombatDbRo, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            bool isInCombat = false;
            EntityHandle combatZoneHandle = GetCombatZoneHandle(playerHandle, unitCombatDbRo);
            if (combatZoneHandle.IsValid && combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatStateRo))
            {
                isInCombat = combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase().HasCombatStarted();
            }

            return isInCombat;
        }

        public static bool IsInActiveCombat(EntityHandle playerHandle, UnitCombatDB.IReadonly unitCombatDbRo, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            EntityHandle combatZoneHandle = GetCombatZoneHandle(playerHandle, unitCombatDbRo);
            return IsCombatActive(combatZoneHandle, combatZoneDbRo);
        }

        /// <summary>
        /// Moves the zone's turn phase machine to FINAL only when a combat state is returned and
        /// the handle is valid.
        /// </summary>
        public static void SetCombatFinished(EntityHandle combatZoneHandle, CombatZoneDB combatZoneDb)
        {
            CombatState combatState = combatZoneDb.GetCombatState(combatZoneHandle);
            if (combatZoneHandle.IsValid && combatState != null)
            {
                combatState.turnPhaseStateMachine.SetState(TurnPhase.FINAL, 0);
            }
        }

        public static bool IsCombatFinished(EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            bool isFinished = false;
            if (combatZoneHandle.IsValid && combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatStateRo))
            {
                isFinished = combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase().IsCombatFinished();
            }

            return isFinished;
        }

        public static bool IsCombatActive(EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            bool isActive = false;
            if (combatZoneHandle.IsValid && combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatStateRo))
            {
                isActive = combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase().IsCombatActive();
            }

            return isActive;
        }

        /// <summary>
        /// Stays InvalidEntity unless the player handle is valid and the player has a unit combat
        /// entry; callers still check IsValid on the result.
        /// </summary>
        public static EntityHandle GetCombatZoneHandle(EntityHandle playerHandle, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            EntityHandle combatZoneHandle = EntityHandle.InvalidEntity;
            if (playerHandle.IsValid && unitCombatDbRo.GetHasEntity(playerHandle))
            {
                combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(playerHandle);
            }

            return combatZoneHandle;
        }

        /// <summary>
        /// No objective is reported during INITIAL, before the first turn, even if the zone already has an objective enemy.
        /// </summary>
        public static bool TryGetObjectiveUnitEntityHandle(EntityHandle playerHandle, UnitCombatDB.IReadonly unitCombatDbRo, CombatZoneDB.IReadonly combatZoneDbRo, out EntityHandle objectiveUnitHandle)
        {
            objectiveUnitHandle = EntityHandle.InvalidEntity;
            EntityHandle combatZoneHandle = GetCombatZoneHandle(playerHandle, unitCombatDbRo);
            // The checks short-circuit in order, so TryGetObjectiveEnemy runs only for a valid
            // zone whose combat state is past INITIAL; objectiveUnitHandle stays InvalidEntity
            // whenever an earlier check fails.
            return combatZoneHandle.IsValid
                && combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatStateRo)
                && combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() != TurnPhase.INITIAL
                && WorldEngineHelper.TryGetObjectiveEnemy(combatZoneHandle, unitCombatDbRo, out objectiveUnitHandle);
        }

        /// <summary>
        /// True at the first zone that is not finished; a zone with no combat state counts as
        /// unfinished because IsCombatFinished returns false for it. With no zones the result is
        /// false.
        /// </summary>
        public static bool IsAnyUnfinishedCombat(CombatZoneDB.IReadonly combatZoneDbRo)
        {
            foreach (EntityHandle combatZoneHandle in combatZoneDbRo.GetCombatZones())
            {
                if (!IsCombatFinished(combatZoneHandle, combatZoneDbRo))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
