/*
 * Collects the targeting, distance, rotation and action helpers that bot actions call. Range
 * checks read positions from the client's world board and physics state. The nearest-entity
 * searches scan the active entities and keep the one with the smallest center-to-center distance
 * below the limit, and SelectTarget picks among these checks by targeting mode. Other helpers turn
 * a target into a facing angle or a blackboard goal position, buffer interaction state changes as
 * world commands, and write trace logs that exist only in builds defining BOTBRAIN_TRACE_LOG.
 */
using System.Diagnostics;
using UnityEngine;
using Cinemachine.Utility;
using CoreInter = LansaLix.Ares.CoreUtils.CoreInterpolator;

namespace LansaLix.Ares
{
	using ReplaySystem;
	using FixedPointy;
	using Ares.SharedSOs;
	using SharedDataLoader;

	public static class BotBrainUtils
	{
		public static readonly string DEBUG_TRACE_FILTER = "";


		public static bool IsLinkedToLocalPlayer(ViewsSystem.Components comps, EntityHandle linkedEntity) {
			if (linkedEntity.IsValid && linkedEntity == comps.network.LocalEntityHandle)
				return true;
			return false;
		}

		/// <summary>
		/// Physics is read from the non-predicted world state and positions from the predicted one.
		/// A maxDistance of zero means no limit. Only the instigator is checked for presence on the
		/// board, and the test uses the helper's separation distance rather than center distance.
		/// </summary>
		public static bool IsEntityInRange(ViewsSystem.Components comps, EntityHandle instigatorEntity, EntityHandle queryEntity, Fix maxDistance) {
			var physicsRo = comps.worldClient.GetWorldStateRo().GetPhysicsRo();
			var worldBoardDbRo = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();
			
			if (!worldBoardDbRo.GetHasEntity(instigatorEntity))
				return false;
		    if (maxDistance == Fix.Zero)
		    	maxDistance = Fix.MaxValue;

		    var containerPos = worldBoardDbRo.GetEntityPosition(instigatorEntity);
			bool isWithinRange = WorldEngineHelper.GetSeparationDistanceFromEntityAtPosition(instigatorEntity, queryEntity, containerPos, false, physicsRo, worldBoardDbRo) <= maxDistance;
			return isWithinRange;
		}

		// Handles - Generic
		public static bool GetNearestEntityInRange(ViewsSystem.Components comps, BotBlackboard blackboard, EntityHandle botEntity, 
			Fix maxDistance, EntityType desiredEntityType, out EntityHandle nearestEntity) {

			nearestEntity = EntityHandle.InvalidEntity;
			var entityDBRo = comps.worldClient.GetWorldStateRo().GetEntityDBRo();
			var interactableDBRo = comps.worldClient.GetWorldStateRo().GetInteractableDBRo();
			var worldBoardDbRo = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();
		    var physicsRo = worldBoardDbRo.GetPhysicsRo();

		    Fix nearest = Fix.MaxValue;
		    foreach (var entity in entityDBRo.GetActiveEntities()) {
		    	// Skip self
		    	if (entity == botEntity)
		    		continue;
		    	// Skip and invalid entities
		    	if(!worldBoardDbRo.GetHasEntity(entity))
		    		continue;

		    	// Set only for entities of the requested type; interactables must also pass the
		    	// visibility and current-state checks below.
		    	bool asks = false;
				if (desiredEntityType == entityDBRo.GetEntityType(entity)) {
					if (desiredEntityType == EntityType.Interactable) {
						InteractableData iactData;
						if (InteractableHelper.TryGetInteractableData(entity, interactableDBRo, comps.assetLibrary, out iactData, expectToFind:false)) {
							// Skips interactables that are not visible to kwills when this bot is
							// a cosmetic or is itself an NPC kwill interactable.
							if (!iactData.IsVisibleToKwills && (blackboard.BotEntityType == EntityType.Cosmetic || (blackboard.IactData != null && blackboard.IactData.IsNpcInteractableKwill)))
								continue;
							bool canInteractInCurrentState = false;
							// Interaction permission is checked for the local player's entity, not
							// for the bot.
							if(InteractableHelper.TryGetCanInteractInCurrentState(iactData, entity, comps.network.LocalEntityHandle, interactableDBRo, out canInteractInCurrentState) && canInteractInCurrentState)
								asks = true;
						}
					} else {
						asks = true;
					}
				}
				if (asks) {
					// A missing target comes back as Fix.MaxValue and so never passes these strict
					// tests. The limit test is also strict, so an entity exactly at maxDistance is
					// skipped.
					var distance = GetDistanceToTargetCenter(physicsRo, blackboard, botEntity, entity);
					if (distance < maxDistance && distance < nearest) {
						nearest = distance;
			        	nearestEntity = entity;
			        }
				}
		    }
		    return nearestEntity.IsValid;
		}
		
