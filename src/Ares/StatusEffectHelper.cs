/*
 * Adds and removes status-effect stacks on units and keeps stats, max-health heals, procs,
 * AI-state triggers and player records in step with the status-effect database. Most add calls
 * funnel into the full AddStatusEffect overload. It checks death and overwrite rules, writes
 * stacks through StatusEffectDB, queues a WorldStateChange, applies stat deltas and fires procs.
 * Removal goes through StatusEffectDB, queues a removal change and then calls
 * HandleStatusEffectRemoval to reverse stats and fire the removal proc. The second half runs a
 * passive-upgrade draft stored in AbilityDraftDB: start or resume, a free first roll, paid rerolls
 * priced by CalculateRerollCost, then a pick or pass-and-heal that ends the draft. Mutator, totem
 * and player-record helpers feed the same add and remove paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Stateless helper. Every method reads and writes only the databases reached through the
    /// WorldState it is given, and reports visible changes by appending to the WorldStateChanges it
    /// is passed.
    /// </summary>
    public static class StatusEffectHelper
    {
        /// <summary>
        /// Same value as the -1 cost that CalculateRerollCost returns when rerolling is not
        /// possible or no roll has happened yet.
        /// </summary>
        public const int CostForNoReroll = -1;
        /// <summary>
        /// Resolves the status data by id and records sourceEquipmentHandle on the new instance.
        /// HandleStatusEffectRemoval later reads that handle as ContextEquipmentHandle to pass the
        /// equipment data to the removal proc.
        /// </summary>
        public static void AddStatusEffectForEquipment(EntityHandle setCasterEntityHandle, EntityHandle setTargetAttachedUnitHandle, EntityHandle sourceEquipmentHandle, int stackCount, string statusDataId, string sourceActionDataId,   WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, string sourceAbilityGuid = null)
        {
            // These out values are filled by AddStatusEffectImpl but are not used by this
            // overload.
            Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle;
            bool newStackAdded;
            int numStacksAdded;

            AddStatusEffectImpl(setCasterEntityHandle, setTargetAttachedUnitHandle, sourceEquipmentHandle, stackCount, statusDataId, sourceActionDataId, out statusEffectInstanceHandle, out newStackAdded, out numStacksAdded,
                worldEngine, worldState, assetLibrary, worldStateChanges, sourceAbilityGuid);
        }
        /// <summary>
        /// Resolves the status data by id, with no source equipment, and discards the instance
        /// handle and stack results.
        /// </summary>
        public static void AddStatusEffect(EntityHandle setCasterEntityHandle, EntityHandle setTargetAttachedUnitHandle, int stackCount, string statusDataId, string sourceActionDataId,  WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, string sourceAbilityGuid = null)
        {
            Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle;
            bool newStackAdded;
            int numStacksAdded;

            // Passing EntityHandle.InvalidEntity as the equipment means removal procs for this
            // instance get a null equipment data.
            AddStatusEffectImpl(setCasterEntityHandle, setTargetAttachedUnitHandle, EntityHandle.InvalidEntity, stackCount, statusDataId, sourceActionDataId, out statusEffectInstanceHandle, out newStackAdded, out numStacksAdded,
                 worldEngine, worldState, assetLibrary, worldStateChanges, sourceAbilityGuid);          
        }
        /// <summary>
        /// Same as the overload above, but hands back the instance handle, whether a new stack or
        /// instance was made, and how many stacks were really added. The stack count can be lower
        /// than stackCount or zero when the add is refused.
        /// </summary>
        public static void AddStatusEffect(EntityHandle setCasterEntityHandle, EntityHandle setTargetAttachedUnitHandle, int stackCount, string statusDataId, string sourceActionDataId, out Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle, out bool newStackAdded, out int numStacksAdded,   WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, string sourceAbilityGuid = null)
        {
            AddStatusEffectImpl(setCasterEntityHandle, setTargetAttachedUnitHandle, EntityHandle.InvalidEntity, stackCount, statusDataId, sourceActionDataId, out statusEffectInstanceHandle, out newStackAdded, out numStacksAdded,
                worldEngine, worldState, assetLibrary, worldStateChanges, sourceAbilityGuid);          
        }

        /// <summary>
        /// Shared path for every id-based add. It validates inputs, works out the current combat
        /// turn of the target's zone, loads StatusEffectData by id and forwards everything to the
        /// full AddStatusEffect overload.
        /// </summary>
        private static void AddStatusEffectImpl(EntityHandle setCasterEntityHandle, EntityHandle setTargetAttachedUnitHandle, EntityHandle sourceEquipmentHandle, int stackCount, string statusDataId, string sourceActionDataId, out Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle, out bool newStackAdded, out int numStacksAdded,   WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, string sourceAbilityGuid = null)
        {
            // The outs are set before any early return, so a refused add reports an invalid
            // handle, false and 0 instead of leaving them unassigned.
            statusEffectInstanceHandle = Handle<LansaLix.Ares.WorldHandle.StatusEffect>.Invalid;
            newStackAdded = false;
            numStacksAdded = 0;

            // A zero stack count returns before any assert runs, so callers may pass 0 with
            // invalid handles or an empty id without triggering an assert.
            if (stackCount == 0)
            {
                return;
            }
            
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(statusDataId), "Expected setStatusDataId to be valid");
            Log.Assert(LogGroups.Gameplay, setCasterEntityHandle.IsValid, "Expected setCasterEntityHandle to be valid for statusDataID: " + statusDataId);
            Log.Assert(LogGroups.Gameplay, setTargetAttachedUnitHandle.IsValid, "Expected setTargetAttachedUnitHandle to be valid for statusDataID: " + statusDataId);
            // Negative counts are only asserted against here. The zero check above is the only
            // count that returns early, so a negative count still reaches the database call.
            Log.Assert(LogGroups.Gameplay, stackCount >= 0, "Expected setStackCount to be valid for statusDataID: " + statusDataId);

            // A target that no longer exists in the entity database is ignored silently, and the
            // outs keep their invalid defaults.
            if (!worldState.GetEntityDBRo().GetHasEntity(setTargetAttachedUnitHandle))
            {
                return;
            }

            // The turn stays -1 when the target is not in a combat zone or the zone has no combat
            // state. Example: a unit outside combat gets its effect stamped with turn -1. In
            // active combat it gets the turn number from the turn-phase state machine.
            var combatZoneEnt = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(setTargetAttachedUnitHandle);
            var turnToAssignEffectTo = -1;

            if(combatZoneEnt.IsValid && worldState.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneEnt, out var combatState))
                turnToAssignEffectTo = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn();
            
            // If the id does not resolve to StatusEffectData, nothing is added and the outs stay
            // at their defaults. The trailing true is passed to the asset library's lookup.
            if (assetLibrary.TryGetData<StatusEffectData>(statusDataId, out var statusData, true))
            {
                // The equipment handle and ability guid are carried through, and heal
                // notifications are not suppressed on this path.
                AddStatusEffect(setCasterEntityHandle, setTargetAttachedUnitHandle, sourceEquipmentHandle, stackCount, turnToAssignEffectTo, combatZoneEnt, statusData, sourceActionDataId,
                    out statusEffectInstanceHandle, out newStackAdded, out numStacksAdded, worldEngine, worldState, assetLibrary, worldStateChanges, false, sourceAbilityGuid);
            }
        }

        /// <summary>
        /// Data-based add with no source equipment, for callers that already know the turn and
        /// zone. suppressHealNotification is forwarded so heals caused by max-health gains can be
        /// hidden.
        /// </summary>
        public static void AddStatusEffect(EntityHandle setCasterEntityHandle, EntityHandle setTargetAttachedUnitHandle, int stackCount, int currentTurnIndex, EntityHandle combatZoneWhereAddedHandle, StatusEffectData statusData, string sourceActionDataId,   WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool suppressHealNotification = false)
        {
            Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle;
            bool newStackAdded;
            int numStacksAdded;

            AddStatusEffect(setCasterEntityHandle, setTargetAttachedUnitHandle, EntityHandle.InvalidEntity, stackCount, currentTurnIndex, combatZoneWhereAddedHandle, statusData, sourceActionDataId,
                out statusEffectInstanceHandle, out newStackAdded, out numStacksAdded, worldEngine, worldState, assetLibrary, worldStateChanges, suppressHealNotification);          
        }

        /// <summary>
        /// Data-based add that records source equipment. It passes no suppressHealNotification or
        /// ability guid, so both keep the full overload's defaults.
        /// </summary>
        public static void AddStatusEffectForEquipment(EntityHandle setCasterEntityHandle, EntityHandle setTargetAttachedUnitHandle, EntityHandle sourceEquipmentHandle, int stackCount, int currentTurnIndex, EntityHandle combatZoneWhereAddedHandle, StatusEffectData statusData, string sourceActionDataId,   WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle;
            bool newStackAdded;
            int numStacksAdded;

            AddStatusEffect(setCasterEntityHandle, setTargetAttachedUnitHandle, sourceEquipmentHandle, stackCount, currentTurnIndex, combatZoneWhereAddedHandle, statusData, sourceActionDataId,
            out statusEffectInstanceHandle, out newStackAdded, out numStacksAdded, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Core add. The steps run in order: refuse friendly-cast effects on dead or near-death
        /// targets, refuse statuses that another held status overwrites, strip statuses this one
        /// overwrites, write stacks, then queue the change, stat deltas, any heal, cross procs, AI
        /// triggers, player records and the OnStatusEffectAdded proc. Later steps depend on the
        /// stack results of the database write.
        /// </summary>
        public static void AddStatusEffect(EntityHandle setCasterEntityHandle, EntityHandle setTargetAttachedUnitHandle, EntityHandle sourceEquipmentHandle, int stackCount, int currentTurnIndex, EntityHandle combatZoneWhereAddedHandle, StatusEffectData statusData, string sourceActionDataId, out Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle, out bool newStackAdded, out int numStacksAdded,   WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool suppressHealNotification = false, string sourceAbilityGuid = null)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDB();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();

            // Sampled before any change so the stat step below can tell whether the unit had zero
            // stacks of this data before the add.
            var initialNumStacks = statusEffectDB.GetNumStacks(setTargetAttachedUnitHandle, statusData.Guid);

            // The refusal needs all three: the target is near death or dead, a caster is given,
            // and the caster is on Team.Friendly. Effects from enemy or sourceless casters, such
            // as mutators that pass the unit as its own caster, are only refused when that unit is
            // itself Friendly.
            if ((unitCombatDB.GetIsNearDeath(setTargetAttachedUnitHandle) || unitCombatDB.GetIsDead(setTargetAttachedUnitHandle))
                && setCasterEntityHandle != EntityHandle.InvalidEntity && unitCombatDB.GetTeam(setCasterEntityHandle) == Team.Friendly)
            {
                newStackAdded = false;
                numStacksAdded = 0;
                statusEffectInstanceHandle = Handle<LansaLix.Ares.WorldHandle.StatusEffect>.Invalid;
                
                Log.Info(LogGroups.Gameplay, $"Aborting application of status effect {statusData.NameKey} because target entity {setTargetAttachedUnitHandle} is dead or near death");

                return;
            }
            
            // A status that some currently held status lists in its OverwritesStatuses is refused
            // outright. Nothing is removed or added.
            if (StatusIsCurrentlyOverwritten(setTargetAttachedUnitHandle, statusData, statusEffectDB, assetLibrary))
            {
                newStackAdded = false;
                numStacksAdded = 0;
                statusEffectInstanceHandle = Handle<LansaLix.Ares.WorldHandle.StatusEffect>.Invalid;
                return;                
            }
            
            // Statuses listed in this data's OverwritesStatuses are removed fully before the add,
            // so their stats are reversed and their removal procs fire ahead of the new status's
            // effects.
            RemoveOverwrittenStatusesIfAny(setTargetAttachedUnitHandle, statusData, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Computed once and passed to both the database add and the queued change, so both see
            // the same combat flag.
            var inActiveCombat = CombatZoneDBHelper.IsInActiveCombat(setTargetAttachedUnitHandle, unitCombatDB, combatZoneDbRo);
            
            // finalStackValue is the stack total after the add as reported by the database. The
            // outs tell whether a new stack was made, how many stacks were really added, and which
            // instance received them.
            int finalStackValue = statusEffectDB.AddStatusEffect(setTargetAttachedUnitHandle, setCasterEntityHandle, sourceEquipmentHandle, stackCount, currentTurnIndex, combatZoneWhereAddedHandle,
                statusData, inActiveCombat, out newStackAdded, out numStacksAdded, out statusEffectInstanceHandle);

            // Everything in this block depends on stacks actually landing. If the database adds
            // none, there is no change event, no stat delta, no heal and no cross procs.
            if (numStacksAdded > 0)
            {
                var targetTeam = unitCombatDB.GetTeam(setTargetAttachedUnitHandle);
                // Queued before the stat, heal and proc changes below, so the add event sits ahead
                // of the changes it causes in the queue.
                worldStateChanges.Add(new WorldStateChangeUnitAddStatusEffectStacks(setTargetAttachedUnitHandle, setCasterEntityHandle, targetTeam, inActiveCombat, statusEffectInstanceHandle, statusData, numStacksAdded, finalStackValue, sourceAbilityGuid), false);
                
                // Max health before the stat deltas, compared after them to heal by the increase.
                int beforeApplicationMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(setTargetAttachedUnitHandle, unitCombatDB);

                // Stat entries are applied when the unit had no stacks before, when a new stack or
                // instance was made, or when the mode is PerStatusEffect. Example: in another
                // mode, adding 1 stack to an existing instance that already has 2, with no new
                // stack reported, changes no stats.
                if (initialNumStacks == 0 || newStackAdded || statusData.GetStatAdjustmentMode() == StatusEffectStatAdjustmentMode.PerStatusEffect)
                {
                    foreach (var statEntry in statusData.StatEntries)
                    {
                        //if stat has an associated restrictive status effect, ignore this 
                        if (statEntry.TryGetSourceHasStatusEffect(out var restrictStatusEffect)) {
                            //skip it if the source does not have the status effect
                            if (!statusEffectDbRo.TryFindStatusEffectInstanceHandle(setCasterEntityHandle, restrictStatusEffect.Guid, out var statusEntityInstanceHandle)) {
                                // The restricting status is looked up on the caster, not on the
                                // target. If the caster lacks it, that stat entry is skipped for
                                // this add.
                                continue;
                            }
                        }
                        
                        // Example: Value 5 with PerStatusEffect and 3 stacks added gives a delta
                        // of 15. In any other mode the delta is 5, applied once regardless of
                        // stack count.
                        var totalDelta = statEntry.Value;

                        if (statusData.GetStatAdjustmentMode() == StatusEffectStatAdjustmentMode.PerStatusEffect)
                            totalDelta = totalDelta * numStacksAdded;

                        // The delta goes through StatHelper with the StatusEffectAdded context, so
                        // stat-change side effects come from there rather than from this method.
                        StatHelper.ModifyStatDelta(setTargetAttachedUnitHandle, statEntry.StatData.Guid, totalDelta, GameplayChangeContext.StatusEffectAdded, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    }
                }

                var afterMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(setTargetAttachedUnitHandle, unitCombatDB);

                // Example: max health 100 before and 120 after gives a heal of 20. Current health
                // rises with the new maximum. A drop in max health triggers no damage here.
                if (afterMaxHealth > beforeApplicationMaxHealth)
                {
                    var playerRecordParams = new PlayerRecordUpdateParameters(worldEngine,worldState,assetLibrary, false);

                    int amountHealed;
                    // The heal has no source entity, and the caller's suppressHealNotification is
                    // passed along; mutator adds set it to true.
                    DamageHelper.ApplyHeal(afterMaxHealth - beforeApplicationMaxHealth, EntityHandle.InvalidEntity, setTargetAttachedUnitHandle, null, null, null, null, null, playerRecordParams, GameplayChangeContext.StatusEffectAdded, worldEngine,worldState,assetLibrary,
                        worldStateChanges, out amountHealed, suppressHealNotification, false);
                }
                
                // Fires OnOtherStatusEffectAdded on the statuses already on the target, with the
                // caster as the other unit and the new data as context.
                CombatEngineHelper.ProcAllStatusEffects(setTargetAttachedUnitHandle, setCasterEntityHandle, ProcType.OnOtherStatusEffectAdded, 0, null, FixVec2.Zero, FixVec2.Zero, null, statusData, null, null, false,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
                
                // Same call with the roles swapped: the caster's own statuses see
                // OnAttachedAddsStatusEffect for the status they just put on the target.
                CombatEngineHelper.ProcAllStatusEffects(setCasterEntityHandle, setTargetAttachedUnitHandle, ProcType.OnAttachedAddsStatusEffect, 0, null, FixVec2.Zero, FixVec2.Zero, null, statusData, null, null, false,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // AI triggers only fire when a new stack or instance was made. Topping up an existing
            // instance, where newStackAdded stays false, triggers no AI state change.
            if (newStackAdded)
            {
                CombatEngineHelper.CheckAndTriggerAIStateChange(AIStateTransitionTrigger.StatusEffectAdded, setCasterEntityHandle, setTargetAttachedUnitHandle, worldState, assetLibrary, worldStateChanges);

                if (statusData.IsChanneled)
                {
                    // Channeled statuses raise a second, channel-specific trigger in addition to
                    // the general one.
                    CombatEngineHelper.CheckAndTriggerAIStateChange(AIStateTransitionTrigger.ChanneledStatusEffectAdded, setCasterEntityHandle, setTargetAttachedUnitHandle, worldState, assetLibrary, worldStateChanges);
                }
            }

            // update player records for applying a status effect, providing there were stacks added
            if (numStacksAdded > 0)
            {
                // The true flag here differs from the false used for the heal above. Record
                // updates only happen for stacks that really landed.
                var playerRecordParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
                PlayerRecordHelper.UpdatePlayerRecordsForApplyingStatusEffect(setCasterEntityHandle, setTargetAttachedUnitHandle, playerRecordParams, statusData, numStacksAdded, worldStateChanges);
            }

            // proc callback for getting the status effect
            if (newStackAdded || numStacksAdded > 0)
            {
                // Works on a copy of the instance state. The context target and the added stack
                // count are set on that copy for the proc, not on the stored state.
                StatusEffectState statusEffectState = new StatusEffectState();
                // If the instance cannot be found by handle, for example because the database
                // returned an invalid handle, the OnStatusEffectAdded proc is skipped.
                if(statusEffectDbRo.TryGetStatusEffectStateCopy(setTargetAttachedUnitHandle, statusEffectInstanceHandle, ref statusEffectState))
                {
                    statusEffectState.SetContextTargetUnit(setTargetAttachedUnitHandle);
                    // The number of stacks just added is handed to the proc through the context
                    // integer. Example: adding 3 stacks gives 3, not the new total.
                    statusEffectState.SetContextInteger(numStacksAdded);
                    
                    // proc effect for on status effect added
                    CombatEngineHelper.ProcStatusEffect(setTargetAttachedUnitHandle, ProcType.OnStatusEffectAdded, statusEffectState, statusData, null, null, FixVec2.Zero, FixVec2.Zero, null,
                        statusData, null, null, false, out var _, worldEngine, worldState, worldStateChanges, assetLibrary);
                }
            }
        }
        
        /// <summary>
        /// Id-based removal with three modes. With applyToAllInstances, stackCount is removed from
        /// every instance of the data. With a valid instance handle, stackCount is removed from
        /// that one instance. Otherwise every instance is removed whole and stackCount is not used.
        /// An id that does not resolve removes nothing.
        /// </summary>
        public static void RemoveStatusEffect(EntityHandle entityHandle, int stackCount, string statusDataId, Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusInstanceHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, EntityHandle? optionalSourceFilter = default, bool applyToAllInstances = false)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(statusDataId), "Expected statusDataId to be valid");
            
            if (assetLibrary.TryGetData<StatusEffectData>(statusDataId, out var statusData))
            {
                if (applyToAllInstances)
                {
                    RemoveStatusEffectForAllInstances(entityHandle, stackCount, statusData, worldEngine, worldState, assetLibrary, worldStateChanges, optionalSourceFilter);
                }
                else if (statusInstanceHandle.IsValid)
                {
                    RemoveStatusEffect(entityHandle, statusInstanceHandle, stackCount, statusData, worldEngine, worldState, assetLibrary, worldStateChanges, optionalSourceFilter);
                }
                else
                {
                    // A null respawn list means run-persistent statuses removed here are not
                    // collected for re-adding.
                    RemoveAllStatusEffectInstances(entityHandle, statusData, null, worldEngine, worldState, assetLibrary, worldStateChanges, optionalSourceFilter);
                }
            }


        }


        /// <summary>
        /// Removes stacks from one instance and only reacts when the database reports stacks
        /// removed. The change event and the stat reversal both use the counts and source handle
        /// the database returns, not the requested stackCount.
        /// </summary>
        public static void RemoveStatusEffect(EntityHandle attachedUnitHandle, Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle, int stackCount, StatusEffectData statusData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, EntityHandle? optionalSourceFilter = default)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();

            // optionalSourceFilter is passed to the database and can limit which instance's stacks
            // are removed to those applied by a given source.
            var removedStatusEffectInfo = statusEffectDB.RemoveStatusEffect(attachedUnitHandle, stackCount, statusEffectInstanceHandle, optionalSourceFilter);
            if (removedStatusEffectInfo.stacksRemoved > 0)
            {
                var targetTeam = unitCombatDB.GetTeam(attachedUnitHandle);
                var inActiveCombat =  CombatZoneDBHelper.IsInActiveCombat(attachedUnitHandle, unitCombatDB, combatZoneDbRo);
                worldStateChanges.Add(new WorldStateChangeUnitRemoveStatusEffectStacks(attachedUnitHandle, removedStatusEffectInfo.sourceEntityHandle, targetTeam, inActiveCombat, statusEffectInstanceHandle, statusData, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.newStacksValue), false);

                HandleStatusEffectRemoval(removedStatusEffectInfo.statusEffectState, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.sourceEntityHandle, attachedUnitHandle, statusData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Applies the same stackCount to each instance of the data on the unit, one database call
        /// per instance, each with its own change event and stat reversal.
        /// </summary>
        public static void RemoveStatusEffectForAllInstances(EntityHandle attachedUnitHandle, int stackCount, StatusEffectData statusData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, EntityHandle? optionalSourceFilter = default)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();


            var statusEffectDataId = statusData.Guid;
            // Instance handles are collected into a pooled list first, so the database removals
            // run after enumeration of GetStatusEffects has finished. The using returns the list
            // to the pool.
            using var statusEffectInstanceHandlesToRemove = GenericPools.GetList<Handle<LansaLix.Ares.WorldHandle.StatusEffect>>(out var instanceHandlesToRemove);
            foreach (var statusEffectState in statusEffectDbRo.GetStatusEffects(attachedUnitHandle))
            {
                // Instances match on data guid, so instances of the same data from different
                // casters are all included.
                if (statusEffectState.StatusDataId == statusEffectDataId)
                {
                    instanceHandlesToRemove.Add(statusEffectState.InstanceHandle);
                }
            }
            foreach (var statusEffectInstanceHandle in instanceHandlesToRemove)
            {
                var removedStatusEffectInfo = statusEffectDB.RemoveStatusEffect(attachedUnitHandle, stackCount, statusEffectInstanceHandle, optionalSourceFilter);
                if (removedStatusEffectInfo.stacksRemoved > 0)
                {
                    var targetTeam = unitCombatDB.GetTeam(attachedUnitHandle);
                    var inActiveCombat =  CombatZoneDBHelper.IsInActiveCombat(attachedUnitHandle, unitCombatDB, combatZoneDbRo);
                    worldStateChanges.Add(new WorldStateChangeUnitRemoveStatusEffectStacks(attachedUnitHandle, removedStatusEffectInfo.sourceEntityHandle, targetTeam, inActiveCombat, statusEffectInstanceHandle, statusData, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.newStacksValue), false);
    
                    HandleStatusEffectRemoval(removedStatusEffectInfo.statusEffectState, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.sourceEntityHandle, attachedUnitHandle, statusData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }  
        
        /// <summary>
        /// Removes every instance of the data at once. Run-persistent ones are appended to
        /// removedStatusEffectsToRespawnOut when the caller supplies it, carrying the full removal
        /// info needed to re-add them later.
        /// </summary>
        public static void RemoveAllStatusEffectInstances(EntityHandle attachedUnitHandle, StatusEffectData statusData, List<RemovedStatusEffectInfo> removedStatusEffectsToRespawnOut, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, EntityHandle? optionalSourceFilter = default)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            
            var removedStatusEffectInfos = statusEffectDB.RemoveAllStatusEffectInstances(attachedUnitHandle, statusData.Guid,optionalSourceFilter);
            foreach (var removedStatusEffectInfo in removedStatusEffectInfos)
            {
                var removedStatusEffect = removedStatusEffectInfo.statusEffectState;
                Log.Assert(LogGroups.Gameplay, removedStatusEffect != null, "Expected removed status effect's state value to never be null");
                // Entries whose state is null get no change event, no stat reversal and no respawn
                // entry.
                if (removedStatusEffect != null)
                {
                    var targetTeam = unitCombatDB.GetTeam(attachedUnitHandle);
                    var inActiveCombat =  CombatZoneDBHelper.IsInActiveCombat(attachedUnitHandle, unitCombatDB, combatZoneDbRo);
                    worldStateChanges.Add(new WorldStateChangeUnitRemoveStatusEffectStacks(attachedUnitHandle, removedStatusEffect.SourceUnitEntityHandle, targetTeam, inActiveCombat, removedStatusEffect.InstanceHandle, statusData, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.newStacksValue), false);
    
                    HandleStatusEffectRemoval(removedStatusEffectInfo.statusEffectState, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.sourceEntityHandle, attachedUnitHandle, statusData, worldEngine, worldState, assetLibrary, worldStateChanges);

                    // Both conditions are required. RemoveOverwrittenStatusesIfAny and the
                    // id-based dispatcher pass null here, so only callers that supply a list, such
                    // as RemoveAllStatusEffects, collect respawn entries.
                    if (removedStatusEffectsToRespawnOut != null && statusData.IsRunPersistent)
                    {
                        removedStatusEffectsToRespawnOut.Add(removedStatusEffectInfo);                        
                    }
                }
            }
        }

        /// <summary>
        /// Removes the channeled instances on one unit whose source is sourceUnitHandle. Each
        /// removed entry's data is looked up from its own StatusDataId, because one call can remove
        /// instances of different data.
        /// </summary>
        public static void RemoveAllChanneledStatusEffectInstancesWithSourceUnit(EntityHandle attachedUnitHandle, EntityHandle sourceUnitHandle, AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            
            var removedStatusEffectInfos = statusEffectDB.RemoveAllChanneledStatusEffectInstancesWithSourceUnit(attachedUnitHandle, sourceUnitHandle);
            foreach (var removedStatusEffectInfo in removedStatusEffectInfos)
            {
                var removedStatusEffect = removedStatusEffectInfo.statusEffectState;
                Log.Assert(LogGroups.Gameplay, removedStatusEffect != null, "Expected removed status effect's state value to never be null");

                StatusEffectData statusData = null;
                // False when the state is null or its data id does not resolve; such entries get
                // no change event and no stat reversal.
                var statusExists = removedStatusEffect != null && assetLibrary.TryGetData<StatusEffectData>(removedStatusEffect.StatusDataId, out statusData);
                Log.Assert(LogGroups.Gameplay, statusExists, "Expected removed status effect's data to be valid");

                if (statusExists)
                {
                    var targetTeam = unitCombatDB.GetTeam(attachedUnitHandle);
                    var inActiveCombat =  CombatZoneDBHelper.IsInActiveCombat(attachedUnitHandle, unitCombatDB, combatZoneDbRo);
                    worldStateChanges.Add(new WorldStateChangeUnitRemoveStatusEffectStacks(attachedUnitHandle, removedStatusEffect.SourceUnitEntityHandle, targetTeam, inActiveCombat, removedStatusEffect.InstanceHandle, statusData, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.newStacksValue), false);

                    // The given source unit, not the database's reported source, is passed as the
                    // caster for stat gating and AI triggers.
                    HandleStatusEffectRemoval(removedStatusEffectInfo.statusEffectState, removedStatusEffectInfo.stacksRemoved, sourceUnitHandle, attachedUnitHandle, statusData, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
        
        /// <summary>
        /// Removes all channeled status effects with the caster
        /// </summary>
        public static void RemoveChanneledStatusEffectsWithCaster(EntityHandle casterUnitEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Sweeps every unit in the caster's combat zone, dead ones included, and strips
            // channeled instances the caster is sourcing.
            Log.Assert(LogGroups.Gameplay, casterUnitEntityHandle.IsValid, "Expected casterUnitEntityHandle to be valid");

            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            // A caster unknown to the unit combat database returns without touching anything.
            if (!unitCombatDbRo.GetHasEntity(casterUnitEntityHandle))
            {
                return;
            }
            
            // Iterate through all units in the caster's combat zone and remove the channeled status effects
            // that have the caster as their source
            var combatZoneEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(casterUnitEntityHandle);
            // A caster outside a combat zone removes nothing, so channeled effects it placed on
            // units stay in place.
            if (combatZoneEntityHandle.IsValid)
            {
                var finishChannelStatusEffectActionData = assetLibrary.GetOrLoadGlobalGameData().GetFinishStatusEffectActionData();
                
                // Team.None is passed as the team argument, and units that are dead are included,
                // so channels on fallen targets are removed too.
                foreach (var affectedUnitEntityHandle in unitCombatDbRo.GetUnitsInCombatZoneIncludingDead(combatZoneEntityHandle, Team.None))
                {
                    RemoveAllChanneledStatusEffectInstancesWithSourceUnit(affectedUnitEntityHandle, casterUnitEntityHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Strips every status from the target, grouped by data: each state's data is passed to
        /// RemoveAllStatusEffectInstances, which removes all instances of that data at once.
        /// Run-persistent ones go into the supplied respawn list.
        /// </summary>
        public static void RemoveAllStatusEffects(EntityHandle targetEntityHandle, List<RemovedStatusEffectInfo> removedStatusEffectsToRespawnOut, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,  WorldStateChanges worldStateChanges)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();

            // The pooled list is a copy of the states taken before any removal, since removals
            // change what the database holds for this entity.
            using var entityRemoveStatusEffectStateInstanceHandles = GenericPools.GetList<StatusEffectState.IReadOnly>(out var removedStatusEffectInstanceStates, statusEffectDB.GetStatusEffects(targetEntityHandle));
            foreach (var statusEffectState in removedStatusEffectInstanceStates)
            {
                // States whose data id does not resolve are left on the unit.
                if (assetLibrary.TryGetData<StatusEffectData>(statusEffectState.StatusDataId, out var statusData))
                {
                    RemoveAllStatusEffectInstances(targetEntityHandle, statusData, removedStatusEffectsToRespawnOut, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
        
        /// <summary>
        /// Calls ApplyPendingStacks on every status of every unit in the target's combat zone,
        /// including the target. No world state change and no stat delta is produced here.
        /// </summary>
        public static void ApplyAllPendingStatuses(EntityHandle targetEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var statusEffectDbRo = worldState.GetStatusEffectDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();

            var combatZone = unitCombatDbRo.GetCombatZoneEntityHandle(targetEntityHandle);
            foreach (var teammateUnitHandle in unitCombatDbRo.GetUnitsInCombatZone(combatZone, Team.None))
            {
                foreach (var statusEffectState in statusEffectDbRo.GetStatusEffects(teammateUnitHandle))
                {
                    statusEffectState.ApplyPendingStacks();
                }
            }
        }
        
        /// <summary>
        /// Scans every unit on Team.Enemy and removes all stacks of each instance whose source is
        /// the given player, firing the removal change and HandleStatusEffectRemoval for each.
        /// </summary>
        public static void RemoveALlStatusEffectsAppliedByPlayer(EntityHandle playerUnitHandle, AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var combatZoneDB = worldState.GetCombatZoneDBRo();

            foreach (var affectedUnitEntityHandle in unitCombatDB.GetUnitsOnTeam(Team.Enemy))
            {
                var affectedUnitStatusEffects = statusEffectDB.GetStatusEffects(affectedUnitEntityHandle);

                // A snapshot copy of the enemy's states, so the database removals below do not run
                // against the list being iterated.
                using var affectedUnitStatusEffect = GenericPools.GetList<StatusEffectState.IReadOnly>(out var removedStatusEffects, affectedUnitStatusEffects);
                foreach (var statusEffectState in removedStatusEffects)
                {
                    var appliedByEntityHandle = statusEffectState.SourceUnitEntityHandle;
                    // The IsValid check keeps an invalid player handle from matching instances
                    // that have no source.
                    if (appliedByEntityHandle.IsValid && statusEffectState.SourceUnitEntityHandle == playerUnitHandle)
                    {
                        if (assetLibrary.TryGetData<StatusEffectData>(statusEffectState.StatusDataId,
                            out var removedStatusEffectData))
                        {
                            // remove the status effect
                            var removedStatusEffectInfo = statusEffectDB.RemoveStatusEffect(affectedUnitEntityHandle, statusEffectState.Stacks, statusEffectState.InstanceHandle, optionalSourceFilter: playerUnitHandle);
                            var actualRemovedStatusEffectState = removedStatusEffectInfo.statusEffectState;
                            Log.Assert(LogGroups.Gameplay, actualRemovedStatusEffectState != null, "Expected removed status effect's state value to never be null");
                            if (actualRemovedStatusEffectState != null && removedStatusEffectInfo.stacksRemoved > 0)
                            {
                                // worldStateChange is required because the next HandleStatusEffectRemoval may start a combat transition,
                                // and the next worldstatechanges for this removal should not be inline after combat transition in the queue
                                var inActiveCombat =  CombatZoneDBHelper.IsInActiveCombat(affectedUnitEntityHandle, unitCombatDB, combatZoneDB);
                                worldStateChanges.Add(new WorldStateChangeUnitRemoveStatusEffectStacks(affectedUnitEntityHandle, actualRemovedStatusEffectState.SourceUnitEntityHandle, unitCombatDB.GetTeam(affectedUnitEntityHandle), inActiveCombat, actualRemovedStatusEffectState.InstanceHandle, 
                                    removedStatusEffectData, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.newStacksValue), false);
                                
                                HandleStatusEffectRemoval(removedStatusEffectInfo.statusEffectState, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.sourceEntityHandle, affectedUnitEntityHandle, removedStatusEffectData, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes statuses on one unit whose source is on Team.Friendly, limited to data whose
        /// DeferPhasedRemoval equals isDeferredRemoval. One call handles either the deferred or the
        /// immediate set of statuses.
        /// </summary>
        public static void RemovePlayerAppliedStatusEffects(EntityHandle attachedUnitHandle, AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, bool isDeferredRemoval)
        {
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var combatZoneDB = worldState.GetCombatZoneDBRo();

            // Snapshot copy taken before removals start, because removing all instances of a data
            // changes the database's list for this unit.
            using var entityRemoveStatusEffectStateInstanceHandles = GenericPools.GetList<StatusEffectState.IReadOnly>(out var removedStatusEffectInstanceStates, statusEffectDB.GetStatusEffects(attachedUnitHandle));
            foreach (var statusEffectState in removedStatusEffectInstanceStates)
            {
                if (!statusEffectState.SourceUnitEntityHandle.IsInvalid)
                {
                    // Holds the attached unit's team, which is the team reported in the queued
                    // change.
                    var sourceUnitTeam = unitCombatDB.GetTeam(attachedUnitHandle);
                    if (unitCombatDB.GetTeam(statusEffectState.SourceUnitEntityHandle) == Team.Friendly
                        && assetLibrary.TryGetData<StatusEffectData>(statusEffectState.StatusDataId, out var removedStatusEffectData)
                        && isDeferredRemoval == removedStatusEffectData.DeferPhasedRemoval)
                    {
                        // The source filter is null, so once a friendly-sourced instance
                        // qualifies, every instance of that data on the unit is removed. Example:
                        // data X held from a friendly caster and from an enemy caster loses both
                        // instances.
                        var removedStatusEffectsForAllInstances = statusEffectDB.RemoveAllStatusEffectInstances(attachedUnitHandle, removedStatusEffectData.Guid,optionalSourceHandle: null);
                        foreach (var removedStatusEffectInfo in removedStatusEffectsForAllInstances)
                        {
                            var removedStatusEffect = removedStatusEffectInfo.statusEffectState;
                            Log.Assert(LogGroups.Gameplay, removedStatusEffect != null, "Expected removed status effect's state value to never be null");
                            if (removedStatusEffect != null && removedStatusEffectInfo.stacksRemoved > 0)
                            {
                                // worldStateChange is required because the next HandleStatusEffectRemoval may start a combat transition,
                                // and the next worldstatechanges for this removal should not be inline after combat transition in the queue
                                var inActiveCombat =  CombatZoneDBHelper.IsInActiveCombat(attachedUnitHandle, unitCombatDB, combatZoneDB);
                                worldStateChanges.Add(new WorldStateChangeUnitRemoveStatusEffectStacks(attachedUnitHandle, removedStatusEffect.SourceUnitEntityHandle, sourceUnitTeam , inActiveCombat, removedStatusEffect.InstanceHandle, 
                                    removedStatusEffectData, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.newStacksValue), false);
    
                                HandleStatusEffectRemoval(removedStatusEffectInfo.statusEffectState, removedStatusEffectInfo.stacksRemoved, removedStatusEffectInfo.sourceEntityHandle, attachedUnitHandle, removedStatusEffectData, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the proc effect has no tags or requiredTags is null, otherwise true if
        /// any effect tag appears in requiredTags. Example: effect tags {A, B} with required {B}
        /// passes. A non-null empty required list fails against any tagged effect.
        /// </summary>
        public static bool GetPassesTags(StatusEffectData.ProcEffect procEffect, IReadOnlyList<ActionTagData> requiredTags)
        {
            var effectTags = procEffect.GetActionTags();
            if (effectTags.Count == 0 || requiredTags == null)
            {
                return true;
            }
            
            foreach (var actionTagData in effectTags)
            {
                if (requiredTags.Contains(actionTagData))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Linear scan of the entity's states by instance handle; see TryGetStatusEffectInstance.
        /// </summary>
        public static bool GetHasStatusEffectInstance(EntityHandle targetEntityHandle, Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle, StatusEffectDB.IReadonly statusEffectDbRo)
        {
            return TryGetStatusEffectInstance(targetEntityHandle, statusEffectInstanceHandle, statusEffectDbRo, out var _);
        }

        /// <summary>
        /// Returns true on the first id found on the target. An empty id list returns false.
        /// expectedToFind is forwarded to every lookup.
        /// </summary>
        public static bool GetHasAnyStatusEffectInstance(EntityHandle targetEntityHandle, IReadOnlyList<string> statusEffectDataIds, bool expectedToFind, StatusEffectDB.IReadonly statusEffectDbRo)
        {
            var result = false;
            foreach (var statusEffectDataId in statusEffectDataIds)
            {
                if (statusEffectDbRo.TryFindStatusEffectInstanceHandle(targetEntityHandle, statusEffectDataId, out var _, expectedToFind))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Checks only Team.Friendly units that UnitCombatDBHelper reports as players, and returns
        /// true on the first state whose data id is in the list.
        /// </summary>
        public static bool GetAnyPlayerHasAnyStatusEffectInstance(IReadOnlyList<string> statusEffectDataIds, UnitCombatDB.IReadonly unitCombatDbRo, StatusEffectDB.IReadonly statusEffectDbRo)
        {
            foreach (var friendlyEntHandle in unitCombatDbRo.GetUnitsOnTeam(Team.Friendly))
            {
                if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, friendlyEntHandle))
                {
                    var statusEffectStates = statusEffectDbRo.GetStatusEffects(friendlyEntHandle);
                    foreach (var statusEffectState in statusEffectStates)
                    {
                        foreach (var statusEffectDataId in statusEffectDataIds)
                        {
                            if (statusEffectState.StatusDataId == statusEffectDataId)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Linear scan. value stays null and the result is false when no state on the entity has
        /// this instance handle.
        /// </summary>
        public static bool TryGetStatusEffectInstance(EntityHandle targetEntityHandle, Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectInstanceHandle, StatusEffectDB.IReadonly statusEffectDbRo, out StatusEffectState.IReadOnly value)
        {
            var returnValue = false;

            value = null;
            
            var statusEffectStates = statusEffectDbRo.GetStatusEffects(targetEntityHandle);
            foreach (var statusEffectState in statusEffectStates)
            {
                if (statusEffectState.InstanceHandle == statusEffectInstanceHandle)
                {
                    value = statusEffectState;
                    returnValue = true;
                    break;
                }
            }
            
            return returnValue;
        }
        
        /// <summary>
        /// Undoes what the add path applied: stat entries, the dynamic stats stored on the removed
        /// state, then the OnStatusInstanceRemoved proc and the AI triggers. casterEntityHandle is
        /// used for stat gating and as the AI trigger source.
        /// </summary>
        private static void HandleStatusEffectRemoval(StatusEffectState removedStatusEffect, int stacksRemoved, EntityHandle casterEntityHandle, EntityHandle attachedUnitHandle, StatusEffectData statusData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();
            var scriptableObjectDBRo = worldState.GetScriptableObjectDBRo();
            var statusEffectDBRo = worldState.GetStatusEffectDBRo();
            var equipmentDBRo = worldState.GetEquipmentDBRo();

            // Stat entries are reversed when a removed state exists or when the mode is
            // PerStatusEffect. Dynamic stats are reversed only when the state exists, since they
            // are read from it.
            if (removedStatusEffect != null || statusData.GetStatAdjustmentMode() == StatusEffectStatAdjustmentMode.PerStatusEffect)
            {
                foreach (var statEntry in statusData.StatEntries)
                {
                    RemoveStatEntry(stacksRemoved, casterEntityHandle, attachedUnitHandle, statusData, worldEngine, worldState,
                        assetLibrary, worldStateChanges, statEntry, statusEffectDBRo);
                }

                if(removedStatusEffect != null)
                {
                    // Each dynamic stat is subtracted by its stored value. Example: a stored +8
                    // becomes a -8 delta.
                    foreach(var dynStat in removedStatusEffect.DynamicStats)
                        StatHelper.ModifyStatDelta(attachedUnitHandle, dynStat.StatDataGuid, -dynStat.StatValue, GameplayChangeContext.StatusEffectRemoved, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }
            }

            if (removedStatusEffect != null)
            {
                EquipmentData effectSourceEquip = null;
                EntityHandle sourceEquip = removedStatusEffect.ContextEquipmentHandle;
                // Equipment that no longer exists, or whose data id does not resolve, leaves
                // effectSourceEquip null for the proc.
                if (sourceEquip.IsValid && equipmentDBRo.GetHasEntity(sourceEquip))
                {
                    var equipmentDataId = equipmentDBRo.GetEquipmentDataId(sourceEquip);
                    if (equipmentDataId != null && assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out var equipmentData))
                        effectSourceEquip = equipmentData;
                }

                // Sets the context target on the removed state so the proc sees which unit lost
                // the status.
                removedStatusEffect.SetContextTargetUnit(attachedUnitHandle);

                CombatEngineHelper.ProcStatusEffect(attachedUnitHandle, ProcType.OnStatusInstanceRemoved, removedStatusEffect, statusData, effectSourceEquip, null, FixVec2.Zero, FixVec2.Zero, null,
                    null, null, null, false, out var _,worldEngine, worldState, worldStateChanges, assetLibrary);

                CombatEngineHelper.CheckAndTriggerAIStateChange(AIStateTransitionTrigger.StatusEffectRemoved, casterEntityHandle, attachedUnitHandle, worldState, assetLibrary, worldStateChanges);

                if (statusData.IsChanneled)
                {
                    CombatEngineHelper.CheckAndTriggerAIStateChange(AIStateTransitionTrigger.ChanneledStatusEffectRemoved, casterEntityHandle, attachedUnitHandle, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Mirror of the add-side stat step for one entry. The caster-held restricting status is
        /// checked against the caster's statuses at removal time, not as they were when the stack
        /// was added.
        /// </summary>
        private static void RemoveStatEntry(int stacksRemoved, EntityHandle casterEntityHandle, EntityHandle attachedUnitHandle,
            StatusEffectData statusData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges, StatEntryData statEntry, StatusEffectDB.IReadonly statusEffectDbRo)
        {
            //if stat has an associated restrictive status effect, ignore this 
            if (statEntry.TryGetSourceHasStatusEffect(out var restrictStatusEffect))
            {
                //skip it if the source does not have the status effect
                if (!statusEffectDbRo.TryFindStatusEffectInstanceHandle(casterEntityHandle,
                        restrictStatusEffect.Guid, out var statusEntityInstanceHandle))
                {
                    return;
                }
            }

            // Example: Value 5 with PerStatusEffect and 2 stacks removed gives -10. Other modes
            // give -5 whatever the stack count.
            var totalDelta = -1 * statEntry.Value;

            if (statusData.GetStatAdjustmentMode() == StatusEffectStatAdjustmentMode.PerStatusEffect)
                totalDelta = totalDelta * stacksRemoved;

            StatHelper.ModifyStatDelta(attachedUnitHandle, statEntry.StatData.Guid, totalDelta,
                GameplayChangeContext.StatusEffectRemoved, worldEngine, worldState, assetLibrary, worldStateChanges,
                false);
        }


        /// <summary>
        /// Applies each mutator element to every unit in the unit combat database. The caller's
        /// enemyScalingFilter is used for all elements here, while ApplyAllMutatorsToUnit uses each
        /// element's own filter.
        /// </summary>
        public static void ApplyStageMutator(StageMutatorData stageMutatorData, bool isAppliedMidRun,  AssetLibrary assetLibrary,  WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, StageMutatorEnemyScalingModelFilter enemyScalingFilter = StageMutatorEnemyScalingModelFilter.Everything)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();

            foreach (var mutatorElement in stageMutatorData.MutatorElements)
            {
                foreach (var unitEntHandle in unitCombatDB.GetUnits())
                {
                    ApplyStageMutatorStatusEffectToUnit(mutatorElement, unitEntHandle, assetLibrary, worldEngine, worldState, worldStateChanges, enemyScalingFilter);
                }
            }
        }
        
        /// <summary>
        /// Applies all stage mutators, then all daily-challenge mutators, to one unit. Units whose
        /// data sets IgnoresMutators are skipped. A unit with no resolvable unit data still gets
        /// them.
        /// </summary>
        public static void ApplyAllMutatorsToUnit(EntityHandle unitEntHandle, AssetLibrary assetLibrary,  WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var worldGenDB = worldState.GetWorldGenerationDB();
            
            if (CombatEngineHelper.TryGetUnitData(unitEntHandle, scriptableObjectDbRo, assetLibrary, out var unitData))
            {
                if (unitData.IgnoresMutators)
                    return;
            }

            foreach (var mutatorGuidToApply in worldGenDB.GetStageMutatorsGuids())
            {
                // Mutator guids that do not resolve are skipped without logging.
                if (assetLibrary.TryGetData<StageMutatorData>(mutatorGuidToApply, out var mutatorData))
                {
                    foreach (var mutatorDataElement in mutatorData.MutatorElements)
                    {
                        if(mutatorDataElement.StatusEffectData != null)
                            ApplyStageMutatorStatusEffectToUnit(mutatorDataElement, unitEntHandle, assetLibrary, worldEngine,
                                worldState, worldStateChanges, mutatorDataElement.EnemyScalingFilter);
                    }
                }
            }

            foreach (var dailyMutatorGuidToApply in worldGenDB.GetDailyChallengeMutatorGuids())
            {
                if (assetLibrary.TryGetData<StageMutatorData>(dailyMutatorGuidToApply, out var mutatorData))
                {
                    foreach (var mutatorDataElement in mutatorData.MutatorElements)
                    {
                        ApplyStageMutatorStatusEffectToUnit(mutatorDataElement, unitEntHandle, assetLibrary,
                            worldEngine, worldState, worldStateChanges, mutatorDataElement.EnemyScalingFilter);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses ApplyAllMutatorsToUnit for one unit by removing every instance of each mutator
        /// element's status data, stage mutators first, then daily-challenge mutators.
        /// </summary>
        public static void RevokeAllMutatorsFromUnit(EntityHandle unitEntHandle, AssetLibrary assetLibrary,
            WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var worldGenDB = worldState.GetWorldGenerationDB();
            
            if (CombatEngineHelper.TryGetUnitData(unitEntHandle, scriptableObjectDbRo, assetLibrary, out var unitData))
            {
                if (unitData.IgnoresMutators)
                    return;
            }

            foreach (var mutatorGuidToApply in worldGenDB.GetStageMutatorsGuids())
            {
                if (assetLibrary.TryGetData<StageMutatorData>(mutatorGuidToApply, out var mutatorData))
                {
                    foreach (var mutatorDataElement in mutatorData.MutatorElements)
                    {
                        if (mutatorDataElement.StatusEffectData != null)
                        {
                            // An invalid instance handle with applyToAllInstances false routes to
                            // RemoveAllStatusEffectInstances, so the 0 stack count is not used and
                            // all instances are removed, including any not added by a mutator.
                            RemoveStatusEffect(unitEntHandle, 0, mutatorDataElement.StatusEffectData.Guid,
                                Handle<LansaLix.Ares.WorldHandle.StatusEffect>.Invalid, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }
            }

            foreach (var dailyMutatorGuidToRevoke in worldGenDB.GetDailyChallengeMutatorGuids())
            {
                if (assetLibrary.TryGetData<StageMutatorData>(dailyMutatorGuidToRevoke, out var mutatorData))
                {
                    foreach (var mutatorDataElement in mutatorData.MutatorElements)
                    {
                        if (mutatorDataElement.StatusEffectData != null)
                        {
                            RemoveStatusEffect(unitEntHandle, 0, mutatorDataElement.StatusEffectData.Guid,
                                Handle<LansaLix.Ares.WorldHandle.StatusEffect>.Invalid, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds one stack of the element's status with the unit as its own caster. The element's
        /// team must equal the unit's team, and non-friendly units must also pass the scaling-model
        /// filter.
        /// </summary>
        private static void ApplyStageMutatorStatusEffectToUnit(StageMutatorDataElement stageMutatorDataElement, EntityHandle unitEntHandle, AssetLibrary assetLibrary, WorldEngine worldEngine, WorldState worldState,  WorldStateChanges worldStateChanges, StageMutatorEnemyScalingModelFilter enemyScaling)
        {
            if (stageMutatorDataElement.StatusEffectData == null)
                return;

            var unitCombatDB = worldState.GetUnitCombatDB();

            var unitTeam = unitCombatDB.GetTeam(unitEntHandle);
            if (unitTeam != stageMutatorDataElement.Team)
                return;
            
            // Friendly units skip the scaling check. For others, StageMutatorHelper decides from
            // the unit's scaling model and the given filter.
            if (unitTeam != Team.Friendly && !StageMutatorHelper.ShouldApplyToEnemyScale(unitCombatDB.GetScalingModel(unitEntHandle), enemyScaling))
                return;
            
            var combatZoneEnt = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(unitEntHandle);
            var turnToAssignEffectTo = -1;

            // Same turn lookup as AddStatusEffectImpl: -1 outside a combat zone or when the zone
            // has no combat state.
            if(combatZoneEnt.IsValid && worldState.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneEnt, out var combatState))
                turnToAssignEffectTo = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn();
            
            // Heal notifications are suppressed, so a max-health gain from a mutator heals
            // quietly.
            AddStatusEffect(unitEntHandle, unitEntHandle, 1, turnToAssignEffectTo, combatZoneEnt, stageMutatorDataElement.StatusEffectData, null,
                worldEngine, worldState, assetLibrary, worldStateChanges, suppressHealNotification: true);
        }

        /// <summary>
        /// The whole part of suffixRate is guaranteed and the fractional part is a chance for one
        /// more. Example: rate 2.3 gives floor 2, plus one more when rng.NextFix() is below 0.3, so
        /// the result is 2 or 3.
        /// </summary>
        public static int RollNumSuffixesToApply(Fix suffixRate, RNG rng)
        {
            var numSuffixes = (int)FixMath.Floor(suffixRate);

            if (rng.NextFix() < suffixRate - numSuffixes)
                numSuffixes++;

            return numSuffixes;
        }

        // strategy: if empty list, give first application
        // otherwise, track all known indexes and roll an index that hasn't been tracked
        // if all possible roll indexes have been tracked, then clear the list and roll again
        // increment all roll indexes if less than tracked index
        // add rolled index to list
        public static int RollRandomSuffix(int numStatusEffects, List<int> alreadyAppliedSuffixIndices, RNG rng)
        {
            // Rolls a value in 0..numStatusEffects-1 that is not in alreadyAppliedSuffixIndices,
            // then records it. The index list is sorted and extended in place, so it carries
            // history between calls.
            Log.Assert(LogGroups.Gameplay, numStatusEffects > 0, "");
            
            // no valid indexes to roll
            // probably shouldn't hit here but just in case...
            if (numStatusEffects <= 0)
            {
                return 0;
            }

            // Once every index has been used, the history resets and all indices become rollable
            // again. Example: 3 effects with [0, 1, 2] recorded clears to [].
            if (alreadyAppliedSuffixIndices != null && alreadyAppliedSuffixIndices.Count >= numStatusEffects)
            {
                alreadyAppliedSuffixIndices.Clear();
            }
            
            var numSkippedRolls = alreadyAppliedSuffixIndices?.Count ?? 0;
            // The raw roll covers only the unused slots. Example: 5 effects with 2 used gives raw
            // rolls 0..2.
            var numRollableIndexes = numStatusEffects - numSkippedRolls;
            
            Log.Assert(LogGroups.Gameplay, numRollableIndexes > 0, "");
                
            // first roll
            var rollIndex = rng.Next(numRollableIndexes);
            
            // With a null list the raw roll is returned as is, with no exclusion and no tracking.
            if (alreadyAppliedSuffixIndices != null)
            {
                // Sorted ascending so each bump can push the roll past later used indices.
                // Example: 5 effects, used [3, 1] sorts to [1, 3]. A raw 2 passes 1 and becomes 3,
                // then passes 3 and becomes 4. A raw 1 becomes 2, which is below 3, so 2 is
                // returned. A raw 0 stays 0.
                alreadyAppliedSuffixIndices.Sort();
                foreach (var appliedSuffixIndex in alreadyAppliedSuffixIndices)
                {
                    if (rollIndex >= appliedSuffixIndex)
                    {
                        rollIndex++;
                    }
                }

                // The chosen index is appended unsorted; the next call sorts again before use.
                alreadyAppliedSuffixIndices.Add(rollIndex);
            }
            
            return rollIndex;
        }

        /// <summary>
        /// For each purchasable status entry in global data, reads the player's record value and
        /// adds that many stacks to the player.
        /// </summary>
        public static void ApplyAllStatusEffectStacksForAllPlayerRecords(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var purchasables = assetLibrary.GetOrLoadGlobalGameData().GetPlayerPurchasableStatusEffects();
            foreach (var purchasableEntry in purchasables)
            {
                ApplyStatusEffectStacksForPlayerRecordImpl(playerUnitHandle, purchasableEntry.PlayerRecord,
                    purchasableEntry.StatusEffectData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Adds a single stack for the purchasable entry tied to this record, with turn 0 and no
        /// combat zone. Returns false when no entry uses the record.
        /// </summary>
        public static bool TryApplySingleStatusEffectStackForNewPlayerRecord(EntityHandle playerUnitHandle,
            PlayerRecordVariableData playerRecord, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var didApply = false;
            if (TryGetStatusEffectDataForPlayerRecord(playerUnitHandle, playerRecord, assetLibrary.GetOrLoadGlobalGameData(), out var statusEffectData))
            {
                AddStatusEffect(playerUnitHandle, playerUnitHandle, 1, 0,
                    EntityHandle.InvalidEntity, statusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges);
                didApply = true;
            }

            return didApply;
        }

        /// <summary>
        /// Matches by reference, not by value, and the first matching entry wins.
        /// </summary>
        private static bool TryGetStatusEffectDataForPlayerRecord(EntityHandle playerUnitHandle,
            PlayerRecordVariableData playerRecord, GlobalGameData globalGameData,
            out StatusEffectData statusEffectData)
        {
            var found = false;
            statusEffectData = null;
            var purchasables = globalGameData.GetPlayerPurchasableStatusEffects();
            foreach (var purchasableEntry in purchasables)
            {
                if (ReferenceEquals(purchasableEntry.PlayerRecord, playerRecord))
                {
                    statusEffectData = purchasableEntry.StatusEffectData;
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Converts the record value into a stack count: Bool gives 1 or 0, Byte and Integer give
        /// the value itself. Other types log an error and add nothing. Example: an Integer record
        /// of 3 adds 3 stacks, while 0 or less adds none.
        /// </summary>
        private static void ApplyStatusEffectStacksForPlayerRecordImpl(EntityHandle playerUnitHandle,
            PlayerRecordVariableData playerRecord, StatusEffectData statusEffectData, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var playerRecordValue = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerUnitHandle,
                playerRecord, worldEngine, worldState, assetLibrary);

            var stacksToApply = 0;
            switch (playerRecordValue.ActualDataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    stacksToApply = playerRecordValue.GetBool() ? 1 : 0;
                    break;
                case PlayerRecordVariableDataType.Byte:
                    stacksToApply = playerRecordValue.GetByte();
                    break;
                case PlayerRecordVariableDataType.Integer:
                    stacksToApply = playerRecordValue.GetInt();
                    break;
                default:
                    Log.Error(LogGroups.Gameplay,
                        "Unhandled player record type when attempting to apply player purchased status effect: " +
                        Enum.GetName(typeof(PlayerRecordVariableDataType), playerRecordValue.ActualDataType));
                    break;
            }

            if (stacksToApply > 0)
            {
                // The player is both caster and target, with turn 0 and no combat zone.
                AddStatusEffect(playerUnitHandle, playerUnitHandle, stacksToApply, 0,
                    EntityHandle.InvalidEntity, statusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Grants a totem's status once per unit and totem pair. Unlike AddStatusEffect it writes
        /// stacks straight to the database: there is no death check, heal, proc or AI trigger, and
        /// every stat entry is multiplied by the stacks added whatever the stat mode or restricting
        /// status.
        /// </summary>
        public static void ActivateTotem(EntityHandle unitEntityHandle, EntityHandle totemEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unityEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, totemEntityHandle.IsValid, "Expected totemEntHandle to be valid");
            var interactableDB = worldState.GetInteractableDB();
            var statusEffectDB = worldState.GetStatusEffectDB();
            var unitCombatDB = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();

            // Each unit gets one use of a given totem. The usage flag is set at the end of the
            // method.
            if(interactableDB.GetInteractableUsedByUnit(totemEntityHandle, unitEntityHandle))
                return; // already used the totem... no more power for you!
            
            // Missing interactable data returns before the usage flag is set, so the unit can try
            // again.
            if (!assetLibrary.TryGetData(interactableDB.GetInteractableDataGuid(totemEntityHandle), out InteractableData interactableData))
                return;
            var statusEffectEntryData = interactableData.GetStatusEffectEntryData();
            if (statusEffectEntryData != null && statusEffectEntryData.StatusEffectData != null)
            {
                var combatZoneEnt = unitCombatDB.GetCombatZoneEntityHandle(unitEntityHandle);
                var turnToAssignEffectTo = -1;

                if(combatZoneEnt.IsValid && combatZoneDbRo.TryGetCombatStateRo(combatZoneEnt, out var combatState))
                    turnToAssignEffectTo = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurn();

                // A status blocked by an overwriting one returns before the usage flag is set, so
                // the totem stays usable for this unit.
                if (StatusIsCurrentlyOverwritten(unitEntityHandle, statusEffectEntryData.StatusEffectData, statusEffectDB, assetLibrary))
                {
                    return;
                }

                RemoveOverwrittenStatusesIfAny(unitEntityHandle, statusEffectEntryData.StatusEffectData, worldEngine,
                    worldState, assetLibrary, worldStateChanges);
                
                var inActiveCombat = CombatZoneDBHelper.IsInActiveCombat(unitEntityHandle, unitCombatDB, combatZoneDbRo);
                // The database records an invalid caster, while the change below names the totem
                // as the source.
                var finalStackValue = statusEffectDB.AddStatusEffect(unitEntityHandle, EntityHandle.InvalidEntity, EntityHandle.InvalidEntity, statusEffectEntryData.StackCount, turnToAssignEffectTo, combatZoneEnt, statusEffectEntryData.StatusEffectData, inActiveCombat, out var newStackAdded, out var numStacksAdded, out var statusEffectInstanceHandle);
                if (numStacksAdded > 0)
                {
                    var targetTeam = unitCombatDB.GetTeam(unitEntityHandle);
                    worldStateChanges.Add(new WorldStateChangeUnitAddStatusEffectStacks(unitEntityHandle, totemEntityHandle, targetTeam, inActiveCombat, statusEffectInstanceHandle, statusEffectEntryData.StatusEffectData, numStacksAdded, finalStackValue), false);
    
                    foreach (var statEntry in statusEffectEntryData.StatusEffectData.StatEntries)
                    {
                        // Example: Value 4 with 2 stacks added gives +8 regardless of the data's
                        // stat mode.
                        StatHelper.ModifyStatDelta(unitEntityHandle, statEntry.StatData.Guid, statEntry.Value * numStacksAdded, GameplayChangeContext.StatusEffectAdded, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    }
                }
            }
            
            // Reached when the interactable has no status entry too, which marks the totem used
            // without granting anything.
            interactableDB.SetInteractableUsedByUnit(totemEntityHandle, unitEntityHandle, true);
        }


        /// <summary>
        /// Opens a draft for a unit at an interactable. An active draft replays its stored choices
        /// to the client without rolling. A completed draft only logs a warning. Otherwise the
        /// draft is stored and the free first roll runs.
        /// </summary>
        public static void PassiveUpgradeDraftStart(EntityHandle draftingUnitHandle, EntityHandle interactableHandle,
            PassiveUpgradeDraftData passiveUpgradeDraftData, int numToDraft, RarityType baseRarity, RarityType maxRarity, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, draftingUnitHandle.IsValid, "Expected draftingUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, numToDraft > 0, "Expected numToDraft > 0");

            var abilityDraftDB = worldState.GetAbilityDraftDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var worldGenerationDBRo = worldState.GetWorldGenerationDBRo();

            // Reseeds with a roll count of 0 along with the unit and interactable handles.
            // RerollPassiveDraftImpl reseeds again with the stored roll count before it draws.
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay,0, draftingUnitHandle, interactableHandle, worldState: worldState, assetLibrary: assetLibrary);

            // Resume path: the choices already stored in AbilityDraftDB are sent again unchanged,
            // so reopening an active draft does not produce new options.
            if (abilityDraftDB.TryGetHasActiveDraft(draftingUnitHandle, interactableHandle, out var hasActiveDraft) && hasActiveDraft &&
                abilityDraftDB.TryGetChoices(draftingUnitHandle, interactableHandle, out IEnumerable<ActivePassiveUpgradeDraftChoice.IReadonly> existingDraftIdsAndRarities))
            {
                // populate the choices stored based on data in abilityDraftDb
                using var statusEffectDataPooledObject = GenericPools.GetList<StatusEffectData>(out var choicesToDraft);
                using var statusEffectRarityDataPooledObject = GenericPools.GetList<RarityType>(out var choicesRarity);
                foreach (var choiceState in existingDraftIdsAndRarities)
                {
                    var storedDataId = choiceState.GetStatusEffectDataId();
                    var storedRarity = choiceState.GetRarity();
                    // One stored choice whose data cannot be loaded aborts the whole resume after
                    // logging, with no change queued.
                    if (assetLibrary.TryGetData<StatusEffectData>(storedDataId, out var statusEffectData))
                    {
                        choicesToDraft.Add(statusEffectData);
                        choicesRarity.Add(storedRarity);
                    }
                    else
                    {
                        // failed to find the statusEffectData... probably a content mismatch issue
                        Log.Error(LogGroups.Gameplay, $"Unable to load StatusEffectData: {storedDataId} while loading existing choices for status effect draft for player: {draftingUnitHandle} interactable: {interactableHandle}");
                        return;
                    }
                }
                
                var allowReroll = IsPassiveDraftRerollAllowed(draftingUnitHandle, interactableHandle, abilityDraftDB,
                    worldGenerationDBRo, assetLibrary);
                abilityDraftDB.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRolls);
                // Cost at the current stored roll count, which is the price of the next reroll.
                var rerollCost = CalculateRerollCost(numRolls, passiveUpgradeDraftData);

                // The pass-and-heal amount shown is the configured HealOnPassAmount as computed by
                // DamageHelper.GetHeal for the unit healing itself.
                var healOnPassAmount = DamageHelper.GetHeal(passiveUpgradeDraftData.HealOnPassAmount, draftingUnitHandle, draftingUnitHandle, worldState);
                
                worldStateChanges.Add(new WorldStateChangePassiveUpgradeDraftStarted(draftingUnitHandle, interactableHandle, choicesToDraft, choicesRarity, allowReroll, rerollCost.currencyType, rerollCost.rerollCost, passiveUpgradeDraftData.AllowPassAndHeal, healOnPassAmount), false);
                return;
            }
            
            if (abilityDraftDB.TryGetHasCompleteDraft(draftingUnitHandle, interactableHandle, out var hasCompletedDraft) && hasCompletedDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to start draft for interactable {interactableHandle} but the draft has already ended");
                return;
            }
            
            // The result of TryStartDraft is not checked. RerollPassiveDraftImpl checks for an
            // active draft itself and returns with a warning if none exists.
            abilityDraftDB.TryStartDraft(draftingUnitHandle, interactableHandle, passiveUpgradeDraftData, numToDraft, baseRarity, maxRarity);

            // initial roll, no currency cost
            RerollPassiveDraftImpl(draftingUnitHandle, interactableHandle, isInitialRoll:true, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// True only when the draft's data id is stored, resolves to PassiveUpgradeDraftData, and
        /// that data sets AllowReroll. It ignores the cost.
        /// </summary>
        public static bool IsPassiveDraftRerollAllowed(EntityHandle draftingUnitHandle, EntityHandle interactableHandle,
            AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary)
        {
            return IsPassiveDraftRerollAllowedImpl(draftingUnitHandle, interactableHandle, abilityDraftDbRo,
                worldGenerationDbRo, assetLibrary, out _);
        }
        
        /// <summary>
        /// A missing or zero roll count always allows rolling, because that is the free first roll.
        /// After that, the draft must allow rerolls and the unit must hold at least the cost.
        /// Example: a cost of 50 with 40 of that currency returns false.
        /// </summary>
        public static bool CanRerollPassiveDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary)
        {
            if (!abilityDraftDbRo.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRolls) || numRolls == 0)
            {
                // initial roll is allowed
                return true;
            }
            
            if (!IsPassiveDraftRerollAllowedImpl(draftingUnitHandle, interactableHandle, abilityDraftDbRo,
                    worldGenerationDbRo,
                    assetLibrary, out var passiveUpgradeDraftData))
            {
                return false;
            }

            var rerollCost = CalculateRerollCost(numRolls, passiveUpgradeDraftData);
            return inventoryDbRo.GetCurrencyAmount(draftingUnitHandle, rerollCost.currencyType) >= rerollCost.rerollCost;
        }

        /// <summary>
        /// Also returns the resolved draft data, so CanRerollPassiveDraft can price the reroll
        /// without a second lookup.
        /// </summary>
        private static bool IsPassiveDraftRerollAllowedImpl(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo, AssetLibrary assetLibrary, out PassiveUpgradeDraftData passiveUpgradeDraftData)
        {
            passiveUpgradeDraftData = null;
            
            if (!abilityDraftDbRo.TryGetPassiveDraftDataId(draftingUnitHandle, interactableHandle, out var passiveDraftDataId)
                || !assetLibrary.TryGetData<PassiveUpgradeDraftData>(passiveDraftDataId, out passiveUpgradeDraftData))
            {
                return false;
            }

            if (!passiveUpgradeDraftData.AllowReroll)
                return false;

            return true;
        }

        /// <summary>
        /// Entry point for paid rerolls: isInitialRoll is false, so the first-column replacement
        /// choices are not used.
        /// </summary>
        public static void RerollPassiveDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            RerollPassiveDraftImpl(draftingUnitHandle, interactableHandle, isInitialRoll: false, worldEngine, worldState, assetLibrary,
                worldStateChanges);
        }

        /// <summary>
        /// Draws a fresh set of draft choices. It validates draft state and data, reseeds by roll
        /// count, then fills one slot per pick from weighted candidates. It charges the reroll
        /// cost, stores the choices, increments the roll count and queues the draft change with the
        /// next price.
        /// </summary>
        private static void RerollPassiveDraftImpl(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, bool isInitialRoll, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var rng = worldState.GetRNG();
            var abilityDraftDB = worldState.GetAbilityDraftDB();
            var memoriesDB = worldState.GetMemoriesDB();
            var interactableDbRo = worldState.GetInteractableDBRo();
            var worldGenerationDBRo = worldState.GetWorldGenerationDBRo();
            var inventoryDbRo = worldState.GetInventoryDBRo();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();
            var characterClassDbRo = worldState.GetCharacterClassDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();


            // Each check below logs a warning and returns before any RNG draw, charge or database
            // write, so a failed reroll leaves the draft as it was.
            if (!abilityDraftDB.TryGetHasActiveDraft(draftingUnitHandle, interactableHandle, out var hasActiveDraft) || !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to reroll draft for interactable {interactableHandle} but the draft was never started");
                return;
            }
            
            if (abilityDraftDB.TryGetHasCompleteDraft(draftingUnitHandle, interactableHandle, out var hasCompletedDraft) && hasCompletedDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to start draft for interactable {interactableHandle} but the draft has already ended");
                return;
            }

            if (!abilityDraftDB.TryGetPassiveDraftDataId(draftingUnitHandle, interactableHandle,
                    out var passiveUpgradeDraftDataId))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get draftDataId for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            if (!assetLibrary.TryGetData<PassiveUpgradeDraftData>(passiveUpgradeDraftDataId,
                    out var passiveUpgradeDraftData))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get PassiveUpgradeDraftData for interactable {interactableHandle} with draftDataId: {passiveUpgradeDraftDataId} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            var interactableDataId = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            if (interactableDataId == null)
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get interactableDataId for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }
            
            if (!assetLibrary.TryGetData<InteractableData>(interactableDataId, out var interactableData))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get InteractableData for interactable {interactableHandle} with draftDataId: {passiveUpgradeDraftDataId} when player {draftingUnitHandle} trying to reroll");
                return;
            }
            
            if (!abilityDraftDB.TryGetPassiveDraftNumToDraft(draftingUnitHandle, interactableHandle, out var numToDraft))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get numToDraft for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }
            
            if (!abilityDraftDB.TryGetPassiveDraftBaseRarity(draftingUnitHandle, interactableHandle,
                    out var baseRarity))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get baseRarity for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }
            
            if (!abilityDraftDB.TryGetPassiveDraftMaxRarity(draftingUnitHandle, interactableHandle, out var maxRarity))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get maxRarity for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            // The initial roll passes this check through its zero roll count. A paid reroll fails
            // here when rerolls are off or the unit cannot afford the cost.
            if (!CanRerollPassiveDraft(draftingUnitHandle, interactableHandle, abilityDraftDB, worldGenerationDBRo, inventoryDbRo, assetLibrary))
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} trying to reroll item draft for interactable {interactableHandle} but reroll is not allowed");
                return;
            }

            // The count before this roll's increment, used both for reseeding and for pricing this
            // roll.
            abilityDraftDB.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRolls);
            
            //reseed deterministically based off number of rolls
            RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay,numRolls, draftingUnitHandle, interactableHandle, worldState: worldState, assetLibrary: assetLibrary);
            
            // Magic find grows with rerolls only while the unit holds the configured status.
            // Example: 5 per reroll with 3 prior rolls gives 15. The first roll gets 0.
            var magicFindFromReroll = 0;
            if (passiveUpgradeDraftData.TryGetMagicFindIncreaseOnReroll(out var magicFindAmountPerReroll, out var magicFindStatusData, assetLibrary)
                && statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, magicFindStatusData.Guid, out _))
            {
                magicFindFromReroll += numRolls * magicFindAmountPerReroll;
            }
            
            using var potentialStatusEffectsPooledList =
                GenericPools.GetList<StatusEffectData>(out var potentialStatusEffects);
            using var potentialStatusEffectRaritiesPooledList =
                GenericPools.GetList<RarityType>(out var potentialStatusEffectRarities);
            using var chosenStatusEffectsPooledList = GenericPools.GetList<StatusEffectData>(out var chosenStatusEffects);
            using var chosenStatusEffectRaritiesPooledList = GenericPools.GetList<RarityType>(out var chosenStatusEffectRarities);                        

            bool useFirstColReplacementDraftData = false;
            var passiveFirstColNormalRolls = passiveUpgradeDraftData.ChoicesFirstColumn;
            // Replacement first-column choices apply only on the initial roll with more than one
            // pick. The first replacement whose required status the unit holds and whose choice
            // list is non-empty wins.
            if (isInitialRoll && numToDraft > 1)
            {
                foreach (var firstColReplacement in passiveUpgradeDraftData.ChoicesFirstColumnReplacements)
                {
                    if (firstColReplacement.TryGetReplacement(out var firstColReplacementChoices,
                            out var requiredMatchingStatusData, assetLibrary)
                        && statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle,
                            requiredMatchingStatusData.Guid, out _)
                        && firstColReplacementChoices.Count > 0)
                    {
                        passiveFirstColNormalRolls = firstColReplacementChoices;
                        break;
                    }
                }
                // Also true when no replacement matched but ChoicesFirstColumn itself is
                // non-empty, so slot 0 then draws from ChoicesFirstColumn.
                useFirstColReplacementDraftData = passiveFirstColNormalRolls.Count > 0;
            }

            // Holding this status is passed as ignoreRarityCheck, so candidates of every rarity
            // are pooled rather than only the rolled one.
            var hasStatusEffectGuaranteedItemRarityUpgrade = statusEffectDbRo.TryFindStatusEffectInstanceHandle(
                draftingUnitHandle, globalGameData.GetKnownStatusEffectsData()
                    .FlattenDraftAndItemSpawnRarityStatusEffectDataId, out _);

            RarityType? guaranteedRarityOverride = null;
            var guaranteedRarityStackRerollIndex = -1;
            // The first rarity boost whose status the unit holds picks one random slot to use the
            // boosted rarity instead of baseRarity. Example: 3 picks and rng.Next(3) returning 1
            // boosts the middle slot. The RNG is drawn only when a boost matches.
            var haventChosenRarityOverrideStat = numToDraft > 0;
            if (haventChosenRarityOverrideStat)
            {
                foreach (var rarityDataOverride in interactableData.PassiveUpgradeRarityBoosts)
                {
                    if (rarityDataOverride.TryGetReplacement(out var rarityOverrideType, out var rarityOverrideStat,
                            assetLibrary)
                        && statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, rarityOverrideStat.Guid,
                            out _))
                    {
                        guaranteedRarityOverride = rarityOverrideType;
                        guaranteedRarityStackRerollIndex = rng.Next(numToDraft);
                        break;
                    }
                }
            }
            
            var allowDuplicateDrafting = passiveUpgradeDraftData.AllowDuplicateDrafting;
            for (int i = 0; i < numToDraft; i++)
            {
                var currentRarity = i == guaranteedRarityStackRerollIndex && guaranteedRarityOverride.HasValue ? guaranteedRarityOverride.Value : baseRarity;

                //set the maximum rarity allowed on a draft from this source
                var rarityLimitForDraft = currentRarity > maxRarity ? currentRarity : maxRarity;

                // init potential lists
                potentialStatusEffects.Clear();
                potentialStatusEffectRarities.Clear();

                // determine the rarity to pull from for first pull frame
                var rarityPulledForDraft = AbilityDraftHelper.PickRarityForDraft(draftingUnitHandle, worldState, currentRarity, 
                    rarityLimitForDraft, globalGameData.GetStatusEffectDraftUpgradeChanceData(),
                    magicFindFromReroll,
                    globalGameData, 
                    rng);

                // first pick and using draft override
                if (useFirstColReplacementDraftData && i == 0)
                {
                    // Slot 0 draws from the first-column list only when that list is in use. All
                    // other slots, and slot 0 otherwise, draw from the main Choices list.
                    SelectPotentialStatusEffects(draftingUnitHandle, passiveFirstColNormalRolls, allowDuplicateDrafting, assetLibrary, memoriesDB,
                        statusEffectDbRo, characterClassDbRo, unitCombatDbRo, chosenStatusEffects, potentialStatusEffects, potentialStatusEffectRarities, rarityPulledForDraft, hasStatusEffectGuaranteedItemRarityUpgrade, globalGameData);
                } 
                // last picks and normal rolls
                else
                {
                    SelectPotentialStatusEffects(draftingUnitHandle, passiveUpgradeDraftData.Choices, allowDuplicateDrafting, assetLibrary, memoriesDB,
                        statusEffectDbRo, characterClassDbRo, unitCombatDbRo,  chosenStatusEffects, potentialStatusEffects, potentialStatusEffectRarities, rarityPulledForDraft, hasStatusEffectGuaranteedItemRarityUpgrade, globalGameData);
                }

                if (potentialStatusEffects.Count > 0)
                {
                    // Candidates appear once per ticket, so RandomElement weights them. The index
                    // picks the matching rarity from the parallel list, which was filled in step
                    // with the candidates.
                    chosenStatusEffects.Add(potentialStatusEffects.RandomElement(rng, out var index));
                    chosenStatusEffectRarities.Add(potentialStatusEffectRarities[index]);
                }
                else if(!useFirstColReplacementDraftData && i == 0)
                {
                    break;
                }
            }

            //mark all the chosen status effects as seen
            foreach (var statusEffectData in chosenStatusEffects)
            {
                // Marked as seen even if not picked. When duplicates are not allowed, seen effects
                // are excluded from later rolls by SelectPotentialStatusEffects.
                memoriesDB.AddAlreadySeenStatusEffect(draftingUnitHandle, statusEffectData);
            }
            
            // Priced on the pre-increment count. Example: the initial roll has numRolls 0, gets -1
            // and is not charged. The first reroll has numRolls 1 and pays the base cost.
            var rerollCost = CalculateRerollCost(numRolls, passiveUpgradeDraftData);

            // Charge the player and increment number of rolls
            if (rerollCost.rerollCost > 0)
            {
                InventoryDBHelper.ModifyInventoryCurrency(draftingUnitHandle, rerollCost.currencyType, -rerollCost.rerollCost, false, 
                    worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            using var newDraftPooledobject = GenericPools.GetList<ActivePassiveUpgradeDraftChoice>(out var newChoices);
            for (var i = 0; i < chosenStatusEffects.Count; i++)
            {
                newChoices.Add(new ActivePassiveUpgradeDraftChoice(chosenStatusEffects[i].Guid, chosenStatusEffectRarities[i]));
            }
            // Stored as guid and rarity pairs, which PassiveUpgradeDraftStart reads back when an
            // active draft is reopened.
            abilityDraftDB.TrySetDraftChoices(draftingUnitHandle, interactableHandle, newChoices, allowDuplicateDrafting);
            abilityDraftDB.TryIncrementNumRolls(draftingUnitHandle, interactableHandle);
            
            var allowReroll = IsPassiveDraftRerollAllowed(draftingUnitHandle, interactableHandle, abilityDraftDB,
                worldGenerationDBRo, assetLibrary);

            // The price sent to the client is the next reroll's cost, computed after the
            // increment.
            abilityDraftDB.TryGetNumRolls(draftingUnitHandle, interactableHandle, out var numRollsAfterIncrement);
            var rerollCostAfterIncrement = CalculateRerollCost(numRollsAfterIncrement, passiveUpgradeDraftData);

            var healOnPassAmount = DamageHelper.GetHeal(passiveUpgradeDraftData.HealOnPassAmount, draftingUnitHandle, draftingUnitHandle, worldState);
            
            worldStateChanges.Add(new WorldStateChangePassiveUpgradeDraftStarted(draftingUnitHandle, interactableHandle, chosenStatusEffects, chosenStatusEffectRarities, allowReroll, rerollCostAfterIncrement.currencyType, rerollCostAfterIncrement.rerollCost, passiveUpgradeDraftData.AllowPassAndHeal, healOnPassAmount), false);
        }

        /// <summary>
        /// Returns the currency and the price of a reroll at numRolls, or -1 when no reroll can
        /// happen. Example: base 20 and increments [10, 15] give numRolls 1 → 20, 2 → 30, 3 → 45, 4
        /// → 60, since the last increment repeats once the list is exhausted.
        /// </summary>
        private static (CurrencyType currencyType, int rerollCost) CalculateRerollCost(int numRolls,
            PassiveUpgradeDraftData passiveUpgradeDraftData)
        {
            //if no increments specified for increasing cost, there's no re rolling
            if (passiveUpgradeDraftData.CostIncrementsPerReroll.Count == 0)
                return (CurrencyType.Gold, -1);

            if (!passiveUpgradeDraftData.AllowReroll)
            {
                return (CurrencyType.Gold, -1);
            }
            
            // Current reroll cost when numRolls = 0
            if (numRolls == 0)
            {
                // Zero rolls uses the base currency but returns -1, so the initial roll is never
                // charged.
                return (passiveUpgradeDraftData.BaseRerollCost.CurrencyType, -1);
            }
            
            // The base cost is cast to int before the increments are added.
            var cumulativeCost = (int)passiveUpgradeDraftData.BaseRerollCost.CurrencyCost;
            
            // next increment values if we're past the list of last element
            var lastElementIncrementValue =passiveUpgradeDraftData.CostIncrementsPerReroll[passiveUpgradeDraftData.CostIncrementsPerReroll.Count-1];
            
            // Current reroll cost when numRolls = 1
            for (var i = 1; i < numRolls; i++)
            {
                var nextIncrementTarget = i - 1;
                // Roll i adds increment i-1. Example: for numRolls 3 the loop adds increments[0]
                // then increments[1].
                var nextIncrementValue = nextIncrementTarget < passiveUpgradeDraftData.CostIncrementsPerReroll.Count ? passiveUpgradeDraftData.CostIncrementsPerReroll[nextIncrementTarget] : lastElementIncrementValue;
                // next reroll cost is evaluated from the current cost + the increment value
                cumulativeCost += nextIncrementValue;
            }
            
            return (passiveUpgradeDraftData.BaseRerollCost.CurrencyType, cumulativeCost);
        }


        /// <summary>
        /// Fills the parallel candidate and rarity lists for one slot from the given draft lists.
        /// Each candidate goes through the rarity, class, duplicate, ownership, requirement and
        /// near-duplicate filters, and is added once per ticket.
        /// </summary>
        private static void SelectPotentialStatusEffects(EntityHandle draftingUnitHandle, IReadOnlyList<PassiveUpgradeDraftListData> choices,
            bool allowDuplicateDrafting, AssetLibrary assetLibrary, MemoriesDB memoriesDb, StatusEffectDB.IReadonly statusEffectDbRo, 
            CharacterClassDB.IReadonly characterClassDbRo, UnitCombatDB.IReadonly unitCombatDbRo, List<StatusEffectData> chosenStatusEffects, 
            List<StatusEffectData> potentialStatusEffects,
            List<RarityType> potentialStatusEffectRarities, RarityType currentRarity, bool ignoreRarityCheck, GlobalGameData globalGameData)
        {
            var statTagData = globalGameData.GetStatTagData();
            foreach (var validRoll in choices)
            {
                // With ignoreRarityCheck every list entry is considered whatever its rarity.
                // Otherwise only entries matching this slot's rolled rarity are.
                if (ignoreRarityCheck || validRoll.Rarity == currentRarity)
                {
                    //next check if the class type restriction is valid
                    var requiredClassType = validRoll.RequiredCharacterClassType;
                    if (requiredClassType != CharacterClassType.NONE)
                    {
                        var currentValidClassType = false;
                        // If the unit's class or its data cannot be resolved, a class-restricted
                        // entry is skipped.
                        if (characterClassDbRo.TryGetCharacterClassDataId(draftingUnitHandle, out var characterClassDataGuid
                                , expectToFind: false)
                            && assetLibrary.TryGetData<CharacterClassData>(characterClassDataGuid, out var characterClassData, expectToFind: false))
                        {
                            currentValidClassType = requiredClassType == characterClassData.ClassType;
                        }

                        if (!currentValidClassType)
                        {
                            continue;
                        } 
                    }
                    
                    foreach (var validStatusEffect in validRoll.Items)
                    {
                        var statusEffectData = validStatusEffect.StatusEffectData;
                        // These checks stop a data that appears in several list entries from being
                        // pooled twice in one slot or offered twice across slots.
                        bool statusDataIsALreadyPotential = potentialStatusEffects.Contains(statusEffectData);
                        bool statusIsAlreadySelected = chosenStatusEffects.Contains(statusEffectData);

                        if (!statusDataIsALreadyPotential && !statusIsAlreadySelected)
                        {
                            // With duplicates allowed, seen and already-held effects stay
                            // eligible. Otherwise an effect is dropped if it was shown in an
                            // earlier draft or the unit already holds it.
                            if (allowDuplicateDrafting || 
                                (!memoriesDb.GetHasAlreadySeenStatusEffect(draftingUnitHandle, statusEffectData) && 
                                !statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle, statusEffectData.Guid, out _)))
                            {
                                // check that we've travelled through all the required matching status effects
                                var matchesStatusRequirements = true;
                                // Every required status must be held. One missing status excludes
                                // the effect.
                                foreach (var reqMatchingStatusEffect in validStatusEffect.RequiredMatchingStatusEffects)
                                {
                                    if (!statusEffectDbRo.TryFindStatusEffectInstanceHandle(draftingUnitHandle,
                                            reqMatchingStatusEffect.Guid, out _))
                                    {
                                        matchesStatusRequirements = false;
                                        break;
                                    }
                                }

                                if (matchesStatusRequirements)
                                {
                                    // Effects that match an already chosen effect's stat set, or
                                    // scale it uniformly up or down, are dropped; see
                                    // HasAnyDupeUpgradeOrDowngrade.
                                    if (HasAnyDupeUpgradeOrDowngrade(statusEffectData, chosenStatusEffects, out var dupeIndex))
                                    {
                                        
                                        Log.Info(LogGroups.Gameplay, $"Not including {statusEffectData.DebugName} because it is a dupe or upgrade/downgrade of existing selected option: " + chosenStatusEffects[dupeIndex].DebugName);
                                        continue;
                                    }

                                    // apply ticket count multiplier here if status effect has action tags
                                    var ticketCount = 1;
                                    if (statTagData.EnableStatusEffectUnlockDraftFindBonusForTags)
                                    {
                                        // use the most powerful draft find multiplier regardless of how many action
                                        // tags are in the data
                                        var draftMultipier = Fix.Zero;
                                        foreach (var actionTagData in statusEffectData.GetActionTags())
                                        {
                                            draftMultipier = FixMath.Max(draftMultipier,
                                                StatHelper.GetDraftMultiplierForPlayer(draftingUnitHandle, actionTagData,
                                                    unitCombatDbRo, globalGameData));
                                        }

                                        // Bonus tickets come from StatHelper for the chosen
                                        // multiplier and are added to the base single ticket.
                                        ticketCount += StatHelper.GetBonusTicketCountForDraftMultiplier(draftMultipier, globalGameData);
                                    }
                                
                                    // Example: a ticket count of 3 adds three copies, tripling
                                    // this effect's odds in the RandomElement draw.
                                    for (int i = 0; i < ticketCount; i++)
                                    {
                                        potentialStatusEffects.Add(statusEffectData);
                                        potentialStatusEffectRarities.Add(validRoll.Rarity);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the new effect against each chosen effect with the same number of stat entries
        /// and the same stat guids. It flags when the values are all equal or all move the same
        /// way, and reports the first such index. Example: new {Atk 5} against chosen {Atk 5}, {Atk
        /// 3} or {Atk 8} is flagged. New {Atk 8, Def 2} against {Atk 5, Def 4} is not.
        /// </summary>
        private static bool HasAnyDupeUpgradeOrDowngrade(StatusEffectData statusEffectData, IReadOnlyList<StatusEffectData> potentialStatusEffects, out int dupeIndex)
        {
            var hasAnyDupeUpgradeOrDowngrade = false;
            dupeIndex = -1;
            for(int potentialOtherStatIndex = 0; potentialOtherStatIndex < potentialStatusEffects.Count; ++potentialOtherStatIndex)
            {
                var otherStatusData = potentialStatusEffects[potentialOtherStatIndex];
                // if the stat lengths are rthe same...
                if (otherStatusData.StatEntries.Count == statusEffectData.StatEntries.Count)
                {
                    var containsAllStats = true;
                    var combatHasMHPUpgrade = false;
                    var combatHasMHPDowngrade = false;
                    var combatHasMHPNeutral = false;
                    var combatHasOtherDowngrade = false;
                    // check that all the stats match by name from new to other 
                    foreach (var newStatEntry in statusEffectData.StatEntries)
                    {
                        // A stat guid on the new effect that is missing from the other effect
                        // rules out a match with that effect.
                        var hasStat = false;
                        foreach (var oldStatEntry in otherStatusData.StatEntries)
                        {
                            // have the same stat...
                            if (oldStatEntry.StatData.Guid == newStatEntry.StatData.Guid)
                            {
                                hasStat = true;
                                //check if one is an upgrade or downgrade
                                if (!combatHasMHPDowngrade && newStatEntry.Value > oldStatEntry.Value)
                                {
                                    combatHasMHPUpgrade = true;
                                }
                                else if (newStatEntry.Value < oldStatEntry.Value)
                                {
                                    combatHasMHPDowngrade = true;
                                    combatHasMHPUpgrade = false;
                                }

                                if (!combatHasOtherDowngrade && oldStatEntry.Value > newStatEntry.Value)
                                {
                                    combatHasMHPNeutral = true;
                                    break;
                                }

                                if (oldStatEntry.Value >= newStatEntry.Value)
                                {
                                    //short circuit if neither are != 
                                    break;
                                }

                                // finally, short circuit as there should be only one stat entry of this stat
                                combatHasOtherDowngrade = true;
                                combatHasMHPNeutral = false;
                                break;
                            }
                        }

                        // early out because the new stat effect doesn't ahve all the same stats
                        if (!hasStat)
                        {
                            containsAllStats = false;
                            break;
                        }
                    }

                    if (containsAllStats)
                    {
                        // Single-stat traces: new higher sets the upgrade flag, new lower sets
                        // downgrade and neutral, and equal sets nothing. Each of those is flagged.
                        // A mix such as one stat higher and another lower ends with downgrade and
                        // other-downgrade both set and is not flagged.
                        if ((combatHasMHPUpgrade && !combatHasMHPDowngrade) ||
                            (combatHasMHPNeutral && !combatHasOtherDowngrade) ||
                            (!combatHasMHPUpgrade && !combatHasMHPDowngrade && !combatHasMHPNeutral && !combatHasOtherDowngrade))
                        {
                            hasAnyDupeUpgradeOrDowngrade = true;
                            dupeIndex = potentialOtherStatIndex;
                            break;
                        }
                    }
                }

                if (hasAnyDupeUpgradeOrDowngrade)
                {
                    break;
                }
            }

            return hasAnyDupeUpgradeOrDowngrade;
        }
        
        
        /// <summary>
        /// Read-only check that the draft's data allows pass-and-heal with a non-zero heal amount.
        /// It does not check whether the draft is still active.
        /// </summary>
        public static bool CanPassAndHealFromPassiveDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, AbilityDraftDB.IReadonly abilityDraftDbRo, AssetLibrary assetLibrary)
        {
            if (!abilityDraftDbRo.TryGetPassiveDraftDataId(draftingUnitHandle, interactableHandle,
                    out var passiveUpgradeDraftDataId))
            {
                return false;
            }

            if (!assetLibrary.TryGetData<PassiveUpgradeDraftData>(passiveUpgradeDraftDataId,
                    out var passiveUpgradeDraftData))
            {
                return false;
            }

            if (!passiveUpgradeDraftData.AllowPassAndHeal || passiveUpgradeDraftData.HealOnPassAmount == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ends an active draft without a pick and heals the unit by the draft's HealOnPassAmount.
        /// Every failed check logs and returns with no change.
        /// </summary>
        public static void PassAndHealFromPassiveDraft(EntityHandle draftingUnitHandle, EntityHandle interactableHandle, WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, draftingUnitHandle.IsValid, "Expected entityHandle to be valid");
            
            var abilityDraftDB = worldState.GetAbilityDraftDB();
            var interactableDbRo = worldState.GetInteractableDBRo();
            var unitCombatDb = worldState.GetUnitCombatDBRo();
            

            if (!abilityDraftDB.TryGetHasActiveDraft(draftingUnitHandle, interactableHandle, out var hasActiveDraft) || !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"[PassiveUpgradeDraftEnd] Player passing draft but there is no active draft. player: {draftingUnitHandle}");
                return;
            }
            
            if (abilityDraftDB.TryGetHasCompleteDraft(draftingUnitHandle, interactableHandle, out var hasCompletedDraft) && hasCompletedDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {draftingUnitHandle} passing draft but the draft has already ended");
                return;
            }

            if (!abilityDraftDB.TryGetPassiveDraftDataId(draftingUnitHandle, interactableHandle,
                    out var passiveUpgradeDraftDataId))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get draftDataId for interactable {interactableHandle} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            if (!assetLibrary.TryGetData<PassiveUpgradeDraftData>(passiveUpgradeDraftDataId,
                    out var passiveUpgradeDraftData))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get PassiveUpgradeDraftData for interactable {interactableHandle} with draftDataId: {passiveUpgradeDraftDataId} when player {draftingUnitHandle} trying to reroll");
                return;
            }

            var interactableDataId = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            if (interactableDataId == null)
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get interactableDataId for interactable {interactableHandle} when player {draftingUnitHandle} trying to pass draft and heal");
                return;
            }
            
            if (!assetLibrary.TryGetData<InteractableData>(interactableDataId, out var interactableData))
            {
                Log.Warning(LogGroups.Gameplay, $"Could not get InteractableData for interactable {interactableHandle} with interactableDataId: {interactableDataId} when player {draftingUnitHandle} trying to pass draft and heal");
                return;
            }
            
            if (!passiveUpgradeDraftData.AllowPassAndHeal || passiveUpgradeDraftData.HealOnPassAmount == 0)
            {
                Log.Warning(LogGroups.Gameplay, $"Pass and heal is not an allowed option for interactable {interactableHandle} ({interactableData.DebugName}) when player {draftingUnitHandle} trying to pass draft and heal");
                return;
            }
            
            // The heal only happens when ending the draft succeeds, so one draft cannot be passed
            // for a heal twice.
            if (abilityDraftDB.TryEndDraft(draftingUnitHandle, interactableHandle))
            {
                var playerRecordUpdateParameters = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
                // The unit is both source and target, and the interactable data is passed into the
                // heal with the ActionNode context.
                DamageHelper.ApplyHeal(DamageHelper.GetHeal(passiveUpgradeDraftData.HealOnPassAmount, draftingUnitHandle, draftingUnitHandle, worldState)
                    , draftingUnitHandle,
                    draftingUnitHandle, null, null, null, null, interactableData
                    ,
                    playerRecordUpdateParameters,
                    GameplayChangeContext.ActionNode, worldEngine, worldState, assetLibrary, worldStateChanges, out var _);
            }
        }
        
        /// <summary>
        /// Ends the draft and reports the stored choice matching statusEffectDataId. It applies
        /// nothing itself. An unknown choice still ends the draft, returns false and leaves
        /// draftChoiceOut as an unfilled new object.
        /// </summary>
        public static bool PassiveUpgradeDraftEnd(EntityHandle playerEntHandle, EntityHandle interactableHandle, string statusEffectDataId, out ActivePassiveUpgradeDraftChoice draftChoiceOut, WorldState worldState)
        {
            Log.Assert(LogGroups.Gameplay, playerEntHandle.IsValid, "Expected entityHandle to be valid");
            
            var abilityDraftDB = worldState.GetAbilityDraftDB();

            draftChoiceOut = null;
            
            if (!abilityDraftDB.TryGetHasActiveDraft(playerEntHandle, interactableHandle, out var hasActiveDraft) || !hasActiveDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"[PassiveUpgradeDraftEnd] Player making draft choice but there is no active draft. player: {playerEntHandle} choice: {statusEffectDataId} ");
                return false;
            }
            
            if (abilityDraftDB.TryGetHasCompleteDraft(playerEntHandle, interactableHandle, out var hasCompleteDraft) && hasCompleteDraft)
            {
                Log.Warning(LogGroups.Gameplay, $"Player {playerEntHandle} making draft choice {statusEffectDataId} but the draft has already ended");
                return false;
            }

            // Set to a new object only after both state checks pass, so callers get null when the
            // draft was not active or had already ended.
            draftChoiceOut = new ActivePassiveUpgradeDraftChoice();
            var selectedValidChoice = abilityDraftDB.TryGetChoice(playerEntHandle, interactableHandle, statusEffectDataId, draftChoiceOut);
            if (!selectedValidChoice)
            {
                Log.Warning(LogGroups.Gameplay, $"Draft choice {statusEffectDataId} not found for player {playerEntHandle}.  Ending draft without making any choice.");
            }

            // Ends the draft whether or not the choice was valid, so a bad choice costs the player
            // the draft.
            abilityDraftDB.TryEndDraft(playerEntHandle, interactableHandle);

            return selectedValidChoice;
        }

        /// <summary>
        /// Appends to inHelperDatas without clearing it. Ungated helper data is always added. Gated
        /// data is added only when the owner holds the required status, and never when
        /// statusEffectDbRo is null.
        /// </summary>
        public static void PopulateAdditionalHelperDatasFromAbilityData(AbilityData abilityData, EntityHandle ownerEntHandle, StatusEffectDB.IReadonly statusEffectDbRo, List<HelperData> inHelperDatas)
        {
            foreach (var helperData in abilityData.GetHelperDatas())
            {
                // add additional
                var helperDataInstance = helperData.GetHelperData();
                if (helperData.TryGetRequiredToUnlockStatusEffectData(out var statusData))
                {
                    if (statusEffectDbRo != null && statusEffectDbRo.TryFindStatusEffectInstanceHandle(ownerEntHandle, statusData.Guid, out var _))
                    {
                        inHelperDatas.Add(helperDataInstance);
                    }
                }
                else
                {
                    inHelperDatas.Add(helperDataInstance);
                }
            }
        }

        /// <summary>
        /// Finds the numerator denominator stats and set the values on corresponding ints.
        /// </summary>
        /// <param name="statusEffectData">The status effect data to find H.P.s</param>
        /// <param name="ownerEntHandle">The owner of the status effect</param>
        /// <param name="worldStateRo">The world state, to pull the stats from </param>
        /// <param name="assetLibrary">The global asset library</param>
        /// <param name="numerator">numerator value</param>
        /// <param name="denominator">denominator value</param>
        public static void GetNumeratorDenominatorInformation(StatusEffectData statusEffectData, EntityHandle ownerEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int? numerator, out int? denominator)
        {
            var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
            var worldGenerationDBRo = worldStateRo.GetWorldGenerationDBRo();
            
            // Both outputs stay null unless counter backing is on and both numerator and
            // denominator stat data are set.
            denominator = numerator = null;
            var helperData = statusEffectData.HelperData;
            if (helperData.UseCounterBacking)
            {
                var numeratorStat = helperData.NumeratorStatData;
                var denominatorStat = helperData.DenominatorStatData;
                if (numeratorStat != null && denominatorStat != null)
                {
                    numerator = unitCombatDb.GetFunctionalStat(ownerEntHandle, "DU2fLEuz");
                    denominator = unitCombatDb.GetScaledStunResist(ownerEntHandle, assetLibrary.GetOrLoadGlobalGameData(), worldGenerationDBRo);
                }
            }
        }
        
        /// <summary>
        /// Adds the stacks of every instance of this data on the unit. Example: two instances with
        /// 2 and 3 stacks give 5. No instances give 0.
        /// </summary>
        public static int GetSumOfAllStackInstances(StatusEffectData statusEffectData, EntityHandle attachedUnitHandle, WorldState.IReadonly worldStateRo)
        {
            var statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();

            int sumOfAllStacks = 0; 
            foreach (var statusEffect in statusEffectDbRo.GetStatusEffects(attachedUnitHandle))
            {
                if (statusEffect.StatusDataId == statusEffectData.Guid)
                {
                    sumOfAllStacks += statusEffect.Stacks;
                }
            }
            return sumOfAllStacks;
        }

        /// <summary>
        /// Collects countdown instances first, then removes each instance's full current stacks by
        /// its handle through the id-based dispatcher.
        /// </summary>
        public static void ClearCountdownStatusEffects(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var statusEffectDb = worldState.GetStatusEffectDBRo();

            // The pooled snapshot keeps removals from running while GetStatusEffects is still
            // being enumerated.
            using var statusEffectsToRemove = GenericPools.GetList<StatusEffectState.IReadOnly>(out var statusEffectStates);
            foreach (var statusEffectState in statusEffectDb.GetStatusEffects(entityHandle))
            {
                if (statusEffectState.IsCountdownEffect)
                {
                    statusEffectStates.Add(statusEffectState);
                }
            }
            
            foreach (var statusEffectState in statusEffectStates)
            {
                RemoveStatusEffect(entityHandle, statusEffectState.Stacks, statusEffectState.StatusDataId,
                    statusEffectState.InstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Fires the Countdown proc for each countdown state in the given list, with the attacker
        /// as context target and 0 as the context integer. The context is set on the list's state
        /// objects themselves.
        /// </summary>
        public static void DecrementEffectCountdownCount(EntityHandle entityHandle, EntityHandle attackerHandle, bool containsTarget, List<StatusEffectState> statusEffectStates, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var equipmentDbRo = worldState.GetEquipmentDBRo();
            
            foreach (var statusEffectState in statusEffectStates)
            {
                // States whose data does not resolve are skipped.
                if (!assetLibrary.TryGetData<StatusEffectData>(statusEffectState.StatusDataId, out var statusEffectData))
                {
                    continue;
                }
                
                // Effects whose countdown needs a target are skipped when the triggering action
                // had none.
                if (!containsTarget && statusEffectData.EffectCountdownUsesTargeting)
                {
                    continue;
                }
                                    
                if (!statusEffectState.IsCountdownEffect)
                {
                    continue;
                }
                
                EquipmentData effectSourceEquip = null;
                EntityHandle sourceEquip = statusEffectState.ContextEquipmentHandle;
                // Source equipment data reaches the proc only if the equipment still exists and
                // its data id resolves. Otherwise null is passed.
                if (sourceEquip.IsValid && equipmentDbRo.GetHasEntity(sourceEquip))
                {
                    var equipmentDataId = equipmentDbRo.GetEquipmentDataId(sourceEquip);
                    if (equipmentDataId != null && assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out var equipmentData))
                        effectSourceEquip = equipmentData;
                }
                
                statusEffectState.SetContextTargetUnit(attackerHandle);
                statusEffectState.SetContextInteger(0);
                    
                CombatEngineHelper.ProcStatusEffect(entityHandle, ProcType.Countdown, statusEffectState, statusEffectData, effectSourceEquip, null, FixVec2.Zero, FixVec2.Zero, null,
                    null, null, null, false,
                    out var _, worldEngine, worldState, worldStateChanges, assetLibrary);
            }
        }
        
        /// <summary>
        /// Returns true when any status already on the entity lists this data's guid in its
        /// OverwritesStatuses. Example: if A overwrites B, B cannot be added while A is held. Held
        /// statuses with unknown data are ignored.
        /// </summary>
        private static bool StatusIsCurrentlyOverwritten(EntityHandle entityHandle, StatusEffectData statusEffectData, StatusEffectDB.IReadonly statusEffectDb, AssetLibrary assetLibrary)
        {
            var allStatuses = statusEffectDb.GetStatusEffects(entityHandle);
            foreach (var statusEffectState in allStatuses)
            {
                if (!assetLibrary.TryGetData<StatusEffectData>(statusEffectState.StatusDataId, out var existingStatusData))
                    continue;
                
                foreach (var overwritingGuid in existingStatusData.OverwritesStatuses)
                {
                    if (overwritingGuid == statusEffectData.Guid)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Removes every instance of each status this data overwrites, but only for statuses the
        /// entity currently holds and whose data resolves. Example: adding A that overwrites B
        /// strips all B instances first.
        /// </summary>
        private static void RemoveOverwrittenStatusesIfAny(EntityHandle entityHandle, StatusEffectData statusData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var statusEffectDb = worldState.GetStatusEffectDBRo();
            
            foreach (var statusGuidToOverwrite in statusData.OverwritesStatuses)
            {
                var stacksToRemove = statusEffectDb.GetNumStacks(entityHandle, statusGuidToOverwrite);
                
                if (stacksToRemove > 0 &&
                    assetLibrary.TryGetData<StatusEffectData>(statusGuidToOverwrite, out var statusDataToRemove))
                {
                    // A null respawn list means overwritten run-persistent statuses are not
                    // collected for re-adding.
                    RemoveAllStatusEffectInstances(entityHandle, statusDataToRemove, null, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
    }
}
