/*
 * Static game-rule routines that run on the shared world state. They gate and apply per-frame
 * player movement, start and tear down combat in a zone, process unit deaths, decide when a battle
 * is won or lost, hand out rewards, XP, records and analytics, and answer distance and
 * spawn-position queries. Nearly every routine reads and writes databases taken from WorldState
 * and reports what happened by appending change objects to WorldStateChanges, so the order of
 * calls inside a routine decides the order observers see. Movement runs EvalMovement →
 * EvalMovementAllowed and UpdatePointerDownMovementState → joystick or goal step →
 * LimitMovementInCombatZone → MoveEntityPosition. Combat ends through CheckForCombatResolution,
 * which picks HandleRunLost or HandleCombatVictory; both end in
 * HandlePostCombatCompletedResolution, and deaths go through CheckForDeadUnits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FixedPointy;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.AnalyticsTracking;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Declares no fields, so every method works only on its arguments and the databases reached
    /// through them. Flags read from the WorldEngine, such as IsDoingPrediction or
    /// IsDoingCombatPreview, are what change behaviour between ordinary simulation and projection
    /// runs.
    /// </summary>
    public static class WorldEngineHelper
    {
        /// <summary>
        /// Measures the straight-line distance between the unit's last recorded in-combat position
        /// and its current board position, then converts it to whole movement points, rounding up
        /// so any partial step costs a full point. Example: moved 2.5 with distancePerMovementPoint
        /// 1 gives Ceiling(2.5) = 3; moved 0 gives 0. distancePerMovementPoint is used as a divisor
        /// and is expected to be non-zero.
        /// </summary>
        public static int CalcMovementPointsForDist(UnitCombatDB.IReadonly unitCombatDbRo, WorldBoardDB.IReadonly worldBoardDbRo, Fix distancePerMovementPoint, EntityHandle entHandle)
        {
            // This is the same anchor that EvalMovement passes to LimitMovementInCombatZone, so
            // the points counted here and the radius enforced there are measured from one point.
            FixVec2 combatPosition = unitCombatDbRo.GetLastWorldPositionInCombat(entHandle);
            FixVec2 currentPosition = worldBoardDbRo.GetEntityPosition(entHandle);
            var distMoved = (combatPosition - currentPosition).GetMagnitude();
            return (int)FixMath.Ceiling(distMoved / distancePerMovementPoint);
        }

        /// <summary>
        /// Returns false at the first blocking condition, checked in this order: movement locked,
        /// dead, pre-spawned, input locked for channeling, a combat zone whose turn phase is
        /// neither PlayerTurn nor INITIAL, or a movement context byte that differs from the one
        /// stored for the unit. The result feeds both the pointer state machine and the movement
        /// step in EvalMovement.
        /// </summary>
        private static bool EvalMovementAllowed(WorldState.IReadonly worldState, EntityHandle commandOwnerEntHandle, byte movementContext)
        {
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var playerVotingDbRo = worldState.GetPlayerVotingDBRo();

            if (unitCombatDbRo.GetIsMovementLocked(commandOwnerEntHandle))
            {
                return false;
            }

            if (unitCombatDbRo.GetIsDead(commandOwnerEntHandle))
            {
                return false;
            }

            if (unitCombatDbRo.IsPreSpawned(commandOwnerEntHandle))
            {
                return false;
            }

            if (playerVotingDbRo.GetIsInputLockedForChanneling(commandOwnerEntHandle))
            {
                return false; // must stand still while channeling
            }

            // A unit with no valid zone, or whose zone has no combat state, skips the turn-phase
            // test entirely and is judged only by the other checks.
            var combatZoneEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(commandOwnerEntHandle);
            if (combatZoneEntityHandle.IsValid && combatZoneDbRo.TryGetCombatStateRo(combatZoneEntityHandle, out var combatState))
            {
                var currTurnPhase = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();

                // INITIAL passes here as well as PlayerTurn, matching LimitMovementInCombatZone,
                // which also lifts its radius limits while the phase is INITIAL.
                if (currTurnPhase != TurnPhase.PlayerTurn && currTurnPhase != TurnPhase.INITIAL)
                {
                    return false; // can't move when it's not the player's turn
                }
            }

            // The context byte comes with the input frame; input recorded under a different
            // context than the unit currently holds is rejected instead of applied.
            if (movementContext != unitCombatDbRo.GetMovementContext(commandOwnerEntHandle))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Returns null rather than a default phase when the unit has no valid combat zone or the
        /// zone has no combat state, so callers can tell being out of combat apart from any real
        /// TurnPhase value.
        /// </summary>
        public static TurnPhase? GetTurnPhase(WorldState.IReadonly worldState, EntityHandle unitEntHandle)
        {
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();

            var combatZoneEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(unitEntHandle);
            if (combatZoneEntityHandle.IsValid && combatZoneDbRo.TryGetCombatStateRo(combatZoneEntityHandle, out var combatState))
            {
                return combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
            }

            return null;
        }
        
        /// <summary>
        /// Clamps a proposed end position in up to two stages and returns it. startPos is the
        /// anchor of the movement radius; EvalMovement passes the unit's last in-combat position,
        /// not its current one. Stage one keeps the move within movementRadius of startPos, or
        /// handles the dead-zone case; stage two keeps it inside the zone's fence radius around the
        /// zone centre. Every clamp also clears the unit's goal position, which stops
        /// click-to-move. Outside a zone, or while the turn phase is INITIAL, endPos comes back
        /// unchanged.
        /// </summary>
        private static FixVec2 LimitMovementInCombatZone(
            WorldState worldState, AssetLibrary assetLibrary, GlobalGameData globalGameData, 
            EntityHandle commandOwnerEntHandle, FixVec2 startPos, FixVec2 endPos)
        {
            var combatZoneEntityHandle = worldState.GetUnitCombatDB().GetCombatZoneEntityHandle(commandOwnerEntHandle);

            if (combatZoneEntityHandle.IsInvalid)
            {
                return endPos; // not in combat zone
            }

            // Exception: Unrestrict movement at combat start, before first player input
            if (worldState.GetCombatZoneDBRo().TryGetCombatStateRo(combatZoneEntityHandle, out var combatState) && 
                combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() == TurnPhase.INITIAL)
            {
                return endPos;
            }
            
            // minRadius from this call is passed in as movementDeadZoneRadius, so the dead-zone
            // branch below depends on what CalculateMaxMovementRadiusForPlayer writes there.
            CalculateMaxMovementRadiusForPlayer(
                commandOwnerEntHandle, 
                worldState.GetUnitCombatDBRo(),
                out var movementRadius,
                out var movementDeadZoneRadius);

            // Clamp to the movement radius, or push out of the dead zone
            var distFromCenter = (endPos - startPos).GetMagnitude();
            // Example: movementRadius 5, startPos (0,0), endPos (6,0): distance 6 ≥ 5, so endPos
            // becomes (0,0) + (1,0) × Max(0, 5 − 0.1) = (4.9,0). The 0.1 margin leaves the result
            // strictly inside the radius, so the same point does not trip this test again. The Max
            // keeps the scale from going negative when the radius is below 0.1.
            if (distFromCenter >= movementRadius)
            {
                var pushBackDir = (endPos - startPos).Normalize();
                endPos = startPos + pushBackDir * FixMath.Max(Fix.Zero , movementRadius - Fix.Ratio(1,10));
                // Clearing the goal means the next EvalMovement has no destination to keep pushing
                // toward, so the unit does not grind against the limit frame after frame.
                worldState.GetWorldBoardDB().SetEntityGoalPosition(commandOwnerEntHandle, false, default);
            }
            else if (distFromCenter > 0 && distFromCenter <= movementDeadZoneRadius)
            {
                var pushBackDir = (endPos - startPos).Normalize();
                endPos = startPos + pushBackDir * FixMath.Max(Fix.Zero, movementDeadZoneRadius - Fix.Ratio(1, 10));
                worldState.GetWorldBoardDB().SetEntityGoalPosition(commandOwnerEntHandle, false, default);
            }
            
            // If entity is trying to move beyond the available area, apply a pushback to keep player within fence
            var combatZoneCenterPos = worldState.GetWorldBoardDBRo().GetEntityPosition(combatZoneEntityHandle);
            var radiusEffectPlayer = worldState.GetCombatZoneDBRo().GetFenceRadius(combatZoneEntityHandle);
            var vecToDestination = endPos - combatZoneCenterPos;
            // Example: zone centre (0,0), fence radius 4, endPos (4.9,0) from the first clamp: 4.9
            // ≥ 4, so endPos becomes (0,0) + (1,0) × (4 − 0.1) = (3.9,0) and the goal is cleared
            // again.
            if (vecToDestination.GetMagnitude() >= radiusEffectPlayer)
            {
                var pushBackVec = (endPos - combatZoneCenterPos).Normalize();
                endPos = combatZoneCenterPos + pushBackVec * FixMath.Max(Fix.Zero, radiusEffectPlayer - Fix.Ratio(1, 10));
                worldState.GetWorldBoardDB()
                    .SetEntityGoalPosition(commandOwnerEntHandle, false, default);
            }

            return endPos;
        }

        /// <summary>
        /// Produces the radii used by LimitMovementInCombatZone. minRadius is set to zero on every
        /// path. God mode yields Fix.MaxValue so the radius clamp cannot fire; a positive value of
        /// the first functional stat fixes the radius at zero; otherwise the radius is the second
        /// functional stat divided by 10.
        /// </summary>
        public static void CalculateMaxMovementRadiusForPlayer(EntityHandle unitHandle, UnitCombatDB.IReadonly unitCombatDbRo, out Fix maxRadius, out Fix minRadius)
        {
            minRadius = Fix.Zero;

            if (unitCombatDbRo.GetGodModeEnabled(unitHandle))
            {
                maxRadius = Fix.MaxValue;
                return;
            }

            // With a radius of zero, LimitMovementInCombatZone scales every clamped move to Max(0,
            // 0 − 0.1) = 0, which pins the end position to its anchor.
            if (unitCombatDbRo.GetFunctionalStat(unitHandle, "tmoTEVXp") > 0)
            {
                maxRadius = 0;
                return;
            }

            // Example: a stat value of 35 gives a radius of 35 / 10 = 3.5 world units from the
            // anchor; the cast to Fix keeps the division fractional.
            maxRadius = unitCombatDbRo.GetFunctionalStat(unitHandle, "kvrYgaKv") / (Fix)10;
        }

        /// <summary>
        /// Returns the ManaPoints amount for the unit's selected ability in use, or 0 when no
        /// ability is selected, its data can't be resolved, or CanPlayAbility reports that it can't
        /// be played. Only the first ManaPoints entry in the cost list is returned; costs in other
        /// resource types are ignored.
        /// </summary>
        private static int GetManaCostForSelectedAbilityInUse(
            EntityHandle unitHandle, 
            UnitResourceDB.IReadonly unitResourceDbRo,
            UnitCombatDB.IReadonly unitCombatDbRo,
            AbilityDB.IReadonly abilityDbRo,
            AssetLibrary assetLibrary)
        {
            var abilityInUseHandle = abilityDbRo.GetSelectedAbilityInUse(unitHandle);
            if (abilityInUseHandle.IsValid &&
                AbilityDBHelper.TryGetAbilityInUse(unitHandle, abilityInUseHandle, abilityDbRo, assetLibrary,
                    out var selectedAbilityData) &&
                UnitResourceDBHelper.CanPlayAbility(selectedAbilityData, abilityInUseHandle, abilityDbRo,
                    unitResourceDbRo, unitCombatDbRo, unitHandle, out var resourcesRequiredForAbility))
            {
                foreach (var costData in resourcesRequiredForAbility)
                {
                    if (costData.ResourceType == ResourceType.ManaPoints)
                    {
                        return costData.Amount;
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Prevent player intent from resulting in movement into interactable areas
        /// </summary>
        static bool LimitGoalPositionForInteractions(InputState inputState, EntityHandle commandOwnerEntHandle, FixVec2 goalPosition, WorldState worldState, AssetLibrary assetLibrary)
        {
            // if should do collision test for interactable
            if (!worldState.GetUnitCombatDB().GetCombatZoneEntityHandle(commandOwnerEntHandle).IsInvalid)
            {
                return false; // only interactables outside of combat
            }
            
            // Prevent pointer overlapping interactables from resulting in auto move; Players must click directly on interactables
            if (inputState.GetPointerDown())
            {
                // Player intent is to move by click - click is not on an interactable - don't limit
                return false; 
            }
            
            // Returns true only when the goal point overlaps an Interactable that the unit may use
            // in its current state, or any Loot, and that entity is already within interaction
            // range of the unit; EvalMovement then drops the goal instead of walking onto it.
            // Other entity types at the point are skipped. The pooled list goes back to the pool
            // when this using scope ends, including the early returns.
            using var useStaticList = GenericPools.GetList<EntityHandle>(out var goalPosInteractables);
            // No collider under the goal point means nothing to avoid, so the goal is kept.
            if (!worldState.GetPhysicsRo().OverlapPointCollision2D(goalPosition, goalPosInteractables))
            {
                return false;
            }

            foreach (var eh in goalPosInteractables)
            {
                var testEntityType = worldState.GetEntityDBRo().GetEntityType(eh);
                switch (testEntityType)
                {
                    case EntityType.Interactable:
                    {
                        // Both the lookup must succeed and the current state must allow
                        // interaction; an interactable that can't be resolved or can't be used
                        // right now does not cancel the move.
                        if (InteractableHelper.TryGetCanInteractInCurrentState(eh, commandOwnerEntHandle, worldState.GetInteractableDBRo(),
                                assetLibrary, out var canInteractInCurrentState) &&
                            canInteractInCurrentState)
                        {
                            // The range test uses the non-proximity interaction distance and the
                            // unit's current collision position, not the goal position, so the
                            // goal is dropped only when the unit could already interact from where
                            // it stands.
                            if (AreEntitiesWithinInteractionRange(commandOwnerEntHandle, eh, testEntityType,false, worldState, worldState.GetPhysicsRo(), assetLibrary))
                            {
                                return true;
                            }
                        }

                        break;
                    }
                    case EntityType.Loot:
                    {
                        // Loot needs no state check; being within interaction range of the unit is
                        // enough to cancel the goal.
                        if (AreEntitiesWithinInteractionRange(commandOwnerEntHandle, eh, testEntityType,false, worldState, worldState.GetPhysicsRo(), assetLibrary))
                        {
                            return true;
                        }

                        break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs one movement step for the command owner per command frame. It decides whether
        /// movement is allowed, updates the pointer-down state, picks a direction from the joystick
        /// or from the stored goal, clamps the candidate for combat, moves on the board and nav
        /// mesh, and records rotation. The channeling input lock and the moving flag are written at
        /// the end of every call, whether or not the unit was allowed to move.
        /// </summary>
        public static void EvalMovement(
            InputState inputState, 
            WorldState worldState, 
            EntityHandle commandOwnerEntHandle, 
            GlobalGameData globalGameData, 
            Fix commandFrameFixedUpdateRate, 
            WorldStateNavigation.IReadonly navigationRo, 
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            using var sample = new ProfilingUtils.Sample("WorldEngineHelper.EvalMovement");
            
            // Assert logs on an invalid handle but does not return, so the rest of the method
            // still runs with that handle.
            Log.Assert(LogGroups.Gameplay, commandOwnerEntHandle.IsValid, "Cannot evaluate movement of an invalid entity.");

            // The allowed flag is computed before the pointer state machine runs, because that
            // machine switches to MovementNotAllowed when the flag is false.
            var isMovementAllowed = EvalMovementAllowed(worldState, commandOwnerEntHandle, inputState.GetMovementContext());
            UpdatePointerDownMovementState(inputState, worldState, commandOwnerEntHandle, isMovementAllowed, out var setNewGoalPos);
            var entityMoved = false;

            if (isMovementAllowed)
            {
                var startPos = worldState.GetWorldBoardDB().GetEntityPosition(commandOwnerEntHandle);
                var posAfterChange = startPos;
                var combatZoneEntityHandle = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(commandOwnerEntHandle);
                // Speed depends only on zone membership: any valid combat zone handle selects the
                // combat speed, including during the INITIAL phase.
                var moveSpeed = combatZoneEntityHandle.IsValid 
                    ? globalGameData.GetPlayerCombatSpeed()
                    : globalGameData.GetPlayerNonCombatSpeed();
                var moveAccelerationModifier = inputState.GetMovementAccelerationModifier();

                // Read after UpdatePointerDownMovementState, so it already reflects this frame's
                // transition, e.g. None to FollowPointer on the first frame of a click.
                var pointerState = worldState.GetUnitCombatDB().GetPointerDownMovementState(commandOwnerEntHandle);
                // setNewGoalPos is true on the frame a click enters MovingToEntity and on every
                // held frame of FollowPointer, so an entity click sets the goal once while a held
                // pointer keeps re-aiming it each frame.
                if (setNewGoalPos)
                {
                    // create new goal position from input state
                    if (pointerState == PointerDownMovementState.MovingToEntity)
                    {
                        worldState.GetWorldBoardDB().SetEntityGoalPosition(commandOwnerEntHandle, true,
                            inputState.GetPointerEntityPos());
                    }
                    else
                    {
                        // FollowPointer only writes a goal when the pointer has a world position;
                        // otherwise whatever goal was stored before stays in place.
                        if (pointerState == PointerDownMovementState.FollowPointer && inputState.DoesPointerHaveWorldPos())
                        {
                            worldState.GetWorldBoardDB().SetEntityGoalPosition(commandOwnerEntHandle, true,
                                inputState.GetPointerPos());
                        }
                    }
                }
                
                // default to joystick movement
                var dir = FixVec2.Zero;
                var goalReached = false;
                var limitMovementToCone = false;
                var bCanMoveBackwards = true;

                // Joystick input wins over a stored goal. A pointer-derived move direction is
                // honoured here only while the pointer state is FollowPointer; otherwise it falls
                // through to the goal branch.
                if (inputState.GetMoveDir() != FixVec2.Zero
                    && (!inputState.IsPointerMoveDir() || pointerState == PointerDownMovementState.FollowPointer))
                {
                    dir = inputState.GetMoveDir();
                    // Example: dir (1,0), moveSpeed 5, commandFrameFixedUpdateRate 0.05 and
                    // modifier 1 give delta (0.25,0). Unlike the goal branch, this step is scaled
                    // by the acceleration modifier.
                    var delta = dir * moveSpeed * commandFrameFixedUpdateRate * moveAccelerationModifier;
                    posAfterChange = startPos + delta;

                    // Pure joystick input discards any click-to-move goal, so nothing is left to
                    // walk toward once the stick is released.
                    if (!inputState.IsPointerMoveDir())
                    {
                        worldState.GetWorldBoardDB()
                            .SetEntityGoalPosition(commandOwnerEntHandle, false, default);
                    }

                    // Joystick steps must not be reversed by the nav-mesh snap in
                    // MoveEntityPosition; IsBackwardMovement decides what counts as reversed.
                    bCanMoveBackwards = false;
                }
                // is there a destination to move toward
                else if (worldState.GetWorldBoardDB().GetEntityGoalPosition(commandOwnerEntHandle, out var dest))
                {
                    // A reachable interactable or loot under the goal cancels the goal; dir stays
                    // zero, so the unit does not move this frame.
                    if (LimitGoalPositionForInteractions(inputState, commandOwnerEntHandle, dest, worldState, assetLibrary))
                    {
                        worldState.GetWorldBoardDB()
                            .SetEntityGoalPosition(commandOwnerEntHandle, false, default);
                    }
                    else
                    {
                        var distToDest = dest - startPos;
                        dir = distToDest.Normalize();
                        var distToWalk = moveSpeed * commandFrameFixedUpdateRate;
                        
                        var distToDestMag = distToDest.GetMagnitude();

                        // Arrival test: if the remaining distance fits in one step the unit lands
                        // exactly on dest, the goal is cleared and goalReached is set. Example:
                        // dest 0.2 away with a step of 5 × 0.05 = 0.25 gives posAfterChange =
                        // dest. At 0.3 away the else branch advances a full 0.25 instead.
                        if (distToDestMag <= distToWalk)
                        {
                            posAfterChange = dest;
                            worldState.GetWorldBoardDB().SetEntityGoalPosition(commandOwnerEntHandle, false, default);
                            goalReached = true;
                        }
                        else
                        {
                            posAfterChange = startPos + dir * moveSpeed * commandFrameFixedUpdateRate;
                            // Marks a partial goal step; if the board move below ends up not
                            // moving the unit, the goal is cleared so the unit stops retrying a
                            // blocked path.
                            limitMovementToCone = true;
                            bCanMoveBackwards = false;
                        }
                    }
                }

                // The combat clamp is anchored at the stored last in-combat position rather than
                // at startPos, so the allowed circle is centred on that stored point instead of on
                // wherever the unit currently stands.
                var preCombatPosition = worldState.GetUnitCombatDBRo().GetLastWorldPositionInCombat(commandOwnerEntHandle);
                posAfterChange = LimitMovementInCombatZone(worldState, assetLibrary, globalGameData, commandOwnerEntHandle, preCombatPosition, posAfterChange);

                // A zero dir covers no input, no goal, and a goal cancelled for an interactable;
                // in all of these entityMoved stays false.
                if (dir != FixVec2.Zero)
                {
                    // finalPosition is where the board and nav-mesh step actually left the unit,
                    // which may be startPos when the move was refused or reversed.
                    MoveEntityPosition(commandOwnerEntHandle, posAfterChange, commandFrameFixedUpdateRate, bCanMoveBackwards, navigationRo, worldState.GetWorldBoardDB(), out var finalPosition);

                    if (!goalReached)
                    {
                        // Every step that does not finish on the goal cancels the player's active
                        // vote with reason PlayerMoved; the arrival step does not.
                        PlayerVotingHelper.CancelPlayerVotingViaPlayerAction(commandOwnerEntHandle, worldState, worldStateChanges, PlayerVotingHelper.EndVoteReason.PlayerMoved);
                    }

                    // Compared against the real post-move position, so a step blocked by
                    // collisions or the nav mesh counts as not moving.
                    entityMoved = startPos != finalPosition;
                    
                    if (!entityMoved && limitMovementToCone)
                    {
                        // if we were unable to complete our out of cone movement constraint
                        // just clear the goal instead.
                        worldState.GetWorldBoardDB().SetEntityGoalPosition(commandOwnerEntHandle, false, default);
                    }

                    // Facing is taken from the intended direction, not from the actual
                    // displacement. Example: dir (1,0) gives Atan2(0,1) + 90 = 90.
                    var angle = (FixMath.Atan2(-dir.Y, dir.X) + 90);
                    worldState.GetWorldBoardDB().SetEntityRotation(commandOwnerEntHandle, angle);
                }
                
            }

            // Cleared at the end of each evaluation, so a channeling lock set between frames
            // blocks movement in the next evaluation only, unless it is set again.
            worldState.GetPlayerVotingDB().SetIsInputLockedForChanneling(commandOwnerEntHandle, false);
            worldState.GetWorldBoardDB().SetEntityIsMoving(commandOwnerEntHandle, entityMoved);
        }
        
        /// <summary>
        /// A per-unit state machine stored in UnitCombatDB and driven by the pointer button.
        /// Releasing the pointer returns it to None. While held, None picks ClickingUI,
        /// MovementNotAllowed, MovingToEntity or FollowPointer once, in that priority;
        /// FollowPointer keeps requesting a goal each frame; MovingToEntity requests nothing more.
        /// ClickingUI and MovementNotAllowed have no case, so they persist until release, and a
        /// click that starts over UI never turns into movement even if dragged off it.
        /// </summary>
        private static void UpdatePointerDownMovementState(
            InputState inputState, 
            WorldState worldState, 
            EntityHandle commandOwnerEntHandle, 
            bool isMovementAllowed, 
            out bool setNewGoalPos)
        {
            setNewGoalPos = false;
            
            var pointerDownMovementState = worldState.GetUnitCombatDB().GetPointerDownMovementState(commandOwnerEntHandle);
            if (inputState.GetPointerDown())
            {
                switch (pointerDownMovementState)
                {
                    case PointerDownMovementState.None:
                        if (inputState.IsPointerOverUI())
                        {
                            pointerDownMovementState = PointerDownMovementState.ClickingUI;
                        }
                        else if (!isMovementAllowed)
                        {
                            pointerDownMovementState = PointerDownMovementState.MovementNotAllowed;
                        }
                        else if (inputState.GetPointerOverEntity().IsValid)
                        {
                            pointerDownMovementState = PointerDownMovementState.MovingToEntity;
                            setNewGoalPos = true;
                        }
                        else
                        {
                            pointerDownMovementState = PointerDownMovementState.FollowPointer;
                            setNewGoalPos = true;
                        }

                        break;
                    case PointerDownMovementState.FollowPointer:
                        // Losing permission mid-drag switches to MovementNotAllowed, yet
                        // setNewGoalPos is still set for this frame; EvalMovement reads it only
                        // inside its isMovementAllowed branch, so it has no effect then.
                        if (!isMovementAllowed)
                        {
                            pointerDownMovementState = PointerDownMovementState.MovementNotAllowed;
                        }

                        setNewGoalPos = true;

                        break;
                    case PointerDownMovementState.MovingToEntity:
                        // receive new goal position when pointer is over entity, then release ownership of the goal position - allow it to be used
                        if (!isMovementAllowed)
                        {
                            pointerDownMovementState = PointerDownMovementState.MovementNotAllowed;
                        }

                        break;
                }
            }
            else
            {
                // Any frame without the pointer down resets the state, so the next press is
                // classified from scratch.
                pointerDownMovementState = PointerDownMovementState.None;
            }

            // Written back every call, including unchanged states, so the stored state always
            // matches this frame's evaluation.
            worldState.GetUnitCombatDB().SetPointerDownMovementState(commandOwnerEntHandle, pointerDownMovementState);
        }


        /// <summary>
        /// Returns the first zone, in GetCombatZones order, whose selected radius strictly contains
        /// the point, or InvalidEntity when none does. Any radiusToEvaluate other than
        /// TriggerRadius or FenceRadius leaves the radius at zero, and since a distance is never
        /// below zero, no zone can match.
        /// </summary>
        public static EntityHandle GetCombatZoneContainingPoint(
            FixVec2 point, CombatZoneDB.IReadonly combatZoneDbRo, WorldBoardDB.IReadonly worldBoardDbRo,
            CombatZone.CombatZoneRadius radiusToEvaluate)
        {
            foreach (var combatZoneHandle in combatZoneDbRo.GetCombatZones())
            {
                var position = worldBoardDbRo.GetEntityPosition(combatZoneHandle);
                var radius = Fix.Zero;
                
                if (radiusToEvaluate == CombatZone.CombatZoneRadius.TriggerRadius)
                {
                    radius = combatZoneDbRo.GetTriggerRadius(combatZoneHandle);
                }
                else if (radiusToEvaluate == CombatZone.CombatZoneRadius.FenceRadius)
                {
                    radius = combatZoneDbRo.GetFenceRadius(combatZoneHandle);
                }
                
                // Strict comparison: example zone at (0,0) with fence radius 10 and point (6,8)
                // gives distance exactly 10, which is not below 10, so the point counts as
                // outside.
                if ((position - point).GetMagnitude() < radius)
                {
                    return combatZoneHandle;
                }
            }

            return EntityHandle.InvalidEntity;
        }

        /// <summary>
        /// Starts a battle for every player in the run in the given zone. Sequence: optionally swap
        /// the victory rewards for the villain encounter, find the interactable linked to the zone,
        /// notify InteractableHelper, emit CombatStarted, drive each player's interaction state
        /// transition, end channeling, attach players to the zone, end enemy pre-spawning, face
        /// enemies at players, snapshot player HP, then enter each player into combat.
        /// </summary>
        public static void BeginBattleInCombatZone(
            EntityHandle combatZoneHandle,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var unitCombatDb = worldState.GetUnitCombatDB();
            var worldBoardDb = worldState.GetWorldBoardDB();
            var interactableDbRo = worldState.GetInteractableDBRo();
            var combatZoneDb = worldState.GetCombatZoneDB();
            
            var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            var runConfigurationData =
                WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDbRo, assetLibrary.GetOrLoadGlobalGameData());
            var villainGuid = worldGenerationDbRo.GetVillainGuid();
            if (!string.IsNullOrEmpty(villainGuid) && assetLibrary.TryGetData(villainGuid, out VillainData villainData))
            {
                var villainEncounterGuid = villainData.CombatEncounter.Guid;
                
                // Only when the zone's encounter is the villain's encounter and the true boss
                // portal should show are the victory interactables replaced by the run
                // configuration's true-villain vote interactable; otherwise the configured rewards
                // stay.
                if (combatZoneDb.GetEncounterGuid(combatZoneHandle) == villainEncounterGuid && WorldGenerationHelper.ShouldShowTrueBossPortal(worldEngine, worldState, assetLibrary))
                {
                    combatZoneDb.ClearInteractablesToSpawnOnVictory(combatZoneHandle);
                    combatZoneDb.AddInteractableToSpawnOnVcitory(combatZoneHandle, runConfigurationData.TrueVillainVoteInteractable.Guid);
                }
            }

            var interactableHandle = EntityHandle.InvalidEntity;
            // Linear search; the first interactable linked to the zone is used. If none is linked,
            // interactableHandle stays invalid, the assertion below logs it, and the battle still
            // starts with the invalid handle.
            foreach (var checkInteractableEntHandle in interactableDbRo.GetInteractables())
            {
                if (interactableDbRo.GetEntityLinkedTo(checkInteractableEntHandle) == combatZoneHandle)
                {
                    interactableHandle = checkInteractableEntHandle;
                    break;
                }
            }

            InteractableHelper.BeginBattleInCombatZone(worldEngine, worldState, assetLibrary, worldStateChanges);
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, $"Could not find interactable that triggered combat zone when combat started, for combat zone: {combatZoneHandle}");
            
            // The CombatStarted change carries both the zone and the triggering interactable, and
            // is emitted before any per-player transition or combat-entry changes.
            worldStateChanges.Add(new WorldStateChangeCombatStarted(combatZoneHandle, interactableHandle));

            using var useStaticList = GenericPools.GetList<EntityHandle>(out var playerUnitEntHandles);
            PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDb, playerUnitEntHandles);
            // Each player whose interactable has a VoteChoiceCombatAccepted transition gets a
            // command resolved immediately through the world engine, so its changes land in
            // worldStateChanges before players are attached to the zone.
            foreach (var playerUnitEntHandle in playerUnitEntHandles)
            {
                if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, playerUnitEntHandle, 
                    InteractionStateTransitionTrigger.VoteChoiceCombatAccepted, interactableDbRo, assetLibrary, 
                    out _, out _, out var interactionStateTransition))
                {
                    Log.Info(LogGroups.Engine, $"BeginBattleInCombatZone - Interactable {interactableHandle} REQUESTING state change [{interactionStateTransition}] via WCmd", LogOptions.Summary);
                    var criCmd = new WorldCommandEntityInteractionStateChange(playerUnitEntHandle, interactableHandle, interactionStateTransition.GetTransitionHandle(), interactionStateTransition.MustBeScheduled());
                    worldEngine.ResolveWorldCommand(criCmd, worldState, worldStateChanges);
                }
            }

            // Channeling ends for all players in the run, not only those about to be attached to
            // this zone.
            PlayerVotingHelper.EndChannelingForAllPlayersInRun(worldState, worldStateChanges);

            foreach (var playerUnitEntHandle in playerUnitEntHandles)
            {
                // Associate entities in the combat zone
                unitCombatDb.SetCombatZoneEntityHandle(playerUnitEntHandle, combatZoneHandle);
                // The InCombat collision flag is set to combatZoneHandle.IsValid, so an invalid
                // handle leaves players flagged as not in combat.
                worldBoardDb.SetEntityCollisionFilterFlag(playerUnitEntHandle, CollisionFilterFlags.InCombat, combatZoneHandle.IsValid);
                // Resetting the ended-turn flag means CanEndPlayerTurnPhase counts every attached
                // player as still having a turn to finish.
                unitCombatDb.SetHasEndedTurnState(playerUnitEntHandle, false);
            }

            // Pre-spawning is ended before the facing loop reads the zone's enemy units.
            SpawnUnitHelper.EndPreSpawningInCombatZone(combatZoneHandle, worldState, worldStateChanges);

            // Face the enemies toward a random live player
            foreach (var enemyUnitEntHandle in unitCombatDb.GetUnitsInCombatZone(combatZoneHandle, Team.Enemy, false, true))
            {
                WorldBoardHelper.FaceEnemyUnitAtRandomPlayer(enemyUnitEntHandle, combatZoneHandle, worldEngine, worldState, worldStateChanges);
            }

            // One call records HP for the whole player list after players are attached and before
            // any of them enters combat.
            unitCombatDb.SetPlayerHpAtCombatStart(playerUnitEntHandles);

            foreach (var playerUnitEntHandle in playerUnitEntHandles)
            {
                // Combat entry runs last, after the zone, collision flag, turn state and HP
                // snapshot are all in place for every player.
                WorldEngine.UnitEnterCombat(playerUnitEntHandle, combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges, false);
            }
        }

        /// <summary>
        /// Copies the unit list into a pooled list before iterating, since ResolveCombatForEntity
        /// changes unit state, including clearing friendly zone handles. GetHasEntity skips units
        /// removed meanwhile. Every unit still tied to the zone is released, then the zone is
        /// marked finished.
        /// </summary>
        private static void ResolveCombatForEntities(EntityHandle combatZoneEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var combatZoneDb = worldState.GetCombatZoneDB();
            var unitCombatDb = worldState.GetUnitCombatDB();

            using var _ = GenericPools.GetList(out List<EntityHandle> units, unitCombatDb.GetUnits());
            foreach (var ent in units)
            {
                if (unitCombatDb.GetHasEntity(ent) && unitCombatDb.GetCombatZoneEntityHandle(ent) == combatZoneEntityHandle)
                {
                    ResolveCombatForEntity(ent, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
            
            CombatZoneDBHelper.SetCombatFinished(combatZoneEntityHandle, combatZoneDb);
        }

        /// <summary>
        /// Releases one unit from combat: resets ability cooldowns, detaches friendly units from
        /// the zone while enemies keep their handle, drops the InCombat collision flag, emits
        /// UnitExitCombat with the old zone handle, applies end-of-combat healing, and removes
        /// status effects that are flagged for end of combat or are channeled.
        /// </summary>
        private static void ResolveCombatForEntity(EntityHandle entHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var abilityDb = worldState.GetAbilityDB();
            var unitCombatDb = worldState.GetUnitCombatDB();
            var statusEffectDb = worldState.GetStatusEffectDB();
            var worldBoardDb = worldState.GetWorldBoardDB();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            
            if (abilityDb.GetHasEntity(entHandle))
            {
                abilityDb.ResetAbilityCooldowns(entHandle); // make sure everyone is usable after combat is finished
            }

            // The zone handle is read before it is cleared so the exit change can still name the
            // zone the unit left.
            var combatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(entHandle);
            if (unitCombatDb.GetTeam(entHandle) == Team.Friendly)
            {
                unitCombatDb.SetCombatZoneEntityHandle(entHandle, EntityHandle.InvalidEntity);
            }
            worldBoardDb.SetEntityCollisionFilterFlag(entHandle, CollisionFilterFlags.InCombat, false);
            worldStateChanges.Add(new WorldStateChangeUnitExitCombat(entHandle, combatZoneEntityHandle));
            
            // Handle healing
            var healthOnCombatEnd = unitCombatDb.GetFunctionalStat(entHandle, "otI6g84A");
            var hpEnergyShield = UnitCombatDBHelper.GetHpEnergyShieldStats(entHandle, unitCombatDb);
            var currHp = hpEnergyShield.hp;
            var maxHp = hpEnergyShield.maxHp;
            var newHp = currHp;
            
            // Example: heal stat 10, hp 45, maxHp 50: healAmount = Min(10, 5) = 5 goes to the
            // player record, newHp = Min(55, 50) = 50 is written to one stat, a second stat is
            // zeroed, and the heal change carries the raw 10 together with the new HP triple. A
            // heal stat of 0 or less skips all of this.
            if (healthOnCombatEnd > 0)
            {
                var playerRecordParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, setShouldUpdateRecord: true);
                var healAmount = Math.Min(healthOnCombatEnd, maxHp - currHp); // not overheal
                PlayerRecordHelper.UpdatePlayerRecordsForHealing(entHandle, entHandle, playerRecordParams, healAmount, false, worldStateChanges);
                
                newHp = Math.Min(newHp + healthOnCombatEnd, maxHp);
                unitCombatDb.SetStat(entHandle, "nJj1wHLS", newHp);
                unitCombatDb.SetStat(entHandle, "A3xbQ1as", 0);
                worldStateChanges.Add(new WorldStateChangeHealUnit(EntityType.Unit, EntityHandle.InvalidEntity, entHandle, Team.Friendly, false, healthOnCombatEnd
                    , new HpEnergyShield { hp = newHp, energyShield = 0, maxHp = maxHp }, null, null, null, null, null, GameplayChangeContext.Default, worldEngine.CreateWscId(typeof(WorldStateChangeHealUnit))));
            }

            // Remove status effects that are set to be removed after combat
            using var __statusEffects = GenericPools.GetList(out List<StatusEffectState.IReadOnly> statusEffects, statusEffectDb.GetStatusEffects(entHandle));
            // Iterates a pooled copy because RemoveStatusEffect alters the unit's status effect
            // collection. Effects whose data can't be loaded stay on the unit. The whole stack
            // count of each matching instance is removed at once.
            foreach (var statusEffectEntry in statusEffects)
            {
                if (assetLibrary.TryGetData<StatusEffectData>(statusEffectEntry.StatusDataId, out var sfAssetDataToBeRemoved) && sfAssetDataToBeRemoved != null)
                {
                    if (sfAssetDataToBeRemoved.RemoveAtEndOfCombat || sfAssetDataToBeRemoved.IsChanneled)
                    {
                        StatusEffectHelper.RemoveStatusEffect(
                            entHandle, 
                            statusEffectEntry.InstanceHandle,
                            statusEffectEntry.Stacks, 
                            sfAssetDataToBeRemoved, 
                            worldEngine, 
                            worldState, 
                            assetLibrary, 
                            worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the chunk containing the zone position and, only when no active combat zone
        /// remains in that chunk, unlocks chunk choice interactables and spawns the post-boss chunk
        /// if required. HandleCombatVictory calls it after ResolveCombatForEntities has marked the
        /// zone finished.
        /// </summary>
        static void EvalUnblockChunkProgression(FixVec2 zonePosition, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            var scriptableObjectDb = worldState.GetScriptableObjectDBRo();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            var combatZoneDb = worldState.GetCombatZoneDB();

            var chunkEntityHandle = ChunkHelper.ChunkContainingPosition(zonePosition, worldGenerationDbRo, worldBoardDbRo, scriptableObjectDb, assetLibrary);
            var activeZonesWithinChunk = 
                ChunkHelper.NumActiveCombatZonesWithinChunk(chunkEntityHandle, worldGenerationDbRo, worldBoardDbRo, 
                    scriptableObjectDb, combatZoneDb, assetLibrary);
            if (activeZonesWithinChunk == 0)
            {
                WorldGenerationHelper.UnlockChunkChoiceInteractablesIfNecessary(worldEngine, worldState, assetLibrary, worldStateChanges);
                WorldGenerationHelper.SpawnPostBossChunkIfNecessary(worldGenerationDbRo, chunkEntityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Resets the zone's turn phase when a player enters a zone that no other living friendly
        /// unit occupies. The loop returns at the first other non-dead friendly unit in the same
        /// zone; only if none exists does the reset run.
        /// </summary>
        public static void EvalResetCombatZoneOnEntry(EntityHandle enteringEntityHandle, WorldState worldState)
        {
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var combatZone = unitCombatDbRo.GetCombatZoneEntityHandle(enteringEntityHandle);

            // don't turn back the clock if some other player is present in the combat
            foreach (var friendlyUnitEntHandle in unitCombatDbRo.GetUnitsOnTeam(Team.Friendly))
            {
                if (friendlyUnitEntHandle == enteringEntityHandle
                    || unitCombatDbRo.GetIsDead(friendlyUnitEntHandle)
                    || unitCombatDbRo.GetCombatZoneEntityHandle(friendlyUnitEntHandle) != combatZone)
                {
                    continue;
                }
                return;
            }
            
            // reset the clock
            var combatState = worldState.GetCombatZoneDB().GetCombatState(combatZone);
            // The null-conditional skips the reset when the zone has no combat state, for example
            // when the entering unit's zone handle is invalid.
            combatState?.turnPhaseStateMachine.ResetTurnPhase();
        }

        /// <summary>
        /// Runs for one unit when its action starts: pending statuses first, then every OnTurnStart
        /// proc with the unit as both source and target, resolving the action stack.
        /// </summary>
        public static void EvalStartPlayerAction(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Apply any pending statuses - these should block the start-of-turn effects (such as gunk poison) from 
            // passing damage during the turn even if that status is inherited by other targets before the turn begins.
            StatusEffectHelper.ApplyAllPendingStatuses(entityHandle, worldEngine, worldState, assetLibrary,
                worldStateChanges);
                
            CombatEngineHelper.ProcAllStatusEffects(entityHandle, entityHandle, ProcType.OnTurnStart, 0,
                matchingTags: null, resolveStack: true,
                worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                worldStateChanges: worldStateChanges);
        }
        
        /// <summary>
        /// Closes one unit's action. Order: spawn queued health orbs, proc OnTurnEnd, empty mana if
        /// the unit has ended its turn, try to end the player turn phase, count the action, then
        /// check for resolution with wave spawning allowed. If the battle resolves, the method
        /// returns before refreshing direct targeting for the zone.
        /// </summary>
        public static void EvalEndPlayerAction(EntityHandle entityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            
            // Do this before the turn transitions so static targeting retains the victim
            HealthOrbHelper.TriggerSpawnAnyQueuedHealthOrbs(worldState, assetLibrary, worldEngine, worldStateChanges);
            
            CombatEngineHelper.ProcAllStatusEffects(entityHandle, entityHandle, ProcType.OnTurnEnd, 0,
                matchingTags: null, resolveStack: true,
                worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                worldStateChanges: worldStateChanges);
            
            // Mana is emptied only once the unit has flagged end of turn; an action that does not
            // end the turn keeps the remaining mana.
            if (unitCombatDbRo.GetHasEndedTurnState(entityHandle))
            {
                SetManaToEmpty(entityHandle, GameplayChangeContext.EndOfCombatTurn, worldState.GetUnitResourceDB(), worldStateChanges);
            }

            var combatZoneEntityHandle = worldState.GetUnitCombatDBRo().GetCombatZoneEntityHandle(entityHandle);

            EvalEndPlayerTurn(combatZoneEntityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

            // The action counter is global to UnitCombatDB, not per unit, and is incremented
            // before the resolution check.
            worldState.GetUnitCombatDB().IncrementActionCount();

            // checkWaves true lets an unresolved battle spawn its next enemy wave at this point.
            if (CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, checkWaves: true))
            {
                return;
            }
            
            CombatEngineHelper.UpdateDirectTargetingForAllUnits(combatZoneEntityHandle, 
                worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// After a player leaves a zone, resolution is checked first; only if the battle continues
        /// does the turn phase get a chance to end with the remaining players.
        /// </summary>
        public static void EvalCombatZoneAfterPlayerRemoved(EntityHandle combatZoneHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (CheckForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, checkWaves: true))
            {
                return;
            }

            EvalEndPlayerTurn(combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// True only during PlayerTurn when at least one friendly unit in the zone is alive and
        /// every such unit has ended its turn. Dead and permanently dead units are left out of both
        /// counts. Example: 3 alive and 2 ended gives false; 2 alive and 2 ended gives true; 0
        /// alive gives false, so an empty zone never ends the phase here.
        /// </summary>
        public static bool CanEndPlayerTurnPhase(EntityHandle combatZoneHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var combatState = worldState.GetCombatZoneDB().GetCombatState(combatZoneHandle);
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();

            if (combatState != null 
                && combatState.turnPhaseStateMachine.GetCurrentTurnPhase() == TurnPhase.PlayerTurn)
            {
                var alivePlayersInCombat = 0;
                var alivePlayersInCombatWhoEndedTheirTurn = 0;
                foreach (var unitEntHandle in unitCombatDbRo.GetUnits())
                {
                    if (unitCombatDbRo.GetTeam(unitEntHandle) == Team.Friendly
                        && unitCombatDbRo.GetCombatZoneEntityHandle(unitEntHandle) == combatZoneHandle
                        && !unitCombatDbRo.GetIsDead(unitEntHandle)
                        && !unitCombatDbRo.IsPermanentlyDead(unitEntHandle))
                    {
                        alivePlayersInCombat++;
                        
                        if (unitCombatDbRo.GetHasEndedTurnState(unitEntHandle))
                        {
                            alivePlayersInCombatWhoEndedTheirTurn++;
                        }
                    }
                }

                var reasonTxt = $"When checking if turn phase can be ended there are {alivePlayersInCombat} and {alivePlayersInCombatWhoEndedTheirTurn} ready to end their turn.";
                Log.Info(LogGroups.Gameplay, reasonTxt);
                
                if (alivePlayersInCombat > 0 && alivePlayersInCombat == alivePlayersInCombatWhoEndedTheirTurn)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing without a combat state. When all living players have ended their turn it
        /// clears every mana cost adjustment, advances the turn-phase loop, then drops turn-scoped
        /// quest progress and superlative counters for all players.
        /// </summary>
        public static void EvalEndPlayerTurn(EntityHandle combatZoneHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var combatZoneDb = worldState.GetCombatZoneDB();
            var combatState = combatZoneDb.GetCombatState(combatZoneHandle);
            if (combatState == null)
            {
                return;
            }

            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var worldBoardDb = worldState.GetWorldBoardDBRo();
            var turnPhaseStateMachine = combatState.turnPhaseStateMachine;

            if (CanEndPlayerTurnPhase(combatZoneHandle, worldEngine, worldState, assetLibrary, worldStateChanges))
            {
                // Mana cost adjustments are cleared for all units before the phase loop advances,
                // so anything the loop triggers sees unadjusted costs.
                worldState.GetAbilityDB().ClearAllManaCostAdjustments();
                CombatEngineHelper.AdvanceTurnPhaseLoop(worldEngine, worldState, assetLibrary, worldStateChanges, turnPhaseStateMachine, combatZoneHandle);
                QuestHelper.ClearIncompleteQuestProgressWithLifetimeAllPlayers(
                    QuestSubObjectiveProgressLifetime.Turn, 
                    worldEngine, worldState, assetLibrary, worldStateChanges);
                SuperlativeHelper.ClearSuperlativeCountersWithTimeWindowAllPlayers(SuperlativeTimeWindowType.Turn,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Handles each unit that is dead but not yet processed, once, using the
        /// HasTriggeredDeathEffects flag. Per unit it records a defeated boss, gathers action tags,
        /// fires kill and death procs, cleans up the corpse, costs a life point for friendly
        /// deaths, queues health orbs and grants XP to the opposing team. With
        /// isTriggeredFromCombatCleanup true, the OnKill, OnDeath, ally, enemy and any-unit procs,
        /// the kill record and AI intent updates are skipped, while owner-died procs, cleanup, life
        /// points, orbs and XP still run.
        /// </summary>
        public static void CheckForDeadUnits(bool isTriggeredFromCombatCleanup, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var unitCombatDb = worldState.GetUnitCombatDB();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var worldBoardDb = worldState.GetWorldBoardDB();
            var runTrackingDb = worldState.GetRunTrackingDB();
            var activeCombatZoneHandle = combatZoneDbRo.GetFirstActiveCombatZone();
            var navRo = worldEngine.GetNavigationRo();
            var abilityDbRo = worldState.GetAbilityDBRo();
            var aiActionIntentDbRo = worldState.GetAIActionIntentDBRo();
            
            // A pooled snapshot of friendly and enemy units is iterated because the procs inside
            // can add or remove units; the same snapshot is handed to CleanupDyingUnit as the set
            // whose channels are scanned.
            using var __teamUnits = GenericPools.GetList(out List<EntityHandle> teamUnits, unitCombatDb.GetUnitsOnTeam(Team.Friendly | Team.Enemy));

            var isInActiveCombat = CombatZoneDBHelper.IsCombatActive(activeCombatZoneHandle, combatZoneDbRo);
            
            // The ability currently executing, if any, is read once before the loop, so its tags
            // and caster apply to every death handled in this pass.
            abilityDbRo.GetCurrentAbilityAndExecutor(out var currAbilityGuid, out var currAbilityCasterEnt,
                out var currAbilityCasterPos, out var currAbilityTargetPos);
            AbilityData currAbility = null;
            if (!string.IsNullOrEmpty(currAbilityGuid) && currAbilityCasterEnt.IsValid &&
                assetLibrary.TryGetData<AbilityData>(currAbilityGuid, out var currAbilityAsset))
            {
                currAbility = currAbilityAsset;
            }
            
            // Ok to have multiple kills in a single turn. On completion, states are reset before incrementing kills in deferred processing
            foreach (var deadEntHandle in teamUnits)
            {
                if (!unitCombatDb.GetHasEntity(deadEntHandle))
                {
                    continue;
                }
                if (!unitCombatDb.GetIsDead(deadEntHandle))
                {
                    continue;
                }

                // The flag is set before any proc runs, so if a proc leads to this method running
                // again, the unit is skipped rather than handled twice.
                if (!unitCombatDb.GetHasTriggeredDeathEffects(deadEntHandle))
                {
                    var localDeadUnitOfInterest = deadEntHandle;
                    // Records the boss guid only for a boss unit in a zone whose stage record
                    // updates include DefeatedBoss; see IsRunBoss.
                    if (IsRunBoss(localDeadUnitOfInterest, activeCombatZoneHandle, combatZoneDbRo, unitCombatDb)
                        && scriptableObjectDbRo.TryGetGuid(localDeadUnitOfInterest, out string bossIdText))
                    {
                        runTrackingDb.SetDefeatedBossGuid(bossIdText);
                    }
                    
                    unitCombatDb.SetHasTriggeredDeathEffects(localDeadUnitOfInterest, true);

                    // Tags come from the action recorded as the cause of death plus the executing
                    // ability's tags; the same tag can be added by both and duplicates are kept.
                    using var __actionTags = GenericPools.GetList(out List<ActionTagData> actionTags);

                    if (unitCombatDb.TryGetActionThatCausedDeath(localDeadUnitOfInterest, assetLibrary,
                            out var actionData, out var abilityData, out var statusEffectData))
                    {
                        foreach (var tag in actionData.GetActionTags())
                        {
                            actionTags.Add(tag);
                        }
                    }

                    if (currAbility != null)
                    {
                        foreach (var tag in currAbility.GetActionTags())
                        {
                            actionTags.Add(tag);
                        }
                    }

                    // The executing ability's caster is credited as killer when there is one;
                    // otherwise the unit's most recent attacker. Either may be invalid, in which
                    // case OnKill and the health orb grant are skipped.
                    var ownerEnt = currAbilityCasterEnt.IsValid
                        ? currAbilityCasterEnt
                        : unitCombatDb.GetMostRecentAttackerHandle(localDeadUnitOfInterest);

                    // OnKill is procced on the killer with the dead unit as target, using the
                    // gathered tags and without resolving the stack.
                    if (!isTriggeredFromCombatCleanup && ownerEnt.IsValid)
                    {
                        // Proc killed vs. target
                        CombatEngineHelper.ProcAllStatusEffects(ownerEnt, localDeadUnitOfInterest, ProcType.OnKill,
                            0, matchingTags: actionTags, resolveStack: false,
                            worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                            worldStateChanges: worldStateChanges);
                    }

                    // The immediate kill record is written between the killer's OnKill proc and
                    // the dead unit's own OnDeath proc.
                    if (!isTriggeredFromCombatCleanup)
                    {
                        // Kill counter
                        var playerRecordParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, setShouldUpdateRecord: true);
                        PlayerRecordHelper.AddToPlayerRecordForUnitDeathImmediate(localDeadUnitOfInterest, playerRecordParams, worldStateChanges);
                    }

                    if (!isTriggeredFromCombatCleanup)
                    {
                        // Proc killed 
                        CombatEngineHelper.ProcAllStatusEffects(localDeadUnitOfInterest, ownerEnt, ProcType.OnDeath, 0, 
                            matchingTags: actionTags, resolveStack: false,
                            worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                            worldStateChanges: worldStateChanges);
                    }

                    var deceasedTeam = unitCombatDb.GetTeam(localDeadUnitOfInterest);
                    if (!isTriggeredFromCombatCleanup)
                    {
                        // Proc ally defeated
                        foreach (var unitHandle in unitCombatDb.GetUnitsOnTeam(deceasedTeam))
                        {
                            if (unitCombatDb.IsPreSpawned(unitHandle)
                                || unitCombatDb.GetIsDead(unitHandle))
                            {
                                // Do not proc on dead or prespawned units because they are in the middle of incomplete AISimTurnRun and will be hit while sourceless
                                continue;
                            }

                            CombatEngineHelper.ProcAllStatusEffects(unitHandle, localDeadUnitOfInterest, ProcType.OnAllyDied,
                                0, matchingTags: actionTags, resolveStack: false,
                                worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                                worldStateChanges: worldStateChanges);
                        }

                        // Update AI intents of the remaining enemies
                        if (deceasedTeam == Team.Enemy && currAbilityCasterEnt.IsValid)
                        {
                            // Only enemy deaths during an ability cast retarget surviving enemies
                            // whose intent aims at the attacker of a killed ally; the cast's
                            // target position is passed along.
                            foreach (var unitHandle in unitCombatDb.GetUnitsOnTeam(Team.Enemy))
                            {
                                if (aiActionIntentDbRo.AimsAtAttackerOnAllyKilled(unitHandle))
                                {
                                    AIActionIntentDBHelper.UpdateIntentOnAllyKilled(unitHandle, currAbilityCasterEnt, worldEngine, worldState, navRo,
                                        assetLibrary, worldStateChanges, 
                                        currAbilityCasterEnt.IsValid ? currAbilityTargetPos : default(FixVec2?));
                                }
                            }
                        }
                    }

                    if (!isTriggeredFromCombatCleanup)
                    {
                        // Proc ally KILLED
                        var othersTeam = TeamHelper.GetOppositeTeam(deceasedTeam);
                        // The opposite team of the dead unit gets OnEnemyDied, skipping dead and
                        // pre-spawned units as in the ally loop.
                        foreach (var unitHandle in unitCombatDb.GetUnitsOnTeam(othersTeam))
                        {
                            if (unitCombatDb.IsPreSpawned(unitHandle)
                                || unitCombatDb.GetIsDead(unitHandle))
                            {
                                // Do not proc on dead or prespawned units because they are in the middle of incomplete AISimTurnRun and will be hit while sourceless
                                continue;
                            }

                            CombatEngineHelper.ProcAllStatusEffects(unitHandle, localDeadUnitOfInterest, ProcType.OnEnemyDied,
                                0, matchingTags: actionTags, resolveStack: false,
                                worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                                worldStateChanges: worldStateChanges);
                        }
                    }
                    
                    if (!isTriggeredFromCombatCleanup)
                    {
                        // Proc killed
                        foreach (var unitHandle in unitCombatDb.GetUnits())
                        {
                            // AnyUnitDied is procced on every unit from GetUnits, with no dead or
                            // pre-spawned filter, unlike the loops above.
                            CombatEngineHelper.ProcAllStatusEffects(unitHandle, localDeadUnitOfInterest, ProcType.AnyUnitDied,
                                0, matchingTags: actionTags, resolveStack: false,
                                worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                                worldStateChanges: worldStateChanges);
                        }
                    }

                    // The recorded cause is cleared after the tag-based procs have used it and
                    // before the owner-died procs, which run without tags.
                    unitCombatDb.ClearActionThatCausedDeath(localDeadUnitOfInterest);
                    
                    // Proc host unit died (on all other units that are still alive)
                    foreach (var unitHandle in unitCombatDb.GetUnits())
                    {
                        // This proc runs even during combat cleanup, on every live non-pre-spawned
                        // unit, and resolves the stack.
                        if (unitCombatDb.IsPreSpawned(unitHandle)
                            || unitCombatDb.GetIsDead(unitHandle))
                        {
                            continue;
                        }
                        
                        CombatEngineHelper.ProcAllStatusEffects(unitHandle, localDeadUnitOfInterest, ProcType.OnStatusEffectOwnerDied,
                            0, matchingTags: (IReadOnlyList<ActionTagData>)null,
                            resolveStack: true,
                            worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary,
                            worldStateChanges: worldStateChanges);
                    }
                    
                    // Clean up dying units
                    var deceasedTeamDying = unitCombatDb.GetTeam(localDeadUnitOfInterest);
                    // Team and position are read before CleanupDyingUnit, which removes the unit's
                    // collision and emits the death change.
                    var dyingFixVec2Position = worldBoardDb.GetEntityPosition(localDeadUnitOfInterest);
                    CleanupDyingUnit(localDeadUnitOfInterest, teamUnits, isInActiveCombat, 
                        isTriggeredFromCombatCleanup,
                        worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    if (deceasedTeamDying.HasFlag(Team.Friendly))
                    {
                        // life points are reduced when a friendly player is killed
                        var lifePoints = unitCombatDb.GetLifePoints();
                        // Example: lifePoints 2 spawns an orb and becomes 1; lifePoints 1 spawns
                        // an orb and becomes 0; lifePoints 0 spawns none and stays 0 because of
                        // the Max. Each change is published with
                        // WorldStateChangeLifePointsUpdated.
                        if(lifePoints > 0)
                        {
                            RespawnOrbHelper.SpawnRespawnOrb(dyingFixVec2Position, localDeadUnitOfInterest, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        
                        lifePoints = Math.Max(0, lifePoints - 1);
                        Log.Info(LogGroups.Gameplay, $"Life points reduced to {lifePoints}");
                        unitCombatDb.SetLifePoints(lifePoints);
                        worldStateChanges.Add(new WorldStateChangeLifePointsUpdated(lifePoints));
                    }
                    
                    // Grant Health Orbs
                    if (ownerEnt.IsValid && localDeadUnitOfInterest.IsValid)
                    {
                        // Health orbs are only queued here; EvalEndPlayerAction later spawns
                        // queued orbs.
                        HealthOrbHelper.CheckQueueSpawnHealthOrbOnKill(ownerEnt, localDeadUnitOfInterest, worldEngine, worldState, assetLibrary);
                    }
                    
                    // Grant XP
                    var xpGranted = 1;
                    
                    // XP defaults to 1 when the dead unit's data can't be found; otherwise its
                    // configured amount is used. Every non-dead unit on the opposite team receives
                    // it, e.g. an enemy worth 5 XP with 3 living players grants 5 to each.
                    scriptableObjectDbRo.TryGetGuid(localDeadUnitOfInterest, out var deceasedGuid);
                    if(assetLibrary.TryGetData<UnitData>(deceasedGuid, out var deceasedUnitData))
                    {
                        xpGranted = deceasedUnitData.GetXPGrantedOnDeath();
                    }
                    
                    foreach (var entHandle in unitCombatDb.GetUnitsOnTeam(TeamHelper.GetOppositeTeam(deceasedTeamDying)))
                    {
                        if(unitCombatDb.GetIsDead(entHandle))
                        {
                            continue;
                        }

                        LevelingHelper.GrantXPWithBoostedDeduction(entHandle, xpGranted, LevelingHelper.GrantXpReason.EnemyKilled,
                            GameplayChangeContext.NONE, out _, out _, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Tears down what a dying unit leaves behind, in order: its collision, channeled effects
        /// it sourced on each unit in unitsInCombatZone, its AI intents, totems it created, then a
        /// stat forced to 0 through StatHelper so a change is recorded, and finally the UnitDeath
        /// change. Friendly deaths also update direct targeting in the first active zone.
        /// skipDeathEffects is only passed into the UnitDeath change here.
        /// </summary>
        public static void CleanupDyingUnit(EntityHandle dyingUnitHandle, IEnumerable<EntityHandle> unitsInCombatZone, bool isInActiveCombat,
            bool skipDeathEffects,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var worldBoardDb = worldState.GetWorldBoardDB();
            var aiActionIntentDb = worldState.GetAIActionIntentDB();
            var unitCombatDb = worldState.GetUnitCombatDB();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var totemDb = worldState.GetTotemDB();
            var navRo = worldEngine.GetNavigationRo();
            
            // @hack - Remove unit to prevent more collisions with the corpse - should use a unit layer mask thing instead
            worldBoardDb.RemoveEntityCollision(dyingUnitHandle);
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            
            // remove remaining channels sourced from the dying unit
            foreach (var playerUnit in unitsInCombatZone)
            {
                StatusEffectHelper.RemoveAllChanneledStatusEffectInstancesWithSourceUnit(playerUnit, dyingUnitHandle,
                    assetLibrary, worldEngine, worldState, worldStateChanges);
            }
            
            // Intents are unregistered before totems are removed, so no AI intent of the dead unit
            // is still registered while its totems are torn down.
            AIActionIntentDBHelper.UnregisterAllAIUnitIntents(aiActionIntentDb, dyingUnitHandle, worldStateChanges);

            // remove totems created by unit
            foreach (var totemHandle in totemDb.GetTotemsWithCreator(dyingUnitHandle))
            {
                TotemHelper.RemoveTotem(totemHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // Invulnerability, position, team and last attacker are captured before the stat
            // change and are the values the UnitDeath change carries.
            var dyingUnitInvulnerable = unitCombatDb.GetInvulnerable(dyingUnitHandle);
            var dyingUnitPosition = worldBoardDb.GetEntityPosition(dyingUnitHandle);
            var unitTeam = unitCombatDb.GetTeam(dyingUnitHandle);
            var mostRecentAttacker = unitCombatDb.GetMostRecentAttackerHandle(dyingUnitHandle);
            
            // Force remove the unit's guard
            StatHelper.ModifyStatAbsolute(dyingUnitHandle, "A3xbQ1as", 0, 
                GameplayChangeContext.DamageResolution, worldEngine, worldState, assetLibrary, 
                worldStateChanges);

            // The first active zone is used for the targeting update, not the dying unit's own
            // zone handle.
            var combatZoneEntityHandle = combatZoneDbRo.GetFirstActiveCombatZone();

            var isGroundGunk = BlightHelper.IsGroundGunk(dyingUnitHandle, worldState, assetLibrary);
            worldStateChanges.Add(new WorldStateChangeUnitDeath(dyingUnitHandle, unitTeam, isInActiveCombat, skipDeathEffects, mostRecentAttacker,
                dyingUnitInvulnerable, dyingUnitPosition, isGroundGunk));
            
            if (unitTeam == Team.Friendly)
            {
                CombatEngineHelper.UpdateDirectTargetingAfterUnitDeath(combatZoneEntityHandle, dyingUnitHandle,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// True when the zone lists a DefeatedBoss stage record update and the unit is flagged as a
        /// boss. Every update is scanned even after a match; an empty list gives false.
        /// </summary>
        static bool IsRunBoss(EntityHandle unitHandle, EntityHandle combatZoneHandle, CombatZoneDB.IReadonly combatZoneDBRo, UnitCombatDB.IReadonly unitCombatDBRo)
        {
            var isBossBattle = false;
            var encounterUpdates = combatZoneDBRo.GetStageRecordUpdates(combatZoneHandle);
            foreach (var encounterUpdate in encounterUpdates)
            {
                if (encounterUpdate.StageRecordVariable == StageRecordVariable.DefeatedBoss)
                {
                    isBossBattle = true;
                }
            }
            return isBossBattle && unitCombatDBRo.GetIsBoss(unitHandle);
        }
        
        /// <summary>
        /// Decides whether the first active zone's battle is over and hands it off. Prediction runs
        /// and the absence of an active zone return false; a zone already in FINAL returns true
        /// without repeating the work. Loss is tested before win, so if both hold, the run is lost.
        /// If neither holds and checkWaves is set, the next enemy wave may spawn, and false is
        /// returned.
        /// </summary>
        public static bool CheckForCombatResolution(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool checkWaves, bool cheatWin = false)
        {
            var combatZoneDb = worldState.GetCombatZoneDB();
            var unitCombatDb = worldState.GetUnitCombatDB();
            var scriptableObjectDb = worldState.GetScriptableObjectDBRo();

            // Logging is forced on for this call and restored to its previous value when the scope
            // ends, including on the early returns, since the deferred restore is registered
            // before them.
            var loggingEnabled = worldStateChanges.IsLoggingEnabled;
            worldStateChanges.IsLoggingEnabled = true;
            using var _onScopeExit = DeferUntilEndOfScope.Create(worldStateChanges, loggingEnabled,
                (wsc, backupValue) => wsc.IsLoggingEnabled = backupValue);
            
            if (worldEngine.IsDoingPrediction)
            {
                return false; // don't resolve when making ai or healthbar projections
            }
            
            var handled = false;
            var zoneEntHandle = combatZoneDb.GetFirstActiveCombatZone();
            if (zoneEntHandle.IsInvalid)
            {
                return false;
            }

            // if combat has already ended, don't resolve it again
            var worldStateRo = worldState.GetCombatZoneDBRo();
            if (worldStateRo.TryGetCombatStateRo(zoneEntHandle, out var combatState))
            {
                var turnPhase = combatState.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase();
                if (turnPhase == TurnPhase.FINAL)
                {
                    return true;
                }
            }
            
            // cheatWin forces the win branch for the active zone; otherwise IsWinConditionMet
            // decides.
            var isWinCondMet = cheatWin && worldState.GetCombatZoneDB().GetFirstActiveCombatZone() == zoneEntHandle
                               || IsWinConditionMet(zoneEntHandle, combatZoneDb, unitCombatDb, scriptableObjectDb, assetLibrary);
            var isLossCondMet = HasLostBattle(zoneEntHandle, unitCombatDb);
            if (isLossCondMet)
            {
                HandleRunLost(zoneEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                handled = true;
            }
            else if (isWinCondMet)
            {
                HandleCombatVictory(zoneEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                handled = true;
            }
            else if (checkWaves && zoneEntHandle.IsValid)
            {
                // Wave spawning happens only while the battle is undecided, and still returns
                // false, so callers carry on with their normal turn flow.
                if (CombatEngineHelper.ShouldSpawnNextEnemyWave(zoneEntHandle, worldState, assetLibrary))
                {
                    CombatEngineHelper.SpawnNextEnemyWave(zoneEntHandle, worldEngine, worldState, assetLibrary,
                        worldStateChanges);
                }
            }
            
            return handled;
        }


        /// <summary>
        /// Performs the win sequence for a zone once; a zone already in FINAL returns at once.
        /// Roughly: resolve the action stack, apply pending statuses, count the encounter, write
        /// stage and player records, process deaths, kill remaining enemies as cleanup, delete
        /// leftover totems, pickups and orbs, spawn rewards, respawn dead players and refill mana,
        /// proc revive and combat-complete effects, grant XP with UI changes, record encounter
        /// details, release units, unblock chunk progression, clear battle and turn progress, then
        /// run post-combat analytics. Start and end marker changes bracket each phase.
        /// </summary>
        public static void HandleCombatVictory(
            EntityHandle zoneEntHandle,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var combatZoneDb = worldState.GetCombatZoneDB();
            var unitCombatDb = worldState.GetUnitCombatDB();
            var pickupDb = worldState.GetPickupDB();
            var totemDb = worldState.GetTotemDB();
            var unitResourceDb = worldState.GetUnitResourceDB();
            var abilityDb = worldState.GetAbilityDB();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            var runTrackingDb = worldState.GetRunTrackingDB();
            var worldGenerationDb = worldState.GetWorldGenerationDB();
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();
            var rng = worldState.GetRNG();
            
            var encounterGuid = combatZoneDb.GetEncounterGuid(zoneEntHandle);
            
            // turnIndex stays -1 when the zone has no combat state; the analytics event later
            // reports turnIndex + 1, which is 0 in that case.
            var turnIndex = -1;
            if (worldState.GetCombatZoneDBRo().TryGetCombatStateRo(zoneEntHandle, out var combatState))
            {
                var turnPhaseStateMach = combatState.GetTurnPhaseStateMachineRo();
                if (turnPhaseStateMach.GetCurrentTurnPhase() == TurnPhase.FINAL)
                {
                    // Already flagged that combat is complete, do not redo
                    return;
                }

                turnIndex = turnPhaseStateMach.GetCurrentTurn();
            }

            // The action stack is resolved with the CombatVictory trigger here and again after the
            // first death pass below.
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.CombatVictory, worldState, worldStateChanges);

            foreach (var enemyUnitHandle in unitCombatDb.GetUnits())
            {
                StatusEffectHelper.ApplyAllPendingStatuses(enemyUnitHandle, worldEngine, worldState, assetLibrary,
                    worldStateChanges);
            }
            
            worldGenerationDb.IncrementNumEncountersCompletedThisStage();
            
            worldStateChanges.Add(new WorldStateChangeCombatFinishedStartSequence());

            using var __unitsToFeedbackOn = GenericPools.GetList(out List<EntityHandle> unitsToFeedbackOn);
            
            // The turns-taken counter is reset for every unit in the world, while only friendly
            // units attached to this zone are collected for feedback.
            foreach (var playerEntHandle in unitCombatDb.GetUnits())
            {
                if (unitCombatDb.GetCombatZoneEntityHandle(playerEntHandle) == zoneEntHandle
                    && unitCombatDb.GetTeam(playerEntHandle) == Team.Friendly)
                {
                    unitsToFeedbackOn.Add(playerEntHandle);
                }
                
                unitCombatDb.SetNumTurnsTakenThisCombat(playerEntHandle, 0);
            }
            
            var zonePos = worldBoardDbRo.GetEntityPosition(zoneEntHandle);
            foreach (var playerUnit in unitsToFeedbackOn)
            {
                UpdateStageRecordForCombatResolution(worldEngine, worldState, assetLibrary, worldStateChanges, 
                    playerUnit, combatZoneDb, zoneEntHandle, zonePos);
                UpdatePlayerRecordForCombatResolution(playerUnit, worldEngine, 
                    worldState, assetLibrary, worldStateChanges,
                    combatZoneDb, zoneEntHandle);
                PlayerRecordHelper.UpdatePlayerRecord(playerUnit, "s4V1LwIW", worldEngine, worldState, assetLibrary, worldStateChanges);
                PlayerRecordHelper.UpdatePlayerRecord(playerUnit, "3dEq1kuW", worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // This pass runs with full procs for units that died during the fight; the enemies
            // zeroed in the next loop are handled by the cleanup pass after it.
            CheckForDeadUnits(false, worldEngine, worldState, assetLibrary, worldStateChanges);
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.CombatVictory, worldState, worldStateChanges);
            
            // Collect the challenge buffs on affix bosses, then kill the remaining enemies
            using var __challengeBuffIds = GenericPools.GetList(out List<string> challengeBuffIds);
            foreach(var enemyUnit in unitCombatDb.GetUnitsOnTeam(Team.Enemy))
            {
                // Challenge buff ids are gathered before the enemy's stat is set to 0 and it is
                // processed as dead.
                if (CombatEngineHelper.TryGetUnitData(enemyUnit, scriptableObjectDbRo, assetLibrary, out var unitData) && unitData.IsAffixBoss())
                {
                    GetChallengeBuffsOnUnit(enemyUnit, unitData, globalGameData, worldGenerationDb, 
                        statusEffectDbRo, rng, worldEngine, worldState, assetLibrary, worldStateChanges, ref challengeBuffIds);
                }

                StatHelper.ModifyStatAbsolute(enemyUnit, "nJj1wHLS", 0,
                    GameplayChangeContext.EndOfCombatTurn, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            // Process the enemies killed above as combat cleanup
            CheckForDeadUnits(true, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // Cleanup totems after deaths, since death effects can still inject additional commands
            using var __ = GenericPools.GetList(out List<EntityHandle> totemHandles, totemDb.GetTotemsInCombatZoneIncludingRemoved(zoneEntHandle));
            // Iterates a pooled copy that includes totems already marked removed; each is passed
            // through RemoveTotem and then its entity is removed from the world state.
            foreach(var totemHandle in totemHandles)
            {
                Log.Info(LogGroups.Gameplay, $"Destroying totem that was still in combat zone when battle ended: {totemHandle}");
                TotemHelper.RemoveTotem(totemHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

                EntityDBHelpers.RemoveEntity(worldState, totemHandle);
            }
            
            using var ___ = GenericPools.GetList(out List<EntityHandle> pickupHandles, pickupDb.GetPickupsInCombatZoneIncludingRemoved(zoneEntHandle));
            foreach(var pickupHandle in pickupHandles)
            {
                Log.Info(LogGroups.Gameplay, $"Destroying pickup that was still in combat zone when battle ended: {pickupHandle}");
                PickupHelper.RemovePickup(pickupHandle, pickupDb, worldEngine, worldStateChanges);

                EntityDBHelpers.RemoveEntity(worldState, pickupHandle);
            }
            
            // Respawn orbs in the zone are removed before rewards spawn and before dead players
            // are respawned below.
            RespawnOrbHelper.RemoveAllOrbsInCombatZone(zoneEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // Spawn rewards                    
            TrySpawnCombatRewards(worldEngine, worldState, worldStateChanges, zoneEntHandle, zonePos, assetLibrary);
            CosmeticVaultHelper.HandleCombatFinished(zoneEntHandle, true, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Respawn any dead players
            using var __livingUnits = GenericPools.GetList(out List<EntityHandle> livingUnits);
            using var __unitsThatRespawned = GenericPools.GetList(out List<EntityHandle> unitsThatRespawned);
            worldStateChanges.Add(new WorldStateChangeCombatFinishedRespawnPlayersStart());
            // Goes through friendly units in the zone including dead ones. Dead units are
            // respawned without a life-point check, set to 1 on the same stat that
            // ResolveCombatForEntity writes healed HP into, and recorded as respawned; living ones
            // are recorded as survivors. Both groups get mana refilled, another stat zeroed, mana
            // cost adjustments and crit cleared.
            foreach (var unitHandle in unitCombatDb.GetUnitsInCombatZoneIncludingDead(zoneEntHandle, Team.Friendly))
            {
                if (unitCombatDb.GetIsDead(unitHandle))
                {
                    var position = worldBoardDbRo.GetEntityPosition(unitHandle);
                    UnitCombatDBHelper.TryToRespawnUnit(
                        unitHandle, position, checkLifePoints: false,
                        worldEngine, worldState, assetLibrary, worldStateChanges);

                    StatHelper.ModifyStatAbsolute(unitHandle, "nJj1wHLS", 1,
                        GameplayChangeContext.Respawn, worldEngine, worldState, assetLibrary,
                        worldStateChanges);
                    
                    unitsThatRespawned.Add(unitHandle);
                }
                else
                {
                    livingUnits.Add(unitHandle);
                }

                SetManaToMax(unitHandle, GameplayChangeContext.Respawn, unitCombatDb, unitResourceDb, worldStateChanges);
                StatHelper.ModifyStatAbsolute(unitHandle, "A3xbQ1as", 0, GameplayChangeContext.Respawn, worldEngine, worldState, assetLibrary, worldStateChanges);
                abilityDb.ClearAllManaCostAdjustments(unitHandle);
                AbilityDBHelper.ClearCritForAllAbilities(unitHandle, abilityDb, assetLibrary, worldStateChanges);
                
                // SetCorruption takes no unit, so the same value 0 is written once per loop
                // iteration.
                BlightHelper.SetCorruption(0, unitCombatDb, worldStateChanges);
            }
            
            // Proc the surviving players for each ally that respawned
            foreach (var unitAliveCombatEnd in livingUnits)
            {
                // This is a cross product. With 3 survivors and 2 respawned allies, the
                // OnAllyRevived proc fires 6 times, once per survivor and respawned pair.
                foreach (var unitDeadCombatEnd in unitsThatRespawned)
                {
                    CombatEngineHelper.ProcAllStatusEffects(unitAliveCombatEnd, unitDeadCombatEnd, ProcType.OnAllyRevived,
                        0, actionTagIds: (IReadOnlyList<string>)null,
                        resolveStack: false,
                        worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary, worldStateChanges: worldStateChanges);
                }
            }
            
            worldStateChanges.Add(new WorldStateChangeCombatFinishedRespawnPlayersEnd());

            foreach (var unitHandle in unitsToFeedbackOn)
            {
                // OnCombatComplete procs are skipped during combat previews.
                if (!worldEngine.IsDoingCombatPreview)
                {
                    CombatEngineHelper.ProcAllStatusEffects(unitHandle, unitHandle, ProcType.OnCombatComplete, 0, actionTagIds: (IReadOnlyList<string>)null,
                        resolveStack: false,
                        worldEngine: worldEngine, worldState: worldState, assetLibrary: assetLibrary, worldStateChanges: worldStateChanges);
                }
            }

            // Handle progression
            using var __livingUnitHandles = GenericPools.GetList(out List<EntityHandle> livingUnitHandles, unitCombatDb.GetUnitsInCombatZoneIncludingDead(zoneEntHandle, Team.Friendly));
            // This count is taken after the respawns above, and is passed on as the number of
            // players alive at the end of combat.
            using var __currentlyAlivePlayersInCombatZone = GenericPools.GetList(out List<EntityHandle> currentlyAlivePlayersInCombatZone, unitCombatDb.GetUnitsInCombatZone(zoneEntHandle, Team.Friendly, false, false));
            var currentlyAlivePlayersInCombatZoneCount = currentlyAlivePlayersInCombatZone.Count;
            var xpToGrant = DetermineXPForCombatVictory(zoneEntHandle, worldState, assetLibrary);

            using var __totalXpPrePromotions = GenericPools.GetList(out List<int> totalXpPrePromotions);
            using var __totalXpDeltas = GenericPools.GetList(out List<int> totalXpDeltas);
            
            // XP results are stored in two lists kept parallel to livingUnitHandles, so index i in
            // each refers to the same unit in the UI loop below. The list includes units that were
            // dead before respawn.
            foreach (var unitAliveCombatEnd in livingUnitHandles)
            {
                LevelingHelper.GrantXPWithBoostedDeduction(unitAliveCombatEnd, xpToGrant, LevelingHelper.GrantXpReason.BattleVictory,
                    GameplayChangeContext.NONE, out var totalXpPrePromotion, out var totalXpDelta,
                    worldEngine, worldState, assetLibrary, worldStateChanges);
                
                totalXpPrePromotions.Add(totalXpPrePromotion);
                totalXpDeltas.Add(totalXpDelta);

                worldStateChanges.Add(new WorldStateChangeCombatObjectiveDefeated(unitAliveCombatEnd, totalXpPrePromotion, totalXpDelta));
            }
            
            worldStateChanges.Add(new WorldStateChangeCombatFinishedDisplayUIStart());

            for (var i = 0; i < livingUnitHandles.Count; i++)
            {
                var entHandle = livingUnitHandles[i];
                var value1 = totalXpPrePromotions[i];
                var value2 = totalXpDeltas[i];
                worldStateChanges.Add(new WorldStateChangeCombatObjectiveDefeatedUIStart(entHandle, value1, value2));
            }

            worldStateChanges.Add(new WorldStateChangeCombatFinishedDisplayUIEnd());

            // This player count, gathered before respawns, is the divisor for per-player damage in
            // the analytics.
            var playerCountAtEndOfCombat = unitsToFeedbackOn.Count;

            // accuracy-tracking values
            var numTurnsPlayedThatCouldApplyScorePenalty = DailyChallengeHelper.GetNumTurnsPlayedThatCouldApplyScorePenalty(zoneEntHandle, combatZoneDb);
            var healthLostForAllPlayers = unitCombatDb.GetAllPlayerHealthLostDeltaFromCombatStart(livingUnitHandles, worldState);
            // Encounter details are stored with the current tier, the turns that can apply a score
            // penalty, and the health lost by the same friendly list that received XP.
            runTrackingDb.AddCompletedEncounterDetails(encounterGuid, worldGenerationDb.GetCurrentTier(), numTurnsPlayedThatCouldApplyScorePenalty, healthLostForAllPlayers);

            worldStateChanges.Add(new WorldStateChangeCombatFinishedDeleteZoneStart(zoneEntHandle));
            // Units are released from the zone only after rewards, respawns and records, so
            // everything above still sees them attached.
            ResolveCombatForEntities(zoneEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            EvalUnblockChunkProgression(zonePos, worldEngine, worldState, assetLibrary, worldStateChanges);

            QuestHelper.ClearIncompleteQuestProgressWithLifetimeAllPlayers(
                QuestSubObjectiveProgressLifetime.Battle,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            QuestHelper.ClearIncompleteQuestProgressWithLifetimeAllPlayers(
                QuestSubObjectiveProgressLifetime.Turn,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            SuperlativeHelper.ClearSuperlativeCountersWithTimeWindowAllPlayers(SuperlativeTimeWindowType.Battle,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            SuperlativeHelper.ClearSuperlativeCountersWithTimeWindowAllPlayers(SuperlativeTimeWindowType.Turn,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            worldStateChanges.Add(new WorldStateChangeCombatFinishedDeleteZoneEnd());
            worldStateChanges.Add(new WorldStateChangeCombatFinishedEndSequence());

            HandlePostCombatCompletedResolution(
                playerCountAtEndOfCombat, 
                currentlyAlivePlayersInCombatZoneCount, 
                encounterGuid, true, turnIndex, 
                challengeBuffIds, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Shared tail for wins and losses. It sends a battle outcome analytics event, tracks
        /// items, logs, clears the battle start time, posts daily-challenge scores on wins and
        /// ranked damage analytics, then resolves the action stack with the CombatResolution
        /// trigger. Everything except that final resolution is skipped when
        /// playerCountAtEndOfCombat is 0 or the encounter data can't be loaded.
        /// </summary>
        private static void HandlePostCombatCompletedResolution(
            int playerCountAtEndOfCombat,
            int alivePlayerCountAtEndOfCombat, 
            string encounterGuid, 
            bool isWinCondMet,
            int currentTurnIndex,
            List<string> challengeBuffIds,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            var unitCombatDb = worldState.GetUnitCombatDB();
            var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            var maxPlayerCountForRun = worldGenerationDbRo.GetMaxPlayerCount();

            if (playerCountAtEndOfCombat > 0 && assetLibrary.TryGetData(encounterGuid, out CombatEncounter combatEncounter))
            {
                // Example: health lost 90 over 3 players gives 30; with a target of 20 the
                // difference is 10, and Ratio(10, 20) × 100 = 50 percent. With a target of 0 the
                // raw difference, here 30, is sent instead of a percentage.
                var damageTakenDivided = unitCombatDb.GetCombatHealthLost() / playerCountAtEndOfCombat;
                
                var pctOverTarget = damageTakenDivided - combatEncounter.targetDamageTaken;
                if (combatEncounter.targetDamageTaken != 0)
                {
                    pctOverTarget = (Fix.Ratio(pctOverTarget, combatEncounter.targetDamageTaken) * Fix.Ratio(100, 1)).ToInt();
                }
                
                var battleOutcomeEvent = new AnalyticsEvent.BattleOutcomeEvent
                {
                    isRanked = worldGenerationDbRo.GetIsRankedRun(),
                    difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenerationDbRo.GetRunDifficultyLevel()),
                    runType = WorldGenerationHelper.GetRunType(worldGenerationDbRo).ToString(),
                    stageGuid = worldGenerationDbRo.GetStageGuid(),
                    challengeRating = worldGenerationDbRo.GetRunDifficultyLevel(),
                    encounterGuid = encounterGuid,
                    maxPlayerCount = worldGenerationDbRo.GetMaxPlayerCount(),
                    amount = damageTakenDivided,  // average damage taken per player
                    value1 = pctOverTarget,       // percent over (positive) or under (negative) the encounter's target damage taken
                    duration = unitCombatDb.GetSecondsSinceBattleStartTime(),
                    result = isWinCondMet,
                    value2 = currentTurnIndex + 1,
                    value3 = alivePlayerCountAtEndOfCombat,
                    value4 = worldGenerationDbRo.GetAbsoluteLayerCounter(),
                    statusEffectsArray = challengeBuffIds?.ToArray(),
                };
                // Sent as a server-produced event under the engine's analytics identity.
                Analytics.Track(battleOutcomeEvent, worldEngine.AnalyticsIdentity, AnalyticsEvent.ProducerType.Server);

                AnalyticsHelper.TrackBattleOutcomeItems(isWinCondMet, encounterGuid, worldState, worldEngine, worldStateChanges, assetLibrary);

                // logging
                Log.Info(LogGroups.Gameflow, $"Battle {worldGenerationDbRo.GetStageGuid()}, {encounterGuid}, num players {worldGenerationDbRo.GetMaxPlayerCount()}, won {isWinCondMet}", LogOptions.Summary);
                
                // The battle start time is cleared after it has been read into the event's
                // duration.
                unitCombatDb.ClearBattleStartTime();

                if (isWinCondMet && worldGenerationDbRo.GetIsDailyChallenge())
                {
                    foreach (var playerUnit in unitCombatDb.GetUnitsOnTeam(Team.Friendly))
                    {
                        // Scores are posted for each friendly unit on a won daily-challenge battle
                        // for which a score can be computed for this encounter.
                        if (DailyChallengeHelper.TryGetScoreForCombatEncounter(
                            playerUnit, encounterGuid, maxPlayerCountForRun, (WorldState.IReadonly)worldState, assetLibrary, 
                            out var rawScore, out var pctChangeFromOngoingCombatDmg, out var pctChangeFromEncounterTurnTarget))
                        {
                            var totalScoreSoFar = DailyChallengeHelper.CalculateDailyChallengeScore(playerUnit, worldState, assetLibrary);
                            worldStateChanges.Add(new WorldStateChangeDailyRunScoreUpdated(
                                playerUnit, 
                                totalScoreSoFar, 
                                rawScore, 
                                pctChangeFromOngoingCombatDmg, 
                                pctChangeFromEncounterTurnTarget));
                        }
                    }
                }

                if (worldGenerationDbRo.GetIsRankedRun())
                {
                    AnalyticsHelper.TrackDamageDealtToEnemiesPerTurn(worldState, worldEngine, playerCountAtEndOfCombat, assetLibrary);
                }
            }

            worldEngine.ResolveActionStack(
                ActionStackResolutionTrigger.CombatResolution,
                worldState, worldStateChanges);
        }

        /// <summary>
        /// Marks the stage lost, applies pending statuses, and records failure analytics and player
        /// records on every call. An abandoned run stops there. Otherwise it continues only when
        /// the zone is valid, has a combat state and is not already FINAL; it marks the zone
        /// finished, emits defeat and run-end changes, clears battle and turn progress, updates
        /// rank deltas, collects challenge buffs, and ends with the shared post-combat resolution
        /// reporting zero alive players.
        /// </summary>
        public static void HandleRunLost(
            EntityHandle lostCombatZoneEntHandle,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            bool abandoned = false)
        {
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            var combatZoneDb = worldState.GetCombatZoneDB();
            var unitCombatDb = worldState.GetUnitCombatDB();
            var runTrackingDb = worldState.GetRunTrackingDB();
            var stageRecordDb = worldState.GetStageRecordDB();
            var worldGenerationDb = worldState.GetWorldGenerationDBRo();
            var scriptableObjectDb = worldState.GetScriptableObjectDBRo();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();
            var rng = worldState.GetRNG();
            
            // The stage loss, pending statuses and run-failure records come before the validity
            // and FINAL checks below, so they run even when those checks return early.
            stageRecordDb.SetStageLost();

            foreach (var unitHandle in unitCombatDb.GetUnits())
            {
                StatusEffectHelper.ApplyAllPendingStatuses(unitHandle, worldEngine, worldState, assetLibrary,
                    worldStateChanges);
            }
            
            AnalyticsHelper.TrackStageOutcome(false, worldState, worldEngine, worldStateChanges, assetLibrary, lostCombatZoneEntHandle);
            if (WorldGenerationHelper.ShouldUseFirstRunMutators(worldEngine, worldState, assetLibrary))
            {
                AnalyticsHelper.TrackFirstRunOutcome(false, worldState, worldEngine, assetLibrary);
            }
            PlayerRecordHelper.UpdatePlayerRecordForRunFailure(worldEngine, worldState, assetLibrary, worldStateChanges);

            if (abandoned)
            {
                return;
            }
            
            var turnIndex = -1;
            if (lostCombatZoneEntHandle.IsValid 
                && worldState.GetCombatZoneDBRo().TryGetCombatStateRo(lostCombatZoneEntHandle, out var combatState))
            {
                var turnPhaseStateMach = combatState.GetTurnPhaseStateMachineRo();
                if (turnPhaseStateMach.GetCurrentTurnPhase() == TurnPhase.FINAL)
                {
                    // Already flagged that combat is complete, do not redo
                    return;
                }

                turnIndex = turnPhaseStateMach.GetCurrentTurn();
                
                // The zone is marked finished before any change objects are emitted for the
                // defeat.
                CombatZoneDBHelper.SetCombatFinished(lostCombatZoneEntHandle, combatZoneDb);
            }
            else
            {
                return;
            }
            
            var encounterGuid = combatZoneDb.GetEncounterGuid(lostCombatZoneEntHandle);
            
            using var __unitsToFeedbackOn = GenericPools.GetList(out List<EntityHandle> unitsToFeedbackOn);
            foreach (var playerEntHandle in unitCombatDb.GetUnits())
            {
                if (unitCombatDb.GetCombatZoneEntityHandle(playerEntHandle) == lostCombatZoneEntHandle
                    && unitCombatDb.GetTeam(playerEntHandle) == Team.Friendly)
                {
                    unitsToFeedbackOn.Add(playerEntHandle);
                }
            }
            
            foreach (var playerUnit in unitsToFeedbackOn)
            {
                UpdatePlayerRecordForCombatLoss(playerUnit, worldEngine, 
                    worldState, assetLibrary, worldStateChanges, combatZoneDb, lostCombatZoneEntHandle);
            }
            
            worldStateChanges.Add(new WorldStateChangeCombatFinishedDefeatUIStart());
            worldStateChanges.Add(new WorldStateChangeRunEnd(didWin: false));
            runTrackingDb.SetAllDefeat();
            
            worldStateChanges.Add(new WorldStateChangePlayersDead(lostCombatZoneEntHandle));
            
            // Counts friendly units in the zone including dead ones; this is the per-player damage
            // divisor in the analytics, while the alive count is passed as 0.
            using var __totalAlivePlayers = GenericPools.GetList(out List<EntityHandle> totalAlivePlayers, unitCombatDb.GetUnitsInCombatZoneIncludingDead(lostCombatZoneEntHandle, Team.Friendly));
            var playerCountAtEndOfCombat = totalAlivePlayers.Count;

            QuestHelper.ClearIncompleteQuestProgressWithLifetimeAllPlayers(
                QuestSubObjectiveProgressLifetime.Battle,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            QuestHelper.ClearIncompleteQuestProgressWithLifetimeAllPlayers(
                QuestSubObjectiveProgressLifetime.Turn,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            SuperlativeHelper.ClearSuperlativeCountersWithTimeWindowAllPlayers(SuperlativeTimeWindowType.Battle,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            SuperlativeHelper.ClearSuperlativeCountersWithTimeWindowAllPlayers(SuperlativeTimeWindowType.Turn,
                worldEngine, worldState, assetLibrary, worldStateChanges);
            
            DifficultyHelper.UpdateEndOfRunRankDeltasForAllPlayersInRun(worldEngine, worldState, assetLibrary, worldStateChanges);
            
            CosmeticVaultHelper.HandleCombatFinished(lostCombatZoneEntHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // Collect the challenge buffs on affix bosses
            using var __challengeBuffIds = GenericPools.GetList(out List<string> challengeBuffIds);
            foreach(var enemyUnit in unitCombatDb.GetUnitsOnTeam(Team.Enemy))
            {
                if (CombatEngineHelper.TryGetUnitData(enemyUnit, scriptableObjectDb, assetLibrary, out var unitData) && unitData.IsAffixBoss())
                {
                    GetChallengeBuffsOnUnit(enemyUnit, unitData, globalGameData, worldGenerationDb, 
                        statusEffectDbRo, rng, worldEngine, worldState, assetLibrary, worldStateChanges, ref challengeBuffIds);
                }
            }
            
            HandlePostCombatCompletedResolution(playerCountAtEndOfCombat, 0, encounterGuid, false, turnIndex,  
                challengeBuffIds, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        // Collects the ids of the challenge affixes and suffixes currently applied to the unit
        static void GetChallengeBuffsOnUnit(EntityHandle unitHandle, UnitData unitData, 
            GlobalGameData globalGameData, WorldGenerationDB.IReadonly worldGenerationDbRo, StatusEffectDB.IReadonly statusEffectDbRo, RNG rng,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges,
            ref List<string> challengeBuffIds)
        {
            // Candidates come from the challenge run data when one is set, otherwise from the
            // difficulty tier's boss affixes and suffixes. A status on the unit is added once per
            // matching entry, so repeated instances of one status add repeated ids; the list
            // passed in is appended to, not cleared.
            using var __challengeBuffs = GenericPools.GetList(out List<StatusEffectEntryData> challengeBuffs);
            using var __challengeSuffixes = GenericPools.GetList(out List<StatusEffectEntryData> challengeSuffixes);
            
            var difficultyTierData = DifficultyHelper.GetDifficultyTierData(globalGameData, worldGenerationDbRo.GetRunDifficultyLevel(), out _);
            var challengeRunData = DifficultyHelper.GetChallengeRunData(worldGenerationDbRo.GetChallengeRunDataGuid(), assetLibrary);
            SpawnUnitHelper.GetApplicableChallengeBuffs(unitData, 
                challengeRunData?.GetBossAffixes() ?? difficultyTierData.GetBossAffixes(), ref challengeBuffs);
            SpawnUnitHelper.GetApplicableChallengeBuffs(unitData, 
                challengeRunData?.GetBossSuffixes() ?? difficultyTierData.GetBossSuffixes(), ref challengeSuffixes);
            
            // Add any challenge affixes and suffixes that are on the unit
            foreach (var statusEffect in statusEffectDbRo.GetStatusEffects(unitHandle))
            {
                if (challengeBuffs.Exists(s => s.StatusEffectDataId == statusEffect.StatusDataId) || challengeSuffixes.Exists(s => s.StatusEffectDataId == statusEffect.StatusDataId))
                {
                    challengeBuffIds.Add(statusEffect.StatusDataId);
                }
            }
        }

        /// <summary>
        /// For every combat zone, removes its enemy units, including dead ones, without death
        /// effects, then deletes the zone entity. Friendly units are not removed here.
        /// </summary>
        public static void RemoveChunkCombatZoneAndEntities(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var unitCombatDb = worldState.GetUnitCombatDB();
            
            // Cleanup combat zones
            foreach (var zoneEntityHandle in worldState.GetCombatZoneDBRo().GetCombatZones())
            {
                using var __unitsInCombatZone = GenericPools.GetList(out List<EntityHandle> unitsInCombatZone, unitCombatDb.GetUnitsInCombatZoneIncludingDead(zoneEntityHandle, Team.Enemy));
                foreach (var dyingUnitEntityHandle in unitsInCombatZone)
                {
                    // @hack - Do not trigger associated death effects - move to combat zone deletion
                    SpawnUnitHelper.RemoveUnit(dyingUnitEntityHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                
                EntityDBHelpers.RemoveEntity(worldState, zoneEntityHandle);
            }
        }
        
        /// <summary>
        /// Looks up the zone's encounter and, in the current tier's difficulty scaling, the reward
        /// entry for the encounter's challenge type, returning its XP reward, or 0 if either lookup
        /// fails. HandleCombatVictory gives this same amount to each friendly unit in the zone.
        /// </summary>
        static int DetermineXPForCombatVictory(EntityHandle combatZoneHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var combatZoneDb = worldStateRo.GetCombatZoneDBRo();
            var worldGenerationDbRo = worldStateRo.GetWorldGenerationDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            var currentTier = worldGenerationDbRo.GetCurrentTier();
            var runConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldGenerationDbRo, globalGameData);
            
            var encounterGuid = combatZoneDb.GetEncounterGuid(combatZoneHandle);
            if (assetLibrary.TryGetData(encounterGuid, out CombatEncounter combatEncounter)
                && runConfigurationData.GetDifficultyScalingDataForTier(currentTier).EncounterRewardConfigurationData.TryGetRewardsForChallengeType(
                    combatEncounter.challengeType, out var encounterRewardsForChallengeType))
            {
                return encounterRewardsForChallengeType.XPReward;
            }
            
            return 0;
        }

        /// <summary>
        /// Sets mana to the functional stat read into maxMana and emits the change with the old and
        /// new counts, so observers can show the difference.
        /// </summary>
        public static void SetManaToMax(EntityHandle playerHandle, GameplayChangeContext context, UnitCombatDB unitCombatDb, UnitResourceDB unitResourceDb, WorldStateChanges worldStateChanges)
        {
            var maxMana = unitCombatDb.GetFunctionalStat(playerHandle, "bFwnYuVx");
            var prevMana = unitResourceDb.GetResourceCount(playerHandle, ResourceType.ManaPoints);
            unitResourceDb.SetResourceCount(playerHandle, ResourceType.ManaPoints, maxMana);
            worldStateChanges.Add(new WorldStateChangeModifyResource(playerHandle, ResourceType.ManaPoints, prevMana, maxMana, context));
        }

        /// <summary>
        /// Zeroes mana and emits the old count alongside 0 with the given context.
        /// </summary>
        public static void SetManaToEmpty(EntityHandle playerHandle, GameplayChangeContext context, UnitResourceDB unitResourceDb, WorldStateChanges worldStateChanges)
        {
            var prevMana = unitResourceDb.GetResourceCount(playerHandle, ResourceType.ManaPoints);
            unitResourceDb.SetResourceCount(playerHandle, ResourceType.ManaPoints, 0);
            worldStateChanges.Add(new WorldStateChangeModifyResource(playerHandle, ResourceType.ManaPoints, prevMana, 0, context));
        }
        
        /// <summary>
        /// Acts only when stage objectives are not yet registered as completed and are now
        /// complete. If the true boss portal is not due, or the run is a cheat win, it records the
        /// win (first-run analytics, player records, objectives completed, rank deltas, season
        /// rewards, stage outcome) and emits RunEnd with didWin true. Otherwise the stage record is
        /// cleared.
        /// </summary>
        public static void CheckForRunCompletion(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var stageRecordDb = worldState.GetStageRecordDB();
            var worldGenerationDb = worldState.GetWorldGenerationDBRo();
            
            if (!stageRecordDb.GetStageObjectivesRegisteredCompleted() && StageObjectiveHelper.IsStageObjectiveComplete(stageRecordDb, worldGenerationDb, assetLibrary))
            {
                if (!WorldGenerationHelper.ShouldShowTrueBossPortal(worldEngine, worldState, assetLibrary) || stageRecordDb.GetCheatWinRun())
                {
                    if (WorldGenerationHelper.ShouldUseFirstRunMutators(worldEngine, worldState, assetLibrary))
                    {
                        AnalyticsHelper.TrackFirstRunOutcome(true, worldState, worldEngine, assetLibrary);
                    }

                    PlayerRecordHelper.UpdatePlayerRecordForRunCompletion(worldEngine, worldState, assetLibrary, worldStateChanges);
                    StageRecordHelper.SetStageObjectivesCompleted(worldState, assetLibrary.GetOrLoadGlobalGameData(), worldStateChanges);
                    DifficultyHelper.UpdateEndOfRunRankDeltasForAllPlayersInRun(worldEngine, worldState, assetLibrary, worldStateChanges);
                    SeasonHelper.ClaimUnclaimedSeasonRewardsForAllPlayersInRun(worldEngine, worldState, assetLibrary, worldStateChanges);
                    AnalyticsHelper.TrackStageOutcome(true, worldState, worldEngine, worldStateChanges, assetLibrary, EntityHandle.InvalidEntity);

                    worldStateChanges.Add(new WorldStateChangeRunEnd(didWin: true));
                }
                else
                {
                    stageRecordDb.ClearRecord();
                }
            }
        }

        /// <summary>
        /// Get the distance at which click-to-move stops short of an interactable.
        /// </summary>
        public static Fix GetClickMoveSeparationDistance(EntityHandle interactableHandle, EntityType entityType, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            // A unit in active combat gets an interaction distance of zero. Example: interaction
            // distance 2 and an inside distance of 0.5 give 1.5; a combat unit gives Max(0.01,
            // −0.5) = 0.01. The 0.01 floor keeps the result above zero.
            var distFromInteraction = entityType == EntityType.Unit && CombatZoneDBHelper.IsInActiveCombat(interactableHandle, unitCombatDbRo, combatZoneDbRo)
                ? Fix.Zero //use the radius of the unit
                : InteractableHelper.GetInteractionDistance(interactableHandle, entityType, false, worldStateRo, assetLibrary);
            
            return FixMath.Max(0.01f.ToFix(), distFromInteraction - globalGameData.GetClickMoveDistInsideInteractionDistance());
        }
        
        /// <summary>
        /// Useful when you don't have a specific query position in mind, such as when trying to put an interactor into a state. 
        /// Use "CanEntitiesInteractFromPosition()" when wanting to perform an in range check based on a pre-determined position, such as within a player command check.
        /// </summary>
        public static bool AreEntitiesWithinInteractionRange(EntityHandle entityHandleInstigator, EntityHandle entityHandleInteractable, EntityType entityType, bool isForProximityInteract, WorldState.IReadonly worldStateRo, WorldStatePhysics.IReadonly physicsRo, AssetLibrary assetLibrary)
        {
            // Uses the instigator's current collision position and the non-proximity or proximity
            // interaction distance of the target, with both collision radii subtracted from the
            // separation.
            var collisionPos = physicsRo.GetEntityCollisionPosition(entityHandleInstigator);
            var interactionDist = InteractableHelper.GetInteractionDistance(entityHandleInteractable, entityType, isForProximityInteract, worldStateRo, assetLibrary);
            return IsEntityWithinDistanceFromPosition(entityHandleInstigator, entityHandleInteractable, interactionDist, collisionPos, false, physicsRo);
        }
        
        /// <summary>
        /// Unlike the other range checks, separation here is the raw distance between the two
        /// collision positions with no radii subtracted. Example: positions 1.5 apart with a pickup
        /// range of 1.5 give true, since the test is &lt;=.
        /// </summary>
        public static bool AreEntitiesWithinPickupRange(EntityHandle entityHandleInstigator, EntityHandle entityHandleInteractable, bool isForProximityInteract, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out Fix separation)
        {
            var physicsRo = worldStateRo.GetPhysicsRo();
            var collisionPos = physicsRo.GetEntityCollisionPosition(entityHandleInstigator);
            var interactablePos = physicsRo.GetEntityCollisionPosition(entityHandleInteractable);
            
            var pickupRange = InteractableHelper.GetInteractionDistance(entityHandleInteractable, EntityType.Pickup, isForProximityInteract, worldStateRo, assetLibrary);
            separation = (collisionPos - interactablePos).GetMagnitude();

            return separation <= pickupRange;
        }

        /// <summary>
        /// Proximity variant: uses the proximity interaction distance, ignores collision radii only
        /// for pickups, and measures to the target's board position when the board holds it.
        /// </summary>
        public static bool AreEntitiesWithinProximityInteractRange(EntityHandle entityHandleInstigator, EntityHandle entityHandleInteractable, EntityType entityType,  WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out Fix separation)
        {
            var physicsRo = worldStateRo.GetPhysicsRo();
            var worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
            var collisionPos = physicsRo.GetEntityCollisionPosition(entityHandleInstigator);
            var interactionDist = InteractableHelper.GetInteractionDistance(entityHandleInteractable, entityType,
                isForProximityInteract: true, worldStateRo, assetLibrary);
            return IsEntityWithinDistanceFromPosition(entityHandleInstigator, entityHandleInteractable,
                interactionDist, collisionPos, ignoreCollisionRadius: entityType == EntityType.Pickup, physicsRo, worldBoardDbRo, out separation);
        }

        /// <summary>
        /// Chatter range is one client-only distance from global data rather than a
        /// per-interactable value.
        /// </summary>
        public static bool AreEntitiesWithinProximityChatterRange(EntityHandle entityHandleInstigator, EntityHandle entityHandleInteractable, WorldStatePhysics.IReadonly physicsRo, GlobalGameData globalGameData)
        {
            var collisionPos = physicsRo.GetEntityCollisionPosition(entityHandleInstigator);
            return IsEntityWithinDistanceFromPosition(entityHandleInstigator, entityHandleInteractable, globalGameData.GetClientOnlyPropertiesData().ProximityChatterDistance, collisionPos, false, physicsRo);
        }

        /// <summary>
        /// Like AreEntitiesWithinInteractionRange, except the instigator's position is the caller's
        /// queryPosition, so a position captured earlier can be rechecked.
        /// </summary>
        public static bool CanEntitiesInteractFromPosition(
            EntityHandle entityHandleInstigator, EntityHandle entityHandleInteractable, 
            EntityType entityType, FixVec2 queryPosition, bool isForProximityInteract, 
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var physics = worldStateRo.GetPhysicsRo();
            var interactionDist =
                InteractableHelper.GetInteractionDistance(worldStateRo: worldStateRo, interactableHandle: entityHandleInteractable,
                    entityType: entityType, isForProximityInteract: isForProximityInteract, assetLibrary: assetLibrary);
            
            return IsEntityWithinDistanceFromPosition(entityHandleInstigator, entityHandleInteractable, interactionDist, queryPosition, false, physics);
        }

        /// <summary>
        /// Measures the raw distance from queryPosition with no radii. For proximity activation the
        /// larger of the proximity distance and the pickup activation distance applies. Example:
        /// proximity 2 and activation 1 give a limit of 2; without proximity the limit is 1.
        /// </summary>
        public static bool CanActivatePickupFromPosition(
            EntityHandle entityHandleInteractable, FixVec2 queryPosition, bool isForProximityInteract, WorldStatePhysics.IReadonly physicsRo, 
            GlobalGameData globalGameData, out Fix separation)
        {
            var interactablePos = physicsRo.GetEntityCollisionPosition(entityHandleInteractable);
            var interactionDist = isForProximityInteract 
                ? FixMath.Max(globalGameData.GetClientOnlyPropertiesData().ProximityInteractDistance, globalGameData.GetPickupActivationDistance())
                : globalGameData.GetPickupActivationDistance();
            separation = (queryPosition - interactablePos).GetMagnitude();
            return separation <= interactionDist;
        }

        /// <summary>
        /// Uses a caller-supplied collection radius and measures to the target's board position
        /// when the board holds it.
        /// </summary>
        public static bool AreEntitiesWithinAutoCollectionRange(EntityHandle entityHandleInstigator,
            EntityHandle entityHandleInteractable, Fix collectionRadius, WorldStatePhysics.IReadonly physicsRo,
            WorldBoardDB.IReadonly worldBoardDbRo)
        {
            var collisionPos = physicsRo.GetEntityCollisionPosition(entityHandleInstigator);
            return IsEntityWithinDistanceFromPosition(entityHandleInstigator, entityHandleInteractable,
                collectionRadius, collisionPos, false, physicsRo, worldBoardDbRo);
        }

        /// <summary>
        /// Useful when you have a specific interact position to verify that from hasn't changed.
        /// </summary>
        public static bool IsEntityWithinDistanceFromPosition(EntityHandle entityHandleInstigator, EntityHandle entityHandleInteractable, Fix maxDistance, FixVec2 queryPosition, bool ignoreCollisionRadius, WorldStatePhysics.IReadonly physicsRo, WorldBoardDB.IReadonly worldBoardDbRo = null)
        {
            return IsEntityWithinDistanceFromPosition(entityHandleInstigator, entityHandleInteractable, maxDistance,
                queryPosition, ignoreCollisionRadius, physicsRo, worldBoardDbRo, out _);
        }
        
        /// <summary>
        /// separation is set even when the check fails, so callers can report how far off the query
        /// was.
        /// </summary>
        public static bool IsEntityWithinDistanceFromPosition(EntityHandle entityHandleInstigator, EntityHandle entityHandleInteractable, Fix maxDistance, FixVec2 queryPosition, bool ignoreCollisionRadius, WorldStatePhysics.IReadonly physicsRo, WorldBoardDB.IReadonly worldBoardDbRo, out Fix separation)
        {
            separation = GetSeparationDistanceFromEntityAtPosition(
                entityHandleInstigator, entityHandleInteractable, queryPosition, ignoreCollisionRadius, physicsRo,
                worldBoardDbRo);
            if (separation <= maxDistance)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Useful when you have a entities already know some distance from each other (e.g. something moved via goal position to within attack range of another entity)
        /// </summary>
        public static Fix GetSeparationDistanceFromEntityAtPosition(EntityHandle entityHandleInstigator, EntityHandle entityHandleQuery, FixVec2 queryPosition, bool ignoreCollisionRadius, WorldStatePhysics.IReadonly physicsRo, WorldBoardDB.IReadonly worldBoardDbRo = null)
        {
            // Example: query (0,0), target at (3,0), radii 0.5 and 0.5 give 3 − 0.5 − 0.5 = 2.
            // Overlapping entities give a negative separation, which passes any non-negative
            // limit. jRadius belongs to the instigator and iRadius to the queried entity; the
            // instigator's own position is not read, only its radius.
            var jRadius = ignoreCollisionRadius
                ? Fix.Zero
                : physicsRo.GetEntityCollisionRadius(entityHandleInstigator);
            var iRadius = ignoreCollisionRadius
                ? Fix.Zero
                : physicsRo.GetEntityCollisionRadius(entityHandleQuery);
            
            var iCollisionPos = physicsRo.GetEntityCollisionPosition(entityHandleQuery);
            // When a board is supplied and holds the entity, its board position replaces the
            // physics collision position.
            if (worldBoardDbRo != null && worldBoardDbRo.GetHasEntity(entityHandleQuery))
            {
                iCollisionPos = worldBoardDbRo.GetEntityPosition(entityHandleQuery);
            }

            var separation = (queryPosition - iCollisionPos).GetMagnitude() - jRadius - iRadius;
            return separation;
        }

        /// <summary>
        /// Does nothing once the stage objective is complete. Otherwise it spawns the zone's
        /// victory interactables at chunk decorations or around the fence arc, every interactable
        /// listed for the chunk, and, if the zone has a combat state, player-specific loot at the
        /// zone centre.
        /// </summary>
        public static void TrySpawnCombatRewards(WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, EntityHandle zoneEntHandle, FixVec2 zonePos, AssetLibrary assetLibrary)
        {
            var rng = worldState.GetRNG();
            var physicsRo = worldState.GetPhysicsRo();
            var navigationRo = worldEngine.GetNavigationRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var rewardSpawnCenter = zonePos;

            var stageRecordDbRo = worldState.GetStageRecordDBRo();
            var worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            
            // Only spawn rewards while the stage objective is not yet complete
            if (!StageObjectiveHelper.IsStageObjectiveComplete(stageRecordDbRo, worldGenerationDbRo, assetLibrary))
            {
                var combatZoneDb = worldState.GetCombatZoneDBRo();
                var worldBoardDb = worldState.GetWorldBoardDBRo();
                var scriptableObjectDb = worldState.GetScriptableObjectDBRo();
                var decorationDb = worldState.GetDecorationDBRo();

                var chunkEntityHandle = ChunkHelper.ChunkContainingPosition(zonePos, worldGenerationDbRo,
                    worldBoardDb, scriptableObjectDb, assetLibrary);

                using var _1 = GenericPools.GetList(out List<EntityHandle> segmentPortalSpawnLocations);
                using var _2 = GenericPools.GetList(out List<EntityHandle> combatRewardSpawnLocations);

                DecorationHelper.FindDecorationsWithTagOnChunk(DecorationTag.SegmentPortalSpawnLocation, chunkEntityHandle,
                    decorationDb, worldBoardDb, worldGenerationDbRo, scriptableObjectDb,
                    assetLibrary, segmentPortalSpawnLocations);
                DecorationHelper.FindDecorationsWithTagOnChunk(DecorationTag.CombatRewardSpawnLocation, chunkEntityHandle,
                    decorationDb, worldBoardDb, worldGenerationDbRo, scriptableObjectDb,
                    assetLibrary, combatRewardSpawnLocations);
                var interactablesToSpawn = combatZoneDb.GetInteractablesToSpawnOnVictory(zoneEntHandle);

                // Shared counter for the fence-arc fallback, advanced by both spawn loops, so each
                // fallback spawn takes the next configured arc.
                var numInteractablesSpawned = 0;
                var minSpawnRadius = globalGameData.GetRewardSpawningRadiusMinMax().minRange.ToFix();
                var maxSpawnRadius = globalGameData.GetRewardSpawningRadiusMinMax().maxRange.ToFix();
                var combatZoneRadius = worldState.GetCombatZoneDBRo().GetFenceRadius(zoneEntHandle);
                var combatZonePosition = worldBoardDb.GetEntityPosition(zoneEntHandle);

                foreach (var interactableGuid in interactablesToSpawn)
                {
                    var spawnRot = Fix.Zero;
                    if (assetLibrary.TryGetData<InteractableData>(interactableGuid, out var interactableData))
                    {
                        var spawnPosition = FixVec2.Zero;

                        // The collision extents magnitude plus a fixed 0.25 is the clearance
                        // radius handed to the random placement for victory interactables.
                        var spawnExtents = interactableData.GetCollisionData().Extents.ToFixVec3().GetMagnitude();
                        var arbitraryExtraSpawnSeparation = Fix.Quarter;
                        spawnExtents += arbitraryExtraSpawnSeparation;
                        var entSpawnFromHandle = EntityHandle.InvalidEntity;

                        // Decoration spawn points are consumed from the front of each list, one
                        // per interactable; segment portals only take segment-portal decorations
                        // and other interactables only take combat-reward decorations.
                        if (interactableData.IsSegmentPortal
                            && segmentPortalSpawnLocations.Count > 0)
                        {
                            entSpawnFromHandle = segmentPortalSpawnLocations[0];
                            segmentPortalSpawnLocations.RemoveAt(0);
                        }
                        else if (!interactableData.IsSegmentPortal
                                 && combatRewardSpawnLocations.Count > 0)
                        {
                            entSpawnFromHandle = combatRewardSpawnLocations[0];
                            combatRewardSpawnLocations.RemoveAt(0);
                        }

                        // Segment portals sit exactly on their decoration with rotation 0; other
                        // rewards take the decoration's rotation and a random navigable point
                        // between the min and max radius around it; without a decoration both use
                        // the fence-arc fallback.
                        if (interactableData.IsSegmentPortal &&
                            entSpawnFromHandle.IsValid) // preplaced override takes priority
                        {
                            spawnPosition = worldBoardDb.GetEntityPosition(entSpawnFromHandle);
                        }
                        else if (entSpawnFromHandle.IsValid) // use spawn decoration if available
                        {
                            spawnRot = worldBoardDb.GetEntityRotation(entSpawnFromHandle);
                            spawnPosition = RandomPositionHelper.RandomNavigablePointInCircle(
                                "Spawn Combat Reward Interactables",
                                worldBoardDb.GetEntityPosition(entSpawnFromHandle),
                                minSpawnRadius, maxSpawnRadius, spawnExtents, rng, physicsRo,
                                navigationRo, true);
                        }
                        else // otherwise try to spawn near encounter position
                        {
                            spawnPosition = TempCalcEndCombatRewardSpawnLocWorldPos(combatZoneRadius, combatZonePosition,
                                minSpawnRadius, maxSpawnRadius, spawnExtents, ref numInteractablesSpawned);
                        }

                        InteractableHelper.SpawnInteractable(spawnPosition, spawnRot, interactableGuid, string.Empty, string.Empty,
                            CurrencyType.NONE, EntityHandle.InvalidEntity, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                // interactables per chunk - spawn any interactable on chunk
                using var __interactableEntryData = GenericPools.GetList(out List<InteractableData> interactableEntryData);
                // Per-chunk interactables always use the fence-arc fallback, take the arcs after
                // those already used above, use their extents without the 0.25 addition, and spawn
                // with rotation 0.
                ChunkHelper.GetInteractablesToSpawnOnChunk(chunkEntityHandle, worldGenerationDbRo, scriptableObjectDb,
                    globalGameData, assetLibrary, interactableEntryData);
                foreach (var interactableData in interactableEntryData)
                {
                    InteractableHelper.SpawnInteractable(
                        TempCalcEndCombatRewardSpawnLocWorldPos(combatZoneRadius, combatZonePosition, minSpawnRadius, maxSpawnRadius,
                            interactableData.GetCollisionData().Extents.ToFixVec3().GetMagnitude(), ref numInteractablesSpawned), Fix.Zero, 
                        interactableData.Guid, string.Empty, string.Empty, CurrencyType.NONE, EntityHandle.InvalidEntity, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // loot to spawn on victory
                if (combatZoneDb.TryGetCombatStateRo(zoneEntHandle, out var combatState))
                {
                    // An empty lootId or one that is not a LootTableData skips loot; generation
                    // happens at the zone's board position with no source entity.
                    var lootId = combatZoneDb.GetLootToSpawnOnVictory(zoneEntHandle);
                    var worldPositionBeneath = worldBoardDb.GetEntityPosition(zoneEntHandle);
                    if (!string.IsNullOrEmpty(lootId) && assetLibrary.TryGetData<LootTableData>(lootId, out var asset))
                    {
                        GenerateLootHelper.GeneratePlayerSpecificLoot(worldPositionBeneath, asset.Guid, EntityHandle.InvalidEntity,
                            worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }

            // Spawn near the next predefined reward location on the fence arc, falling back to the reward spawn center
            FixVec2 TempCalcEndCombatRewardSpawnLocWorldPos(Fix combatZoneRadius, FixVec2 combatZonePos, 
                Fix minSpawnRadius, Fix maxSpawnRadius, Fix collisionRadius, ref int spawnIndex)
            {
                // Captures rewardSpawnCenter, globalGameData, rng and the physics and navigation
                // views of the enclosing method. spawnIndex advances only when an arc exists for
                // it; once the configured arcs run out, every later spawn centres on the zone
                // position. Example: 2 arcs and 3 interactables use arcs 0 and 1, then the zone
                // centre.
                var rewardSpawnPosition = rewardSpawnCenter;
                var arcs = globalGameData.EndCombatRewardsSpawnLocations;

                if (arcs.Count > spawnIndex)
                {
                    var arc = arcs[spawnIndex];
                    // The arc's X and Y, with the fence radius, are turned into an offset by
                    // CombatEngineHelper and added to the zone position.
                    rewardSpawnPosition = CombatEngineHelper.GetArcToWorldPosition(arc.X, arc.Y, combatZoneRadius) + combatZonePos;
                    ++spawnIndex;
                }
                
                return RandomPositionHelper.RandomNavigablePointInCircle(
                    "Spawn Combat Reward Interactables",
                    rewardSpawnPosition,
                    minSpawnRadius, maxSpawnRadius, collisionRadius, rng, physicsRo, navigationRo, true);
            }
        }

        /// <summary>
        /// Adds one stage record per configured update, all at the zone position and credited to
        /// the given unit. HandleCombatVictory calls it once per feedback player, so each update is
        /// added once per player.
        /// </summary>
        public static void UpdateStageRecordForCombatResolution(WorldEngine worldEngine,
            WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges, EntityHandle sourceEntityHandle, CombatZoneDB combatZoneDB, EntityHandle zoneEntHandle,
            FixVec2 zonePos)
        {
            var stageRecordPosition = zonePos;

            foreach (var encounterUpdate in combatZoneDB.GetStageRecordUpdates(zoneEntHandle))
            {
                StageRecordHelper.AddStageRecord(sourceEntityHandle, encounterUpdate.StageRecordVariable, stageRecordPosition, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Applies the zone's win-time player record updates to one player.
        /// </summary>
        public static void UpdatePlayerRecordForCombatResolution(EntityHandle playerHandle,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges, CombatZoneDB combatZoneDB, EntityHandle zoneEntHandle)
        {
            foreach (var encounterUpdate in combatZoneDB.GetPlayerRecordUpdates(zoneEntHandle))
            {
                PlayerRecordHelper.UpdatePlayerRecord(playerHandle, encounterUpdate, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Loss counterpart: applies the updates configured for defeat.
        /// </summary>
        public static void UpdatePlayerRecordForCombatLoss(EntityHandle playerHandle,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges, CombatZoneDB combatZoneDB, EntityHandle zoneEntHandle)
        {
            foreach (var encounterUpdate in combatZoneDB.GetPlayerRecordUpdatesOnLoss(zoneEntHandle))
            {
                PlayerRecordHelper.UpdatePlayerRecord(playerHandle, encounterUpdate, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Spawns the special boss route exit portal on the chunk containing the objective bit
        /// </summary>
        public static void SpawnExitPortal(WorldEngine worldEngine, WorldState worldState,
            WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
        {
            var rng = worldState.GetRNG();
            var physicsRo = worldState.GetPhysicsRo();
            var navigationRo = worldEngine.GetNavigationRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var stageRecordDb = worldState.GetStageRecordDB();

            // Placement order: the exit portal position of the chunk containing the last record
            // updater's position; failing that, a random navigable point around that position, or
            // around the origin when there is no updater position, in which case the warning below
            // is logged.
            var recordLastPositionNullable = stageRecordDb.GetPositionOfLastRecordUpdater();
            if (!recordLastPositionNullable.HasValue)
            {
                Log.Warning(LogGroups.Gameplay, "Could not find the record update that triggered the spawn portal. Spawning it near the world origin.");
            }

            var exitPortalVoteData = globalGameData.GetObjectiveHubPortal();
            var exitPortalWorldPosition = default(FixVec2?);

            if (recordLastPositionNullable.HasValue)
            {
                exitPortalWorldPosition = ChunkHelper.GetChunkExitPortalWorldPosition(ChunkHelper.ChunkContainingPosition(recordLastPositionNullable.Value, worldState.GetWorldGenerationDBRo(), worldState.GetWorldBoardDBRo(), worldState.GetScriptableObjectDBRo(), assetLibrary), worldState.GetWorldGenerationDBRo(), worldState.GetWorldBoardDBRo(), worldState.GetScriptableObjectDBRo(), assetLibrary);
            }

            FixVec2 objectivePortalWorldPosition;
            if (exitPortalWorldPosition.HasValue && exitPortalWorldPosition.HasValue)
            {
                objectivePortalWorldPosition = exitPortalWorldPosition.Value;
            }
            else
            {
                var lastRecordPosition = recordLastPositionNullable ?? FixVec2.Zero;
                objectivePortalWorldPosition = RandomPositionHelper.RandomNavigablePointInCircle("Spawn Exit Portal",
                    lastRecordPosition,
                    globalGameData.GetObjectivePortalRadiusMinMax().minRange.ToFix(),
                    globalGameData.GetObjectivePortalRadiusMinMax().maxRange.ToFix(),
                    exitPortalVoteData.GetCollisionData().Extents.ToFixVec3().GetMagnitude(), rng, physicsRo,
                    navigationRo, false);
            }
            
            // The portal is spawned with rotation 0, no currency and no source entity.
            InteractableHelper.SpawnInteractable(objectivePortalWorldPosition, Fix.Zero, exitPortalVoteData.Guid,
                String.Empty, String.Empty,
                CurrencyType.NONE, EntityHandle.InvalidEntity, worldEngine, worldState, assetLibrary,
                worldStateChanges);
        }   
        
        /// <summary>
        /// A boss in the zone decides alone: the battle is won exactly when that boss is dead,
        /// regardless of other enemies or waves. Without a boss, all waves must have spawned and no
        /// enemy that counts as an objective may be alive and not near death. Enemies whose unit
        /// data can't be loaded never block the win. Example: 2 of 3 waves spawned gives false.
        /// </summary>
        public static bool IsWinConditionMet(EntityHandle zoneEntHandle, CombatZoneDB.IReadonly combatZoneDbRo, UnitCombatDB.IReadonly unitCombatDbRo, 
            ScriptableObjectDB.IReadonly scriptableObjectDBRo, AssetLibrary assetLibrary)
        {
            if (TryGetObjectiveEnemy(zoneEntHandle, unitCombatDbRo, out var objectEntityHandle))
            {
                return unitCombatDbRo.GetIsDead(objectEntityHandle);
            }

            var numEnemiesSpawned = combatZoneDbRo.GetNumEnemyWavesSpawned(zoneEntHandle);
            var waves = combatZoneDbRo.GetEnemyWaves(zoneEntHandle);
            if (numEnemiesSpawned < waves.Count)
            {
                return false;
            }
            
            // Near-death enemies already count as beaten here, as do enemies flagged
            // IsNotObjective.
            foreach (var unitEntHandle in unitCombatDbRo.GetUnitsInCombatZone(zoneEntHandle, Team.Enemy, false, true))
            {
                if (CombatEngineHelper.TryGetUnitData(unitEntHandle, scriptableObjectDBRo, assetLibrary, out var unitData)
                    && !unitData.IsNotObjective
                    && !unitCombatDbRo.GetIsDead(unitEntHandle)
                    && !unitCombatDbRo.GetIsNearDeath(unitEntHandle))
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Sums one functional stat over every enemy in the zone, dead ones included, that is dead
        /// or near death; a unit that is both is counted once.
        /// </summary>
        public static int GetTotalDeadEnemyValue(EntityHandle zoneEntHandle, UnitCombatDB.IReadonly unitCombatDBRo)
        {
            var totalKillValue = 0;
            foreach (var unitEntHandle in unitCombatDBRo.GetUnitsInCombatZoneIncludingDead(zoneEntHandle, Team.Enemy))
            {
                if (unitCombatDBRo.GetIsDead(unitEntHandle) || unitCombatDBRo.GetIsNearDeath(unitEntHandle))
                {
                    totalKillValue += unitCombatDBRo.GetFunctionalStat(unitEntHandle, "713brG5P");
                }
            }

            return totalKillValue;
        }

        /// <summary>
        /// Sums the same stat over near-death enemies only, so this total is also contained in
        /// GetTotalDeadEnemyValue's total.
        /// </summary>
        public static int GetTotalNearDeadEnemyValue(EntityHandle zoneEntHandle, UnitCombatDB.IReadonly unitCombatDBRo)
        {
            var totalNearDeadValue = 0;
            foreach (var unitEntHandle in unitCombatDBRo.GetUnitsInCombatZoneIncludingDead(zoneEntHandle, Team.Enemy))
            {
                if (unitCombatDBRo.GetIsNearDeath(unitEntHandle))
                {
                    totalNearDeadValue += unitCombatDBRo.GetFunctionalStat(unitEntHandle, "713brG5P");
                }
            }

            return totalNearDeadValue;
        }

        /// <summary>
        /// Picks the first boss in the zone, dead or alive; a single handle is returned even if
        /// several bosses are present.
        /// </summary>
        public static bool TryGetObjectiveEnemy(EntityHandle zoneEntHandle, UnitCombatDB.IReadonly unitCombatDBRo, out EntityHandle objectiveEntityHandle)
        {
            objectiveEntityHandle = EntityHandle.InvalidEntity;
            foreach (var unitEntHandle in unitCombatDBRo.GetUnitsInCombatZoneIncludingDead(zoneEntHandle, Team.Enemy))
            {
                if (unitCombatDBRo.GetIsBoss(unitEntHandle))
                {
                    objectiveEntityHandle = unitEntHandle;
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// team is a flag set: a unit counts when its team is one of the flags in team, e.g.
        /// Friendly|Enemy counts both sides. Returns the living count and outputs the total
        /// counted, dead included. Example: 4 friendly units in the zone with 1 dead returns 3 and
        /// outputs 4.
        /// </summary>
        public static int CountAliveUnitsInCombatZone(EntityHandle zoneEntHandle, Team team, UnitCombatDB.IReadonly unitCombatDBRo, out int totalUnitsCount)
        {
            var numberOfAlivePlayers = 0;
            var countOfUnits = 0;
            foreach (var unitEntHandle in unitCombatDBRo.GetUnits())
            {
                if (unitCombatDBRo.GetCombatZoneEntityHandle(unitEntHandle) == zoneEntHandle
                    && team.HasFlag(unitCombatDBRo.GetTeam(unitEntHandle)))
                {
                    ++countOfUnits;
                    
                    if (!unitCombatDBRo.GetIsDead(unitEntHandle))
                    {
                        numberOfAlivePlayers++;
                    }
                }
            }

            totalUnitsCount = countOfUnits;
            return numberOfAlivePlayers;
        }

        /// <summary>
        /// Moves the unit on the board, then snaps the result onto the nav mesh instance containing
        /// the start point, searching within 0.5. The snapped point is accepted and written unless
        /// backward movement is disallowed and the snap reverses the intended direction. Any
        /// failure, whether the board move is refused, no instance or nav point is found, or the
        /// snap goes backward, puts the unit back at its start position and returns false.
        /// </summary>
        public static bool MoveEntityPosition(EntityHandle entHandle, FixVec2 moveToPos, Fix deltaTime, bool isBackwardMovementAllowed, WorldStateNavigation.IReadonly navigationRo, WorldBoardDB worldBoardDB, out FixVec2 moveToPosResult, List<EntityHandle> contactResults = null)
        {
            var startPos = worldBoardDB.GetEntityPosition(entHandle);
            if(worldBoardDB.MoveEntityPosition(entHandle, moveToPos, deltaTime, out moveToPosResult, contactResults))
            {
                if(navigationRo.TryGetNavMeshInstanceWithPointInBounds(startPos, out var nmiEntHandle))
                {
                    var iLimit = new Fix(0.5f);
                    if(navigationRo.GetClosestPointOnNavMesh(nmiEntHandle, moveToPosResult, iLimit, out var closestNavMeshXY))
                    {
                        if (isBackwardMovementAllowed || !IsBackwardMovement(startPos, moveToPos, closestNavMeshXY))
                        {
                            moveToPosResult = closestNavMeshXY;
                            worldBoardDB.SetEntityPosition(entHandle, moveToPosResult);
                            return true;
                        }
                    }
                }
            }

            moveToPosResult = startPos;
            worldBoardDB.SetEntityPosition(entHandle, moveToPosResult);
            return false;
        }

        /// <summary>
        /// Backward means the actual displacement points away from the desired one, i.e. their dot
        /// product is negative. Example: start (0,0), desired (1,0), actual (−0.2,0.1) gives −0.2,
        /// backward; actual (0,0.3) gives 0, not backward.
        /// </summary>
        static bool IsBackwardMovement(FixVec2 startPos, FixVec2 desiredEndPos, FixVec2 actualEndPos)
        {
            return (desiredEndPos - startPos).Dot(actualEndPos - startPos) < Fix.Zero;
        }

        /// <summary>
        /// Read-only twin of MoveEntityPosition: nothing is written to the board, no backward check
        /// is applied, and the nav-mesh query is not limited to the instance found at the start
        /// point, which only has to exist. On failure the result is startPos.
        /// </summary>
        public static bool TestMoveEntityPosition(EntityHandle entHandle, FixVec2 startPos, FixVec2 moveToPos, Fix deltaTime, WorldStateNavigation.IReadonly navigationRo, WorldBoardDB.IReadonly worldBoardDB, out FixVec2 moveToPosResult, List<EntityHandle> contactResults = null)
        {
            if(worldBoardDB.TestMoveEntityPosition(entHandle, startPos, moveToPos, deltaTime, out moveToPosResult, contactResults))
            {
                if(navigationRo.TryGetNavMeshInstanceWithPointInBounds(startPos, out var nmiEntHandle))
                {
                    var iLimit = new Fix(0.5f);
                    if(navigationRo.GetClosestPointOnNavMesh(moveToPosResult, iLimit, out var closestNavMeshXY))
                    {
                        moveToPosResult = closestNavMeshXY;
                        return true;
                    }
                }
            }

            moveToPosResult = startPos;
            return false;
        }

        /// <summary>
        /// Asks fnGetDesiredSpawnPoint for candidates 0 to numTries − 1 and returns the first that
        /// passes every enabled test; a numTries of 0 or less fails at once with FixVec2.Zero.
        /// Tests in order: the candidate's fence zone must be the requested zone, optionally within
        /// the configured max distance from the zone centre, optionally exactly on the nav mesh,
        /// and optionally clear of living units.
        /// </summary>
        public static bool TryToFindAUnitSpawnPosition(out FixVec2 spawnPointResult, Fix unitRadius, EntityHandle withinCombatZoneHandle, 
            int numTries, WorldStateNavigation.IReadonly navigationRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, 
            Func<int, FixVec2> fnGetDesiredSpawnPoint, 
            bool mustBeAbleToPathToPoint = true, bool mustNotCollideWithAnyPhysics = true, bool respectMaxDistanceFromCombatCenter = false,
            EntityHandle? spawningUnit = null)
        {
            var entityDbRo = worldStateRo.GetEntityDBRo();
            var worldBoardDb = worldStateRo.GetWorldBoardDBRo();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            
            var physicsRo = worldStateRo.GetPhysicsRo();
            for (var i = 0; i < numTries; ++i)
            {
                var spawnPoint = fnGetDesiredSpawnPoint(i);
                if (withinCombatZoneHandle.IsValid)
                {
                    // GetCombatZoneContainingPoint returns the first matching zone, so where
                    // fences overlap, a point inside the requested zone is rejected when another
                    // zone comes first.
                    var combatZoneFenceHandle = GetCombatZoneContainingPoint(spawnPoint, worldStateRo.GetCombatZoneDBRo(), worldStateRo.GetWorldBoardDBRo(), CombatZone.CombatZoneRadius.FenceRadius);
                    if (withinCombatZoneHandle != combatZoneFenceHandle)
                    {
                        continue;
                    }

                    if (respectMaxDistanceFromCombatCenter)
                    {
                        var combatZonePos = worldBoardDb.GetEntityPosition(withinCombatZoneHandle);
                        var displacementFromZone = spawnPoint - combatZonePos;
                        if (displacementFromZone.GetMagnitude() > globalGameData.EnemyBalanceData.SpawnDistanceMaxAllowedFromCenter)
                        {
                            continue;
                        }
                    }
                }

                // With a search limit of zero the closest nav-mesh point must equal the candidate
                // exactly, so off-mesh candidates are rejected rather than snapped.
                if(!mustBeAbleToPathToPoint || navigationRo.GetClosestPointOnNavMesh(spawnPoint, Fix.Zero, out var closestNavMeshXY) && closestNavMeshXY == spawnPoint)
                {
                    if (mustNotCollideWithAnyPhysics)
                    {
                        var currPointCollidesWithSomething = false;
                        var overlapResults = new List<EntityHandle>();
                        // Only overlapping live Units block a candidate; other colliders, dead
                        // units, colliders no unit may touch, colliders the spawning unit can't
                        // collide with, and the spawning unit itself are ignored. A new result
                        // list is allocated per try.
                        physicsRo.OverlapSphereCollision2D(spawnPoint, unitRadius, overlapResults);
                        foreach (var handle in overlapResults)
                        {
                            // Ignore obstacle collision if units can't collide with it
                            if (!worldBoardDb.HasCollisionFilterButZeroUnitsAllowedToCollide(handle)
                                // And if the unit can collide with the other obstacle
                                && (!spawningUnit.HasValue || worldBoardDb.CanCollideWithEntity(spawningUnit.Value, handle)))
                            {
                                if(spawningUnit.HasValue && spawningUnit.Value == handle)
                                {
                                    // Should not hit self but playing it safe
                                    continue;
                                }

                                if (entityDbRo.GetEntityType(handle) == EntityType.Unit
                                    && !worldStateRo.GetUnitCombatDBRo().GetIsDead(handle))
                                {
                                    // Check if there is a non-dead unit in the way of the spawn
                                    currPointCollidesWithSomething = true;
                                    break;
                                }
                            }
                        }

                        if (currPointCollidesWithSomething)
                        {
                            continue;
                        }
                    }
                    spawnPointResult = spawnPoint;
                    return true;
                }
            }
            
            spawnPointResult = FixVec2.Zero;
            return false;
        }

        /// <summary>
        /// Returns the first zone, in GetCombatZones order, whose battle is lost, with
        /// InvalidEntity and false when none is.
        /// </summary>
        public static bool HasLostRun(
            CombatZoneDB.IReadonly combatZoneDBRo,
            UnitCombatDB.IReadonly unitCombatDBRo,
            out EntityHandle lostCombatZoneEntHandle)
        {
            foreach (var encounterEntHandle in combatZoneDBRo.GetCombatZones())
            {
                if (HasLostBattle(encounterEntHandle, unitCombatDBRo))
                {
                    lostCombatZoneEntHandle = encounterEntHandle;
                    return true;
                }
            }

            lostCombatZoneEntHandle = EntityHandle.InvalidEntity;
            return false;
        }

        /// <summary>
        /// Lost when at least one friendly unit is in the zone and every one of them is permanently
        /// dead; dead units that are not permanently dead still count as alive. An empty zone is
        /// not lost. Example: 3 players with 2 permanently dead is not lost. The team test asks
        /// whether Friendly contains the unit's team flags.
        /// </summary>
        public static bool HasLostBattle(EntityHandle zoneEntHandle, UnitCombatDB.IReadonly unitCombatDBRo)
        {
            var numberOfAlivePlayers = 0;
            var numberOfPlayers = 0;

            foreach (var unitEntHandle in unitCombatDBRo.GetUnits())
            {
                if (unitCombatDBRo.GetCombatZoneEntityHandle(unitEntHandle) == zoneEntHandle
                    && Team.Friendly.HasFlag(unitCombatDBRo.GetTeam(unitEntHandle)))
                {
                    ++numberOfPlayers;
                    
                    if (!unitCombatDBRo.IsPermanentlyDead(unitEntHandle))
                    {
                        numberOfAlivePlayers++;
                    }
                }
            }

            return numberOfPlayers > 0 && numberOfAlivePlayers == 0;
        }

        /// <summary>
        /// Builds a comma-separated list of the runtime type names of each world state system that
        /// holds the entity, in the order GetSystemsRo returns them; an entity held by none gives
        /// an empty string. Example: two systems of types A and B give "A, B".
        /// </summary>
        public static string GetEntityDbsString(WorldState.IReadonly worldStateRo, EntityHandle entityHandle)
        {
            var stringBuilder = new StringBuilder();
            
            foreach (var worldStateSystem in worldStateRo.GetSystemsRo())
            {
                if (worldStateSystem.GetHasEntity(entityHandle))
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(", ");
                    }
                    
                    stringBuilder.Append(worldStateSystem.GetType().Name);
                }
            }

            return stringBuilder.ToString();
        }
    }
}
