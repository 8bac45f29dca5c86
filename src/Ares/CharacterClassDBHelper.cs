/*
 * Resolves a unit's character class and applies or swaps it on the unit. CharacterClassDB stores a
 * class data id per entity, and AssetLibrary maps that id to CharacterClassData; the lookup
 * helpers return NONE or false, or do nothing, when either step fails. SetPlayerClass performs the
 * full switch. It first checks the world state and whether the class is unlocked. It then revokes
 * the prior class's abilities, default status effects and trinket bonuses, clears all status
 * effects and stats, and stores the new class. Finally it rebuilds the unit through
 * SetupUnitFromCharacterClass and reapplies mutators, starter abilities and innate items before
 * queuing a world state change. SetupUnitFromCharacterClass reads the class back from the DB, so
 * the class must be stored before it runs.
 */
using System;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Stateless; each method receives the world state, engine and asset library it reads or
    /// writes, so the caller decides which world is changed.
    /// </summary>
    public static class CharacterClassDBHelper
    {
        /// <summary>
        /// Two-step lookup: entity to class data id through the read-only DB, then id to
        /// CharacterClassData through GetCharacterClassTypeFromDataGuid. A miss at either step
        /// yields CharacterClassType.NONE, and expectToFind is passed only to the DB step.
        /// </summary>
        public static CharacterClassType GetCharacterClassType(EntityHandle unitEntHandle, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary, bool expectToFind = true)
        {
            if (!characterClassDbRo.TryGetCharacterClassDataId(unitEntHandle, out string characterClassDataId, expectToFind))
            {
                return CharacterClassType.NONE;
            }
            return GetCharacterClassTypeFromDataGuid(characterClassDataId, assetLibrary);
        }

        /// <summary>
        /// Same two-step lookup as GetCharacterClassType, but it returns the whole data object.
        /// Callers should trust the return value rather than the out value.
        /// </summary>
        public static bool TryGetCharacterClassData(EntityHandle unitHandle, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary, out CharacterClassData characterClassData, bool expectToFind = true)
        {
            bool success = false;
            // The out parameter must be assigned on every path; this covers the DB miss, where
            // TryGetData never runs.
            characterClassData = null;

            // The && short-circuits, so the asset library is queried only once a class data id was
            // found.
            if (characterClassDbRo.TryGetCharacterClassDataId(unitHandle, out string characterClassDataId, expectToFind) &&
                assetLibrary.TryGetData(characterClassDataId, out characterClassData, true))
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Returns NONE instead of failing when the id has no CharacterClassData in the library.
        /// </summary>
        private static CharacterClassType GetCharacterClassTypeFromDataGuid(string dataId, AssetLibrary assetLibrary)
        {
            if(!assetLibrary.TryGetData(dataId, out CharacterClassData characterClassData, true))
            {
                return CharacterClassType.NONE;
            }

            return characterClassData.ClassType;
        }

        /// <summary>
        /// Initialises a unit's stats, default status effects and mana from the class already
        /// stored for it in CharacterClassDB. It returns without changes if no id is stored or the
        /// id has no data, so SetPlayerClass calls SetCharacterClass before this.
        /// </summary>
        public static void SetupUnitFromCharacterClass(
            EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges
        )
        {
            var characterClassDBRo = worldState.GetCharacterClassDBRo();
            var unitResourceDB = worldState.GetUnitResourceDB();

            if (!characterClassDBRo.TryGetCharacterClassDataId(entityHandle, out string characterClassDataId, true))
            {
                return;
            }

            if (!assetLibrary.TryGetData(characterClassDataId, out CharacterClassData classData, true))
            {
                return;
            }

            var unitCombatDB = worldState.GetUnitCombatDB();
            // Writes the class's base stat entries first, because the max-health read below
            // depends on them.
            unitCombatDB.SetInitialStats(entityHandle, classData.StatEntries, false);
            // Max health is derived from the stats just written, so it must be read after
            // SetInitialStats; that value is then written straight into the stat keyed "nJj1wHLS".
            int fullyRemovedHealth = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDB);
            unitCombatDB.SetStat(entityHandle, "nJj1wHLS", fullyRemovedHealth);
            // The stat keyed "A3xbQ1as" starts at zero for each unit set up here.
            unitCombatDB.SetStat(entityHandle, "A3xbQ1as", 0);

            // Calls the guid overload directly, since classData is already resolved and a second
            // DB lookup is not needed.
            AddDefaultStatusEffects(
                entityHandle, classData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Mana is filled under the Initialization context, unlike SetPlayerClass, which
            // refills it under EquippedItem.
            WorldEngineHelper.SetManaToMax(entityHandle, GameplayChangeContext.Initialization, unitCombatDB,
                unitResourceDB, worldStateChanges);
        }

        /// <summary>
        /// Overload for callers that only have the entity. It checks the entity has a class DB
        /// entry before fetching its id, then defers to the guid overload.
        /// </summary>
        public static void AddDefaultStatusEffects(
            EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges
        )
        {
            var characterClassDBRo = worldState.GetCharacterClassDBRo();
            if (!characterClassDBRo.GetHasEntity(entityHandle)
                || !characterClassDBRo.TryGetCharacterClassDataId(entityHandle, out string characterClassDataGuid, true))
            {
                return;
            }

            AddDefaultStatusEffects(
                entityHandle, characterClassDataGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Adds each default status effect of the class with the unit in both of the first two
        /// handle arguments and the configured stack count. If the class data does not resolve,
        /// nothing is added, and expectToFind is false here.
        /// </summary>
        public static void AddDefaultStatusEffects(
            EntityHandle entityHandle, string classDataGuid,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges
        )
        {
            if (!assetLibrary.TryGetData(classDataGuid, out CharacterClassData characterClassData, false))
            {
                return;
            }

            foreach (var statusEffect in characterClassData.DefaultStatusEffects)
            {
                StatusEffectHelper.AddStatusEffect(
                    entityHandle, entityHandle, statusEffect.StackCount, -1, EntityHandle.InvalidEntity,
                    statusEffect.StatusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Creates an ability-in-use for each starter ability the unit lacks, matched by data guid,
        /// so repeated calls don't duplicate abilities. The loop index is passed as the ability's
        /// position in the class list; with three starters where the second already exists, only
        /// indices 0 and 2 are created.
        /// </summary>
        public static void LoadClassStarterAbilities(EntityHandle unitHandle, string characterClassDataId,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var abilityDBRo = worldState.GetAbilityDBRo();
            if (!assetLibrary.TryGetData(characterClassDataId, out CharacterClassData characterClassData, false))
            {
                return;
            }

            for (int i = 0; i < characterClassData.StarterAbilities.Count; ++i)
            {
                var starterAbility = characterClassData.StarterAbilities[i];
                var abilityInUseHandle = abilityDBRo.FindAbilityInUseByDataId(unitHandle, starterAbility.Guid, false);

                if (abilityInUseHandle.IsInvalid)
                {
                    AbilityDBHelper.CreateAbilityInUse(unitHandle, starterAbility, i,
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Undoes what a class granted: it removes every starter ability by guid, then removes each
        /// default status effect that is still present. The stack count removed is the one the
        /// class added, and effects the unit no longer has are skipped because the lookup returns
        /// false.
        /// </summary>
        public static void RevokeUnitCharacterClass(EntityHandle playerUnitHandle, CharacterClassData characterClassData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var statusEffectDBRo = worldState.GetStatusEffectDBRo();

            foreach (var starterAbilityData in characterClassData.StarterAbilities)
            {
                AbilityDBHelper.TryRemoveAbilityInUse(playerUnitHandle, starterAbilityData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            foreach (var defaultStatusEffectData in characterClassData.DefaultStatusEffects)
            {
                if (statusEffectDBRo.TryFindStatusEffectInstanceHandle(playerUnitHandle, defaultStatusEffectData.StatusEffectDataId, out Handle<StatusEffect> statusEffectHandle, false))
                {
                    StatusEffectHelper.RemoveStatusEffect(playerUnitHandle, defaultStatusEffectData.StackCount, defaultStatusEffectData.StatusEffectDataId, statusEffectHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Switches the player's class. Every failed check logs and returns before any state
        /// changes, and the world state change is queued only at the end.
        /// </summary>
        public static void SetPlayerClass(EntityHandle playerUnitHandle, string classId, bool isFromCheat,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The using block ends the profiling sample on every exit, including the early
            // returns.
            using (new ProfilingUtils.Sample("SetPlayerClass"))
            {
                var characterClassDB = worldState.GetCharacterClassDB();
                var worldGenerationDBRo = worldState.GetWorldGenerationDBRo();
                var unitCombatDB = worldState.GetUnitCombatDB();
                var unitResourceDB = worldState.GetUnitResourceDB();
                var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
                var statusEffectDB = worldState.GetStatusEffectDB();

                //Allow cheats to set class at any time
                if (!isFromCheat &&
                    !WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDBRo) &&
                    !WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDBRo, assetLibrary.GetOrLoadGlobalGameData()) &&
                    !worldGenerationDBRo.GetIsDailyChallenge() &&
                    worldGenerationDBRo.GetAbsoluteLayerCounter() > 2) //Starting chunk layer is 2, this gives us a buffer on layer 3
                {
                    // Reached only for non-cheat calls outside the hub, intro stage and daily
                    // challenge when the absolute layer counter exceeds 2. For example, layer 3 in
                    // a normal run is refused while layer 2 is allowed.
                    Log.Error(LogGroups.Gameplay,
                        "Attempt to set the character's main class or subclass while outside the hub, intro stage, or daily challenge, or first chunk.");
                    return;
                }

                if (!playerUnitHandle.IsValid)
                {
                    Log.Error(LogGroups.Gameplay,
                        "Expected playerUnitHandle to be valid while resolving world command.");
                    return;
                }

                // The target data must resolve before the unlock check reads IsForceLocked.
                if (!assetLibrary.TryGetData(classId, out CharacterClassData targetClassData, true))
                {
                    Log.Error(LogGroups.Gameplay,
                        "Unable to get character class data from the specified main class " + classId);
                    return;
                }

                bool isClassAvailable;
                // In the intro stage the fixed first-run class list decides availability;
                // elsewhere the player's record conditions decide. IsForceLocked blocks the class
                // in both branches.
                if (WorldGenerationHelper.IsCurrentWorldIntroStage(worldGenerationDBRo,
                        assetLibrary.GetOrLoadGlobalGameData()))
                {
                    isClassAvailable = !targetClassData.IsForceLocked &&
                                       assetLibrary.GetOrLoadGlobalGameData().GetClassesAvailableOnFirstRun()
                                           .Contains(targetClassData);
                }
                else
                {
                    isClassAvailable = !targetClassData.IsForceLocked &&
                                       PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerUnitHandle,
                                           targetClassData.PlayerRecordConditions, worldEngine, worldState,
                                           assetLibrary);
                }

                // A daily challenge overrides both branches, including IsForceLocked.
                if (worldGenerationDBRo.GetIsDailyChallenge())
                {
                    isClassAvailable = true;
                }

                if (!isClassAvailable)
                {
                    Log.Warning(LogGroups.Gameplay,
                        $"Class {targetClassData} is not unlocked by player {playerUnitHandle}");
                    return;
                }

                // A stored id without data aborts before anything is revoked. A unit with no
                // stored class skips revocation entirely.
                CharacterClassData priorCharacterClassData = null;
                bool foundPriorClassData = false;
                if (characterClassDB.TryGetCharacterClassDataId(playerUnitHandle,
                        out string priorCharacterClassDataGuid, true))
                {
                    if (!assetLibrary.TryGetData(priorCharacterClassDataGuid, out priorCharacterClassData, true))
                    {
                        Log.Error(LogGroups.Gameplay,
                            "Unable to get character class data from the player's current character main class data id: " +
                            priorCharacterClassDataGuid + ".");
                        return;
                    }

                    foundPriorClassData = true;
                }

                if (foundPriorClassData)
                {
                    // Revocation uses the old class's data while it is still known; after
                    // SetCharacterClass the DB returns the new id.
                    RevokeUnitCharacterClass(playerUnitHandle, priorCharacterClassData, worldEngine, worldState, assetLibrary, worldStateChanges);
                    TrinketsHelper.RevokeClassTrinketStatuses(playerUnitHandle, priorCharacterClassData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    TrinketsHelper.RevokeClassTrinketSetBonusStats(playerUnitHandle, priorCharacterClassData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Pooled list that RemoveAllStatusEffects fills; the using declaration returns it
                // to the pool when the method exits.
                using var scopedListRemovedStatusEffectInfoObject = GenericPools.GetList<RemovedStatusEffectInfo>(out var removedStatusEffectInfos);
                // Removes every status effect, not only class ones, so the new class's defaults
                // are added to an empty set.
                StatusEffectHelper.RemoveAllStatusEffects(playerUnitHandle, removedStatusEffectInfos, worldEngine, worldState, assetLibrary, worldStateChanges);
                // Must precede SetupUnitFromCharacterClass, which reads the class id back from the
                // DB.
                characterClassDB.SetCharacterClass(playerUnitHandle, targetClassData);
                // Mutators are revoked before stats are cleared and reapplied by
                // ApplyAllMutatorsToUnit below, after stats, health and mana are rebuilt.
                WorldGenerationHelper.RevokeAllMutatorsFromUnit(playerUnitHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
                unitCombatDB.ClearStats(playerUnitHandle, false);
                SetupUnitFromCharacterClass(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                TrinketsHelper.AddClassTrinketStatuses(playerUnitHandle, targetClassData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                TrinketsHelper.AddClassTrinketSetBonusStats(playerUnitHandle, targetClassData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Difficulty scaling is updated only outside the hub and daily challenges.
                if (!WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDBRo) && !worldGenerationDBRo.GetIsDailyChallenge())
                {
                    DifficultyHelper.UpdateTeamDifficultyLevelScaling(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Max health is read again after the trinket set-bonus stats and difficulty
                // scaling are applied. The value written here replaces the one
                // SetupUnitFromCharacterClass stored under the same stat.
                int fullyRemovedHealth = UnitCombatDBHelper.GetUnitMaxHealth(playerUnitHandle, unitCombatDB);
                StatHelper.ModifyStatAbsolute(playerUnitHandle, "nJj1wHLS", fullyRemovedHealth, GameplayChangeContext.EquippedItem, worldEngine, worldState, assetLibrary, worldStateChanges);
                // Mana is refilled again for the same reason, now under the EquippedItem context.
                WorldEngineHelper.SetManaToMax(playerUnitHandle, GameplayChangeContext.EquippedItem, unitCombatDB, unitResourceDB, worldStateChanges);
                WorldGenerationHelper.ApplyAllMutatorsToUnit(playerUnitHandle, assetLibrary, worldEngine, worldState, worldStateChanges);

                LoadClassStarterAbilities(playerUnitHandle, targetClassData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Innate items are set up on a first class or when ClassType changes; switching
                // between two classes of the same type keeps the existing items. The short-circuit
                // dereferences priorCharacterClassData only when a prior class was found.
                if (!foundPriorClassData || targetClassData.ClassType != priorCharacterClassData.ClassType)
                {
                    EquipmentDBHelper.SetupInnateItemsForNewCharacterClass(playerUnitHandle, targetClassData.ClassType, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // In a daily challenge, one-time mutator effects are applied instead of updating
                // the player record "dtlcJKth".
                if (worldGenerationDBRo.GetIsDailyChallenge())
                {
                    WorldGenerationHelper.ApplyAllOneTimeMutatorEffectsToPlayerUnit(playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                else
                {
                    PlayerRecordHelper.UpdatePlayerRecord(playerUnitHandle, "dtlcJKth", worldEngine, worldState, assetLibrary, worldStateChanges, true);
                }

                worldStateChanges.Add(new WorldStateChangeClassSelected(playerUnitHandle, targetClassData), false);
            }
        }
    }
}
