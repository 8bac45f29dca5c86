/*
 * Creates, removes, places and activates pickup entities in the deterministic fixed-point world
 * simulation. Spawning and removal change the pickup database and record a matching world-state
 * change, so the recorded changes mirror the simulation. Placement samples random points around a
 * target and filters them by navmesh, combat zone, occupied circles and physics overlaps.
 * Activation records the activation, plays the pickup's ability from the pickup's combat zone and
 * updates the player's record. CanActivatePickup is the read-only gate that says when a player may
 * activate a pickup.
 */
using FixedPointy;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using static LansaLix.Ares.WorldStatePhysics;

namespace LansaLix.Ares
{
    public static class PickupHelper
    {
        /// <summary>
        /// AddPickup builds the entity and reports the pickup data and the owning combat zone
        /// through out parameters, and both go into the recorded change. The recorded position is
        /// worldPosition; worldPositionOrigin is only passed to AddPickup.
        /// </summary>
        public static EntityHandle SpawnPickup(EntityHandle creatorUnitHandle, FixVec2 worldPositionOrigin, FixVec2 worldPosition, Fix rotation, string scriptableObjectGuid, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var pickupHandle = EntityDBHelpers.AddPickup(worldState, assetLibrary, creatorUnitHandle, worldPositionOrigin, worldPosition, rotation, scriptableObjectGuid, out var pickupData, out var combatZoneHandle);

            // The change is recorded only after AddPickup returns, so it carries the handle, data
            // and combat zone produced by that call.
            worldStateChanges.Add(new WorldStateChangePickupAdded(pickupData, pickupHandle, combatZoneHandle, worldPosition, rotation));

            return pickupHandle;
        }

        /// <summary>
        /// Removal is a flag on the pickup database, not deletion of the entity, and it records a
        /// removal change with an id from the engine.
        /// </summary>
        public static void RemovePickup(EntityHandle pickupHandle, PickupDB pickupDb, WorldEngine worldEngine, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, pickupHandle.IsValid, "Expected pickupHandle to be valid");

            // A second call on the same pickup does nothing, because isRemoved is already true. A
            // handle unknown to the database also does nothing, because TryGetIsRemoved fails.
            // Either way no duplicate removal change is recorded.
            if (pickupDb.TryGetIsRemoved(pickupHandle, out bool isRemoved) && !isRemoved)
            {
                pickupDb.SetIsRemoved(pickupHandle, true);

                worldStateChanges.Add(new WorldStateChangePickupRemoved(pickupHandle, worldEngine.CreateWscId(typeof(WorldStateChangePickupRemoved))));
            }
        }

