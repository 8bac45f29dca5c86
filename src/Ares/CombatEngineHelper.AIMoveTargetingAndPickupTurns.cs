/*
 * Chooses where AI-controlled combat units move or aim, and keeps per-pickup turn counters in a
 * combat zone. PickMovementTarget gathers candidate units by team alignment (and by behavior type
 * when seeking), lets GetFilteredTarget choose one, then either accepts at once or calls
 * GetHighestScoringMovePosition, which samples a grid of points within the mover's reach and keeps
 * the best-scoring point that has a nav path. That scoring uses
 * CheckIfGlobalPathToTargetLeavesAllowedRange to find where the full path to the target crosses
 * the reach circle. GetHighestScoringTargetPosition samples points around an ability's desired
 * target in the same way. The pickup methods advance spawn-age and removal countdowns and remove
 * pickups whose countdown has run out.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using FixedPointy;
using LansaLix.SharedDataLoader;
using Unity.Mathematics;

namespace LansaLix.Ares
{
	public static partial class CombatEngineHelper
	{
		/// <summary>
		/// Returns true when a target unit was found and the move was either accepted as is or
		/// given a scored destination. movePath is cleared first and is filled only by
		/// GetHighestScoringMovePosition, so a true result on the early-accept branch leaves
		/// movePath empty.
		/// </summary>
		private static bool PickMovementTarget(EntityHandle movingUnitEntHandle, AIActionDataWrapper selectedAction,
			AIMovementData? selectedMovement, AIMovementBehavior? aIMovementBehavior,
			bool canFlee, Team movingUnitTeam, FixVec2 movingUnitCurrentPos, Fix movingUnitCollisionRadius,
			FixVec2 combatZonePosition, Fix combatZoneRadius,
			IReadOnlyList<UnitOccupiedSpace> existingUnitOccupiedSpaces, IReadOnlyList<UnitOccupiedSpace> existingThreatOccupiedSpaces,
			IReadOnlyList<UnitOccupiedSpace> completedTurnOccupiedSpaces,
			WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
			List<FixVec2> movePath)
		{
			var didSuccessfullyPickTargetPos = false;
			movePath.Clear();

			var unitCombatDB = worldState.GetUnitCombatDB();
			var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			var worldBoardDbRo = worldState.GetWorldBoardDBRo();
			var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();

			// Advancing the unit's personal seed on each call gives every pick a fresh but
			// reproducible random stream, which the Random target filter draws from.
			var rng = new RNG(unitCombatDB.IncrementPersonalRngSeed(movingUnitEntHandle));

			var targetUnitTeamFilter = selectedAction.GetTargetUnitTeamFilter();

			// Determine all potential target positions
			List<Target> potentialTargets = new List<Target>(unitCombatDB.GetNumUnits());
			// Computed once before the loop because it depends on the whole unit set rather than
			// on any single candidate.
			var combatZoneBlightRadius = BlightHelper.GetInverseCombatZoneBlightRadius(unitCombatDB.GetUnits(), worldState, assetLibrary);
			foreach (var unitEntityHandle in unitCombatDB.GetUnits())
			{
				// Dead and pre-spawned units are never candidates, whatever team filter applies.
				if (unitCombatDB.IsPermanentlyDead(unitEntityHandle)) continue;
				if (unitCombatDB.IsPreSpawned(unitEntityHandle)) continue;

				var targetTeam = unitCombatDB.GetTeam(unitEntityHandle);
				var teamAlignment = TeamAlignmentHelper.GetTeamAlignment(movingUnitTeam, targetTeam);
				// The alignment is a flag set, so a unit qualifies when it shares at least one
				// flag with the action's filter.
				if ((teamAlignment & targetUnitTeamFilter) == TeamAlignment.None) continue;

				var unitPos = worldBoardDbRo.GetEntityPosition(unitEntityHandle);
				// In SeekTarget mode only units whose unit data has the requested AI behavior type
				// become candidates. Units whose data cannot be loaded are dropped in this mode
				// but kept in every other mode.
				if (selectedMovement.GetAIStateMovementBehaviorFlag() == AIStateMovementBehaviorFlag.SeekTarget)
				{
					if (TryGetUnitData(unitEntityHandle, scriptableObjectDbRo, assetLibrary, out UnitData unitData))
					{
						if (selectedMovement.AiMovementBehaviorTarget == unitData.AIBehaviorType)
						{
							potentialTargets.Add(new Target
							{
								position = unitPos,
								distanceSquared = (unitPos - movingUnitCurrentPos).GetSqrMagnitude()
							});
						}
					}
				}
				else
				{
					potentialTargets.Add(new Target
					{
						position = unitPos,
						distanceSquared = (unitPos - movingUnitCurrentPos).GetSqrMagnitude()
					});
					
				}
			}

			// Pick target position based on filter
			var targetPositionFilter = selectedAction.GetTargetUnitPositionFilter();
			// Candidates are compared by squared distance from the mover, so no square roots are
			// needed when choosing the closest or farthest.
			if (GetFilteredTarget(targetPositionFilter, potentialTargets, rng, out var targetUnitEntityHandle, out var targetUnitPos))
			{
				// The target unit is valid, now attempt to move towards it
				var movingUnitMovementRadius = unitCombatDB.GetMovementRadius(movingUnitEntHandle);
				var preferredDistance = selectedMovement.GetPreferredDistance();

				// This is the mover's full reach for the turn. It bounds the sampling grid, while
				// the movement radius read above feeds only the early-accept test.
				var maxDistance = AIMoveHelper.GetUnitMaxMoveDistance(movingUnitEntHandle, unitCombatDB, globalGameData);
				var distanceBetweenPoints = (targetUnitPos - movingUnitCurrentPos).GetMagnitude();


				var sqrDistFromCombatZonePosOrigin = (movingUnitCurrentPos - combatZonePosition).GetSqrMagnitude();
				var blightRadiusSqr = combatZoneBlightRadius * combatZoneBlightRadius;
				// A unit is in the blight ring when it stands farther from the combat zone centre
				// than the blight radius.
				var unitIsInBlightRing = sqrDistFromCombatZonePosOrigin > blightRadiusSqr;
	
				// The unit skips scoring only when it has no special movement behavior, cannot
				// flee, is outside the blight and is already near its preferred distance. Example:
				// preferred distance 5, current distance 7, movement radius 3 gives a gap of 2,
				// which is within 3, so the move is accepted without scoring.
				var pickMovementTargetAsFarAsPossible =
					selectedMovement.GetAIStateMovementBehaviorFlag() == AIStateMovementBehaviorFlag.None
					&& !canFlee
					&& !unitIsInBlightRing
					&&
					(distanceBetweenPoints <= preferredDistance ||
					 FixMath.Abs(preferredDistance - distanceBetweenPoints) <= movingUnitMovementRadius);

				// Short-circuiting means the costly grid scoring runs only when the early-accept
				// test fails.
				if (pickMovementTargetAsFarAsPossible
					|| GetHighestScoringMovePosition(movingUnitEntHandle, aIMovementBehavior, movingUnitCurrentPos,
						movingUnitCollisionRadius, targetUnitPos, maxDistance,
						combatZonePosition, combatZoneRadius,
						preferredDistance,
						existingUnitOccupiedSpaces, existingThreatOccupiedSpaces, completedTurnOccupiedSpaces,
						movePath, combatZoneBlightRadius,
						worldEngine, worldState, assetLibrary, selectedMovement))
				{
					didSuccessfullyPickTargetPos = true;
				}
			}

			return didSuccessfullyPickTargetPos;
		}

		/// <summary>
		/// Returns false, with an invalid handle and a zero position, when the list is empty or the
		/// filter mode matches no case. Otherwise one candidate is chosen.
		/// </summary>
		private static bool GetFilteredTarget(TargetFilterMode targetPositionFilter, IReadOnlyList<Target> potentialTargets, RNG rng,
			out EntityHandle targetUnitEntityHandle, out FixVec2 targetUnitPos)
		{
			bool successful = false;

			targetUnitEntityHandle = EntityHandle.InvalidEntity;
			targetUnitPos = FixVec2.Zero;
			if (potentialTargets.Count > 0)
			{
				switch (targetPositionFilter)
				{
					// None falls through to Closest, so an unfiltered action behaves like a
					// closest-target one.
					case TargetFilterMode.None:
					case TargetFilterMode.Closest:
					{
						// Seeding with the largest value ensures that the first candidate always
						// replaces it. The strict comparison keeps the earliest candidate when
						// distances tie.
						var closestTarget = new Target
						{
							distanceSquared = Fix.MaxValue
						};
						foreach (var potentialTarget in potentialTargets)
						{
							if (potentialTarget.distanceSquared < closestTarget.distanceSquared)
							{
								closestTarget = potentialTarget;
							}
						}

						targetUnitEntityHandle = closestTarget.unitEntityHandle;
						targetUnitPos = closestTarget.position;
						successful = true;
					}
						break;
					case TargetFilterMode.Farthest:
					{
						// Seeding with the smallest value plays the same role for the farthest
						// search, and ties again keep the earliest candidate.
						var farthestTarget = new Target
						{
							distanceSquared = Fix.MinValue
						};
						foreach (var potentialTarget in potentialTargets)
						{
							if (potentialTarget.distanceSquared > farthestTarget.distanceSquared)
							{
								farthestTarget = potentialTarget;
							}
						}

						targetUnitEntityHandle = farthestTarget.unitEntityHandle;
						targetUnitPos = farthestTarget.position;
						successful = true;
					}
						break;
					case TargetFilterMode.Random:
					{
						// The pick comes from the rng seeded in PickMovementTarget, so the same
						// state repeats the same choice.
						if (potentialTargets.TryGetRandomElement(rng, out var randomTarget, out _))
						{
							targetUnitEntityHandle = randomTarget.unitEntityHandle;
							targetUnitPos = randomTarget.position;
							successful = true;
						}
					}
						break;
				}
			}

			return successful;
		}

		/// <summary>
		/// Returns false with the desired position unchanged during a combat preview or when no
		/// targeting behavior is set. Otherwise it grid-samples around the desired target and
		/// returns true only if some point scored above zero and is reachable by nav path from the
		/// attacker.
		/// </summary>
		private static bool GetHighestScoringTargetPosition(EntityHandle attackerHandle, FixVec2 attackerPosition, FixVec2 desiredTargetPosition,
			Fix targetMaxRange, FixVec2 combatZoneOrigin, Fix combatZoneRadius, IReadOnlyList<UnitOccupiedSpace> existingThreatOccupiedSpaces,
			Fix blightRadius,
			WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
			AbilityData abilityData,
			AIStateTargetBehaviorFlag targetingBehaviorFlag, Fix targetAvoidanceWeight, Fix targetAvoidanceRadius,
			out FixVec2 adjustedTargetPosition)
		{
			if (worldEngine.IsDoingCombatPreview
			    || targetingBehaviorFlag == AIStateTargetBehaviorFlag.None)
			{
				adjustedTargetPosition = desiredTargetPosition;
				return false;
			}

			adjustedTargetPosition = desiredTargetPosition;

			var bestScore = Fix.Zero;
			var foundTargetPos = false;

			var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			var navRo = worldEngine.GetNavigationRo();

			var globalBlightAvoidance = globalGameData.GetGlobalBlightAvoidance;

			// The zone's bounding square clamps the sampling window, so no grid point falls
			// outside the zone's extent on either axis.
			var maxX = combatZoneOrigin.X + combatZoneRadius;
			var minX = combatZoneOrigin.X - combatZoneRadius;
			var maxY = combatZoneOrigin.Y + combatZoneRadius;
			var minY = combatZoneOrigin.Y - combatZoneRadius;

			var desiredTargetPosMaxRangeSqr = targetMaxRange.Square();
			var combatZoneRadiusSqr = combatZoneRadius.Square();

			// The window is centred on the desired target with half-width targetMaxRange. Each
			// point must also lie within that range of the attacker, as tested inside the loop.
			var startX = FixMath.Clamp(desiredTargetPosition.X - targetMaxRange, minX, maxX);
			var endX = FixMath.Clamp(desiredTargetPosition.X + targetMaxRange, minX, maxX);
			var startY = FixMath.Clamp(desiredTargetPosition.Y - targetMaxRange, minY, maxY);
			var endY = FixMath.Clamp(desiredTargetPosition.Y + targetMaxRange, minY, maxY);

			var gridSpacing = globalGameData.GetClientOnlyPropertiesData().AITargetingGridSpacingInUnits;

			var abilityTargetMode = abilityData.GetTargetInfo().GetRangeMode();
			// Despite its name, this value is the square of the zone diameter, used to normalise
			// squared distances. Example: radius 10 gives 400.
			var combatZoneDiameterSqrInv = FixMath.Pow(combatZoneRadius * 2, (Fix) 2);
			// The pooled list is reused for every path query and is returned to the pool when the
			// using block ends.
			using (GenericPools.GetList(out List<FixVec2> globalPathMovementToTarget))
			{
				// Rows step along the second coordinate, named z here, and are fed into the
				// vector's Y slot.
				for (var z = startY; z <= endY; z += gridSpacing)
				{
					for (var x = startX; x <= endX; x += gridSpacing)
					{
						var checkPos = new FixVec2(x, z);

						// Points out of the attacker's range or not strictly inside the zone are
						// skipped before any scoring work.
						if ((checkPos - attackerPosition).GetSqrMagnitude() > desiredTargetPosMaxRangeSqr) continue;
						if ((checkPos - combatZoneOrigin).GetSqrMagnitude() >= combatZoneRadiusSqr) continue;

						var adjustedCheckPos = checkPos;

						var checkPosCombatZoneSqrDist = (adjustedCheckPos - combatZoneOrigin).GetSqrMagnitude();

						if ((adjustedCheckPos - attackerPosition).GetSqrMagnitude() > desiredTargetPosMaxRangeSqr) continue;
						if (checkPosCombatZoneSqrDist > combatZoneRadiusSqr) continue;

						//Score this position
						var score = Fix.Zero;

						//  1. Check how close we are to ideal distance from this position
						//  2. Check if we are within range of our target at this position
						var distAttackerToTargetPosition = (adjustedCheckPos - desiredTargetPosition).GetSqrMagnitude();
						// A point exactly on the desired target earns the full 1.
						if (distAttackerToTargetPosition == 0)
						{
							score += Fix.One;
						}
						else
						{
							// The closeness term falls off with squared distance over the diameter
							// squared. Example: radius 10 and a point 10 units from the desired
							// target give 1 - 100/400 = 0.75.
							var distanceScore = Fix.One - distAttackerToTargetPosition / combatZoneDiameterSqrInv;
							score += distanceScore;
						}

						//  3. If we are in the blight, prefer positions outside of the blight
						if (blightRadius > Fix.Zero)
						{
							// Outside the blight radius, the bonus shrinks with squared distance
							// from the centre over the zone radius squared, and it reaches zero at
							// the edge. Example: avoidance 1, radius 10, distance 8 gives 1 - 0.64
							// = 0.36. Inside the blight radius, the full bonus is added.
							var blightRadiusSqr = FixMath.Square(blightRadius);
							var unitIsInBlightRing = checkPosCombatZoneSqrDist > blightRadiusSqr;
							if (unitIsInBlightRing)
							{
								score += globalBlightAvoidance - FixMath.Min(checkPosCombatZoneSqrDist / FixMath.Square(combatZoneRadius) * globalBlightAvoidance, globalBlightAvoidance);
							}
							else
							{
								score += globalBlightAvoidance;
							}
						}

						// 5. Threat avoidance: if the ability type is a cone or enemy radial distance, this position is invalid if it hits an ally with the cone or radial distance
						if (abilityTargetMode == RangeMode.Cone
						    || abilityTargetMode == RangeMode.EnemyRadialDistance)
						{
							// Threat scoring applies only to cone and enemy-radial abilities, only
							// when threats exist, and only under the AvoidThreat flag.
							if (existingThreatOccupiedSpaces.Count > 0)
							{
								// Exposure starts at the number of threats and loses each reported
								// overlap with a circle of targetAvoidanceRadius placed at the
								// point. Example: two threats and one overlap of 0.5 give 1.5 / 2
								// = 0.75, which is then weighted.
								var percentExposureToAttack = (Fix)existingThreatOccupiedSpaces.Count;
								if (targetingBehaviorFlag == AIStateTargetBehaviorFlag.AvoidThreat)
								{
									var hypotheticalSpace = new UnitOccupiedSpace(UnitOccupiedSpace.OccupiedSpaceType.Circle, attackerHandle,
										abilityData.Guid, adjustedCheckPos, adjustedCheckPos, targetAvoidanceRadius, null);
									foreach (var threatOccupiedSpace in existingThreatOccupiedSpaces)
									{
										if (threatOccupiedSpace.UnitSpaceIntersectsOtherUnitSpace(hypotheticalSpace, out var intersectionAmount))
										{
											percentExposureToAttack -= intersectionAmount;
										}
									}

									score += percentExposureToAttack / existingThreatOccupiedSpaces.Count * targetAvoidanceWeight;
								}
							}
						}

						// Because the best score starts at zero, only positive scores can win, and
						// this check skips the costly nav query for points that cannot beat the
						// current best.
						if (score <= bestScore) continue;

						if (!navRo.TryGetNavMeshInstanceWithPointInBounds(attackerPosition, out var attackerEntHandle)) continue;

						var navSettings = new NavQuerySettings()
						{
							FindNearestPolyExtent = new FixVec3(Fix.Half, Fix.Half, Fix.One),
							MaxPathPoints = NavQuerySettings.Default.MaxPathPoints,
						};
						// A point counts only if a path from the attacker to it exists and has at
						// least two points.
						if (!navRo.TryFindPath(attackerEntHandle, navSettings, attackerPosition, adjustedCheckPos, globalPathMovementToTarget) ||
						    globalPathMovementToTarget.Count < 2)
							continue;

						//It is our new best
						adjustedTargetPosition = adjustedCheckPos;
						bestScore = score;

						foundTargetPos = true;
					}
				}

				return foundTargetPos;
			}
		}

		/// <summary>
		/// Returns false during a combat preview, when the mover's unit data cannot be found, or
		/// when no grid point scores above zero with a reachable path that ends within reach. When
		/// it returns true, movePath holds the path to the best point found.
		/// </summary>
		private static bool GetHighestScoringMovePosition(EntityHandle movingUnitHandle, AIMovementBehavior? aiMovementBehavior, FixVec2 movingUnitCurrentPos,
			Fix movingUnitCollisionRadius,
			FixVec2 targetUnitPos, Fix allowedMovementRadius,
			FixVec2 combatZoneOrigin, Fix combatZoneRadius, Fix preferredDistance,
			IReadOnlyList<UnitOccupiedSpace> existingUnitOccupiedSpaces, IReadOnlyList<UnitOccupiedSpace> existingThreatOccupiedSpaces,
			IReadOnlyList<UnitOccupiedSpace> completedTurnOccupiedSpaces, List<FixVec2> movePath,
			Fix blightRadius,
			WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
			AIMovementData? aiMovementData = null)
		{
			if (worldEngine.IsDoingCombatPreview)
			{
				return false;
			}

			var foundFinalPos = false;
			// Without movement data the behavior is None and the threat radius is zero, so the
			// swarm, spread and threat terms add nothing.
			var behaviorFlag = aiMovementData?.GetAIStateMovementBehaviorFlag() ?? AIStateMovementBehaviorFlag.None;
			var threatAvoidanceRadius = aiMovementData?.ThreatAvoidanceRadius ?? Fix.Zero;

			// As in the targeting method, this is the diameter squared, not an inverse.
			var combatZoneDiameterSqrInv = FixMath.Pow(combatZoneRadius * 2, (Fix) 2);

			movePath.Clear();

			var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			var navRo = worldEngine.GetNavigationRo();


			var globalBlightAvoidance = globalGameData.GetGlobalBlightAvoidance;

			var maxX = combatZoneOrigin.X + combatZoneRadius;
			var minX = combatZoneOrigin.X - combatZoneRadius;
			var maxY = combatZoneOrigin.Y + combatZoneRadius;
			var minY = combatZoneOrigin.Y - combatZoneRadius;

			var maxAllowedMovementAbsRangeFromCurPosSqr = allowedMovementRadius.Square();
			var combatZoneRadiusSqr = combatZoneRadius.Square();

			var startX = FixMath.Clamp(movingUnitCurrentPos.X - allowedMovementRadius, minX, maxX);
			var endX = FixMath.Clamp(movingUnitCurrentPos.X + allowedMovementRadius, minX, maxX);
			var startY = FixMath.Clamp(movingUnitCurrentPos.Y - allowedMovementRadius, minY, maxY);
			var endY = FixMath.Clamp(movingUnitCurrentPos.Y + allowedMovementRadius, minY, maxY);

			var gridSpacing = globalGameData.GetClientOnlyPropertiesData().AITargetingGridSpacingInUnits;

			var targetToMovingUnitVec = targetUnitPos - movingUnitCurrentPos;
			// The direction points from the mover toward the target, so its negation scaled by the
			// preferred distance is the offset from the target back toward the mover.
			var targetToMovingUnitDir = targetToMovingUnitVec.Normalize();
			var preferredPositionToMovingUnitVec = -targetToMovingUnitDir * preferredDistance;
			// The tolerance is the preferred distance squared, floored at 1/32 so the later
			// divisions never divide by zero. Example: preferred distance 4 gives 16, and
			// preferred distance 0 gives 1/32.
			var preferredDistSqrTolerance = FixMath.Max(FixMath.Abs(FixMath.Pow(preferredDistance, (Fix) 2)), (Fix) 1 / (Fix) 32);

			// The unit data's Guid identifies units of the same kind for the swarm and spread
			// terms.
			if (!TryGetUnitData(movingUnitHandle, worldState.GetScriptableObjectDBRo(), assetLibrary, out var movingUnitData))
			{
				return false;
			}

			var movingUnitDataGuid = movingUnitData.Guid;

			var bestScore = Fix.Zero;
			using (GenericPools.GetList(out List<FixVec2> globalPathMovementToTarget))
			{
				// Computed once per call. When the full path to the target crosses the reach
				// circle, absBestPathPos is the crossing point used by the path-progress term.
				var hasPathToNearestPosition = CheckIfGlobalPathToTargetLeavesAllowedRange(movingUnitCurrentPos, targetUnitPos,
					maxAllowedMovementAbsRangeFromCurPosSqr, navRo, out var absBestPathPos);

				// One settings object serves every path query in the loop below.
				var navSettings = new NavQuerySettings()
				{
					FindNearestPolyExtent = new FixVec3(Fix.Half, Fix.Half, Fix.One),
					MaxPathPoints = NavQuerySettings.Default.MaxPathPoints,
				};

				for (var z = startY; z <= endY; z += gridSpacing)
				{
					for (var x = startX; x <= endX; x += gridSpacing)
					{
						var checkPos = new FixVec2(x, z);

						//Do not add invalid positions
						if ((checkPos - movingUnitCurrentPos).GetSqrMagnitude() > maxAllowedMovementAbsRangeFromCurPosSqr) continue;
						if ((checkPos - combatZoneOrigin).GetSqrMagnitude() >= combatZoneRadiusSqr) continue;

						//Do not consider overlapping spaces
						var occupySpace = checkPos;
						// A point is skipped if it overlaps any other unit's occupied space at the
						// mover's collision radius. Spaces belonging to the mover itself are
						// ignored.
						var positionContainsAlly = false;
						foreach (var occupiedSpace in existingUnitOccupiedSpaces)
						{
							if (occupiedSpace.entityHandle != movingUnitHandle && occupiedSpace.OverlapsUnit(checkPos, movingUnitCollisionRadius))
							{
								positionContainsAlly = true;
								break;
							}
						}

						if (positionContainsAlly) continue;

						//Score this position
						var score = Fix.Zero;

						//8. Behavior swarm/spread: Depending on AI Movement Behavior, prefer interacting with allies that are within some range of a position

						if (completedTurnOccupiedSpaces != null && completedTurnOccupiedSpaces.Count > 0)
						{
							switch (behaviorFlag)
							{
								case AIStateMovementBehaviorFlag.Swarm:
								{
									// Only the first finished unit of the same kind counts.
									// Example: diameter squared 400 and squared distance 100 give
									// 0.75, which is then weighted.
									foreach (var occupiedSpace in completedTurnOccupiedSpaces)
									{
										if (occupiedSpace.dataGuid == movingUnitDataGuid)
										{
											var distOccupiedToMove = (occupySpace -occupiedSpace.origin).GetSqrMagnitude();
											score += (combatZoneDiameterSqrInv - distOccupiedToMove) / combatZoneDiameterSqrInv * aiMovementBehavior.SwarmBehaviorWeight;
											break;
										}
									}
								}
									break;
								case AIStateMovementBehaviorFlag.Spread:
								{
									var avgDistance = Fix.Zero;
									var unitsCounted = 0;
									// Each finished unit of the same kind adds its squared
									// distance over the preferred radius squared, capped at 1, and
									// the average is weighted. Example: preferred radius 4 with
									// units at squared distances 8 and 20 gives (0.5 + 1) / 2 =
									// 0.75. A zero radius makes every unit add 1.
									var preferredDistSqr =
										FixMath.Pow(aiMovementData?.GetSpreadBehaviorPreferredRadius() ?? Fix.Zero, (Fix) 2);
									foreach (var occupiedSpace in completedTurnOccupiedSpaces)
									{
										if (occupiedSpace.dataGuid == movingUnitDataGuid)
										{
											unitsCounted++;
											var distOccupiedToMove = (occupySpace -occupiedSpace.origin).GetSqrMagnitude();
											if (distOccupiedToMove < preferredDistSqr)
											{
												avgDistance += distOccupiedToMove / preferredDistSqr;
											}
											else
											{
												avgDistance += Fix.One;
											}
										}
									}

									if (unitsCounted > 0)
									{
										score += avgDistance / unitsCounted * aiMovementBehavior.SpreadBehaviorWeight;
									}
								}
									break;
							}
						}

						//2. Check if we are within range of our target at this position
						var distAtMovementTargetToBestPosition = (targetUnitPos - checkPos).GetSqrMagnitude();
						// This is the gap between the point's squared distance to the target and
						// the squared preferred distance. An exact match adds an unweighted 1.
						var checkDistFromIdeal = FixMath.Abs(distAtMovementTargetToBestPosition - preferredDistSqrTolerance);
						if (checkDistFromIdeal == 0)
						{
							score += Fix.One;
						}
						else
						{
							// A gap within the tolerance scores 1; beyond it the ratio falls below 1.
							// Example: tolerance 16 and gap 32 give 0.5 before weighting.
							var distanceScore =  checkDistFromIdeal > preferredDistSqrTolerance ? preferredDistSqrTolerance / checkDistFromIdeal : Fix.One;
							score += distanceScore * aiMovementBehavior.DistanceFromPreferredRadiusScoreWeight;
						}

						//3. Center preference
						var maxAndAvgCenterToMoveDistSqr = aiMovementBehavior.CenterPreferenceWeight;
						var centerPosToMoveDistSqr = combatZoneOrigin - checkPos;
						var moveDistFromCenterSqr = centerPosToMoveDistSqr.GetSqrMagnitude();
						score += maxAndAvgCenterToMoveDistSqr - FixMath.Min(moveDistFromCenterSqr/combatZoneRadiusSqr * maxAndAvgCenterToMoveDistSqr, maxAndAvgCenterToMoveDistSqr);

						// 4. If we are closer to the target than we are to our preferred position, we are more likely to favor taking steps closer to the preferred position
						var targetToMovingUnitDotProj = FixMath.Dot(checkPos - targetUnitPos, targetToMovingUnitDir);
						var distInFrontOfTargetPosNormalized = Fix.One -  FixMath.Clamp(targetToMovingUnitDotProj, Fix.Zero, preferredDistSqrTolerance) / preferredDistSqrTolerance;
						score += distInFrontOfTargetPosNormalized * aiMovementBehavior.DistanceBehindTargetPosPlaneScoreWeight;
						// Closer to the preferred, score & desired dist
						var checkPreferredScore = (checkPos - targetUnitPos) - preferredPositionToMovingUnitVec;
						var checkPreferredScoreSqrMag = checkPreferredScore.GetSqrMagnitude();
						if (checkPreferredScoreSqrMag == 0)
						{
							score += Fix.One;
						}
						else
						{
							// Points whose squared distance to the target is under the tolerance
							// get nothing here. Otherwise the score is the tolerance over the
							// squared distance to the preferred spot, so it can exceed 1. Example:
							// tolerance 16 and a point 2 units from the preferred spot give 4
							// before weighting.
							var checkPreferredDistScore = (distAtMovementTargetToBestPosition < preferredDistSqrTolerance ? Fix.Zero : Fix.One) * preferredDistSqrTolerance / checkPreferredScoreSqrMag;
							score += checkPreferredDistScore * aiMovementBehavior.DistanceFromPreferredPositionScoreWeight;
						}

						// 5. Closer to the target position, specifically if we cannot reach it
						var distanceToAttackScore = Fix.Zero;
						// Without a crossing point this term stays zero. Otherwise it rewards
						// nearness to the crossing point. Example: reach 5 (squared 25) and a
						// point 3 units away give 1 - 9/25 = 0.64.
						if (hasPathToNearestPosition)
						{
							var vecToClosestPathPoint = absBestPathPos - checkPos;
							var distanceToClosestAdvancingPathPoint = vecToClosestPathPoint.GetSqrMagnitude();
							distanceToAttackScore = Fix.One - FixMath.Clamp(distanceToClosestAdvancingPathPoint, Fix.Zero, maxAllowedMovementAbsRangeFromCurPosSqr) /
							                        maxAllowedMovementAbsRangeFromCurPosSqr;
						}

						score += distanceToAttackScore * aiMovementBehavior.DistanceFromBestGlobalPathScoreWeight;

						// 6. If we are in the blight, prefer positions outside of the blight
						if (blightRadius > Fix.Zero)
						{
							// This uses the same blight falloff as the targeting method, applied
							// to the candidate point rather than to the unit's current spot.
							var blightRadiusSqr = FixMath.Square(blightRadius);
							var checkPosCombatZoneSqrDist = (checkPos - combatZoneOrigin).GetSqrMagnitude();
							if (checkPosCombatZoneSqrDist > blightRadiusSqr)
							{
								score += globalBlightAvoidance - FixMath.Min(checkPosCombatZoneSqrDist / combatZoneRadiusSqr * globalBlightAvoidance, globalBlightAvoidance);
							}
							else
							{
								score += globalBlightAvoidance;
							}
						}

						// 7. Threat avoidance: the less number of characters that can hit you if your character remains at this position, the higher your score
						if (existingThreatOccupiedSpaces != null && existingThreatOccupiedSpaces.Count > 0)
						{
							// Exposure starts at the threat count and loses each overlap between a
							// circle of the threat-avoidance radius at the point and a threat
							// space. The remaining share is then weighted, and it is added only
							// under AvoidThreat.
							var percentExposureToAttack = (Fix)existingThreatOccupiedSpaces.Count;
							var movingUnitSpace = new UnitOccupiedSpace(movingUnitHandle, occupySpace, threatAvoidanceRadius, null);
							if (behaviorFlag == AIStateMovementBehaviorFlag.AvoidThreat)
							{
								foreach (var threatOccupiedSpace in existingThreatOccupiedSpaces)
								{
									if (movingUnitSpace.UnitSpaceIntersectsOtherUnitSpace(threatOccupiedSpace, out var intersectionAmount))
									{
										percentExposureToAttack -= intersectionAmount;
									}
								}

								score += percentExposureToAttack / existingThreatOccupiedSpaces.Count * aiMovementBehavior.ThreatAvoidanceWeight;
							}
						}

						// This pruning keeps nav queries to candidates that could become the new
						// best, and it means only scores above zero are ever accepted.
						if (score <= bestScore) continue;

						if (!navRo.TryGetNavMeshInstanceWithPointInBounds(movingUnitCurrentPos, out var movingUnitEntHandle)) continue;

						// The path must exist with at least two points.
						if (!navRo.TryFindPath(movingUnitEntHandle, navSettings, movingUnitCurrentPos, occupySpace, globalPathMovementToTarget) ||
						    globalPathMovementToTarget.Count < 2)
							continue;

						// The path's last point can differ from the requested point, so the reach
						// check is repeated on where the path actually ends.
						var distPathFromMovingUnitToBestPosSqr = (globalPathMovementToTarget[globalPathMovementToTarget.Count - 1] - movingUnitCurrentPos).GetSqrMagnitude();

						if (distPathFromMovingUnitToBestPosSqr > maxAllowedMovementAbsRangeFromCurPosSqr) continue;

						// movePath is overwritten only when a new best is found, so it always
						// matches the current best score.
						movePath.Clear();
						movePath.AddRange(globalPathMovementToTarget);

						//It is our new best
						bestScore = score;

						foundFinalPos = true;
					}
				}

				return foundFinalPos;
			}
		}
	    
	    /// <summary>
	    /// Returns true only when the nav path to the target leaves the squared radius around the
	    /// mover. The out point is then where the path segment leaving the circle crosses it. If
	    /// the whole path stays inside the circle, no path is found or the radius is not positive,
	    /// the method returns false with a zero point.
	    /// </summary>
	    private static bool CheckIfGlobalPathToTargetLeavesAllowedRange(FixVec2 movingUnitCurrentPos, FixVec2 targetUnitPos,
		    Fix allowedMovementRadiusSquared, WorldStateNavigation.IReadonly navigationRo, out FixVec2 farthestPointOnPathInAllowedRange)
	    {
		    bool findsPath = false;
		    farthestPointOnPathInAllowedRange = FixVec2.Zero;
		    using (GenericPools.GetList(out List<FixVec2> points))
		    {
			    if (allowedMovementRadiusSquared > Fix.Zero && navigationRo.TryFindPath(movingUnitCurrentPos, targetUnitPos, points))
			    {
				    bool exitsAllowedMovementRadius = true;
				    int exitingPathIndex = -1;
				    // The scan starts at the second point and stops at the first point beyond the
				    // radius. The flag is set to false at that moment, so false here means the
				    // path does leave the circle.
				    for (int i = 1; i < points.Count; i++)
				    {
					    Fix currentDistanceFromMoverSqr = (points[i] - movingUnitCurrentPos).GetSqrMagnitude();
					    if (currentDistanceFromMoverSqr > allowedMovementRadiusSquared)
					    {
						    exitingPathIndex = i;
						    exitsAllowedMovementRadius = false;
						    break;
					    }
				    }

				    if (!exitsAllowedMovementRadius)
				    {
					    // Positions are taken relative to the mover, so the circle is centred at
					    // the origin. direction is the unit vector along the segment from the last
					    // inside point to the first outside point.
					    FixVec2 startPos = points[exitingPathIndex - 1] - movingUnitCurrentPos;
					    FixVec2 direction = (points[exitingPathIndex] - movingUnitCurrentPos - startPos).Normalize();
					    Fix r2 = allowedMovementRadiusSquared;

					    Fix a = new Fix(2.0f);
					    Fix b = new Fix(4.0f);

					    // These solve |s + d t|² = r² as (d·d)t² + 2(s·d)t + (s·s - r²) = 0. The
					    // variables a and b supply the factors 2 and 4 of the quadratic formula.
					    Fix p0Dot = FixMath.Dot(direction, direction);
					    Fix p1Dot = FixMath.Dot(a * startPos, direction);
					    Fix p2Dot = FixMath.Dot(startPos, startPos) - r2;

					    Fix discriminant = p1Dot * p1Dot - b * p0Dot * p2Dot;

					    if (discriminant > Fix.Zero)
					    {
						    Fix sqrt = FixMath.Sqrt(discriminant);
						    Fix aInv = a * p0Dot;
						    Fix t1 = (sqrt - p1Dot) / aInv;
						    Fix t2 = -(sqrt + p1Dot) / aInv;
						    // The larger root is the crossing ahead along the segment. A
						    // non-positive t leaves the result false.
						    Fix t = FixMath.Max(t1, t2);

						    if (t > Fix.Zero)
						    {
							    farthestPointOnPathInAllowedRange = movingUnitCurrentPos + startPos + direction * t;
							    findsPath = true;
						    }
					    }
				    }
			    }
		    }

		    return findsPath;
	    }

	    /// <summary>
	    /// Returns false when the unit has no combat record or no combat zone. Otherwise it returns
	    /// whether that zone's turn phase reports that combat has started.
	    /// </summary>
	    public static bool IsUnitInCombat(EntityHandle unitEntHandle, UnitCombatDB.IReadonly unitCombatDBRo, CombatZoneDB.IReadonly combatZoneDbRo)
		{
			if (!unitCombatDBRo.GetHasEntity(unitEntHandle))
				return false;

			EntityHandle combatZoneEntHandle = unitCombatDBRo.GetCombatZoneEntityHandle(unitEntHandle);
			if (combatZoneEntHandle.IsInvalid)
				return false;

			return combatZoneDbRo.GetTurnPhase(combatZoneEntHandle).HasCombatStarted();
		}

		
		/// <summary>
		/// Increments the number of turns each pickup in the combat zone has existed since it was spawned.
		/// </summary>
		private static void IncrementPickupTurnCounts(EntityHandle combatZoneHandle, PickupDB pickupDb)
		{
			foreach (EntityHandle pickupEntHandle in pickupDb.GetPickupsInCombatZone(combatZoneHandle))
			{
				// Pickups without a spawn-age counter are left untouched.
				if (pickupDb.TryGetTurnCountSinceSpawned(pickupEntHandle, out int currentRemovalCount))
				{
					pickupDb.SetTurnCountSinceSpawned(pickupEntHandle, currentRemovalCount + 1);
				}
			}
		}
		/// <summary>
		/// This is called to decrement the countdown until a pickup is removed, and to remove the pickup if its countdown ends
		/// After pickups have counted down this round, if they return zero, they get removed when this is called.
		/// </summary>
		private static void CountdownTurnsAndUnspawnExpiredPickups(EntityHandle combatZoneHandle, PickupDB pickupDb, WorldEngine worldEngine, WorldStateChanges worldStateChanges)
		{
			using (GenericPools.GetList(out List<EntityHandle> pickupsThatExpired))
			{
				foreach (EntityHandle pickupEntHandle in pickupDb.GetPickupsInCombatZone(combatZoneHandle))
				{
					if (pickupDb.TryGetTurnCountUntilRemoved(pickupEntHandle, out int currentRemovalCount))
					{
						// A count already at zero or below is not decremented further, but it
						// still counts as expired. Example: a count of 1 becomes 0 and the pickup
						// is removed on this call.
						int newRemovalCount = currentRemovalCount;
						if (currentRemovalCount > 0)
						{
							newRemovalCount = currentRemovalCount - 1;
							pickupDb.SetTurnCountUntilRemoved(pickupEntHandle, newRemovalCount);
						}

						if (newRemovalCount <= 0)
						{
							pickupsThatExpired.Add(pickupEntHandle);
						}
					}
				}

				// Collecting handles first means removal happens only after the walk over the
				// zone's pickups has finished.
				foreach (EntityHandle pickupThatExpired in pickupsThatExpired)
				{
					Log.Info(LogGroups.Gameplay, $"Destroying pickup that expired due to turn count: {pickupThatExpired}");
					PickupHelper.RemovePickup(pickupThatExpired, pickupDb, worldEngine, worldStateChanges);
				}
			}
		}
	}
}
