/*
 * Works out which units an action hits and where its aim point lands, using fixed-point vector
 * math over read-only world-state views. IsValid decides whether an action can be used at all.
 * Select and SelectTargetLimit gather candidate units with ContainsTarget and then pass them
 * through FilterSelectedTargets, which narrows some range modes down to one unit. ContainsTarget
 * switches on the action's range mode and calls shape tests built on
 * DoesRectangleIntersectCircleInclusive, DoesConeOverlapCircle and the segment-distance helpers.
 * Bounce and spread modes instead build chains of units, starting from a first hit near the aim
 * line. FindTargetPosition and FindTargetLimitTargetPosition turn a raw pointer position into the
 * point the action actually aims at.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares
{
	/// <summary>
	/// Holds no fields, so each result depends only on the arguments and the world state passed in.
	/// </summary>
	internal static class TargetSelector
	{
		/// <summary>
		/// Returns whether the action can be used with this aim position. The owner must be in
		/// active combat, and a caster or totem handle must resolve. A unit scan runs when a
		/// required target, a required status or SelectUnit applies, and it sets hasValidTarget.
		/// After that, the range mode decides whether the scan result, a radial range check or a
		/// plain true is returned.
		/// </summary>
		public static bool IsValid(EntityHandle actionOwnerEntHandle, TargetInfo.IReadonly targetInfo, FixVec2 targetPosition, WorldState.IReadonly worldState)
		{
			var unitCombatDb = worldState.GetUnitCombatDBRo();
			var combatZoneDb = worldState.GetCombatZoneDBRo();
			var statusEffectDb = worldState.GetStatusEffectDBRo();
			var totemDb = worldState.GetTotemDBRo();

			// The owner's team is read once here. It feeds the friendly-target rule below and the
			// team test that ContainsTarget runs on each unit.
			var actionOwnerTeam = unitCombatDb.GetTeam(actionOwnerEntHandle);

			// Out of active combat the action is invalid whatever its range mode, so this check
			// comes before any range work.
			if (!CombatZoneDBHelper.IsInActiveCombat(actionOwnerEntHandle, unitCombatDb, combatZoneDb))
			{
				return false;
			}

			var rangeMode = targetInfo.GetRangeMode();

			// Every range calculation below measures from the caster or totem. Without that handle
			// there is nothing to measure from, so the action is invalid.
			if (!TotemHelper.TryGetCasterOrTotemEntityHandle(targetInfo, actionOwnerEntHandle, totemDb, out var casterOrTotemHandle))
			{
				return false;
			}

			// Only friendly owners are held to RequiresTarget. For other teams this flag stays
			// false, so they skip the unit scan unless a status or SelectUnit asks for it.
			var requiresTargetIsFriendly = actionOwnerTeam == Team.Friendly && targetInfo.RequiresTarget;
			var requiresRequiredStatus = targetInfo.TryGetRequiredStatusEffect(out var requiredStatus);

			var hasValidTarget = false;

			// The scan runs only when a later branch will read hasValidTarget. Otherwise the value
			// stays false and is never returned.
			if (requiresTargetIsFriendly || requiresRequiredStatus || rangeMode == RangeMode.SelectUnit)
			{
				foreach (var unit in unitCombatDb.GetUnits())
				{
					if (!unitCombatDb.GetIsDead(unit) && !unitCombatDb.IsPreSpawned(unit))
					{
						// targetSelfOnly is passed as false, so ContainsTarget runs its full team
						// and shape tests. The reachable position it outputs is not read here.
						if (ContainsTarget(actionOwnerEntHandle, actionOwnerTeam, unit, targetInfo, false, targetPosition, out var reachableTargetPos, worldState))
						{
							if (requiresRequiredStatus)
							{
								// The loop does not stop at the first match. hasValidTarget only
								// ever moves from false to true, so further matches change
								// nothing.
								foreach (var statusEffect in statusEffectDb.GetStatusEffects(unit))
								{
									if (requiredStatus.Guid == statusEffect.StatusDataId)
									{
										// When this flag is set, a matching effect counts only if
										// the action owner applied it.
										if (targetInfo.RequirePlayerIsStatusEffectSource)
										{
											if (statusEffect.SourceUnitEntityHandle == actionOwnerEntHandle)
											{
												hasValidTarget = true;
											}
										}
										else
										{
											hasValidTarget = true;
										}
									}
								}
							}
							else
							{

								hasValidTarget = true;
							}
						}
					}
				}
			}

			// SelectUnit always needs a found unit, even when neither the friendly rule nor a
			// status requirement applies.
			if (rangeMode == RangeMode.SelectUnit)
			{
				return hasValidTarget;
			}

			// we currently don't need to check for any specific positions on certain rangeModes
			// if we need to change things here, this will be what's necessary
			if (rangeMode == RangeMode.SelfImmediate ||
				rangeMode == RangeMode.TeamImmediate ||
				rangeMode == RangeMode.StraightLine ||
				rangeMode == RangeMode.StraightLineVariableRange ||
				rangeMode == RangeMode.Cone ||
				rangeMode == RangeMode.Spread_PlayerOnly ||
				rangeMode == RangeMode.SkillShot ||
				rangeMode == RangeMode.Bounce_PlayerOnly ||
				rangeMode == RangeMode.EnemyRadialDistance ||
				rangeMode == RangeMode.DynamicTorus ||
				rangeMode == RangeMode.TotemRadialDistance ||
				rangeMode == RangeMode.DynamicStraightLine ||
				rangeMode == RangeMode.DynamicCone ||
				rangeMode == RangeMode.DynamicEnemyRadialDistance ||
				rangeMode == RangeMode.SecondarySkillshot ||
				rangeMode == RangeMode.ScaledRadialDistance ||
				rangeMode == RangeMode.SecondaryStraightLine)
			{
				// These modes accept any aim position. They fail only when a required friendly
				// target or required status was asked for and the scan found no unit.
				if (requiresTargetIsFriendly || requiresRequiredStatus)
				{
					return hasValidTarget;
				}

				return true;
			}

			// RadialDistance measures from the caster or totem to the aim point, and both range
			// ends are inclusive. Example: with min 2 and max 10, an aim point 12 away returns
			// false and one 10 away passes.
			if (rangeMode == RangeMode.RadialDistance)
			{
				var targetCasterOrTotemPosition = worldState.GetWorldBoardDBRo().GetEntityPosition(casterOrTotemHandle);
				var distanceToTarget = targetPosition - targetCasterOrTotemPosition;
				var distance = distanceToTarget.GetMagnitude();

				if (distance < targetInfo.GetRangeRo().GetMinRange())
				{
					return false;
				}

				if (distance > targetInfo.GetRangeRo().GetMaxRange())
				{
					return false;
				}

				if (requiresTargetIsFriendly || requiresRequiredStatus)
				{
					return hasValidTarget;
				}

				return true;
			}

			// Range modes not handled above, such as DirectUnit, DirectUnitIgnoreRange and
			// RuhnstoneStraightLineTargetLimit, report invalid here.
			return false;
		}

		/// <summary>
		/// Appends to the output every unit the action hits from this aim position; the output is
		/// only added to and never cleared. Bounce and spread modes copy their chain straight to
		/// the output and skip both the per-unit tests and filtering. Other modes test each living,
		/// spawned unit with ContainsTarget and drop units missing a required status.
		/// FilterSelectedTargets then chooses what reaches the output.
		/// </summary>
		public static void Select(EntityHandle actionOwnerEntHandle, Team actionOwnerTeam, TargetInfo.IReadonly targetInfo, bool targetSelfOnly, FixVec2 targetPosition, WorldState.IReadonly worldStateRo, ICollection<EntityHandle> outputTargetEntHandles)
		{
			// The pooled list exists only inside this using block. Its handles are copied to the
			// output before the list goes back to the pool.
			using (GenericPools.GetList<EntityHandle>(out var preFilterTargetEntHandles))
			{
				if (targetInfo.GetRangeMode() == RangeMode.Bounce_PlayerOnly)
				{
					// Bounce and spread chains are built here with the action owner's handle as
					// the pivot. ContainsTarget builds them from the resolved caster or totem
					// instead.
					GetBounceTargets(worldStateRo, actionOwnerEntHandle, targetInfo, targetPosition, preFilterTargetEntHandles);

					foreach (var target in preFilterTargetEntHandles)
					{
						outputTargetEntHandles.Add(target);
					}
					return;
				}
				else if (targetInfo.GetRangeMode() == RangeMode.Spread_PlayerOnly)
				{
					GetSpreadTargets(worldStateRo, actionOwnerEntHandle, targetInfo, targetPosition, preFilterTargetEntHandles);

					foreach (var target in preFilterTargetEntHandles)
					{
						outputTargetEntHandles.Add(target);
					}
					return;
				}

				var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
				var statusEffectDb = worldStateRo.GetStatusEffectDBRo();

				foreach (var unit in unitCombatDb.GetUnits())
				{
					if (!unitCombatDb.GetIsDead(unit) && !unitCombatDb.IsPreSpawned(unit))
					{
						if (ContainsTarget(actionOwnerEntHandle, actionOwnerTeam, unit, targetInfo, targetSelfOnly, targetPosition, out var reachableTargetPos, worldStateRo))
						{
							// Self-only selection skips the status requirement, so the owner is
							// still picked without the status.
							if (!targetSelfOnly && targetInfo.TryGetRequiredStatusEffect(out var requiredStatus))
							{
								var canTarget = false;

								foreach (var statusEffect in statusEffectDb.GetStatusEffects(unit))
								{
									if (requiredStatus.Guid == statusEffect.StatusDataId)
									{
										if (targetInfo.RequirePlayerIsStatusEffectSource)
										{
											if (statusEffect.SourceUnitEntityHandle == actionOwnerEntHandle)
											{
												canTarget = true;
											}
										}
										else
										{
											canTarget = true;
										}
									}
								}

								// A unit that passes the shape test but lacks the required status,
								// or lacks one applied by the owner when that is required, is not
								// collected.
								if (!canTarget)
								{
									continue;
								}
							}

							preFilterTargetEntHandles.Add(unit);
						}
					}
				}

				// Candidates arrive in GetUnits order. The narrowing modes keep the earliest unit
				// on a tie, so this order can decide the pick.
				FilterSelectedTargets(actionOwnerEntHandle, targetInfo, targetPosition, worldStateRo, preFilterTargetEntHandles, outputTargetEntHandles);
			}
		}

		/// <summary>
		/// used for flattenMovelimits because we don't want to re-validate the target on the drop frame. the idea is that the actions
		/// that lead to this was valid and we don't need to repeat the validation
		/// </summary>
		public static void SelectTargetLimit(EntityHandle actionOwnerEntHandle, Team actionOwnerTeam, EntityHandle limitToTargetEntHandle, TargetInfo.IReadonly targetInfo, bool targetSelfOnly, FixVec2 targetPosition, WorldState.IReadonly worldState, ICollection<EntityHandle> outputTargetEntHandles)
		{
			// Only limitToTargetEntHandle is considered. The dead, pre-spawned and status checks
			// that Select applies are not made here.
			using (GenericPools.GetList<EntityHandle>(out var preFilterTargetEntHandles))
			{
				if (targetSelfOnly)
				{
					// Self-only adds the owner with no ContainsTarget test at all.
					preFilterTargetEntHandles.Add(actionOwnerEntHandle);
				}
				else
				{
					// The limit unit still goes through the team and shape tests. The output stays
					// empty if it no longer passes them.
					if (ContainsTarget(actionOwnerEntHandle,
						actionOwnerTeam,
						limitToTargetEntHandle,
						targetInfo,
						targetSelfOnly,
						targetPosition,
						out var reachablePosition,
						worldState))
					{
						preFilterTargetEntHandles.Add(limitToTargetEntHandle);
					}
				}

				// Filtering still runs, so the narrowing modes choose from at most this one
				// candidate.
				FilterSelectedTargets(actionOwnerEntHandle, targetInfo, targetPosition, worldState, preFilterTargetEntHandles, outputTargetEntHandles);
			}
		}

		/// <summary>
		/// Tests one unit against the action's targeting shape. reachableTargetPosition defaults to
		/// the pointer position and is moved only by the radial modes and the target-limit mode.
		/// The checks run in a fixed order: resolve the caster or totem, reject invulnerable
		/// non-friendly units, handle the self modes, test the team mask, and finally apply the
		/// shape test for the range mode.
		/// </summary>
		public static bool ContainsTarget(EntityHandle actionOwnerEntHandle, Team actionOwnerTeam, EntityHandle testUnitEntHandle, TargetInfo.IReadonly targetInfo, bool targetSelfOnly, FixVec2 pointerPosition, out FixVec2 reachableTargetPosition, WorldState.IReadonly worldStateRo)
		{
			var containsTarget = false;
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var totemDb = worldStateRo.GetTotemDBRo();
			var worldBoardDb = worldStateRo.GetWorldBoardDBRo();

			// The out parameter is assigned before any early return, so it is set on every path.
			reachableTargetPosition = pointerPosition;
			var rangeMode = targetInfo.GetRangeMode();

			if (!TotemHelper.TryGetCasterOrTotemEntityHandle(targetInfo, actionOwnerEntHandle, totemDb, out var casterOrTotemHandle))
			{
				return false;
			}

			// This gives the unit's relation to the owner. Later it is ANDed with the action's
			// alignment flags, so alignment works as a bit mask.
			var teamAlignment = TeamAlignmentHelper.GetTeamAlignment(actionOwnerTeam, unitCombatDb.GetTeam(testUnitEntHandle));
			// Adding the targeting radius to a shape lets a unit count when its edge overlaps the
			// shape, not only its center.
			var targetRadius = unitCombatDb.GetTargetingRadius(testUnitEntHandle);
			// This check runs before the self branch, so an invulnerable owner can still target
			// itself. Every non-self branch below also rejects invulnerable units, so friendly
			// invulnerable units are reached only through self targeting.
			if (unitCombatDb.GetInvulnerable(testUnitEntHandle) && !targetSelfOnly && teamAlignment != TeamAlignment.Friendly)
			{
				//Never target enemies that are invulnerable with any ability
				return false;
			}
			var invulnerable = unitCombatDb.GetInvulnerable(testUnitEntHandle);

			// Self modes ignore team and shape. The unit must be the owner itself or the resolved
			// caster or totem.
			if (targetSelfOnly || rangeMode == RangeMode.SelfImmediate)
			{
				if (actionOwnerEntHandle == testUnitEntHandle || casterOrTotemHandle == testUnitEntHandle)
				{
					containsTarget = true;
				}
			}
			else
			{
				// test if the team matches
				if ((targetInfo.GetTeamAlignment() & teamAlignment) == 0)
				{
					// If the action's alignment shares no bit with this unit's relation to the
					// owner, the unit is never hit.
					containsTarget = false;
				}
				else if (rangeMode == RangeMode.TeamImmediate)
				{
					// TeamImmediate hits every unit on a matching team at any distance, as long as
					// it is not invulnerable.
					containsTarget = !invulnerable;
				}
				else
				{
					// now test the shapes
					if (invulnerable)
					{
						containsTarget = false;
					}
					else
					{
						var tempRangeMode = rangeMode;

						switch (tempRangeMode)
						{
							case RangeMode.DirectUnitIgnoreRange:
								// Any unit other than the caster or totem is hit at once, with no
								// range or distance check. The caster or totem itself falls
								// through and is not hit.
								if (casterOrTotemHandle != testUnitEntHandle)
								{
									return true;
								}
								break;
							case RangeMode.DirectUnit:
								{
									// In DirectUnit the caster or totem never targets itself.
									if (casterOrTotemHandle == testUnitEntHandle)
									{
										break;
									}
									var casterOrTotemPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var testUnitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);
									var range = targetInfo.GetRangeRo();
									FixVec2 displacement = casterOrTotemPosition - testUnitPosition;
									Fix distance = displacement.GetMagnitude();


									// Distance is measured center to center, without the targeting
									// radius, and both ends are inclusive. Example: with min 1 and
									// max 5, a unit 5 away is hit and one 5.01 away is not.
									if (distance <= range.GetMaxRange() && distance >= range.GetMinRange())
									{
										containsTarget = true;
									}
									break;
								}
							case RangeMode.RadialDistance:
							case RangeMode.TotemRadialDistance:
								{
									var targetPosition = pointerPosition;
									// RadialDistance centers the circle on the pointer position.
									// TotemRadialDistance centers it on the caster or totem and
									// ignores the pointer.
									if (rangeMode == RangeMode.TotemRadialDistance)
									{
										// use the totem position as the center
										targetPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									}

									FixVec2 distance = targetPosition -
										worldBoardDb.GetEntityPosition(testUnitEntHandle);
									// Width acts as the circle's diameter, so half of it is added
									// to the unit radius. Example: width 4 and unit radius 0.5 hit
									// any unit whose center is within 2.5.
									Fix radius = targetInfo.GetWidth() / 2 + targetRadius;
									if (distance.GetMagnitude() <= radius)
									{
										containsTarget = true;
									}
									break;
								}
							case RangeMode.EnemyRadialDistance:
							case RangeMode.ScaledRadialDistance:
								{
									var casterOrTotemPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var testUnitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);

									var vectorToTargetPosition = pointerPosition - casterOrTotemPosition;
									// EnemyRadialDistance uses the full pointer distance, which
									// puts the circle on the pointer. ScaledRadialDistance caps
									// that distance at max range. Example: caster at the origin,
									// pointer at (0,12), max 8 gives a center at (0,8).
									var maxRange = rangeMode == RangeMode.EnemyRadialDistance
										? vectorToTargetPosition.GetMagnitude()
										: FixMath.Min(vectorToTargetPosition.GetMagnitude(), targetInfo.GetRangeRo().GetMaxRange());
									var radialCenter = casterOrTotemPosition + vectorToTargetPosition.Normalize() * maxRange;

									FixVec2 distance = radialCenter - testUnitPosition;
									// Unlike the RadialDistance modes, the full width is added to
									// the radius here, not half of it.
									Fix radius = targetRadius + targetInfo.GetWidth();
									if (distance.GetMagnitude() <= radius)
									{
										// reachableTargetPosition changes only on a hit. On a miss
										// it keeps the pointer position.
										reachableTargetPosition = radialCenter;
										containsTarget = true;
									}

									break;
								}
							case RangeMode.DynamicEnemyRadialDistance:
								{
									// The owner's dynamic targeting index picks one X/Y pair from
									// the action's parameters. An index outside the list logs an
									// error and rejects the unit.
									var targetingIndex = unitCombatDb.GetDynamicTargetingIndex(actionOwnerEntHandle);
									var fixVecTargeting = targetInfo.GetTargetingParamsFixVec2();
									if (targetingIndex < 0 || targetingIndex >= fixVecTargeting.Count)
									{
										Log.Error(LogGroups.Gameflow, "Trying to find target index out of range of our dynamic targeting data");
										return false;
									}

									var casterOrTotemPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var testUnitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);

									// The chosen pair goes to TryGetArcToWorldPosition. If that
									// fails, the break leaves the unit not hit.
									if (!CombatEngineHelper.TryGetArcToWorldPosition(worldStateRo, casterOrTotemHandle,
										fixVecTargeting[targetingIndex].X,
										fixVecTargeting[targetingIndex].Y,
										out var arcPosition))
									{
										break;
									}
									var unclampedVectorToTargetPosition = arcPosition - casterOrTotemPosition;
									var maxRange = unclampedVectorToTargetPosition.GetMagnitude();
									// Scaling the unit direction by the vector's own length
									// returns to arcPosition, apart from fixed-point rounding, so
									// the circle is centered on the arc position.
									var radialCenter = casterOrTotemPosition + unclampedVectorToTargetPosition.Normalize() * maxRange;

									FixVec2 distance = testUnitPosition - radialCenter;
									Fix radius = targetRadius + targetInfo.GetWidth();
									if (distance.GetMagnitude() <= radius)
									{
										reachableTargetPosition = radialCenter;
										containsTarget = true;
									}

									break;
								}
							case RangeMode.DynamicStraightLine:
								{
									var casterOrTotemPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var testUnitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);
									var checkRange = targetInfo.GetRangeRo();

									var vectorToPointerPosition = pointerPosition - casterOrTotemPosition;
									var normalizedVectorToPointerPosition = vectorToPointerPosition.Normalize();
									// The line starts at min range along the pointer direction,
									// but its end point comes from the dynamic arc position. The
									// two ends can therefore follow different directions.
									var vectorStart = casterOrTotemPosition + normalizedVectorToPointerPosition * checkRange.GetMinRange();

									var targetingIndex = unitCombatDb.GetDynamicTargetingIndex(actionOwnerEntHandle);
									var fixVecTargeting = targetInfo.GetTargetingParamsFixVec2();
									if (targetingIndex < 0 || targetingIndex >= fixVecTargeting.Count)
									{
										Log.Error(LogGroups.Gameflow, "Trying to find target index out of range of our dynamic targeting data");
										return false;
									}

									if (!CombatEngineHelper.TryGetArcToWorldPosition(worldStateRo, casterOrTotemHandle,
										fixVecTargeting[targetingIndex].X,
										fixVecTargeting[targetingIndex].Y,
										out var vectorFinishPosition))
									{
										break;
									}

									// The full width is passed as the rectangle's thickness, so
									// half of it extends to each side of the line.
									if (DoesRectangleIntersectCircleInclusive(testUnitPosition, targetRadius, vectorStart, vectorFinishPosition, targetInfo.GetWidth(), out _))
									{
										containsTarget = true;
									}
									break;
								}
							case RangeMode.DynamicTorus:
								{
									// The torus is centered on the action owner, not on the caster
									// or totem. The owner must be a valid entity present on the
									// board.
									if (actionOwnerEntHandle.IsInvalid || !worldBoardDb.GetHasEntity(actionOwnerEntHandle))
									{
										return false;
									}

									var actionOwnerPosition = worldBoardDb.GetEntityPosition(actionOwnerEntHandle);
									var testPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);
									var targetingIndex = unitCombatDb.GetDynamicTargetingIndex(actionOwnerEntHandle);
									var fixVecTargeting = targetInfo.GetTargetingParamsFixVec2();
									var radiusRange = new FixVec2();

									if (targetingIndex >= 0 && targetingIndex < fixVecTargeting.Count)
									{
										radiusRange = fixVecTargeting[targetingIndex];
									}
									else
									{
										Log.Error(LogGroups.Gameflow, "Trying to find target index out of range of our dynamic targeting data");
										return false;
									}

									FixVec2 distance = actionOwnerPosition - testPosition;
									var distanceMag = distance.GetMagnitude();
									// X is the inner radius and Y the outer one, both inclusive,
									// measured between centers. Example: with (3,6), a unit 6 away
									// is hit and one 2.9 away is not.
									if (distanceMag >= radiusRange.X && distanceMag <= radiusRange.Y)
									{
										containsTarget = true;
									}

									break;
								}
							case RangeMode.RuhnstoneStraightLineTargetLimit:
								{
									// The nearest unit along the line is found again for every
									// tested unit, and only that unit counts. The shortened line
									// end becomes the reachable position.
									reachableTargetPosition = FindTargetLimitTargetPosition(casterOrTotemHandle, targetInfo, pointerPosition, worldStateRo, worldBoardDb, totemDb, out var foundTargetHandle);
									containsTarget = foundTargetHandle == testUnitEntHandle;
									break;
								}
							case RangeMode.Bounce_PlayerOnly:
								{
									// The whole bounce chain is rebuilt from the caster or totem
									// for each tested unit. The unit counts only if it is in that
									// chain.
									using (GenericPools.GetHashSet<EntityHandle>(out var bounceTargets))
									{
										GetBounceTargets(worldStateRo, casterOrTotemHandle, targetInfo, pointerPosition, bounceTargets);
										return bounceTargets.Contains(testUnitEntHandle);
									}
								}
							case RangeMode.Spread_PlayerOnly:
								{
									using (GenericPools.GetHashSet<EntityHandle>(out var spreadTargets))
									{
										GetSpreadTargets(worldStateRo, casterOrTotemHandle, targetInfo, pointerPosition, spreadTargets);
										return spreadTargets.Contains(testUnitEntHandle);
									}
								}
							case RangeMode.SecondarySkillshot:
							case RangeMode.SecondaryStraightLine:
								{
									var casterOrTotemPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var testUnitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);
									var straightLineRange = targetInfo.GetRangeRo();

									var vectorToPointerPosition = pointerPosition - casterOrTotemPosition;
									var normalizedVectorToPointerPosition = vectorToPointerPosition.Normalize();
									// Secondary lines start beyond the pointer, not at the caster,
									// running along the caster-to-pointer direction. Example:
									// caster at the origin, pointer at (0,5), min 1 and max 4 give
									// a segment from (0,6) to (0,9).
									var vectorStart = pointerPosition + normalizedVectorToPointerPosition * straightLineRange.GetMinRange();
									var vectorEnd = pointerPosition + normalizedVectorToPointerPosition * straightLineRange.GetMaxRange();

									if (DoesRectangleIntersectCircleInclusive(testUnitPosition, targetRadius, vectorStart, vectorEnd, targetInfo.GetWidth(), out var _))
									{
										containsTarget = true;
									}

									break;
								}
							case RangeMode.StraightLine:
							case RangeMode.SkillShot:
							case RangeMode.StraightLineVariableRange:
								{
									var casterOrTotemPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var testUnitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);
									var straightLineRange = targetInfo.GetRangeRo();

									var vectorToPointerPosition = pointerPosition - casterOrTotemPosition;
									var normalizedVectorToPointerPosition = vectorToPointerPosition.Normalize();
									var vectorStart = casterOrTotemPosition + normalizedVectorToPointerPosition * straightLineRange.GetMinRange();
									// StraightLineVariableRange clamps the line length to the
									// pointer distance. Example: with min 2 and max 10, a pointer
									// 6 away gives a line from 2 to 6. A pointer 1 away gives a
									// zero-length line, and DoesRectangleIntersectCircleInclusive
									// rejects every unit for it.
									var vectorMaxRange = tempRangeMode == RangeMode.StraightLineVariableRange
										? FixMath.Clamp(vectorToPointerPosition.GetMagnitude(), straightLineRange.GetMinRange(), straightLineRange.GetMaxRange())
										: straightLineRange.GetMaxRange();
									var vectorFinish = casterOrTotemPosition + normalizedVectorToPointerPosition * vectorMaxRange;

									if (DoesRectangleIntersectCircleInclusive(testUnitPosition, targetRadius, vectorStart, vectorFinish, targetInfo.GetWidth(), out var _))
									{
										containsTarget = true;
									}

									break;
								}
							case RangeMode.Cone:
								{
									Range.IReadonly range = targetInfo.GetRangeRo();
									// The width is used as the cone's full angle, so half of it
									// opens on each side of the pointer direction.
									Fix targetHalfWidth = targetInfo.GetWidth() / 2;
									FixVec2 position = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									FixVec2 pointVector = pointerPosition - position;
									FixVec2 unitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);
									FixVec2 directionToTarget = unitPosition - position;

									// A hit returns immediately, without passing through
									// containsTarget.
									if (DoesConeOverlapCircle(targetHalfWidth, pointVector, position, range.GetMinRange(), range.GetMaxRange(), unitPosition, targetRadius, directionToTarget))
									{
										return true;
									}

									break;
								}
							case RangeMode.DynamicCone:
								{
									// This follows the same tests as DoesConeOverlapCircle, but
									// the cone points at the arc position from the dynamic
									// parameters instead of the pointer.
									var targetingIndex = unitCombatDb.GetDynamicTargetingIndex(actionOwnerEntHandle);
									var fixVecTargeting = targetInfo.GetTargetingParamsFixVec2();
									if (targetingIndex < 0 || targetingIndex >= fixVecTargeting.Count)
									{
										Log.Error(LogGroups.Gameflow, "Trying to find target index out of range of our dynamic targeting data");
										return false;
									}

									if (!CombatEngineHelper.TryGetArcToWorldPosition(worldStateRo, casterOrTotemHandle,
										fixVecTargeting[targetingIndex].X,
										fixVecTargeting[targetingIndex].Y,
										out var unclampedArcToPosition))
									{
										break;
									}

									var position = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var vectorToPointerPosition = unclampedArcToPosition - position;
									var unitPosition = worldBoardDb.GetEntityPosition(testUnitEntHandle);
									var vectorToUnitPosition = unitPosition - position;

									// Clamping the dot product to [-1,1] keeps fixed-point
									// rounding from pushing it outside the domain of Acos.
									var unitAngleRange = FixMath.Acos(FixMath.Clamp(FixMath.Dot(vectorToPointerPosition.Normalize(),
										vectorToUnitPosition.Normalize()), -Fix.One, Fix.One));
									var distanceToUnit = unclampedArcToPosition - position;
									// This is the distance from the caster to the unit's near
									// edge, floored at zero so overlapping units read as zero.
									var distanceToUnitMagnitude = FixMath.Max((position - unitPosition).GetMagnitude() - unitCombatDb.GetTargetingRadius(testUnitEntHandle), Fix.Zero);

									var checkRange = targetInfo.GetRangeRo();
									// The far limit of the angle test comes from this vector
									// length, not from max range.
									Fix vectorLength = (unclampedArcToPosition - (position + distanceToUnit * checkRange.GetMinRange())).GetMagnitude();

									//Only check if we should look closer if we are in range
									Fix targetHalfWidth = targetInfo.GetWidth() / 2;
									// The edge tests run only for half widths under 180. Wider
									// cones rely on the angle test alone.
									if (targetHalfWidth < 180)
									{
										var overlapLeftVector = FixMath.RotateFixVec2(vectorToPointerPosition, targetHalfWidth);
										var overlapLeftDirection = overlapLeftVector.Normalize();
										var overlapLeftStart = position + overlapLeftDirection * checkRange.GetMinRange();
										var overlapLeftEnd = position + overlapLeftDirection * checkRange.GetMaxRange();

										// The comparison is strict, so a unit whose edge exactly
										// touches a cone side does not count here.
										if (DistancePointToLineSegment(unitPosition, overlapLeftStart, overlapLeftEnd) < targetRadius)
										{
											return true;
										}

										var overlapRightVector = FixMath.RotateFixVec2(vectorToPointerPosition, -targetHalfWidth);
										var overlapRightDirection = overlapRightVector.Normalize();
										var overlapRightStart = position + overlapRightDirection * checkRange.GetMinRange();
										var overlapRightEnd = position + overlapRightDirection * checkRange.GetMaxRange();

										if (DistancePointToLineSegment(unitPosition, overlapRightStart, overlapRightEnd) < targetRadius)
										{
											return true;
										}
									}

									//Ignore any targeting that overlapping the ring of the cone
									if (targetHalfWidth >= unitAngleRange && distanceToUnitMagnitude >= checkRange.GetMinRange() && distanceToUnitMagnitude <= vectorLength)
									{
										// The unit must lie within the half angle, and its edge
										// distance must fall between min range and vectorLength.
										containsTarget = true;
									}

									break;
								}
							case RangeMode.SelectUnit:
								{
									// A unit is hit when the pointer lands within its radius, or
									// within radius plus width for purely friendly actions. A
									// separate reach check uses the distance from the caster to
									// the unit's edge.
									var testUnitPos = worldBoardDb.GetEntityPosition(testUnitEntHandle);

									// prefer a unit that's closer to the pointerPosition (useful for when you have multiple overlapping units). If there is a tie,
									// we don't currently clarify which one is preferred - the first one we test will be selected.
									var vectorFromUnit = pointerPosition - testUnitPos;
									var distanceToUnit = vectorFromUnit.GetMagnitude();

									var targetUnitPos = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
									var targetUnitRange = targetInfo.GetRangeRo();

									var distanceToTargetUnit = targetUnitPos - testUnitPos;
									// Example: a unit 7 away with radius 1 has an edge distance of
									// 6, which passes a max range of 6.
									var distanceToUnitMagnitude = FixMath.Max(distanceToTargetUnit.GetMagnitude() - unitCombatDb.GetTargetingRadius(testUnitEntHandle), Fix.Zero);

									//Don't bother with other math if we can't reach it
									if (!targetInfo.GetDoesIgnoreRange() && distanceToUnitMagnitude > targetUnitRange.GetMaxRange())
									{
										return false;
									}

									var teamRelation = targetInfo.GetTeamAlignment();
									var unitCollisionWidth = Fix.Zero;
									// The width bonus applies only when the alignment equals
									// Friendly exactly, not when Friendly is one bit of a combined
									// mask.
									if (teamRelation == TeamAlignment.Friendly)
									{
										unitCollisionWidth = targetInfo.GetWidth();
									}

									// Units with a radius below one are treated as radius one.
									// Example: radius 0.3 and width 0 mean the pointer must be
									// within 1 of the unit's center.
									var radius = FixMath.Max(targetRadius, Fix.One);
									if (distanceToUnit <= radius + unitCollisionWidth)
									{
										containsTarget = true;
									}

									break;
								}
							default:
								// Range modes without a case here leave containsTarget false.
								break;
						}
					}
				}
			}

			return containsTarget;
		}

		/// <summary>
		/// Tests a circle against a cone sector. The apex is at actionOwnerPos, the cone points
		/// along coneDirection with half angle targetHalfWidthDeg, and it spans the radial band
		/// from minRange to maxRange. It first checks the two straight sides as segments, then
		/// whether the unit lies inside the angle with its near edge inside the band. The caller
		/// supplies directionToUnit; it is not computed here.
		/// </summary>
		public static bool DoesConeOverlapCircle(Fix targetHalfWidthDeg, FixVec2 coneDirection, FixVec2 actionOwnerPos, Fix minRange, Fix maxRange, FixVec2 testUnitPos, Fix testUnitRadius, FixVec2 directionToUnit)
		{
			//Check if inside width
			if (targetHalfWidthDeg < 180)
			{
				FixVec2 overlapLeftDirection = FixMath.RotateFixVec2(coneDirection, targetHalfWidthDeg).Normalize();
				FixVec2 overlapLeftStart = actionOwnerPos + overlapLeftDirection * minRange;
				FixVec2 overlapLeftEnd = actionOwnerPos + overlapLeftDirection * maxRange;

				//If intersecting with the side of the cone, return true
				if (DistancePointToLineSegment(testUnitPos, overlapLeftStart, overlapLeftEnd) < testUnitRadius)
				{
					return true;
				}

				FixVec2 overlapRightDirection = FixMath.RotateFixVec2(coneDirection, -targetHalfWidthDeg).Normalize();
				FixVec2 overlapRightStart = actionOwnerPos + overlapRightDirection * minRange;
				FixVec2 overlapRightEnd = actionOwnerPos + overlapRightDirection * maxRange;

				//If intersecting with the side of the cone, return true
				if (DistancePointToLineSegment(testUnitPos, overlapRightStart, overlapRightEnd) < testUnitRadius)
				{
					return true;
				}
			}

			// The angle from the cone's axis to the unit is compared directly with
			// targetHalfWidthDeg. That comparison only holds if Acos and RotateFixVec2 use the
			// same angle unit.
			var unitAngleRange = FixMath.Acos(FixMath.Clamp(FixMath.Dot(coneDirection.Normalize(), directionToUnit.Normalize()), -Fix.One,
				Fix.One));

			// Example: a unit 10 away with radius 2 has an edge distance of 8. That lies inside a
			// band from 0 to 8, since both ends are inclusive.
			var distanceToUnitMagnitude = FixMath.Max((actionOwnerPos - testUnitPos).GetMagnitude() - testUnitRadius, Fix.Zero);

			// ignore any target owners overlapping the ring of the cone
			if (targetHalfWidthDeg >= unitAngleRange && distanceToUnitMagnitude >= minRange && distanceToUnitMagnitude <= maxRange)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true when the action requires no status. Otherwise only the first effect with
		/// the required id decides the result; later effects with the same id are never looked at.
		/// </summary>
		private static bool TargetHasRequiredStatusEffects(EntityHandle casterOrTotemHandle, EntityHandle targetToTestStatusEffectHandle, TargetInfo.IReadonly targetInfo, StatusEffectDB.IReadonly statusEffectDbRo)
		{
			if (!targetInfo.TryGetRequiredStatusEffect(out var requiredStatusEffectData))
			{
				return true;
			}

			foreach (var statusEffect in statusEffectDbRo.GetStatusEffects(targetToTestStatusEffectHandle))
			{
				if (requiredStatusEffectData.Guid == statusEffect.StatusDataId)
				{
					return !targetInfo.RequirePlayerIsStatusEffectSource || statusEffect.SourceUnitEntityHandle == casterOrTotemHandle;
				}
			}
			// No effect on the unit carries the required id.
			return false;
		}

		/// <summary>
		/// Gets an initial bounce target based on whether any valid targets are within the starting area
		/// </summary>
		/// <param name="casterOrTotemHandle">the caster used as a pivot for the targeting</param>
		/// <param name="targetInfo">targetInfo with targeting data for the check</param>
		/// <param name="pointerPosition">pointer position/targetPosition used to calculate range</param>
		/// <returns>Closest target within the initial bounce area around the pointer position</returns>
		private static EntityHandle GetInitialBounceTargetHandle(WorldState.IReadonly worldStateRo, EntityHandle casterOrTotemHandle, TargetInfo.IReadonly targetInfo, FixVec2 pointerPosition)
		{
			// Builds a line from the caster or totem toward the pointer, clamped in length only
			// for StraightLineVariableRange. It then picks, from the caster's combat zone, the
			// unit touching that line whose center is nearest the pointer. It returns
			// InvalidEntity when no unit qualifies.
			var worldBoardDb = worldStateRo.GetWorldBoardDBRo();
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var statusEffectDb = worldStateRo.GetStatusEffectDBRo();
			var initialTargetingRange = targetInfo.GetRangeRo();
			var rangeMode = targetInfo.GetRangeMode();

			//Used for finding the area we check for initial target
			EntityHandle selectedTarget = EntityHandle.InvalidEntity;

			// Distances stay squared throughout. Starting at Fix.MaxValue means the first
			// qualifying unit always replaces the initial value.
			var squareDist = Fix.MaxValue;

			var casterOrTotemEntityPosition = worldBoardDb.GetEntityPosition(casterOrTotemHandle);
			var targetPosDiff = (pointerPosition - casterOrTotemEntityPosition);
			var targetPosNormalized = targetPosDiff.Normalize();
			var vectorStart = casterOrTotemEntityPosition + targetPosNormalized * initialTargetingRange.GetMinRange();
			var vectorMaxRange = rangeMode == RangeMode.StraightLineVariableRange
				? FixMath.Clamp(targetPosDiff.GetMagnitude(), initialTargetingRange.GetMinRange(), initialTargetingRange.GetMaxRange())
				: initialTargetingRange.GetMaxRange();
			var vectorFinish = casterOrTotemEntityPosition + targetPosNormalized * vectorMaxRange;

			var teamAlignment = targetInfo.GetTeamAlignment();

			var testManagerTeam = unitCombatDb.GetTeam(casterOrTotemHandle);
			var testCombatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(casterOrTotemHandle);
			// Only units in the caster's combat zone are considered. The caster or totem itself is
			// skipped further down.
			foreach (var testingEntity in unitCombatDb.GetUnitsInCombatZone(testCombatZoneEntityHandle, Team.None, false, false))
			{
				var testTeamAlignment = TeamAlignmentHelper.GetTeamAlignment(testManagerTeam, unitCombatDb.GetTeam(testingEntity));
				var testTargetRadius = unitCombatDb.GetTargetingRadius(testingEntity);

				if ((teamAlignment & testTeamAlignment) == 0)
				{
					continue;
				}

				if (testingEntity == casterOrTotemHandle)
				{
					continue;
				}

				if (unitCombatDb.GetInvulnerable(testingEntity))
				{
					continue;
				}

				if (unitCombatDb.GetIsDead(testingEntity))
				{
					continue;
				}

				if (unitCombatDb.IsPreSpawned(testingEntity))
				{
					continue;
				}

				if (!TargetHasRequiredStatusEffects(casterOrTotemHandle, testingEntity, targetInfo, statusEffectDb))
				{
					continue;
				}

				var testingUnitPosition = worldBoardDb.GetEntityPosition(testingEntity);

				// Distance here is measured from the pointer, not from the caster.
				var posVector = testingUnitPosition - pointerPosition;
				var posMagnitude = posVector.GetSqrMagnitude();

				// Example: a range of 10 squares to 100. A unit 9 from the pointer (81) qualifies,
				// while one 11 away (121) does not. The comparison is strict.
				var initialMaxRange = FixMath.Pow(vectorMaxRange, 2);

				// On equal squared distance the strict comparison keeps the earlier unit.
				if (DoesRectangleIntersectCircleInclusive(testingUnitPosition, testTargetRadius, vectorStart, vectorFinish, targetInfo.GetWidth(), out var _) && posMagnitude < initialMaxRange && posMagnitude < squareDist)
				{
					squareDist = posMagnitude;
					selectedTarget = testingEntity;
				}
			}

			return selectedTarget;
		}

		private static void GetSpreadTargets(WorldState.IReadonly worldStateRo, EntityHandle casterOrTotemHandle, TargetInfo.IReadonly targetInfo, FixVec2 pointerPosition, ICollection<EntityHandle> spreadTargets)
		{
			// Spreads breadth-first. From the first hit, each round lets every unit added in the
			// previous round reach all qualifying units near it. This repeats NumBounces times,
			// and each unit is added once at most.
			var previousTarget = GetInitialBounceTargetHandle(worldStateRo, casterOrTotemHandle, targetInfo, pointerPosition);

			if (previousTarget == EntityHandle.InvalidEntity)
			{
				// With no first hit, nothing is added at all.
				return;
			}

			spreadTargets.Add(previousTarget);

			var numBounces = targetInfo.NumBounces;

			// previousTargets holds the current frontier and nextTargets the units found this
			// round. Both pooled sets are released when the block ends.
			using (GenericPools.GetHashSet<EntityHandle>(out var nextTargets))
			using (GenericPools.GetHashSet<EntityHandle>(out var previousTargets))
			{
				previousTargets.Add(previousTarget);

				for (var i = 0; i < numBounces; ++i)
				{
					foreach (var spreadSource in previousTargets)
					{
						// spreadTargets is passed as the already-hit set. A unit claimed by one
						// source earlier in the round is therefore skipped for later sources.
						GetSpreadTargetHandles(casterOrTotemHandle, spreadSource, targetInfo, spreadTargets, nextTargets, worldStateRo);
					}

					// The frontier is swapped for this round's finds. Once a round finds nothing,
					// later rounds loop over an empty frontier and add nothing.
					previousTargets.Clear();

					foreach (var nextTarget in nextTargets)
					{
						previousTargets.Add(nextTarget);
					}

					nextTargets.Clear();
				}
			}
		}

		public static void GetSpreadTargetHandles(EntityHandle casterOrTotemHandle, EntityHandle spreadOriginHandle, TargetInfo.IReadonly targetInfo, ICollection<EntityHandle> existingSpreadTargets, ISet<EntityHandle> newSpreadTargets, WorldState.IReadonly worldStateRo)
		{
			// Adds every qualifying unit near spreadOriginHandle to both collections. Near means
			// squared center distance minus squared sum of radii is below squared bounce distance.
			// Example: bounce 3 gives 9. With radii 1 and 1, centers 3.5 apart give 12.25 - 4 =
			// 8.25, a hit, while 4 apart give 12, a miss.
			var worldBoardDb = worldStateRo.GetWorldBoardDBRo();
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var statusEffectDb = worldStateRo.GetStatusEffectDBRo();
			var targetingTeam = unitCombatDb.GetTeam(casterOrTotemHandle);
			var teamAlignment = targetInfo.GetTeamAlignment();
			var sqrareBounceDistance = FixMath.Pow(targetInfo.BounceDistance, 2);
			var bouncePos = worldBoardDb.GetEntityPosition(spreadOriginHandle);
			var testCombatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(casterOrTotemHandle);
			var prevTargetRadius = unitCombatDb.GetTargetingRadius(spreadOriginHandle);
			foreach (var testingEntity in unitCombatDb.GetUnitsInCombatZone(testCombatZoneEntityHandle, Team.None, false, false))
			{
				var testTeamAlignment = TeamAlignmentHelper.GetTeamAlignment(targetingTeam, unitCombatDb.GetTeam(testingEntity));
				var testTargetRadius = unitCombatDb.GetTargetingRadius(testingEntity);

				// The origin is skipped here. Units already hit are skipped further down through
				// existingSpreadTargets.
				if (testingEntity == spreadOriginHandle)
				{
					continue;
				}

				if ((teamAlignment & testTeamAlignment) == 0)
				{
					continue;
				}

				if (unitCombatDb.GetInvulnerable(testingEntity))
				{
					continue;
				}

				if (unitCombatDb.GetIsDead(testingEntity))
				{
					continue;
				}

				if (unitCombatDb.IsPreSpawned(testingEntity))
				{
					continue;
				}

				// Near-death units are excluded from spreading, though the first-hit search does
				// not exclude them.
				if (unitCombatDb.GetIsNearDeath(testingEntity))
				{
					continue;
				}

				// The status source is checked against the caster, not the spread origin.
				if (!TargetHasRequiredStatusEffects(casterOrTotemHandle, testingEntity, targetInfo, statusEffectDb))
				{
					continue;
				}

				// The same collection must be passed in every call of a spread, or units could be
				// added twice.
				if (existingSpreadTargets.Contains(testingEntity))
				{
					continue;
				}

				var testingUnitPosition = worldBoardDb.GetEntityPosition(testingEntity);

				var dist = testingUnitPosition - bouncePos;
				if (dist.GetSqrMagnitude() - FixMath.Pow(testTargetRadius + prevTargetRadius, 2) < sqrareBounceDistance)
				{
					// Each unit goes into the hit set at once, so it cannot be added again later
					// in this call.
					existingSpreadTargets.Add(testingEntity);
					newSpreadTargets.Add(testingEntity);
				}
			}

		}

		public static void GetBounceTargets(WorldState.IReadonly worldStateRo, EntityHandle casterOrTotemHandle, TargetInfo.IReadonly targetInfo, FixVec2 pointerPosition, ICollection<EntityHandle> bounceTargets)
		{
			// Builds a chain from the first hit: each hop goes to the nearest unvisited unit
			// within bounce distance of the previous link. There are at most NumBounces hops, so
			// at most NumBounces + 1 units, and the chain stops early when no unit qualifies.
			var worldBoardDb = worldStateRo.GetWorldBoardDBRo();
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var statusEffectDb = worldStateRo.GetStatusEffectDBRo();
			var teamAlignment = targetInfo.GetTeamAlignment();

			var initialBounceTarget = GetInitialBounceTargetHandle(worldStateRo,
				casterOrTotemHandle,
				targetInfo,
				pointerPosition);

			if (initialBounceTarget == EntityHandle.InvalidEntity)
			{
				return;
			}

			// bounceTargets also serves as the visited set. Any handle already in the collection
			// when it is passed in is never bounced to.
			bounceTargets.Add(initialBounceTarget);

			var ownerTeam = unitCombatDb.GetTeam(casterOrTotemHandle);

			// Returns the nearest qualifying unit to bounceOriginHandle, or InvalidEntity if none
			// qualifies. It uses the same gap measure as spreading, squared center distance minus
			// squared sum of radii.
			EntityHandle GetNextBounceTarget(EntityHandle bounceOriginHandle)
			{
				var minSqrDistance = Fix.MaxValue;
				var distanceReductionRating = FixMath.Pow(targetInfo.BounceDistance, 2);

				var nextBounceTargetHandle = EntityHandle.InvalidEntity;

				var prevTargetPosition = worldBoardDb.GetEntityPosition(bounceOriginHandle);
				var combatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(casterOrTotemHandle);
				var prevTargetRadius = unitCombatDb.GetTargetingRadius(bounceOriginHandle);
				foreach (var testingEntity in unitCombatDb.GetUnitsInCombatZone(combatZoneEntityHandle, Team.None, false, false))
				{
					var testTeamAlignment =
						TeamAlignmentHelper.GetTeamAlignment(ownerTeam, unitCombatDb.GetTeam(testingEntity));

					if ((teamAlignment & testTeamAlignment) == 0)
					{
						continue;
					}

					if (bounceTargets.Contains(testingEntity))
					{
						continue;
					}

					if (unitCombatDb.IsPreSpawned(testingEntity))
					{
						continue;
					}

					if (unitCombatDb.GetIsDead(testingEntity))
					{
						continue;
					}

					if (unitCombatDb.GetIsNearDeath(testingEntity))
					{
						continue;
					}

					if (unitCombatDb.GetInvulnerable(testingEntity))
					{
						continue;
					}

					if (!TargetHasRequiredStatusEffects(casterOrTotemHandle, testingEntity, targetInfo, statusEffectDb))
					{
						continue;
					}

					var testingUnitPosition = worldBoardDb.GetEntityPosition(testingEntity);
					var testTargetRadius = unitCombatDb.GetTargetingRadius(testingEntity);

					var distanceVector = testingUnitPosition - prevTargetPosition;
					var minSqrRange = distanceVector.GetSqrMagnitude() - FixMath.Pow(testTargetRadius + prevTargetRadius, 2);
					// The unit must beat the best so far and stay under the squared bounce
					// distance. The strict comparisons keep the first unit, in combat-zone order,
					// on a tie.
					if (minSqrRange < minSqrDistance && minSqrRange < distanceReductionRating)
					{
						minSqrDistance = minSqrRange;
						nextBounceTargetHandle = testingEntity;
					}
				}

				return nextBounceTargetHandle;
			}

			var numBounces = targetInfo.NumBounces;
			var nextBounceTarget = initialBounceTarget;
			for (var i = 0; i < numBounces; ++i)
			{
				// Each hop measures from the previous link, not from the first hit.
				nextBounceTarget = GetNextBounceTarget(nextBounceTarget);

				if (nextBounceTarget == EntityHandle.InvalidEntity)
				{
					return;
				}

				bounceTargets.Add(nextBounceTarget);
			}
		}

		private static void FilterSelectedTargets(EntityHandle actionOwnerUnitEntHandle, TargetInfo.IReadonly targetInfo, FixVec2 targetPos, WorldState.IReadonly worldStateRo, IEnumerable<EntityHandle> targetList, ICollection<EntityHandle> outputTargetEntHandles)
		{
			// SkillShot, SecondarySkillshot, RuhnstoneStraightLineTargetLimit and SelectUnit
			// reduce the output to a single unit; all other modes copy every candidate. If a
			// narrowing mode finds nothing, the output is left unchanged.
			var rangeMode = targetInfo.GetRangeMode();
			var worldBoardDb = worldStateRo.GetWorldBoardDBRo();
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var totemDb = worldStateRo.GetTotemDBRo();

			if (rangeMode == RangeMode.SkillShot)
			{
				var actionOwnerPosition = worldBoardDb.GetEntityPosition(actionOwnerUnitEntHandle);
				var halfWidth = targetInfo.GetWidth() / (Fix)2;

				var direction = (targetPos - actionOwnerPosition).Normalize();
				var perpendicularPosition = direction.GetOrthoCW();

				// SkillShot uses a segment of length width, perpendicular to the aim direction and
				// centered at min range from the owner. Example: owner at the origin, aim toward
				// (0,10), min 2 and width 4 give endpoints (2,2) and (-2,2).
				var skillShotCenter = actionOwnerPosition + direction * targetInfo.GetRangeRo().GetMinRange();

				var a = skillShotCenter + perpendicularPosition * halfWidth;
				var b = skillShotCenter - perpendicularPosition * halfWidth;

				// Any real distance is below this starting value, so the first unit in the list
				// always sets it.
				var minDistanceToUnit = (Fix)Fix.MaxInteger;
				EntityHandle closestTarget = EntityHandle.InvalidEntity;

				foreach (var unitEntHandle in targetList)
				{
					var unitPosition = worldBoardDb.GetEntityPosition(unitEntHandle);
					var radius = unitCombatDb.GetTargetingRadius(unitEntHandle);
					// Clamping at zero makes every unit that overlaps the segment tie at zero, and
					// the first of them in list order wins.
					var dist = FixMath.Max(Fix.Zero, DistanceCircleToLineSegment(unitPosition, radius, a, b));
					if (dist < minDistanceToUnit)
					{
						minDistanceToUnit = dist;
						closestTarget = unitEntHandle;
					}
				}

				if (closestTarget != EntityHandle.InvalidEntity)
				{
					outputTargetEntHandles.Add(closestTarget);
					return;
				}
			}
			else if (rangeMode == RangeMode.SecondarySkillshot)
			{
				var actionOwnerPosition = worldBoardDb.GetEntityPosition(actionOwnerUnitEntHandle);
				var halfWidth = targetInfo.GetWidth() / (Fix)2;

				var direction = (targetPos - actionOwnerPosition).Normalize();
				var perpendicularPosition = direction.GetOrthoCW();

				// Here the segment is centered at min range beyond the target position, not at min
				// range from the owner.
				var skillShotCenter = targetPos + direction * targetInfo.GetRangeRo().GetMinRange();

				var a = skillShotCenter + perpendicularPosition * halfWidth;
				var b = skillShotCenter - perpendicularPosition * halfWidth;

				var minDistanceToUnit = (Fix)Fix.MaxInteger;
				EntityHandle closestTarget = EntityHandle.InvalidEntity;

				foreach (var unitEntHandle in targetList)
				{
					var unitPosition = worldBoardDb.GetEntityPosition(unitEntHandle);
					var radius = unitCombatDb.GetTargetingRadius(unitEntHandle);
					var dist = FixMath.Max(Fix.Zero, DistanceCircleToLineSegment(unitPosition, radius, a, b));
					// Units whose clamped distance is exactly zero, meaning they overlap the
					// segment, are never chosen in this mode.
					if (dist != 0 && dist < minDistanceToUnit)
					{
						minDistanceToUnit = dist;
						closestTarget = unitEntHandle;
					}
				}

				if (closestTarget != EntityHandle.InvalidEntity)
				{
					outputTargetEntHandles.Add(closestTarget);
					return;
				}
			}
			else if (rangeMode == RangeMode.RuhnstoneStraightLineTargetLimit)
			{
				var targetHandle = EntityHandle.InvalidEntity;
				// The unit is found again from the owner and target position, so targetList plays
				// no part in this mode.
				FindTargetLimitTargetPosition(actionOwnerUnitEntHandle, targetInfo, targetPos, worldStateRo, worldBoardDb, totemDb, out targetHandle);
				if (targetHandle != EntityHandle.InvalidEntity)
				{
					outputTargetEntHandles.Add(targetHandle);
					return;
				}
			}
			else if (rangeMode == RangeMode.SelectUnit)
			{
				var minDistanceToUnit = (Fix)Fix.MaxInteger;
				EntityHandle closestTarget = EntityHandle.InvalidEntity;

				foreach (var unitEntHandle in targetList)
				{
					var unitPosition = worldBoardDb.GetEntityPosition(unitEntHandle);
					var radius = unitCombatDb.GetTargetingRadius(unitEntHandle);
					// Units are ranked by squared distance to the target position minus their
					// radius, floored at zero. Example: a unit 3 away with radius 1 scores 9 - 1 =
					// 8.
					var dist = FixMath.Max(Fix.Zero, (unitPosition - targetPos).GetSqrMagnitude() - radius);
					if (dist < minDistanceToUnit)
					{
						minDistanceToUnit = dist;
						closestTarget = unitEntHandle;
					}
				}

				if (closestTarget != EntityHandle.InvalidEntity)
				{
					outputTargetEntHandles.Add(closestTarget);
					return;
				}
			}
			else
			{
				// Candidates pass through in their given order.
				foreach (var targetHandle in targetList)
				{
					outputTargetEntHandles.Add(targetHandle);
				}
			}
		}

		public static FixVec2 FindTargetPosition(EntityHandle actionOwnerEntHandle, TargetInfo.IReadonly targetInfo, FixVec2 pointerPosition, WorldState.IReadonly worldStateRo, WorldBoardDB.IReadonly worldBoardDbRo, TotemDB.IReadonly totemDbRo)
		{
			// Maps a pointer position to the aim point for each mode. Self, team and totem-radial
			// modes use the caster or totem position, and dynamic modes use the arc position.
			// Line, cone, bounce, spread and target-limit modes use the max-range point along the
			// aim direction, and secondary modes a point beyond the pointer. Radial, SelectUnit
			// and variable-length lines are clamped into range; anything else keeps the pointer.
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var worldBoardDb = worldStateRo.GetWorldBoardDBRo();

			var rangeMode = targetInfo.GetRangeMode();
			if (!TotemHelper.TryGetCasterOrTotemEntityHandle(targetInfo, actionOwnerEntHandle, totemDbRo, out var casterOrTotemHandle))
			{
				// If no caster or totem resolves, the pointer position is returned as is.
				return pointerPosition;
			}

			if (rangeMode == RangeMode.SelfImmediate || rangeMode == RangeMode.TeamImmediate || rangeMode == RangeMode.TotemRadialDistance)
			{
				return worldBoardDbRo.GetEntityPosition(casterOrTotemHandle);
			}
			if (rangeMode == RangeMode.DynamicCone ||
				rangeMode == RangeMode.DynamicStraightLine ||
				rangeMode == RangeMode.DynamicEnemyRadialDistance)
			{
				var targetingIndex = unitCombatDb.GetDynamicTargetingIndex(actionOwnerEntHandle);
				var fixVecTargeting = targetInfo.GetTargetingParamsFixVec2();
				// A bad index or a failed arc lookup falls back to the pointer position.
				if (targetingIndex < 0 || targetingIndex >= fixVecTargeting.Count)
				{
					Log.Error(LogGroups.Gameflow, "Trying to find target index out of range of our dynamic targeting data");
					return pointerPosition;
				}

				if (CombatEngineHelper.TryGetArcToWorldPosition(worldStateRo, casterOrTotemHandle,
					fixVecTargeting[targetingIndex].X,
					fixVecTargeting[targetingIndex].Y,
					out var arcPosition))
				{
					return arcPosition;
				}

				return pointerPosition;
			}


			if (rangeMode == RangeMode.StraightLine ||
				rangeMode == RangeMode.SkillShot ||
				rangeMode == RangeMode.Bounce_PlayerOnly ||
				rangeMode == RangeMode.Spread_PlayerOnly ||
				rangeMode == RangeMode.Cone ||
				rangeMode == RangeMode.RuhnstoneStraightLineTargetLimit)
			{
				var casterOrTotemPosition = worldBoardDbRo.GetEntityPosition(casterOrTotemHandle);
				//If the target position is our source position when attacking in aoi direction, peturb it slightly so we know the right direction to attack in
				if (pointerPosition == casterOrTotemPosition)
				{
					// The direction comes from the owner's rotation, even when the measurement is
					// made from a totem.
					var combatDirection = FixMath.CombatZoneDirection(worldBoardDb.GetEntityRotation(actionOwnerEntHandle));
					var clampedDir = combatDirection.Normalize();
					// The nudge of 1/100 along the facing gives Normalize a non-zero vector to
					// work with.
					pointerPosition += clampedDir * Fix.Ratio(1, 100);
				}
				var vectorToPosition = (pointerPosition - casterOrTotemPosition);
				// The assert only logs. With a max range of zero, the returned point equals the
				// caster or totem position.
				Log.Assert(LogGroups.Inputs, targetInfo.GetRangeRo().GetMaxRange() > Fix.Zero, "TargetInfo Max Range is 0");
				// Example: caster at the origin with max 8 gives (0,8) whether the pointer is at
				// (0,3) or at (0,20).
				return casterOrTotemPosition + vectorToPosition.Normalize() * targetInfo.GetRangeRo().GetMaxRange();
			}

			if (rangeMode == RangeMode.SecondarySkillshot ||
				rangeMode == RangeMode.SecondaryStraightLine)
			{
				var casterOrTotemPosition = worldBoardDbRo.GetEntityPosition(casterOrTotemHandle);
				var vectorToPosition = (pointerPosition - casterOrTotemPosition);
				var vectorToPositionNormalized = vectorToPosition.Normalize();
				// Example: caster at the origin, pointer at (0,5) and max 4 give (0,9). Min range
				// is not used for this point.
				return pointerPosition + vectorToPositionNormalized.Normalize() * targetInfo.GetRangeRo().GetMaxRange();
			}

			if (rangeMode == RangeMode.RadialDistance ||
				rangeMode == RangeMode.SelectUnit ||
				rangeMode == RangeMode.StraightLineVariableRange)
			{
				if (rangeMode == RangeMode.SelectUnit && targetInfo.GetDoesIgnoreRange())
				{
					// SelectUnit that ignores range keeps the raw pointer position.
					return pointerPosition;
				}

				var casterOrTotemPosition = worldBoardDbRo.GetEntityPosition(casterOrTotemHandle);
				var vectorToPosition = (pointerPosition - casterOrTotemPosition);
				var atkRange = vectorToPosition.GetMagnitude();
				var range = targetInfo.GetRangeRo();
				// Example: with min 2 and max 10, a pointer 1 away moves out to 2 and one 12 away
				// moves in to 10. A pointer 6 away falls through and is returned unchanged.
				if (atkRange < range.GetMinRange())
				{
					return casterOrTotemPosition + vectorToPosition.Normalize() * range.GetMinRange();
				}
				if (atkRange > range.GetMaxRange())
				{
					return casterOrTotemPosition + vectorToPosition.Normalize() * range.GetMaxRange();
				}
			}

			return pointerPosition;
		}

		public static FixVec2 FindTargetLimitTargetPosition(EntityHandle actionOwnerEntHandle, TargetInfo.IReadonly targetInfo, FixVec2 originalTargetPosition, WorldState.IReadonly worldStateRo, WorldBoardDB.IReadonly worldBoardDbRo, TotemDB.IReadonly totemDbRo, out EntityHandle foundTargetHandle)
		{
			// The handle defaults to InvalidEntity and stays so for other modes or when no unit
			// lies on the line.
			foundTargetHandle = EntityHandle.InvalidEntity;
			var unitCombatDb = worldStateRo.GetUnitCombatDBRo();
			var combatZoneDb = worldStateRo.GetCombatZoneDBRo();
			// Only the first active combat zone is used for the fence clamp.
			var activeCombatZoneHandle = combatZoneDb.GetFirstActiveCombatZone();
			var rangeMode = targetInfo.GetRangeMode();
			if (!TotemHelper.TryGetCasterOrTotemEntityHandle(targetInfo, actionOwnerEntHandle, totemDbRo, out var casterOrTotemHandle))
			{
				return originalTargetPosition;
			}

			if (rangeMode == RangeMode.RuhnstoneStraightLineTargetLimit)
			{
				// Casts a line of the action's width from min range toward the pointer. The
				// nearest hittable unit, by edge distance, shortens the line to that unit's near
				// edge, and the end is then pulled back to the zone fence.
				var casterOrTotemPosition = worldBoardDbRo.GetEntityPosition(casterOrTotemHandle);
				var casterOrTotemVectorToPosition = (originalTargetPosition - casterOrTotemPosition);
				FixVec2 directionToTarget = casterOrTotemVectorToPosition.Normalize();
				var vectorMaxRange = casterOrTotemPosition + directionToTarget * targetInfo.GetRangeRo().GetMaxRange();
				var vectorStart = directionToTarget * targetInfo.GetRangeRo().GetMinRange() + casterOrTotemPosition;
				var width = targetInfo.GetWidth();
				// Without a valid zone the fence radius is zero. The fence check below then
				// measures zero as well, so it changes nothing.
				var fenceRadius = activeCombatZoneHandle.IsValid && combatZoneDb.GetHasEntity(activeCombatZoneHandle) ? combatZoneDb.GetFenceRadius(activeCombatZoneHandle) : Fix.Zero;
				var targetTeamAlignment = targetInfo.GetTeamAlignment();
				var minRange = Fix.MaxValue;

				// Units are copied into a pooled list and scanned from that copy.
				using (GenericPools.GetList<EntityHandle>(out var checkList, unitCombatDb.GetUnits()))
				{
					// Team relations come from the action owner, while the skip test compares
					// against the caster or totem.
					var team = unitCombatDb.GetTeam(actionOwnerEntHandle);
					foreach (var unitTestTargetHandle in checkList)
					{
						var testTargetTeamAlignment = TeamAlignmentHelper.GetTeamAlignment(team, unitCombatDb.GetTeam(unitTestTargetHandle));

						if (unitTestTargetHandle == casterOrTotemHandle ||
							unitCombatDb.GetIsDead(unitTestTargetHandle) ||
							unitCombatDb.IsPreSpawned(unitTestTargetHandle) ||
							unitCombatDb.GetInvulnerable(unitTestTargetHandle) ||
							(targetTeamAlignment & testTargetTeamAlignment) == 0)
						{
							continue;
						}

						var testTargetPosition = worldBoardDbRo.GetEntityPosition(unitTestTargetHandle);
						var testTargetRadius = unitCombatDb.GetTargetingRadius(unitTestTargetHandle);

						// vectorMaxRange shrinks with each new nearest hit, so later units are
						// tested against the shortened line.
						if (DoesRectangleIntersectCircleInclusive(testTargetPosition,
								testTargetRadius,
								vectorStart,
								vectorMaxRange,
								width,
								out var overlapFactor))
						{
							var vectorToEnemy = (casterOrTotemPosition - testTargetPosition);
							// Example: a unit 7 away with radius 1 gives an adjusted range of 6,
							// so the line now ends 6 from the caster.
							var adjustedRange = FixMath.Max(vectorToEnemy.GetMagnitude() - testTargetRadius, Fix.MinValue);
							if (adjustedRange < minRange)
							{
								foundTargetHandle = unitTestTargetHandle;
								minRange = adjustedRange;
								vectorMaxRange = (casterOrTotemPosition + (directionToTarget * adjustedRange));
							}
						}
					}

					// rangeMagnitude is the current line length, and vectorFinish rebuilds the end
					// point from it.
					casterOrTotemVectorToPosition = casterOrTotemPosition - vectorMaxRange;
					var rangeMagnitude = casterOrTotemVectorToPosition.GetMagnitude();
					var vectorFinish = casterOrTotemPosition + directionToTarget * rangeMagnitude;

					// The distance of the line end from the zone's board position is compared with
					// the fence radius.
					var finalMagnitude = activeCombatZoneHandle.IsValid && worldBoardDbRo.GetHasEntity(activeCombatZoneHandle)
						? (vectorFinish - worldBoardDbRo.GetEntityPosition(activeCombatZoneHandle)).GetMagnitude()
						: Fix.Zero;
					// The end is pulled back along the line by the amount it lies beyond the fence
					// radius. Example: fence 10 and an end 13 from the center shorten the line by
					// 3.
					if (finalMagnitude > fenceRadius)
					{
						var subtract = finalMagnitude - fenceRadius;
						rangeMagnitude = rangeMagnitude - subtract;
						vectorFinish = casterOrTotemPosition + directionToTarget * rangeMagnitude;
					}

					return vectorFinish;
				}
			}

			return originalTargetPosition;
		}

		private static bool IsPointContainedByCircleExclusive(FixVec2 circleOrigin, Fix circleRadius, FixVec2 testPoint)
		{
			// Squared lengths are compared, so no square root is needed. Points exactly on the
			// circle count as outside.
			var checkingLengthSq = (circleOrigin - testPoint).GetSqrMagnitude();
			var radiusSq = FixMath.Square(circleRadius);

			// if the squared distance to the origin from the testing point is smaller than the radius, it's contained in the circle
			return checkingLengthSq < radiusSq;
		}

		/// <summary>
		/// minimum distance between testSegment and the point
		/// </summary>
		private static Fix DistancePointToLineSegment(FixVec2 point, FixVec2 testSegmentA, FixVec2 testSegmentB)
		{
			// The length of the offset vector to the nearest point is the distance.
			return ClosestPointOnLineSegmentRelativeToPoint(point, testSegmentA, testSegmentB).GetMagnitude();
		}

		/// <summary>
		/// minimum distance between testSegment and the center circle
		/// </summary>
		public static Fix DistanceCircleToLineSegment(FixVec2 circleOrigin, Fix circleRadius, FixVec2 testSegmentA, FixVec2 testSegmentB)
		{
			// The result is negative when the center lies within the radius of the segment.
			// Example: a center 1 from the segment with radius 3 gives -2.
			return ClosestPointOnLineSegmentRelativeToPoint(circleOrigin, testSegmentA, testSegmentB).GetMagnitude() - circleRadius;
		}

		/// <summary>
		/// Returns closest point on testSegmentA and testSegmentB relative to the point
		/// </summary>
		private static FixVec2 ClosestPointOnLineSegmentRelativeToPoint(FixVec2 point, FixVec2 testSegmentA, FixVec2 testSegmentB)
		{
			// from https://stackoverflow.com/a/6853926
			FixVec2 a = point - testSegmentA;
			// Returns the offset from point to the nearest point on segment A-B, not a position.
			// Projecting a onto b gives the fraction t, which is clamped to [0,1] so the result
			// stays on the segment.
			FixVec2 b = testSegmentB - testSegmentA;

			// we can't use our dot product method here since
			// - the values are too large for a fix, they're squared distances
			// - it's already Raw. 
			// This was an easier alternative
			long dot = FixMath.GetRawDotProduct(a, b);
			long lenSq = FixMath.GetRawDotProduct(b, b);

			// This guards the division below against a zero-length segment.
			if (lenSq == 0)
			{
				return point;
			}

			// Example: with A (0,0), B (10,0) and point (4,3), t is 0.4 and the offset is (0,-3),
			// so the distance is 3. For point (-2,1), t clamps to 0 and the offset is (2,-1).
			Fix t = FixMath.Clamp(new Fix((int)FixMath.DivideRaw(dot, lenSq)), Fix.Zero, Fix.One);
			return (b * t) - a;
		}

		/// <summary>
		/// returns true if circle intersects with the rectangle defined by the center between testRectCenterA/B and thickness(width)
		/// </summary>
		public static bool DoesRectangleIntersectCircleInclusive(FixVec2 circleOrigin, Fix circleRadius, FixVec2 testRectCenterA, FixVec2 testRectCenterB, Fix testRectThickness, out Fix overlap)
		{
			// Computes the signed distance from the circle's center to a box that runs from A to
			// B, with the given full thickness. The circle intersects when that distance is at
			// most its radius. A zero-length box always returns false.
			overlap = 0;
			Fix half = Fix.Ratio(1, 2);
			FixVec2 testVec = testRectCenterB - testRectCenterA;
			Fix testLen = testVec.GetMagnitude();

			if (testLen <= Fix.Zero)
			{
				return false;
			}

			FixVec2 segmentNormal = testVec / testLen;
			FixVec2 center = circleOrigin - (testRectCenterA + testRectCenterB) * half;
			// Rotates the center into the box's own frame, with x along the segment and y across
			// it.
			center = FixMath.Mat2Mul(new FixVec2(segmentNormal.X, segmentNormal.Y), new FixVec2(-segmentNormal.Y, segmentNormal.X), center);
			// Taking absolute values folds every point into one quadrant. Subtracting the half
			// extents leaves per-axis distances outside the box, which are negative inside it.
			center = FixMath.Abs(center) - new FixVec2(testLen, testRectThickness) * half;

			// This signed distance is positive outside the box and negative inside it. Example: A
			// (0,0), B (10,0), thickness 2 and circle center (5,3) give (-5,2), so the distance is
			// 2. A radius of 1 misses and a radius of 2 hits.
			var filletedSdf = FixMath.Max(center, FixVec2.Zero).GetMagnitude()
				+ FixMath.Min(FixMath.Max(center.X, center.Y), Fix.Zero);

			// overlap is the signed distance divided by half the thickness, taken as an absolute
			// value. In the example above it comes out as 2.
			overlap = FixMath.Abs(filletedSdf / (testRectThickness / 2));

			return filletedSdf <= circleRadius;
		}

		/// <summary>
		/// For SkillShot, runs Select and, if a unit is found and still on the board, returns that
		/// unit's position. Otherwise it returns false with targetPosition. Every other mode
		/// returns true with targetPosition unchanged.
		/// </summary>
		public static bool TryGetMovesToTargetOverride(EntityHandle entityHandle, Team team, TargetInfo.IReadonly targetInfo, FixVec2 targetPosition, WorldState.IReadonly worldState, out FixVec2 movesToPosition)
		{
			var worldBoardDb = worldState.GetWorldBoardDBRo();
			if (targetInfo.GetRangeMode() == RangeMode.SkillShot)
			{
				using (GenericPools.GetList<EntityHandle>(out var targets))
				{
					// Selection here runs as Team.Friendly with targetSelfOnly false, whatever
					// team was passed in.
					Select(entityHandle, Team.Friendly, targetInfo, false, targetPosition, worldState, targets);
					if (targets.Count > 0 && worldBoardDb.GetHasEntity(targets[0]))
					{
						movesToPosition = worldBoardDb.GetEntityPosition(targets[0]);
						return true;
					}
				}
			}
			else
			{
				movesToPosition = targetPosition;
				return true;
			}
			movesToPosition = targetPosition;
			return false;
		}

		/// <summary>
		/// returns true if line segment intersects with an AABB using inclusive comparison  
		/// uses the slabs method from online
		/// </summary>
		private static bool DoesLineSegmentIntersectAabbInclusive(FixVec2 boxOrigin, FixVec2 boxHalfDimensions, FixVec2 testSegmentA, FixVec2 testSegmentB)
		{
			// Slab test: it computes the fractions along A-B at which the segment enters and
			// leaves the box's x and y bands. The segment hits when those intervals overlap within
			// (0,1). For an axis-parallel segment, Fix.MaxValue stands in for the inverse
			// gradient.
			FixVec2 testVec = testSegmentB - testSegmentA;
			Fix onePerGradientX = testVec.X != 0 ? (1 / testVec.X) : Fix.MaxValue;
			Fix onePerGradientY = testVec.Y != 0 ? (1 / testVec.Y) : Fix.MaxValue;
			// The sign picks which side of each slab is entered first, so the Min values are entry
			// times and the Max values exit times.
			Fix inverseSignX = FixMath.Sign(onePerGradientX);
			Fix inverseSignY = FixMath.Sign(onePerGradientY);

			var slabCenterTimeMinX = (boxOrigin.X - inverseSignX * boxHalfDimensions.X - testSegmentA.X) * onePerGradientX;
			var slabCenterTimeMinY = (boxOrigin.Y - inverseSignY * boxHalfDimensions.Y - testSegmentA.Y) * onePerGradientY;

			var slabCenterTimeMaxX = (boxOrigin.X + inverseSignX * boxHalfDimensions.X - testSegmentA.X) * onePerGradientX;
			var slabCenterTimeMaxY = (boxOrigin.Y + inverseSignY * boxHalfDimensions.Y - testSegmentA.Y) * onePerGradientY;

			if (slabCenterTimeMinX > slabCenterTimeMaxY || slabCenterTimeMinY > slabCenterTimeMaxX)
			{
				return false;
			}

			var slabCenterTimeMin = slabCenterTimeMinX > slabCenterTimeMinY ? slabCenterTimeMinX : slabCenterTimeMinY;
			var slabCenterTimeMax = slabCenterTimeMaxX < slabCenterTimeMaxY ? slabCenterTimeMaxX : slabCenterTimeMaxY;

			// The test rejects when entry happens at or after the segment end, or exit at or
			// before its start.
			if (slabCenterTimeMin >= Fix.One || slabCenterTimeMax <= Fix.Zero)
			{
				return false;
			}

			return true;
		}
	}
}
