/*
 * Runs the two kinds of ability draft a unit meets at an interactable: unlock drafts, which offer
 * new abilities for open slots, and upgrade drafts, which offer main upgrades for abilities the
 * unit already holds. Both follow one order: Start replays choices cached in AbilityDraftDB, or
 * records the draft and calls the matching Reroll. Reroll builds fresh choices, charges currency,
 * stores them, increments the roll count and emits a draft-started change. End validates the pick
 * and closes the draft. Mutator helpers force random unlocks and fill the allowed and blocked
 * lists that CanGainAbility consults.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using static LansaLix.Ares.SharedSOs.AbilityUpgradeDraftData;

namespace LansaLix.Ares
{
    /// <summary>
    /// Stateless helper: every method reads and writes the databases held by the WorldState it is
    /// given, so the draft's progress (active flag, complete flag, stored choices, roll count,
    /// draft data id) lives in AbilityDraftDB between calls rather than here.
    /// </summary>
    public static class AbilityDraftHelper
    {
        /// <summary>
        /// MaxAbilityUpgradeCount caps both the number of upgrade choices a reroll offers and the
        /// number of upgrades any one ability may hold before the filters below drop it.
        /// </summary>
        public const int MaxAbilityCount = 5;
        public const int MaxAbilityUpgradeCount = 3;
        /// <summary>
        /// Sentinel cost meaning no charge applies, either because rerolling is off or because the
        /// roll is the free first one. Callers charge only when the cost is above zero, so -1 is
        /// never deducted, but it is still passed as-is into the draft-started change.
        /// </summary>
        public const int CostForNoReroll = -1;
        
        /// <summary>
        /// Copies a mutator's allowed action tags and blocked ability ids into AbilityDraftDB. It
        /// only adds and never clears, so lists from several mutators accumulate. An empty id or an
        /// id with no StageMutatorData does nothing. CanGainAbility reads both lists when filtering
        /// unlock candidates.
        /// </summary>
        public static void ApplyMutatorAllowedAndBlockedDraftOptions(string mutatorDataId, WorldState worldState, AssetLibrary assetLibrary)
        {
            AbilityDraftDB abilityDraftMutableDb = worldState.GetAbilityDraftDB();
            if (!string.IsNullOrEmpty(mutatorDataId) &&
                assetLibrary.TryGetData(mutatorDataId, out StageMutatorData stageMutatorData))
            {
                foreach (string allowedActionTagDataId in stageMutatorData.AllowedDraftAbilityActionTagDataIds)
                {
                    abilityDraftMutableDb.AddAllowedActionTagDataId(allowedActionTagDataId);
                }
                foreach (string blockedDataId in stageMutatorData.BlockedDraftAbilityDataIds)
                {
                    abilityDraftMutableDb.AddBlockedDataId(blockedDataId);
                }
            }
        }

        /// <summary>
        /// Entry point when only the interactable is known: reads its InteractableData for the base
        /// and max upgrade rarity and forwards to the full overload. If the interactable is not
        /// registered or its data does not load, nothing happens and no change is emitted.
        /// </summary>
        public static void AbilityUpgradeDraftStart(EntityHandle entityHandle, EntityHandle interactableHandle, string draftDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InteractableDB.IReadonly interactableDBRo = worldState.GetInteractableDBRo();
            if(interactableDBRo.GetHasEntity(interactableHandle))
            {
                string interactableDataId = interactableDBRo.GetInteractableDataGuid(interactableHandle);
                if(assetLibrary.TryGetData(interactableDataId, out InteractableData interactableData))
                {
                    AbilityUpgradeDraftStart(entityHandle, interactableHandle, draftDataId, interactableData.AbilityUpgradeDraftBaseRarity, interactableData.AbilityUpgradeDraftMaxRarity, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
        
        /// <summary>
        /// Opens an upgrade draft or re-sends one already in progress. With an active draft it
        /// rebuilds the choice list from the cache, so the same options come back without spending
        /// RNG or currency. A completed draft is refused. Otherwise TryStartAbilityUpgradeDraft
        /// must run first, because RerollAbilityUpgradeDraft reads the draft data id and rarity
        /// bounds back from AbilityDraftDB rather than from these parameters.
        /// </summary>
        public static void AbilityUpgradeDraftStart(
            EntityHandle draftingUnitHandle, EntityHandle interactableHandle, string draftDataId, RarityType baseRarity, RarityType maxRarity, WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, draftingUnitHandle.IsValid, "Expected draftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            
            AbilityDraftDB abilityDraftDb = worldState.GetAbilityDraftDB();
            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();

            // A missing draft asset returns silently, before any cache lookup, so an unknown id
            // never reopens a cached draft.
            if (!assetLibrary.TryGetData(draftDataId, out AbilityUpgradeDraftData abilityUpgradeDraftData))
            {
                return;
            }

            // check if there is an active draft in progress that we can load from cache
            if (abilityDraftDb.TryGetHasActiveDraft(draftingUnitHandle, interactableHandle, out bool hasActiveDraft) &&
                hasActiveDraft &&
                abilityDraftDb.TryGetChoices(draftingUnitHandle, interactableHandle, out IEnumerable<ActiveAbilityUpgradeDraftChoice.IReadonly> choices))
            {
                //selection is already made, put the active draft choices into the world state change
                List<AbilityUpgradeData> chosenUpgrades = new List<AbilityUpgradeData>();
                // Dictionary.Add below requires every cached choice to name a distinct upgrade.
                // The reroll keeps this by skipping upgrades already in its chosen list.
                Dictionary<AbilityUpgradeData, Handle<AbilityInUse>> chosenAbilities = new Dictionary<AbilityUpgradeData, Handle<AbilityInUse>>();
                foreach (ActiveAbilityUpgradeDraftChoice.IReadonly choice in choices)
                {
                    // Cached choices whose ability the unit no longer holds, or which already has
                    // MaxAbilityUpgradeCount upgrades, are dropped without a log, so the replayed
                    // draft can show fewer options than were first rolled.
                    if (DoesAbilityOrAscensionPassFilter(draftingUnitHandle, abilityDbRo, assetLibrary, choice.GetAbilityToUpgradeGuid(), out var abilityUpgradeDB))
                    {
                        string abilityUpgradeGuid = choice.GetAbilityUpgradeGuid();
                        if (assetLibrary.TryGetData(abilityUpgradeGuid, out AbilityUpgradeData abilityUpgradeData))
                        {
                            chosenUpgrades.Add(abilityUpgradeData);
                            chosenAbilities.Add(abilityUpgradeData, abilityUpgradeDB);
                        }
                        else
                        {
                            // One unloadable upgrade aborts the whole replay: no change is emitted
                            // and the draft stays active in the database.
                            Log.Error(LogGroups.Gameplay, $"Unable to load AbilityUpgradeData: {abilityUpgradeGuid} while loading existing choices for ability upgrade draft for player: {draftingUnitHandle} interactable: {interactableHandle}");
                            return;
                        }
                    }
                }

                //check to see if rerolling is even allowed for this draft
                bool allowReroll = IsAbilityUpgradeDraftRerollAllowed(draftingUnitHandle, interactableHandle, abilityDraftDb, worldGenerationDbRo, assetLibrary);
                
                //reroll cost calculation
                abilityDraftDb.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsSoFar);
                (CurrencyType currencyType, int rerollCost) = CalculateRerollCost(numRollsSoFar, abilityUpgradeDraftData);
                
                // The cost sent here is for the next reroll, computed from the stored roll count.
                // After one roll that count is 1, so CalculateRerollCost yields the plain base
                // cost.
                worldStateChanges.Add(new WorldStateChangeAbilityUpgradeDraftStarted(draftingUnitHandle, interactableHandle, chosenUpgrades, chosenAbilities, allowReroll, currencyType, rerollCost));
                return;
            }

            // A draft marked complete cannot be restarted for the same unit and interactable. Only
            // a warning is logged.
            if (abilityDraftDb.TryGetHasCompleteDraft(draftingUnitHandle, interactableHandle, out bool hasCompleteDraft) &&
                hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to start draft for interactable {interactableHandle} but the draft has already ended");
                return;
            }
            
            // we don't have an active draft in progress, roll the choices and reroll (to set costs, cache choices etc.)
            abilityDraftDb.TryStartAbilityUpgradeDraft(draftingUnitHandle, interactableHandle, abilityUpgradeDraftData, baseRarity, maxRarity);
            // On a first start the roll count is still zero, so CanRerollAbilityUpgradeDraft
            // passes and CalculateRerollCost returns no charge: the initial roll is free.
            AbilityDraftHelper.RerollAbilityUpgradeDraft(draftingUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Public form that discards the draft data: true only when a draft id is stored for this
        /// unit and interactable, its asset loads, and that asset has AllowReroll set.
        /// </summary>
        public static bool IsAbilityUpgradeDraftRerollAllowed(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            return IsAbilityUpgradeDraftRerollAllowedImpl(draftingUnitHandle, interactableHandle, abilityDraftDbRo, worldGenerationDbRo, assetLibrary, out _);
        }

        /// <summary>
        /// Gate used by RerollAbilityUpgradeDraft. A missing roll count, or a count of zero, always
        /// passes, so the first roll needs neither AllowReroll nor currency. From the second roll
        /// on, rerolling must be allowed and the unit must hold at least the cost for the current
        /// count.
        /// </summary>
        public static bool CanRerollAbilityUpgradeDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            if (!abilityDraftDbRo.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsSoFar) ||
                numRollsSoFar == 0)
            {
                return true;
            }

            if (!IsAbilityUpgradeDraftRerollAllowedImpl(draftingUnitHandle, interactableHandle, abilityDraftDbRo, worldGenerationDbRo, assetLibrary, out AbilityUpgradeDraftData abilityUpgradeDraftData))
            {
                return false;
            }
            
            (CurrencyType currencyType, int rerollCost) = CalculateRerollCost(numRollsSoFar, abilityUpgradeDraftData);
            // The comparison uses the cost for rolls made so far, which is exactly what the reroll
            // then charges. With base 50 and a stored count of 1 the unit needs 50 of the draft's
            // currency.
            return inventoryDbRo.GetCurrencyAmount(draftingUnitHandle, currencyType) >= rerollCost;
        }

        /// <summary>
        /// Shared by the check and the affordability test so the draft data is loaded once and
        /// handed back. The out value is null whenever this returns false for a missing id or
        /// asset.
        /// </summary>
        private static bool IsAbilityUpgradeDraftRerollAllowedImpl(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, out AbilityUpgradeDraftData abilityUpgradeDraftData)
        {
            abilityUpgradeDraftData = null;
            if(!abilityDraftDbRo.TryGetAbilityUpgradeDraftDataId(draftingUnitHandle, interactableHandle, out string dataId) ||
               !assetLibrary.TryGetData(dataId, out abilityUpgradeDraftData))
            {
                return false;
            }
            
            if(!abilityUpgradeDraftData.AllowReroll)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Produces a new set of up to MaxAbilityUpgradeCount upgrade choices for an active,
        /// incomplete draft. Order matters: validation, magic-find bonus and reseed use the roll
        /// count before this roll; choices are picked; the cost for that same count is charged;
        /// choices are stored and the count incremented; finally the next reroll's price is
        /// computed from the new count and sent in the change. Every early return logs a warning
        /// and leaves state untouched.
        /// </summary>
        public static void RerollAbilityUpgradeDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            RNG rng = worldState.GetRNG();
            AbilityDraftDB abilityDraftDb = worldState.GetAbilityDraftDB();
            InventoryDB.IReadonly inventoryDbRo = worldState.GetInventoryDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            if (!abilityDraftDb.TryGetHasActiveDraft(draftingUnitHandle, interactableHandle, out bool hasActiveDraft) ||
                !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to reroll draft for interactable {interactableHandle} but the draft was never started");
                return;
            }
            
            if (abilityDraftDb.TryGetHasCompleteDraft(draftingUnitHandle, interactableHandle, out bool hasCompleteDraft) &&
                hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to start draft for interactable {interactableHandle} but the draft has already ended");
                return;
            }
            
            if (!abilityDraftDb.TryGetAbilityUpgradeDraftDataId(draftingUnitHandle, interactableHandle,
                    out var draftDataId))
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Could not get draftDataId for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            if (!assetLibrary.TryGetData(draftDataId, out AbilityUpgradeDraftData abilityUpgradeDraftData))
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Could not get AbilityUpgradeDraftData for interactable {interactableHandle} with draftDataId: {draftDataId} when player {draftingUnitHandle} trying to reroll");
                return;
            }
            
            if (!abilityDraftDb.TryGetAbilityUpgradeDraftBaseRarity(draftingUnitHandle, interactableHandle,
                    out var baseRarity))
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Could not get baseRarity for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }
            
            if (!abilityDraftDb.TryGetAbilityUpgradeDraftMaxRarity(draftingUnitHandle, interactableHandle,
                    out var maxRarity))
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Could not get maxRarity for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }


            // This affordability check runs against the pre-increment roll count, matching the
            // amount deducted further down.
            if (!CanRerollAbilityUpgradeDraft(draftingUnitHandle, interactableHandle, abilityDraftDb, worldGenerationDbRo, inventoryDbRo, assetLibrary))
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to reroll item draft for interactable {interactableHandle} but reroll is not allowed");
                return;
            }

            //calculate MF boost from reroll
            abilityDraftDb.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsSoFar);
            int additionalMagicFind = 0;
            // The bonus applies only when the draft data names a magic-find status effect and the
            // unit currently carries it. It grows linearly with rolls already made: two prior
            // rolls at 3 stacks per roll adds 6 magic find, while the first roll adds 0.
            if(abilityUpgradeDraftData.TryGetMagicFindIncreaseOnReroll(out int magicFindStacksPerRoll, out StatusEffectData magicFindStatusEffect, assetLibrary) &&
               statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, magicFindStatusEffect.Guid, out Handle<StatusEffect> magicFindStatusEffectHandle))
            {
                additionalMagicFind += numRollsSoFar * magicFindStacksPerRoll;
            }
            
            // Reseeding with the roll count before any random draw keeps the picks for a given
            // roll tied to how many rolls this draft has had, not to how much RNG other systems
            // have consumed.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, numRollsSoFar, draftingUnitHandle, interactableHandle, worldState, assetLibrary);

            // Working list of abilities still eligible to receive an offered upgrade. It comes
            // from a pool and is released at the end of the using block.
            using (GenericPools.GetList(out List<Handle<AbilityInUse>> chosenAbilities))
            {
                // Starts from every ability the unit holds; the filter then drops any that already
                // have MaxAbilityUpgradeCount upgrades.
                chosenAbilities.AddRange(abilityDbRo.GetAllAbilitiesInUse(draftingUnitHandle));
                AbilityUpgradeDraftStart_FilterOutAbilitiesWithNoValidUpgrades(draftingUnitHandle, abilityDbRo, statusEffectDbRo, unitCombatDbRo, assetLibrary, chosenAbilities);

                List<AbilityUpgradeData> chosenUpgrades = new List<AbilityUpgradeData>();
                // Maps each offered upgrade to the held ability it would apply to; this map is
                // what the draft-started change carries.
                Dictionary<AbilityUpgradeData, Handle<AbilityInUse>> chosenAbilities_UpgradeToBaseAbilities = new Dictionary<AbilityUpgradeData, Handle<AbilityInUse>>();
                // Same pairing keyed to the ability's data guid instead of its handle, which is
                // the form AbilityDraftDB stores and later matches in the cached replay.
                Dictionary<AbilityUpgradeData, string> chosenAbilities_UpgradeToBaseAbilityGuid = new Dictionary<AbilityUpgradeData, string>();
                
                // When the unit holds the flatten status effect, the flag is passed as
                // ignoreRarityCheck, so the rolled rarity is bypassed and upgrades of every rarity
                // share one pool.
                bool hasRarityGuaranteeFromStatus = statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, globalGameData.GetKnownStatusEffectsData().FlattenDraftAndItemSpawnRarityStatusEffectDataId, out Handle<StatusEffect> _, false);
                // Each iteration rolls its own rarity, so one draft can mix rarities. An iteration
                // that finds nothing adds no choice, so the draft can hold fewer than three.
                for (int choiceIndex = 0; choiceIndex < AbilityDraftHelper.MaxAbilityUpgradeCount; choiceIndex++) //choose main upgrades
                {
                    // The rolled rarity lies within the base and max bounds stored when the draft
                    // started, shifted by the unit's magic find plus the reroll bonus.
                    RarityType rarity = PickRarityForDraft(draftingUnitHandle, worldState, baseRarity, maxRarity, globalGameData.GetAbilityDraftUpgradeChanceData(), additionalMagicFind, globalGameData, rng);
                    // The chosen list is passed so upgrades already picked this roll are skipped,
                    // and the helper also avoids the previous roll's choices where it can.
                    if (AbilityUpgradeDraftStart_TryChooseMainUpgrades(
                         draftingUnitHandle, interactableHandle, baseRarity, rarity, hasRarityGuaranteeFromStatus, abilityDbRo, unitCombatDbRo, statusEffectDbRo, abilityDraftDb,
                         rng,
                         assetLibrary,
                         chosenAbilities,
                         chosenUpgrades,
                         false,
                         out AbilityUpgradeToAbilityInUse chosenMainAbility)
                       )
                    {
                        chosenUpgrades.Add(chosenMainAbility.AbilityUpgradeData);
                        chosenAbilities_UpgradeToBaseAbilities.Add(chosenMainAbility.AbilityUpgradeData, chosenMainAbility.AbilityHandle);
                        chosenAbilities_UpgradeToBaseAbilityGuid.Add(chosenMainAbility.AbilityUpgradeData, chosenMainAbility.AbilityToUpgradeGuid);
                        // Removing the ability after a pick means each offered upgrade targets a
                        // different held ability. A unit with two eligible abilities gets at most
                        // two choices.
                        chosenAbilities.Remove(chosenMainAbility.AbilityHandle);
                    }
                }
                
                (CurrencyType newCurrencyType, int newRerollCost) = CalculateRerollCost(numRollsSoFar, abilityUpgradeDraftData);
                // A zero or sentinel cost is never deducted. With base 50 and increments [10, 20],
                // a call with 3 prior rolls charges 50 + 10 + 20 = 80.
                if (newRerollCost > 0)
                {
                    InventoryDBHelper.ModifyInventoryCurrency(draftingUnitHandle, newCurrencyType, -newRerollCost, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                
                // Overwrites the stored choices for this unit and interactable; the cached-replay
                // path and AbilityUpgradeDraftEnd both read these back.
                abilityDraftDb.TrySetDraftChoices(draftingUnitHandle, interactableHandle, chosenUpgrades, chosenAbilities_UpgradeToBaseAbilityGuid);
                // Must follow the charge and precede the next cost read, so the price sent to the
                // client is for the following reroll, not the one just paid.
                abilityDraftDb.TryIncrementNumRolls(draftingUnitHandle, interactableHandle);
                
                bool allowReroll = IsAbilityUpgradeDraftRerollAllowed(draftingUnitHandle, interactableHandle, abilityDraftDb, worldGenerationDbRo, assetLibrary);
                abilityDraftDb.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsForState);
                (CurrencyType newCurrencyTypeForState, int newRerollCostForState) = CalculateRerollCost(numRollsForState, abilityUpgradeDraftData);
                
                // The change carries the fresh choices, whether another reroll is allowed, and the
                // post-increment price, which is the sentinel when rerolling is off or the draft
                // has no increments.
                worldStateChanges.Add(new WorldStateChangeAbilityUpgradeDraftStarted(draftingUnitHandle, interactableHandle, chosenUpgrades, chosenAbilities_UpgradeToBaseAbilities, allowReroll, newCurrencyTypeForState, newRerollCostForState));
                return;
            }
        }

        /// <summary>
        /// Upgrade-draft pricing. Empty increments or AllowReroll off return the enum's zero
        /// currency with the sentinel. Zero rolls returns the draft's currency with the sentinel.
        /// Otherwise it starts from the base cost and adds one increment per roll beyond the first,
        /// reusing the last increment once the list runs out.
        /// </summary>
        private static (CurrencyType, int) CalculateRerollCost(int numRolls, AbilityUpgradeDraftData abilityUpgradeDraftData)
        {
            if (abilityUpgradeDraftData.CostIncrementsPerReroll.Count == 0)
            {
                return new(0, CostForNoReroll);
            }

            if (!abilityUpgradeDraftData.AllowReroll)
            {
                return new(0, CostForNoReroll);
            }
            
            // Here zero rolls means the free first roll, so the sentinel (not zero) comes back;
            // every caller treats both as no charge.
            if (numRolls == 0)
            {
                return new(abilityUpgradeDraftData.BaseRerollCost.CurrencyType, CostForNoReroll);
            }

            // The cost is truncated to int before increments are added, so any fractional base
            // cost is lost.
            int currentCost = (int)abilityUpgradeDraftData.BaseRerollCost.CurrencyCost;
            int lastCostIncrement = abilityUpgradeDraftData.CostIncrementsPerReroll[abilityUpgradeDraftData.CostIncrementsPerReroll.Count - 1];
            // numRolls 1 runs no iterations and returns the base cost. With increments [10, 20]
            // and numRolls 5 the indices are 0, 1, 2, 3, giving 10, 20, 20, 20: base plus 70.
            for (int rollIndex = 1; rollIndex < numRolls; rollIndex++)
            {
                int costIncrementIndex = rollIndex - 1;
                int costIncrement = costIncrementIndex < abilityUpgradeDraftData.CostIncrementsPerReroll.Count ? abilityUpgradeDraftData.CostIncrementsPerReroll[costIncrementIndex] : lastCostIncrement;
                currentCost += costIncrement;
            }

            return new (abilityUpgradeDraftData.BaseRerollCost.CurrencyType, currentCost);
        }
        
        /// <summary>
        /// Rolls one rarity from a ticket list. Entries are copied into a pooled working list so
        /// the magic-find adjustment never touches the shared RarityTicketListData. Rarities
        /// outside baseRarity..maxRarity weigh zero in both the total and the pick, so with bounds
        /// Rare..Epic a Common entry can never be drawn.
        /// </summary>
        public static RarityType PickRarityForDraft(EntityHandle entityHandle, WorldState worldState, RarityType baseRarity, RarityType maxRarity, RarityTicketListData rarityTicketListData, int additionalMagicFind, GlobalGameData globalGameData, RNG rng)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            
            using (GenericPools.GetList(out List<RarityTicketData> workingList))
            {
                foreach (var rarityEntry in rarityTicketListData.Entries)
                {
                    workingList.Add(new RarityTicketData(rarityEntry.RarityType, rarityEntry.Tickets));
                }

                ApplyMagicFindToUpgradeDraftTickets(entityHandle, globalGameData, worldGenerationDbRo, unitCombatDbRo, workingList, additionalMagicFind);
                
                int maxTickets = TicketedItemHelper.DetermineMaxTickets(workingList, i => (i.RarityType >= baseRarity && i.RarityType <= maxRarity) ? i.Tickets : 0);
                // The draw is taken from rng between zero and the filtered ticket total. Common is
                // the fallback result passed to PickTicketedItem.
                return TicketedItemHelper.PickTicketedItem(rng.Next(0, maxTickets), workingList, i => (i.RarityType >= baseRarity && i.RarityType <= maxRarity) ? i.Tickets : 0, i => i.RarityType, RarityType.Common);
            }
        }

        /// <summary>
        /// Magic find is the unit's functional stat for the given id plus the caller's extra
        /// amount, applied in place to the working ticket list.
        /// </summary>
        private static void ApplyMagicFindToUpgradeDraftTickets(EntityHandle entityHandle, GlobalGameData globalGameData, WorldGenerationDB.IReadonly worldGenerationDbRo, UnitCombatDB.IReadonly unitCombatDbRo, List<RarityTicketData> rarityUpgradeTickets, int additionalMagicFind)
        {
            LootFilterHelper.ApplyMagicFind(unitCombatDbRo.GetFunctionalStat(entityHandle, "o4YdspXs") + additionalMagicFind, rarityUpgradeTickets);
        }

        /// <summary>
        /// Removes, in place, held abilities that can take no more upgrades. With a rarity filter
        /// it also drops abilities whose data offers no main upgrade of that rarity. The loop runs
        /// backwards so RemoveAt does not shift entries that are still to be checked.
        /// </summary>
        public static void AbilityUpgradeDraftStart_FilterOutAbilitiesWithNoValidUpgrades(
            EntityHandle unitHandle, 
            AbilityDB.IReadonly abilityDbRo, 
            StatusEffectDB.IReadonly statusEffectDbRo, 
            UnitCombatDB.IReadonly unitCombatDbRo, 
            AssetLibrary assetLibrary, 
            List<Handle<AbilityInUse>> chosenAbilities, 
            RarityType rarityFilter = RarityType.None)
        {
            for (int i = chosenAbilities.Count - 1; i >= 0; i--)
            {
                if (!DoesAbilityPassFilter(unitHandle, abilityDbRo, chosenAbilities[i], assetLibrary, rarityFilter))
                {
                    chosenAbilities.RemoveAt(i);
                }
            }
        }
        
        /// <summary>
        /// An ability passes when the unit still holds it and has fewer than MaxAbilityUpgradeCount
        /// upgrades. The rarity test needs only one matching main upgrade, not one the unit can
        /// actually take, and is skipped entirely if the ability data fails to load.
        /// </summary>
        private static bool DoesAbilityPassFilter(
            EntityHandle unitHandle, 
            AbilityDB.IReadonly abilityDbRo, 
            Handle<AbilityInUse> chosenAbility,
            AssetLibrary assetLibrary, 
            RarityType rarityFilter = RarityType.None)
        {
            if (!abilityDbRo.HasAbilityInUse(unitHandle, chosenAbility))
            {
                return false;
            }
            
            int existingUpgradeCount = abilityDbRo.GetNumUpgrades(unitHandle, chosenAbility);
            if (rarityFilter != RarityType.None)
            {
                bool hasUpgradeMatchingRarityFound = false;
                string abilityInUseDataId = abilityDbRo.GetAbilityInUseDataId(unitHandle, chosenAbility);
                if (assetLibrary.TryGetData(abilityInUseDataId, out AbilityData abilityInUseData))
                {
                    foreach (var mainUpgrade in abilityInUseData.MainUpgrades)
                    {
                        if (mainUpgrade.Rarity == rarityFilter)
                        {
                            hasUpgradeMatchingRarityFound = true;
                           break; 
                        }
                    }

                    if (!hasUpgradeMatchingRarityFound)
                    {
                        return false;
                    }
                }
            }
            
            // With three upgrades already applied, 3 < 3 is false and the ability is filtered out.
            return existingUpgradeCount < AbilityDraftHelper.MaxAbilityUpgradeCount;
        }
        
        /// <summary>
        /// Used when replaying cached choices, which store an ability data guid rather than a
        /// handle. It loads that data, asks AbilityDBHelper for the matching held ability handle,
        /// and applies the same upgrade-count cap. The out handle stays Invalid unless both lookups
        /// succeed.
        /// </summary>
        private static bool DoesAbilityOrAscensionPassFilter(
            EntityHandle unitHandle, 
            AbilityDB.IReadonly abilityDbRo, 
            AssetLibrary assetLibrary, 
            string chosenAbilityGuid,
            out Handle<AbilityInUse> chosenAbilityHandle)
        {
            chosenAbilityHandle = Handle<AbilityInUse>.Invalid;
            if (assetLibrary.TryGetData(chosenAbilityGuid, out AbilityData chosenAbilityData) &&
                AbilityDBHelper.TryGetAbilityInUseHandleFromAbilityOrAscensions(unitHandle, chosenAbilityData, abilityDbRo, out chosenAbilityHandle, false))
            {
                int existingUpgradeCount = abilityDbRo.GetNumUpgrades(unitHandle, chosenAbilityHandle);
                return existingUpgradeCount < AbilityDraftHelper.MaxAbilityUpgradeCount;
            }
            
            return false;
        }
        
        /// <summary>
        /// Picks one upgrade at random from the main upgrades of the given held abilities. The
        /// first pass keeps only preferredRarity, or every rarity when ignoreRarityCheck is set,
        /// and skips upgrades offered in this draft's stored choices. If that yields nothing and
        /// rarity matters, a second pass uses baseRarity and allows previous choices, so a reroll
        /// can repeat an option rather than come up empty.
        /// </summary>
        private static bool AbilityUpgradeDraftStart_TryChooseMainUpgrades(
            EntityHandle draftingUnitHandle, EntityHandle interactableHandle, RarityType baseRarity, RarityType preferredRarity, bool ignoreRarityCheck, 
            AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, StatusEffectDB.IReadonly statusEffectDbRo, AbilityDraftDB.IReadonly abilityDraftDbRo,
            RNG rng,
            AssetLibrary assetLibrary,
            IEnumerable<Handle<AbilityInUse>> chosenAbilities, 
            List<AbilityUpgradeData> chosenUpgrades, 
            bool isSingleRandomUpgrade,
            out AbilityUpgradeToAbilityInUse result)
        {
            IEnumerable<ActiveAbilityUpgradeDraftChoice.IReadonly> previousDraftChoices;
            List<AbilityUpgradeToAbilityInUse> possibleMainAbilityUpgrades;
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            StatTagData statTagData = globalGameData.GetStatTagData();
            // Local function that appends candidates to possibleMainAbilityUpgrades. It captures
            // that list and previousDraftChoices, so both must be assigned before it is called.
            void GetPossibleMainAbilityUpgrades(RarityType currentRarity, bool allowPreviousDraftChoices, bool iterateOverAllUpgrades)
            {
                foreach (var abilityHandle in chosenAbilities)
                {
                    string abilityInUseDataId = abilityDbRo.GetAbilityInUseDataId(draftingUnitHandle, abilityHandle);
                    if (assetLibrary.TryGetData(abilityInUseDataId, out AbilityData abilityInUseData))
                    {
                        foreach (var mainUpgrade in abilityInUseData.MainUpgrades)
                        {
                            // Skips upgrades already picked in this roll, which keeps the caller's
                            // dictionary keys unique.
                            if (chosenUpgrades.Contains(mainUpgrade))
                            {
                                continue;
                            }
                            
                            // iterateOverAllUpgrades disables the rarity match, so with the
                            // flatten status every rarity is eligible.
                            if (!iterateOverAllUpgrades && mainUpgrade.Rarity != currentRarity)
                            {
                                continue;
                            }
                            
                            // check if the upgrade has the correct status effect requirement to unlock
                            if (mainUpgrade.StatusEffectRequiredToUnlock != null && 
                                !statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, mainUpgrade.StatusEffectRequiredToUnlock.Guid, out var _))
                            {
                                continue;
                            }

                            // A non-duplicable upgrade is skipped while the unit already carries
                            // its status effect. An upgrade with no status effect always passes
                            // this check.
                            if (!mainUpgrade.AllowDuplicates)
                            {
                                StatusEffectData statusEffectToApply = mainUpgrade.StatusEffect;
                                if (statusEffectToApply != null && statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, statusEffectToApply.Guid, out var _))
                                {
                                    continue;
                                }
                            }

                            // previousDraftChoices holds the choices shown before this roll, since
                            // the reroll stores new choices only after picking. Skipping them
                            // makes a reroll show different upgrades where possible.
                            if (!allowPreviousDraftChoices)
                            {
                                bool hasSelectedPreviousChoiceInSwapDraft = false;
                                foreach(var choice in previousDraftChoices)
                                {
                                    if (choice.GetAbilityUpgradeGuid() == mainUpgrade.Guid)
                                    {
                                        hasSelectedPreviousChoiceInSwapDraft = true;
                                        break;
                                    }
                                }
                                
                                if (hasSelectedPreviousChoiceInSwapDraft)
                                {
                                    continue;
                                }
                            }
                            
                            // Re-checks the cap per ability so candidates never target an ability
                            // that can take no more upgrades.
                            int existingUpgradeCount = abilityDbRo.GetNumUpgrades(draftingUnitHandle, abilityHandle);
                            if (existingUpgradeCount < AbilityDraftHelper.MaxAbilityUpgradeCount)
                            {
                                // Weight by repetition: each candidate goes in 1 + bonus times, so
                                // with a bonus of 2 it holds three entries and is three times as
                                // likely as a plain one. Single random upgrades and drafts have
                                // separate enable flags.
                                int ticketsForUpgrade = 1;
                                if ((!isSingleRandomUpgrade && statTagData.EnableAbilityUpgradeDraftFindBonusForTags) ||
                                    (isSingleRandomUpgrade && statTagData.EnableAbilityUpgradeSingleRandomDraftFindBonusForTags))
                                {
                                    Fix highestDraftMultiplier = Fix.Zero;
                                    if (mainUpgrade.StatusEffect != null)
                                    {
                                        foreach (var actionTag in mainUpgrade.StatusEffect.GetActionTags())
                                        {
                                            highestDraftMultiplier = FixedPointy.FixMath.Max(highestDraftMultiplier, StatHelper.GetDraftMultiplierForPlayer(draftingUnitHandle, actionTag, unitCombatDbRo, globalGameData));
                                        }
                                    }

                                    ticketsForUpgrade += StatHelper.GetBonusTicketCountForDraftMultiplier(highestDraftMultiplier, globalGameData);
                                }
                                
                                // The highest multiplier over the upgrade's status-effect action
                                // tags sets the bonus; an upgrade with no status effect keeps the
                                // Fix.Zero multiplier.
                                for (int i = 0; i < ticketsForUpgrade; ++i)
                                {
                                    possibleMainAbilityUpgrades.Add(new AbilityUpgradeToAbilityInUse(mainUpgrade, abilityInUseData, abilityHandle));
                                }
                            }
                        }
                    }
                }
            }

            // The candidate list is pooled and only lives in this block; the result object is
            // selected before the list is released.
            using (GenericPools.GetList(out possibleMainAbilityUpgrades))
            {
                // No stored choices is treated as an empty sequence, so the first-pass filter
                // excludes nothing.
                previousDraftChoices = abilityDraftDbRo.TryGetChoices(draftingUnitHandle, interactableHandle, out IEnumerable<ActiveAbilityUpgradeDraftChoice.IReadonly> choices) ? choices : Array.Empty<ActiveAbilityUpgradeDraftChoice.IReadonly>();
                GetPossibleMainAbilityUpgrades(preferredRarity, false, ignoreRarityCheck);
                
                // With ignoreRarityCheck the first pass already saw every rarity, so a fallback
                // could find nothing new and is skipped.
                if (!ignoreRarityCheck && possibleMainAbilityUpgrades.Count == 0)
                {
                    GetPossibleMainAbilityUpgrades(baseRarity, true, false);
                }
                
                if (possibleMainAbilityUpgrades.Count > 0)
                {
                    // The draw is uniform over entries, so duplicated entries carry their ticket
                    // weight.
                    result = possibleMainAbilityUpgrades.RandomElement(rng, out int _);
                    return true;
                }

                result = null;
                return false;
            }
        }
        
        /// <summary>
        /// Ends an active, incomplete upgrade draft with the picked upgrade guid. The out choice is
        /// null on the early refusals. If the guid is not among the stored choices, a new empty
        /// choice object is returned, the draft is still ended, and the result is false, so the
        /// pick is lost rather than retried.
        /// </summary>
        public static bool AbilityUpgradeDraftEnd(EntityHandle playerEntHandle, EntityHandle interactableHandle, string abilityUpgradeGuid, out ActiveAbilityUpgradeDraftChoice draftChoiceOut, WorldState worldState)
        {
            Log.Assert(LogGroups.Gameplay, playerEntHandle.IsValid, $"Expected entityHandle to be valid");

            AbilityDraftDB abilityDraftDb = worldState.GetAbilityDraftDB();

            draftChoiceOut = null;
            
            if(!abilityDraftDb.TryGetHasActiveDraft(playerEntHandle, interactableHandle, out var hasActiveDraft) ||
               !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"[AbilityUpgradeDraftEnd] Player making draft choice but there is no active draft. [DDI] player: {playerEntHandle} choice: {abilityUpgradeGuid} ");
                return false;
            }
            
            if (abilityDraftDb.TryGetHasCompleteDraft(playerEntHandle, interactableHandle, out bool hasCompleteDraft) &&
                hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {playerEntHandle} making draft choice {abilityUpgradeGuid} but the draft has already ended");
                return false;
            }

            // A fresh object is passed for TryGetChoice to fill from the stored choice.
            draftChoiceOut = new ActiveAbilityUpgradeDraftChoice();
            bool foundChoice = abilityDraftDb.TryGetChoice(playerEntHandle, interactableHandle, abilityUpgradeGuid, draftChoiceOut);
            if(!foundChoice)
            {
                Log.Warning(LogGroups.Gameplay, $"Draft choice {abilityUpgradeGuid} not found for player {playerEntHandle}.  Ending draft without making any choice.");
            }

            // Runs whether or not the choice was found, so once the draft is open any pick closes
            // it.
            abilityDraftDb.TryEndDraft(playerEntHandle, interactableHandle);
            
            return foundChoice;
        }
        
        /// <summary>
        /// Unlike the upgrade variant, this one leaves the draft open when the choice is unknown or
        /// the location is not allowed, so the player can pick again. It returns true only after
        /// the choice is found, the slot is permitted and the draft is ended.
        /// </summary>
        public static bool AbilityUnlockDraftEnd(EntityHandle playerEntHandle, EntityHandle interactableHandle, string abilityDataId, int abilityLocationIndex, out ActiveAbilityUnlockDraftChoice draftChoiceOut, WorldState worldState)
        {
            Log.Assert(LogGroups.Gameplay, playerEntHandle.IsValid, $"Expected entityHandle to be valid");

            AbilityDraftDB abilityDraftDb = worldState.GetAbilityDraftDB();

            draftChoiceOut = null;
            
            if(!abilityDraftDb.TryGetHasActiveDraft(playerEntHandle, interactableHandle, out var hasActiveDraft) ||
               !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"[AbilityUnlockDraftEnd] Player making draft choice but there is no active draft. [DDI] player: {playerEntHandle} choice: {abilityDataId} ");
                return false;
            }
            
            if (abilityDraftDb.TryGetHasCompleteDraft(playerEntHandle, interactableHandle, out bool hasCompleteDraft) &&
                hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {playerEntHandle} making draft choice {abilityDataId} but the draft has already ended");
                return false;
            }

            draftChoiceOut = new ActiveAbilityUnlockDraftChoice();
            // The choice is matched by ability data id among the stored unlock choices.
            bool foundChoice = abilityDraftDb.TryGetChoice(playerEntHandle, interactableHandle, abilityDataId, draftChoiceOut);
            if(!foundChoice)
            {
                Log.Warning(LogGroups.Gameplay, $"Draft choice {abilityDataId} not found for player {playerEntHandle}.  Ending draft without making any choice.");
                return false;
            }

            // Each stored choice keeps the slot list of the AbilityDraftChoice it was rolled for,
            // so the permitted locations can differ between options of one draft.
            IEnumerable<int> allowedAbilityLocationIndices = draftChoiceOut.GetAllowedAbilityLocationIndices();
            if(!allowedAbilityLocationIndices.Contains(abilityLocationIndex))
            {
                Log.Warning(LogGroups.Gameplay, $"Draft choice not allowed at location {abilityLocationIndex} for player {playerEntHandle}.");
                return false;
            }
            
            // Closing the draft happens only after both checks pass; validation failures above
            // leave it active.
            abilityDraftDb.TryEndDraft(playerEntHandle, interactableHandle);
            
            return foundChoice;
        }

        /// <summary>
        /// Same replay-or-roll order as the upgrade start: a cached active draft is re-sent with
        /// its stored abilities and the next reroll price, a completed draft is refused, and
        /// otherwise TryStartDraft records the draft data before RerollAbilityUnlockDraft, which
        /// reads it back from AbilityDraftDB.
        /// </summary>
        public static void AbilityUnlockDraftStart(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, string draftDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDraftDB abilityDraftDb = worldState.GetAbilityDraftDB();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();

            if (!assetLibrary.TryGetData(draftDataId, out AbilityDraftData abilityDraftData))
            {
                return;
            }

            // check if there is an active draft in progress that we can load from cache
            if (abilityDraftDb.TryGetHasActiveDraft(draftingUnitHandle, interactableHandle, out bool hasActiveDraft) &&
                hasActiveDraft &&
                abilityDraftDb.TryGetChoices(draftingUnitHandle, interactableHandle,
                    out IEnumerable<ActiveAbilityUnlockDraftChoice.IReadonly> choices))
            {
                // Cached unlock choices are replayed in stored order; any one unloadable ability
                // aborts the replay with no change emitted.
                List<AbilityData> chosenAbilityData = new List<AbilityData>();
                foreach (ActiveAbilityUnlockDraftChoice.IReadonly choice in choices)
                {
                    string choiceAbilityDataGuid = choice.GetAbilityDataId();
                    if(assetLibrary.TryGetData(choiceAbilityDataGuid, out AbilityData abilityData))
                    {
                        chosenAbilityData.Add(abilityData);
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Unable to load AbilityData: {choiceAbilityDataGuid} while loading existing choices for ability draft for player: {draftingUnitHandle} interactable: {interactableHandle}");
                        return;
                    }
                }
                
                bool allowReroll = IsAbilityUnlockDraftRerollAllowed(draftingUnitHandle, interactableHandle, abilityDraftDb, worldGenerationDbRo, assetLibrary);
                
                abilityDraftDb.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsSoFar);
                (CurrencyType currencyType, int rerollCost) = CalculateRerollCost(numRollsSoFar, abilityDraftData);
                
                worldStateChanges.Add(new WorldStateChangeAbilityUnlockForRunDraftStarted(draftingUnitHandle, interactableHandle, chosenAbilityData, allowReroll, currencyType, rerollCost));
                return;
            }

            if (abilityDraftDb.TryGetHasCompleteDraft(draftingUnitHandle, interactableHandle, out bool hasCompleteDraft) &&
                hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to start draft for interactable {interactableHandle} but the draft has already ended");
                return;
            }
            
            // Stores the draft data id and marks the draft active; the reroll refuses to run
            // without these.
            abilityDraftDb.TryStartDraft(draftingUnitHandle, interactableHandle, abilityDraftData);
            
            RerollAbilityUnlockDraft(draftingUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }
        
        /// <summary>
        /// Counts distinct slot locations named by any of the draft's choices that the unit has not
        /// yet filled. Choices with slots {0, 1} and {1, 2} give {0, 1, 2}; an ability at slot 1
        /// leaves 2 open.
        /// </summary>
        public static int GetAbilityUnlockDraftAvailableSlotCount(EntityHandle draftingUnitHandle, AbilityDraftData abilityDraft, AbilityDB.IReadonly abilityDbRo)
        {
            using (GenericPools.GetList(out List<int> openSlots))
            {
                // gather a list of all possible open slots for ability locations for this draft.
                foreach (var choice in abilityDraft.Choices)
                {
                    foreach (int slotLocation in choice.SlotChoices)
                    {
                        // Contains keeps the list distinct, so a slot shared by several choices is
                        // counted once.
                        if (!openSlots.Contains(slotLocation))
                        {
                            openSlots.Add(slotLocation);
                        }
                    }
                }

                // remove slot locations from our list of open slots if they already have an ability in that location.
                for (int i = openSlots.Count - 1; i >= 0; --i)
                {
                    if (abilityDbRo.GetAbilityInUseAtLocationIndex(draftingUnitHandle, openSlots[i]).IsValid)
                    {
                        openSlots.RemoveAt(i);
                    }
                }

                // Depends only on the draft asset and current abilities, not on any active draft.
                return openSlots.Count;
            }
        }
        
        /// <summary>
        /// Unlock-draft counterpart of the upgrade check: true only when an unlock draft id is
        /// stored, its AbilityDraftData loads and AllowReroll is set.
        /// </summary>
        public static bool IsAbilityUnlockDraftRerollAllowed(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            return IsAbilityUnlockDraftRerollAllowedImpl(draftingUnitHandle, interactableHandle, abilityDraftDbRo, worldGenerationDbRo, assetLibrary, out _);
        }

        /// <summary>
        /// Same gating as the upgrade version: no stored count or a count of zero passes, so the
        /// first roll is free; later rolls need AllowReroll and enough currency for the current
        /// count's cost.
        /// </summary>
        public static bool CanRerollAbilityUnlockDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            if (!abilityDraftDbRo.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsSoFar) ||
                numRollsSoFar == 0)
            {
                return true;
            }

            if (!IsAbilityUnlockDraftRerollAllowedImpl(draftingUnitHandle, interactableHandle, abilityDraftDbRo, worldGenerationDbRo, assetLibrary, out AbilityDraftData abilityDraftData))
            {
                return false;
            }
            
            (CurrencyType currencyType, int rerollCost) = CalculateRerollCost(numRollsSoFar, abilityDraftData);
            // The amount tested matches what RerollAbilityUnlockDraft then charges for the same
            // pre-increment count.
            return inventoryDbRo.GetCurrencyAmount(draftingUnitHandle, currencyType) >= rerollCost;
        }

        /// <summary>
        /// The out draft data is null whenever a missing id or asset makes this return false.
        /// </summary>
        private static bool IsAbilityUnlockDraftRerollAllowedImpl(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, out AbilityDraftData abilityDraftData)
        {
            abilityDraftData = null;
            if(!abilityDraftDbRo.TryGetAbilityDraftDataId(draftingUnitHandle, interactableHandle, out string dataId) ||
               !assetLibrary.TryGetData(dataId, out abilityDraftData))
            {
                return false;
            }
            
            if(!abilityDraftData.AllowReroll)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Unlock-draft pricing differs from the upgrade version in two returns: the sentinel cases
        /// keep the draft's currency instead of the zero value, and zero rolls return a cost of 0
        /// rather than the sentinel. Neither is charged because the caller deducts only positive
        /// costs.
        /// </summary>
        private static (CurrencyType, int) CalculateRerollCost(int numRolls, AbilityDraftData abilityDraftData)
        {
            if (abilityDraftData.CostIncrementsPerReroll.Count == 0)
            {
                return new(abilityDraftData.BaseRerollCost.CurrencyType, CostForNoReroll);
            }

            if (!abilityDraftData.AllowReroll)
            {
                return new(abilityDraftData.BaseRerollCost.CurrencyType, CostForNoReroll);
            }
            
            // Zero rolls is the free first roll; 0 is returned here, while the upgrade pricing
            // returns the sentinel for the same case.
            if (numRolls == 0)
            {
                return new(abilityDraftData.BaseRerollCost.CurrencyType, 0);
            }

            // Same accumulation as the upgrade pricing: base 40 with increments [5] and numRolls 4
            // gives 40 + 5 + 5 + 5 = 55, repeating the last increment.
            int currentCost = (int)abilityDraftData.BaseRerollCost.CurrencyCost;
            int lastCostIncrement = abilityDraftData.CostIncrementsPerReroll[abilityDraftData.CostIncrementsPerReroll.Count - 1];
            for (int rollIndex = 1; rollIndex < numRolls; rollIndex++)
            {
                int costIncrementIndex = rollIndex - 1;
                int costIncrement = costIncrementIndex < abilityDraftData.CostIncrementsPerReroll.Count ? abilityDraftData.CostIncrementsPerReroll[costIncrementIndex] : lastCostIncrement;
                currentCost += costIncrement;
            }

            return new (abilityDraftData.BaseRerollCost.CurrencyType, currentCost);
        }

        /// <summary>
        /// Builds one unlock choice per AbilityDraftChoice in the draft asset. Abilities the unit's
        /// tag stats guarantee fill the earliest slots first; remaining slots draw from candidates
        /// built by GenerateAbilityUnlockDraftChoices. Then the current count's cost is charged,
        /// choices stored, the count incremented and the next price sent. A missing character
        /// class, inactive or completed draft, missing data, or a failed reroll check returns with
        /// a warning and no change.
        /// </summary>
        public static void RerollAbilityUnlockDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            RNG rng = worldState.GetRNG();
            AbilityDraftDB abilityDraftDb = worldState.GetAbilityDraftDB();
            CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            InventoryDB.IReadonly inventoryDbRo = worldState.GetInventoryDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            // The class is needed before anything else because the choice filters compare each
            // ability's class to the unit's.
            if (!characterClassDbRo.TryGetCharacterClassDataId(draftingUnitHandle, out string characterClassDataId) ||
                !assetLibrary.TryGetData(characterClassDataId, out CharacterClassData characterClassData))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get CharacterClassData when player {draftingUnitHandle} trying to reroll");
                return;
            }
            
            if (!abilityDraftDb.TryGetHasActiveDraft(draftingUnitHandle, interactableHandle, out bool hasActiveDraft) ||
                !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to reroll draft for interactable {interactableHandle} but the draft was never started");
                return;
            }
            
            if (abilityDraftDb.TryGetHasCompleteDraft(draftingUnitHandle, interactableHandle, out bool hasCompleteDraft) &&
                hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to start draft for interactable {interactableHandle} but the draft has already ended");
                return;
            }
            
            if (!abilityDraftDb.TryGetAbilityDraftDataId(draftingUnitHandle, interactableHandle,
                    out var draftDataId))
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Could not get draftDataId for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            if (!assetLibrary.TryGetData(draftDataId, out AbilityDraftData abilityDraft))
            {
                Log.Warning(LogGroups.Gameplay,
                    $"Could not get AbilityDraftData for interactable {interactableHandle} with draftDataId: {draftDataId} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            if (!CanRerollAbilityUnlockDraft(draftingUnitHandle, interactableHandle, abilityDraftDb, worldGenerationDbRo, inventoryDbRo, assetLibrary))
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to reroll item draft for interactable {interactableHandle} but reroll is not allowed");
                return;
            }

            // Three pooled lists: abilities picked this roll, the stored choices being built, and
            // abilities shown in the previous roll.
            using (GenericPools.GetList(out List<AbilityData> chosenAbilities))
            using (GenericPools.GetList(out List<ActiveAbilityUnlockDraftChoice> chosenAbilityChoices))
            using (GenericPools.GetList(out List<AbilityData> abilitiesWhichCannotBeDrafted))
            {
                abilityDraftDb.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsSoFar);
                // The previous roll's abilities go into a soft exclusion list: a slot avoids them
                // first and accepts them only when nothing else is left.
                if(abilityDraftDb.TryGetChoices(draftingUnitHandle, interactableHandle, out IEnumerable<ActiveAbilityUnlockDraftChoice.IReadonly> existingDraftChoices))
                {
                    foreach(ActiveAbilityUnlockDraftChoice.IReadonly existingDraftChoice in existingDraftChoices)
                    {
                        if(assetLibrary.TryGetData(existingDraftChoice.GetAbilityDataId(), out AbilityData abilityData))
                        {
                            abilitiesWhichCannotBeDrafted.Add(abilityData);
                        }
                    }
                }

                // With the flatten status, candidates are not narrowed to each choice's rarity.
                bool hasRarityGuaranteeFromStatus = statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, globalGameData.GetKnownStatusEffectsData().FlattenDraftAndItemSpawnRarityStatusEffectDataId, out Handle<StatusEffect> _, false);
                
                // The draft asset decides the number of slots; a slot whose draws fail stays
                // empty, so fewer choices than this may be stored.
                int numHandlesToProcess = abilityDraft.Choices.Count;
                StatTagData statTagData = globalGameData.GetStatTagData();

                // A set so an ability that qualifies through several action tags, or appears in
                // several choice lists, is guaranteed once.
                using (GenericPools.GetHashSet(out HashSet<AbilityData> guaranteedAbilitiesToDraft))
                {
                    // A guaranteed ability must have an action tag for which the unit has the
                    // guaranteed-draft stat and must pass CanGainAbility. It is not checked
                    // against the choice's rarity or class filter.
                    if (statTagData.EnableGuaranteedAbilityDraftForTags)
                    {
                        for (int choiceIndex = 0; choiceIndex < numHandlesToProcess; ++choiceIndex)
                        {
                            foreach(AbilityData ability in abilityDraft.Choices[choiceIndex].AbilityList.Abilities)
                            {
                                if (statTagData.EnableGuaranteedAbilityDraftForTags)
                                {
                                    foreach (var actionTag in ability.GetActionTags())
                                    {
                                        if (StatHelper.HasGuaranteedDraftAbilityStat(draftingUnitHandle, actionTag, unitCombatDbRo, globalGameData)
                                            && CanGainAbility(draftingUnitHandle, ability, worldEngine, worldState, assetLibrary))
                                        {
                                            guaranteedAbilitiesToDraft.Add(ability);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    for (int choiceIndex = 0; choiceIndex < numHandlesToProcess; ++choiceIndex)
                    {
                        AbilityDraftChoice choice = abilityDraft.Choices[choiceIndex];

                        AbilityData guaranteedAbilityToDraft = null;
                        // Takes any one remaining guaranteed ability; removing it after use means
                        // each fills a single slot, so three guarantees fill the first three slots
                        // in turn.
                        foreach (AbilityData ability in guaranteedAbilitiesToDraft)
                        {
                            guaranteedAbilityToDraft = ability;
                            break;
                        }

                        // A guaranteed slot skips the random draw and the candidate generation,
                        // and with it that slot's reseed.
                        if (guaranteedAbilityToDraft != null)
                        {
                            chosenAbilityChoices.Add(new ActiveAbilityUnlockDraftChoice(guaranteedAbilityToDraft.Guid, choice.SlotChoices));
                            chosenAbilities.Add(guaranteedAbilityToDraft);
                            guaranteedAbilitiesToDraft.Remove(guaranteedAbilityToDraft);
                        }
                        else
                        {
                            using (GenericPools.GetList(out List<AbilityData> possibleAbilities))
                            using (GenericPools.GetList(out List<AbilityData> chosenUpgrades))
                            {
                                // Candidate generation reseeds from roll count, slot count and
                                // slot index, so identical inputs give identical draws on every
                                // machine.
                                GenerateAbilityUnlockDraftChoices(draftingUnitHandle, interactableHandle, abilityDraft, characterClassData, numRollsSoFar, numHandlesToProcess, choiceIndex, hasRarityGuaranteeFromStatus, possibleAbilities, chosenUpgrades, worldEngine, worldState, assetLibrary);

                                // Exclusions for this slot combine the filters from generation,
                                // abilities already placed this roll (guaranteed or random), and
                                // the previous roll's abilities.
                                chosenUpgrades.AddRange(chosenAbilities);
                                chosenUpgrades.AddRange(abilitiesWhichCannotBeDrafted);
                                // The excluded list is passed alongside the candidates so the draw
                                // skips excluded abilities.
                                if (RunStabilizationHelper.TryGetStableRandomElement(rng, possibleAbilities, chosenUpgrades, out AbilityData chosenAbilityData))
                                {
                                    chosenAbilities.Add(chosenAbilityData);
                                    chosenAbilityChoices.Add(new ActiveAbilityUnlockDraftChoice(chosenAbilityData.Guid, choice.SlotChoices));
                                }
                                else
                                {
                                    // Second attempt: only the previous roll's abilities are
                                    // dropped from the exclusions, so a repeat of the last roll is
                                    // allowed, but duplicates within this roll and filtered
                                    // abilities stay excluded. Remove takes out one occurrence per
                                    // listed ability.
                                    foreach (AbilityData upgradeChoice in abilitiesWhichCannotBeDrafted)
                                    {
                                        chosenUpgrades.Remove(upgradeChoice);
                                    }

                                    if (RunStabilizationHelper.TryGetStableRandomElement(rng, possibleAbilities, chosenUpgrades, out chosenAbilityData))
                                    {
                                        chosenAbilities.Add(chosenAbilityData);
                                        chosenAbilityChoices.Add(new ActiveAbilityUnlockDraftChoice(chosenAbilityData.Guid, choice.SlotChoices));
                                    }
                                }
                            }
                        }
                    }
                }

                (CurrencyType newCurrencyType, int newRerollCost) = CalculateRerollCost(numRollsSoFar, abilityDraft);
                // Nothing is deducted on the first roll, where the cost is 0, or when the cost is
                // the sentinel.
                if (newRerollCost > 0)
                {
                    InventoryDBHelper.ModifyInventoryCurrency(draftingUnitHandle, newCurrencyType, -newRerollCost, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                
                // Stored choices keep each slot's permitted locations, which AbilityUnlockDraftEnd
                // later checks.
                abilityDraftDb.TrySetDraftChoices(draftingUnitHandle, interactableHandle, chosenAbilityChoices);
                abilityDraftDb.TryIncrementNumRolls(draftingUnitHandle, interactableHandle);

                bool allowReroll = IsAbilityUnlockDraftRerollAllowed(draftingUnitHandle, interactableHandle, abilityDraftDb, worldGenerationDbRo, assetLibrary);
                
                // Re-read after the increment so the client gets the next reroll's price.
                abilityDraftDb.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsForState);
                (CurrencyType newCurrencyTypeForState, int newRerollCostForState) = CalculateRerollCost(numRollsForState, abilityDraft);
                
                // Sends the abilities in the order they were placed, guaranteed ones first.
                worldStateChanges.Add(new WorldStateChangeAbilityUnlockForRunDraftStarted(draftingUnitHandle, interactableHandle, chosenAbilities, allowReroll, newCurrencyTypeForState, newRerollCostForState));
            }
        }

        /// <summary>
        /// Eligibility test for offering an ability to a unit. It fails, in this order, when the
        /// class can't be loaded, the ability is blocked, an allowed-tag list exists and none of
        /// the ability's tags is on it, the unit already holds it, it belongs to another class, its
        /// player-record conditions are unmet outside a daily challenge, or it was already drafted
        /// this run.
        /// </summary>
        public static bool CanGainAbility(EntityHandle draftingUnitHandle, AbilityData ability, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            AbilityDB.IReadonly abilityDbRo = worldStateRo.GetAbilityDBRo();
            AbilityDraftDB.IReadonly abilityDraftDbRo = worldStateRo.GetAbilityDraftDBRo();
            CharacterClassDB.IReadonly characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            if (!characterClassDbRo.TryGetCharacterClassDataId(draftingUnitHandle, out string characterClassDataId) ||
                !assetLibrary.TryGetData(characterClassDataId, out CharacterClassData characterClassData))
            {
                return false;
            }

            if (abilityDraftDbRo.HasBlockedDataId(ability.Guid))
            {
                return false;
            }
            
            // An empty allowed list means no tag restriction; once any mutator adds a tag, every
            // ability needs at least one allowed tag.
            if (abilityDraftDbRo.HasAnyAllowedActionTagDataId())
            {
                bool hasAnyAllowedActionTag = false;
                foreach (var actionTag in ability.GetActionTags())
                {
                    if (abilityDraftDbRo.HasAllowedActionTagDataId(actionTag.Guid))
                    {
                        hasAnyAllowedActionTag = true;
                        break;
                    }
                }

                if (!hasAnyAllowedActionTag)
                {
                    return false;
                }
            }
            
            if (abilityDbRo.FindAbilityInUseByDataId(draftingUnitHandle, ability.Guid, false).IsValid)
            {
                return false;
            }
            
            // Abilities with class NONE suit every class; any other class must match the unit's.
            if (ability.CharacterClassType != characterClassData.ClassType && ability.CharacterClassType != CharacterClassType.NONE)
            {
                return false;
            }

            // Daily challenges skip player-record requirements entirely, so record-locked
            // abilities can appear there.
            if (!worldGenerationDbRo.GetIsDailyChallenge() &&
                !PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(draftingUnitHandle, ability.RequiredPlayerRecordConditions, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false;
            }

            // Abilities drafted earlier in the run stay excluded even after they are removed from
            // the unit.
            if (abilityDbRo.GetAbilitiesDraftedInRun(draftingUnitHandle).Contains(ability.Guid))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pairs a candidate upgrade with the held ability it applies to. It keeps both the handle,
        /// used for the draft-started change and the end command, and the ability data guid, which
        /// AbilityDraftDB stores with the choice.
        /// </summary>
        private class AbilityUpgradeToAbilityInUse
        {
            public AbilityUpgradeData AbilityUpgradeData { get; private set; }
            public string AbilityToUpgradeGuid { get; private set; }
            public Handle<AbilityInUse> AbilityHandle { get; private set; }

            public AbilityUpgradeToAbilityInUse(AbilityUpgradeData setAbilityUpgradeData, AbilityData setAbilityToUpgradeData, Handle<AbilityInUse> setAbilityHandle)
            {
                AbilityUpgradeData = setAbilityUpgradeData;
                AbilityToUpgradeGuid = setAbilityToUpgradeData.Guid;
                AbilityHandle = setAbilityHandle;
            }
        }

        /// <summary>
        /// Applies every daily-challenge mutator, then every stage mutator, to one unit with no
        /// interactable. For each mutator, its forced unlocks run before its own allowed and
        /// blocked lists are added, so those unlocks are filtered only by lists from mutators
        /// handled earlier.
        /// </summary>
        public static void ApplyAllMutatorsToPlayerUnit(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            using (GenericPools.GetList(out List<string> mutatorDataIds))
            {
                mutatorDataIds.AddRange(worldGenerationDbRo.GetDailyChallengeMutatorGuids());
                mutatorDataIds.AddRange(worldGenerationDbRo.GetStageMutatorsGuids());
                // The ids are copied into a pooled list first so the loop does not enumerate the
                // database collections while the calls below change world state.
                foreach (string mutatorDataId in mutatorDataIds)
                {
                    ApplyMutatorForcedAbilityUnlocksToPlayerUnitImpl(playerUnitHandle, EntityHandle.InvalidEntity, mutatorDataId, worldEngine, worldState, assetLibrary, worldStateChanges);
                    ApplyMutatorAllowedAndBlockedDraftOptions(mutatorDataId, worldState, assetLibrary);
                }
            }
        }
        
        /// <summary>
        /// Public entry for one mutator with a known interactable; the ids passed through feed the
        /// reseed inside unlock candidate generation.
        /// </summary>
        public static void ApplyMutatorForcedAbilityUnlocksToPlayerUnit(EntityHandle playerUnitHandle, EntityHandle interactableHandle, string mutatorDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            ApplyMutatorForcedAbilityUnlocksToPlayerUnitImpl(playerUnitHandle, interactableHandle, mutatorDataId, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Does nothing for an empty id, a missing mutator asset, or a mutator without ability
        /// draft data. Otherwise it grants AbilityDraftForcedRandomDraftCount random unlocks, each
        /// picked through the same candidate rules as a normal draft.
        /// </summary>
        private static void ApplyMutatorForcedAbilityUnlocksToPlayerUnitImpl(EntityHandle playerUnitHandle, EntityHandle interactableHandle, string mutatorDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            if (!string.IsNullOrEmpty(mutatorDataId) &&
                assetLibrary.TryGetData(mutatorDataId, out StageMutatorData stageMutatorData))
            {
                using (GenericPools.GetList(out List<EntityHandle> allyHandles))
                {
                    PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, allyHandles);
                    if (stageMutatorData.TryGetAbilityDraftData(out var abilityDraftData))
                    {
                        // Each forced unlock reseeds with the same inputs, and only the abilities
                        // the unit now holds, or has drafted this run, differ between iterations
                        // through CanGainAbility.
                        for (int draftCount = 0; draftCount < stageMutatorData.AbilityDraftForcedRandomDraftCount; ++draftCount)
                        {
                            AbilityUnlockRandom(playerUnitHandle, interactableHandle, abilityDraftData, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grants one ability without showing a draft. It builds candidates from the first choice
        /// of the draft data as if this were roll 0 of a one-slot draft, picks one, and places it
        /// in the first free location, emitting a drafted change. If no candidate, no free
        /// location, or the ability is already held, nothing is granted.
        /// </summary>
        private static void AbilityUnlockRandom(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftData abilityDraftData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDB abilityDb = worldState.GetAbilityDB();
            RNG rng = worldState.GetRNG();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
            if (!characterClassDbRo.TryGetCharacterClassDataId(draftingUnitHandle, out string characterClassDataId) ||
                !assetLibrary.TryGetData(characterClassDataId, out CharacterClassData characterClassData))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get CharacterClassData when player {draftingUnitHandle} trying to reroll");
                return;
            }

            using (GenericPools.GetList(out List<AbilityData> chosenAbilities))
            using (GenericPools.GetList(out List<AbilityData> abilitiesWhichCannotBeDrafted))
            {
                bool hasRarityGuaranteeFromStatus = statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, globalGameData.GetKnownStatusEffectsData().FlattenDraftAndItemSpawnRarityStatusEffectDataId, out Handle<StatusEffect> _, false);

                // Arguments 0, 1, 0 give a reseed input of 0 * 1 + 0 = 0, so repeated forced
                // unlocks start from the same seed input.
                GenerateAbilityUnlockDraftChoices(draftingUnitHandle, interactableHandle, abilityDraftData, characterClassData, 0, 1, 0, hasRarityGuaranteeFromStatus, chosenAbilities, abilitiesWhichCannotBeDrafted, worldEngine, worldState, assetLibrary);
                // The generated exclusions, not any previous-roll list, decide which candidates
                // are skipped.
                if (RunStabilizationHelper.TryGetStableRandomElement(rng, chosenAbilities, abilitiesWhichCannotBeDrafted, out AbilityData chosenAbilityData))
                {
                    if (!abilityDb.FindAbilityInUseByDataId(draftingUnitHandle, chosenAbilityData.Guid, false).IsValid)
                    {
                        using (GenericPools.GetList(out List<int> freeLocationIndices))
                        {
                            // Offers location indices 0 through 6 inclusive, seven candidates, for
                            // FindFreeLocationIndex to choose from.
                            for (int locationIndex = 0; locationIndex <= 6; ++locationIndex)
                            {
                                freeLocationIndices.Add(locationIndex);
                            }
                            
                            // -1 means none of the offered locations is free, and the unlock is
                            // skipped.
                            int freeLocationIndex = AbilityDBHelper.FindFreeLocationIndex(draftingUnitHandle, freeLocationIndices, abilityDb);
                            if (freeLocationIndex != -1)
                            {
                                PlayerRecordHelper.UpdatePlayerRecord(draftingUnitHandle, "E3Qj4x8u", worldEngine, worldState, assetLibrary, worldStateChanges);
                                Handle<AbilityInUse> tryingToReplaceAbilityInstance = abilityDb.GetAbilityInUseAtLocationIndex(draftingUnitHandle, freeLocationIndex);
                                // Anything at the chosen index is removed before the new ability
                                // is created there.
                                AbilityDBHelper.TryRemoveAbilityInUse(draftingUnitHandle, tryingToReplaceAbilityInstance, worldEngine, worldState, assetLibrary, worldStateChanges);

                                AbilityDBHelper.CreateAbilityInUse(draftingUnitHandle, chosenAbilityData, freeLocationIndex, worldEngine, worldState, assetLibrary, worldStateChanges);

                                // Recording the draft means CanGainAbility rejects this ability
                                // for the rest of the run, including for later forced unlocks.
                                abilityDb.AddAbilityDraftedInRun(draftingUnitHandle, chosenAbilityData.Guid);
                                worldStateChanges.Add(new WorldStateChangeAbilityDrafted(draftingUnitHandle, chosenAbilityData));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies random main upgrades without a draft screen. It narrows the unit's upgradable
        /// abilities to numAbilitiesToUpgrade at random (-1 keeps all), picks up to
        /// numUpgradesToApply upgrades per ability, stepping rarity down when none is found, then
        /// resolves an upgrade-draft-end command for each pick.
        /// </summary>
        public static void AbilityUpgradeRandom(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, RarityType baseRarity, int numAbilitiesToUpgrade, int numUpgradesToApply, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, draftingUnitHandle.IsValid, $"Expected entityHandle to be valid");
            RNG rng = worldState.GetRNG();
            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            AbilityDraftDB.IReadonly abilityDraftDbRo = worldState.GetAbilityDraftDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // Reseeded with the requested ability count, so the same request from the same unit
            // and interactable draws the same sequence.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, numAbilitiesToUpgrade, draftingUnitHandle, interactableHandle, worldState, assetLibrary);
            using (GenericPools.GetList(out List<Handle<AbilityInUse>> chosenAbilities))
            using (GenericPools.GetList(out List<Handle<AbilityInUse>> abilitiesToApplyRandomUpgradeTo))
            {
                chosenAbilities.AddRange(abilityDbRo.GetAllAbilitiesInUse(draftingUnitHandle));
                AbilityUpgradeDraftStart_FilterOutAbilitiesWithNoValidUpgrades(draftingUnitHandle, abilityDbRo, statusEffectDbRo, unitCombatDbRo, assetLibrary, chosenAbilities);
                
                // Random removal until the count fits: with five eligible abilities and a request
                // for two, three random entries are removed.
                if (numAbilitiesToUpgrade != -1 && numAbilitiesToUpgrade < chosenAbilities.Count)
                {
                    while (chosenAbilities.Count > numAbilitiesToUpgrade)
                    {
                        chosenAbilities.RemoveAt(rng.Range(0, chosenAbilities.Count));
                    }
                }
                        
                bool hasRarityGuaranteeFromStatus = statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, globalGameData.GetKnownStatusEffectsData().FlattenDraftAndItemSpawnRarityStatusEffectDataId, out Handle<StatusEffect> _, false);
            
                Dictionary<AbilityUpgradeData, Handle<AbilityInUse>> chosenAbilities_UpgradeToBaseAbilities = new Dictionary<AbilityUpgradeData, Handle<AbilityInUse>>();
                List<AbilityUpgradeData> chosenUpgrades = new List<AbilityUpgradeData>();
                // Picks are only applied after this loop, so upgrade counts read during it are
                // those from before the call.
                foreach (var chosenAbilityHandle in chosenAbilities)
                {
                    // Cleared per ability so the no-repeat rule holds within one ability's picks,
                    // while the dictionary gathers picks for all abilities.
                    chosenUpgrades.Clear();
                    abilitiesToApplyRandomUpgradeTo.Clear();
                    abilitiesToApplyRandomUpgradeTo.Add(chosenAbilityHandle);
                    int numUpgradesChosenForAbility = 0;
                    while (numUpgradesChosenForAbility < numUpgradesToApply)
                    {
                        // Re-checked each pass; because picks are not applied yet, this only stops
                        // an ability that was ineligible from the start.
                        if(!DoesAbilityPassFilter(draftingUnitHandle, abilityDbRo, chosenAbilityHandle, assetLibrary))
                        {
                            break;
                        }
                        
                        if (AbilityUpgradeDraftStart_TryChooseMainUpgrades(
                            draftingUnitHandle, interactableHandle, baseRarity, baseRarity, hasRarityGuaranteeFromStatus, abilityDbRo, unitCombatDbRo, statusEffectDbRo, abilityDraftDbRo,
                            rng,
                            assetLibrary,
                            abilitiesToApplyRandomUpgradeTo,
                            chosenUpgrades,
                            true,
                            out AbilityUpgradeToAbilityInUse chosenMain))
                        {
                            chosenUpgrades.Add(chosenMain.AbilityUpgradeData);
                            chosenAbilities_UpgradeToBaseAbilities.Add(chosenMain.AbilityUpgradeData, chosenMain.AbilityHandle);
                            ++numUpgradesChosenForAbility;
                            // With the flatten status a single upgrade per ability is applied,
                            // whatever numUpgradesToApply asks for.
                            if (hasRarityGuaranteeFromStatus)
                            {
                                break;
                            }

                            // Once a Legendary pick is made for an ability, that ability stops
                            // receiving more.
                            if (baseRarity == RarityType.Legendary)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A failed pick lowers rarity by one step and retries. The lowered
                            // value persists for the remaining abilities, and reaching None stops
                            // this ability's loop.
                            --baseRarity;
                            if (hasRarityGuaranteeFromStatus || baseRarity <= RarityType.None)
                            {
                                Log.Warning(LogGroups.Gameplay, $"Ability {chosenAbilityHandle} trying to apply random upgrade but could not find enough.");
                                break;
                            }
                        }
                    }
                }

                // Each pick goes through the same end command as a manual draft choice, paired
                // with the handle it was chosen for.
                foreach (var abilityUpgradeData in chosenAbilities_UpgradeToBaseAbilities.Keys)
                {
                    worldEngine.ResolveWorldCommand(new WorldCommandAbilityUpgradeDraftEnd(draftingUnitHandle, interactableHandle, chosenAbilities_UpgradeToBaseAbilities.GetValueOrDefault(abilityUpgradeData), abilityUpgradeData.Guid, true), worldState, worldStateChanges);
                }
            }
        }
        
        /// <summary>
        /// Fills possibleAbilities with one slot's weighted candidates and
        /// abilitiesWhichCanNotBeDrafted with exclusions; both lists are appended to, so callers
        /// pass empty ones. Exclusions cover abilities failing CanGainAbility, other rarities
        /// unless ignoreRarityCheck is set, and abilities outside the slot's class filter.
        /// </summary>
        private static void GenerateAbilityUnlockDraftChoices(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftData abilityDraftData, CharacterClassData classData, 
            int numRollsForActiveDraft, int numChoices, int choiceIndex, bool ignoreRarityCheck, List<AbilityData> possibleAbilities, List<AbilityData> abilitiesWhichCanNotBeDrafted,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary)
        {
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            StatTagData statTagData = globalGameData.GetStatTagData();

            //This seed is here because we need the guaranteed abilities to be the same on client and the server.
            //The number of CalculateDraftChoice calls that have happened this run is extremely diverged and so there numbers differ.
            //The number of times RerollAbilityUnlockDraft has been called should be consistent as it is an input.
            //This makes sure that the upgrade graph will be consistent for all clients as it's initial point is consistent.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, numRollsForActiveDraft * numChoices + choiceIndex, draftingUnitHandle, interactableHandle, worldState, assetLibrary);
            // The reseed input above is numRollsForActiveDraft * numChoices + choiceIndex: with 2
            // prior rolls, 3 slots and slot 1 it is 7, unique for each roll and slot pair.
            AbilityDraftChoice choice = abilityDraftData.Choices[choiceIndex];
            RarityType rarity = choice.Rarity;
            foreach (AbilityData contentData in choice.AbilityList.Abilities)
            {
                // Weight by repetition: each ability enters 1 + bonus times, the bonus coming from
                // the highest draft multiplier among its action tags.
                int finalTicketAmount = 1;
                if (statTagData.EnableAbilityUnlockDraftFindBonusForTags)
                {
                    Fix highestDraftMultiplier = Fix.Zero;
                    foreach (var actionTag in contentData.GetActionTags())
                    {
                        highestDraftMultiplier = FixedPointy.FixMath.Max(highestDraftMultiplier, StatHelper.GetDraftMultiplierForPlayer(draftingUnitHandle, actionTag, unitCombatDbRo, globalGameData));
                    }

                    finalTicketAmount += StatHelper.GetBonusTicketCountForDraftMultiplier(highestDraftMultiplier, globalGameData);
                }

                for (int i = 0; i < finalTicketAmount; ++i)
                {
                    possibleAbilities.Add(contentData);
                }
            }

            // Candidates stay in possibleAbilities; exclusion is recorded in the second list for
            // the draw to skip, so the caller can later relax exclusions without regenerating.
            RunStabilizationHelper.AddToExclusionList(possibleAbilities, abilitiesWhichCanNotBeDrafted, ability => !CanGainAbility(draftingUnitHandle, ability, worldEngine, worldState, assetLibrary));
            // The flatten status waives the slot's rarity; otherwise only abilities of exactly
            // that rarity are allowed.
            if (!ignoreRarityCheck)
            {
                RunStabilizationHelper.AddToExclusionList(possibleAbilities, abilitiesWhichCanNotBeDrafted, ability => ability.Rarity != rarity);
            }

            // OnlyClassAbilities excludes every ability whose class differs from the unit's,
            // including class NONE; NonClassAbilities excludes any ability with a class; other
            // filter values exclude nothing.
            RunStabilizationHelper.AddToExclusionList(possibleAbilities, abilitiesWhichCanNotBeDrafted, ability =>
                {
                    switch (choice.AbilityDraftFilter)
                    {
                        case AbilityDraftFilterType.OnlyClassAbilities:
                            return ability.CharacterClassType != classData.ClassType;
                        case AbilityDraftFilterType.NonClassAbilities:
                            return ability.CharacterClassType != CharacterClassType.NONE;
                        default:
                            return false;
                    }
                }
            );
        }
    }
}
