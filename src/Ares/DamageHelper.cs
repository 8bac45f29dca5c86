/*
 * Computes combat damage as a chain of integer percentage multipliers, applies it to a unit's
 * energy shield and HP, and fires the status-effect procs, AI re-aiming, boss-phase and near-death
 * handling that follow. It also heals, adds shields and builds up stun. GetDamage fills a
 * DamageBreakdown from owner and target stats and folds the increase multipliers through ggo,
 * which carries hundredths between steps; it rounds up once, then truncates through the
 * reductions. DamageNode feeds that result into ApplyDamage and then points the target's AI
 * intents at the attacker. ApplyDamage reads and writes UnitCombatDB stats and appends to the
 * caller's WorldStateChanges; CheckPhaseState can start a boss phase transition,
 * TransitionToNewPhase ends it, and while the flag is set both GetDamage and ApplyDamage zero the
 * damage.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;
using LansaLix.Ares.Navigation;

using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using FixedPointy;


namespace LansaLix.Ares
{
    /// <summary>
    /// Stateless static helpers. All shared state lives in the WorldState databases passed in, and
    /// every visible effect is added to the caller's WorldStateChanges, so callers must pass the
    /// same changes list through a whole resolution.
    /// </summary>
    public static class DamageHelper
    {
        /// <summary>
        /// Inputs for one damage or heal calculation, passed by value. GetDamage, CalcAmount,
        /// CalcHealAmount and ApplyDamage each read a different subset, so a field that is unused
        /// on one path can still be required on another.
        /// </summary>
        public struct Params
        {
            /// <summary>
            /// When set, flatAmount replaces the stat-scaled amount from CalcAmount; the
            /// multipliers are still applied afterwards unless dealLiteralFlatDamage is also set.
            /// </summary>
            public bool useFlatAmount;
            public int flatAmount;
            /// <summary>
            /// Percent bounds for the random damage roll in GetRandomRoll, which orders them first,
            /// so they may be given in either order; CalcHealAmount uses percent1 alone as the
            /// percent of max health to heal.
            /// </summary>
            public int percent1;
            public int percent2;
            /// <summary>
            /// Owner stat that CalcAmount scales by the rolled percent to get the base damage.
            /// </summary>
            public string statDataGuid;
            public ActionData actionData;
            public AbilityData abilityData;
            public Handle<AbilityInUse> abilityInUseHandle;
            public Handle<AbilityInUse> parentAbilityInUseHandle;
            public StatusEffectData statusEffectData;
            public ILootable lootableData;
            public EntityHandle ownerEntityHandle;
            public EntityHandle targetEntityHandle;
            public bool allowCrit;
            public bool allowDodge;
            public bool allowDamageMult;
            public bool allowOnHittingProc;
            public bool ignoreGodMode;
            /// <summary>
            /// Makes GetDamage return flatAmount with no multipliers, dodge or flat reduction; only
            /// god mode and numStacks still apply in FinalizeDamage.
            /// </summary>
            public bool dealLiteralFlatDamage;
            /// <summary>
            /// Tag guids checked with Contains against the stat-tag, resistance and weakness tables
            /// and passed on to every proc; GetDamage calls Contains on it whenever those tables
            /// are walked.
            /// </summary>
            public IReadOnlyList<string> matchingTags;
            /// <summary>
            /// Added to the owner's crit stat only when the hit crits, e.g. stat 50 plus 25 gives a
            /// 175 percent crit multiplier.
            /// </summary>
            public int additionalCritDamage;
            public bool ignoreShield;
            public bool ignoreHealModifiers;
            /// <summary>
            /// Read by GetDamage for entity presence, god mode, boss transition and every stat
            /// lookup, and by CalcAmount and CalcHealAmount.
            /// </summary>
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public AbilityDB.IReadonly abilityDbRo;
            public WorldEngine worldEngine;
            public WorldState worldState;
            /// <summary>
            /// Read-only view used for board positions, status effects, world generation and phase
            /// lookups; CalculateIncomingDamageMultiplier reads it on every non-literal damage
            /// calculation.
            /// </summary>
            public WorldState.IReadonly worldStateRo;
            public AssetLibrary assetLibrary;
            public WorldStateChanges worldStateChanges;
            /// <summary>
            /// When above zero, FinalizeDamage multiplies the final damage by it, after god mode,
            /// so a god-mode target still takes 0.
            /// </summary>
            public int? numStacks;
        }

        // Applies damage and re-aims the target's AI intents at the attacker.
        public static void DamageNode(Params damageHelperParams, PlayerRecordUpdateParameters playerRecordUpdateParameters, AIActionIntentDB aiActionIntentDb, 
            UnitCombatDB.IReadonly unitCombatDbRo, TotemDB.IReadonly totemDbRo, WorldBoardDB.IReadonly worldBoardDbRo, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Loaded up front; only the direct-attack branch below uses it, for the target unit's
            // maximum move distance.
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var worldStateAbilityDb = worldState.GetAbilityDBRo();
            // Computes the full breakdown first; ApplyDamage then consumes its final amount and
            // the crit and dodge flags.
            var damageAmount = GetDamage(damageHelperParams);
            var unitCombatDb = worldState.GetUnitCombatDB();
            var worldStatePhysicsRo = worldState.GetPhysicsRo();
            var worldStateNavigationRo = worldEngine.GetNavigationRo();

            // Damage and every proc it triggers are resolved before any intent is re-aimed, so
            // re-aiming sees the post-hit state (for example a target that has just had its
            // intents removed by going near death has no intent left to re-aim).
            ApplyDamage(damageAmount.FinalDamageAmount, damageAmount.CritSuccess, damageAmount.DodgeSuccess, damageHelperParams, worldEngine, playerRecordUpdateParameters, worldStateChanges);

            var damageOwnerEntityHandle = damageHelperParams.ownerEntityHandle;
            var damageTargetEntityHandle = damageHelperParams.targetEntityHandle;

            // Handle re-aiming regular intents.
            if (aiActionIntentDb.TryGetIntent(damageTargetEntityHandle, out var timingType, out var onHitBehavior, out var intentType, out var abilityDataId, 
                    out var aiTargetPosition, out var intentIsLocked, out _, out _, out var ignoreLosAndPathing))
            {
                // Regular intents are re-aimed only at an attacker that exists and is still alive;
                // self-inflicted or ownerless damage leaves them alone.
                if (damageOwnerEntityHandle.IsValid && !unitCombatDbRo.GetIsDead(damageOwnerEntityHandle))
                {
                    var abilityDataExists = assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData, true);
                    if (abilityDataExists)
                    {
                        // Starts from the attacker's board position; if the attacker is missing
                        // from the board, the intent keeps its previous target position and an
                        // error is logged.
                        if (worldBoardDbRo.GetHasEntity(damageOwnerEntityHandle))
                        {
                            aiTargetPosition = worldBoardDbRo.GetEntityPosition(damageOwnerEntityHandle);
                        }
                        else
                        {
                            Log.Error(LogGroups.Gameplay, $"Target unit was not in World Board DB when re-aiming AI intent at existing or new target unit. targetEntityHandle: {damageOwnerEntityHandle}");
                        }

                        // Alignment of the attacker relative to the target; only attackers flagged
                        // as Opponent cause re-aiming below, so allied or neutral damage never
                        // redirects the intent.
                        var damageOwnerTeamAlignment = TeamAlignmentHelper.GetTeamAlignment(unitCombatDbRo.GetTeam(damageTargetEntityHandle), unitCombatDbRo.GetTeam(damageOwnerEntityHandle));

                        if (onHitBehavior == AIActionIntentTargetOnHitBehavior.AimAtAttacker)
                        {
                            if (damageOwnerTeamAlignment.HasFlag(TeamAlignment.Opponent))
                            {
                                // If the damaging ability moves its executor toward its target,
                                // the board position is stale, so the executor's position recorded
                                // during the ability is used instead.
                                if (damageHelperParams.abilityData != null && damageHelperParams.abilityData.MovesToTarget)
                                {
                                    worldStateAbilityDb.GetCurrentAbilityAndExecutor(out _, out _, out _, out var executorPositionDuringAbility);
                                    aiTargetPosition = executorPositionDuringAbility; // aim at the last place we were executing from
                                }

                                // Target Selector start
                                aiTargetPosition = TargetSelector.FindTargetPosition(
                                    damageTargetEntityHandle,
                                    abilityData.GetTargetInfo(),
                                    aiTargetPosition,
                                    worldState,
                                    worldBoardDbRo,
                                    totemDbRo);

                                // Random Offset start
                                var targetInfo = abilityData.GetTargetInfo();
                                // The ability's target selector has already refined the position;
                                // the random offset is then limited to a ring with a non-negative
                                // minimum and a maximum no smaller than that minimum, e.g. min -1
                                // and max 3 become 0 and 3.
                                var minRandomOffset = FixMath.Max(Fix.Zero, targetInfo.GetMinRandomOffset());
                                var maxRandomOffset = FixMath.Max(minRandomOffset, targetInfo.GetMaxRandomOffset());
                                // Randomization applies only for range modes that support it and
                                // only when the ring has a positive outer radius, so a maximum of
                                // 0 keeps the exact selected position.
                                if (RangeModeExtensions.IsAITargetRandomizationSupported(targetInfo.GetRangeMode()) && maxRandomOffset > Fix.Zero)
                                {
                                    // Seeds from the attacker's personal RNG seed and advances it,
                                    // so the offset is deterministic for a given seed but changes
                                    // with each re-aim by the same attacker.
                                    var rngSeed = unitCombatDb.IncrementPersonalRngSeed(damageOwnerEntityHandle, true);
                                    RNG rng = new RNG(rngSeed);
                                    aiTargetPosition = RandomPositionHelper.RandomNavigablePointInCircle(
                                        "Pick Ability Target Random Offset",
                                        aiTargetPosition,
                                        minRandomOffset,
                                        maxRandomOffset,
                                        Fix.Zero,
                                        false,
                                        rng,
                                        worldStatePhysicsRo,
                                        worldStateNavigationRo);
                                }
                                // Random Offset end

                                AIActionIntentDBHelper.SetAiIntent(damageTargetEntityHandle, 
                                    timingType, 
                                    onHitBehavior, 
                                    intentType, 
                                    abilityData, 
                                    aiTargetPosition, 
                                    intentIsLocked, 
                                    ignoreLosAndPathing,
                                    aiActionIntentDb, 
                                    unitCombatDbRo, 
                                    worldState, 
                                    worldStateChanges);
                            }
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Failed to get SO for AbilityData with the given abilityDataId, when reaiming AI intent at existing or new target unit. abilityDataId: {abilityDataId}");
                    }
                }
            }

            // Handle re-aiming Direct Attack intents.
            if (aiActionIntentDb.TryGetDirectAttackIntent(
                    damageTargetEntityHandle, 
                    out var intentTypeDirectAttack, 
                    out var abilityDataIdDirectAttack, 
                    out var targetAlignmentDirectAttack,
                    out var directTargetFilterMode,
                    out var directForbidRecursiveTargeting,
                    out var directAttackIntentIsLocked,
                    out _,
                    out _,
                    out var minRandomOffSetDirectAttack, 
                    out var maxRandomOffSetDirectAttack,
                    out var useAttackerPositionAsTarget,
                    out var abilityNameKeyOverrideDirectAttack,
                    out var ignoreLosAndPathingDirectAttack))
            {
                // Direct-attack intents are refreshed whenever the target has one, without the
                // owner or alignment checks used for regular intents above.
                var abilityDataExists = assetLibrary.TryGetData(abilityDataIdDirectAttack, out AbilityData abilityData, true);
                if (abilityDataExists)
                {
                    // The ability's max range is the base for both ranges; only the intent's max
                    // range is extended below, while the navigation range stays at the ability's
                    // range.
                    var aiDirectAttackMaxRange = abilityData.GetTargetInfo().GetRangeRo().GetMaxRange();
                    var aiDirectAttackNavigationMaxRange = aiDirectAttackMaxRange;

                    // Furthest the damaged unit can move in a turn, taken from its combat stats
                    // and the global game data.
                    var aiDirectAttackUnitMaxMoveDistance =
                        AIMoveHelper.GetUnitMaxMoveDistance(damageTargetEntityHandle, unitCombatDbRo, globalGameData);

                    // When the intent targets the attacker's position, the range is widened so the
                    // unit can still reach the attacker.
                    if (useAttackerPositionAsTarget)
                    {
                        // Uses the random offset as the extension only when it is positive and
                        // shorter than the unit's move distance; otherwise the full move distance
                        // is added. E.g. range 3, offset 2, move 5 gives 5; offset 0 or 6 gives 3
                        // + 5 = 8.
                        if (maxRandomOffSetDirectAttack > Fix.Zero && maxRandomOffSetDirectAttack < aiDirectAttackUnitMaxMoveDistance)
                        {
                            aiDirectAttackMaxRange += maxRandomOffSetDirectAttack;
                        }
                        else
                        {
                            aiDirectAttackMaxRange += aiDirectAttackUnitMaxMoveDistance;
                        }
                    }

                    // Re-writes the intent with the same settings except the recomputed range,
                    // which keeps the unit's attack order while refitting its reach to the new
                    // target.
                    AIActionIntentDBHelper.SetAiDirectAttackIntent(
                        damageTargetEntityHandle,
                        intentTypeDirectAttack, 
                        abilityData, 
                        targetAlignmentDirectAttack, 
                        directTargetFilterMode, 
                        directForbidRecursiveTargeting,
                        directAttackIntentIsLocked, 
                        aiDirectAttackMaxRange,
                        aiDirectAttackNavigationMaxRange,
                        minRandomOffSetDirectAttack,
                        maxRandomOffSetDirectAttack, 
                        useAttackerPositionAsTarget,
                        ignoreLosAndPathingDirectAttack,
                        worldEngine, 
                        assetLibrary, 
                        worldState,
                        worldStateChanges);
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Failed to get SO for AbilityData with the given abilityDataId, when resetting range for AI direct attack intent. abilityDataId: {abilityDataIdDirectAttack}");
                }
            }
        }


        /// <summary>
        /// Turns Params into a DamageResult. The base amount comes from flatAmount or a rolled stat
        /// percentage; each Calculate step then stores one multiplier in hundredths (100 means no
        /// change). Increases are chained with carried remainders and rounded up once, reductions
        /// truncate, then dodge and the flat stat reduction apply. Every exit goes through
        /// FinalizeDamage.
        /// </summary>
        public static DamageResult GetDamage(Params parameters)
        {
            var unitCombatDbRo = parameters.unitCombatDbRo;
            var abilityDbRo = parameters.abilityDbRo;
            GlobalGameData globalGameData = parameters.assetLibrary?.GetOrLoadGlobalGameData();

            // Combat preview is detected from the engine; without an engine the calculation is
            // treated as real damage.
            var isCombatPreview = parameters.worldEngine != null && parameters.worldEngine.IsDoingCombatPreview;
            var combatPreviewDamageBreakdownWsc = isCombatPreview
                ? CreateWorldStateChangeDamageBreakdown(parameters)
                : null;

            // Owner and target presence are fixed once here; every Calculate step checks these
            // flags instead of re-querying the database, so an entity without combat data simply
            // contributes neutral multipliers.
            var damageBreakdown = new DamageBreakdown
            {
                BaseDamageAmount = 0,
                DamageAmount = 0,
                CritSuccess = false,
                DodgeSuccess = false,
                HasOwner = parameters.ownerEntityHandle.IsValid && unitCombatDbRo.GetHasEntity(parameters.ownerEntityHandle),
                HasTarget = parameters.targetEntityHandle.IsValid && unitCombatDbRo.GetHasEntity(parameters.targetEntityHandle),
            };

            // Finalize damage applies the logic that allows a target unit to take no damage (God mode)
            // and the additional damage modifier for the number of stacks.
            DamageResult FinalizeDamage()
            {
                // God mode zeroes damage unless the caller set ignoreGodMode or this is a combat
                // preview, so previews show what the unit would take without god mode.
                if (damageBreakdown.HasTarget && unitCombatDbRo.GetHasEntity(parameters.targetEntityHandle) 
                                                  && unitCombatDbRo.GetGodModeEnabled(parameters.targetEntityHandle)
                                                  && !parameters.ignoreGodMode
                                                  && !isCombatPreview)
                {
                    damageBreakdown.DamageAmount = 0;
                }
                // Stacks multiply the finished amount, e.g. 7 damage with numStacks 3 gives 21;
                // null or non-positive values leave it unchanged.
                if (parameters.numStacks is > 0)
                {
                    damageBreakdown.DamageAmount *= parameters.numStacks.Value;
                    damageBreakdown.StackCount = parameters.numStacks.Value;
                }
                // In preview, the completed breakdown is attached to the change created at the
                // start and added to the changes list, so the preview carries every intermediate
                // multiplier.
                if (isCombatPreview && combatPreviewDamageBreakdownWsc != null && parameters.worldStateChanges != null)
                {
                    combatPreviewDamageBreakdownWsc.DamageBreakdown = damageBreakdown;
                    parameters.worldStateChanges.Add(combatPreviewDamageBreakdownWsc);
                }
                return damageBreakdown.GetDamageResult();
            }

            // Start Damage - skip all damage calculations in the Boss Transition phase of a Boss.
            if (damageBreakdown.HasTarget && unitCombatDbRo.GetIsInBossPhaseTransition(parameters.targetEntityHandle))
            {
                // A boss in phase transition takes nothing: DamageAmount is still its initial 0,
                // and no base amount is rolled, so the personal RNG seed is not advanced.
                damageBreakdown.BossInPhaseTransition = true;
                return FinalizeDamage();
            }

            // The base amount is either the flat value or the owner's stat scaled by a random
            // percent; CalcAmount advances the owner's personal RNG seed when a world state is
            // present.
            damageBreakdown.DamageAmount = (parameters.useFlatAmount || parameters.dealLiteralFlatDamage) ? parameters.flatAmount : CalcAmount(parameters);
            damageBreakdown.BaseDamageAmount = damageBreakdown.DamageAmount;

            // Literal flat damage is dealt as is, before increases or decreases or mitigation.
            if (parameters.dealLiteralFlatDamage)
            {
                // Literal flat damage returns here, skipping every multiplier, dodge and the flat
                // reduction.
                damageBreakdown.IsLiteralFlatDamage = true;
                return FinalizeDamage();
            }

            // Recorded on the breakdown for inspection; CalculateBindingOnlyMultiplier and
            // CalculateIncomingDamageMultiplier read the flag from parameters directly.
            damageBreakdown.AllowDamageMult = parameters.allowDamageMult;

            // Calculate each set of multipliers.
            damageBreakdown = CalculateOutgoingDamageMultiplier(parameters, damageBreakdown, unitCombatDbRo, isCombatPreview, combatPreviewDamageBreakdownWsc, globalGameData);
            // The steps run in this fixed order and each one returns the updated struct, which
            // must be reassigned because DamageBreakdown is passed in and returned by value.
            damageBreakdown = CalculateBindingOnlyMultiplier(parameters, damageBreakdown, unitCombatDbRo, isCombatPreview, combatPreviewDamageBreakdownWsc, globalGameData);
            damageBreakdown = CalculateDirectAttackMultiplier(parameters, globalGameData, damageBreakdown, unitCombatDbRo);
            damageBreakdown = CalculateIncomingDamageMultiplier(parameters, damageBreakdown, globalGameData, unitCombatDbRo, isCombatPreview, combatPreviewDamageBreakdownWsc);
            damageBreakdown = CalculateCritDamageMultiplier(parameters, damageBreakdown, abilityDbRo, unitCombatDbRo);
            damageBreakdown = CalculateDistanceScalingMultiplier(parameters, damageBreakdown);
            // Runs last because it also decides DodgeSuccess, which zeroes the damage after all
            // multipliers have been applied.
            damageBreakdown = CalculateDamageReductionMultipliers(parameters, damageBreakdown, unitCombatDbRo, globalGameData, isCombatPreview, combatPreviewDamageBreakdownWsc);

            // Start Damage Calculation.
            var damageAfterIncreaseModifiers = damageBreakdown.DamageAmount;
            // Remainder holds the fractional part in hundredths of a point, carried from one
            // multiplier to the next so that chained percentages do not each truncate.
            var remainder = 0;
            // E.g. base 7 with outgoing 150 and binding 150: ggo gives 10 with remainder 50, then
            // 15 with remainder 75; the remaining multipliers at 100 keep 15 and 75, matching 7 ×
            // 1.5 × 1.5 = 15.75.
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.OutgoingDamageMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.BindingOnlyMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.DirectAttackMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.IncomingDamageMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.CriticalDamageMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.DistanceScaledMultiplier, ref remainder);
            // Round up at the end of increasing damage.
            if (remainder > 0)
            {
                // Any leftover fraction after the increases rounds up by one, so 15.75 becomes 16;
                // the remainder is reset so the reductions start with no carried fraction.
                damageAfterIncreaseModifiers += 1;
                remainder = 0;
            }
            damageBreakdown.ValueAfterIncreaseMultipliers = damageAfterIncreaseModifiers;
            // Reductions are chained the same way but their remainder is discarded, so they round
            // down, e.g. 16 at 70 percent is 11.2 and becomes 11.
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.DamageReductionMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.UncappedDamageReductionMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.ResistanceReductionMultiplier, ref remainder);
            ggo(ref damageAfterIncreaseModifiers, damageBreakdown.OutgoingDamageReductionMultiplier, ref remainder);
            // Dropping the fraction here is what makes the reduction phase truncate rather than
            // round up.
            remainder = 0;
            damageBreakdown.DamageAmount = damageAfterIncreaseModifiers;

            // Applied after any increases and decreases to damage, i.e. if you would be hit with 12 flat,
            // but you have the flat damage reduction stat, it will subtract the stat from the final number.
            if (damageBreakdown.DodgeSuccess)
            {
                // A dodge zeroes the damage only after the multipliers, so the breakdown still
                // records the multipliers that would have applied.
                damageBreakdown.DamageAmount = 0;
            }

            // Only hits that allow on-hitting procs get this reduction; it subtracts the target's
            // stat from the finished amount and floors at 0, e.g. 12 against 5 gives 7, and
            // against 20 gives 0 with 12 recorded as reduced.
            if (parameters.allowOnHittingProc && damageBreakdown.HasTarget)
            {
                var functionalStat = unitCombatDbRo.GetFunctionalStat(parameters.targetEntityHandle, "TWM45OpA");
                var damageAfterFlatReduction = Math.Max(damageBreakdown.DamageAmount - functionalStat, 0);
                damageBreakdown.AmountReducedByFlatDamageReductionStat = damageBreakdown.DamageAmount - damageAfterFlatReduction;
                damageBreakdown.DamageAmount = damageAfterFlatReduction;
            }

            // Finalize Damage
            return FinalizeDamage();
        }

        /// <summary>
        /// Sets DistanceScaledMultiplier from how far the target is from the owner. It stays 100
        /// unless ability data, world state, owner and target are all present, distance scaling is
        /// on and there is more than one segment.
        /// </summary>
        private static DamageBreakdown CalculateDistanceScalingMultiplier(Params parameters, DamageBreakdown damageBreakdown)
        {
            damageBreakdown.DistanceScaledMultiplier = 100;

            // Start Calculate DistanceScaledMultiplier - Bullets with this option added will have an increasing damage multiplier as they get
            // farther away. This will ONLY actually be applied when the damage is dealt to the unit,
            // not when bullets are resolving.
            if (parameters.abilityData != null && parameters.worldState != null && damageBreakdown.HasTarget && damageBreakdown.HasOwner)
            {
                var unitCombatDbRo = parameters.worldState.GetUnitCombatDBRo();
                var targetInfo = parameters.abilityData.GetTargetInfo();
                if (targetInfo.UseDistanceDamageScaling)
                {
                    var targetPosition =
                        parameters.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(parameters.targetEntityHandle);
                    var ownerPosition =
                        parameters.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(parameters.ownerEntityHandle);
                    // True when the multiplier falls with distance (max below min);
                    // GetAppliedScaledDistanceSegments uses the same test to flip the hit-radius
                    // adjustment.
                    var sign = targetInfo.ScaledMaxMultiplier < targetInfo.ScaledMinMultiplier;
                    var numSegments = targetInfo.NumSegments;

                    // we need to scale the damage based on distance
                    if (numSegments > 1)
                    {
                        // Segment index from GetAppliedScaledDistanceSegments, measured with the
                        // target's targeting radius.
                        var distance = GetAppliedScaledDistanceSegments(ownerPosition, targetPosition,
                            unitCombatDbRo.GetTargetingRadius(parameters.targetEntityHandle), targetInfo);
                        // Both ends are converted to whole percents, e.g. 1.0 and 2.0 become 100
                        // and 200.
                        var valueMin = (int)FixMath.Round(targetInfo.ScaledMinMultiplier * 100, false);
                        var multiplier = (int)FixMath.Round(targetInfo.ScaledMaxMultiplier * 100, false);

                        // we adjust by 100 since even with the min we still have damage from 100
                        var increment = (Fix)((sign
                            ? valueMin - multiplier
                            : multiplier - valueMin) / (numSegments - 1));
                        // With the falling direction the step is subtracted, so the result moves
                        // from the min value toward the max value either way.
                        var signValue = sign ? -1 : 1;
                        // E.g. min 1.0, max 2.0, three segments: step 50, so segment 0, 1 and 2
                        // give 100, 150 and 200; with min 2.0 and max 1.0 they give 200, 150 and
                        // 100.
                        damageBreakdown.DistanceScaledMultiplier = (int)FixMath.Round(
                            valueMin + (increment * distance * signValue), false);
                    }
                }
            }

            return damageBreakdown;
        }

        /// <summary>
        /// Turns owner-to-target distance into a whole segment count for distance scaling. Custom
        /// segments are percent-of-width thresholds that each lower the count once reached;
        /// otherwise the width is split evenly and nearer targets get larger counts. Returns 0 when
        /// NumSegments is 0 and is never negative.
        /// </summary>
        public static int GetAppliedScaledDistanceSegments(FixVec2 ownerPosition, FixVec2 targetPosition,
            Fix targetEntityHitRadius, TargetInfo.IReadonly targetInfo)
        {
            var targetInfoWidth = targetInfo.GetWidth();
            var numSegments = targetInfo.NumSegments;
            var sign = targetInfo.ScaledMaxMultiplier < targetInfo.ScaledMinMultiplier;
            if (numSegments == 0)
            {
                return 0;
            }

            // Normally the hit radius is subtracted so distance is measured to the target's edge;
            // when the multiplier falls with distance the negated radius is added instead.
            targetEntityHitRadius = sign ? targetEntityHitRadius * -1 : targetEntityHitRadius;

            // Example: owner 6 units from a target of radius 1 gives 5, or 7 in the falling case.
            var distance = (ownerPosition - targetPosition).GetMagnitude() -
                           targetEntityHitRadius;

            if (targetInfo.UseCustomSegments)
            {
                // Starts from the top segment and drops one for each custom threshold the distance
                // reaches, e.g. 3 segments, width 10, thresholds 30 and 60 (3 and 6 units):
                // distance 4 gives 1, distance 7 gives 0.
                var accumulatedDistance = numSegments - 1;
                foreach (var segment in targetInfo.CustomSegments)
                {
                    // Each custom segment value is a percent of the targeting width.
                    var distanceIncrement = (targetInfoWidth * segment) / 100;
                    if (distance >= distanceIncrement)
                    {
                        accumulatedDistance--;
                    }
                }

                return Math.Max(accumulatedDistance, 0);
            }
            else
            {
                // Even split, e.g. width 10 with 4 segments gives 2.5 per segment; distance 6
                // gives 4 minus ceiling 2.4, which is 1, while distance 0 gives 4 and anything
                // beyond the width gives 0.
                var distanceIncrement = targetInfoWidth / numSegments;
                return (int)FixMath.Max(numSegments - FixMath.Ceiling(distance / distanceIncrement), 0);
            }
        }

        /// <summary>
        /// Sets CriticalDamageMultiplier and CritSuccess. The crit decision is not rolled here; it
        /// is read from the ability in use, or its parent, as already decided, so this only turns a
        /// decided crit into a multiplier.
        /// </summary>
        private static DamageBreakdown CalculateCritDamageMultiplier(Params parameters, DamageBreakdown damageBreakdown, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            damageBreakdown.CriticalDamageMultiplier = 100;
            // Start Calculate CritDamage Multipliers.
            if(damageBreakdown.HasOwner && parameters.allowCrit && !damageBreakdown.DodgeSuccess && parameters.worldState != null)
            {
                // The parent ability is checked only if the lookup for the ability itself fails; a
                // lookup that succeeds with false means no crit.
                var ownerWillCrit = 
                    (abilityDbRo.TryGetAbilityInUseWillCrit(parameters.ownerEntityHandle, parameters.abilityInUseHandle, out var willCrit, false)
                     || abilityDbRo.TryGetAbilityInUseWillCrit(parameters.ownerEntityHandle, parameters.parentAbilityInUseHandle, out willCrit, false)) && willCrit;
                if (ownerWillCrit)
                {
                    damageBreakdown.AdditionalCritDamageParam = parameters.additionalCritDamage;
                    var functionalStat = unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, "3FXVvW6T");
                    functionalStat += parameters.additionalCritDamage;
                    functionalStat = Math.Max(functionalStat, 0);
                    // E.g. crit stat 50 plus 25 extra gives 175; if their sum is 0 or below, the
                    // crit still counts but the multiplier stays 100.
                    damageBreakdown.CriticalDamageMultiplier = functionalStat > 0 ? 100 + functionalStat : 100;
                    damageBreakdown.CritSuccess = true;
                }
            }
            // End Calculate Crit Damage.

            return damageBreakdown;
        }

        /// <summary>
        /// Fills the four reduction multipliers and the dodge flag. Without a target all four are
        /// 100 and no dodge is checked. Each reduction is stored as 100 minus a percent, so a 30
        /// stat becomes 70 and shrinks damage to 70 percent in the chain.
        /// </summary>
        private static DamageBreakdown CalculateDamageReductionMultipliers(Params parameters, DamageBreakdown damageBreakdown, UnitCombatDB.IReadonly unitCombatDbRo, GlobalGameData globalGameData, bool isCombatPreview, WorldStateChangeDamageBreakdown combatPreviewDamageBreakdownWsc)
        {
            // Start Calculate Damage Reduction from Resistances.
            if (!damageBreakdown.HasTarget)
            {
                damageBreakdown.DamageReductionMultiplier = 100;
                damageBreakdown.UncappedDamageReductionMultiplier = 100;
                damageBreakdown.ResistanceReductionMultiplier = 100;
                damageBreakdown.OutgoingDamageReductionMultiplier = 100;
                return damageBreakdown;
            }

            var team = unitCombatDbRo.GetTeam(parameters.targetEntityHandle);
            // Clamped to 0..100, so this reduction can at most zero the damage and never increases
            // it.
            var damageReductionViaStat = unitCombatDbRo.GetFunctionalStat(parameters.targetEntityHandle, "3TCx0XPg");
            damageReductionViaStat = Math.Clamp(damageReductionViaStat, 0, 100);
            damageBreakdown.DamageReductionMultiplier = 100 - damageReductionViaStat;

            // Clamped to 0..100 as well, e.g. a stat of 140 gives a multiplier of 0.
            var uncappedDamageReductionViaStat = unitCombatDbRo.GetFunctionalStat(parameters.targetEntityHandle, "pq6hlsOe");
            var uncappedDamageReductionClamped = (int)FixMath.Clamp(uncappedDamageReductionViaStat, 0, 100); // Note: this caps the overall reduction from this stat to 100.
            damageBreakdown.UncappedDamageReductionMultiplier = 100 - uncappedDamageReductionClamped;

            // Any additional damage resistance must be applied via SO data.
            damageBreakdown.ResistanceReductionMultiplier = 0;
            if (globalGameData != null)
            {
                foreach (var resistanceEntry in globalGameData.GetStatTagData().ResistanceTagEntries)
                {
                    // Sums the target's non-negative resistance stats for every resistance entry
                    // whose tag the hit carries; in preview each one is also listed by name.
                    if (parameters.matchingTags.Contains(resistanceEntry.GetActionTag().Guid))
                    {
                        var stat = resistanceEntry.GetStatData();
                        var functionalStat = unitCombatDbRo.GetFunctionalStat(parameters.targetEntityHandle, stat.Guid);
                        functionalStat = Math.Max(functionalStat, 0);
                        damageBreakdown.ResistanceReductionMultiplier += functionalStat;

                        if (isCombatPreview && combatPreviewDamageBreakdownWsc != null)
                        {
                            combatPreviewDamageBreakdownWsc.DamageReductionStats.Add((stat.NameKey, functionalStat));
                        }
                    }
                }
            }
            // E.g. two matching resistances of 10 and 15 give 75.
            damageBreakdown.ResistanceReductionMultiplier = 100 - damageBreakdown.ResistanceReductionMultiplier;
            // End Calculate Damage Reduction via Resistances.

            // Start Dodge Check.
            if (parameters.abilityData != null)
            {
                var rangeMode = parameters.abilityData.GetTargetInfo().GetRangeMode();
                var isDirectAttack = rangeMode == RangeMode.DirectUnit || rangeMode == RangeMode.DirectUnitIgnoreRange;
                // Dodge is possible only if the caller allows it and the hit is a direct-unit
                // attack or the target is on the enemy team.
                var allowDodge = parameters.allowDodge && (isDirectAttack || team == Team.Enemy);
                // Any positive value of the target's stat makes the dodge succeed; there is no
                // roll, so the same hit is dodged every time while the stat is positive.
                if (damageBreakdown.HasTarget 
                    && allowDodge
                    && parameters.worldState != null 
                    && unitCombatDbRo.GetFunctionalStat(parameters.targetEntityHandle, "e9vCI1hn") > 0)
                {
                    damageBreakdown.DodgeSuccess = true;
                }
            }
            // End Dodge Check.

            // Start Outgoing Damage Reduction.
            damageBreakdown.OutgoingDamageReductionMultiplier = 100;
            if (damageBreakdown.HasOwner && damageBreakdown.HasOwner && damageBreakdown.DamageAmount > 0)
            {
                var outgoingDamageReductionStatValue = unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, "0QnywPkl");
                // E.g. an owner stat of 20 gives 80; zero or negative values leave 100. It is
                // skipped when the base damage is 0.
                if (outgoingDamageReductionStatValue > 0)
                {
                    // This is a flat reduction from Damage Increases and is equal to 100 - the statValue.
                    damageBreakdown.OutgoingDamageReductionMultiplier = 100 - outgoingDamageReductionStatValue;
                }
            }

            return damageBreakdown;
        }

        /// <summary>
        /// Builds IncomingDamageMultiplier from three parts: status bonuses the owner has against
        /// effects on the target, the target's incoming-damage stat, and tag weaknesses. All stay
        /// 100 unless damage multipliers are allowed and global data is loaded.
        /// </summary>
        private static DamageBreakdown CalculateIncomingDamageMultiplier(Params parameters, DamageBreakdown damageBreakdown,
            GlobalGameData globalGameData, UnitCombatDB.IReadonly unitCombatDbRo, bool isCombatPreview, WorldStateChangeDamageBreakdown combatPreviewDamageBreakdownWsc)
        {
            var statusEffectDbRo = parameters.worldStateRo.GetStatusEffectDBRo();
            damageBreakdown.StatusDamageMultiplier = 100;
            damageBreakdown.IncomingDamageMultiplier = 100;
            damageBreakdown.WeaknessMultiplier = 100;
            if (parameters.allowDamageMult && globalGameData != null)
            {
                if (damageBreakdown.HasOwner && damageBreakdown.HasTarget)
                {
                    // For each global status bonus the owner holds, a matching status effect on
                    // the target compounds the multiplier once; the break stops duplicates of the
                    // same effect from applying it again.
                    foreach (var statusDamageBonus in globalGameData.GetGlobalStatusDamageBonusesData().Entries)
                    {
                        var numberOfStatusDamageBonus = unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, statusDamageBonus.StatData.Guid);
                        if (numberOfStatusDamageBonus > 0)
                        {
                            foreach (var statusEffect in statusEffectDbRo.GetStatusEffects(parameters.targetEntityHandle))
                            {
                                if (statusEffect.StatusDataId == statusDamageBonus.RequiredStatusEffectData.Guid)
                                {
                                    // Compounds rather than adds, e.g. bonuses of 20 and 10 give
                                    // 100 × 1.2 = 120, then 132.
                                    damageBreakdown.StatusDamageMultiplier = (int)FixMath.Round(damageBreakdown.StatusDamageMultiplier * (1 + Fix.Ratio(numberOfStatusDamageBonus, 100)), false);
                                    if (isCombatPreview && combatPreviewDamageBreakdownWsc != null)
                                    {
                                        combatPreviewDamageBreakdownWsc.StatusDamageBonuses.Add((statusDamageBonus.StatData.name, numberOfStatusDamageBonus));
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // The ability's own status bonuses compound onto the same multiplier as the
                    // global ones.
                    if (parameters.abilityData != null)
                    {
                        foreach (var statusDamageBonus in parameters.abilityData.StatusDamageBonuses)
                        {
                            var numberOfStatusDamageBonus = unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, statusDamageBonus.StatData.Guid);
                            if (numberOfStatusDamageBonus > 0)
                            {
                                foreach (var statusEffect in statusEffectDbRo.GetStatusEffects(parameters.targetEntityHandle))
                                {
                                    if (statusEffect.StatusDataId == statusDamageBonus.RequiredStatusEffectData.Guid)
                                    {
                                        damageBreakdown.StatusDamageMultiplier = (int)FixMath.Round(damageBreakdown.StatusDamageMultiplier * (1 + Fix.Ratio(numberOfStatusDamageBonus, 100)), false);
                                        if (isCombatPreview && combatPreviewDamageBreakdownWsc != null)
                                        {
                                            combatPreviewDamageBreakdownWsc.StatusDamageBonuses.Add((statusDamageBonus.StatData.NameKey, numberOfStatusDamageBonus));
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Without a target this leaves the multiplier at the status value, which is 100
                // because the status bonuses also need a target.
                damageBreakdown.IncomingDamageMultiplier = damageBreakdown.StatusDamageMultiplier;
                if (damageBreakdown.HasTarget)
                {
                    var incomingDamageStatValue = Math.Max(unitCombatDbRo.GetFunctionalStat(parameters.targetEntityHandle, "FtBty9sm"), 0);
                    // Negative stat values are floored at 0, so this can only raise damage, e.g.
                    // 132 with a stat of 10 gives 145.
                    damageBreakdown.IncomingDamageMultiplier = (int)FixMath.Round(damageBreakdown.IncomingDamageMultiplier * Fix.Ratio(100+incomingDamageStatValue, 100), false);
                    if (isCombatPreview && combatPreviewDamageBreakdownWsc != null)
                    {
                        combatPreviewDamageBreakdownWsc.IncomingDamageMultiplierStat = incomingDamageStatValue;
                    }

                    // Each matching weakness with a positive stat compounds the weakness
                    // multiplier by 1 plus the stat percent, times that entry's damage multiplier.
                    foreach (var weaknessEntry in globalGameData.GetStatTagData().WeaknessTagEntries)
                    {
                        if (parameters.matchingTags.Contains(weaknessEntry.GetActionTag().Guid))
                        {
                            var stat = weaknessEntry.GetStatData();
                            var functionalStat = Math.Max(unitCombatDbRo.GetFunctionalStat(parameters.targetEntityHandle, stat.Guid), 0);
                            if (functionalStat > 0)
                            {
                                damageBreakdown.WeaknessMultiplier = (int)FixMath.Round(damageBreakdown.WeaknessMultiplier * (1 + Fix.Ratio(functionalStat, 100)) * weaknessEntry.GetDamageMultiplier(), false);
                            }
                            if (isCombatPreview && combatPreviewDamageBreakdownWsc != null && functionalStat > 0)
                            {
                                combatPreviewDamageBreakdownWsc.WeaknessStats.Add((stat.NameKey, functionalStat));
                            }
                        }
                    }
                    // Combines the two in hundredths, e.g. 132 and a weakness of 150 give 198.
                    damageBreakdown.IncomingDamageMultiplier =
                        (int)FixMath.Round(Fix.Ratio(damageBreakdown.IncomingDamageMultiplier * damageBreakdown.WeaknessMultiplier, 100), false);
                }
            }
            return damageBreakdown;
        }

        /// <summary>
        /// For direct-unit attacks only, looks up the difficulty-based multiplier from run
        /// difficulty, challenge run and the number of friendly players in the owner's combat zone,
        /// and records those inputs on the breakdown.
        /// </summary>
        private static DamageBreakdown CalculateDirectAttackMultiplier(Params parameters, GlobalGameData globalGameData, DamageBreakdown damageBreakdown, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            damageBreakdown.DirectAttackMultiplier = 100;
            // Start Calculate Direct Attack Damage Multiplier.
            var assetLibrary = parameters.assetLibrary;
            var worldGenerationDbRo = parameters.worldState?.GetWorldGenerationDBRo();

            // Any missing input leaves the multiplier at 100 rather than failing.
            if (globalGameData != null && damageBreakdown.HasOwner && parameters.abilityData != null && assetLibrary != null &&
                worldGenerationDbRo != null)
            {
                var rangeMode = parameters.abilityData.GetTargetInfo().GetRangeMode();
                if (rangeMode == RangeMode.DirectUnit || rangeMode == RangeMode.DirectUnitIgnoreRange)
                {
                    damageBreakdown.RunDifficultyLevel = parameters.worldStateRo.GetWorldGenerationDBRo().GetRunDifficultyLevel();
                    damageBreakdown.IsRanked = parameters.worldStateRo.GetWorldGenerationDBRo().GetIsRankedRun();
                    damageBreakdown.NumFriendlyPlayers =  unitCombatDbRo.GetNumFriendlyPlayersInCombatZone(unitCombatDbRo.GetCombatZoneEntityHandle(parameters.ownerEntityHandle));
                    var directAttackMultiplier = DifficultyHelper.GetEnemyDirectAttackMultiplier(assetLibrary, damageBreakdown.RunDifficultyLevel, worldGenerationDbRo.GetChallengeRunDataGuid(), damageBreakdown.NumFriendlyPlayers);
                    // Converted to whole percent, e.g. 1.25 becomes 125.
                    damageBreakdown.DirectAttackMultiplier = (int)FixMath.Round(directAttackMultiplier * 100, false);
                }
            }
            // End Calculate Direct Attack Damage Multiplier.
            return damageBreakdown;
        }

        // Applies the Outgoing Damage Modifier as well as the outgoing stat tag modifiers.
        // These are the source of most damage modifiers.
        private static DamageBreakdown CalculateOutgoingDamageMultiplier(Params parameters,
            DamageBreakdown damageBreakdown, UnitCombatDB.IReadonly unitCombatDbRo, bool isCombatPreview, WorldStateChangeDamageBreakdown combatPreviewDamageBreakdownWsc, GlobalGameData globalGameData)
        {
            // Additive: 100 plus the owner's general damage stat plus, for each tag the hit
            // carries, the owner's tag stat times the tag's multiplier in percent. Unlike the
            // binding-only step it does not depend on allowDamageMult.
            damageBreakdown.OutgoingDamageMultiplier = 100;
            if (!damageBreakdown.HasOwner || globalGameData == null)
            {
                return damageBreakdown;
            }
            var damageModifierStatValue = unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, "pvw9uUnH");
            // Negative values add nothing, though the preview still lists the raw value.
            damageBreakdown.OutgoingDamageMultiplier += Math.Max(damageModifierStatValue, 0);

            if (isCombatPreview && combatPreviewDamageBreakdownWsc != null)
            {
                combatPreviewDamageBreakdownWsc.OutGoingMultiplierStats.Add(("Damage Multiplier (pvw9uUnH)", damageModifierStatValue));
            }

            foreach (var tag in globalGameData.GetStatTagData().StatTagEntries)
            {
                if (parameters.matchingTags.Contains(tag.GetActionTag().Guid))
                {
                    var stat = tag.GetStatData();
                    var functionalStat = unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, stat.Guid);
                    functionalStat = Math.Max(functionalStat, 0);
                    // E.g. stat 20 and a tag stat of 10 with a 0.1 multiplier give 100 + 20 + 10 ×
                    // 10 = 220.
                    damageBreakdown.OutgoingDamageMultiplier += functionalStat * (int)FixMath.Round(tag.GetDamageMultiplier() * 100, false);

                    if (isCombatPreview && combatPreviewDamageBreakdownWsc != null)
                    {
                        combatPreviewDamageBreakdownWsc.OutGoingMultiplierStats.Add((stat.NameKey, functionalStat));
                    }
                }
            }

            return damageBreakdown;
        }

        // Applies damage modifiers that only appear on certain bullets, cards, and triggered effects and are least prolific
        // out of all other damage modifiers.
        private static DamageBreakdown CalculateBindingOnlyMultiplier(Params parameters, DamageBreakdown damageBreakdown, UnitCombatDB.IReadonly unitCombatDbRo, bool isCombatPreview, WorldStateChangeDamageBreakdown combatPreviewDamageBreakdownWsc, GlobalGameData globalGameData)
        {
            // Compounds one factor per binding-only stat the owner has, independent of the hit's
            // tags; stays 100 when multipliers are disallowed, there is no owner or global data is
            // missing.
            damageBreakdown.BindingOnlyMultiplier = 100;
            if (!parameters.allowDamageMult || !damageBreakdown.HasOwner || globalGameData == null)
            {
                return damageBreakdown;
            }

            foreach (var tag in globalGameData.GetStatTagData().BindingOnlyMultiplierStats)
            {
                var stat = tag.GetStatData();
                var functionalStat = unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, stat.Guid);
                functionalStat = Math.Max(functionalStat, 0);

                if (functionalStat != 0)
                {
                    // E.g. a stat of 2 with a 0.25 multiplier gives 1.5, taking 100 to 150; a
                    // second of 1 with 0.1 gives 165.
                    var multiplier = (Fix)1 + (functionalStat * tag.GetDamageMultiplier());
                    damageBreakdown.BindingOnlyMultiplier = (int)FixMath.Round(
                        damageBreakdown.BindingOnlyMultiplier * multiplier, false);

                    if (isCombatPreview && combatPreviewDamageBreakdownWsc != null)
                    {
                        combatPreviewDamageBreakdownWsc.BindingOnlyMultiplierStats.Add((stat.name, functionalStat, tag.GetDamageMultiplier(), multiplier - 1));
                    }
                }
            }
            return damageBreakdown;
        }

        /// <summary>
        /// Creates the preview change with attacker, target and names; GetDamage fills in its
        /// breakdown at the end of the calculation. It reads names from actionData, so a preview
        /// needs action data.
        /// </summary>
        private static WorldStateChangeDamageBreakdown CreateWorldStateChangeDamageBreakdown(Params parameters)
        {
            var wsc = new WorldStateChangeDamageBreakdown
            {
                TargetHandle = parameters.targetEntityHandle,
                AttackerHandle = parameters.ownerEntityHandle
            };

            if (parameters.abilityData != null)
            {
                wsc.AbilityDataName = parameters.abilityData.name;
                wsc.AbilityDataDebugName = parameters.abilityData.DebugName;
            }

            wsc.ActionDataName = parameters.actionData.name;
            wsc.ActionDataDebugName = parameters.actionData.DebugName;

            return wsc;
        }

        /// <summary>
        /// Writes a computed amount into the target's shield and HP and then raises every follow-up
        /// event: the damage change, procs in a fixed order, mana gains, near-death handling, boss
        /// phase start and player records. Dead or near-death targets are left untouched. It takes
        /// the crit and dodge flags from the caller rather than recomputing them.
        /// </summary>
        public static void ApplyDamage(int damageAmount, bool isCriticalHit, bool wasDodged, Params parameters,
            WorldEngine worldEngine, PlayerRecordUpdateParameters playerRecordUpdateParams,
            WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, worldEngine.IsWorldCommandQueueEmpty());

            if (damageAmount < 0)
            {
                Log.Info(LogGroups.Gameplay, "Attempting to apply damage with negative value. Clamping to zero.");
            }

            // Negative input is logged and clamped, so a damage call can never heal.
            damageAmount = Math.Max(damageAmount, 0);
            if (parameters.worldState == null)
            {
                Log.Error(LogGroups.Gameplay, "WorldState was null");
                return;
            }

            if (parameters.assetLibrary == null)
            {
                Log.Error(LogGroups.Gameplay, "AssetLibrary was null");
                return;
            }

            if (parameters.targetEntityHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameplay, "Invalid target entity handle. Unable to apply damage. Exiting early.");
                return;
            }

            WorldState worldState = parameters.worldState;
            UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
            AIActionIntentDB aiActionIntentDb = worldState.GetAIActionIntentDB();
            CharacterClassDB characterClassDb = worldState.GetCharacterClassDB();
            UnitResourceDB unitResourceDb = worldState.GetUnitResourceDB();
            AIActionIntentDB.IReadonly aiActionIntentDbRo = worldState.GetAIActionIntentDBRo();
            ScriptableObjectDB.IReadonly scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();
            WorldStateNavigation.IReadonly navigationRo = worldEngine.GetNavigationRo();
            AssetLibrary assetLibrary = parameters.assetLibrary;
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // A target that is dead or already near death takes nothing and fires no procs or
            // records.
            if (unitCombatDb.GetIsDead(parameters.targetEntityHandle) || unitCombatDb.GetIsNearDeath(parameters.targetEntityHandle))
            {
                return;
            }

            // A boss mid-transition still goes through the steps below, but with zero damage, so
            // its procs fire with a 0 amount.
            if (parameters.targetEntityHandle.IsValid && unitCombatDb.GetHasEntity(parameters.targetEntityHandle) && unitCombatDb.GetIsInBossPhaseTransition(parameters.targetEntityHandle))
            {
                damageAmount = 0;
            }

            // Snapshot of HP and shield before the hit; old values feed the change record and the
            // shield-depleted check.
            var hpEnergyShield = UnitCombatDBHelper.GetHpEnergyShieldStats(parameters.targetEntityHandle, unitCombatDb);
            var hp = hpEnergyShield.hp;
            var es = hpEnergyShield.energyShield;
            var oldHp = hp;
            var oldEs = es;
            var tempEs = es;
            var tempDamageAmount = damageAmount;
            var damageAbsorbedByShield = 0;
            var originalDamageAmount = damageAmount;
            // The shield absorbs first, e.g. 30 damage into a 10 shield absorbs 10, leaves 20 for
            // HP and a shield of 0; ignoreShield sends all 30 to HP and leaves the shield as it
            // was.
            if (damageAmount > 0 && !parameters.ignoreShield)
            {
                damageAbsorbedByShield = Math.Min(tempDamageAmount, tempEs);
                tempDamageAmount -= damageAbsorbedByShield;
                tempEs -= damageAbsorbedByShield;
            }
            // HP never goes below 0 here; the floors below may raise it again.
            var newHp = Math.Max(hp - tempDamageAmount, 0);
            var maxHp = UnitCombatDBHelper.GetUnitMaxHealth(parameters.targetEntityHandle, unitCombatDb);
            // Checked with the pre-floor HP, so crossing a phase threshold by a large hit still
            // starts the transition; the check itself clears intents and marks the boss as
            // transitioning.
            var checkPhase = CheckPhaseState(parameters, worldEngine, worldStateChanges, scriptableObjectDbRo,
                assetLibrary, hp, maxHp, newHp, worldBoardDbRo, aiActionIntentDb, worldState);
            if (checkPhase)
            {
                // On a phase start, HP is set to the next phase's threshold instead of the
                // computed value, so excess damage past the threshold is dropped.
                newHp = ClampPhaseHp(parameters, scriptableObjectDbRo, assetLibrary, maxHp, hp);
                tempDamageAmount = Math.Max(hp - newHp, 0);
                // The reported damage is the HP actually lost plus the full previous shield,
                // unless ignoreShield was set.
                damageAmount = tempDamageAmount + (parameters.ignoreShield ? 0 : es);

                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                    ProcType.OnBossTriggeredPhase, 0, parameters.matchingTags, false, worldEngine: worldEngine,
                    worldState, assetLibrary, worldStateChanges, false);
            }

            var hpClampToShieldStat = unitCombatDb.GetFunctionalStat(parameters.targetEntityHandle, "UDoEpC6j");
            var hpClampToMaxHpPercent = newHp;
            if (hpClampToShieldStat > 0)
            {
                // Floor as a percent of max HP, at least 1, e.g. max 200 with a stat of 25 keeps
                // the unit at 50 or above.
                hpClampToMaxHpPercent = Math.Max((maxHp * hpClampToShieldStat) / 100, 1);
            }
            var nearDeathModifierStat = unitCombatDb.GetFunctionalStat(parameters.targetEntityHandle, "frNtAO1z");
            bool wasKilled = false;
            if (nearDeathModifierStat > 0)
            {
                // The unit counts as killed only when this hit crosses the stat value from above,
                // e.g. stat 10, HP 30 to 8; HP already at or below the value does not count again.
                if (hp > nearDeathModifierStat && newHp <= nearDeathModifierStat)
                {
                    wasKilled = true;
                }

                // The near-death value replaces the percent floor, so with both stats present only
                // the near-death value limits HP.
                hpClampToMaxHpPercent = nearDeathModifierStat;
            }

            // Modifiers can only clamp to more than 1 HP
            if (newHp < hpClampToMaxHpPercent)
            {
                // HP is raised to the floor and the damage figures are recomputed from it, e.g. HP
                // 80 taking 60 with a 50 floor ends at 50 with 30 lost.
                newHp = hpClampToMaxHpPercent;
                tempDamageAmount = Math.Max(hp - newHp, 0);
                damageAmount = tempDamageAmount + (parameters.ignoreShield ? 0 : es);
            }

            var unitTeam = unitCombatDb.GetTeam(parameters.targetEntityHandle);
            var combatZoneHandle = unitCombatDb.GetCombatZoneEntityHandle(parameters.targetEntityHandle);
            var unitIsFriendlyWithNoCz = !combatZoneHandle.IsValid && unitTeam == Team.Friendly;
            var combatInProgress = CombatZoneDBHelper.IsInActiveCombat(parameters.targetEntityHandle, unitCombatDb, combatZoneDbRo);

            if (unitIsFriendlyWithNoCz)
            {
                // A friendly unit outside any combat zone is kept at 1 HP or more, e.g. 5 HP
                // taking 9 ends at 1.
                newHp = Math.Max(newHp, 1);
            }

            if (unitTeam == Team.Friendly)
            {
                // Friendly losses are capped by the HP the unit had; enemy totals add the HP-side
                // damage, and shield absorption is excluded from both.
                var combatHpLost = Math.Min(tempDamageAmount, oldHp); // if hp is at 0, we say we lost 0, instead of tempDamageAmount
                unitCombatDb.AddCombatHealthLost(combatHpLost);
            }
            else if (unitTeam == Team.Enemy)
            {
                unitCombatDb.AddDamageDealtToEnemiesThisTurn(tempDamageAmount);
            }
            // Stores the new HP, the remaining shield and the pre-hit HP, then records the
            // attacker that ProcNearlyDeadStatusEffects later reads as the default killer.
            unitCombatDb.SetStat(parameters.targetEntityHandle, "nJj1wHLS", newHp);
            unitCombatDb.SetStat(parameters.targetEntityHandle, "A3xbQ1as", tempEs);
            unitCombatDb.SetStat(parameters.targetEntityHandle, "qgVhjeco", oldHp);
            unitCombatDb.SetMostRecentAttackerHandle(parameters.targetEntityHandle, parameters.ownerEntityHandle);

            // Units already at 0 HP get no damage change and no health orb check, but the procs
            // below still run.
            if (oldHp != 0)
            {
                var oldHpEnergyShield = new HpEnergyShield
                {
                    hp = oldHp,
                    energyShield = oldEs,
                    maxHp = hpEnergyShield.maxHp
                };
                var newHpEnergyShield = new HpEnergyShield
                {
                    hp = newHp,
                    energyShield = tempEs,
                    maxHp = hpEnergyShield.maxHp
                };
                // The change carries both before and after values so consumers can compute HP and
                // shield deltas themselves.
                worldStateChanges.Add(new WorldStateChangeDamageUnit(
                    parameters.ownerEntityHandle,
                    parameters.targetEntityHandle,
                    unitTeam,
                    combatInProgress,
                    damageAmount,
                    oldHpEnergyShield,
                    newHpEnergyShield,
                    isCriticalHit,
                    wasDodged,
                    parameters.ignoreShield,
                    setActionData: parameters.actionData,
                    setAbilityData: parameters.abilityData,
                    setStatusEffectData: parameters.statusEffectData,
                    setLootableData: parameters.lootableData,
                    setContext: GameplayChangeContext.DamageResolution));
                HealthOrbHelper.CheckQueueSpawnHealthOrbOnDamage(parameters.ownerEntityHandle, parameters.targetEntityHandle, oldHp, 
                    worldEngine, worldState, assetLibrary);
            }
            else
            {
                Log.Info(LogGroups.Gameplay, $"Unit {parameters.targetEntityHandle} would take damage, but is already at 0 HP");
            }

            if (!wasDodged)
            {
                // Damage-done procs get the original incoming amount negated, before shield or
                // floors, and fire on both sides whenever the hit was not dodged, even if the
                // shield took all of it.
                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                    ProcType.OnDamageDoneToUnit, -originalDamageAmount, parameters.matchingTags, false, worldEngine,
                    worldState, assetLibrary, worldStateChanges, true);

                if (parameters.ownerEntityHandle.IsValid)
                {
                    CombatEngineHelper.ProcAllStatusEffects(parameters.ownerEntityHandle, parameters.targetEntityHandle,
                        ProcType.OnDamageDoneByUnit, -originalDamageAmount, parameters.matchingTags, false, worldEngine,
                        worldState, assetLibrary, worldStateChanges, true);
                }
            }

            // On-hit procs fire only for undodged hits that allow them; crit procs fire in both
            // directions before OnBeingHit.
            if (!wasDodged && parameters.allowOnHittingProc)
            {
                CombatEngineHelper.ProcAllStatusEffects(parameters.ownerEntityHandle, parameters.targetEntityHandle, 
                    ProcType.OnHitting, originalDamageAmount, parameters.matchingTags, false, worldEngine, worldState, assetLibrary,
                    worldStateChanges, true);

                if (isCriticalHit)
                {
                    CombatEngineHelper.ProcAllStatusEffects(parameters.ownerEntityHandle, parameters.targetEntityHandle, 
                        ProcType.OnCrit, 0, parameters.matchingTags, false, worldEngine, worldState, assetLibrary,
                        worldStateChanges, true);
                    CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                        ProcType.OnBeingCrit, 0, parameters.matchingTags, false, worldEngine, worldState, assetLibrary,
                        worldStateChanges, true);
                }

                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                    ProcType.OnBeingHit, originalDamageAmount, parameters.matchingTags, false, worldEngine, worldState, assetLibrary,
                    worldStateChanges, true);

                // An unlocked direct-attack unit switches its direct target to the attacker and
                // turns toward the attacker's board position.
                if (!unitCombatDb.GetDirectTargetIsLocked(parameters.targetEntityHandle) &&
                    aiActionIntentDbRo.IntentIsDirectAttack(parameters.targetEntityHandle))
                {
                    unitCombatDb.SetDirectTargetEntityHandle(parameters.targetEntityHandle, parameters.ownerEntityHandle);

                    AIMoveHelper.RotateUnit(parameters.targetEntityHandle, worldBoardDbRo.GetEntityPosition(parameters.ownerEntityHandle), worldEngine, worldState, worldStateChanges);
                }
            }


            // A dodging player gets a player record update, and the dodge procs fire for any unit.
            if (wasDodged)
            {
                if (parameters.targetEntityHandle.IsValid && UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDb, parameters.targetEntityHandle))
                {
                    PlayerRecordHelper.UpdatePlayerRecord(parameters.targetEntityHandle, "xpWjkqEa", worldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges, true);
                }
                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                    ProcType.OnDodging, 0, parameters.matchingTags, false, worldEngine, worldState, assetLibrary,
                    worldStateChanges, true);
            }

            // HP-change procs fire only when HP actually dropped. Hits fully absorbed by the
            // shield, or reduced to 0, fire OnHitDamageFullyMitigated below instead.
            if (tempDamageAmount > 0)
            {
                var negDamageDealt = -tempDamageAmount;
                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                    ProcType.OnHealthAmountChanged, negDamageDealt, parameters.matchingTags, false, worldEngine, worldState, assetLibrary,
                    worldStateChanges, true);

                // Losing HP counts as becoming idle for a friendly unit outside active combat, or
                // during the player turn when the unit is not executing an ability.
                if (unitCombatDb.GetTeam(parameters.targetEntityHandle) == Team.Friendly && (!combatInProgress || (combatZoneDbRo.GetTurnPhase(combatZoneHandle)
                    .IsPlayerTurn() && abilityDbRo.GetAbilityBeingExecuted(parameters.targetEntityHandle) == string.Empty)))
                {
                    CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.targetEntityHandle,
                        ProcType.OnBecomingIdle, 0, (IReadOnlyList<ActionTagData>)null, true, worldEngine, worldState,
                        assetLibrary, worldStateChanges, null, false);
                }
            }

            // Covers hits where no HP was lost, including dodges, full shield absorption and zero
            // damage, but only for hits that allow on-hitting procs.
            if (tempDamageAmount <= 0 && parameters.allowOnHittingProc)
            {
                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                    ProcType.OnHitDamageFullyMitigated, tempDamageAmount, parameters.matchingTags, false, worldEngine, worldState,
                    assetLibrary, worldStateChanges, true);
            }

            // Fires on every applied hit, after the HP-change procs.
            CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle,
                ProcType.HPUpdateCheckpoint, 0, parameters.matchingTags, false, worldEngine, worldState, assetLibrary,
                worldStateChanges, true);

            // Fires only on the transition from a non-zero shield to 0; ignoreShield hits never
            // change the shield, so they never fire it.
            if (tempEs == 0 && oldEs != 0)
            {
                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, parameters.ownerEntityHandle, ProcType.OnEnergyShieldDepleted,
                    0, parameters.matchingTags, false, worldEngine, worldState, assetLibrary, worldStateChanges, true);
            }

            // The owner gains a flat amount of mana per hit equal to its stat, independent of
            // damage dealt, dodge or shield; self-damage and owners without a character class gain
            // nothing.
            if (characterClassDb.GetHasEntity(parameters.ownerEntityHandle) &&
                parameters.ownerEntityHandle != parameters.targetEntityHandle)
            {
                var damageDealLifeSteal = unitCombatDb.GetFunctionalStat(parameters.ownerEntityHandle,
                    "APX0UD7I");
                if (damageDealLifeSteal != 0)
                {
                    UnitResourceDBHelper.AddResource(unitResourceDb, unitCombatDb, parameters.ownerEntityHandle,
                        ResourceType.ManaPoints, damageDealLifeSteal, false, GameplayChangeContext.DamageResolution, worldStateChanges);
                }
            }

            // The target gets the same kind of flat mana gain from its own stat when hit by
            // someone else.
            if (characterClassDb.GetHasEntity(parameters.targetEntityHandle) &&
                parameters.ownerEntityHandle != parameters.targetEntityHandle)
            {
                var damageTakenLifeSteal = unitCombatDb.GetFunctionalStat(parameters.targetEntityHandle,
                    "HNbnAABg");
                if (damageTakenLifeSteal != 0)
                {
                    UnitResourceDBHelper.AddResource(unitResourceDb, unitCombatDb, parameters.targetEntityHandle,
                        ResourceType.ManaPoints, damageTakenLifeSteal, false, GameplayChangeContext.DamageResolution, worldStateChanges);
                }
            }

            // The first recorded cause of death is kept; later hits on an already dead or killed
            // unit do not overwrite it.
            if ((unitCombatDb.GetIsDead(parameters.targetEntityHandle) || wasKilled) &&
                !unitCombatDb.TryGetHasActionThatCausedDeath(parameters.targetEntityHandle, out _))
            {
                unitCombatDb.SetActionThatCausedDeath(parameters.targetEntityHandle, parameters.actionData,
                    parameters.abilityData, parameters.statusEffectData);
            }

            // Near-death: runs the kill and death procs, drops all AI intents, moves the unit to
            // the near-death AI state and clears its direct target so it stops acting on old
            // orders.
            if (wasKilled)
            {
                ProcNearlyDeadStatusEffects(parameters, worldEngine, worldStateChanges, unitCombatDb, worldState, assetLibrary);
                AIActionIntentDBHelper.RemoveAIUnitRegularIntents(aiActionIntentDb, parameters.targetEntityHandle, worldStateChanges);
                AIActionIntentDBHelper.RemoveAIUnitDirectAttackIntents(aiActionIntentDb,
                    parameters.targetEntityHandle, worldStateChanges);
                unitCombatDb.SetCurrentAIState(parameters.targetEntityHandle, globalGameData.NearDeathStateName);
                worldStateChanges.Add(new WorldStateChangeAiStateChanged(parameters.targetEntityHandle, globalGameData.NearDeathStateName));
                unitCombatDb.SetDirectTargetIsLocked(parameters.targetEntityHandle, false);
                unitCombatDb.SetDirectTargetEntityHandle(parameters.targetEntityHandle, EntityHandle.InvalidEntity);
            }

            // A phase start also removes player-applied status effects here after all procs, with
            // the flag set to true this time; CheckPhaseState already removed them with false
            // before the procs ran.
            if (checkPhase)
            {
                StatusEffectHelper.RemovePlayerAppliedStatusEffects(parameters.targetEntityHandle, assetLibrary,
                    worldEngine, worldState, worldStateChanges, true);
            }
            // Records the reported damage, the HP-side damage and the shield-absorbed amount
            // separately.
            PlayerRecordHelper.UpdatePlayerRecordsForDealingDamage(
                parameters.ownerEntityHandle, 
                parameters.targetEntityHandle, 
                parameters.matchingTags,
                parameters.statusEffectData, 
                playerRecordUpdateParams, 
                damageAmount, 
                tempDamageAmount, 
                damageAbsorbedByShield, 
                isCriticalHit, 
                worldStateChanges);
        }

        /// <summary>
        /// Fans out the death of the damaged unit: kill procs for the killer, death procs for the
        /// unit, then ally, enemy-side and everyone procs, intent updates for enemy units and a
        /// health orb check. All procs share one tag list built from the recorded death action and
        /// the killer's executing ability.
        /// </summary>
        private static void ProcNearlyDeadStatusEffects(Params parameters, WorldEngine worldEngine,
            WorldStateChanges worldStateChanges, UnitCombatDB unitCombatDb, WorldState worldState, AssetLibrary assetLibrary)
        {
            AbilityDB.IReadonly worldStateAbilityDb = worldState.GetAbilityDBRo();
            UnitCombatDB.IReadonly worldStateUnitCombatDbRo = worldState.GetUnitCombatDBRo();
            AIActionIntentDB.IReadonly actionIntentDbRo = worldState.GetAIActionIntentDBRo();

            // The pooled list is returned when the block ends, so it must not be stored by
            // anything called inside.
            using (GenericPools.GetList(out List<ActionTagData> matchingTags))
            {
                // 1. Check if the target unit killed itself
                if (worldStateUnitCombatDbRo.TryGetActionThatCausedDeath(parameters.targetEntityHandle, assetLibrary,
                        out var worldStateActionData, out var abilityData, out var statusEffectData))
                {
                    // ApplyDamage records a cause before calling this, so this reads either that
                    // cause or an earlier recorded one.
                    foreach (var actionTagData in worldStateActionData.GetActionTags())
                    {
                        matchingTags.Add(actionTagData);
                    }
                }

                // 2. Check if a different unit killed this unit
                var unitHandle = unitCombatDb.GetMostRecentAttackerHandle(parameters.targetEntityHandle);
                // If it's an ability, grab the executing unit of that ability instead
                worldStateAbilityDb.GetCurrentAbilityAndExecutor(out var executingAbilityDataId, out var mostRecentExecutorEntityHandle, out _, out var executorPositionDuringAbility);
                // We should still use the most recent attacker if we don't have an executing ability
                // (The AI attacks the player and then the player uses an ability. The player then dies to the AI)
                if (!string.IsNullOrEmpty(executingAbilityDataId) && mostRecentExecutorEntityHandle.IsValid)
                {
                    // An ability being executed wins over the most recent attacker, and its tags
                    // are added to the list, so procs see both the death action's and the
                    // ability's tags.
                    unitHandle = mostRecentExecutorEntityHandle;
                    if (assetLibrary.TryGetData<AbilityData>(executingAbilityDataId, out var attackerAbilityData, true))
                    {
                        foreach (var actionTagData in attackerAbilityData.GetActionTags())
                        {
                            matchingTags.Add(actionTagData);
                        }
                    }
                }

                // Kill procs and the unit-death player record need a valid killer; OnDeath below
                // fires either way with whatever handle was found.
                if (unitHandle.IsValid)
                {
                    CombatEngineHelper.ProcAllStatusEffects(unitHandle, parameters.targetEntityHandle,
                        ProcType.OnKill, 0, matchingTags, false, worldEngine, worldState, assetLibrary, worldStateChanges, null, true);

                    var playerRecordUpdateParameters = new PlayerRecordUpdateParameters(worldEngine, worldState,
                        assetLibrary, true);
                    PlayerRecordHelper.AddToPlayerRecordForUnitDeathImmediate(parameters.targetEntityHandle,
                        playerRecordUpdateParameters, worldStateChanges);
                }
                // OnDeath fires even when no valid killer was found.
                CombatEngineHelper.ProcAllStatusEffects(parameters.targetEntityHandle, unitHandle,
                    ProcType.OnDeath, 0, matchingTags, false, worldEngine, worldState, assetLibrary, worldStateChanges, null, true);

                // 3. Check if an ally was killed and trigger effects if we have any
                var team = unitCombatDb.GetTeam(parameters.targetEntityHandle);
                // Every unit on the dead unit's team receives the ally-died proc.
                var allies = unitCombatDb.GetUnitsOnTeam(team);
                foreach (var ally in allies)
                {
                    CombatEngineHelper.ProcAllStatusEffects(ally, parameters.targetEntityHandle, ProcType.OnAllyDied,
                        0, matchingTags, false, worldEngine, worldState, assetLibrary, worldStateChanges, null, true);
                }

                // Any units targeting intent at the killing unit should be updated to the new ability
                if (mostRecentExecutorEntityHandle.IsValid)
                {
                    // Only enemy-team units are examined, whichever team the dead unit was on, and
                    // only those whose intent aims at the attacker when an ally is killed are
                    // re-aimed at the executor.
                    var enemyUnits = worldStateUnitCombatDbRo.GetUnitsOnTeam(Team.Enemy);
                    foreach (var enemyUnit in enemyUnits)
                    {
                        if (mostRecentExecutorEntityHandle.IsValid && actionIntentDbRo.AimsAtAttackerOnAllyKilled(enemyUnit))
                        {
                            AIActionIntentDBHelper.UpdateIntentOnAllyKilled(enemyUnit,
                                mostRecentExecutorEntityHandle, worldEngine, worldState,
                                worldEngine.GetNavigationRo(), assetLibrary, worldStateChanges, executorPositionDuringAbility);
                        }
                    }
                }

                // 4. Check if an enemy was killed and trigger effects if we have any
                var oppositeTeam = TeamHelper.GetOppositeTeam(team);
                // Every unit on the opposite team receives the enemy-died proc.
                var enemies = unitCombatDb.GetUnitsOnTeam(oppositeTeam);
                foreach (var enemy in enemies)
                {
                    CombatEngineHelper.ProcAllStatusEffects(enemy, parameters.targetEntityHandle, ProcType.OnEnemyDied,
                        0, matchingTags, false, worldEngine, worldState, assetLibrary, worldStateChanges, null, true);
                }

                // Every unit gets the owner-died proc, so effects whose owner just died can react
                // regardless of team.
                var everyone = unitCombatDb.GetUnits();
                foreach (var unit in everyone)
                {
                    CombatEngineHelper.ProcAllStatusEffects(unit, parameters.targetEntityHandle, ProcType.OnStatusEffectOwnerDied,
                        0, matchingTags, false, worldEngine, worldState, assetLibrary, worldStateChanges, null, true);
                }

                // Health orb spawning on kill requires both a valid killer and a valid dead unit.
                if (unitHandle.IsValid && parameters.targetEntityHandle.IsValid)
                {
                    HealthOrbHelper.CheckQueueSpawnHealthOrbOnKill(unitHandle, parameters.targetEntityHandle, worldEngine, worldState, assetLibrary);
                }
            }
        }

        /// <summary>
        /// HP to set when a phase starts: the next phase's threshold, literal or as a percent of
        /// max HP, e.g. 50 percent of 1000 is 500. Without world state or a next phase it returns
        /// the current HP, which makes the recomputed damage 0.
        /// </summary>
        private static int ClampPhaseHp(Params parameters, ScriptableObjectDB.IReadonly scriptableObjectDBRo,
            AssetLibrary assetLibrary, int maxHp, int currentUnitHp)
        {
            if (parameters.worldState == null)
            {
                return currentUnitHp;
            }

            if (CombatEngineHelper.TryGetUnitData(parameters.targetEntityHandle, scriptableObjectDBRo, assetLibrary, out var unitData, true) &&
                unitData.TryGetNextPhase(parameters.targetEntityHandle, parameters.worldStateRo, out var nextPhase))
            {
                if (nextPhase.UseLiteralHpThreshold)
                {
                    return nextPhase.HpThreshold;
                }
                return GetHpFromPercent(nextPhase.HpThreshold, maxHp);
            }

            return currentUnitHp;
        }

        // This method is somewhat-opinionated as it always applies this update just by how you parameterize it (this doesn't serve all use-cases potentially useful)
        private static bool CheckPhaseState(Params parameters, WorldEngine worldEngine, WorldStateChanges worldStateChanges,
            ScriptableObjectDB.IReadonly scriptableObjectDBRo, AssetLibrary assetLibrary, int targetUnitHp,
            int maxHp, int newUnitHp, WorldBoardDB.IReadonly worldBoardDBRo, AIActionIntentDB intentDBRw,
            WorldState worldState)
        {
            // Returns true and starts a boss phase transition when this hit takes HP to or below
            // the next phase's threshold. Units without unit data, or without any of the needed
            // databases, never transition.
            if (!CombatEngineHelper.TryGetUnitData(parameters.targetEntityHandle, scriptableObjectDBRo, assetLibrary,
                    out var unitData, true))
            {
                return false;
            }

            var worldStateStatusEffectDb = parameters.worldState?.GetStatusEffectDBRo();
            var worldStateCombatZoneDbRo = parameters.worldStateRo?.GetCombatZoneDBRo();

            var worldUnitCombatDb = parameters.worldState?.GetUnitCombatDB();
            var worldBoardDb = parameters.worldState?.GetWorldBoardDB();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            if (worldStateStatusEffectDb == null || worldStateCombatZoneDbRo == null || worldUnitCombatDb == null || worldBoardDb == null)
            {
                return false;
            }

            var hasPhase = unitData.TryGetCurrentPhase(parameters.targetEntityHandle, worldState, out var currentUnitPhase);
            if (unitData.TryGetNextPhase(parameters.targetEntityHandle, worldState, out var nextPhase))
            {
                // No transition when the next phase is already the current one, so the same
                // threshold cannot fire twice.
                if (hasPhase && currentUnitPhase == nextPhase)
                {
                    return false;
                }

                // Uses the pre-floor HP; e.g. a 40 percent threshold on 1000 max HP triggers at
                // 400 or below.
                var checkThreshold = nextPhase.UseLiteralHpThreshold
                    ? newUnitHp <= nextPhase.HpThreshold
                    : newUnitHp <= GetHpFromPercent(nextPhase.HpThreshold, maxHp);
                if (checkThreshold)
                {
                    // Entering the transition clears the boss's intents and player-applied
                    // effects, makes it non-interactable, adds the boss phase status effect and
                    // sets the flag that zeroes further damage until TransitionToNewPhase clears
                    // it.
                    AIActionIntentDBHelper.RemoveAIUnitRegularIntents(intentDBRw, parameters.targetEntityHandle, worldStateChanges);
                    AIActionIntentDBHelper.RemoveAIUnitDirectAttackIntents(intentDBRw,
                        parameters.targetEntityHandle, worldStateChanges);
                    StatusEffectHelper.RemovePlayerAppliedStatusEffects(parameters.targetEntityHandle, assetLibrary,
                        worldEngine, worldState, worldStateChanges, false);
                    CombatEngineHelper.ToggleEnemyInteractabilityState(parameters.targetEntityHandle, worldUnitCombatDb, false, worldBoardDb, worldStateChanges);
                    StatusEffectHelper.AddStatusEffect(parameters.targetEntityHandle,parameters.targetEntityHandle, 1, 
                        globalGameData.BossPhaseStatusEffectId, null, out _, out _, out _, worldEngine, worldState, 
                        assetLibrary, worldStateChanges);
                    worldState.GetUnitCombatDB().SetBossIsInPhaseTransition(parameters.targetEntityHandle, true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Integer percent of max HP, truncating, e.g. 333 at 50 percent gives 166.
        /// </summary>
        public static int GetHpFromPercent(int hpPercent100, int maxHp)
        {
            return maxHp * hpPercent100 / 100;
        }

        /// <summary>
        /// Ends a boss phase transition. It clears intents, runs the phase's transition action (a
        /// movement inside the combat zone, or an ability) with the next AI state chosen from the
        /// action or the phase default, then clears the transition flag, restores interactability
        /// and fires the phase-transition proc.
        /// </summary>
        public static void TransitionToNewPhase(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState,
            WorldStateChanges worldStateChanges, AssetLibrary assetLibrary, AIPhase newPhase, UnitData unitData)
        {
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var unitCombatDb = worldState.GetUnitCombatDB();
            var worldBoardDb = worldState.GetWorldBoardDB();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var transitionAction = newPhase.TransitionAction;
            var aiActionIntentDb = worldState.GetAIActionIntentDB();
            var myPos = worldBoardDb.GetEntityPosition(entityHandle);
            var abilityFailed = false;
            AIActionIntentDBHelper.RemoveAIUnitRegularIntents(aiActionIntentDb, entityHandle, worldStateChanges);
            AIActionIntentDBHelper.RemoveAIUnitDirectAttackIntents(aiActionIntentDb, entityHandle, worldStateChanges);

            string nextState;
            // An explicit state transition on the action wins over the phase's default state.
            if (transitionAction.TryGetStateTransition(out var stateTransition))
            {
                nextState = stateTransition.TransitionToStateName;
            }
            else
            {
                nextState = newPhase.AiDefaultState;
            }

            if (transitionAction.IsMovement)
            {
                if (transitionAction.TryGetMovement(out var movement))
                {
                    var combatZoneEntityHandle = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(entityHandle);
                    // Movement needs a combat zone for the fence and occupied spaces; outside one,
                    // neither the movement nor its state transition happens.
                    if (!combatZoneEntityHandle.IsInvalid)
                    {
                        var fenceRadius = combatZoneDbRo.GetFenceRadius(combatZoneEntityHandle);
                        var fenceCenter = worldBoardDb.GetEntityPosition(combatZoneEntityHandle);

                        var occupiedSpaces = new List<UnitOccupiedSpace>();
                        CombatEngineHelper.GetOccupiedSpaces(combatZoneEntityHandle, occupiedSpaces, worldState, assetLibrary);
                        CombatEngineHelper.AIPlayMovement(entityHandle, myPos, unitData.GetMovementRadius(), unitData.GetAIMovementBehavior(entityHandle, worldState, globalGameData),
                            unitData.CanFlee(entityHandle, worldState), fenceCenter, fenceRadius, transitionAction, movement, occupiedSpaces,
                            null, null, assetLibrary.GetOrLoadGlobalGameData(), worldEngine, worldState, assetLibrary,
                            worldStateChanges, true);

                        CombatEngineHelper.TryTriggerAIStateTransition(entityHandle, unitData, transitionAction, false, nextState, 0, 0, unitCombatDb, worldStateChanges);
                    }
                }
            }
            else
            {
                // For an ability, nextState is passed by reference so the ability play can change
                // it.
                if (transitionAction.TryGetAbility(out var ability))
                {
                    CombatEngineHelper.AIPlayAbility(entityHandle, myPos, unitData, transitionAction, ability, 0, 0, ref nextState,
                         ref abilityFailed, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            // Cleared only after the action runs, so damage taken during the transition action is
            // still zeroed.
            unitCombatDb.SetBossIsInPhaseTransition(entityHandle, false);
            CombatEngineHelper.ToggleEnemyInteractabilityState(entityHandle, unitCombatDb, true, worldBoardDb, worldStateChanges);
            CombatEngineHelper.ProcAllStatusEffects(entityHandle, entityHandle, ProcType.OnBossPhaseTransition, 0, (IReadOnlyList<string>)null, false, worldEngine: worldEngine, worldState, assetLibrary, worldStateChanges, false);
        }

        /// <summary>
        /// Heal amount from a flat value or a percent of the target's max HP, then adjusted by the
        /// caster's healing stat and the target's reduction stat unless ignoreHealModifiers is set.
        /// </summary>
        public static int GetHeal(Params parameters)
        {
            var healAmount = parameters.useFlatAmount ? parameters.flatAmount : CalcHealAmount(parameters);
            if (!parameters.ignoreHealModifiers)
            {
                return GetHeal(healAmount, parameters.ownerEntityHandle, parameters.targetEntityHandle, parameters.worldStateRo);
            }

            return healAmount;
        }

        public static int GetHeal(int healAmount, EntityHandle? casterEntityHandle, EntityHandle targetEntityHandle,
            WorldState.IReadonly worldStateRo)
        {
            EntityDB.IReadonly entityDbRo = worldStateRo.GetEntityDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();

            // The caster bonus applies only when the caster is a unit entity, rounding up, e.g. 10
            // with a stat of 25 gives 12.5, so 13.
            if (casterEntityHandle != null && casterEntityHandle.Value.IsValid && entityDbRo.GetEntityType(casterEntityHandle.Value, true) == EntityType.Unit)
            {
                var casterHealingStatValue = (Fix) unitCombatDbRo.GetFunctionalStat(casterEntityHandle.Value, "pROS9yE0");
                healAmount = (int) FixMath.Ceiling(healAmount * (1 + casterHealingStatValue/100));
            }

            // Target reduction applies to positive heals, rounds down and never leaves less than
            // 1, e.g. 13 with 50 gives 6; with 100 it gives 1.
            if (targetEntityHandle.IsValid && healAmount > 0)
            {
                var healingUnitTakenReduction = (Fix) unitCombatDbRo.GetFunctionalStat(targetEntityHandle, "1SDlVYuI");
                healAmount = (int)FixMath.Max(FixMath.Floor(healAmount * (1 - healingUnitTakenReduction/100)), 1);
            }
            return healAmount;
        }

        /// <summary>
        /// Adds HP up to max, reports the part above max as overHealAmount, records player stats
        /// and fires heal procs. Dead or near-death targets are skipped unless
        /// allowHealingNearDeathUnits is set, and a zero amount does nothing at all.
        /// </summary>
        public static void ApplyHeal(int healAmount, EntityHandle instigatorEntityHandle,
            EntityHandle targetEntityHandle, ActionData setActionData, AbilityData setAbilityData, StatusEffectData setStatusEffectData,
            ILootable setLootableData, InteractableData setInteractableData, PlayerRecordUpdateParameters playerRecordUpdateParams, GameplayChangeContext context, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges, out int overHealAmount, bool suppressNotification = false, bool allowHealingNearDeathUnits = false)
        {
            overHealAmount = 0;
            Log.Assert(LogGroups.Gameplay, worldEngine.IsWorldCommandQueueEmpty());
            UnitCombatDB unitCombatDbRw = worldState.GetUnitCombatDB();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            EntityDB.IReadonly entityDbRo = worldState.GetEntityDBRo();
            AbilityDB.IReadonly abilityDbRo = worldState.GetAbilityDBRo();

            if (!allowHealingNearDeathUnits)
            {
                if (unitCombatDbRw.GetIsDead(targetEntityHandle) || unitCombatDbRw.GetIsNearDeath(targetEntityHandle))
                {
                    return;   
                }
            }

            if (healAmount == 0)
            {
                return;
            }

            if (unitCombatDbRw == null)
            {
                Log.Error(LogGroups.Gameplay, "unitCombatDbRw was null");
                return;
            }

            EntityType instigatorEntityType = EntityType.None;
            if (instigatorEntityHandle.IsValid && entityDbRo.GetHasEntity(instigatorEntityHandle))
            {
                instigatorEntityType = entityDbRo.GetEntityType(instigatorEntityHandle, true);
            }

            Team team = unitCombatDbRw.GetTeam(targetEntityHandle);
            var combatInProgress = CombatZoneDBHelper.IsInActiveCombat(targetEntityHandle, unitCombatDbRw, combatZoneDbRo);
            var hpEnergyShield = UnitCombatDBHelper.GetHpEnergyShieldStats(targetEntityHandle, unitCombatDbRw);
            var hp = hpEnergyShield.hp;
            var maxHp = hpEnergyShield.maxHp;
            // E.g. HP 80 of 100 healed by 30: 20 effective, 10 overheal, HP ends at 100.
            var effectiveHealingDone = Math.Min(healAmount, maxHp - hp);
            if (hp + healAmount > maxHp)
            {
                overHealAmount = (hp + healAmount) - maxHp;
            }

            hp = Math.Min(hp + healAmount, maxHp);

            PlayerRecordHelper.UpdatePlayerRecordsForHealing(instigatorEntityHandle, targetEntityHandle,
                playerRecordUpdateParams, effectiveHealingDone, instigatorEntityType == EntityType.HealthPod,
                worldStateChanges);

            unitCombatDbRw.SetStat(targetEntityHandle, "nJj1wHLS", hp);
            hpEnergyShield.hp = hp;
            // Heal procs need a valid instigator, so heals without one, such as HealUnitToFull,
            // fire none.
            if (instigatorEntityHandle.IsValid)
            {
                CombatEngineHelper.ProcAllStatusEffects(instigatorEntityHandle, targetEntityHandle,
                    ProcType.OnHeal, healAmount, (IReadOnlyList<string>)null, false, worldEngine: worldEngine, worldState, assetLibrary,
                    worldStateChanges, false);
                CombatEngineHelper.ProcAllStatusEffects(targetEntityHandle, instigatorEntityHandle,
                    ProcType.OnHealthAmountChanged, healAmount, (IReadOnlyList<string>)null, false, worldEngine: worldEngine, worldState, assetLibrary,
                    worldStateChanges, false);
            }

            // The turn phase is only read while combat is in progress, so the invalid handle is
            // never used for that lookup.
            EntityHandle combatZoneEntityHandle = combatInProgress
                ? unitCombatDbRw.GetCombatZoneEntityHandle(targetEntityHandle)
                : EntityHandle.InvalidEntity;
            // Same idle rule as in ApplyDamage: a friendly unit outside active combat, or in the
            // player turn with no ability executing.
            if (unitCombatDbRw.GetTeam(targetEntityHandle) == Team.Friendly && (!combatInProgress || (combatZoneDbRo.GetTurnPhase(
                combatZoneEntityHandle).IsPlayerTurn() && abilityDbRo.GetAbilityBeingExecuted(targetEntityHandle) == string.Empty)))
            {
                CombatEngineHelper.ProcAllStatusEffects(targetEntityHandle, targetEntityHandle,
                    ProcType.OnBecomingIdle, 0, (IReadOnlyList<ActionTagData>)null, true, worldEngine, worldState,
                    assetLibrary, worldStateChanges, null, false);
            }

            // The change reports the effective heal, not the requested amount.
            worldStateChanges.Add(new WorldStateChangeHealUnit(instigatorEntityType, instigatorEntityHandle,
                targetEntityHandle, team,
                combatInProgress, effectiveHealingDone, hpEnergyShield, setActionData, setAbilityData, setStatusEffectData, 
                setLootableData, setInteractableData, context, worldEngine.CreateWscId(typeof(WorldStateChangeHealUnit)), suppressNotification));
        }

        // Use when resurrecting or adjustments.
        public static void HealUnitToFull(EntityHandle unitHandle, GameplayChangeContext context, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool suppressNotification = false, bool allowHealingNearDeathUnits = false)
        {
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            UnitCombatDB unitCombatDbRw = worldState.GetUnitCombatDB();

            var maxHp = UnitCombatDBHelper.GetUnitMaxHealth(unitHandle, unitCombatDbRw);
            var hp = unitCombatDbRw.GetFunctionalStat(unitHandle, "nJj1wHLS");
            var playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, false);
            // Heals exactly the missing HP with no instigator, so no heal procs fire, and a unit
            // already at full HP produces no change because ApplyHeal returns on 0.
            ApplyHeal(maxHp - hp, EntityHandle.InvalidEntity, unitHandle, null, null, null, null, null,
                playerRecordUpdateParams, context, worldEngine, worldState, assetLibrary, worldStateChanges,
                out _, suppressNotification, allowHealingNearDeathUnits);
        }

        public static void ApplyAddEnergyShield(int addEnergyShieldAmount, EntityHandle instigatorEntityHandle,
            EntityHandle targetEntityHandle, string actionDataGuid,
            PlayerRecordUpdateParameters playerRecordUpdateParams, GameplayChangeContext context, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, 
            WorldStateChanges worldStateChanges)
        {
            UnitCombatDB unitCombatDbRw = worldState.GetUnitCombatDB();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();

            if (unitCombatDbRw.GetIsDead(targetEntityHandle))
            {
                return;
            }

            Team team = unitCombatDbRw.GetTeam(targetEntityHandle);
            var combatInProgress = CombatZoneDBHelper.IsInActiveCombat(targetEntityHandle, unitCombatDbRw, combatZoneDbRo);
            var hpEnergyShield = UnitCombatDBHelper.GetHpEnergyShieldStats(targetEntityHandle, unitCombatDbRw);
            var es = hpEnergyShield.energyShield;
            // The amount is added unclamped, so a negative value lowers the shield.
            var newEs = es + addEnergyShieldAmount;

            unitCombatDbRw.SetStat(targetEntityHandle, "A3xbQ1as", newEs);
            hpEnergyShield.energyShield = newEs;

            PlayerRecordHelper.UpdatePlayerRecordsForApplyingShield(instigatorEntityHandle, targetEntityHandle, playerRecordUpdateParams, addEnergyShieldAmount, worldStateChanges);

            // The shield-added proc fires only for positive amounts; the change record and player
            // record updates happen for any amount.
            if (addEnergyShieldAmount > 0)
            {
                CombatEngineHelper.ProcAllStatusEffects(targetEntityHandle, instigatorEntityHandle,
                    ProcType.OnEnergyShieldAdded, addEnergyShieldAmount, (IReadOnlyList<string>)null, false, worldEngine: worldEngine, worldState, assetLibrary,
                    worldStateChanges, false);
            }

            worldStateChanges.Add(new WorldStateChangeAddEnergyShieldToUnit(targetEntityHandle, team, combatInProgress,
                addEnergyShieldAmount, hpEnergyShield, context));

            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRw, instigatorEntityHandle))
            {
                worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(instigatorEntityHandle));
            }

            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRw, targetEntityHandle))
            {
                worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(targetEntityHandle));
            }
        }

        /// <summary>
        /// Builds up stun: adds the amount to the target's stun stat and either applies the stunned
        /// effect once the total reaches the target's scaled stun resistance, or applies the
        /// stun-progress effect. Dead, already-stunned targets, or missing status data, leave
        /// everything unchanged.
        /// </summary>
        public static void ApplyAddStun(int addStunAmount, EntityHandle targetEntityHandle, 
            EntityHandle sourceUnitEntityHandle, string sourceActionDataId, 
            GameplayChangeContext context, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, 
            WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRw = worldState.GetUnitCombatDB();
            AIActionIntentDB intentDB = worldState.GetAIActionIntentDB();
            StatusEffectDB.IReadonly worldStateStatusEffectDbRo = worldState.GetStatusEffectDBRo();
            WorldGenerationDB.IReadonly worldStateWorldGenDbRo = worldState.GetWorldGenerationDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            if (unitCombatDbRw.GetIsDead(targetEntityHandle))
            {
                return;
            }

            if (!assetLibrary.TryGetData<StatusEffectData>(globalGameData.GetKnownStatusEffectsData().StunnedStatusEffectDataId,
                    out var stunnedStatusEffectData, true) ||
                !assetLibrary.TryGetData<StatusEffectData>(
                    globalGameData.GetKnownStatusEffectsData().StunProgressStatusEffectDataId,
                    out var stunProgressStatusEffectData, true))
            {
                return;
            }

            // An already-stunned target accumulates nothing more.
            if (worldStateStatusEffectDbRo.TryFindStatusEffectInstanceHandle(targetEntityHandle, stunnedStatusEffectData.Guid,
                    out _, false))
            {
                return;
            }

            var baseStun = unitCombatDbRw.GetFunctionalStat(targetEntityHandle, "DU2fLEuz");
            var stunReqToStun = unitCombatDbRw.GetScaledStunResist(targetEntityHandle, assetLibrary.GetOrLoadGlobalGameData(),
                    worldStateWorldGenDbRo);

            var newTotalStun = baseStun + addStunAmount;
            // A total below 0 is clamped by changing the delta, e.g. base 2 with -5 becomes -2,
            // leaving 0 and applying no effect.
            if (newTotalStun < 0)
            {
                Log.Warning(LogGroups.Gameplay, $"ApplyAddStun trying to set stun to {newTotalStun}.  Setting it to 0 instead.");
                addStunAmount = -baseStun;
                newTotalStun = 0;
            }

            StatHelper.ModifyStatDelta(targetEntityHandle, "DU2fLEuz", addStunAmount, context, worldEngine,
                worldState, assetLibrary, worldStateChanges, false);
            if (newTotalStun > 0)
            {
                // E.g. base 3 plus 4 against a requirement of 6 stuns: progress is removed, stun
                // added and all AI intents dropped. The stun stat itself is left as is and only
                // reset by ClearStun.
                if (newTotalStun >= stunReqToStun)
                {
                    //prevent double stun
                    StatusEffectHelper.RemoveStatusEffect(targetEntityHandle, 0,
                        stunProgressStatusEffectData.Guid, Handle<StatusEffect>.Invalid, worldEngine, worldState, assetLibrary, worldStateChanges);

                    //apply the stun
                    StatusEffectHelper.AddStatusEffect(sourceUnitEntityHandle, targetEntityHandle, 1, 
                        stunnedStatusEffectData.Guid, sourceActionDataId, worldEngine, worldState, 
                        assetLibrary, worldStateChanges);
                    AIActionIntentDBHelper.RemoveAIUnitRegularIntents(intentDB,
                        targetEntityHandle, worldStateChanges);
                    AIActionIntentDBHelper.RemoveAIUnitDirectAttackIntents(intentDB,
                        targetEntityHandle, worldStateChanges);
                }
                else
                {
                    // Below the requirement only the progress effect is added.
                    StatusEffectHelper.AddStatusEffect(sourceUnitEntityHandle, targetEntityHandle, 1,
                        stunProgressStatusEffectData.Guid, sourceActionDataId, worldEngine, worldState,
                        assetLibrary, worldStateChanges);
                }
            }
        }

        public static void ClearStun(EntityHandle targetEntityHandle, 
            GameplayChangeContext context, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, 
            AssetLibrary assetLibrary)
        {
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            var stunnedStatusEffectId = assetLibrary.GetOrLoadGlobalGameData().GetKnownStatusEffectsData().StunnedStatusEffectDataId;
            // Only a stunned target is cleared; removing the effect and zeroing the stun stat
            // together lets the next buildup start from 0.
            if (statusEffectDbRo.TryFindStatusEffectInstanceHandle(targetEntityHandle, stunnedStatusEffectId, out _, false))
            {
                StatusEffectHelper.RemoveStatusEffect(targetEntityHandle, 0,
                    stunnedStatusEffectId, Handle<StatusEffect>.Invalid, worldEngine, worldState, assetLibrary, worldStateChanges);
                StatHelper.ModifyStatAbsolute(targetEntityHandle, "DU2fLEuz", 0, context, worldEngine,
                    worldState, assetLibrary, worldStateChanges, false);
            }
        }

        public static int CalcHealAmount(Params parameters)
        {
            var targetUnitMaxHealth = (Fix)UnitCombatDBHelper.GetUnitMaxHealth(parameters.targetEntityHandle, parameters.unitCombatDbRo);
            // E.g. max HP 250 with percent1 40 gives 2.5 × 40 = 100.
            return (targetUnitMaxHealth/100 * parameters.percent1).ToInt();
        }

        public static int CalcAmount(Params parameters)
        {
            var randomRoll = GetRandomRoll(parameters);
            // E.g. an owner stat of 80 rolled at 125 percent gives 100.
            return ((Fix)parameters.unitCombatDbRo.GetFunctionalStat(parameters.ownerEntityHandle, parameters.statDataGuid)/100 * randomRoll).ToInt();
        }

        private static int GetRandomRoll(Params parameters)
        {
            // Ordering the bounds lets callers pass the percents in either order.
            var newPercent1 = Math.Min(parameters.percent1, parameters.percent2);
            var newPercent2 = Math.Max(parameters.percent1, parameters.percent2);
            // Without a world state there is no RNG, so the midpoint is used, e.g. 80 and 121 give
            // 100.
            int percentDamage = (newPercent1 + newPercent2) / 2;
            if (parameters.worldState != null)
            {
                RNG rng = parameters.worldState.GetRNG();

                // With a valid owner the roll comes from the owner's personal seed, which is
                // advanced on every call, so repeated damage by the same owner rolls a different
                // value each time.
                if (parameters.ownerEntityHandle.IsValid)
                {
                    var rngSeed = parameters.worldState.GetUnitCombatDB().IncrementPersonalRngSeed(parameters.ownerEntityHandle, true);
                    rng = new RNG(rngSeed);
                }

                // Draws the roll between the ordered bounds from the chosen RNG.
                percentDamage = rng.Range(newPercent1, newPercent2 + 1, newPercent2);
            }

            return percentDamage;
        }

        // Multiplies by a percentage and carries the fractional part over in the remainder.
        internal static void ggo(ref int baseDamage, int multiplier, ref int remainder)
        {
            // number times percentage
            baseDamage *= multiplier;

            // remainder times percentage
            remainder  *= multiplier;

            // remainder divided 
            remainder /= 100;

            // remainder plus the leftover of the base damage
            remainder += baseDamage % 100; 

            //base damage divided by 100
            baseDamage /= 100;

            //carryover the 100
            baseDamage += remainder / 100; 

            //carryover the remainder
            if(remainder >= 100) 
            { 
                // Keeps only hundredths after the carry, e.g. base 3 with remainder 90 at 133
                // percent: 399 and 119 + 99 = 218, so base becomes 3 + 2 = 5 with remainder 18,
                // matching 3.9 × 1.33 = 5.187.
                remainder %= 100; 
            }
        }
    }
}