        /// <summary>
        /// Tries up to 40 random candidates at a distance in minRange..maxRange from targetPos. It
        /// returns true with the first candidate that is on the navmesh, inside combatZoneHandle's
        /// fence and clear of every blocker. If none is clear, it returns true with the last
        /// in-zone candidate even though that candidate overlaps something. It returns false with
        /// spawnPosResult equal to targetPos only when no sample landed in the zone.
        /// </summary>
        public static bool TryFindPickupSpawnPoint(Fix minRange, Fix maxRange, FixVec2 targetPos, Fix pickupRadius, EntityHandle combatZoneHandle, RNG rng, bool ignoreOccupiedSpaces, WorldEngine worldEngine, WorldState worldState, out FixVec2 spawnPosResult)
        {
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            IReadonly physicsRo = worldState.GetPhysicsRo();
            WorldStateNavigation.IReadonly navigationRo = worldEngine.GetNavigationRo();
            PickupDB.IReadonly pickupDbRo = worldState.GetPickupDBRo();

            //ensure a non-zero distance
            maxRange = FixMath.Max(maxRange, Fix.One);

            bool foundPoint = false;
            // The out value starts as targetPos, so a false return still hands back a defined
            // position.
            spawnPosResult = targetPos;

            // The pooled list goes back to the pool when the method returns, including on the
            // early return inside the loop.
            using var occupiedSpacesScope = GenericPools.GetList(out List<UnitOccupiedSpace> occupiedSpaces);

            // Only friendly units in this combat zone count as occupied, each as a circle of its
            // movement radius around its current position.
            var allFriendlyUnits = unitCombatDbRo.GetUnitsInCombatZone(combatZoneHandle, Team.Friendly);
            foreach (var unit in allFriendlyUnits)
            {
                Fix unitRadius = unitCombatDbRo.GetMovementRadius(unit);
                FixVec2 unitPos = worldBoardDbRo.GetEntityPosition(unit);
                UnitOccupiedSpace space = new UnitOccupiedSpace(unit, unitPos, unitRadius);
                occupiedSpaces.Add(space);
            }

            // Existing pickups in the zone are treated as occupied circles of radius one, so a new
            // pickup keeps its distance from them.
            var allPickupsInZone = pickupDbRo.GetPickupsInCombatZone(combatZoneHandle);
            foreach (var pickup in allPickupsInZone)
            {
                //for now, craft an occupied space around the pickup in order to check placement
                FixVec2 pickupPos = worldBoardDbRo.GetEntityPosition(pickup);
                UnitOccupiedSpace space = new UnitOccupiedSpace(pickup, pickupPos, Fix.One);
                occupiedSpaces.Add(space);
            }

            // With a fixed attempt count the search always ends, and the result comes only from
            // the RNG passed in, which keeps the search deterministic for a given RNG state.
            const int choosePositionAttempts = 40;
            for (int i = 0; i < choosePositionAttempts; i++)
            {
                FixVec2 randomDirection = rng.NextFixVec2();
                // For example, with minRange 0, maxRange 4 and NextFix returning one half, the
                // distance is 0 + 0.5 * 4 = 2. maxRange was raised to at least one above, so the
                // span is never zero unless minRange is also one.
                Fix randomDistance = minRange + rng.NextFix() * (maxRange - minRange);

                //generate a random position
                FixVec2 potentialPos = targetPos + randomDirection * randomDistance;

                //ensure the position is within walkable space
                if (navigationRo.GetClosestPointOnNavMesh(potentialPos, Fix.Zero, out _))
                {
                    // A candidate counts only if the combat zone found at that point, tested
                    // against fence radius, is the same zone that was asked for. A point in
                    // another zone or in no zone is skipped entirely.
                    var foundCombatZone = WorldEngineHelper.GetCombatZoneContainingPoint(potentialPos, combatZoneDbRo, worldBoardDbRo, CombatZone.CombatZoneRadius.FenceRadius);

                    if (combatZoneHandle == foundCombatZone)
                    {
                        //ensure the position does not overlap any occupied spaces
                        bool overlapsOccupiedSpaces = false;
                        // ignoreOccupiedSpaces skips only the unit and pickup circles; the physics
                        // overlap test below still runs for every candidate.
                        if (!ignoreOccupiedSpaces)
                        {
                            foreach (UnitOccupiedSpace space in occupiedSpaces)
                            {
                                if (space.OverlapsUnit(potentialPos, pickupRadius))
                                {
                                    overlapsOccupiedSpaces = true;
                                    break;
                                }
                            }
                        }

                        //ensure the position does not overlap objects
                        List<EntityHandle> query = new();
                        // The physics probe uses a fixed radius of one half around the candidate,
                        // not pickupRadius.
                        Fix averageRadius = Fix.Ratio(1, 2);
                        physicsRo.OverlapSphereCollision2D(potentialPos, averageRadius, query);
                        if (query.Count > 0)
                        {
                            foreach (EntityHandle entity in query)
                            {
                                // An overlapping entity blocks the spot unless its collision
                                // filter flags can be read and include Disabled. Entities with no
                                // readable flags therefore count as blockers.
                                if (!physicsRo.TryGetEntityCollisionFilterFlags(entity, out CollisionFilterFlags flags) ||
                                    !flags.HasFlag(CollisionFilterFlags.Disabled))
                                {
                                    overlapsOccupiedSpaces = true;
                                    break;
                                }
                            }
                        }

                        // The candidate is stored before the clear-space test, so a blocked
                        // in-zone point stays as the fallback result while the later attempts run.
                        spawnPosResult = potentialPos;
                        foundPoint = true;

                        // A clear candidate ends the search at once; a blocked one lets the loop
                        // go on, and a later in-zone sample replaces the stored fallback.
                        if (!overlapsOccupiedSpaces)
                        {
                            return foundPoint;
                        }
                    }
                }
            }

            // Reached after all 40 attempts: true means spawnPosResult holds the last in-zone
            // candidate, which overlapped something; false means no candidate was in the zone.
            return foundPoint;
        }