		// Handles - Specific
		public static bool GeNearestPlayerInRange(ViewsSystem.Components comps, BotBlackboard blackboard, EntityHandle botEntity, Fix maxDistance, out EntityHandle nearestPlayerEntity) {
			nearestPlayerEntity = EntityHandle.InvalidEntity;
			if (botEntity.IsInvalid)
				return false;

			var entityDBRo = comps.worldClient.GetWorldStateRo().GetEntityDBRo();
			var physicsRo = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo().GetPhysicsRo();
			var unitDBRo = comps.worldClient.GetWorldStateRo().GetUnitCombatDBRo();

		    // Zero means no limit, as in IsEntityInRange.
		    if (maxDistance == Fix.Zero)
		    	maxDistance = Fix.MaxValue;

		    Fix nearest = Fix.MaxValue;
		    foreach (var entity in entityDBRo.GetActiveEntities()) {
		    	// Only units flagged as players are kept; the bot itself is not excluded by handle
		    	// in this search.
		    	if (entityDBRo.GetEntityType(entity) != EntityType.Unit)
		    		continue;
		    	if (!UnitCombatDBHelper.GetUnitIsPlayer(unitDBRo, entity))
		    		continue;

				var distance = GetDistanceToTargetCenter(physicsRo, blackboard, botEntity, entity);
				if (distance < maxDistance && distance < nearest) {
					nearest = distance;
		        	nearestPlayerEntity = entity;
		        }
		    }
		    return nearestPlayerEntity.IsValid;
		}

		// Use World Board Position 
		// (Works with Cosmetics too)
		public static Fix GetDistanceToTargetCenter(WorldStatePhysics.IReadonly physicsRo, BotBlackboard blackboard, 
			EntityHandle botEntity, EntityHandle targetEntity) {

			var result = Fix.MaxValue;
			if (!physicsRo.GetHasEntity(targetEntity))
				return result;

		    var targetPos = physicsRo.GetEntityCollisionPosition(targetEntity);
			FixedPointy.FixVec2 botPos;
			// Cosmetic bots take their position from the FX controller; other bots use their
			// physics collision position.
			if (blackboard.BotEntityType == EntityType.Cosmetic) {
				if (blackboard.iBotFxStateController.IsNullOrDestroyed())
					return result;
				botPos = blackboard.iBotFxStateController.GetFxPosition().ToFixVec2();
			} else {
				if (!physicsRo.GetHasEntity(botEntity))
					return result;
				botPos = physicsRo.GetEntityCollisionPosition(botEntity);
			}
			// Using Collision Position for both of them
			result = (targetPos - botPos).GetMagnitude();
			return result;
		}
		// Different from above
		public static Fix GetSeperationDistanceToTarget(FixedPointy.FixVec2 queryPosition, EntityHandle targetEntity, WorldStatePhysics.IReadonly physicsRo) {
			// Subtracts the target's collision radius from the center distance: a point 5 units
			// from a center with radius 1.5 gives 3.5, and a point inside the radius gives a
			// negative value.
			var targetRadius = physicsRo.GetEntityCollisionRadius(targetEntity);
			var targetPos = physicsRo.GetEntityCollisionPosition(targetEntity);
			var dist = (queryPosition - targetPos).GetMagnitude() - targetRadius;
			return dist;
	    }

	    // General Method
	    public static EntityHandle SelectTarget(ViewsSystem.Components comps, BotBlackboard blackboard, 
	    	EntityHandle botEntity, EntityHandle linkedEntity, BotBrainTargetingMode targetingMode, float maxRange) {
	
			// Stays invalid when the mode is unmatched or when the chosen check or search finds
			// nothing.
			EntityHandle result = EntityHandle.InvalidEntity;
			switch(targetingMode) {
				case BotBrainTargetingMode.LinkedEntity:
					// The bot is the instigator here, so this check requires the bot, not the
					// linked entity, to be on the world board.
					if (IsEntityInRange(comps, botEntity, linkedEntity, maxRange.ToFix())) {
						result = linkedEntity;
					}
					break;

				case BotBrainTargetingMode.LocalPlayer:
					if (IsEntityInRange(comps, botEntity, comps.network.LocalEntityHandle, maxRange.ToFix())) {
			    		result = comps.network.LocalEntityHandle;
			    	}
			    	break;

				case BotBrainTargetingMode.NearestUnit:
					GetNearestEntityInRange(comps, blackboard, botEntity, maxRange.ToFix(), EntityType.Unit, out result);
					break;

				case BotBrainTargetingMode.NearestUnitPlayer:
					GeNearestPlayerInRange(comps, blackboard, botEntity, maxRange.ToFix(), out result);
					break;

				case BotBrainTargetingMode.NearestInteractable:
					GetNearestEntityInRange(comps, blackboard, botEntity, maxRange.ToFix(), EntityType.Interactable, out result);
					break;
			}
			return result;
		}

