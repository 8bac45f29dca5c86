/*
 * Defines the world command that has one entity play one of its abilities at a target position and
 * rotation, and the FlatBuffers table that carries it. The four fields are set either by the
 * checked constructor or by UnPackTo, and Pack writes them back out. Resolve first runs
 * CheckPlayValidity and then marks the ability as being executed. It wraps the remaining checks,
 * cooldown, payment, movement charge, procs, action stack, optional move, crit rolls and record
 * updates between EvalStartPlayerAction and EvalEndPlayerAction. Every exit after the AbilityData
 * lookup ends with ClearAbilityBeingExecuted, and a deferred releaser returns the pooled status
 * snapshots on any exit.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using LansaLix.Logging;

namespace LansaLix.Ares
{
    /// <summary>
    /// A command to play the ability instance named by AbilityInUseHandle for entityHandle. The
    /// target position and rotation are fixed when the command is built and are only read
    /// afterwards.
    /// </summary>
    public class WorldCommandPlayAbility : WorldCommand
    {
        /// <summary>
        /// Refers to one ability instance among the entity's entries in AbilityDB. It stays Invalid
        /// for a command made with the parameterless constructor until UnPackTo fills it; the
        /// nested struct can use the private setter.
        /// </summary>
        public Handle<AbilityInUse> AbilityInUseHandle { get; private set; } = Handle<AbilityInUse>.Invalid;
        /// <summary>
        /// The unit that plays the ability. It is also returned as the only player allowed to send
        /// this command.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// World-space target used for target validation, target selection, the optional moves-to
        /// override and the action stack.
        /// </summary>
        private FixVec2 targetPosition = FixVec2.Zero;
        /// <summary>
        /// Written to the entity's rotation in Resolve whenever the play passes its checks, whether
        /// or not the ability moves the unit.
        /// </summary>
        private Fix targetRotation = Fix.Zero;

        /// <summary>
        /// Used by UnPack, which fills the fields afterwards, so commands read from a buffer never
        /// pass the constructor's asserts.
        /// </summary>
        public WorldCommandPlayAbility() { }

        public WorldCommandPlayAbility(
            EntityHandle setEntHandle,
            Handle<AbilityInUse> setAbilityInUseHandle,
            FixVec2 setTargetPosition,
            Fix targetRotation )
        {
            // Both handles are asserted only here. Decoded commands depend on CheckPlayValidity to
            // reject missing entities or ability instances.
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setAbilityInUseHandle.IsValid, "Expected setAbilityInUseHandle to be valid");

            this.entityHandle = setEntHandle;
            this.AbilityInUseHandle = setAbilityInUseHandle;
            this.targetPosition = setTargetPosition;
            this.targetRotation = targetRotation;
        }

        /// <summary>
        /// Tag that matches this command to its FbWorldCommandPlayAbility table.
        /// </summary>
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandPlayAbility;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Binds the command to the entity it controls, so the check applied to senders is made
        /// against entityHandle.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() {
            return entityHandle;
        }

        /// <summary>
        /// Accepts every client command at this stage; the entity, ability, navmesh, turn phase and
        /// totem checks run later in CheckPlayValidity during Resolve.
        /// </summary>
        public override bool IsValidCommandFromClient( WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary ) {
            return true;
        }

        /// <summary>
        /// Applies the play to the live world state and appends every resulting change to
        /// worldStateChanges. Failures add WorldStateChangeUnitPlayAbilityFailed and return early;
        /// the order of the later steps decides what procs and records can see.
        /// </summary>
        public override void Resolve(
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges )
        {
            // Every database is fetched once up front and shared by all the steps below.
            UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
            AbilityDB abilityDB = worldState.GetAbilityDB();
            UnitResourceDB unitResourceDB = worldState.GetUnitResourceDB();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            StatusEffectDB statusEffectDB = worldState.GetStatusEffectDB();
            WorldStateNavigation.IReadonly worldStateNavigationRo = worldEngine.GetNavigationRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            worldStateChanges.IsLoggingEnabled = true;
            // Units whose status effects are snapshotted further down, before the player action
            // starts.
            IEnumerable<EntityHandle> actualUnitHandles = unitCombatDB.GetUnits();

            // Becomes true if any mana cost adjustment is zero or negative; it is passed on to the
            // played-ability player records.
            bool hasZeroManaCosts = false;
            // Short-circuits: CheckPlayValidity runs only when the ability-in-use lookup succeeds,
            // and it repeats that lookup among its own checks.
            bool abilityHadPlayValidity = abilityDB.TryGetAbilityInUseDataId(entityHandle, AbilityInUseHandle, out string abilityId) &&
                                          CheckPlayValidity(worldStateNavigationRo, worldState, assetLibrary);
            if (!abilityHadPlayValidity)
            {
                Log.Info(LogGroups.Gameplay, $"Entity: {entityHandle} failed to play abilityId {abilityId} because it failed CheckPlayValidity");
                // Nothing has been marked as executing yet, so this failure only reports and
                // returns.
                worldStateChanges.Add(new WorldStateChangeUnitPlayAbilityFailed(entityHandle, abilityId));
                return;
            }

            // The combat zone is read before any movement and is used later to apply totem auras.
            EntityHandle cmbZone = unitCombatDB.GetCombatZoneEntityHandle(entityHandle);
            // Pooled list of (unit, status-effect copy) pairs. The deferred releaser returns each
            // inner list and then the outer list to the pool however Resolve exits from here on.
            List<(EntityHandle, List<StatusEffectState>)> preCommandStatusEffectStates = GenericPools.GetList<(EntityHandle, List<StatusEffectState>)>();
            using var statusesReleaser = DeferUntilEndOfScope.Create(preCommandStatusEffectStates, static statusEffectStates =>
            {
                foreach (var state in statusEffectStates)
                {
                    GenericPools.ReleaseList(state.Item2);
                }

                GenericPools.ReleaseList(statusEffectStates);
            });

            // Reports the failure and clears any executing-ability record for the entity before
            // returning.
            if (!assetLibrary.TryGetData( abilityId, out AbilityData abilityData, true )) {
                Log.Error(LogGroups.Gameplay, "Failed to find AbilityData with ID " + abilityId);
                worldStateChanges.Add(new WorldStateChangeUnitPlayAbilityFailed(entityHandle, abilityId));
                AbilityDBHelper.ClearAbilityBeingExecuted(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                return;
            }
            
            // The planned destination defaults to the unit's current position, so abilities that
            // do not move still record a valid destination.
            FixVec2 movesToPosition = worldBoardDB.GetEntityPosition(entityHandle);
            // May be the ability's default target info or a version changed by the entity's status
            // effects; this is the one used for validation and the action stack.
            TargetInfo.IReadonly targetInfo = AbilityDBHelper.GetTargetInfoDefaultOrMutation(abilityData, entityHandle, statusEffectDB, out bool targetInfoMutated);
            // The override applies only to moves-to-target abilities for which TargetSelector
            // supplies a position.
            if (abilityData.MovesToTarget &&
                TargetSelector.TryGetMovesToTargetOverride(entityHandle, Team.Friendly, targetInfo, targetPosition, worldState, out FixVec2 movesToTargetOverride))
            {
                movesToPosition = movesToTargetOverride;
                // The position is only adjusted here, without a path check, so nothing moves yet; the
                // real translation happens after the action stack has resolved.
                movesToPosition = AIMoveHelper.GetTranslateUnitModifiedPosition(entityHandle, movesToPosition, checkPath: false, worldEngine, worldState, assetLibrary, worldStateChanges, ignoreCollision: abilityData.MovesToTargetIgnoreCollision);
            }
            // Records the ability, target and planned destination before the snapshots are taken
            // and the player action starts.
            AbilityDBHelper.SetAbilityBeingExecuted(entityHandle, abilityId, targetPosition, movesToPosition, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Snapshots every unit's status effects as they stand before the command, for
            // DecrementCountdownStatusEffects near the end.
            foreach (EntityHandle unitHandle in actualUnitHandles)
            {
                List<StatusEffectState> unitStatusEffectStates = GenericPools.GetList<StatusEffectState>();
                // Each list joins the outer list before it is filled, so the deferred releaser
                // also returns it if a later step exits early.
                preCommandStatusEffectStates.Add((unitHandle, unitStatusEffectStates));
                statusEffectDB.TryGetStatusEffectsCopy(unitHandle, ref unitStatusEffectStates);
            }

            // The start of the player action is paired with EvalEndPlayerAction at the end; the
            // two failure returns after this point also call the end before returning.
            WorldEngineHelper.EvalStartPlayerAction(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // Ask resource system to see if we can afford to play this ability
            if (!TargetSelector.IsValid( entityHandle, targetInfo, targetPosition, worldState )) {
                Log.Info(LogGroups.Gameplay, $"Invalid TargetPosition for Ability: {nameof(AbilityData)} from Player {entityHandle}");
                // This is the only failure here that passes the RequiresTargetNotifKey from the
                // global game data along with the ability id.
                worldStateChanges.Add(new WorldStateChangeUnitPlayAbilityFailed(entityHandle, abilityId, globalGameData.RequiresTargetNotifKey));
                WorldEngineHelper.EvalEndPlayerAction(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                AbilityDBHelper.ClearAbilityBeingExecuted(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                return;
            }
            // On success it also returns the adjusted per-resource costs that the payment loop
            // below subtracts.
            if (!UnitResourceDBHelper.CanPlayAbility(abilityData, AbilityInUseHandle, abilityDB, unitResourceDB, 
                unitCombatDB, entityHandle, out IEnumerable<AbilityAdjustedResourceCost> abilityCostAdjustments))
            {
                Log.Warning(LogGroups.Gameplay, $"Not enough resources to play ability {AbilityInUseHandle}");
                worldStateChanges.Add(new WorldStateChangeUnitPlayAbilityFailed(entityHandle, abilityId));
                WorldEngineHelper.EvalEndPlayerAction(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                AbilityDBHelper.ClearAbilityBeingExecuted(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                return;
            }

            // Set cooldown
            int abilityCooldownCount = AbilityDBHelper.GetAdjustedCooldownTurnCount(abilityData, entityHandle, unitCombatDB);
            // The cooldown is set before payment and before the stack resolves; a successful crit
            // roll further down can reset it to 0.
            abilityDB.SetAbilityCooldownTurnCount(entityHandle, AbilityInUseHandle, abilityCooldownCount);

            // Resource Payment
            foreach (var abilityCostAdjustment in abilityCostAdjustments)
            {
                // A zero or negative mana cost marks this play as free of mana for the player
                // records.
                if (abilityCostAdjustment.ResourceType == ResourceType.ManaPoints && abilityCostAdjustment.Amount <= 0)
                {
                    hasZeroManaCosts = true;
                }
                // Every resource is clamped to 0 when paid; only mana is not capped at its max stat.
                UnitResourceDBHelper.SubtractResource(unitResourceDB, unitCombatDB, entityHandle, abilityCostAdjustment.ResourceType, abilityCostAdjustment.Amount, clampUpperBound: abilityCostAdjustment.ResourceType != ResourceType.ManaPoints, context: GameplayChangeContext.AbilityPlayed, worldStateChanges: worldStateChanges);
            }

            // The stored mana cost adjustment is cleared once paid, so it affects only this play.
            abilityDB.ClearManaCostAdjustment(entityHandle, AbilityInUseHandle);

            FixVec2 lastWorldPositionInCombat = unitCombatDB.GetLastWorldPositionInCombat(entityHandle);

            FixVec2 currWorldPosition = worldBoardDB.GetEntityPosition(entityHandle);

            // Distance since the last combat position, in whole tenths. Example: from (0,0) to
            // (0.3,0.4) the magnitude is 0.5, times 10 gives 5.
            int amountOfMoveBetweenFullAttacks = (int)FixMath.Floor((currWorldPosition - lastWorldPositionInCombat).GetMagnitude() * (Fix)10);
            
            int currentMoveCount = unitCombatDB.GetFunctionalStat(entityHandle, "kvrYgaKv");

            // Caps the charge at the stat's current value. Example: a distance of 5 with the stat
            // at 3 gives 3, so the stat is reduced by 3.
            amountOfMoveBetweenFullAttacks = Math.Min(amountOfMoveBetweenFullAttacks, currentMoveCount);

            StatHelper.ModifyStatDelta(entityHandle, "kvrYgaKv", -amountOfMoveBetweenFullAttacks, GameplayChangeContext.Movement, worldEngine, worldState, assetLibrary, worldStateChanges);

            // OnMoved procs and the movement record fire only when at least one tenth of a unit was
            // moved since the last combat position.
            if (amountOfMoveBetweenFullAttacks > 0)
            {
                // OnMoved procs get the charged distance in tenths as their value, with the
                // ability's action tags.
                CombatEngineHelper.ProcAllStatusEffects(entityHandle,
                                             entityHandle,
                                             ProcType.OnMoved,
                                             amountOfMoveBetweenFullAttacks,
                                             abilityData.GetActionTags(),
                                             resolveStack: false,
                                             worldEngine, worldState, assetLibrary, worldStateChanges, null);
            }

            if (amountOfMoveBetweenFullAttacks > 0)
            {
                PlayerRecordHelper.UpdatePlayerRecord(entityHandle, "m4Epsoze", worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // Abilities flagged DoesNotTriggerMovement leave the last combat position unchanged,
            // so distance keeps building up until an ability that does trigger movement.
            if (!abilityData.DoesNotTriggerMovement)
            {
                unitCombatDB.SetLastWorldPositionInCombat(entityHandle, currWorldPosition);
            }

            worldBoardDB.SetEntityRotation(entityHandle, targetRotation);

            // Show gameplay status
            string entityName = unitCombatDB.GetDisplayName(entityHandle);
            Log.Info(LogGroups.ActionStack, $"{entityName} {entityHandle} is playing ability {abilityData.DebugName}", LogOptions.Summary);

            // Falls back to Team.None when the unit is not in the combat DB. Resolution continues
            // with a warning, and that team goes into the play-ability change.
            Team team = unitCombatDB.GetHasEntity(entityHandle) ? unitCombatDB.GetTeam(entityHandle) : Team.None;
            if (team == Team.None)
            {
                Log.Warning(LogGroups.Gameplay, $"Unit was not in combat DB when trying to resolve play ability command: {entityHandle}");
            }

            // Totem auras in the unit's combat zone are applied before OnActionStart
            // procs, so those procs see the auras.
            TotemHelper.ApplyTotemAurasInCombatZone(cmbZone, worldEngine, worldState, assetLibrary, worldStateChanges);

            // OnActionStart procs get both the previous and current combat positions and the
            // triggering ability, after the movement charge and totem auras have been applied.
            CombatEngineHelper.ProcAllStatusEffects(entityHandle,
                entityHandle,
                ProcType.OnActionStart,
                0,
                abilityData.GetActionTags(),
                casterUnitPositionPrevious: lastWorldPositionInCombat,
                casterUnitPositionNew: currWorldPosition,
                triggeredByAbility: abilityData,
                triggeredByStatusEffect: null,
                triggeredByChunkUnlock: null,
                triggeredByBookSelected: null,
                resolveStack: false,
                worldEngine: worldEngine,
                worldState: worldState,
                assetLibrary: assetLibrary,
                worldStateChanges: worldStateChanges);
            
            // Created before the stack resolves and handed into it; its target world position is
            // overwritten below if the unit actually moves.
            WorldStateChangeUnitPlayAbility unitPlayAbilityWorldStateChange
                = new WorldStateChangeUnitPlayAbility(entityHandle, abilityData, false, false, currWorldPosition, targetPosition, targetPosition, team);

            // Determine targets
            using UsingGenericPoolObject<List<EntityHandle>> targetHandlesLease = GenericPools.GetList<EntityHandle>(out List<EntityHandle> targetHandles);
            TargetSelector.Select( entityHandle, Team.Friendly, abilityData.GetTargetInfo(), false, targetPosition, worldState, targetHandles );

            // Pushes the ability onto the action stack with the possibly mutated targetInfo and
            // resolves it, using the snapshot positions taken before the move.
            CombatEngineHelper.AddAbilityToActionStackAndResolve(
                entityHandle,
                lastWorldPositionInCombat,
                currWorldPosition,
                targetPosition,
                targetInfo,
                true,
                false,
                abilityData,
                AbilityInUseHandle,
                Handle<AbilityInUse>.Invalid,
                null,
                null,
                unitPlayAbilityWorldStateChange,
                worldEngine,
                worldState,
                assetLibrary,
                worldStateChanges);

            // If ability is movement ability, move.
            if (abilityData.MovesToTarget)
            {
                // The real move runs after the stack has resolved, passing true where the earlier
                // adjustment passed checkPath false. The position reached may differ from the
                // planned one and is written into the change.
                AIMoveHelper.TranslateUnit(entityHandle, movesToPosition, out FixVec2 actualMovesToPosition, true, worldEngine, worldState, assetLibrary, worldStateChanges, ignoreCollision: abilityData.MovesToTargetIgnoreCollision);
                unitPlayAbilityWorldStateChange.SetTargetWorldPosition(actualMovesToPosition);
            }

            // A pending crit stored on this ability instance is used up by this play: it is
            // cleared and reported.
            if (abilityDB.TryGetAbilityInUseWillCrit(entityHandle, AbilityInUseHandle, out bool willCrit) && willCrit)
            {
                abilityDB.ClearAbilityInUseWillCrit(entityHandle, AbilityInUseHandle);
                worldStateChanges.Add(new WorldStateChangeUnitConsumedCritForAbility(entityHandle, AbilityInUseHandle, abilityData), false);
            }

            // When this stat is positive a crit is rolled with the last flag true, and success
            // resets the cooldown to 0. Otherwise a crit is rolled only if the cooldown is already
            // 0.
            if (unitCombatDB.GetFunctionalStat(entityHandle, "Dp4MeXPR") > 0)
            {
                if (AbilityDBHelper.RollCritForAbility(entityHandle, AbilityInUseHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges, true))
                {
                    abilityDB.SetAbilityCooldownTurnCount(entityHandle, AbilityInUseHandle, 0);
                }
            }
            else if (abilityDB.GetAbilityCooldownTurnCount(entityHandle, AbilityInUseHandle) == 0)
            {
                AbilityDBHelper.RollCritForAbility(entityHandle, AbilityInUseHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges, false);
            }

            // Compares against the pre-command snapshots and passes whether the ability moved the
            // unit.
            CombatEngineHelper.DecrementCountdownStatusEffects(entityHandle, abilityData.MovesToTarget, preCommandStatusEffectStates, worldEngine, worldState, assetLibrary, worldStateChanges);

            PlayerRecordUpdateParameters playerRecordUpdateParameters = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
            PlayerRecordHelper.UpdatePlayerRecordsForPlayedAbility(entityHandle, abilityData, hasZeroManaCosts, playerRecordUpdateParameters, worldStateChanges);

            // This has to be at the end of the function after everything that would need the working ability
            WorldEngineHelper.EvalEndPlayerAction(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            // Quest progress and superlative counters scoped to a single action are cleared once
            // the action has ended.
            QuestHelper.ClearIncompleteQuestProgressWithLifetime(entityHandle, QuestSubObjectiveProgressLifetime.Action, worldEngine, worldState, assetLibrary, worldStateChanges);
            SuperlativeHelper.ClearSuperlativeCountersWithTimeWindow(entityHandle, SuperlativeTimeWindowType.Action, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // Last step, so the executing-ability record stays available to everything above.
            AbilityDBHelper.ClearAbilityBeingExecuted(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Read-only gate used by Resolve. It returns false, in this order, for a missing entity, a
        /// missing ability instance, missing AbilityData, a target off the navmesh when the ability
        /// asks for that check, a combat zone not in the player turn, or a required totem that is
        /// missing or unusable.
        /// </summary>
        public bool CheckPlayValidity(WorldStateNavigation.IReadonly navigationRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            EntityDB.IReadonly entityDBRo = worldStateRo.GetEntityDBRo();
            AbilityDB.IReadonly abilityDBRo = worldStateRo.GetAbilityDBRo();
            CombatZoneDB.IReadonly cmbZoneDBRo = worldStateRo.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDBRo = worldStateRo.GetStatusEffectDBRo();
            TotemDB.IReadonly totemDBRo = worldStateRo.GetTotemDBRo();

            // These three lookups log through MaliciousBytesError because their inputs come
            // straight from the command's fields.
            if (!entityDBRo.GetHasEntity(entityHandle))
            {
                Log.MaliciousBytesError(LogType.Error, $"{nameof(EntityDB)} does not have entity [DDI] {entityHandle}");
                return false;
            }
            if (!abilityDBRo.TryGetAbilityInUseDataId(entityHandle, AbilityInUseHandle, out string abilityId))
            {
                Log.MaliciousBytesError(LogType.Error, $"Failed to find abilityInuseHandle [DDI] {AbilityInUseHandle}");
                return false;
            }

            if (!assetLibrary.TryGetData(abilityId, out AbilityData abilityData, false))
            {
                Log.MaliciousBytesError(LogType.Error, "Failed to find AbilityData with ID [DDI] " + abilityId);
                return false;
            }

                // The navmesh lookup runs only for abilities whose data asks for target position
                // validity; its output point is not used.
                if (abilityData.GetCheckTargetPositionValidity() && !navigationRo.GetClosestPointOnNavMesh(targetPosition, Fix.Zero, out FixVec2 targetPosOut))
                {
                    return false;
                }

            EntityHandle combatZoneHandle = unitCombatDBRo.GetCombatZoneEntityHandle(entityHandle);

            // If the zone has no combat state this check is skipped and the play can still pass.
            if (cmbZoneDBRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly outCombatState) && outCombatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() != TurnPhase.PlayerTurn)
            {
                // Valid, but not to be played now
                return false;
            }

            TargetInfo.IReadonly targetInfo = AbilityDBHelper.GetTargetInfoDefaultOrMutation(abilityData, entityHandle, statusEffectDBRo, out bool _);
            // Applies only when the range mode supports totems and the target info names a totem
            // type to cast from.
            if (targetInfo.GetRangeMode().IsTotemTypeSupported() && targetInfo.TryGetCastFromTotemType(out TotemData castFromType))
            {
                if (!TotemHelper.FindTotemForOwner(entityHandle, castFromType.Guid, totemDBRo, out EntityHandle totemHandle))
                {
                    Log.Warning(LogGroups.Gameplay, $"Unable to find totem for unit {entityHandle}, with a given totem type: {castFromType.DebugName}, when playing an ability that targets from a totem: {abilityData.DebugName}");
                    return false;
                }

                // The owner's totem of that type must exist and also pass CanUseTotem for this
                // unit and zone.
                if (!TotemHelper.CanUseTotem(entityHandle, totemHandle, totemDBRo, unitCombatDBRo, cmbZoneDBRo))
                {
                    Log.Warning(LogGroups.Gameplay, $"Unit {entityHandle} unable to use totem when playing an ability that targets from a totem: {abilityData.DebugName}");
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Produces a string such as
        /// WorldCommandPlayAbility-entityHandle:X-abilityInUseHandle:Y-targetPosition:P-targetRotation:R,
        /// using the runtime type name.
        /// </summary>
        public override string ToString()
        {
            return $"{base.GetType().Name}-" +
                $"{nameof(entityHandle)}:{entityHandle}-" +
                $"abilityInUseHandle:{AbilityInUseHandle}-" +
                $"{nameof(targetPosition)}:{targetPosition}-" +
                $"{nameof(targetRotation)}:{targetRotation}";
        }

        /// <summary>
        /// FlatBuffers table view over a buffer holding four inline struct fields in slots 0 to 3:
        /// entity handle, ability-in-use handle, target position and target rotation.
        /// </summary>
        public struct FbWorldCommandPlayAbility : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }

            public static FbWorldCommandPlayAbility GetRootAsFbWorldCommandPlayAbility(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandPlayAbility(_bb, new FbWorldCommandPlayAbility()); }
            /// <summary>
            /// Reads the root table offset stored at the buffer's current position and adds that
            /// position to locate the table.
            /// </summary>
            public static FbWorldCommandPlayAbility GetRootAsFbWorldCommandPlayAbility(FlatBuffers.ByteBuffer _bb, FbWorldCommandPlayAbility obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandPlayAbility __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    // Vtable offset 4 is slot 0. A result of 0 means the field is absent and null
                    // is returned; otherwise the struct sits inline at o plus the table position.
                    int o = __p.__offset(4); 
                    if (o == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb);
                    }
                }
            }

            public FbHandleAbilityInUse? AbilityInUseHandle
            {
                get
                {
                    // Vtable offset 6 is slot 1, the ability-in-use handle.
                    int o = __p.__offset(6); 
                    if (o == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return new FbHandleAbilityInUse().__assign(o + __p.bb_pos, __p.bb);
                    }
                }
            }

            public FixedPointy.FixVec2.FbFixVec2? TargetPosition
            {
                get
                {
                    // Vtable offset 8 is slot 2, the target position.
                    int o = __p.__offset(8); 
                    if (o == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return new FixedPointy.FixVec2.FbFixVec2().__assign(o + __p.bb_pos, __p.bb);
                    }
                }
            }

            public FixedPointy.Fix.FbFix? TargetRotation
            {
                get
                {
                    // Vtable offset 10 is slot 3, the target rotation.
                    int o = __p.__offset(10); 
                    if (o == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return new FixedPointy.Fix.FbFix().__assign(o + __p.bb_pos, __p.bb);
                    }
                }
            }

            /// <summary>
            /// Opens a table with four slots; the Add calls must come between this and
            /// EndFbWorldCommandPlayAbility.
            /// </summary>
            public static void StartFbWorldCommandPlayAbility(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(4); }
            /// <summary>
            /// Structs are stored inline, so the struct behind the offset has to be written
            /// immediately before this call, as Pack does by building it in the argument.
            /// </summary>
            public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddAbilityInUseHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FbHandleAbilityInUse> AbilityInUseHandleOffset) { builder.AddStruct(1, AbilityInUseHandleOffset.Value, 0); }
            public static void AddTargetPosition(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec2.FbFixVec2> targetPositionOffset) { builder.AddStruct(2, targetPositionOffset.Value, 0); }
            public static void AddTargetRotation(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.Fix.FbFix> targetRotationOffset) { builder.AddStruct(3, targetRotationOffset.Value, 0); }
            public static FlatBuffers.Offset<FbWorldCommandPlayAbility> EndFbWorldCommandPlayAbility(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<WorldCommandPlayAbility.FbWorldCommandPlayAbility>(o);
            }

            /// <summary>
            /// Builds the command through the parameterless constructor, so none of the constructor
            /// asserts run.
            /// </summary>
            public WorldCommandPlayAbility UnPack()
            {
                var _o = new WorldCommandPlayAbility();
                return UnPackTo(_o);
            }

            public WorldCommandPlayAbility UnPackTo(WorldCommandPlayAbility _o)
            {
                // A field missing from the buffer leaves the default value of its type in the
                // command.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                _o.AbilityInUseHandle = this.AbilityInUseHandle.HasValue ? this.AbilityInUseHandle.Value.UnPack() : null;
                _o.targetPosition = this.TargetPosition.HasValue ? this.TargetPosition.Value.UnPack() : default(FixedPointy.FixVec2);
                _o.targetRotation = this.TargetRotation.HasValue ? this.TargetRotation.Value.UnPack() : default(FixedPointy.Fix);
                return _o;
            }

            /// <summary>
            /// A null command yields a default offset. Each struct is packed inside its Add call so
            /// it is written directly before its slot is recorded.
            /// </summary>
            public static FlatBuffers.Offset<FbWorldCommandPlayAbility> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandPlayAbility _o, IFlatBufferContext context)
            {
                if (_o == null)
                    return new FlatBuffers.Offset<FbWorldCommandPlayAbility>(); 
                StartFbWorldCommandPlayAbility(builder);
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                AddAbilityInUseHandle(builder, FbHandleAbilityInUse.Pack(builder, _o.AbilityInUseHandle, context));
                AddTargetPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, _o.targetPosition, context));
                AddTargetRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, _o.targetRotation, context));
                return EndFbWorldCommandPlayAbility(builder);
            }
        }
    }
}
