/*
 * Answers questions about a player entity's record: it reads a variable's value, compares it
 * against a condition, and combines many conditions with all/any rules for one player or for the
 * party. Every lookup goes through GetPlayerRecordVariableValue. That method either reads the
 * stored value from the world state's player record database or, for variables with the Queried
 * lifetime, computes the value live through GetQueriedPlayerRecordVariableValue. The dispatcher
 * picks a handler by the variable's query type, and each handler reads the read-only world state,
 * engine and asset library and wraps its answer in a PlayerRecordFlexVariable. Composite variables
 * call back into the condition queries, so one condition can depend on other variables. The class
 * holds no fields, and every method works only from its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldHandle;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    // The purpose of this system is provide reusable mechanisms for querying the player record
    // and querying status of quest objectives and selling points.
    public static class PlayerRecordQuerySystem
    {
        /// <summary>
        /// Reads the variable through GetPlayerRecordVariableValue, whatever its lifetime, and
        /// returns the bool view of the result. It does no comparison against a condition value.
        /// </summary>
        public static bool MakeSimpleBoolVariableQuery(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = GetPlayerRecordVariableValue(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
            return variableValue.GetBool();
        }

        /// <summary>
        /// Resolves the guid to a PlayerRecordVariableData through the asset library first. A guid
        /// that does not resolve gives false rather than an error, so an unknown guid reads the
        /// same as a variable that is false.
        /// </summary>
        public static bool MakeSimpleBoolVariableQuery(EntityHandle entityHandle,
            string variableGuid,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            if (assetLibrary.TryGetData(variableGuid, out PlayerRecordVariableData queryVariable))
            {
                var variableValue = GetPlayerRecordVariableValue(entityHandle, queryVariable, worldEngineRo, worldState, assetLibrary);
                return variableValue.GetBool();
            }

            return false;
        }

        /// <summary>
        /// Evaluates one condition by comparing the variable's current value, stored or
        /// live-queried, with condition.Value using the condition's comparison method. The work
        /// runs inside a profiling sample, so its cost shows under this name.
        /// </summary>
        public static bool MakeConditionQuery(EntityHandle entityHandle,
            PlayerRecordCondition condition,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            using (new ProfilingUtils.Sample("PlayerRecordQuerySystem.MakeConditionQuery"))
            {
                // The value is fetched once, before the switch, so whichever comparison method is
                // chosen works on the same snapshot.
                var variableValue = GetPlayerRecordVariableValue(entityHandle, condition.PlayerRecordVariable, worldEngineRo, worldState, assetLibrary);
                // A comparison method not listed here falls to the default case and gives false,
                // so a condition with an unrecognised method never passes.
                switch (condition.ComparisonMethod)
                {
                    case PlayerRecordQueryComparisonMethod.EqualTo:
                    {
                        return variableValue == condition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.NotEqualTo:
                    {
                        return variableValue != condition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.GreaterThan:
                    {
                        return variableValue > condition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.LessThan:
                    {
                        return variableValue < condition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.LessThanEqualTo:
                    {
                        // Less-than-or-equal is built from the flex type's < and == operators. For
                        // example, a stored 4 against a value of 4 fails < but passes ==, so the
                        // condition is true.
                        return variableValue < condition.Value || variableValue == condition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.GreaterThanEqualTo:
                    {
                        // Mirrors the case above with > or ==, so a value of 7 against 7 passes
                        // through the equality half.
                        return variableValue > condition.Value || variableValue == condition.Value;
                    }

                    default:
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether one completion blocker on a quest sub-objective currently holds. It uses
        /// the progress count that the quest database keeps for that blocker, not the player record
        /// itself.
        /// </summary>
        public static bool MakeQuestCompletionBlockerQuery(EntityHandle entityHandle,
            string questDataGuid,
            string subObjectiveGuid,
            QuestSubObjectiveCompletionBlocker completionBlocker,
            WorldState.IReadonly worldStateRo)
        {
            // The count is placed in a flex variable only so the numeric branch can use the same
            // comparison operators as MakeConditionQuery. The bool branch looks at the raw count
            // instead.
            var blockerProgressValue = new PlayerRecordFlexVariable();
            // Progress is keyed by player, quest guid, sub-objective guid and blocker id together,
            // so the same blocker id under another quest or sub-objective has its own count.
            int blockerProgressCount = worldStateRo.GetQuestDBRo().FindQuestSubObjectiveCompletionBlockerProgress(entityHandle, questDataGuid, subObjectiveGuid, completionBlocker.Id);
            blockerProgressValue.Set(blockerProgressCount);

            // For a bool-typed blocker variable, the comparison method and value are ignored and
            // any progress above zero counts as blocked. A count of 1 returns true whatever the
            // condition's value is.
            if (completionBlocker.BlockerCondition.PlayerRecordVariable.DataType == PlayerRecordVariableDataType.Bool) 
            {
                return blockerProgressCount > 0;
            }
            else
            {
                // Numeric blockers compare the count against the condition value. For example,
                // GreaterThanEqualTo with value 3 is true at a count of 3 and false at a count of
                // 2. Unknown methods return false.
                switch (completionBlocker.BlockerCondition.ComparisonMethod)
                {
                    case PlayerRecordQueryComparisonMethod.EqualTo:
                    {
                        return blockerProgressValue == completionBlocker.BlockerCondition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.NotEqualTo:
                    {
                        return blockerProgressValue != completionBlocker.BlockerCondition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.GreaterThan:
                    {
                        return blockerProgressValue > completionBlocker.BlockerCondition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.LessThan:
                    {
                        return blockerProgressValue < completionBlocker.BlockerCondition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.LessThanEqualTo:
                    {
                        return blockerProgressValue < completionBlocker.BlockerCondition.Value || blockerProgressValue == completionBlocker.BlockerCondition.Value;
                    }

                    case PlayerRecordQueryComparisonMethod.GreaterThanEqualTo:
                    {
                        return blockerProgressValue > completionBlocker.BlockerCondition.Value || blockerProgressValue == completionBlocker.BlockerCondition.Value;
                    }

                    default:
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Counts talent points by scanning every PlayerRecordVariableData in the asset library and
        /// keeping those whose Context is TalentPoint. Each candidate goes through the full value
        /// lookup, so a talent point variable with the Queried lifetime is computed live. The
        /// result is 0 when none read true.
        /// </summary>
        public static int QueryNumTalentPointsUnlocked(EntityHandle entityHandle,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            int numTalentPoints = 0;
            var allPlayerRecordVariables = assetLibrary.GetDataList<PlayerRecordVariableData>();
            foreach(var possibleTalentPointVariable in allPlayerRecordVariables)
            {
                if(possibleTalentPointVariable.Context == PlayerRecordVariableContext.TalentPoint)
                {
                    // For example, three TalentPoint variables of which two read true give 2.
                    // Variables with any other Context are never evaluated.
                    if(MakeSimpleBoolVariableQuery(entityHandle, possibleTalentPointVariable, worldEngineRo, worldState, assetLibrary))
                    {
                        numTalentPoints++;
                    }
                }
            }
            return numTalentPoints;
        }

        /// <summary>
        /// Works as a short-circuit AND: the loop stops at the first condition that fails. An empty
        /// sequence returns true, so a caller with no conditions treats the check as passed.
        /// </summary>
        public static bool AreAllPlayerRecordConditionsTrue(EntityHandle unitHandle,
            IEnumerable<PlayerRecordCondition> conditions,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary
        )
        {
            foreach(var condition in conditions)
            {
                if(!MakeConditionQuery(unitHandle, condition, worldEngineRo, worldState, assetLibrary))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Works as a short-circuit OR over the sub-objective's blockers: the first blocker that
        /// holds returns true. A sub-objective with no blockers returns false, so nothing blocks
        /// its completion.
        /// </summary>
        public static bool AreAnyQuestCompletionBlockersTrue(EntityHandle entityHandle,
            string questDataGuid,
            QuestSubObjectiveData subObjective,
            WorldState.IReadonly worldStateRo)
        {
            foreach (var blocker in subObjective.BlockCompletionConditions)
            {
                if (MakeQuestCompletionBlockerQuery(entityHandle, questDataGuid, subObjective.Id, blocker, worldStateRo))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as one player meets every condition. With no players the result is
        /// false. With at least one player and no conditions the result is true, because the first
        /// player passes vacuously.
        /// </summary>
        public static bool AreAllPlayerRecordConditionsTrueForAnyPlayer(IEnumerable<EntityHandle> players,
            IEnumerable<PlayerRecordCondition> conditions,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary
        )
        {
            bool result = false;
            var unitCombatDb = worldState.GetUnitCombatDBRo();
            foreach (var playerEntityHandle in players)
            {
                // Each player starts assumed to pass. A single failed condition clears the flag
                // and skips that player's remaining conditions before the next player is tried.
                bool allConditionsTrue = true;
                foreach (var condition in conditions)
                {
                    if (!MakeConditionQuery(playerEntityHandle, condition, worldEngineRo, worldState, assetLibrary))
                    {
                        allConditionsTrue = false;
                        break;
                    }
                }

                if (allConditionsTrue)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same check over the units on the Friendly team, read from the unit combat
        /// database, so the caller does not have to supply the player list.
        /// </summary>
        public static bool AreAllPlayerRecordConditionsTrueForAnyPlayer(IEnumerable<PlayerRecordCondition> conditions,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary
        )
        {
            IEnumerable<EntityHandle> players = worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly);

            return AreAllPlayerRecordConditionsTrueForAnyPlayer(players, conditions, worldEngineRo, worldState, assetLibrary);
        }

        /// <summary>
        /// In this guid overload, a guid that does not resolve returns the default flex value
        /// without logging. The caller then works with an unset value.
        /// </summary>
        public static PlayerRecordFlexVariable GetPlayerRecordVariableValue(EntityHandle entityHandle,
            string variableGuid,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            if (assetLibrary.TryGetData(variableGuid, out PlayerRecordVariableData queryVariable))
            {
                return GetPlayerRecordVariableValue(entityHandle, queryVariable, worldEngineRo, worldState, assetLibrary);
            }

            return default;
        }

        /// <summary>
        /// Serves as the central value lookup for every query here, with the variable's Lifetime
        /// choosing the source. Quest-objective-only variables are not read at all, Queried
        /// variables are computed from the current world state, and any other lifetime is read from
        /// the player record database.
        /// </summary>
        public static PlayerRecordFlexVariable GetPlayerRecordVariableValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();

            // A QuestObjectiveOnly variable logs an error and returns the freshly built empty
            // value. Conditions on such a variable compare against that empty value, not against
            // real progress.
            if (variable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly)
            {
                Log.Error(LogGroups.Gameplay, $"Trying to query a quest-only variable from the player record {variable.name}-{variable.Guid}. These are not preserved as part of the player record, and this will give misleading results.");
            }
            else if (variable.Lifetime == PlayerRecordVariableLifetime.Queried)
            {
                variableValue = GetQueriedPlayerRecordVariableValue(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
            }
            else
            {
                variableValue = worldState.GetPlayerRecordDBRo().GetPlayerRecordValue(entityHandle, variable);
            }

            return variableValue;
        }

        /// <summary>
        /// Dispatches on QueriedRecordParams.QueryType to one handler per type, inside a profiling
        /// sample. Each handler builds its own flex value, so this method only routes and never
        /// merges results. A query type that matches no branch reaches the assert and returns an
        /// empty value instead of throwing.
        /// </summary>
        public static PlayerRecordFlexVariable GetQueriedPlayerRecordVariableValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            using (new ProfilingUtils.Sample("PlayerRecordQuerySystem.GetQueriedPlayerRecordVariableValue"))
            {
                // We have a few special cases where we want to handle the value of a particular dynamic container, but the handling 
                // for these is custom, not generic, so we just go and do the right thing, and don't need to run any switch statements
                if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.RequiresCustomLogic)
                {
                    return HandleGetQueriedCustomLogicRecordValue(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.StatData)
                {
                    // The StatData handler needs only the world state, because the stat key comes
                    // from the variable's own configuration.
                    return HandleGetQueriedStatDataRecordValue(entityHandle, variable, worldState);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.QuestData)
                {
                    return HandleGetQueriedQuestDataRecordValue(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.SeasonData)
                {
                    return HandleGetQueriedSeasonDataRecordValue(entityHandle, variable, worldState);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.SeasonSliceData)
                {
                    return HandleGetQueriedSeasonSliceDataRecordValue(entityHandle, variable, worldState);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.StageData)
                {
                    return HandleQueriedStageDataRecordValue(entityHandle, variable, worldState);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.Composite)
                {
                    // Composite queries evaluate further conditions through MakeConditionQuery, so
                    // a composite variable can refer to other queried or stored variables,
                    // including other composites.
                    return HandleQueriedCompositeRecordValue(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.EncounterData)
                {
                    return HandleQueriedEncounterDataRecordValue(entityHandle, variable, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.QuestSetFinished)
                {
                    return HandleQueriedQuestSetRecordValue(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.QuestSetContainerFinished)
                {
                    return HandleQueriedQuestSetContainerRecordValue(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.CurrentVillain)
                {
                    return HandleQueriedCurrentVillain(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.SeasonLevel)
                {
                    return HandleQueriedSeasonLevel(entityHandle, variable, worldEngineRo, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.CharacterClass)
                {
                    return HandleQueriedCharacterClassData(entityHandle, variable, worldState, assetLibrary);
                }
                else if (variable.QueriedRecordParams.QueryType == QueriedPlayerRecordQueryType.StatusEffectData)
                {
                    return HandleQueriedStatusEffectData(entityHandle, variable, worldState);
                }

                // This point is reached only when QueryType matches none of the branches above.
                Log.Assert(LogGroups.Gameplay, false, "Trying to query an unhandled or malformed Query player record variable. This could lead to unexpected results.");
                return new PlayerRecordFlexVariable();
            }
        }

        // Here's the big if block for custom queries
        private static PlayerRecordFlexVariable HandleGetQueriedCustomLogicRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            // Each bespoke variable is matched by its exact Guid string and fills this value. A
            // guid that matches no branch falls through and returns this empty value with no log,
            // unlike the dispatcher.
            var variableValue = new PlayerRecordFlexVariable();
            if (variable.Guid == "BkS0dlx9")
            {
                // Stores the current UTC time from SystemTime. The entity handle plays no part in
                // this branch.
                variableValue.Set(SystemTime.DateTime.UtcNow);
            }
            else if(variable.Guid == "BLAA8jIS")
            {
                // The value is read from the unit combat database with no entity argument, so it
                // is the same whichever player is queried.
                int corruptionValue = worldState.GetUnitCombatDBRo().GetCorruption();
                variableValue.Set(corruptionValue);
            }
            else if(variable.Guid == "fRJyWsmH")
            {
                // This is also a world-generation value that does not depend on the entity.
                int stageLevel = worldState.GetWorldGenerationDBRo().GetStageChallengeRating();
                variableValue.Set(stageLevel);
            }
            else if (variable.Guid == "agmjJhKS")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                // Stores the negation of HasOpenAccessorySlots, which is true when the helper
                // reports no open accessory slot for the entity.
                bool noAccessoriesEquipped = !InventoryDBHelper.HasOpenAccessorySlots(entityHandle, inventoryDbRo);
                variableValue.Set(noAccessoriesEquipped);
            }
            else if(variable.Guid == "G3qzSypg")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                // The single-rarity counts in this branch and the ones through Common are cast to
                // byte before storing, so the flex value is set through its byte overload. In an
                // unchecked context a count above 255 would wrap.
                int numEquippedLegendaries = InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.Legendary);
                variableValue.Set((byte)numEquippedLegendaries);
            }
            else if(variable.Guid == "Kl3IFNlx")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                int numEquippedEpics = InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.Epic);
                variableValue.Set((byte)numEquippedEpics);
            }
            else if(variable.Guid == "hxIcIATq")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                int numEquippedRares = InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.Rare);
                variableValue.Set((byte)numEquippedRares);
            }
            else if(variable.Guid == "h4sk7sEm")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                int numEquippedUncommon = InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.Uncommon);
                variableValue.Set((byte)numEquippedUncommon);
            }
            else if(variable.Guid == "7yIz3Hds")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                int numEquippedCommon = InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.Common);
                variableValue.Set((byte)numEquippedCommon);
            }
            else if (variable.Guid == "EtT6wgqT")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                // This branch passes RarityType.None and stores the count as an int, unlike the
                // byte-cast rarity branches above it.
                int numEquippedCommon = InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.None);
                variableValue.Set(numEquippedCommon);
            }
            else if (variable.Guid == "41mpPXHt")
            {
                var inventoryDbRo = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                // Adds the Uncommon and Common counts, so 2 uncommon and 1 common give 3. The sum
                // is then cast to byte like the single-rarity branches.
                int numEquippedUncommonAndCommon =
                    InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.Uncommon) +
                        InventoryDBHelper.NumAccessoriesEquipped(entityHandle, inventoryDbRo, equipmentDbRo, assetLibrary, RarityType.Common);
                variableValue.Set((byte)numEquippedUncommonAndCommon);
            }
            else if(variable.Guid == "GYIQtHcb")
            {
                var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                // Outside ranked runs this reports tier 0. In a ranked run, the run difficulty
                // score is mapped to a tier level through DifficultyHelper and the global game
                // data.
                if (worldGenerationDbRo.GetIsRankedRun())
                {
                    int difficultyScore = worldGenerationDbRo.GetRunDifficultyLevel();
                    int difficultyTierLevel = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), difficultyScore);
                    variableValue.Set(difficultyTierLevel);
                }
                else
                {
                    variableValue.Set(0);
                }
            }
            else if (variable.Guid == "R4vjdB1f")
            {
                var unitCombatRo = worldState.GetUnitCombatDBRo();
                // The functional stat read with this key goes through the same tier mapping as the
                // ranked-run branch, so the stored result is a tier level, not the raw stat.
                int maxReadOutLimit = unitCombatRo.GetFunctionalStat(entityHandle, "gQKLeQ3n");
                int difficultyTierLevel = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), maxReadOutLimit);
                variableValue.Set(difficultyTierLevel);
            }
            else if (variable.Guid == "qgfkvxl1")
            {
                var unitCombatRo = worldState.GetUnitCombatDBRo();
                // Applies the same tier mapping as the previous branch to a different functional
                // stat key.
                int maxReadOutLimit = unitCombatRo.GetFunctionalStat(entityHandle, "zhfm1nvz");
                int difficultyTierLevel = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), maxReadOutLimit);
                variableValue.Set(difficultyTierLevel);
            }
            else if (variable.Guid == "ntpfHoR8")
            {
                var inventoryDb = worldState.GetInventoryDBRo();
                // Currency amounts are cast to int before storing. The gold and trinket branches
                // below follow the same pattern.
                int runCurrency = (int)inventoryDb.GetCurrencyAmount(entityHandle, CurrencyType.Run);
                variableValue.Set(runCurrency);
            }
            else if (variable.Guid == "OTWOcRR6")
            {
                var inventoryDb = worldState.GetInventoryDBRo();
                int goldCurrency = (int)inventoryDb.GetCurrencyAmount(entityHandle, CurrencyType.Gold);
                variableValue.Set(goldCurrency);
            }
            else if (variable.Guid == "g7oXM6Fm")
            {
                var inventoryDb = worldState.GetInventoryDBRo();
                int trinketCurrency = (int)inventoryDb.GetCurrencyAmount(entityHandle, CurrencyType.Trinket);
                variableValue.Set(trinketCurrency);
            }
            else if (variable.Guid == "LMnd9zAP")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                var inventoryDB = worldState.GetInventoryDBRo();
                int partyWideRunCurrency = 0;
                // Sums run currency over every unit on the Friendly team rather than only
                // entityHandle; for example, 30 and 45 give 75.
                foreach (var playerEntityHandle in unitCombatDb.GetUnitsOnTeam(Team.Friendly))
                {
                    partyWideRunCurrency += (int) inventoryDB.GetCurrencyAmount(playerEntityHandle, CurrencyType.Run);
                }
                variableValue.Set(partyWideRunCurrency);
            }
            else if (variable.Guid == "4j0IUCVV")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                var inventoryDB = worldState.GetInventoryDBRo();
                int partyWideGold = 0;
                // Computes the same party-wide sum for gold.
                foreach (var playerEntityHandle in unitCombatDb.GetUnitsOnTeam(Team.Friendly))
                {
                    partyWideGold += (int)inventoryDB.GetCurrencyAmount(playerEntityHandle, CurrencyType.Gold);
                }
                variableValue.Set(partyWideGold);
            }
            else if (variable.Guid == "jVfrEI4l")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                // Stores whether the stat read as currentHealth is below the one read as
                // maxHealth. The next branch stores the complement (>=), so for any entity exactly
                // one of the two is true.
                int currentHealth = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
                int maxHealth = unitCombatDb.GetFunctionalStat(entityHandle, "VOj3zfre");
                variableValue.Set(currentHealth < maxHealth);
            }
            else if (variable.Guid == "zOU4Ut0L")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                int currentHealth = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
                int maxHealth = unitCombatDb.GetFunctionalStat(entityHandle, "VOj3zfre");
                variableValue.Set(currentHealth >= maxHealth);
            }
            else if (variable.Guid == "FKRlFtxA")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                // The stats are read into floats so the division is fractional. 9 of 100 gives
                // 0.09, which is <= 0.1 and stores true, while 11 of 100 gives 0.11 and stores
                // false. The next branch tests the same ratio against 0.25.
                float currentHealth = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
                float maxHealth = unitCombatDb.GetFunctionalStat(entityHandle, "VOj3zfre");
                variableValue.Set((currentHealth / maxHealth) <= 0.1f);
            }
            else if (variable.Guid == "CfT7dtlH")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                float currentHealth = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
                float maxHealth = unitCombatDb.GetFunctionalStat(entityHandle, "VOj3zfre");
                variableValue.Set((currentHealth / maxHealth) <= 0.25f);
            }
            else if (variable.Guid == "wMWCej8C")
            {
                var abilityDbRo = worldState.GetAbilityDBRo();
                // This branch and the two ability branches after it hand the counting to
                // AbilityDBHelper and store its int result directly.
                int numAbilityUpgrades = AbilityDBHelper.GetNumUpgrades(entityHandle, abilityDbRo);
                variableValue.Set(numAbilityUpgrades);
            }
            else if (variable.Guid == "ONvYS3yj")
            {
                var abilityDbRo = worldState.GetAbilityDBRo();
                int numAbilityAscensions = AbilityDBHelper.GetNumAscensions(entityHandle, abilityDbRo);
                variableValue.Set(numAbilityAscensions);
            }
            else if (variable.Guid == "gyb8BEcm")
            {
                var abilityDbRo = worldState.GetAbilityDBRo();
                int numFullyUpgradedAbilities = AbilityDBHelper.GetNumFullyUpgradedAbiltiies(entityHandle, abilityDbRo);
                variableValue.Set(numFullyUpgradedAbilities);
            }
            else if (variable.Guid == "D17mv5S3")
            {
                // True when the world engine is not in offline mode.
                variableValue.Set(!worldEngineRo.IsOfflineMode);
            }
            else if (variable.Guid == "417nksq6")
            {
                var worldGenerationDb = worldState.GetWorldGenerationDBRo();
                // Stores the world generation's max player count, not the number of units
                // currently on the Friendly team.
                int partySize = worldGenerationDb.GetMaxPlayerCount();
                variableValue.Set(partySize);
            }
            else if (variable.Guid == "Mqnv34wC")
            {
                var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                // True only when the run is neither a daily challenge nor a ranked run. The two
                // branches after it report each flag on its own.
                variableValue.Set(!(worldGenerationDbRo.GetIsDailyChallenge() || worldGenerationDbRo.GetIsRankedRun()));
            }
            else if (variable.Guid == "3VoPyDo6")
            {
                var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                variableValue.Set(worldGenerationDbRo.GetIsRankedRun());
            }
            else if (variable.Guid == "ewULOaDQ")
            {
                var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                variableValue.Set(worldGenerationDbRo.GetIsDailyChallenge());
            }
            else if (variable.Guid == "fESfmL5x")
            {
                var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
                // The value starts as false, so a stage guid that does not resolve leaves the
                // answer false rather than empty. Only a resolved Stage overwrites it with
                // IsVillainStage.
                variableValue.Set(false);
                string stageGuid = worldGenerationDbRo.GetStageGuid();
                if (assetLibrary.TryGetData(stageGuid, out Stage runtimeStage, false))
                {
                    variableValue.Set(runtimeStage.IsVillainStage);
                }
            }
            else if (variable.Guid == "j3BjTx9k")
            {
                var worldGenerationDb = worldState.GetWorldGenerationDBRo();
                // True only while the current combat tier is Tier1.
                variableValue.Set(worldGenerationDb.GetCurrentTier() == CombatTier.Tier1);
            }
            else if (variable.Guid == "Q5IPAnbQ")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                // There was a crash here where the unit didn't have a unit combat entity, but not sure where it comes from
                if (unitCombatDb.GetHasEntity(entityHandle))
                {
                    variableValue.Set(unitCombatDb.GetIsUsingGamepad(entityHandle));
                }
                else
                {
                    // An entity absent from the unit combat database reads as false in this branch
                    // and as true in the next, so the pair stays complementary even then.
                    variableValue.Set(false);
                }
            }
            else if (variable.Guid == "rrQntb7h")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                // There was a crash here where the unit didn't have a unit combat entity, but not sure what the actual value should be,
                // this will make it true
                if (unitCombatDb.GetHasEntity(entityHandle))
                {
                    variableValue.Set(!unitCombatDb.GetIsUsingGamepad(entityHandle));
                }
                else
                {
                    variableValue.Set(true);
                }
            }
            else if(variable.Guid == "SXuaoYTI")
            {
                var inventoryDb = worldState.GetInventoryDBRo();
                var equipmentDbRo = worldState.GetEquipmentDBRo();
                // Counts consumables through NumConsumablesOwned, which also receives the
                // equipment database, and stores the result as an int.
                int numEquippedConsumables = InventoryDBHelper.NumConsumablesOwned(entityHandle, inventoryDb, equipmentDbRo, assetLibrary);
                variableValue.Set(numEquippedConsumables);
            }
            else if (variable.Guid == "DHIMYNro")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                var characterClassDb = worldState.GetCharacterClassDBRo();
                int numPlayersOfClass08 = 0;
                foreach (var playerEntity in unitCombatDb.GetUnitsOnTeam(Team.Friendly))
                {
                    // A Friendly-team player counts only when both its class id and that id's
                    // CharacterClassData resolve and the ClassType is C08. A player with no class
                    // id, or an id the library cannot resolve, is skipped. The next branch repeats
                    // this for C09.
                    if (characterClassDb.TryGetCharacterClassDataId(playerEntity, out string playerCharacterClassDataGuid) &&
                        assetLibrary.TryGetData(playerCharacterClassDataGuid, out CharacterClassData playerCharacterClassData))
                    {
                        if (playerCharacterClassData.ClassType == CharacterClassType.C08)
                        {
                            numPlayersOfClass08 += 1;
                        }
                    }
                }
                variableValue.Set(numPlayersOfClass08);
            }
            else if (variable.Guid == "Yq4GEkgs")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                var characterClassDb = worldState.GetCharacterClassDBRo();
                int numPlayersOfClass09 = 0;
                foreach (var playerEntity in unitCombatDb.GetUnitsOnTeam(Team.Friendly))
                {
                    if (characterClassDb.TryGetCharacterClassDataId(playerEntity, out string playerCharacterClassDataGuid) &&
                        assetLibrary.TryGetData(playerCharacterClassDataGuid, out CharacterClassData playerCharacterClassData))
                    {
                        if (playerCharacterClassData.ClassType == CharacterClassType.C09)
                        {
                            numPlayersOfClass09 += 1;
                        }
                    }
                }
                variableValue.Set(numPlayersOfClass09);
            }
            else if (variable.Guid == "AtJXtNBc")
            {
                // The trinket list comes from GenericPools inside a using block, so it is valid
                // only within that block.
                using (GenericPools.GetList(out List<TrinketData> trinkets))
                {
                    int numOwnedTrinket = 0;
                    if (TrinketsHelper.TryGetCurrentSeasonTrinkets(trinkets, assetLibrary))
                    {   
                        var runInventoryDb = worldState.GetInventoryDBRo();

                        foreach (var td in trinkets)
                        {
                            if (runInventoryDb.GetTrinketIsUnlocked(entityHandle, td.Guid))
                            {
                                numOwnedTrinket++;
                            }
                        }
                    }
                    // True only when the season's trinket list is non-empty and every trinket in
                    // it is unlocked for the entity. For example, 4 trinkets with 4 unlocked give
                    // true, and 4 with 3 unlocked give false. A failed current-season lookup
                    // leaves the count at zero, so the result is then always false.
                    variableValue.Set(trinkets.Count > 0 && trinkets.Count == numOwnedTrinket);
                }                
            }
            else if (variable.Guid == "QAuuOpe3")
            {
                // Sets thresholds on the mastered vestige count: this branch needs at least 50 and
                // the next needs at least 100. The out count of available vestiges is discarded.
                int masteredCount = PlayerRecordHelper.GetNumVestigesMastered(entityHandle, worldEngineRo, worldState, assetLibrary, out _);
                bool result = masteredCount >= 50;
                variableValue.Set(result);
            }
            else if (variable.Guid == "77yOXEKb")
            {
                bool result = PlayerRecordHelper.GetNumVestigesMastered(entityHandle, worldEngineRo, worldState, assetLibrary, out _) >= 100;
                variableValue.Set(result);
            }
            else if (variable.Guid == "fa8mPw5R")
            {
                int numTotalOwnedOrAvailableVestige = PlayerRecordHelper.GetNumVestigesMastered(entityHandle, worldEngineRo, worldState, assetLibrary, out int numAvailableVestiges);
                // Compares the mastered count with the available count returned through the out
                // parameter. For example, 37 mastered of 37 available is true, and 36 of 37 is
                // false. When both are 0 the result is true.
                variableValue.Set(numTotalOwnedOrAvailableVestige >= numAvailableVestiges);
            }
            else if (variable.Guid == "wrnoS019")
            {
                var curCosmetics = worldState.GetInventoryDBRo().GetCosmeticsOwned(entityHandle);
                int numCosmetics = 0;
                // Counts owned cosmetics except those in the Nameplate slot. Ids the asset library
                // cannot resolve are skipped and not counted.
                foreach (string CosmeticDataId in curCosmetics)
                {
                    if (assetLibrary.TryGetData(CosmeticDataId, out CosmeticData cosmeticData, false))
                    {
                        if (cosmeticData.CosmeticSlotType != CosmeticSlotType.Nameplate)
                        {
                            numCosmetics++;
                        }
                    }
                }
                variableValue.Set(numCosmetics);
            }
            else if (variable.Guid == "GlebcBA0")
            {
                int value = 0;
                // Tallies how many times each accessory Guid appears among the equipped
                // accessories, then keeps the largest tally. Equipping A, A and B gives {A:2, B:1}
                // and stores 2. With nothing equipped the value stays 0.
                using (GenericPools.GetDictionary(out Dictionary<string, int> equippedAccessories))
                {
                    var accessoriesEquipped = InventoryDBHelper.GetEquippedAccessories(entityHandle, worldState.GetInventoryDBRo(), worldState.GetEquipmentDBRo(), assetLibrary);
                    foreach (var accessory in accessoriesEquipped)
                    {
                        if (equippedAccessories.TryGetValue(accessory.Guid, out int equippedCount))
                        {
                            equippedAccessories[accessory.Guid] = equippedCount + 1;
                        }
                        else
                        {
                            equippedAccessories[accessory.Guid] = 1;
                        }
                    }
                    foreach (var pair in equippedAccessories)
                    {
                        value = pair.Value > value ? pair.Value : value;
                    }
                    variableValue.Set(value);
                }
            }
            else if (variable.Guid == "QfMwBxq8")
            {
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                int totalMaxHealth = 0;
                // Sums GetUnitMaxHealth over the Friendly team, so the entity handle passed in
                // does not affect the result.
                var unitsOnTeam = unitCombatDb.GetUnitsOnTeam(Team.Friendly);
                foreach (var unitEh in unitsOnTeam)
                {
                    totalMaxHealth += UnitCombatDBHelper.GetUnitMaxHealth(unitEh, unitCombatDb);
                }
                variableValue.Set(totalMaxHealth);
            }
            else if (variable.Guid == "QrhJSx6S")
            {
                var inventoryDb = worldState.GetInventoryDBRo();
                var unitCombatDb = worldState.GetUnitCombatDBRo();
                int totalRunCurrency = 0;
                // Produces the same party-wide run currency sum as the earlier party-wide run
                // currency branch, iterating the Friendly team the same way.
                var unitsOnTeam = unitCombatDb.GetUnitsOnTeam(Team.Friendly);
                foreach (var unitEh in unitsOnTeam)
                {
                    totalRunCurrency += (int) inventoryDb.GetCurrencyAmount(unitEh, CurrencyType.Run);
                }
                variableValue.Set(totalRunCurrency);
            }
            else if (variable.Guid == "TgtdYNLU")
            {
                var abilityDb = worldState.GetAbilityDBRo();
                bool result = false;
                // True if any ability the entity has in use has fewer than 3 upgrades. The loop
                // keeps going after a match, but the result cannot go back to false. With no
                // abilities in use it stays false.
                foreach (var entHandle in abilityDb.GetAllAbilitiesInUse(entityHandle))
                {
                    if (abilityDb.GetNumUpgrades(entityHandle, entHandle) < 3)
                    {
                        result = true;
                    }
                }
                variableValue.Set(result);
            }
            
            return variableValue;
        }

        /// <summary>
        /// Reads, for this entity, the functional stat whose key is the configured StatData's Guid.
        /// With no StatData configured it returns the empty value.
        /// </summary>
        private static PlayerRecordFlexVariable HandleGetQueriedStatDataRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable, 
            WorldState.IReadonly worldState)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.StatData == null) return variableValue;

            int functionalStat = worldState.GetUnitCombatDBRo().GetFunctionalStat(entityHandle, variable.QueriedRecordParams.StatData.Guid);
            variableValue.Set(functionalStat);

            return variableValue;
        }

        /// <summary>
        /// Reports whether a quest, or one of its objectives, is currently active for the entity. A
        /// negative QuestObjectiveIndex asks only whether the quest is active. A non-negative index
        /// is true only when the quest is active and its current objective is that index. With no
        /// QuestData the empty value is returned.
        /// </summary>
        private static PlayerRecordFlexVariable HandleGetQueriedQuestDataRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.QuestData == null) return variableValue;

            bool questActive = worldStateRo.GetQuestDBRo().IsQuestActive(entityHandle, variable.QueriedRecordParams.QuestData.Guid);
            // Passive & not daily and fully finished, not shown anyway.
            if (variable.QueriedRecordParams.QuestData.Passive && !variable.QueriedRecordParams.QuestData.Daily)
            {
                // For passive, non-daily quests, the database's active flag is replaced. The quest
                // counts as active only while it is unfinished, should show in the UI, and its
                // owning quest set and section should fully show. The && chain stops at the first
                // false, so the later helpers are not called for a finished quest.
                questActive = !QuestHelper.QuestFinished(entityHandle, variable.QueriedRecordParams.QuestData, worldEngineRo, worldStateRo, assetLibrary)
                && QuestHelper.ShouldQuestShowInUI(entityHandle, variable.QueriedRecordParams.QuestData, worldEngineRo, worldStateRo, assetLibrary)
                // Handle the case where we're in the middle of committing a quest set, only show its quest as active when we're actually revealing it
                && QuestHelper.ShouldOwningQuestSetAndSectionFullyShowInUI(entityHandle, variable.QueriedRecordParams.QuestData, worldEngineRo, worldStateRo, assetLibrary);
            }

            if (questActive == false)
            {
                // setting these to false need to be at the front so we can ignore both 'active' and 'objective' queries
                variableValue.Set(false);
            }
            else if (variable.QueriedRecordParams.QuestObjectiveIndex < 0)
            {
                // We indicate the normal query case via index = -1
                variableValue.Set(questActive);
            }
            else
            {
                // This is inside the else so that this sub-query for objective is only done when headline is active
                QuestHelper.CurrentQuestObjective(entityHandle, variable.QueriedRecordParams.QuestData, worldStateRo, out int questObjectiveIndex);
                // For example, QuestObjectiveIndex 2 with the quest on objective 2 gives true, and
                // on objective 1 it gives false. questActive is already true here, so the result
                // depends only on the index.
                variableValue.Set(questActive && questObjectiveIndex == variable.QueriedRecordParams.QuestObjectiveIndex);
            }

            return variableValue;
        }

        /// <summary>
        /// True when the entity's current season guid equals the configured SeasonData's Guid. No
        /// SeasonData gives the empty value.
        /// </summary>
        private static PlayerRecordFlexVariable HandleGetQueriedSeasonDataRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable, WorldState.IReadonly worldState)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.SeasonData == null) return variableValue;

            bool result = worldState.GetSeasonDBRo().GetCurrentSeasonGuid(entityHandle) == variable.QueriedRecordParams.SeasonData.Guid;
            variableValue.Set(result);  

            return variableValue;
        }

        /// <summary>
        /// Needs both SeasonData and SeasonSliceData, and returns the empty value if either is
        /// missing. A season mismatch gives false in both modes. Otherwise
        /// SeasonSliceWasEverActiveThisSeason chooses between "the slice is current" and "the slice
        /// has started by now".
        /// </summary>
        private static PlayerRecordFlexVariable HandleGetQueriedSeasonSliceDataRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldState.IReadonly worldState)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.SeasonData == null) return variableValue;
            if (variable.QueriedRecordParams.SeasonSliceData == null) return variableValue;

            string currentSeasonGuid = worldState.GetSeasonDBRo().GetCurrentSeasonGuid(entityHandle);
            string currentSliceGuid = worldState.GetSeasonDBRo().GetCurrentSeasonSliceGuid(entityHandle);

            bool currentSeasonMatches = currentSeasonGuid == variable.QueriedRecordParams.SeasonData.Guid;
            if (!currentSeasonMatches)
            {
                variableValue.Set(currentSeasonMatches);
            }
            else if (variable.QueriedRecordParams.SeasonSliceWasEverActiveThisSeason)
            {
                bool hasBeenActiveSinceSliceStarted = false;
                // Walks the season's slices in their configured order and marks true if the target
                // slice appears at or before the current one. With slices [S1, S2, S3] and S2
                // current, target S1 is found before the break at S2 and gives true, while target
                // S3 is never reached and gives false. If the current slice is not in the list,
                // the walk covers all slices.
                foreach (var seasonSlice in variable.QueriedRecordParams.SeasonData.SeasonSlices)
                {
                    if (seasonSlice.Guid == variable.QueriedRecordParams.SeasonSliceData.Guid) 
                    {
                        hasBeenActiveSinceSliceStarted = true;
                    }
                    if (seasonSlice.Guid == currentSliceGuid) break;
                }
                variableValue.Set(hasBeenActiveSinceSliceStarted);
            }
            else
            {
                bool result = currentSliceGuid == variable.QueriedRecordParams.SeasonSliceData.Guid;
                variableValue.Set(result);
            }

            return variableValue;
        }

        /// <summary>
        /// True when the run's stage guid equals the configured StageData's Guid. The entity handle
        /// plays no part, because the stage comes from world generation.
        /// </summary>
        private static PlayerRecordFlexVariable HandleQueriedStageDataRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldState.IReadonly worldState)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.StageData == null) return variableValue;

            string currentStageGuid = worldState.GetWorldGenerationDBRo().GetStageGuid();
            variableValue.Set(currentStageGuid == variable.QueriedRecordParams.StageData.Guid);

            return variableValue;
        }

        /// <summary>
        /// Combines three condition lists in order. All of the must-all-be-true list must hold,
        /// none of the must-be-false list may hold, and at least one of the one-must-be-true list
        /// must hold unless that list is empty. The value starts as false, so a missing
        /// CompositeData gives false rather than an empty value.
        /// </summary>
        private static PlayerRecordFlexVariable HandleQueriedCompositeRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();
            variableValue.Set(false);

            if (variable.QueriedRecordParams.CompositeData == null) return variableValue;

            if (!AreAllPlayerRecordConditionsTrue(entityHandle, variable.QueriedRecordParams.CompositeData.PlayerRecordConditionsWhichMustAllBeTrue, worldEngineRo, worldState, assetLibrary))
            {
                variableValue.Set(false);
                return variableValue;
            }

            foreach (var condition in variable.QueriedRecordParams.CompositeData.PlayerRecordConditionsWhereAllMustBeFalse)
            {
                if (MakeConditionQuery(entityHandle, condition, worldEngineRo, worldState, assetLibrary))
                {
                    variableValue.Set(false);
                    return variableValue;
                }
            }

            // An empty one-must-be-true list counts as satisfied. For example, must-all-be-true
            // {A}, must-be-false {B} and one-must-be-true {} give true when A holds and B does
            // not. With a non-empty list where every entry is false, the result is false.
            bool result = variable.QueriedRecordParams.CompositeData.PlayerRecordConditionsWhereOneMustBeTrue.Count == 0;
            foreach(var condition in variable.QueriedRecordParams.CompositeData.PlayerRecordConditionsWhereOneMustBeTrue)
            {
                if (MakeConditionQuery(entityHandle, condition, worldEngineRo, worldState, assetLibrary))
                {
                    result = true;
                    break;
                }
            }
            variableValue.Set(result);

            return variableValue;
        }

        /// <summary>
        /// True when the first active combat zone's encounter guid equals the configured
        /// EncounterData's Guid. No EncounterData, or no active combat zone (an invalid handle),
        /// gives the empty value rather than false.
        /// </summary>
        private static PlayerRecordFlexVariable HandleQueriedEncounterDataRecordValue(EntityHandle entityHandle, 
            PlayerRecordVariableData variable,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.EncounterData == null) return variableValue;

            var combatZonedb = worldState.GetCombatZoneDBRo();
            // Assuming this is encounter data for current encounter only, variable is not useful if not in combat zone
            var combatZoneEh = combatZonedb.GetFirstActiveCombatZone();
            if (combatZoneEh.IsInvalid) return variableValue;

            var encounterGuid = combatZonedb.GetEncounterGuid(combatZoneEh);
            variableValue.Set(encounterGuid == variable.QueriedRecordParams.EncounterData.Guid);

            return variableValue;
        }

        /// <summary>
        /// True only when every quest in every section of the configured quest set is finished for
        /// the entity; the first unfinished quest returns false. A set with no sections or no
        /// quests gives true. No QuestSetData gives the empty value.
        /// </summary>
        public static PlayerRecordFlexVariable HandleQueriedQuestSetRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();
            if (variable.QueriedRecordParams.QuestSetData == null) return variableValue;

            // Check each quest in every quest section, if any are not finished we return that as false
            foreach (var questSection in variable.QueriedRecordParams.QuestSetData.Sections)
            {
                foreach (var quest in questSection.Quests)
                {
                    if (!QuestHelper.QuestFinished(entityHandle, quest, worldEngineRo, worldState, assetLibrary))
                    {
                        variableValue.Set(false);
                        return variableValue;
                    }
                }
            }
            
            variableValue.Set(true);
            return variableValue;
        }

        /// <summary>
        /// Runs the same completion check across every quest set in the container. The first
        /// unfinished quest in any set ends the scan with false, and an empty container gives true.
        /// </summary>
        public static PlayerRecordFlexVariable HandleQueriedQuestSetContainerRecordValue(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();
            if (variable.QueriedRecordParams.QuestSetContainerData == null) return variableValue;

            // Check each quest in every quest section for every quest set, if any are not finished we return that as false
            foreach(var questSetData in variable.QueriedRecordParams.QuestSetContainerData.QuestSetDatas)
            {
                foreach (var questSection in questSetData.Sections)
                {
                    foreach (var quest in questSection.Quests)
                    {
                        if (!QuestHelper.QuestFinished(entityHandle, quest, worldEngineRo, worldState, assetLibrary))
                        {
                            variableValue.Set(false);
                            return variableValue;
                        }
                    }
                }
            }
            
            variableValue.Set(true);
            return variableValue;
        }

        /// <summary>
        /// True when the world generation's villain guid matches any entry in VillainDatas. A null
        /// or empty villain guid skips the list and gives false.
        /// </summary>
        public static PlayerRecordFlexVariable HandleQueriedCurrentVillain(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();

            string currentVillainGuid = worldState.GetWorldGenerationDBRo().GetVillainGuid();
            if (!string.IsNullOrEmpty(currentVillainGuid))
            {
                foreach (var variableVilliandata in variable.QueriedRecordParams.VillainDatas)
                {
                    if (currentVillainGuid == variableVilliandata.Guid)
                    {
                        variableValue.Set(true);
                        return variableValue;
                    }
                }
            }
            variableValue.Set(false);
            return variableValue;
        }

        /// <summary>
        /// Returns the season level the entity reached in the configured season. The value starts
        /// at 0, so missing SeasonData, or a past season with no history entry, reads as level 0.
        /// </summary>
        public static PlayerRecordFlexVariable HandleQueriedSeasonLevel(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldState,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();
            variableValue.Set(0);

            var seasonDataToLookFor = variable.QueriedRecordParams.SeasonData;
            if (seasonDataToLookFor == null) return variableValue;

            var seasonDbRo = worldState.GetSeasonDBRo();
            var unitCombatRo = worldState.GetUnitCombatDBRo();
            // Alright this is a little weird. We query this to see the highest season we've gotten, but current season is not part of this set.
            // so we do a small check here to see if we need to pull from sesaon level (current functional stat) or from season level history
            if (seasonDataToLookFor.Guid == seasonDbRo.GetCurrentSeasonGuid(entityHandle))
            {
                int seasonLevel = unitCombatRo.GetFunctionalStat(entityHandle, "ggntvzpF");
                variableValue.Set(seasonLevel);
            }
            else
            {
                var seasonLevelHistory = seasonDbRo.GetSeasonLevelHistory(entityHandle);
                // Takes the first history entry whose season guid matches and stops there. If no
                // entry matches, the value stays 0.
                foreach (var historyEntry in seasonLevelHistory)
                {
                    if (historyEntry.GetSeasonDataGuid() == seasonDataToLookFor.Guid)
                    {
                        variableValue.Set(historyEntry.GetSeasonLevel());
                        break;
                    }
                }
            }

            return variableValue;
        }

        /// <summary>
        /// True when the entity's character class data guid equals the configured ClassData's Guid.
        /// The success flag of TryGetCharacterClassDataId is not checked, so the comparison uses
        /// whatever guid the out parameter holds. No ClassData gives the empty value.
        /// </summary>
        public static PlayerRecordFlexVariable HandleQueriedCharacterClassData(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.ClassData == null) return variableValue;

            worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(entityHandle, out var characterClassDataGuid);
            variableValue.Set(characterClassDataGuid == variable.QueriedRecordParams.ClassData.Guid);

            return variableValue;
        }

        /// <summary>
        /// True when the entity carries at least one stack of the configured status effect. No
        /// StatusEffectData gives the empty value.
        /// </summary>
        public static PlayerRecordFlexVariable HandleQueriedStatusEffectData(EntityHandle entityHandle,
            PlayerRecordVariableData variable,
            WorldState.IReadonly worldStateRo)
        {
            var variableValue = new PlayerRecordFlexVariable();

            if (variable.QueriedRecordParams.StatusEffectData == null) return variableValue;

            variableValue.Set(worldStateRo.GetStatusEffectDBRo().GetNumStacks(entityHandle, variable.QueriedRecordParams.StatusEffectData.Guid) > 0);

            return variableValue;
        }

        /// <summary>
        /// Scans the VillainKillMaxRank record updates from the global game data and keeps those
        /// whose filter lists this character class. It reads each linked player record variable for
        /// the player and returns the highest int value. Starting from 0 means that no matching
        /// update, or only negative values, gives 0; for example, matching values 2 and 5 give 5.
        /// </summary>
        public static int GetMaxRankForRunCompletionForCharacterClass(EntityHandle playerEntityHandle,
            CharacterClassData characterClass,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var filteredPlayerRecordUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates();
            int achievedRank = 0;

            foreach(var playerRecordUpdate in filteredPlayerRecordUpdates.VillainKillMaxRankPlayerRecordUpdateList.PlayerRecordUpdates)
            {
                if(playerRecordUpdate.FilterParams.ValidCharacterClasses.Contains(characterClass))
                {
                    var playerRecordValue = GetPlayerRecordVariableValue(playerEntityHandle, playerRecordUpdate.PlayerRecord, worldEngineRo, worldStateRo, assetLibrary);
                    achievedRank = Math.Max(achievedRank, playerRecordValue.GetInt());
                }
            }
            return achievedRank;
        }

        /// <summary>
        /// Takes the same maximum over the same update list, but filters by whether ValidUnits
        /// contains the villain's unit, so the rank is per villain rather than per class.
        /// </summary>
        public static int GetMaxRankForVillainKill(EntityHandle playerEntityHandle,
            VillainData villainData,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            var filteredPlayerRecordUpdates = assetLibrary.GetOrLoadGlobalGameData().GetFilteredPlayerRecordUpdates();
            int achievedRank = 0;

            foreach(var playerRecordUpdate in filteredPlayerRecordUpdates.VillainKillMaxRankPlayerRecordUpdateList.PlayerRecordUpdates)
            {
                if(playerRecordUpdate.FilterParams.ValidUnits.Contains(villainData.VillainUnit))
                {
                    var playerRecordValue = GetPlayerRecordVariableValue(playerEntityHandle, playerRecordUpdate.PlayerRecord, worldEngineRo, worldStateRo, assetLibrary);
                    achievedRank = Math.Max(achievedRank, playerRecordValue.GetInt());
                }
            }
            return achievedRank;
        }

        /// <summary>
        /// Returns the TextKey of the first option, in list order, whose conditions all hold. An
        /// option with no conditions always matches, so it shadows every option after it. If none
        /// match, fallbackKey is returned.
        /// </summary>
        public static string GetFirstApplicableTextKeyFromList(EntityHandle entityHandle,
            IEnumerable<PlayerRecordConditionalText> conditionalTextList,
            string fallbackKey,
            WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            foreach(var curTextOption in conditionalTextList)
            {
                if(AreAllPlayerRecordConditionsTrue(entityHandle, curTextOption.Conditions, worldEngineRo, worldStateRo, assetLibrary))
                {
                    return curTextOption.TextKey;
                }
            }
            return fallbackKey;
        }
    }
}