		// Rotation Helper Methods
		public static float GetRotationToTarget(WorldBoardDB.IReadonly worldBoardDbRo, EntityHandle botEntity, EntityHandle targetEntity) {
			var targetPos = worldBoardDbRo.GetEntityPosition(targetEntity);
		    var botPos = worldBoardDbRo.GetEntityPosition(botEntity);
		    var botDir = (targetPos - botPos).Normalize();
		    // When both positions coincide the direction is zero, and the result is 0 instead of
		    // an angle.
		    var botRot = (botDir != FixedPointy.FixVec2.Zero) ? FixedPointy.FixMath.Atan2(-botDir.Y, botDir.X) + (Fix)90 : Fix.Zero;
		    return botRot.ToFloat();
		}
		public static float GetRotationToTarget(WorldBoardDB.IReadonly worldBoardDbRo, Vector3 fromPosition, EntityHandle targetEntity) {
		    Vector3 targetPos = worldBoardDbRo.GetEntityPosition(targetEntity).FixVec2ToVector3();
		    var botDir = (targetPos - fromPosition).normalized;
		    if (botDir.AlmostZero()) {
		    	return 0;
		    }
		    // Angle on the x/z plane shifted by 90 degrees: a target along +x gives atan2(0, 1) =
		    // 0 and so 90, and a target along +z gives -90 + 90 = 0.
		    var botRot = Mathf.Atan2(-botDir.z, botDir.x) * Mathf.Rad2Deg + 90;
		    return botRot;
		}

		// Action Helper Methods
		public static bool TriggerInteractionStateTransition(ViewsSystem.Components comps, EntityHandle iactEntity, EntityHandle instigatorEntity, InteractionStateTransitionTrigger trigger) {
			if (iactEntity.IsInvalid)
				return false;
			var interactableDBRo = comps.worldStateRo.GetInteractableDBRo();
			if (!interactableDBRo.GetHasEntity(iactEntity))
				return false;
			InteractableData iactData;
			InteractionStateMachine iactSm;
			InteractionStateTransition iactTransition;
			if (InteractableHelper.TryGetInteractionStateTransition(iactEntity, instigatorEntity, trigger, interactableDBRo, comps.assetLibrary, out iactData, out iactSm, out iactTransition)) {
				// The change is buffered as a world command rather than applied here, so true
				// means a matching transition was found and queued, not that the state has already
				// changed.
				var intState = new WorldCommandEntityInteractionStateChange(instigatorEntity, iactEntity, iactTransition.GetTransitionHandle(), iactTransition.MustBeScheduled());
				comps.worldClient.BufferWorldCommand(intState);
				return true;
			}
			return false;
		}

		public static void SetGoalPositionToTargetEntity(ViewsSystem.Components comps, WorldBoardDB.IReadonly worldBoardDbRo, BotBlackboard blackboard, EntityHandle targetEntity, Vector3 posOffset, bool allowInterpolation=true) {
			// An unknown target leaves the goal flag and goal position untouched.
			if (!worldBoardDbRo.GetHasEntity(targetEntity))
				return;

			// If we are just wanting to interact with the Target where the Target is...
			// Just go directly to his position
			var targetPos_Next = worldBoardDbRo.GetEntityPosition(targetEntity).FixVec2ToVector3() + posOffset;
			// The goal is recorded even when the bot is also teleported below.
			blackboard.SetBool(BotBlackboard.HAS_POS_GOAL, true);
            // Teleporting needs interpolation turned off, a cosmetic bot with a live controller,
            // and a controller that is an FxController; in every other case only the goal is set.
            blackboard.SetVector(BotBlackboard.POS_GOAL, targetPos_Next);

            // Just Teleport if we shouldnt be gradually modifying the Bot Position ...
			if (!allowInterpolation && blackboard.BotEntityType == EntityType.Cosmetic && !blackboard.iBotFxStateController.IsNullOrDestroyed()) {
				(blackboard.iBotFxStateController as FxController)?.SetFxPosition(targetPos_Next);
            }
		}

		public static void TeleportInteractableToTargetEntity(ViewsSystem.Components comps, WorldBoardDB.IReadonly worldBoardDbRo, EntityHandle botEntity, EntityHandle targetEntity, BotBlackboard blackboard, Vector3 posOffset, bool allowInterpolation=true) {
			return;
		}

		public static void FlushUpdatedPositionToServer(ViewsSystem.Components comps, EntityHandle botEntity, BotBlackboard blackboard) {
			return;
		}
		
		/// <summary>
		/// Conditional removes these calls, including evaluation of the message, from builds that
		/// do not define BOTBRAIN_TRACE_LOG.
		/// </summary>
		[Conditional("BOTBRAIN_TRACE_LOG")]
		public static void TraceLog(string message) {
			Log.Warning(LogGroups.Engine, message + "  @Time:" + Time.time.ToString("N3"));
		}
		[Conditional("BOTBRAIN_TRACE_LOG")]
		public static void TraceLog(string message, BotBlackboard blackboard) {
			// The message is skipped only when the bot's debug name and the filter are both
			// non-empty and the name does not contain the filter.
			if(!string.IsNullOrEmpty(blackboard.DebugName) && !string.IsNullOrEmpty(BotBrainUtils.DEBUG_TRACE_FILTER) &&  !blackboard.DebugName.Contains(BotBrainUtils.DEBUG_TRACE_FILTER))
				return;
			Log.Warning(LogGroups.Engine, message + "  @Time:" + Time.time.ToString("N3"));
		}
	}
}
