/*
 * Turns gameplay events into writes on per-player records held in the world state's player record
 * database; the events include damage, healing, shields, status effects, currency changes, deaths,
 * ability use, pickups, stage entry and run endings. Public handlers decide which entities count
 * as players and build a PlayerRecordUpdateContext describing the run and the units involved. They
 * then funnel into a few write primitives: UpdatePlayerRecord (set true or add one),
 * IncrementPlayerRecord (add an amount), SetPlayerRecord (store a value) and ResetPlayerRecord.
 * After each write except a reset, PostPlayerRecordUpdate feeds quest progress, interactable
 * triggers and status-effect procs and queues a WorldStateChangePlayerRecordUpdated. Data-driven
 * records come from FilteredPlayerRecordUpdateList assets, matched against the context by reason
 * and filter parameters, and each write primitive returns early while the world engine is doing a
 * combat preview.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Static helper whose only fields are two constant loot list ids, so every method works solely
    /// on the WorldEngine, WorldState, AssetLibrary and WorldStateChanges passed in and needs no
    /// setup call before use.
    /// </summary>
    public static class PlayerRecordHelper
    {
        /// <summary>
        /// Asset id of the loot list that UpdatePlayerRecordForEquipmentConsumed checks to decide
        /// whether a consumed item raises the UsedFish reason; if the library cannot resolve it,
        /// that reason is never raised.
        /// </summary>
        private static readonly string fishListGuid   = "BhXuVmxK";
        /// <summary>
        /// Asset id of the loot list that UpdatePlayerRecordForEquipmentConsumed checks for the
        /// UsedPotion reason; an unresolved id means consumed items never raise that reason.
        /// </summary>
        private static readonly string potionListGuid = "l88Maw6r";

        /// <summary>
        /// Appends, in GetUnits order, every unit that UnitCombatDBHelper reports as a player,
        /// optionally restricted to one party; a null partyId takes players from every party. The
        /// list is not cleared first, so callers hand in an empty pooled list, and any handles
        /// already in it stay there.
        /// </summary>
        public static void FindEntityHandlesForPlayersInRun(UnitCombatDB.IReadonly unitCombatDbRo, List<EntityHandle> entityHandles, string partyId = null)
        {
            foreach (EntityHandle unitHandle in unitCombatDbRo.GetUnits())
            {
                if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, unitHandle))
                {
                    // Party ids are compared with string ==, which is an ordinal, case-sensitive
                    // match.
                    if (partyId == null || unitCombatDbRo.GetPartyId(unitHandle) == partyId)
                    {
                        entityHandles.Add(unitHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the same set FindEntityHandlesForPlayersInRun would collect, without building a
        /// list. GenerateStandardContextForPlayerRecordUpdate calls it with a party id to fill
        /// NumPlayersInRun, which the MultiplayerOnly and SoloPlayerOnly filters read. Example: two
        /// players in party A and one in party B give 2 for A, 1 for B and 3 for null.
        /// </summary>
        public static int GetNumPlayersInRun(UnitCombatDB.IReadonly unitCombatDbRo, string partyId = null)
        {
            int numPlayers = 0;
            foreach (EntityHandle unitHandle in unitCombatDbRo.GetUnits())
            {
                if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, unitHandle))
                {
                    if (partyId == null || unitCombatDbRo.GetPartyId(unitHandle) == partyId)
                    {
                        numPlayers++;
                    }
                }
            }
            return numPlayers;
        }

        /// <summary>
        /// Does not consult the record database: the result is true exactly when the handle is
        /// valid and the unit combat database marks the unit as a player. The invalid-handle test
        /// comes first so callers can pass EntityHandle.InvalidEntity, for example an absent
        /// target, without reaching the player lookup.
        /// </summary>
        private static bool DoesEntityHavePlayerRecord(EntityHandle entityHandle, PlayerRecordUpdateParameters playerRecordUpdateParams)
        {
            if (entityHandle.IsInvalid)
            {
                return false;
            }

            // Only update player records for players.
            if (!UnitCombatDBHelper.GetUnitIsPlayer(playerRecordUpdateParams.WorldState.GetUnitCombatDBRo(), entityHandle))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies UpdatePlayerRecord with quest progress to every player of every party in the
        /// run, so a Bool record becomes true and any other storable record gains exactly one per
        /// player. An id that does not resolve to a record asset leaves every player untouched,
        /// because UpdatePlayerRecord returns after the failed lookup.
        /// </summary>
        public static void AddToPlayerRecordForAllPlayersInRun(string variableGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            // The pooled list goes back to the pool when the using block ends, so the handles must
            // not be kept past it.
            using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playerEntityHandles);
                foreach (EntityHandle entityHandle in playerEntityHandles)
                {
                    PlayerRecordHelper.UpdatePlayerRecord(entityHandle, variableGuid, worldEngine, worldState, assetLibrary, worldStateChanges, true);
                }
            }
        }

        /// <summary>
        /// True only outside both the hub and the intro stage. Because it is false in the intro
        /// stage, the intro-only branch of UpdatePlayerRecordForRunCompletion and its run-counter
        /// branch never both run in one call.
        /// </summary>
        public static bool ShouldIncrementRunCounterPlayerRecords(WorldGenerationDB.IReadonly worldGenerationDbRo, GlobalGameData globalGameData)
        {
            return !WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRo) && !WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDbRo, globalGameData);
        }

        /// <summary>
        /// Adds the same amount to each record of an already filtered list by calling the
        /// parameter-object overload of IncrementPlayerRecord per entry. A record that appears
        /// twice in the list is incremented twice, an empty list does nothing, and a false
        /// ShouldUpdateRecord skips the whole list before any lookup.
        /// </summary>
        private static void IncrementPlayerRecords(EntityHandle playerHandle, List<PlayerRecordVariableData> records, int amount, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            if (!playerRecordUpdateParams.ShouldUpdateRecord)
            {
                return;
            }

            foreach (PlayerRecordVariableData playerRecordData in records)
            {
                IncrementPlayerRecord(playerHandle, playerRecordData.Guid, amount, playerRecordUpdateParams, worldStateChanges);
            }
        }

        /// <summary>
        /// Overload taking PlayerRecordUpdateParameters: it applies the ShouldUpdateRecord gate,
        /// which the core overload has no notion of, then unpacks engine, state and library and
        /// forwards to the core.
        /// </summary>
        public static void IncrementPlayerRecord(EntityHandle playerHandle, string variableGuid, int amount, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            if (!playerRecordUpdateParams.ShouldUpdateRecord || playerRecordUpdateParams.WorldEngine.IsDoingCombatPreview)
            {
                return;
            }
            IncrementPlayerRecord(playerHandle, variableGuid, amount, playerRecordUpdateParams.WorldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Core additive write. In order it skips during a combat preview, resolves the record
        /// definition (an unknown id returns silently), skips one special-cased id, requires the
        /// entity to be a player, and adds amount to the stored value unless the record is
        /// QuestObjectiveOnly or Bool-typed. PostPlayerRecordUpdate still runs for those two kinds,
        /// so a QuestObjectiveOnly record moves quests without ever being stored. Unlike
        /// UpdatePlayerRecord, records with Queried lifetime are stored here.
        /// </summary>
        public static void IncrementPlayerRecord(EntityHandle entityHandle, string recordGuid, int amount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (new ProfilingUtils.Sample("PlayerRecordHelper.IncrementPlayerRecord"))
            {
                if (worldEngine.IsDoingCombatPreview)
                {
                    return;
                }

                // The definition is needed first because the storage rule (lifetime and data type)
                // and every post-update consumer take PlayerRecordVariableData, not the id.
                if (!assetLibrary.TryGetData(recordGuid, out PlayerRecordVariableData recordVariable))
                {
                    return;
                }

                // Special case HACK to avoid resetting deprecated Loot Vestige record.
                if (recordGuid == "QroEDpAf")
                {
                    return;
                }

                // Make sure that the entity in question is actually a player.
                if (!UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), entityHandle))
                {
                    return;
                }

                PlayerRecordDBV2 playerRecordDbRw = worldState.GetPlayerRecordDB();

                // Worked cases: an Integer record with a storable lifetime and amount 25 gains 25
                // and quests see 25; a Bool record with amount 25 keeps its stored value while
                // quests still see 25; an amount of 0 adds nothing yet still runs every
                // post-update step.
                if (recordVariable.Lifetime != PlayerRecordVariableLifetime.QuestObjectiveOnly && recordVariable.DataType != PlayerRecordVariableDataType.Bool)
                {
                    playerRecordDbRw.IncrementPlayerRecordValue(entityHandle, recordVariable, amount);
                }

                // Passes the caller's amount rather than 1, so quest objectives that count
                // quantities advance by the full increment.
                PostPlayerRecordUpdate(entityHandle, recordVariable, amount, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// List form of UpdatePlayerRecord used by the ascended and drafted handlers: every matched
        /// record is set true or bumped by one, with quest progress, and no amount is involved. A
        /// false ShouldUpdateRecord skips the list; the combat preview check is left to
        /// UpdatePlayerRecord.
        /// </summary>
        private static void UpdatePlayerRecords(EntityHandle playerHandle, List<PlayerRecordVariableData> records, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            if (!playerRecordUpdateParams.ShouldUpdateRecord)
            {
                return;
            }

            foreach (PlayerRecordVariableData playerRecordData in records)
            {
                UpdatePlayerRecord(playerHandle, playerRecordData.Guid, playerRecordUpdateParams.WorldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges, true);
            }
        }

        /// <summary>
        /// Event-style write: a Bool record is set to true and any other storable record gains one.
        /// Records with QuestObjectiveOnly or Queried lifetime are not stored, but with
        /// updateQuestProgress true they still reach PostPlayerRecordUpdate with an amount of 1.
        /// With updateQuestProgress false the value is stored without quest progress, interactable
        /// trigger, status-effect proc or WorldStateChangePlayerRecordUpdated; the vestige mastery
        /// and legacy vestige patch steps call it that way.
        /// </summary>
        public static void UpdatePlayerRecord(EntityHandle entityHandle, string recordGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool updateQuestProgress = true)
        {
            using (new ProfilingUtils.Sample("PlayerRecordHelper.UpdatePlayerRecord"))
            {
                if (worldEngine.IsDoingCombatPreview)
                {
                    return;
                }

                Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, $"Expected setEntityHandle to be valid. {entityHandle}");
                Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(recordGuid), "Expected setRecordGuid to be valid. " + recordGuid);

                if (!assetLibrary.TryGetData(recordGuid, out PlayerRecordVariableData recordVariable))
                {
                    return;
                }

                // Make sure that the entity in question is actually a player.
                if (!UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), entityHandle))
                {
                    return;
                }

                // Special case HACK to avoid resetting deprecated Loot Vestige record.
                if (recordGuid == "QroEDpAf")
                {
                    return;
                }

                PlayerRecordDBV2 playerRecordDbRw = worldState.GetPlayerRecordDB();

                // Worked cases: three calls on an Integer record with a storable lifetime raise it
                // by 3; three calls on a Bool record leave it true after the first; a Queried
                // record is never written here but, with quest progress on, still advances quests
                // once per call.
                if (recordVariable.Lifetime != PlayerRecordVariableLifetime.QuestObjectiveOnly && recordVariable.Lifetime != PlayerRecordVariableLifetime.Queried)
                {
                    if (recordVariable.DataType == PlayerRecordVariableDataType.Bool)
                    {
                        playerRecordDbRw.SetPlayerRecordValue(entityHandle, recordVariable, true);
                    }
                    else
                    {
                        playerRecordDbRw.IncrementPlayerRecordValue(entityHandle, recordVariable, 1);
                    }
                }

                if (updateQuestProgress)
                {
                    PostPlayerRecordUpdate(entityHandle, recordVariable, 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Overwrites the stored value instead of adding to it, converting the int to the record's
        /// declared data type, with the same storable-lifetime rule as UpdatePlayerRecord.
        /// PostPlayerRecordUpdate is called with 1, not with value, so quests see one update of
        /// size one whatever was written; setting a best rank to 7 reports 1.
        /// </summary>
        public static void SetPlayerRecord(EntityHandle entityHandle, string recordGuid, int value, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (new ProfilingUtils.Sample("PlayerRecordHelper.SetPlayerRecord"))
            {
                if (worldEngine.IsDoingCombatPreview)
                {
                    return;
                }

                Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, $"Expected entityHandle to be valid. {entityHandle}");
                Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(recordGuid), "Expected recordGuid to be valid. " + recordGuid);
                // Logged before any lookup, so calls later rejected for an unknown id or a
                // non-player still appear in the log.
                Log.Info(LogGroups.Gameplay, $"SetPlayerRecord: EntityHandle:{entityHandle}-RecordGuid:{recordGuid}-Value:{value}");

                if (!assetLibrary.TryGetData(recordGuid, out PlayerRecordVariableData recordVariable))
                {
                    return;
                }

                // Make sure that the entity in question is actually a player.
                if (!UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), entityHandle))
                {
                    return;
                }

                // Special case HACK to avoid resetting deprecated Loot Vestige record.
                if (recordGuid == "QroEDpAf")
                {
                    return;
                }

                PlayerRecordDBV2 playerRecordDbRw = worldState.GetPlayerRecordDB();
                if (recordVariable.Lifetime != PlayerRecordVariableLifetime.QuestObjectiveOnly && recordVariable.Lifetime != PlayerRecordVariableLifetime.Queried)
                {
                    switch (recordVariable.DataType)
                    {
                        case PlayerRecordVariableDataType.Bool:
                            // Any non-zero value counts as true: 1, 5 and -1 all store true and
                            // only 0 stores false.
                            playerRecordDbRw.SetPlayerRecordValue(entityHandle, recordVariable, value != 0);
                            break;

                        case PlayerRecordVariableDataType.Byte:
                            // The int is narrowed to a byte; 0 to 255 are kept as they are, and
                            // under C#'s default unchecked conversion larger values keep only
                            // their low 8 bits, so 300 stores 44.
                            playerRecordDbRw.SetPlayerRecordValue(entityHandle, recordVariable, (byte)value);
                            break;

                        case PlayerRecordVariableDataType.Integer:
                            playerRecordDbRw.SetPlayerRecordValue(entityHandle, recordVariable, value);
                            break;

                        default:
                            // An unrecognised data type writes nothing but still falls through to
                            // PostPlayerRecordUpdate, so quests and listeners are told the record
                            // changed.
                            Log.Error(LogGroups.Gameplay, $"SetPlayerRecord encountered unknown record type: {recordVariable.DataType}");
                            break;
                    }
                }

                PostPlayerRecordUpdate(entityHandle, recordVariable, 1, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Shared tail of the increment, update and set paths. It advances quests by updateAmount,
        /// re-evaluates interactables driven by player record updates, procs OnPlayerRecordUpdated
        /// status effects with the player as both source and target and the changed record
        /// attached, and finally queues a WorldStateChangePlayerRecordUpdated. Callers invoke it
        /// after their write step, so consumers that read the record see the new value.
        /// </summary>
        private static void PostPlayerRecordUpdate(EntityHandle entityHandle, PlayerRecordVariableData playerRecordVariable, int updateAmount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestDB questDbRw = worldState.GetQuestDB();
            QuestHelper.UpdateQuestProgressForPlayerRecordUpdate(entityHandle, playerRecordVariable, questDbRw, worldEngine, worldState, worldStateChanges, assetLibrary, updateAmount);
            InteractableHelper.HandlePlayerRecordUpdateTrigger(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            CombatEngineHelper.ProcAllStatusEffects(entityHandle, entityHandle, ProcType.OnPlayerRecordUpdated, 0, null, false, worldEngine, worldState, assetLibrary, worldStateChanges, playerRecordVariable);
            // Queued after the quest, interactable and status-effect steps, so in
            // worldStateChanges it follows any changes those steps add.
            worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(entityHandle, playerRecordVariable.Guid));
        }

        /// <summary>
        /// Bool overload: true becomes 1 and false 0, and the int overload then maps that through
        /// its data-type switch, so a Byte or Integer record receives 1 or 0.
        /// </summary>
        public static void SetPlayerRecord(EntityHandle entityHandle, string recordGuid, bool value, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }
            SetPlayerRecord(entityHandle, recordGuid, value ? 1 : 0, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Returns a stored record to its reset value through the database. It takes the definition
        /// directly, does not check that the entity is a player, and neither advances quests nor
        /// procs status effects; it only re-evaluates interactable triggers and queues the change
        /// notification. Queried and QuestObjectiveOnly records, which the other writers never
        /// store, are refused with a warning.
        /// </summary>
        public static void ResetPlayerRecord(EntityHandle entityHandle, PlayerRecordVariableData playerRecordVariable, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            PlayerRecordDBV2 playerRecordDbRw = worldState.GetPlayerRecordDB();
            if (playerRecordVariable.Lifetime == PlayerRecordVariableLifetime.Queried || playerRecordVariable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly)
            {
                Log.Warning(LogGroups.Gameplay, "Trying to reset player record " + playerRecordVariable.name + " but it is not Perpetual. This is invalid.");
                return;
            }

            Log.Info(LogGroups.Gameplay, "Resetting player record " + playerRecordVariable.name + "-" + playerRecordVariable.Guid);

            playerRecordDbRw.ResetPlayerRecordValue(entityHandle, playerRecordVariable);
            InteractableHelper.HandlePlayerRecordUpdateTrigger(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(entityHandle, playerRecordVariable.Guid));
        }

        /// <summary>
        /// Marks the intro run completed on the player's entry through LoadIntroRunCompleted; no
        /// PostPlayerRecordUpdate or change notification follows, so quests and listeners are not
        /// told about this flag here.
        /// </summary>
        public static void SetIntroRunComplete(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }
            PlayerRecordDBV2 playerRecordDbRw = worldState.GetPlayerRecordDB();
            playerRecordDbRw.LoadIntroRunCompleted(entityHandle, true);
        }

        /// <summary>
        /// Runs UpdateStageEntryPlayerRecords for every player in the run, in GetUnits order, for
        /// the stage with the given id.
        /// </summary>
        public static void UpdateStageEntryPlayerRecordsForAllPlayersInRun(string stageGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playerEntityHandles);
                foreach (EntityHandle entityHandle in playerEntityHandles)
                {
                    PlayerRecordHelper.UpdateStageEntryPlayerRecords(entityHandle, stageGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Applies a stage asset's entry rules to one player: each record in
        /// PlayerRecordUpdatesOnEntry gets an UpdatePlayerRecord with quest progress, then each
        /// record in PlayerRecordsToResetOnEntry is reset. All resets come after all updates, so a
        /// record listed in both is reset last. An id that does not resolve to a Stage does
        /// nothing.
        /// </summary>
        public static void UpdateStageEntryPlayerRecords(EntityHandle entityHandle, string stageGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            if (assetLibrary.TryGetData(stageGuid, out Stage worldGenStage))
            {
                foreach (PlayerRecordVariableData record in worldGenStage.PlayerRecordUpdatesOnEntry)
                {
                    UpdatePlayerRecord(entityHandle, record.Guid, worldEngine, worldState, assetLibrary, worldStateChanges, true);
                }
                foreach (PlayerRecordVariableData record in worldGenStage.PlayerRecordsToResetOnEntry)
                {
                    ResetPlayerRecord(entityHandle, record, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Records one UpdatePlayerRecord per point of mana actually saved, capped at the ability's
        /// current mana cost. Worked example: unadjusted cost 3 and adjustment -1 give a cost of 2,
        /// so a reduction of 5 is clamped to 2 and the record is updated twice. An adjustment of -5
        /// gives Max(0, -2) = 0, and a zero or negative reduction leaves the loop empty.
        /// </summary>
        public static void UpdateAbilityCostReductionPlayerRecords(EntityHandle entityHandle, Handle<AbilityInUse> abilityHandle, int costReductionAmount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            if (abilityHandle.IsInvalid)
            {
                return;
            }

            // The player check comes before any ability database access, so invalid handles and
            // non-player units never reach the ability lookups.
            if (entityHandle.IsInvalid || !UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), entityHandle))
            {
                return;
            }

            AbilityDB abilityDbRw = worldState.GetAbilityDB();
            string abilityDataId = abilityDbRw.GetAbilityInUseDataId(entityHandle, abilityHandle);

            if (assetLibrary.TryGetData(abilityDataId, out AbilityData equippedAbilityData))
            {
                int unadjustedAbilityCost = equippedAbilityData.GetUnadjustedCostForResource(ResourceType.ManaPoints);
                int abilityCostAdjustment = abilityDbRw.GetManaCostAdjustment(entityHandle, abilityHandle);
                // Clamped at 0 so a large negative adjustment cannot make the cap negative.
                int totalAbilityManaCost = System.Math.Max(0, unadjustedAbilityCost + abilityCostAdjustment);

                costReductionAmount = System.Math.Min(costReductionAmount, totalAbilityManaCost);

                // Each iteration is a separate update with quest progress, so an Integer record
                // grows by one per point and quests get one update of 1 per point rather than a
                // single update of the total.
                for (int i = 0; i < costReductionAmount; ++i)
                {
                    UpdatePlayerRecord(entityHandle, "eldJhU5b", worldEngine, worldState, assetLibrary, worldStateChanges, true);
                }
            }
        }

        /// <summary>
        /// Counts turns of cooldown actually removed, capped at the ability's current cooldown turn
        /// count; a reduction of 3 on an ability with 2 turns left counts 2. For each counted turn
        /// it updates one fixed record and, when the entity is executing an ability that resolves
        /// to AbilityData, adds 1 to that ability's AbilityReducedCooldown matches without
        /// superlative tracking. Nothing happens unless the reduced ability's own data id resolves.
        /// </summary>
        public static void UpdateAbilityCooldownReductionPlayerRecords(EntityHandle entityHandle, Handle<AbilityInUse> abilityHandle, int cooldownReductionAmount, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            if (abilityHandle.IsInvalid)
            {
                return;
            }

            if (entityHandle.IsInvalid || !UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), entityHandle))
            {
                return;
            }

            AbilityDB abilityDbRw = worldState.GetAbilityDB();
            string abilityDataId = abilityDbRw.GetAbilityInUseDataId(entityHandle, abilityHandle);

            if (assetLibrary.TryGetData(abilityDataId, out AbilityData equippedAbilityData))
            {
                int abilityTurnCooldown = abilityDbRw.GetAbilityCooldownTurnCount(entityHandle, abilityHandle);
                cooldownReductionAmount = System.Math.Min(cooldownReductionAmount, abilityTurnCooldown);

                // The filtered records come from the ability currently being executed, which can
                // differ from the ability whose cooldown changed; without an ability database
                // entry the id is empty and the filtered step is skipped.
                string abilityBeingExecutedDataId   = worldState.GetAbilityDBRo().GetHasEntity(entityHandle) ? worldState.GetAbilityDBRo().GetAbilityBeingExecuted(entityHandle) : string.Empty;
                AbilityData                  abilityBeingExecutedData      = null;
                bool                         hasAbilityBeingExecutedData   = !string.IsNullOrEmpty(abilityBeingExecutedDataId) && assetLibrary.TryGetData(abilityBeingExecutedDataId, out abilityBeingExecutedData);
                // Built once before the loop because nothing in it changes between iterations;
                // with an invalid target, NumPlayersInRun is counted from the instigator's own
                // party.
                PlayerRecordUpdateParameters playerRecordUpdateParameters  = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
                PlayerRecordUpdateContext    playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(entityHandle, EntityHandle.InvalidEntity, playerRecordUpdateParameters.WorldState, playerRecordUpdateParameters.AssetLibrary);

                for (int i = 0; i < cooldownReductionAmount; ++i)
                {
                    UpdatePlayerRecord(entityHandle, "2u191oTE", worldEngine, worldState, assetLibrary, worldStateChanges, true);
                    if (hasAbilityBeingExecutedData && abilityBeingExecutedData != null)
                    {
                        IncrementRelatedFilteredRecords(entityHandle, abilityBeingExecutedData.PlayerRecordUpdates, playerRecordUpdateContextBase, playerRecordUpdateParameters, FilteredPlayerRecordUpdateReason.AbilityReducedCooldown, FilteredPlayerRecordUpdateReason.None, 1, false, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a relative currency change into earned and spent records; absolute changes record
        /// nothing. A positive Run delta adds to an earned total and raises RunCurrencyEarned and
        /// its _Amount reason; a negative Run delta adds the magnitude to a spent total, one to a
        /// spend count, and raises the Spent reasons. A negative Gold delta only adds to a
        /// gold-spent total. A zero delta, a positive Gold delta or any other currency type records
        /// nothing.
        /// </summary>
        public static void AddToPlayerRecordForCurrencyChange(EntityHandle playerUnitHandle, bool absolute, long valueDelta, CurrencyType currencyType, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            if (playerRecordUpdateParams.WorldEngine.IsDoingCombatPreview)
            {
                return;
            }

            if (absolute)
            {
                return;
            }

            AssetLibrary                 assetLibrary                  = playerRecordUpdateParams.AssetLibrary;
            AbilityDB.IReadonly          abilityDbRo                   = playerRecordUpdateParams.WorldState.GetAbilityDBRo();
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(playerUnitHandle, EntityHandle.InvalidEntity, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary);
            string                    equippedAbilityDataId         = abilityDbRo.GetHasEntity(playerUnitHandle) ? abilityDbRo.GetAbilityBeingExecuted(playerUnitHandle) : string.Empty;

            // Worked example: a Run delta of +12 adds 12 to the earned total, then matching
            // RunCurrencyEarned records gain 1 and RunCurrencyEarned_Amount records gain 12, first
            // from the global list with superlatives and then from the executing ability's list
            // without.
            if (!absolute && valueDelta > 0 && currencyType == CurrencyType.Run)
            {
                IncrementPlayerRecord(playerUnitHandle, "GJJd4OPR", (int)valueDelta, playerRecordUpdateParams, worldStateChanges);
                IncrementRelatedFilteredRecords(playerUnitHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunCurrencyEarned, FilteredPlayerRecordUpdateReason.RunCurrencyEarned_Amount, (int)valueDelta, true, worldStateChanges);
                if (!string.IsNullOrEmpty(equippedAbilityDataId))
                {
                    if (assetLibrary.TryGetData(equippedAbilityDataId, out AbilityData equippedAbilityData))
                    {
                        IncrementRelatedFilteredRecords(playerUnitHandle, equippedAbilityData.PlayerRecordUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunCurrencyEarned, FilteredPlayerRecordUpdateReason.RunCurrencyEarned_Amount, (int)valueDelta, false, worldStateChanges);
                    }
                }
            }

            // Worked example: a Run delta of -30 adds 30 to the spent total and 1 to the spend
            // count, then RunCurrencySpent matches gain 1 and RunCurrencySpent_Amount matches gain
            // 30; the sign is flipped so every recorded amount is positive.
            if (!absolute && valueDelta < 0 && currencyType == CurrencyType.Run)
            {
                IncrementPlayerRecord(playerUnitHandle, "Id8GwLHD", (int)-valueDelta, playerRecordUpdateParams, worldStateChanges);
                IncrementPlayerRecord(playerUnitHandle, "U1KM5C1L", 1, playerRecordUpdateParams, worldStateChanges);
                IncrementRelatedFilteredRecords(playerUnitHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunCurrencySpent, FilteredPlayerRecordUpdateReason.RunCurrencySpent_Amount, (int)-valueDelta, true, worldStateChanges);
                if (!string.IsNullOrEmpty(equippedAbilityDataId))
                {
                    if (assetLibrary.TryGetData(equippedAbilityDataId, out AbilityData equippedAbilityData))
                    {
                        IncrementRelatedFilteredRecords(playerUnitHandle, equippedAbilityData.PlayerRecordUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunCurrencySpent, FilteredPlayerRecordUpdateReason.RunCurrencySpent_Amount, (int)-valueDelta, false, worldStateChanges);
                    }
                }
            }
            
            if (!absolute && valueDelta < 0 && currencyType == CurrencyType.Gold)
            {
                IncrementPlayerRecord(playerUnitHandle, "CxSHIAgf", (int)-valueDelta, playerRecordUpdateParams, worldStateChanges);
            }
        }

        /// <summary>
        /// Handles a death as it happens; nothing runs unless the dying entity has a
        /// scriptable-object id that resolves to UnitData. Then, in order: a dying player gets a
        /// death record and Death matches; every player in the run gets the unit's on-death
        /// records, two fixed counters and, for an affix boss, one more; every player gets
        /// KilledEnemy matches from the global list; and the most recent attacker, if a player,
        /// gets KilledEnemy matches from the ability it is executing.
        /// </summary>
        public static void AddToPlayerRecordForUnitDeathImmediate(EntityHandle dyingEntityHandle, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            WorldEngine           worldEngine           = playerRecordUpdateParams.WorldEngine;
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            WorldState            worldState            = playerRecordUpdateParams.WorldState;
            UnitCombatDB          unitCombatDbRw        = worldState.GetUnitCombatDB();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo  = worldState.GetScriptableObjectDBRo();
            AbilityDB.IReadonly          abilityDbRo           = worldState.GetAbilityDBRo();
            AssetLibrary          assetLibrary          = playerRecordUpdateParams.AssetLibrary;
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (scriptableObjectDbRo.GetHasEntity(dyingEntityHandle) && scriptableObjectDbRo.TryGetGuid(dyingEntityHandle, out string dyingUnitGuid) && assetLibrary.TryGetData(dyingUnitGuid, out UnitData dyingUnitData))
            {
                // Dying unit's player record
                {
                    if (DoesEntityHavePlayerRecord(dyingEntityHandle, playerRecordUpdateParams))
                    {
                        UpdatePlayerRecord(dyingEntityHandle, "XzRgkAgV", playerRecordUpdateParams.WorldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges);
                        PlayerRecordUpdateContext playerRecordUpdateContext = GenerateStandardContextForPlayerRecordUpdate(dyingEntityHandle, EntityHandle.InvalidEntity, worldState, assetLibrary);
                        IncrementRelatedFilteredRecords(dyingEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.Death, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                    }
                }

                {
                    // GetPlayerRecordsOnDeath lets each unit asset name extra records, and they go
                    // to every player in the run, not only the one credited with the kill.
                    foreach (PlayerRecordVariableData record in dyingUnitData.GetPlayerRecordsOnDeath())
                    {
                        AddToPlayerRecordForAllPlayersInRun(record.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                {
                    AddToPlayerRecordForAllPlayersInRun("dAUBDX7N", worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                {
                    AddToPlayerRecordForAllPlayersInRun("DATOx9Cy", worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                if (dyingUnitData.IsAffixBoss())
                {
                    AddToPlayerRecordForAllPlayersInRun("kAFB7Gmz", worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Involved parties logic
                using (GenericPools.GetList(out List<PlayerRecordVariableData> records))
                {
                    // The unit credited with the kill may be invalid or a non-player, in which
                    // case only the party-wide KilledEnemy step below runs.
                    EntityHandle attackerEntityHandle = unitCombatDbRw.GetMostRecentAttackerHandle(dyingEntityHandle);

                    using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
                    {
                        // Increment the Killed Enemy player record for all players in the party (even if they didn't get the credit).
                        PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRw, playerEntityHandles);
                        foreach (EntityHandle playerHandle in playerEntityHandles)
                        {
                            // The dying unit is the context target, so ValidUnits filters test its
                            // UnitData and, when its handle is valid, NumPlayersInRun is counted
                            // from the dying unit's party rather than the player's.
                            PlayerRecordUpdateContext playerRecordUpdateContext = GenerateStandardContextForPlayerRecordUpdate(playerHandle, dyingEntityHandle, worldState, assetLibrary);
                            IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, playerRecordUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.KilledEnemy, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                        }

                        // Increment the ability kill tracker for the party member that actually got the credit.
                        if (attackerEntityHandle.IsValid && DoesEntityHavePlayerRecord(attackerEntityHandle, playerRecordUpdateParams))
                        {
                            PlayerRecordUpdateContext playerRecordUpdateContext = GenerateStandardContextForPlayerRecordUpdate(attackerEntityHandle, dyingEntityHandle, worldState, assetLibrary);
                            string                    equippedAbilityDataId     = abilityDbRo.GetAbilityBeingExecuted(attackerEntityHandle);
                            if (!string.IsNullOrEmpty(equippedAbilityDataId))
                            {
                                if (assetLibrary.TryGetData(equippedAbilityDataId, out AbilityData equippedAbilityData))
                                {
                                    // The ability's own list is passed without superlative
                                    // tracking, as with every ability-owned list in this helper.
                                    IncrementRelatedFilteredRecords(attackerEntityHandle, equippedAbilityData.PlayerRecordUpdates, playerRecordUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.KilledEnemy, FilteredPlayerRecordUpdateReason.None, 1, false, worldStateChanges);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises villain-kill rank records to the rank earned this run and counts one villain kill
        /// per player; nothing happens if the villain id from world generation does not resolve to
        /// VillainData. Ranked runs give tierLevel + 2 ranks and other runs give 1, so tier 3 in a
        /// ranked run gives 5. Records are only raised: a player holding 4 is set to 5, one holding
        /// 6 keeps 6.
        /// </summary>
        public static void AddToPlayerRecordForVillainDeath(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            WorldGenerationDB.IReadonly worldGenDbRo             = worldState.GetWorldGenerationDBRo();
            UnitCombatDB.IReadonly      unitCombatDbRw           = worldState.GetUnitCombatDBRo();
            RunTrackingDB.IReadonly     runTrackingDbRw          = worldState.GetRunTrackingDBRo();
            // Reads VillainKillMaxRankPlayerRecordUpdateList, a different list from the
            // FilteredPlayerRecordUpdateList that the other handlers here match against.
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().VillainKillMaxRankPlayerRecordUpdateList;

            string                    villainDataGuid  = worldGenDbRo.GetVillainGuid();
            if(!assetLibrary.TryGetData(villainDataGuid, out VillainData villainData, false))
            {
                return;
            }
            var villainUnit = villainData.VillainUnit;
            using (GenericPools.GetList(out List<PlayerRecordVariableData> records))
            {
                var campaignDifficulty = worldGenDbRo.GetRunDifficultyLevel();
                var isRanked         = worldGenDbRo.GetIsRankedRun();
                var tierLevel        = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), campaignDifficulty);
                int numRanksToGive   = isRanked ? (tierLevel + 2) : 1;

                using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
                {
                    PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRw, playerEntityHandles);
                    foreach (EntityHandle playerHandle in playerEntityHandles)
                    {
                        PlayerRecordUpdateContext playerRecordUpdateContext = GenerateStandardContextForPlayerRecordUpdate(playerHandle, EntityHandle.InvalidEntity, worldState, assetLibrary);
                        // The context has no target entity, so TargetUnitData is filled by hand
                        // with the villain's unit; ValidUnits filters then test the villain, and
                        // NumPlayersInRun comes from this player's party.
                        playerRecordUpdateContext.TargetUnitData = villainUnit;
                        // Each call clears the shared records list first, so every player starts
                        // from a fresh match set.
                        TryGetFilteredPlayerRecordUpdatesForReason(globalFilteredPlayerUpdates, FilteredPlayerRecordUpdateReason.KilledEnemy, playerRecordUpdateContext, records);

                        foreach (PlayerRecordVariableData record in records)
                        {
                            PlayerRecordFlexVariable currentRecordValue = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, record.Guid, worldEngine, worldState, assetLibrary);
                            int currentInt = currentRecordValue.GetInt();
                            // SetPlayerRecord replaces the value, so this comparison is what keeps
                            // the record a running maximum rather than the last rank earned.
                            if (numRanksToGive > currentInt)
                            {
                                PlayerRecordHelper.SetPlayerRecord(playerHandle, record.Guid, numRanksToGive, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }

                        PlayerRecordHelper.IncrementPlayerRecord(playerHandle, "JofB7eJe", 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// For a player who ascends an ability: updates one fixed record, then every
        /// AbilityAscended match from the global list and from the ascended ability's own list
        /// through UpdatePlayerRecords (set true or add one), and finally one superlative update.
        /// The context carries no AbilityData here, so ValidActionTagDatas filters are not applied.
        /// Invalid handles and non-players get nothing.
        /// </summary>
        public static void UpdatePlayerRecordsForAbilityAscended(EntityHandle instigatorEntityHandle, AbilityData ascendedAbilityData, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            WorldEngine  worldEngine  = playerRecordUpdateParams.WorldEngine;
            WorldState   worldState   = playerRecordUpdateParams.WorldState;
            AssetLibrary assetLibrary = playerRecordUpdateParams.AssetLibrary;

            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(instigatorEntityHandle, EntityHandle.InvalidEntity, playerRecordUpdateParams.WorldState, assetLibrary);
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(instigatorEntityHandle, playerRecordUpdateParams))
            {
                UpdatePlayerRecord(instigatorEntityHandle, "OybhfNuD", worldEngine, worldState, assetLibrary, worldStateChanges);

                using (GenericPools.GetList(out List<PlayerRecordVariableData> records))
                {
                    FilteredPlayerRecordUpdateList abilityFilteredPlayerUpdates = ascendedAbilityData.PlayerRecordUpdates;

                    // One pooled list holds the global matches and then the ability matches; each
                    // lookup clears it, so the second UpdatePlayerRecords sees only the ability's
                    // matches.
                    TryGetFilteredPlayerRecordUpdatesForReason(globalFilteredPlayerUpdates, FilteredPlayerRecordUpdateReason.AbilityAscended, playerRecordUpdateContextBase, records);
                    UpdatePlayerRecords(instigatorEntityHandle, records, playerRecordUpdateParams, worldStateChanges);

                    TryGetFilteredPlayerRecordUpdatesForReason(abilityFilteredPlayerUpdates, FilteredPlayerRecordUpdateReason.AbilityAscended, playerRecordUpdateContextBase, records);
                    UpdatePlayerRecords(instigatorEntityHandle, records, playerRecordUpdateParams, worldStateChanges);

                    SuperlativeHelper.UpdateManagedSuperlativeTracking(instigatorEntityHandle, FilteredPlayerRecordUpdateReason.AbilityAscended, playerRecordUpdateContextBase, 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Same flow as the ascended handler but for AbilityDrafted and without a fixed record:
        /// global matches, then the drafted ability's own matches, then one superlative update; no
        /// AbilityData is set on the context, so action-tag filters are skipped.
        /// </summary>
        public static void UpdatePlayerRecordsForAbilityDrafted(EntityHandle instigatorEntityHandle, AbilityData draftedAbilityData, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            WorldEngine  worldEngine  = playerRecordUpdateParams.WorldEngine;
            WorldState   worldState   = playerRecordUpdateParams.WorldState;
            AssetLibrary assetLibrary = playerRecordUpdateParams.AssetLibrary;

            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(instigatorEntityHandle, EntityHandle.InvalidEntity, playerRecordUpdateParams.WorldState, assetLibrary);
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(instigatorEntityHandle, playerRecordUpdateParams))
            {
                using (GenericPools.GetList(out List<PlayerRecordVariableData> records))
                {
                    FilteredPlayerRecordUpdateList abilityFilteredPlayerUpdates = draftedAbilityData.PlayerRecordUpdates;

                    TryGetFilteredPlayerRecordUpdatesForReason(globalFilteredPlayerUpdates, FilteredPlayerRecordUpdateReason.AbilityDrafted, playerRecordUpdateContextBase, records);
                    UpdatePlayerRecords(instigatorEntityHandle, records, playerRecordUpdateParams, worldStateChanges);

                    TryGetFilteredPlayerRecordUpdatesForReason(abilityFilteredPlayerUpdates, FilteredPlayerRecordUpdateReason.AbilityDrafted, playerRecordUpdateContextBase, records);
                    UpdatePlayerRecords(instigatorEntityHandle, records, playerRecordUpdateParams, worldStateChanges);

                    SuperlativeHelper.UpdateManagedSuperlativeTracking(instigatorEntityHandle, FilteredPlayerRecordUpdateReason.AbilityDrafted, playerRecordUpdateContextBase, 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// For a player who plays an ability: updates two fixed records and, when the ability was
        /// free, a third; then adds one to AbilityPlayed matches from the global list with
        /// superlatives and from the ability's own list without.
        /// </summary>
        public static void UpdatePlayerRecordsForPlayedAbility(EntityHandle instigatorEntityHandle, AbilityData abilityData, bool isAbilityFree, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            WorldEngine  worldEngine  = playerRecordUpdateParams.WorldEngine;
            WorldState   worldState   = playerRecordUpdateParams.WorldState;
            AssetLibrary assetLibrary = playerRecordUpdateParams.AssetLibrary;

            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(instigatorEntityHandle, EntityHandle.InvalidEntity, playerRecordUpdateParams.WorldState, assetLibrary);
            // Setting AbilityData switches on the ValidActionTagDatas filter for AbilityPlayed: an
            // entry listing tags matches only if the played ability carries every one of them.
            playerRecordUpdateContextBase.AbilityData = abilityData;
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(instigatorEntityHandle, playerRecordUpdateParams))
            {
                UpdatePlayerRecord(instigatorEntityHandle, "shlIgVR9", worldEngine, worldState, assetLibrary, worldStateChanges);
                UpdatePlayerRecord(instigatorEntityHandle, "QrOpVJ1D", worldEngine, worldState, assetLibrary, worldStateChanges);

                if (isAbilityFree)
                {
                    UpdatePlayerRecord(instigatorEntityHandle, "wXUPgRE2", worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.AbilityPlayed, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                IncrementRelatedFilteredRecords(instigatorEntityHandle, abilityData.PlayerRecordUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.AbilityPlayed, FilteredPlayerRecordUpdateReason.None, 1, false, worldStateChanges);
            }
        }

        /// <summary>
        /// Records one damage event from both sides, each gated on its own player check. The
        /// instigator gets total dealt damage, a critical-hit count, per-action-tag damage totals,
        /// and DealDamage, unblocked and shield-damage matches from the global list and the
        /// executing ability's list. The target gets received-damage and shield-absorbed totals,
        /// ReceiveDamage and unblocked matches, a record for damage from ground gunk, and matches
        /// from the same ability list under the receive reasons.
        /// </summary>
        public static void UpdatePlayerRecordsForDealingDamage(EntityHandle instigatorEntityHandle, EntityHandle targetEntityHandle, IReadOnlyList<string> actionTags, StatusEffectData statusEffectData, PlayerRecordUpdateParameters playerRecordUpdateParams, int damageAmount, int damageAfterMitigation, int energyShieldMitigatedDamage, bool isCriticalHit, WorldStateChanges worldStateChanges)
        {
            if (playerRecordUpdateParams.WorldEngine.IsDoingCombatPreview)
            {
                return;
            }

            AbilityDB.IReadonly abilityDbRo        = playerRecordUpdateParams.WorldState.GetAbilityDBRo();
            AssetLibrary        assetLibrary       = playerRecordUpdateParams.AssetLibrary;
            // The executing ability belongs to the instigator; the target's ability-list step
            // further down also uses this ability, the one that hit them.
            string              abilityDataId      = abilityDbRo.GetHasEntity(instigatorEntityHandle) ? abilityDbRo.GetAbilityBeingExecuted(instigatorEntityHandle) : string.Empty;

            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(instigatorEntityHandle, targetEntityHandle, playerRecordUpdateParams.WorldState, assetLibrary);
            // Damage reasons test entries that list status effects against this value: such an
            // entry passes only when statusEffectData is one of them, while entries with an empty
            // list pass for any source.
            playerRecordUpdateContextBase.StatusEffectData = statusEffectData;
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(instigatorEntityHandle, playerRecordUpdateParams))
            {
                IncrementPlayerRecord(instigatorEntityHandle, "vz84bhvN", damageAmount, playerRecordUpdateParams, worldStateChanges);
                if (isCriticalHit)
                {
                    UpdatePlayerRecord(instigatorEntityHandle, "v1odqBO9", playerRecordUpdateParams.WorldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges);
                }
                // Each action tag that resolves to ActionTagData with a PlayerRecord adds the full
                // damageAmount, so a hit with two such tags adds it to two records; unresolved
                // tags are skipped.
                foreach(string actionTagGuid in actionTags)
                {
                    if (playerRecordUpdateParams.AssetLibrary.TryGetData(actionTagGuid, out ActionTagData actionTag) && actionTag.PlayerRecord != null)
                    {
                        IncrementPlayerRecord(instigatorEntityHandle, actionTag.PlayerRecord.Guid, damageAmount, playerRecordUpdateParams, worldStateChanges);
                    }
                }

                // Worked example: damageAmount 40, damageAfterMitigation 30 and
                // energyShieldMitigatedDamage 10 raise DealDamage matches by 1 and
                // DealDamage_Amount by 40, DealUnlbockedDamage by 1 and DealUnblockedDamage_Amount
                // by 30, and DamageShield by 1 and DamageShield_Amount by 10. A zero
                // damageAfterMitigation skips the unblocked pair.
                IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.DealDamage, FilteredPlayerRecordUpdateReason.DealDamage_Amount, damageAmount, true, worldStateChanges);
                if (damageAfterMitigation > 0)
                {
                    IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.DealUnlbockedDamage, FilteredPlayerRecordUpdateReason.DealUnblockedDamage_Amount, damageAfterMitigation, true, worldStateChanges);
                }
                if (energyShieldMitigatedDamage > 0)
                {
                    IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.DamageShield, FilteredPlayerRecordUpdateReason.DamageShield_Amount, energyShieldMitigatedDamage, true, worldStateChanges);
                }

                if (!string.IsNullOrEmpty(abilityDataId))
                {
                    if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                    {
                        FilteredPlayerRecordUpdateList abilityFilteredPlayerUpdates = abilityData.PlayerRecordUpdates;
                        IncrementRelatedFilteredRecords(instigatorEntityHandle, abilityFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.DealDamage, FilteredPlayerRecordUpdateReason.DealDamage_Amount, damageAmount, false, worldStateChanges);
                        if (damageAfterMitigation > 0)
                        {
                            IncrementRelatedFilteredRecords(instigatorEntityHandle, abilityFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.DealUnlbockedDamage, FilteredPlayerRecordUpdateReason.DealUnblockedDamage_Amount, damageAfterMitigation, false, worldStateChanges);
                        }
                        if (energyShieldMitigatedDamage > 0)
                        {
                            IncrementRelatedFilteredRecords(instigatorEntityHandle, abilityFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.DamageShield, FilteredPlayerRecordUpdateReason.DamageShield_Amount, energyShieldMitigatedDamage, false, worldStateChanges);
                        }
                    }
                }
            }

            if (DoesEntityHavePlayerRecord(targetEntityHandle, playerRecordUpdateParams))
            {
                IncrementPlayerRecord(targetEntityHandle, "4CKnKFQv", damageAmount, playerRecordUpdateParams, worldStateChanges);
                // This increment has no positive-amount check, so a hit with no shield involvement
                // still calls IncrementPlayerRecord with 0 and runs its post-update steps.
                IncrementPlayerRecord(targetEntityHandle, "SN9nKFTe", energyShieldMitigatedDamage, playerRecordUpdateParams, worldStateChanges);

                // Roles are swapped: the damaged player is the context instigator and the attacker
                // its target, so class filters test the victim's class, ValidUnits tests the
                // attacker's UnitData, and NumPlayersInRun comes from the attacker's party when
                // that handle is valid. StatusEffectData is not set on this context.
                PlayerRecordUpdateContext targetPlayerUpdateContext = GenerateStandardContextForPlayerRecordUpdate(targetEntityHandle, instigatorEntityHandle, playerRecordUpdateParams.WorldState, assetLibrary);
                IncrementRelatedFilteredRecords(targetEntityHandle, globalFilteredPlayerUpdates, targetPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.ReceiveDamage, FilteredPlayerRecordUpdateReason.ReceiveDamage_Amount, damageAmount, true, worldStateChanges);
                if (damageAfterMitigation > 0)
                {
                    IncrementRelatedFilteredRecords(targetEntityHandle, globalFilteredPlayerUpdates, targetPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage, FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage_Amount, damageAfterMitigation, true, worldStateChanges);
                }

                // IsGroundGunk is asked only about a valid instigator, so damage with no
                // instigator entity skips this record.
                if (instigatorEntityHandle.IsValid && BlightHelper.IsGroundGunk(instigatorEntityHandle, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary))
                {
                    UpdatePlayerRecord(targetEntityHandle, "GhxQsqRg", playerRecordUpdateParams.WorldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges);
                }

                if (!string.IsNullOrEmpty(abilityDataId))
                {
                    if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                    {
                        FilteredPlayerRecordUpdateList abilityFilteredPlayerUpdates = abilityData.PlayerRecordUpdates;
                        IncrementRelatedFilteredRecords(targetEntityHandle, abilityFilteredPlayerUpdates, targetPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.ReceiveDamage, FilteredPlayerRecordUpdateReason.ReceiveDamage_Amount, damageAmount, false, worldStateChanges);
                        if (damageAfterMitigation > 0)
                        {
                            IncrementRelatedFilteredRecords(targetEntityHandle, abilityFilteredPlayerUpdates, targetPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage, FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage_Amount, damageAfterMitigation, false, worldStateChanges);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records a shield application. The instigator, if a player, gets a shield-given total and
        /// AddShield matches from the global list with superlatives and from the executing
        /// ability's list without. When the target is a player, it gets a shield-received total and
        /// every Friendly-team unit is offered a team-shield increment, which
        /// IncrementPlayerRecord's player check narrows to friendly players, the target included.
        /// </summary>
        public static void UpdatePlayerRecordsForApplyingShield(EntityHandle instigatorEntityHandle, EntityHandle targetEntityHandle, PlayerRecordUpdateParameters playerRecordUpdateParams, int addEnergyShieldAmount, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = playerRecordUpdateParams.WorldState.GetUnitCombatDBRo();

            if (playerRecordUpdateParams.WorldEngine.IsDoingCombatPreview)
            {
                return;
            }

            AssetLibrary        assetLibrary      = playerRecordUpdateParams.AssetLibrary;
            AbilityDB.IReadonly abilityDbRo       = playerRecordUpdateParams.WorldState.GetAbilityDBRo();
            string              abilityDataId     = abilityDbRo.GetHasEntity(instigatorEntityHandle) ? abilityDbRo.GetAbilityBeingExecuted(instigatorEntityHandle) : string.Empty;
           
            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(instigatorEntityHandle, targetEntityHandle, playerRecordUpdateParams.WorldState, assetLibrary);
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(instigatorEntityHandle, playerRecordUpdateParams))
            {
                IncrementPlayerRecord(instigatorEntityHandle, "EDclDmMI", addEnergyShieldAmount, playerRecordUpdateParams, worldStateChanges);
                IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.AddShield, FilteredPlayerRecordUpdateReason.AddShield_Amount, addEnergyShieldAmount, true, worldStateChanges);

                if (!string.IsNullOrEmpty(abilityDataId))
                {
                    if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                    {
                        FilteredPlayerRecordUpdateList abilityFilteredPlayerUpdates = abilityData.PlayerRecordUpdates;
                        IncrementRelatedFilteredRecords(instigatorEntityHandle, abilityFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.AddShield, FilteredPlayerRecordUpdateReason.AddShield_Amount, addEnergyShieldAmount, false, worldStateChanges);
                    }
                }
            }

            if (DoesEntityHavePlayerRecord(targetEntityHandle, playerRecordUpdateParams))
            {
                IncrementPlayerRecord(targetEntityHandle, "KuFLDDDD", addEnergyShieldAmount, playerRecordUpdateParams, worldStateChanges);

                // Runs once per shield on a player target, so with three friendly players a shield
                // of 8 adds 8 to each of their team records.
                foreach (EntityHandle unity in unitCombatDbRo.GetUnitsOnTeam(Team.Friendly))
                {
                    IncrementPlayerRecord(unity, "xLIBatUF", addEnergyShieldAmount, playerRecordUpdateParams, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Records a heal from both sides. Inside the instigator's player branch, Heal matches are
        /// raised on every heal; only when healing someone else does the instigator also get a
        /// healing-given total, a player-healing total when the target is a player, and HealOthers
        /// matches. The target, if a player, gets a healing-received total and, unless the heal
        /// came from a health pod, a second total.
        /// </summary>
        public static void UpdatePlayerRecordsForHealing(EntityHandle instigatorEntityHandle, EntityHandle targetEntityHandle, PlayerRecordUpdateParameters playerRecordUpdateParams, int healAmount, bool fromhealthPod, WorldStateChanges worldStateChanges)
        {
            if (playerRecordUpdateParams.WorldEngine.IsDoingCombatPreview)
            {
                return;
            }

            AssetLibrary        assetLibrary      = playerRecordUpdateParams.AssetLibrary;
            AbilityDB.IReadonly abilityDbRo       = playerRecordUpdateParams.WorldState.GetAbilityDBRo();
            string              abilityDataId     = abilityDbRo.GetHasEntity(instigatorEntityHandle) ? abilityDbRo.GetAbilityBeingExecuted(instigatorEntityHandle) : string.Empty;
            
            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(instigatorEntityHandle, targetEntityHandle, playerRecordUpdateParams.WorldState, assetLibrary);
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(instigatorEntityHandle, playerRecordUpdateParams))
            {
                // Worked example: a player healing an ally player for 10 gets both totals +10,
                // HealOthers +1 and HealOthers_Amount +10, then Heal +1 and Heal_Amount +10; a
                // self-heal of 10 goes straight to the Heal pair.
                if (instigatorEntityHandle != targetEntityHandle)
                {
                    IncrementPlayerRecord(instigatorEntityHandle, "hkIlI6PO", healAmount, playerRecordUpdateParams, worldStateChanges);
                    if (DoesEntityHavePlayerRecord(targetEntityHandle, playerRecordUpdateParams))
                    {
                        IncrementPlayerRecord(instigatorEntityHandle, "SYuK7HPf", healAmount, playerRecordUpdateParams, worldStateChanges);
                    }
                    IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.HealOthers, FilteredPlayerRecordUpdateReason.HealOthers_Amount, healAmount, true, worldStateChanges);
                }
                IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.Heal, FilteredPlayerRecordUpdateReason.Heal_Amount, healAmount, true, worldStateChanges);

                if (!string.IsNullOrEmpty(abilityDataId))
                {
                    if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                    {
                        FilteredPlayerRecordUpdateList abilityFilteredPlayerUpdates = abilityData.PlayerRecordUpdates;
                        IncrementRelatedFilteredRecords(instigatorEntityHandle, abilityFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.Heal, FilteredPlayerRecordUpdateReason.Heal_Amount, healAmount, false, worldStateChanges);
                    }
                }
            }

            if (DoesEntityHavePlayerRecord(targetEntityHandle, playerRecordUpdateParams))
            {
                IncrementPlayerRecord(targetEntityHandle, "sI7wIL3j", healAmount, playerRecordUpdateParams, worldStateChanges);
                if (!fromhealthPod)
                {
                    IncrementPlayerRecord(targetEntityHandle, "cnzQVGEI", healAmount, playerRecordUpdateParams, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Only the applying side is recorded; the target gets nothing. Each record the status
        /// effect lists in SourceAppliesStacksPlayerRecordUpdates gains the stack count, then
        /// ApplyStatusEffect matches gain 1 and ApplyStatusEffect_Amount matches gain stacks, from
        /// the global list with superlatives and from the executing ability's list without.
        /// </summary>
        public static void UpdatePlayerRecordsForApplyingStatusEffect(EntityHandle instigatorEntityHandle, EntityHandle targetEntityHandle, PlayerRecordUpdateParameters playerRecordUpdateParams, StatusEffectData statusEffectData, int stacks, WorldStateChanges worldStateChanges)
        {
            if (playerRecordUpdateParams.WorldEngine.IsDoingCombatPreview)
            {
                return;
            }

            AssetLibrary        assetLibrary      = playerRecordUpdateParams.AssetLibrary;
            AbilityDB.IReadonly abilityDbRo       = playerRecordUpdateParams.WorldState.GetAbilityDBRo();
            string              abilityDataId     = abilityDbRo.GetHasEntity(instigatorEntityHandle) ? abilityDbRo.GetAbilityBeingExecuted(instigatorEntityHandle) : string.Empty;

            PlayerRecordUpdateContext playerRecordUpdateContextBase = GenerateStandardContextForPlayerRecordUpdate(instigatorEntityHandle, targetEntityHandle, playerRecordUpdateParams.WorldState, assetLibrary);
            playerRecordUpdateContextBase.StatusEffectData = statusEffectData;
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(instigatorEntityHandle, playerRecordUpdateParams))
            {
                // Example: applying 3 stacks adds 3 to each listed record, so a status effect
                // listing two records raises both by 3.
                foreach (PlayerRecordVariableData playerRecordData in statusEffectData.SourceAppliesStacksPlayerRecordUpdates)
                {
                    IncrementPlayerRecord(instigatorEntityHandle, playerRecordData.Guid, stacks, playerRecordUpdateParams, worldStateChanges);
                }

                IncrementRelatedFilteredRecords(instigatorEntityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.ApplyStatusEffect, FilteredPlayerRecordUpdateReason.ApplyStatusEffect_Amount, stacks, true, worldStateChanges);
                if (!string.IsNullOrEmpty(abilityDataId))
                {
                    if (assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData))
                    {
                        FilteredPlayerRecordUpdateList abilityFilteredPlayerUpdates = abilityData.PlayerRecordUpdates;
                        IncrementRelatedFilteredRecords(instigatorEntityHandle, abilityFilteredPlayerUpdates, playerRecordUpdateContextBase, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.ApplyStatusEffect, FilteredPlayerRecordUpdateReason.ApplyStatusEffect_Amount, stacks, false, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Only a pickup whose id equals SpawnOrbPickupDataGuid from global data produces records,
        /// raising CollectOrb matches by one with superlatives; other pickups and non-player
        /// collectors record nothing.
        /// </summary>
        public static void UpdatePlayerRecordForPickup(EntityHandle playerHandle, PickupData pickupData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            PlayerRecordUpdateParameters playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);

            if (DoesEntityHavePlayerRecord(playerHandle, playerRecordUpdateParams))
            {
                FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

                PlayerRecordUpdateContext globalPlayerUpdateContext = GenerateStandardContextForPlayerRecordUpdate(playerHandle, EntityHandle.InvalidEntity, playerRecordUpdateParams.WorldState, assetLibrary);

                if (pickupData.Guid == assetLibrary.GetOrLoadGlobalGameData().SpawnOrbPickupDataGuid)
                {
                    IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, globalPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.CollectOrb, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                }
            }
        }
        
        /// <summary>
        /// A valid playerHandle credits that entity alone; an invalid one credits every player in
        /// the run. Each credited entity gets a vestige count and VestigeGained matches, plus a
        /// legendary count and LegendaryVestigeGained matches for Legendary rarity. Combat previews
        /// and non-player entities are stopped inside the writers it calls, UpdatePlayerRecord and
        /// the increment path, which each return early for them.
        /// </summary>
        public static void UpdatePlayerRecordForVestigeGained(EntityHandle playerHandle, EquipmentData equipmentData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
            {
                if (playerHandle.IsValid)
                {
                    playerEntityHandles.Add(playerHandle);
                }
                else
                {
                    PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playerEntityHandles);
                }

                PlayerRecordUpdateParameters playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
                FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

                foreach (EntityHandle entityHandle in playerEntityHandles)
                {
                    PlayerRecordUpdateContext playerRecordUpdateContext = GenerateStandardContextForPlayerRecordUpdate(entityHandle, EntityHandle.InvalidEntity, playerRecordUpdateParams.WorldState, assetLibrary);

                    UpdatePlayerRecord(entityHandle, "Q6wx2v3q", worldEngine, worldState, assetLibrary, worldStateChanges);
                    IncrementRelatedFilteredRecords(entityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.VestigeGained, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);

                    if (equipmentData.Rarity == RarityType.Legendary)
                    {
                        UpdatePlayerRecord(entityHandle, "XyTQmVXN", worldEngine, worldState, assetLibrary, worldStateChanges);
                        IncrementRelatedFilteredRecords(entityHandle, globalFilteredPlayerUpdates, playerRecordUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.LegendaryVestigeGained, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Classifies a consumed item by membership in the two loot lists named by the class
        /// fields: the fish list raises UsedFish and the potion list UsedPotion, each +1 with
        /// superlatives. An item in both lists raises both; an item in neither, or a list id that
        /// does not resolve, records nothing for that list.
        /// </summary>
        public static void UpdatePlayerRecordForEquipmentConsumed(EntityHandle playerHandle, EquipmentData equipmentData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }
            
            PlayerRecordUpdateParameters playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            if (DoesEntityHavePlayerRecord(playerHandle, playerRecordUpdateParams))
            {
                PlayerRecordUpdateContext souceEquipmentContext = GenerateStandardContextForPlayerRecordUpdate(playerHandle, EntityHandle.InvalidEntity, playerRecordUpdateParams.WorldState, assetLibrary);

                if (assetLibrary.TryGetData(fishListGuid, out LootListData fishLootList))
                {
                    if (LootHelper.DoesLootListContainLoot(fishLootList, equipmentData.Guid))
                    {
                        IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, souceEquipmentContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.UsedFish, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                    }
                }

                if (assetLibrary.TryGetData(potionListGuid, out LootListData potionLootList))
                {
                    if (LootHelper.DoesLootListContainLoot(potionLootList, equipmentData.Guid))
                    {
                        IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, souceEquipmentContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.UsedPotion, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// End-of-run bookkeeping for a completed run. Outside hub and intro stage it bumps run
        /// counters and one run-type counter, refreshes villain records and max team rank, raises
        /// RunFinished and RunWon matches, updates best-rank records and marks vestige mastery. In
        /// the intro stage it instead marks the intro run complete and grants the character class's
        /// listed records. Separately, completing the first-run stage from global data grants every
        /// record in FirstStageCompletionRecordUpdates to all players.
        /// </summary>
        public static void UpdatePlayerRecordForRunCompletion(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB.IReadonly worldGenDbRo             = worldState.GetWorldGenerationDBRo();
            GlobalGameData              globalGameData           = assetLibrary.GetOrLoadGlobalGameData();
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
            {
                // Increment the run finished records for all players in the party.
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playerEntityHandles);

                // Built once and shared by every filtered step in the completion branch; the
                // combat preview is handled inside each writer, not here.
                PlayerRecordUpdateParameters playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);

                // Don't increment run counter in intro stage or lobby
                if (ShouldIncrementRunCounterPlayerRecords(worldGenDbRo, globalGameData))
                {
                    // FOREACH PLAYER: Increment the run counter for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("3oz8YaxF", worldEngine, worldState, assetLibrary, worldStateChanges);
                    // FOREACH PLAYER: Increment the run counter generic for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("42HL0R6B", worldEngine, worldState, assetLibrary, worldStateChanges);
                    // FOREACH PLAYER: Increment the run counter for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("Dv0c5j0l", worldEngine, worldState, assetLibrary, worldStateChanges);
                    // FOREACH PLAYER: Increment the run counter for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("OX1yukVO", worldEngine, worldState, assetLibrary, worldStateChanges);
                    // FOREACH PLAYER: Increment the run counter for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("19qMMUtK", worldEngine, worldState, assetLibrary, worldStateChanges);

                    // Exactly one run-type counter is bumped, with the same precedence as RunType
                    // in the update context: daily challenge first, then ranked, otherwise
                    // unranked.
                    if (worldGenDbRo.GetIsDailyChallenge())
                    {
                        PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("YwBBKohp", worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    else if (worldGenDbRo.GetIsRankedRun())
                    {
                        PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("8KYezEJW", worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    else
                    {
                        PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("ggGH5AFK", worldEngine, worldState, assetLibrary, worldStateChanges);
                    }

                    // Runs inside the run-counter gate, so hub and intro stage completions produce
                    // no villain records.
                    AddToPlayerRecordForVillainDeath(worldEngine, worldState, assetLibrary, worldStateChanges);

                    // Max Team Rank Completed.
                    foreach (EntityHandle playerHandle in playerEntityHandles)
                    {
                        // Worked example: stored 3, stage challenge rating 3 and
                        // MaxChallengeRating 10 give 4; a stage rating of 2 leaves 3; a stored 10
                        // stays 10. The value rises by at most one per completed run and only when
                        // the stage is rated at least the current value. A stored value whose data
                        // type is not Integer is read as 0.
                        PlayerRecordFlexVariable currentRank = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, "ebFnCxCG", worldEngine, worldState, assetLibrary);
                        int currentInt = currentRank.ActualDataType == PlayerRecordVariableDataType.Integer ? currentRank.GetInt() : 0;
                        if (worldGenDbRo.GetStageChallengeRating() >= currentInt)
                        {
                            if (currentInt < globalGameData.MaxChallengeRating)
                            {
                                PlayerRecordHelper.IncrementPlayerRecord(playerHandle, "ebFnCxCG", 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }

                    // Update Quest Progress
                    foreach (var playerHandle in playerEntityHandles)
                    {
                        PlayerRecordUpdateContext globalPlayerUpdateContext = GenerateStandardContextForPlayerRecordUpdate(playerHandle, EntityHandle.InvalidEntity, worldState, assetLibrary);
                        IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, globalPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunFinished, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                        IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, globalPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunWon, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);

                        // The branch depends on the size of playerEntityHandles, which holds
                        // players from every party in the run: more than one player selects the
                        // multiplayer current and best rank pair, a single player the solo pair.
                        if (playerEntityHandles.Count > 1)
                        {
                            PlayerRecordFlexVariable currentRank         = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, "haoJW7dc", worldEngine, worldState, assetLibrary);
                            PlayerRecordFlexVariable bestRank            = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, "WLzVUwjy", worldEngine, worldState, assetLibrary);
                            // Best is replaced only when current is strictly greater by
                            // PlayerRecordFlexVariable's > operator; equal values leave the best
                            // as it is.
                            if (currentRank > bestRank)
                            {
                                SetPlayerRecord(playerHandle, "WLzVUwjy", currentRank.GetInt(), worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                        else
                        {
                            PlayerRecordFlexVariable currentRank         = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, "R0F60aas", worldEngine, worldState, assetLibrary);
                            PlayerRecordFlexVariable bestRank            = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, "w0XFaqGf", worldEngine, worldState, assetLibrary);
                            if (currentRank > bestRank)
                            {
                                SetPlayerRecord(playerHandle, "w0XFaqGf", currentRank.GetInt(), worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }

                        // Runs after the run and rank updates for this player and marks mastery on
                        // the accessories currently equipped.
                        UpdateVestigeMasteryRecords(playerHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                // intro stage player record updates
                if (WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenDbRo, globalGameData))
                {
                    // Mark intro run completed
                    foreach (EntityHandle playerHandle in playerEntityHandles)
                    {
                        SetIntroRunComplete(playerHandle, worldEngine, worldState, worldStateChanges);
                        // Records named by the character class's PlayerRecordConditions get one
                        // UpdatePlayerRecord each with quest progress; if the class id or its data
                        // does not resolve, only the intro flag is set.
                        if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerHandle, out string characterClassGuid) && assetLibrary.TryGetData(characterClassGuid, out CharacterClassData characterClassData))
                        {
                            foreach (PlayerRecordCondition playerRecordCondition in characterClassData.PlayerRecordConditions)
                            {
                                PlayerRecordHelper.UpdatePlayerRecord(playerHandle, playerRecordCondition.PlayerRecordVariable.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }

                // Compared by stage id and kept outside the run-counter gate, so it applies
                // whether or not run counters were bumped.
                if (worldState.GetWorldGenerationDBRo().GetStageGuid() == globalGameData.GetWorldGenFirstRunStage().Guid)
                {
                    foreach (PlayerRecordVariableData playerRecordVariable in globalGameData.GetFirstStageCompletionRecordUpdates())
                    {
                        AddToPlayerRecordForAllPlayersInRun(playerRecordVariable.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Marks mastery for each equipped accessory that has a MasteryPlayerRecord and is not yet
        /// mastered by a simple bool query. UpdatePlayerRecord is called with updateQuestProgress
        /// false, so the record is stored without quest progress or change notification. The
        /// accessories are materialised with ToList before the loop.
        /// </summary>
        private static void UpdateVestigeMasteryRecords(EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Check against Active vestiges for updating vestige completion record
            InventoryDB.IReadonly inventoryDbRo = worldState.GetInventoryDBRo();
            EquipmentDB.IReadonly equipmentDbRo = worldState.GetEquipmentDBRo();
            List<EquipmentData>   accessoryList = InventoryDBHelper.GetEquippedAccessories(playerHandle, inventoryDbRo, equipmentDbRo, assetLibrary).ToList();
            for (int i = 0; i < accessoryList.Count; i++)
            {
                PlayerRecordVariableData currentMasteryPlayerRecord = accessoryList[i].MasteryPlayerRecord;
                if (currentMasteryPlayerRecord != null)
                {
                    bool alreadyMastered = PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(playerHandle, currentMasteryPlayerRecord, worldEngine, worldState, assetLibrary);
                    if (!alreadyMastered)
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(playerHandle, currentMasteryPlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    }
                }
            }
        }

        /// <summary>
        /// Counts how many accessories in one loot list the player has mastered and returns through
        /// totalVestigesToMaster how many could be. Only tickets whose loot is EquipmentData of
        /// type Accessory with a MasteryPlayerRecord count toward the total. If the list id does
        /// not resolve, the result is 0 out of int.MaxValue, so a caller computing a ratio gets 0
        /// rather than dividing by zero.
        /// </summary>
        public static int GetNumVestigesMastered(EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int totalVestigesToMaster)
        {
            if (!assetLibrary.TryGetData("QAgrXo76", out LootListData lift5VestigePool))
            {
                totalVestigesToMaster = int.MaxValue;
                return 0;
            }

            totalVestigesToMaster = 0;
            int masteredVestiges = 0;
            // Worked example: five tickets, one not equipment, one a non-accessory and three
            // accessories with mastery records of which two are mastered, give a total of 3 and
            // return 2. Tickets are counted one by one, so an accessory listed on two tickets
            // counts twice.
            foreach(LootTicketData lootTicket in lift5VestigePool.LootTickets)
            {
                LootData potentialLootData = lootTicket.GetLootData();
                if(potentialLootData == null || !potentialLootData.TryGetLoot(out IItemable inventoryItem, out System.Type type) || type != typeof(EquipmentData))
                {
                    continue;
                }

                EquipmentData equipmentData = inventoryItem as EquipmentData;
                if (equipmentData == null || equipmentData.EquipmentType != EquipmentType.Accessory || equipmentData.MasteryPlayerRecord == null)
                {
                    continue;
                }
                totalVestigesToMaster++;

                if (InventoryDBHelper.IsVestigeMastered(playerHandle, equipmentData, worldEngineRo, worldStateRo, assetLibrary))
                {
                    masteredVestiges++;
                }
            }
            return masteredVestiges;
        }

        /// <summary>
        /// End-of-run bookkeeping for a failed run. Under the same hub and intro gate as completion
        /// it bumps three of the completion run counters, raises RunFinished and RunLost matches,
        /// and resets the current rank record, multiplayer or solo by the number of players in the
        /// run. Best rank records, villain records and vestige mastery are left alone.
        /// </summary>
        public static void UpdatePlayerRecordForRunFailure(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB.IReadonly worldGenDbRo             = worldState.GetWorldGenerationDBRo();
            GlobalGameData              globalGameData           = assetLibrary.GetOrLoadGlobalGameData();
            FilteredPlayerRecordUpdateList globalFilteredPlayerUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates().FilteredPlayerRecordUpdateList;

            using (GenericPools.GetList(out List<EntityHandle> playerEntityHandles))
            {
                // Increment the run finished records for all players in the party.
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playerEntityHandles);

                PlayerRecordUpdateParameters playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);

                // Don't increment run counter in intro stage
                if (ShouldIncrementRunCounterPlayerRecords(worldGenDbRo, globalGameData))
                {
                    // FOREACH PLAYER: Increment the run counter generic for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("42HL0R6B", worldEngine, worldState, assetLibrary, worldStateChanges);
                    // FOREACH PLAYER: Increment the run counter for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("OX1yukVO", worldEngine, worldState, assetLibrary, worldStateChanges);
                    // FOREACH PLAYER: Increment the run counter for all players.
                    PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun("19qMMUtK", worldEngine, worldState, assetLibrary, worldStateChanges);

                    // Update Quest Progress
                    foreach (var playerHandle in playerEntityHandles)
                    {
                        PlayerRecordUpdateContext globalPlayerUpdateContext = GenerateStandardContextForPlayerRecordUpdate(playerHandle, EntityHandle.InvalidEntity, worldState, assetLibrary);
                        IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, globalPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunFinished, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);
                        IncrementRelatedFilteredRecords(playerHandle, globalFilteredPlayerUpdates, globalPlayerUpdateContext, playerRecordUpdateParams, FilteredPlayerRecordUpdateReason.RunLost, FilteredPlayerRecordUpdateReason.None, 1, true, worldStateChanges);

                        if (playerEntityHandles.Count > 1)
                        {
                            // The record is resolved as an asset because ResetPlayerRecord takes
                            // the definition; an unresolved id skips the reset, and a Queried or
                            // QuestObjectiveOnly definition would be refused inside
                            // ResetPlayerRecord.
                            if (assetLibrary.TryGetData("haoJW7dc", out PlayerRecordVariableData currentRankRecord))
                            {
                                PlayerRecordHelper.ResetPlayerRecord(playerHandle, currentRankRecord, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                        else
                        {
                            if (assetLibrary.TryGetData("R0F60aas", out PlayerRecordVariableData currentRankRecord))
                            {
                                PlayerRecordHelper.ResetPlayerRecord(playerHandle, currentRankRecord, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Central fan-out for filtered records. The single-accumulator reason counts the event,
        /// adding 1 to every match; the counter-accumulator reason measures it, adding
        /// incrementAmount to every match; either may be None to skip that half. With
        /// updateSuperlatives, superlative tracking receives 1 and incrementAmount respectively;
        /// callers here enable it for global lists only. Example: DealDamage with 40 adds 1 to
        /// DealDamage matches and 40 to DealDamage_Amount matches.
        /// </summary>
        private static void IncrementRelatedFilteredRecords(EntityHandle instigatorEntityHandle, FilteredPlayerRecordUpdateList updateList, PlayerRecordUpdateContext context, PlayerRecordUpdateParameters playerRecordUpdateParams, FilteredPlayerRecordUpdateReason reasonSingleAccumulator, FilteredPlayerRecordUpdateReason reasonCounterAccumulator, int incrementAmount, bool updateSuperlatives, WorldStateChanges worldStateChanges)
        {
            AssetLibrary assetLibrary = playerRecordUpdateParams.AssetLibrary;
            WorldEngine  worldEngine  = playerRecordUpdateParams.WorldEngine;
            WorldState   worldState   = playerRecordUpdateParams.WorldState;

            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            // One pooled list serves both halves; each lookup clears it, so the counter half never
            // re-increments the single half's matches.
            using (GenericPools.GetList(out List<PlayerRecordVariableData> records))
            {
                if (reasonSingleAccumulator != FilteredPlayerRecordUpdateReason.None)
                {
                    TryGetFilteredPlayerRecordUpdatesForReason(updateList, reasonSingleAccumulator, context, records);
                    IncrementPlayerRecords(instigatorEntityHandle, records, 1, playerRecordUpdateParams, worldStateChanges);
                    if (updateSuperlatives)
                    {
                        SuperlativeHelper.UpdateManagedSuperlativeTracking(instigatorEntityHandle, reasonSingleAccumulator, context, 1, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                if (reasonCounterAccumulator != FilteredPlayerRecordUpdateReason.None)
                {
                    TryGetFilteredPlayerRecordUpdatesForReason(updateList, reasonCounterAccumulator, context, records);
                    IncrementPlayerRecords(instigatorEntityHandle, records, incrementAmount, playerRecordUpdateParams, worldStateChanges);
                    if (updateSuperlatives)
                    {
                        SuperlativeHelper.UpdateManagedSuperlativeTracking(instigatorEntityHandle, reasonCounterAccumulator, context, incrementAmount, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Clears results, then adds the PlayerRecord of every entry whose Reason equals reason and
        /// whose filters all pass; filters combine with AND. Entries keep list order, and a record
        /// named by two matching entries is added twice and so incremented twice. The unit, class
        /// and run-type filters pass when their list is empty and otherwise require the context
        /// value to be in the list.
        /// </summary>
        private static void TryGetFilteredPlayerRecordUpdatesForReason(FilteredPlayerRecordUpdateList playerRecordUpdates, FilteredPlayerRecordUpdateReason reason, PlayerRecordUpdateContext context, List<PlayerRecordVariableData> results)
        {
            results.Clear();
            foreach (FilteredPlayerRecordUpdate filteredPlayerRecordUpdate in playerRecordUpdates.PlayerRecordUpdates)
            {
                if (filteredPlayerRecordUpdate.Reason == reason)
                {
                    bool shouldBeAdded = true;
                    // For status-effect reasons the test applies whenever the context names an
                    // effect, including entries whose StatusEffects list is empty; a context with
                    // no effect passes this test.
                    if (reason == FilteredPlayerRecordUpdateReason.ApplyStatusEffect || reason == FilteredPlayerRecordUpdateReason.ApplyStatusEffect_Amount)
                    {
                        if (context.StatusEffectData != null && !filteredPlayerRecordUpdate.FilterParams.StatusEffects.Contains(context.StatusEffectData))
                        {
                            shouldBeAdded = false;
                        }
                    }
                    // For these damage reasons an empty StatusEffects list means any source; a
                    // non-empty one requires the context's effect to be listed.
                    if (reason == FilteredPlayerRecordUpdateReason.DealDamage || reason == FilteredPlayerRecordUpdateReason.DealDamage_Amount || reason == FilteredPlayerRecordUpdateReason.ReceiveDamage || reason == FilteredPlayerRecordUpdateReason.ReceiveDamage_Amount || reason == FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage || reason == FilteredPlayerRecordUpdateReason.ReceiveUnblockedDamage_Amount)
                    {
                        if (filteredPlayerRecordUpdate.FilterParams.StatusEffects.Count > 0 && !filteredPlayerRecordUpdate.FilterParams.StatusEffects.Contains(context.StatusEffectData))
                        {
                            shouldBeAdded = false;
                        }
                    }


                    if (filteredPlayerRecordUpdate.FilterParams.ValidUnits.Count > 0 && !filteredPlayerRecordUpdate.FilterParams.ValidUnits.Contains(context.TargetUnitData))
                    {
                        shouldBeAdded = false;
                    }

                    if (filteredPlayerRecordUpdate.FilterParams.ValidCharacterClasses.Count > 0 && !filteredPlayerRecordUpdate.FilterParams.ValidCharacterClasses.Contains(context.InstigatorCharacterClassData))
                    {
                        shouldBeAdded = false;
                    }

                    if (filteredPlayerRecordUpdate.FilterParams.ValidRunTypes.Count > 0 && !filteredPlayerRecordUpdate.FilterParams.ValidRunTypes.Contains(context.RunType))
                    {
                        shouldBeAdded = false;
                    }

                    // TeamRank is the run difficulty level: a positive value fails UnrankedOnly
                    // and 0 or less fails RankedOnly, so an entry with both flags set never
                    // passes.
                    if (filteredPlayerRecordUpdate.FilterParams.UnrankedOnly && context.TeamRank > 0)
                    {
                        shouldBeAdded = false;
                    }

                    if (filteredPlayerRecordUpdate.FilterParams.RankedOnly && context.TeamRank <= 0)
                    {
                        shouldBeAdded = false;
                    }

                    // A NumPlayersInRun of 0, produced when neither context handle is valid, fails
                    // MultiplayerOnly and passes SoloPlayerOnly.
                    if (filteredPlayerRecordUpdate.FilterParams.MultiplayerOnly && context.NumPlayersInRun <= 1)
                    {
                        shouldBeAdded = false;
                    }

                    if (filteredPlayerRecordUpdate.FilterParams.SoloPlayerOnly && context.NumPlayersInRun > 1)
                    {
                        shouldBeAdded = false;
                    }
                    // Action-tag filters apply only to these three reasons and only when the
                    // context carries AbilityData, which among the handlers here only the
                    // played-ability one sets; every listed tag must be on the ability, and an
                    // empty list passes.
                    if(reason ==  FilteredPlayerRecordUpdateReason.AbilityAscended||
                       reason ==  FilteredPlayerRecordUpdateReason.AbilityPlayed||
                       reason ==  FilteredPlayerRecordUpdateReason.AbilityDrafted)
                    {
                        if(context.AbilityData != null)
                        {
                            foreach(var actionTag in filteredPlayerRecordUpdate.FilterParams.ValidActionTagDatas)
                            {
                                if(!context.AbilityData.GetActionTags().Contains(actionTag))
                                {
                                    shouldBeAdded = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (shouldBeAdded)
                    {
                        results.Add(filteredPlayerRecordUpdate.PlayerRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the context the filters are matched against: run type, team rank from the run
        /// difficulty level, player count, the instigator's and target's UnitData, and the
        /// instigator's CharacterClassData. Each data lookup needs a valid handle, an entry in the
        /// relevant database, an id and a resolving asset; any that fails leaves its field
        /// unassigned. StatusEffectData and AbilityData are left for callers to set.
        /// </summary>
        private static PlayerRecordUpdateContext GenerateStandardContextForPlayerRecordUpdate(EntityHandle instigatorEntityHandle, EntityHandle targetEntityHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
            UnitCombatDB.IReadonly      unitCombatDbRo       = worldStateRo.GetUnitCombatDBRo();
            CharacterClassDB.IReadonly  characterClassDbRo   = worldStateRo.GetCharacterClassDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo  = worldStateRo.GetWorldGenerationDBRo();

            PlayerRecordUpdateContext globalPlayerUpdateContext = new PlayerRecordUpdateContext { InstigatorEntityHandle = instigatorEntityHandle, TargetEntityHandle = targetEntityHandle };
            // Daily challenge takes precedence over ranked, so a daily challenge that is also
            // ranked is classed as DailyChallenge.
            if (worldGenerationDbRo.GetIsDailyChallenge())
            {
                globalPlayerUpdateContext.RunType = RunType.DailyChallenge;
            }
            else if (worldGenerationDbRo.GetIsRankedRun())
            {
                globalPlayerUpdateContext.RunType = RunType.Ranked;
            }
            else
            {
                globalPlayerUpdateContext.RunType = RunType.Unranked;
            }

            globalPlayerUpdateContext.TeamRank = worldGenerationDbRo.GetRunDifficultyLevel();

            // The player count is taken from the target's party, not the instigator's. With an
            // invalid target the instigator's party is used instead, and with neither handle valid
            // it is 0.
            EntityHandle partyMemberHandle = targetEntityHandle.IsValid ? targetEntityHandle : instigatorEntityHandle;
            globalPlayerUpdateContext.NumPlayersInRun = partyMemberHandle.IsValid ? GetNumPlayersInRun(unitCombatDbRo, unitCombatDbRo.GetPartyId(partyMemberHandle)) : 0;

            if (instigatorEntityHandle.IsValid && unitCombatDbRo.GetHasEntity(instigatorEntityHandle) && scriptableObjectDbRo.TryGetGuid(instigatorEntityHandle, out string instigatorGuid) && assetLibrary.TryGetData(instigatorGuid, out UnitData instigatorUnitData))
            {
                globalPlayerUpdateContext.InstigatorUnitData = instigatorUnitData;
            }

            if (targetEntityHandle.IsValid && unitCombatDbRo.GetHasEntity(targetEntityHandle) && scriptableObjectDbRo.TryGetGuid(targetEntityHandle, out string targetGuid) && assetLibrary.TryGetData(targetGuid, out UnitData targetUnitData))
            {
                globalPlayerUpdateContext.TargetUnitData = targetUnitData;
            }

            if (instigatorEntityHandle.IsValid && characterClassDbRo.GetHasEntity(instigatorEntityHandle) && characterClassDbRo.TryGetCharacterClassDataId(instigatorEntityHandle, out string instigatorCharacterClassDataGuid) && assetLibrary.TryGetData(instigatorCharacterClassDataGuid, out CharacterClassData instigatorCharacterClassData))
            {
                globalPlayerUpdateContext.InstigatorCharacterClassData = instigatorCharacterClassData;
            }

            return globalPlayerUpdateContext;
        }

        /// <summary>
        /// Brings a player's records from oldPatchVersion up to the current patch version in global
        /// data; equal versions return at once. A player with no records skips the patches and is
        /// only stamped with the current version, so a new player never receives patches written
        /// for older data. Otherwise every entry GetAllPatchesNecessary returns for oldPatchVersion
        /// is applied and one WorldStateChangePlayerRecordPatchApplied is queued.
        /// </summary>
        public static void PatchPlayerRecord(EntityHandle playerHandle, int oldPatchVersion, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (worldEngine.IsDoingCombatPreview)
            {
                return;
            }

            PlayerRecordDBV2 playerRecordDbRw = worldState.GetPlayerRecordDB();
            PlayerRecordPatchData playerRecordPatchData = assetLibrary.GetOrLoadGlobalGameData().GetPlayerRecordPatchData();
            int currentPatchVersion = playerRecordPatchData.CurrentPatchVersion;

            if (oldPatchVersion == currentPatchVersion)
            {
                return;
            }

            if (playerRecordDbRw.DoesEntityHaveAnyRecords(playerHandle))
            {
                using (GenericPools.GetList(out List<PlayerRecordPatchEntry> patchEntries))
                {
                    playerRecordPatchData.GetAllPatchesNecessary(oldPatchVersion, patchEntries);

                    ApplyPlayerRecordPatches(playerHandle, patchEntries, worldEngine, worldState, assetLibrary, worldStateChanges);
                    worldStateChanges.Add(new WorldStateChangePlayerRecordPatchApplied(playerHandle));
                }
            }

            // Stamped on both paths, so a later call with this version returns at the equality
            // check and the same patches do not run twice.
            playerRecordDbRw.SetPatchVersion(playerHandle, currentPatchVersion);
        }

        /// <summary>
        /// Applies entries in list order. The conditional part runs when all ConditionsForPatching
        /// hold and the prevention conditions do not all hold: it updates the listed records, then
        /// resets the listed records, then applies quest cheat progress. The legacy vestige step
        /// and the quest discard step do not depend on those conditions and run whenever their
        /// flags are set.
        /// </summary>
        private static void ApplyPlayerRecordPatches(EntityHandle playerHandle, List<PlayerRecordPatchEntry> patchEntries, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            foreach (PlayerRecordPatchEntry patchEntry in patchEntries)
            {
                Log.Info(LogGroups.Gameplay, "Evaluating Player Record patch with developer notes " + patchEntry.DeveloperNotes);

                bool patchConditionsAreMet = PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerHandle, patchEntry.ConditionsForPatching, worldEngine, worldState, assetLibrary);
                // The Count check makes an empty prevention list mean no prevention, independent
                // of how AreAllPlayerRecordConditionsTrue treats an empty list.
                bool patchPreventionConditionsAreMet = patchEntry.ConditionsThatPreventPatching.Count > 0 && PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerHandle, patchEntry.ConditionsThatPreventPatching, worldEngine, worldState, assetLibrary);
                if (patchConditionsAreMet && !patchPreventionConditionsAreMet)
                {
                    Log.Info(LogGroups.Gameplay, "Applying Player Record patch with developer notes " + patchEntry.DeveloperNotes);

                    foreach (PlayerRecordVariableData playerRecord in patchEntry.PlayerRecordsToUpdate)
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(playerHandle, playerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }

                    foreach (PlayerRecordVariableData playerRecord in patchEntry.PlayerRecordsToReset)
                    {
                        PlayerRecordHelper.ResetPlayerRecord(playerHandle, playerRecord, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }

                    foreach (QuestCheatProgressData progressData in patchEntry.QuestCheatProgressDataToApply)
                    {
                        QuestHelper.ApplyQuestCheatProgressData(playerHandle, progressData, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                // For every season unlock reward that grants equipment whose
                // LegacyRequiredPlayerRecordConditions all hold, each record in the equipment's
                // RequiredPlayerRecordConditions gets one UpdatePlayerRecord without quest
                // progress; null rewards and rewards without equipment are skipped.
                if (patchEntry.PatchLegacyVestigeData)
                {
                    Log.Info(LogGroups.Gameplay, "Applying patch to legacy vestige data.");

                    IReadOnlyList<SeasonItemUnlockRewardsForLevel> seasonItemUnlocks = assetLibrary.GetOrLoadGlobalGameData().GetItemUnlockRewardListData().ItemUnlockRewards;

                    foreach (SeasonItemUnlockRewardsForLevel unlockRewardsForLevel in seasonItemUnlocks)
                    {
                        if (unlockRewardsForLevel == null)
                        {
                            continue;
                        }

                        SeasonRewardData reward = unlockRewardsForLevel.GetReward();
                        if (reward == null)
                        {
                            continue;
                        }

                        EquipmentData equipmentData = reward.EquipmentData;
                        if (equipmentData != null)
                        {
                            // If conditions for patch we continue on as usual, but check legacy player record conditions
                            if (PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerHandle, equipmentData.LegacyRequiredPlayerRecordConditions, worldEngine, worldState, assetLibrary))
                            {
                                foreach (var requiredRecord in equipmentData.RequiredPlayerRecordConditions)
                                {
                                    PlayerRecordHelper.UpdatePlayerRecord(playerHandle, requiredRecord.PlayerRecordVariable.Guid, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                                }
                            }
                        }
                    }
                }

                // Return to a pristine quest state
                if (patchEntry.DiscardQuestProgress && patchEntry.QuestSetContainerToDiscard != null)
                {
                    // Runs only when DiscardQuestProgress is set and a container is present; only
                    // quests currently active for the player are removed, from both the active set
                    // and tracking, and inactive quests in the container are left as they are.
                    QuestDB questDbRw = worldState.GetQuestDB();
                    foreach (QuestSetData questSetData in patchEntry.QuestSetContainerToDiscard.QuestSetDatas)
                    {
                        foreach (QuestSetSection section in questSetData.Sections)
                        {
                            foreach (QuestData data in section.Quests)
                            {
                                if (questDbRw.IsQuestActive(playerHandle, data.Guid))
                                {
                                    questDbRw.RemoveQuest(playerHandle, data.Guid);
                                    questDbRw.RemoveTrackedQuest(playerHandle, data.Guid);
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
