/*
 * Decides when a combat zone's next enemy wave is due, spawns it, and turns angle-based requests
 * into board positions. ShouldSpawnNextEnemyWave reads the zone's wave list and spawned-wave
 * counter and returns true on either a turn threshold or an enemy-value threshold.
 * SpawnNextEnemyWave then resolves that wave's spawn commands and advances the same counter. It
 * indexes the wave list by that counter without a bounds check, so it relies on a prior true
 * answer from the check. The two position helpers share one angle convention: clamp to 0..360,
 * shift back by 45, then x = -cos and y = sin. The rest builds threat shapes from ability range
 * modes, records AI state transitions and picks random points in a ring.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using StatusEffect = LansaLix.Ares.WorldHandle.StatusEffect;

namespace LansaLix.Ares {
    public static partial class CombatEngineHelper {
        /// <summary>
        /// Read-only check; it changes nothing, so calling it every turn is harmless. The turn
        /// trigger is tested first, then the enemy-value trigger.
        /// </summary>
        public static bool ShouldSpawnNextEnemyWave(
            EntityHandle combatZoneHandle,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary
        ) {
            CombatZoneDB.IReadonly combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();

            int waveTurnThreshold = assetLibrary.GetOrLoadGlobalGameData().WaveTurnThreshold;
            int numEnemyWavesSpawned = combatZoneDbRo.GetNumEnemyWavesSpawned(combatZoneHandle);
            var enemyWaves = combatZoneDbRo.GetEnemyWaves(combatZoneHandle);
            // If all waves have already been spawned, we're done
            if (numEnemyWavesSpawned >= enemyWaves.Count) {
                return false;
            }

            // Check if we've reached the waveTurnThreshold and should spawn a new wave
            if (combatZoneDbRo.TryGetCombatStateRo(combatZoneHandle, out CombatState.IReadonly combatStateRo)) {
                var turnPhaseStateMachine = combatStateRo.GetTurnPhaseStateMachineRo();
                // The current turn is offset by one. With a threshold of 3 and no waves spawned,
                // the turn trigger fires once currentTurn reaches 3 (3 / 3 = 1 > 0). After one
                // wave, it waits until currentTurn reaches 6.
                int currentTurn = turnPhaseStateMachine.GetCurrentTurn() + 1;
                // A threshold of zero or less turns the turn trigger off, which also avoids
                // dividing by zero.
                if (waveTurnThreshold > 0 && currentTurn / waveTurnThreshold > numEnemyWavesSpawned) {
                    return true;
                }
            }

            int totalDeadEnemyValue = WorldEngineHelper.GetTotalDeadEnemyValue(combatZoneHandle, unitCombatDbRo);
            int totalNearDeadEnemyValue = WorldEngineHelper.GetTotalNearDeadEnemyValue(combatZoneHandle, unitCombatDbRo);
            // Falls back to enemy value: dead plus near-dead value is compared with the next
            // wave's requirement, so 4 + 3 = 7 meets a requirement of 7. The index is in range
            // because the counter was checked against Count above.
            return totalDeadEnemyValue + totalNearDeadEnemyValue >= enemyWaves[numEnemyWavesSpawned].GetEnemyValueToSpawnWave();
        }

        public static void SpawnNextEnemyWave(
            EntityHandle combatZoneHandle,
            WorldEngine worldEngine,
            WorldState worldState,
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges
        ) {
            CombatZoneDB combatZoneDB = worldState.GetCombatZoneDB();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            StatusEffectDB.IReadonly statusEffectDbRo = worldState.GetStatusEffectDBRo();
            KnownStatusEffectsData knownStatusEffectsData = assetLibrary.GetOrLoadGlobalGameData().GetKnownStatusEffectsData();
            int numEnemyWavesSpawned = combatZoneDB.GetNumEnemyWavesSpawned(combatZoneHandle);
            var enemyWaves = combatZoneDB.GetEnemyWaves(combatZoneHandle);

            // Reseeds with the one-based number of the wave about to spawn, before any of its
            // spawn commands resolve.
            RunStabilizationHelper.Reseed(
                RunStabilizationHelper.ReseedContext.Gameplay,
                numEnemyWavesSpawned + 1,
                EntityHandle.InvalidEntity,
                combatZoneHandle,
                worldState,
                assetLibrary);

            // The wave's commands are resolved directly below, so nothing else should still be
            // queued at this point.
            Log.Assert(
                LogGroups.Gameplay,
                worldEngine.IsWorldCommandQueueEmpty()
            );

            // spawn the next wave
            Log.Debug(LogGroups.Gameplay, "Spawning enemy wave mid-combat");
            foreach (var spawnEnemiesWorldCommand in enemyWaves[numEnemyWavesSpawned].GetEnemies()) {
                worldEngine.ResolveWorldCommand(spawnEnemiesWorldCommand, worldState, worldStateChanges);
            }

            // if the Eager Enemies modifier is active, spawn the next wave as well
            bool shouldSpawnExtraWave =
                numEnemyWavesSpawned + 2 == enemyWaves.Count &&
                StatusEffectHelper.GetAnyPlayerHasAnyStatusEffectInstance(new string[] { knownStatusEffectsData.SpawnLastTwoWavesTogetherStatusEffectDataId }, unitCombatDbRo, statusEffectDbRo);

            // The extra wave applies only when exactly two waves remain. With 5 waves and 3
            // spawned, 3 + 2 == 5, so the waves at index 3 and 4 spawn together.
            if (shouldSpawnExtraWave) {
                Log.Debug(LogGroups.Gameplay, "Spawning additional enemy wave mid-combat, due to Eager Enemies mutator");
                foreach (var spawnEnemiesWorldCommand in enemyWaves[numEnemyWavesSpawned + 1].GetEnemies()) {
                    worldEngine.ResolveWorldCommand(spawnEnemiesWorldCommand, worldState, worldStateChanges);
                }
            }

            // handle pre-spawned units
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.SpawnEnemyWave, worldState, worldStateChanges);
            // The action stack and pre-spawn handling run once, after both waves' commands, so
            // units from an extra wave are covered too.
            SpawnUnitHelper.EndPreSpawningInCombatZone(combatZoneHandle, worldState, worldStateChanges);

            // increment num enemy waves spawned
            combatZoneDB.IncrNumEnemyWavesSpawned(combatZoneHandle);
            
            // The second increment keeps the counter equal to the number of waves actually
            // spawned, so the next check sees every wave as done.
            if (shouldSpawnExtraWave) {
                combatZoneDB.IncrNumEnemyWavesSpawned(combatZoneHandle);
            }
        }

        /// <summary>
        /// The offset is scaled by the owner's combat zone fence radius and added to the zone's own
        /// position, not the owner's. Returns false with a Zero output when the owner has no valid
        /// zone.
        /// </summary>
        public static bool TryGetArcToWorldPosition(
            WorldState.IReadonly worldState,
            EntityHandle actionOwnerEntHandle,
            FixedPointy.Fix requestedAngle,
            FixedPointy.Fix requestedPercent,
            out FixedPointy.FixVec2 worldPosition
        ) {
            var cz = worldState.GetCombatZoneDBRo();
            var wb = worldState.GetWorldBoardDBRo();
            var ownerCZ = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(actionOwnerEntHandle);
            worldPosition = FixedPointy.FixVec2.Zero;
            if (ownerCZ.IsInvalid) {
                return false;
            }
            FixedPointy.FixVec2 ownerPosition = wb.GetEntityPosition(ownerCZ);
            worldPosition =
                GetArcToWorldPosition(requestedAngle, requestedPercent, cz.GetFenceRadius(ownerCZ)) + ownerPosition;
            return true;
        }

        public static FixedPointy.FixVec2 GetArcToWorldPosition(
        FixedPointy.Fix requestedAngle, 
        FixedPointy.Fix requestedPercent, 
        FixedPointy.Fix fenceRadius) {
            FixedPointy.Fix FULL_PERCENT = Fix.From(100);
            
            // Angles are in degrees. A negative percent is raised to 0, but a percent above 100 is
            // not capped.
            requestedAngle = FixedPointy.FixMath.Clamp(requestedAngle,FixedPointy.Fix.Zero, Fix.From(360));
            requestedPercent = FixedPointy.FixMath.Max(requestedPercent, Fix.From(0));

            // Shift angle by 45, let it wrap
            requestedAngle -= Fix.From(45);
            // C# remainder keeps the sign, so an input of 0 becomes -45 rather than 315; sine and
            // cosine give the same point either way.
            requestedAngle %= Fix.From(360);

            // The percent is of the fence radius: 50 of a radius of 10 gives 5, and 150 would
            // place the point outside the fence.
            Fix radius = fenceRadius * (requestedPercent / FULL_PERCENT);

            FixedPointy.Fix worldPosX;
            // Worked example: an input of 135 becomes 90, giving (0, radius). An input of 45
            // becomes 0, giving (-radius, 0).
            worldPosX = radius * -(FixMath.Cos(requestedAngle));
            FixedPointy.Fix worldPosY;
            worldPosY = radius * (FixMath.Sin(requestedAngle));
            return new FixedPointy.FixVec2(worldPosX, worldPosY);
        }

        /// <summary>
        /// Always returns a point. It uses the same angle convention as GetArcToWorldPosition but
        /// centres on the owner entity itself at a fixed distance of 2.
        /// </summary>
        public static FixedPointy.FixVec2 TryGetArcToFacingPosition(
            WorldState.IReadonly worldStateRo,
            EntityHandle actionOwnerEntHandle,
            FixedPointy.Fix requestedAngle
        ) {
            FixedPointy.FixVec2 worldPosition = FixedPointy.FixVec2.Zero;
            requestedAngle = FixedPointy.FixMath.Clamp(requestedAngle,FixedPointy.Fix.Zero, Fix.From(360));

            // Shift angle by 45, let it wrap
            requestedAngle -= Fix.From(45);
            requestedAngle %= Fix.From(360);

            FixedPointy.FixVec2 ownerPosition = worldStateRo.GetWorldBoardDBRo().GetEntityPosition(actionOwnerEntHandle);

            FixedPointy.Fix FACING_RADIUS = Fix.From(2);
            FixedPointy.Fix worldPosX;
            worldPosX = FACING_RADIUS * -(FixMath.Cos(requestedAngle));
            FixedPointy.Fix worldPosY;
            worldPosY = FACING_RADIUS * (FixMath.Sin(requestedAngle));
            worldPosition = new FixedPointy.FixVec2(worldPosX, worldPosY);


            return worldPosition+ownerPosition;
        }
        
        /// <summary>
        /// Builds the area an ability threatens from its range mode. It returns false with a
        /// default space when the unit data is missing or the range mode is not one of the handled
        /// cases.
        /// </summary>
        public static bool TryGetOccupiedSpaceForThreat(
            EntityHandle entityHandle,
            AbilityData abilityData,
            FixedPointy.FixVec2 ownerPosition,
            FixedPointy.FixVec2 targetPosition,
            out UnitOccupiedSpace unitOccupiedSpace,
            WorldState worldState,
            AssetLibrary assetLibrary
        ) {
            unitOccupiedSpace = new UnitOccupiedSpace();
            if (!TryGetUnitData(entityHandle, worldState.GetScriptableObjectDBRo(), assetLibrary, out UnitData unitData)) {
                return false;
            }

            TargetInfo.IReadonly targetInfo = abilityData.GetTargetInfo();
            Range.IReadonly range = abilityData.GetTargetInfo().GetRangeRo();
            switch (abilityData.GetTargetInfo().GetRangeMode()) {
                // The circle is centred on the target position, using the target width as its
                // size.
                case RangeMode.EnemyRadialDistance:
                    // wide as possible so the circle works correctly
                    unitOccupiedSpace = new UnitOccupiedSpace(
                        UnitOccupiedSpace.OccupiedSpaceType.Circle,
                        entityHandle,
                        unitData.Guid,
                        targetPosition,
                        targetPosition,
                        targetInfo.GetWidth()
                    );
                    return true;
                case RangeMode.Cone:
                    if (targetInfo.GetWidth() == Fix.From(360)) {
                        // WORKAROUND: a 360 cone is not a full circle. Ideally SphericalSlice would be the right solution for this, but it got no priority
                        unitOccupiedSpace = new UnitOccupiedSpace(
                            UnitOccupiedSpace.OccupiedSpaceType.Circle,
                            entityHandle,
                            unitData.Guid,
                            ownerPosition,
                            ownerPosition,
                            range.GetMaxRange()
                        );
                    }
                    else {
                        // The cone starts at the owner, points toward the target, and uses the max
                        // range and the width, which is in degrees given the comparison with 360.
                        unitOccupiedSpace = new UnitOccupiedSpace(
                            UnitOccupiedSpace.OccupiedSpaceType.Cone,
                            entityHandle,
                            unitData.Guid,
                            ownerPosition,
                            targetPosition,
                            targetInfo.GetRangeRo().GetMaxRange(),
                            targetInfo.GetWidth()
                        );
                    }
                    return true;
                case RangeMode.StraightLine:
                case RangeMode.StraightLineVariableRange:
                case RangeMode.RuhnstoneStraightLineTargetLimit:
                    // The box always runs the full max range in the target's direction, whatever
                    // the target distance: owner (0,0), target (3,4) and max range 10 give an end
                    // at (6,8).
                    FixVec2 direction = (targetPosition - ownerPosition).Normalize();
                    FixVec2 lineEndPosition = ownerPosition + (direction * range.GetMaxRange());
                    unitOccupiedSpace = new UnitOccupiedSpace(
                        UnitOccupiedSpace.OccupiedSpaceType.Box,
                        entityHandle,
                        unitData.Guid,
                        ownerPosition,
                        lineEndPosition,
                        targetInfo.GetWidth()
                    );
                    return true;
            }

            unitOccupiedSpace = new UnitOccupiedSpace();
            return false;
        }

        /// <summary>
        /// The caller passes an empty name in. A second transition in the same pass fails the
        /// assert because a state was already picked.
        /// </summary>
        internal static void CheckAndTriggerAIStateChange(
            EntityHandle unitHandle,
            UnitData unitData,
            AIStateTopLevelTransition transition,
            ref string transitionToStateName)
        {
            string transitionTo = transition.Transition.TransitionToStateName;
            Log.Assert(
                LogGroups.Gameplay,
                string.IsNullOrEmpty(transitionToStateName),
                $"Multiple AI state transitions triggered simultaneously - UnitHandle: {unitHandle} - UnitData:{unitData.DebugName} - previously picked new state: {transitionToStateName} - conflicting new state: {transitionTo}"
            );
            
            transitionToStateName = transitionTo;
        }

        /// <summary>
        /// Holds a candidate unit, its position and its squared distance, so candidates can be
        /// compared without a square root.
        /// </summary>
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        private struct Target {
            public EntityHandle unitEntityHandle;
            public FixedPointy.FixVec2 position;
            public FixedPointy.Fix distanceSquared;
        }

        /// <summary>
        /// Input for the AI transition loop; a null advanceToTurnPhase means no target phase.
        /// </summary>
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        private struct NextAIStateTransitionTurnPhaseContext {
            public TurnPhaseStateMachine turnPhaseStateMachine;
            public TurnPhase? advanceToTurnPhase;
            public bool combatHasCompleted;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public EntityHandle combatZoneEntityHandle;
        }

        /// <summary>
        /// The loop stops once the requested phase is reached, when combat ends, when the zone
        /// entity is gone, or at a phase waiting on the player, INITIAL (before combat starts), or
        /// FINAL.
        /// </summary>
        private static bool NextAIStateTransitionTurnPhaseContext_ShouldContinueNextAIStateTransitionLoop(
            ref NextAIStateTransitionTurnPhaseContext context
        ) {
            TurnPhase currentTurnPhase = context.turnPhaseStateMachine.GetCurrentTurnPhase();

            // Reaching the requested phase stops the loop before any other condition is checked.
            if (context.advanceToTurnPhase != null && currentTurnPhase == context.advanceToTurnPhase) {
                return false;
            }

            return !context.combatHasCompleted &&
                   currentTurnPhase != TurnPhase.PlayerTurn &&
                   currentTurnPhase != TurnPhase.INITIAL &&
                   currentTurnPhase != TurnPhase.FINAL &&
                   context.combatZoneDbRo.GetHasEntity(context.combatZoneEntityHandle);
        }

        /// <summary>
        /// The angle is a ref and grows by an RNG step from Next(10, 20) on each call, without
        /// wrapping, so repeated calls spread points around the centre.
        /// </summary>
        internal static FixedPointy.FixVec2 PickRandomSpotInCircleAroundLocation(
            ref FixedPointy.Fix angle,
            FixedPointy.FixVec2 center,
            WorldState worldState,
            FixedPointy.FixVec2 minMaxRadius)
        {
            angle += (FixedPointy.Fix)worldState.GetRNG().Next(10, 20);

            // X is the minimum radius and Y the maximum: NextFix 0.5 with min 2 and max 6 gives
            // 0.5 * 4 + 2 = 4.
            FixedPointy.Fix radius = worldState.GetRNG().NextFix() * (minMaxRadius.Y - minMaxRadius.X) + minMaxRadius.X;

            FixedPointy.Fix x = FixedPointy.FixMath.Cos(angle) * radius;
            FixedPointy.Fix y = FixedPointy.FixMath.Sin(angle) * radius;

            return center + new FixedPointy.FixVec2(x, y);
        }
    }
}
