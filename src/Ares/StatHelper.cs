/*
 * Routes the public stat-changing methods through one private ModifyStat, reached through wrappers
 * for XP grants, equipment deltas, plain deltas and absolute sets. ModifyStat can redeem boosted
 * XP, then writes the stat and enforces the level and HP caps. Depending on which stat guid
 * changed, it then emits world-state change records, runs level-up checks and quest and
 * player-record updates, and updates set bonuses. The remaining methods derive draft find
 * multipliers, guaranteed-ability flags and bonus ticket counts from the global stat tag data.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;
using static LansaLix.Ares.LevelingHelper;

namespace LansaLix.Ares
{
    public static class StatHelper
    {
        public static void AddXpWithBoostedDeduction(
            EntityHandle entHandle,
            int baseXp,
            int xpAfterMultipliers,
            GrantXpReason experienceSource,
            GameplayChangeContext context,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            out int boostedXpBonus,
            bool setShouldSendNotification = false)
        {
            // This is a delta on stat RPXu6D7I, with baseXp passed as the boosted-XP contribution
            // so the boosted pool and its partial-day deduction are updated; boostedXpBonus
            // reports the extra amount granted.
            ModifyStat(
                entHandle,
                "RPXu6D7I",
                xpAfterMultipliers,
                false,
                experienceSource,
                baseXp,
                context,
                false,
                worldEngine,
                worldState,
                assetLibrary,
                worldStateChanges,
                out boostedXpBonus,
                setShouldSendNotification
            );
        }

        public static void ModifyStatDeltaForEquippedItem(
            EntityHandle entHandle,
            string statDataGuid,
            int valueDelta,
            bool wasPreviouslyEquipped,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            bool setShouldSendNotification = false)
        {
            int _;
            // Heal on max-HP gain is requested only when the item was not already equipped, so a
            // positive delta on VOj3zfre for a new equip also raises nJj1wHLS by the same amount.
            ModifyStat(
                entHandle,
                statDataGuid,
                valueDelta,
                false,
                GrantXpReason.Other,
                0,
                GameplayChangeContext.EquippedItem,
                !wasPreviouslyEquipped,
                worldEngine,
                worldState,
                assetLibrary,
                worldStateChanges,
                out _,
                setShouldSendNotification
            );
        }

        public static void ModifyStatDelta(EntityHandle entHandle, string statDataGuid, int valueDelta, GameplayChangeContext context, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool setShouldSendNotification = false)
        {
            // This is a relative change with no boosted-XP contribution and no heal on max-HP
            // gain.
            ModifyStat(
                entHandle,
                statDataGuid,
                valueDelta,
                false,
                GrantXpReason.Other,
                0,
                context,
                false,
                worldEngine,
                worldState,
                assetLibrary,
                worldStateChanges,
                out int _,
                setShouldSendNotification
            );
        }

        public static void ModifyStatAbsolute(EntityHandle entHandle, string statDataGuid, int value, GameplayChangeContext context, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool setShouldSendNotification = false)
        {
            // Setting absolute to true makes ModifyStat overwrite the stat with value and skip
            // both the boosted-XP path and the XP records.
            ModifyStat(
                entHandle,
                statDataGuid,
                value,
                true,
                GrantXpReason.Other,
                0,
                context,
                false,
                worldEngine,
                worldState,
                assetLibrary,
                worldStateChanges,
                out int _,
                setShouldSendNotification
            );
        }

        private static void ModifyStat(EntityHandle entityHandle, string statDataGuid, int value, bool absolute, GrantXpReason experienceSource, int boostedXpContribution, GameplayChangeContext context, bool applyHealIfMaxHpStatAdded, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, out int boostedXpBonus, bool setShouldSendNotification)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statDataGuid), "Expected statDataGuid to be valid");

            BoostedXpDB boostedXpDB = worldState.GetBoostedXpDB();
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            QuestDB questDB = worldState.GetQuestDB();
            CombatZoneDB.IReadonly combatZoneDBRo = worldState.GetCombatZoneDBRo();

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // Unknown guids are logged as (custom stat), and the name is used only in the debug
            // log.
            string statName = StatDataGuids.TryGetName(statDataGuid, out string _statName) ? _statName : "(custom stat)";
            boostedXpBonus = 0;
            string finalModifiedToStatValueStr = string.Empty;

            // Boosted XP applies only to relative changes of RPXu6D7I. The redeemed bonus is added
            // to value, so both the stat write and the XP change record include it.
            if (!absolute && statDataGuid == "RPXu6D7I")
            {
                BoostedXpBalanceData boostedXpBalance = globalGameData.GetBoostedXpBalanceData();
                bool grantBoostedXp = BoostedXpHelper.TryRedeemBoostedXpBonus(entityHandle, boostedXpContribution, experienceSource, boostedXpDB, boostedXpBalance, worldEngine.IsOfflineMode, out boostedXpBonus);
                if (grantBoostedXp)
                {
                    finalModifiedToStatValueStr = $"-BaseXpBonus:{value}-BoostedXpBonus:{boostedXpBonus}";
                }

                if (boostedXpContribution != 0)
                {
                    // The stored partial-day deduction gains the base XP counted toward the
                    // boosted pool.
                    int lastAwardDay = boostedXpDB.TryGetBoostedXpLastAwardDayAndPartialDayDeduction(entityHandle, out int _, out int lastPartialDeduction) ? lastPartialDeduction : 0;
                    // For example, a stored deduction of 300 and a contribution of 50 store 350,
                    // and with nothing stored yet 50 is stored.
                    boostedXpDB.SetBoostedXpPartialDayDeduction(entityHandle, lastAwardDay + boostedXpContribution);
                }

                value += boostedXpBonus;
            }

            // This value is captured after any boosted-XP adjustment but before the write, and it
            // feeds the change records and the set-bonus comparison.
            int prevStatValue = unitCombatDB.GetFunctionalStat(entityHandle, statDataGuid);

            Log.Debug(LogGroups.Gameplay, $"{nameof(ModifyStat)}: {nameof(EntityHandle)}:{entityHandle}-StatName:{statName}-StatDataGuid:{statDataGuid}-{(absolute ? "Value" : "ValueDelta")}:{value}" + finalModifiedToStatValueStr);

            // Core stats are not written for an entity with an empty player id, but the boosted-XP
            // steps above have already run by this point.
            if (StatDataGuids.IsCoreStat(statDataGuid) && string.IsNullOrEmpty(unitCombatDB.GetPlayerId(entityHandle)))
            {
                return;
            }

            if (!absolute)
            {
                unitCombatDB.ModifyStat(entityHandle, statDataGuid, value);

                // Only a positive delta to VOj3zfre with the heal flag set raises nJj1wHLS by the
                // same amount, and the cap check below then trims it if needed.
                if (value > 0 && statDataGuid == "VOj3zfre" && applyHealIfMaxHpStatAdded)
                {
                    unitCombatDB.ModifyStat(entityHandle, "nJj1wHLS", value);
                }
            }
            else
            {
                unitCombatDB.SetStat(entityHandle, statDataGuid, value);
            }

            // Because of short-circuiting, the HP cap is not checked when the level cap applied. A
            // true result skips all records and the quest and set-bonus updates below.
            if (EnforceLevelCapIfNecessary(entityHandle, statDataGuid, unitCombatDB, assetLibrary) || EnforceHpCapIfNecessary(entityHandle, statDataGuid, unitCombatDB, assetLibrary))
            {
                return;
            }

            // XP change records and the level-up check happen only for deltas, so an absolute set
            // of RPXu6D7I emits nothing here.
            if (statDataGuid == "RPXu6D7I")
            {
                if (!absolute)
                {
                    int newXpStat = unitCombatDB.GetFunctionalStat(entityHandle, "RPXu6D7I");
                    worldStateChanges.Add(new WorldStateChangeAddedXP(entityHandle, value, newXpStat, boostedXpBonus));

                    CharacterHelper.CheckForLevelUp(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
            else if (!StatDataGuids.IsCoreStat(statDataGuid))
            {
                // Core stats emit no generic modify record, while other stats report their new and
                // previous values. Four specific guids also emit a combined HpEnergyShield record
                // with the team and active-combat state.
                int newStatValue = unitCombatDB.GetFunctionalStat(entityHandle, statDataGuid);
                worldStateChanges.Add(new WorldStateChangeModifyStat(entityHandle, statDataGuid, newStatValue, prevStatValue, context, setShouldSendNotification));

                if (statDataGuid == "nJj1wHLS" || statDataGuid == "VOj3zfre" || statDataGuid == "ogsnL3Pq" || statDataGuid == "A3xbQ1as")
                {
                    Team team = unitCombatDB.GetTeam(entityHandle);
                    bool isInActiveCombat = CombatZoneDBHelper.IsInActiveCombat(entityHandle, unitCombatDB, combatZoneDBRo);
                    HpEnergyShield hpEnergyShieldStats = UnitCombatDBHelper.GetHpEnergyShieldStats(entityHandle, unitCombatDB);
                    worldStateChanges.Add(new WorldStateChangeModifyHpEnergyShieldStat(entityHandle, team, isInActiveCombat, hpEnergyShieldStats, context));
                }
            }

            if (statDataGuid == "gQKLeQ3n" && context == GameplayChangeContext.LevelUp)
            {
                int newHardPoints = unitCombatDB.GetFunctionalStat(entityHandle, statDataGuid);
                // A rank record is emitted only on level-up, and only when the value actually
                // changed.
                if (prevStatValue != newHardPoints)
                {
                    worldStateChanges.Add(new WorldStateChangeSinglePlayerRankModified(entityHandle, statDataGuid, newHardPoints, context));
                }
            }

            // Player units get quest progress updates except during Initialization, plus the
            // record trigger handling and a record-updated change each time.
            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDB, entityHandle))
            {
                if (context != GameplayChangeContext.Initialization)
                {
                    QuestHelper.UpdateQuestProgress(entityHandle, questDB, worldEngine, worldState, worldStateChanges, assetLibrary);
                }

                InteractableHelper.HandlePlayerRecordUpdateTrigger(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(entityHandle));
            }

            if (StatDataGuids.IsSetBonusStat(statDataGuid))
            {
                // Set-bonus stats pass the values before and after the change so that
                // ModifySetBonus can swap tier effects.
                int newStatCount = unitCombatDB.GetFunctionalStat(entityHandle, statDataGuid);
                SetBonusHelper.ModifySetBonus(entityHandle, statDataGuid, prevStatValue, newStatCount, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        private static bool EnforceLevelCapIfNecessary(EntityHandle entityHandle, string statDataGuid, UnitCombatDB unitCombatDb, AssetLibrary assetLibrary)
        {
            // enforce level cap
            if (statDataGuid == "ggntvzpF" || statDataGuid == "RPXu6D7I")
            {
                int level = unitCombatDb.GetFunctionalStat(entityHandle, "ggntvzpF");
                int maxLevel = assetLibrary.GetOrLoadGlobalGameData().GetPlayerLevelBalanceData().GetMaxLevel();
                // This check also runs for changes to RPXu6D7I. At or above the max level, the
                // level is pinned to the max, RPXu6D7I is reset to 0, and true is returned. For
                // example, with max 30, reaching level 31 leaves level 30 and RPXu6D7I at 0.
                if (level >= maxLevel)
                {
                    unitCombatDb.SetStat(entityHandle, "ggntvzpF", maxLevel);
                    unitCombatDb.SetStat(entityHandle, "RPXu6D7I", 0);
                    return true;
                }
            }

            return false;
        }

        private static bool EnforceHpCapIfNecessary(EntityHandle entityHandle, string statDataGuid, UnitCombatDB unitCombatDb, AssetLibrary assetLibrary)
        {
            // enforce HP cap
            if (statDataGuid == "nJj1wHLS" || statDataGuid == "VOj3zfre")
            {
                int currentHp = unitCombatDb.GetFunctionalStat(entityHandle, "nJj1wHLS");
                int maxHp = UnitCombatDBHelper.GetUnitMaxHealth(entityHandle, unitCombatDb);
                // The value nJj1wHLS is clamped down to the max. The method returns true only when
                // nJj1wHLS itself was modified, so a VOj3zfre change still goes on to emit its
                // records. For example, 120 with a max of 100 becomes 100.
                if (currentHp > maxHp)
                {
                    unitCombatDb.SetStat(entityHandle, "nJj1wHLS", maxHp);
                    return statDataGuid == "nJj1wHLS";
                }
            }

            return false;
        }

        public static Fix GetDraftMultiplierForPlayer(EntityHandle draftingUnitHandle, ActionTagData actionTag, UnitCombatDB.IReadonly unitCombatDbRo, GlobalGameData globalGameData)
        {
            Fix findMultiplier = Fix.Zero;
            foreach (StatTagData.StatTagFindMultiplierDataEntry statTagFindMultiplierDataEntry in globalGameData.GetStatTagData().DraftFindMultiplierStatTagEntries)
            {
                // Only the first entry whose action tag guid matches is used, and no match leaves
                // the multiplier at zero. The result is that entry's FindMultiplier times the
                // unit's functional stat for it, so 0.5 times 3 gives 1.5.
                if (actionTag.Guid == statTagFindMultiplierDataEntry.ActionTag.Guid)
                {
                    findMultiplier =
                        statTagFindMultiplierDataEntry.FindMultiplier
                        * unitCombatDbRo.GetFunctionalStat(draftingUnitHandle, statTagFindMultiplierDataEntry.StatData.Guid);
                    break;
                }
            }

            return findMultiplier;
        }

        public static bool HasGuaranteedDraftAbilityStat(EntityHandle draftingUnitHandle, ActionTagData actionTag, UnitCombatDB.IReadonly unitCombatDbRo, GlobalGameData globalGameData)
        {
            foreach (StatTagData.StatTagGuaranteedAbilityFindDataEntry abilityFindDataEntry in globalGameData.GetStatTagData().GuaranteedAbilityFindDataEntry)
            {
                // The first matching entry decides, and the result is true when the unit's stat
                // for that entry is above zero.
                if (actionTag.Guid == abilityFindDataEntry.ActionTag.Guid)
                {
                    return unitCombatDbRo.GetFunctionalStat(draftingUnitHandle, abilityFindDataEntry.StatData.Guid) > Fix.Zero;
                }
            }

            return false;
        }

        public static int GetBonusTicketCountForDraftMultiplier(Fix multiplier, GlobalGameData globalGameData)
        {
            int bonusTickets = 0;
            foreach (StatTagData.StatTagFindBonusTicketCurveEntry ticketCurve in globalGameData.GetStatTagData().DraftFindBonusTicketCurveEntries)
            {
                // The entries are cumulative, so every curve step at or below the multiplier adds
                // its tickets. For example, steps 1 (+1) and 2 (+2) with multiplier 2.5 give 3,
                // and a multiplier of 0.5 gives 0.
                if (ticketCurve.StatThreshold <= multiplier)
                {
                    bonusTickets += ticketCurve.AdditionalTickets;
                }
            }
            return bonusTickets;
        }
    }
}