        /// <summary>
        /// If the pickup's asset guid or its PickupData cannot be found, the method returns without
        /// recording anything or changing state. It does not mark the pickup removed; RemovePickup
        /// does that.
        /// </summary>
        public static void ActivatePickup(EntityHandle playerUnitHandle, EntityHandle pickupHandle, FixVec2 playerPos, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            PickupDB pickupDb = worldState.GetPickupDB();

            //If we don't have a pickup data, something is wrong and we need to gracefully fail
            if (worldState.GetScriptableObjectDBRo().TryGetGuid(pickupHandle, out string pickupDataGuid) && assetLibrary.TryGetData(pickupDataGuid, out PickupData pickupData))
            {
                // The activation change is recorded before the ability plays and the record update
                // runs, so it comes before any changes those calls add.
                worldStateChanges.Add(new WorldStateChangePickupActivated(playerUnitHandle, pickupHandle, pickupData));

                // A pickup with no stored combat zone still activates, and InvalidEntity is passed
                // as its zone.
                EntityHandle pickupCombatZoneHandle = pickupDb.TryGetCombatZoneHandle(pickupHandle, out EntityHandle foundCombatZoneHandle) ? foundCombatZoneHandle : EntityHandle.InvalidEntity;
                //Activate any abilities tied to pickup
                AbilityDBHelper.PlayAbilityForNonUnitWithoutCost(pickupHandle, pickupCombatZoneHandle, pickupData.AbilityTriggeredOnClick, playerPos, playerUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

                //Update Player's record 
                PlayerRecordHelper.UpdatePlayerRecordForPickup(playerUnitHandle, pickupData, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Every test must pass: both entities exist, the pickup is not flagged removed, both share
        /// the same combat zone, that zone is in the player-turn phase, and the player has not
        /// ended its turn. A pickup or zone with missing data yields false.
        /// </summary>
        public static bool CanActivatePickup(EntityHandle playerUnitHandle, EntityHandle pickupHandle, PickupDB.IReadonly pickupDbRo, UnitCombatDB.IReadonly unitCombatDbRo, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            bool canActivatePickup = false;
            if (unitCombatDbRo.GetHasEntity(playerUnitHandle) &&
                pickupDbRo.GetHasEntity(pickupHandle) &&
                pickupDbRo.TryGetIsRemoved(pickupHandle, out bool isRemoved) && !isRemoved)
            {
                EntityHandle playerCombatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(playerUnitHandle);
                // The tests are short-circuited in this order, so the combat state is read only
                // after the two zone handles have matched.
                if (pickupDbRo.TryGetCombatZoneHandle(pickupHandle, out EntityHandle foundCombatZoneHandle) &&
                    playerCombatZoneHandle == foundCombatZoneHandle &&
                    combatZoneDbRo.TryGetCombatStateRo(playerCombatZoneHandle, out CombatState.IReadonly combatStateRo) &&
                    combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase() == TurnPhase.PlayerTurn &&
                    !unitCombatDbRo.GetHasEndedTurnState(playerUnitHandle))
                {
                    canActivatePickup = true;
                }
            }
            return canActivatePickup;
        }
    }
}
