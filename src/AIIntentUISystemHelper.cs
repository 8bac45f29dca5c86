/*
 * Static helpers that answer AI intent UI questions: whether a unit is predicted to hit a given
 * target, and how much damage an ability, a status effect or a single action would deal. The range
 * checks read positions and combat data from the world board and unit-combat databases, and the
 * targeting check hands off to TargetSelector. The three public damage entry points set their
 * outputs to zero and then feed one private walker. That walker finds the entry node of the
 * action's graph and steps through the nodes with CollectDamage, adding up base and adjusted
 * damage. World data is reached only through read-only interfaces.
 */
using System;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using SetupNodes = LansaLix.Ares.SharedSOs.SetupNodes;

namespace LansaLix
{
    public static class AIIntentUISystemHelper
    {
        /// <summary>
        /// Returns true only when the timing type is OnNextTurnDirectAttack, both units exist in
        /// both databases, the instigator's current direct target is targetUnit, and the distance
        /// between them is within maxAbilityDistance plus the target's targeting radius.
        /// </summary>
        public static bool HasPredictedDirectTargetInRange(WorldBoardDB.IReadonly worldBoardDbRo, UnitCombatDB.IReadonly unitCombatDbRo, EntityHandle instigatorUnit, EntityHandle targetUnit, AIActionTimingType actionTimingType, float maxAbilityDistance)
        {
            // A unit is never treated as predicted to target itself, so this returns false before
            // any lookup.
            if (instigatorUnit == targetUnit)
            {
                return false;
            }

            // Every other timing type skips this block and reaches the final return false.
            if (actionTimingType == AIActionTimingType.OnNextTurnDirectAttack)
            {
                if (!(worldBoardDbRo.GetHasEntity(instigatorUnit) && unitCombatDbRo.GetHasEntity(instigatorUnit)))
                {
                    return false;
                }
                if (!(worldBoardDbRo.GetHasEntity(targetUnit) && unitCombatDbRo.GetHasEntity(targetUnit)))
                {
                    return false;
                }

                // Only the unit the instigator already has as its direct target counts, so any
                // other target returns false even when it is in range.
                var actualTargetedUnit = unitCombatDbRo.GetDirectTargetEntityHandle(instigatorUnit);
                if (actualTargetedUnit != targetUnit)
                {
                    return false;
                }

                var unitPos = worldBoardDbRo.GetEntityPosition(instigatorUnit);
                var targetPos = worldBoardDbRo.GetEntityPosition(targetUnit);
                var diff = unitPos - targetPos;
                var distance = diff.GetMagnitude();
                // The target's targeting radius is added to the allowed reach below, which widens
                // the range for larger targets.
                var colliderRadius = unitCombatDbRo.GetHasEntity(targetUnit) ? unitCombatDbRo.GetTargetingRadius(targetUnit) : (Fix)0;

                // The fixed-point values are converted to float for the comparison. For example, a
                // distance of 5.5 with a maximum of 5 and a radius of 0.75 gives 5.5 <= 5.75, so
                // the result is true.
                if (distance.ToFloat() <= maxAbilityDistance + colliderRadius.ToFloat())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether TargetSelector would include targetUnit for this targeting info aimed at
        /// targetPosition. It returns false for self-targeting, and also when either unit is
        /// missing from the world board or unit-combat database.
        /// </summary>
        public static bool HasPredictedTargetInRange(WorldState.IReadonly worldStateRo, EntityHandle instigatorUnit, EntityHandle targetUnit, TargetInfo.IReadonly targetInfo, FixVec2 targetPosition)
        {
            if (instigatorUnit == targetUnit)
            {
                return false;
            }

            var worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            if (!(worldBoardDbRo.GetHasEntity(instigatorUnit) && unitCombatDbRo.GetHasEntity(instigatorUnit)))
            {
                return false;
            }
            if (!(worldBoardDbRo.GetHasEntity(targetUnit) && unitCombatDbRo.GetHasEntity(targetUnit)))
            {
                return false;
            }

            // The instigator's team is passed so that the selector judges the target relative to
            // that side.
            Team team = unitCombatDbRo.GetTeam(instigatorUnit);
            return TargetSelector.ContainsTarget(instigatorUnit, team, targetUnit, targetInfo, false, targetPosition, out var _, worldStateRo);
        }

        /// <summary>
        /// Adds up predicted damage over every action of the ability that would apply to the
        /// target; every applying action adds into the same totals through the ref parameters. All
        /// outputs stay zero when the caster has no combat entry.
        /// </summary>
        public static void CalculatePredictedDamageFromAbility(
            EntityHandle casterUnitHandle,
            EntityHandle targetUnitHandle,
            AbilityData abilityData,
            Handle<AbilityInUse> abilityInUseHandle,
            bool previewOnly,
            DamagePreviewType damagePreviewType,
            WorldState.IReadonly worldStateRo,
            SharedDataLoader.AssetLibrary assetLibrary,
            out int baseDamageAmount,
            out int adjustedDamageAmount,
            out bool ignoresShields)
        {
            baseDamageAmount = 0;
            adjustedDamageAmount = 0;
            ignoresShields = false;
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            if (!unitCombatDbRo.GetHasEntity(casterUnitHandle))
            {
                return;
            }
            var sourceTeam = unitCombatDbRo.GetHasEntity(casterUnitHandle) ? unitCombatDbRo.GetTeam(casterUnitHandle) : Team.None;
            // A target with no combat entry is given Team.None for the alignment check below.
            var targetTeam = unitCombatDbRo.GetHasEntity(targetUnitHandle) ? unitCombatDbRo.GetTeam(targetUnitHandle) : Team.None;
            foreach (var actionDataWrapper in abilityData.GetActionDataWrappers())
            {
                bool willApply = false;
                // Self-only actions count only when the caster and the target are the same entity,
                // whatever their teams.
                if (actionDataWrapper.GetSelfOnly())
                {
                    if (casterUnitHandle == targetUnitHandle)
                    {
                        willApply = true;
                    }
                }
                else
                {
                    // Otherwise alignment is treated as bit flags: the action applies when its
                    // alignment mask shares any bit with the alignment between source and target
                    // teams.
                    var teamAlignment = TeamAlignmentHelper.GetTeamAlignment(sourceTeam, targetTeam);
                    var actionTeamAlignment = actionDataWrapper.GetTeamAlignment();
                    var matchesAlignment = (actionTeamAlignment & teamAlignment) != 0;
                    if (matchesAlignment)
                    {
                        willApply = true;
                    }
                }

                if (willApply)
                {
                    var actionData = actionDataWrapper.GetAction();
                    // No attached unit, a stack count of 0 and no status effect are passed;
                    // because abilityData is not null, the walker builds an ability action state.
                    CalculatePredictedDamageFromActionImpl(casterUnitHandle, EntityHandle.InvalidEntity, targetUnitHandle, actionData, 0, abilityData, abilityInUseHandle, null, Handle<StatusEffect>.Invalid, previewOnly, damagePreviewType, worldStateRo, assetLibrary, ref baseDamageAmount, ref adjustedDamageAmount, ref ignoresShields);
                }
            }
        }
        
        /// <summary>
        /// Adds up the damage of one status effect action over every instance of that effect on the
        /// attached unit. Each instance is run with its own source unit as the caster and its own
        /// stack count. The outputs stay zero when the unit has no status-effect entry or no
        /// matching instance.
        /// </summary>
        public static void CalculatePredictedDamageFromStatusEffectAction(
            EntityHandle attachedUnitHandle,
            EntityHandle damageContextUnitHandle,
            StatusEffectData statusEffectData,
            ActionData actionData,
            WorldState.IReadonly worldStateRo,
            SharedDataLoader.AssetLibrary assetLibrary,
            out int baseDamageAmount,
            out int adjustedDamageAmount,
            out bool ignoresShields)
        {
            baseDamageAmount = 0;
            adjustedDamageAmount = 0;
            ignoresShields = false;
            var statusEffectDb = worldStateRo.GetStatusEffectDBRo();
            if (!statusEffectDb.GetHasEntity(attachedUnitHandle))
            {
                return;
            }
            var effects = statusEffectDb.GetStatusEffects(attachedUnitHandle);
            foreach (var effect in effects)
            {
                // Instances are matched by data Guid, so several instances of the same effect each
                // add their own damage.
                if (effect.StatusDataId == statusEffectData.Guid)
                {
                    // This path always runs in preview with the StatusEffectState preview type;
                    // abilityData is null, so the walker picks the status-effect action state.
                    CalculatePredictedDamageFromActionImpl(effect.SourceUnitEntityHandle, attachedUnitHandle, damageContextUnitHandle, actionData, effect.Stacks, null, Handle<AbilityInUse>.Invalid, statusEffectData, effect.InstanceHandle, true, DamagePreviewType.StatusEffectState, worldStateRo, assetLibrary, ref baseDamageAmount, ref adjustedDamageAmount, ref ignoresShields);
                }
            }
        }

        /// <summary>
        /// Public wrapper that exposes the full parameter set: it sets the outputs to zero and
        /// makes a single walker call, so the results are that one action's totals.
        /// </summary>
        public static void CalculatePredictedDamageFromAction(
            EntityHandle casterEntHandle,
            EntityHandle attachedUnitHandle,
            EntityHandle contextTargetUnitHandle,
            ActionData actionData,
            int stackCount,
            AbilityData abilityData,
            Handle<AbilityInUse> abilityInUseHandle,
            StatusEffectData statusEffectData,
            Handle<StatusEffect> statusEffectInstanceHandle,
            bool previewOnly,
            DamagePreviewType damagePreviewType,
            WorldState.IReadonly worldStateRo,
            SharedDataLoader.AssetLibrary assetLibrary,
            out int baseDamageAmount,
            out int adjustedDamageAmount,
            out bool ignoresShields)
        {
            baseDamageAmount = 0;
            adjustedDamageAmount = 0;
            ignoresShields = false;
            CalculatePredictedDamageFromActionImpl(casterEntHandle, attachedUnitHandle, contextTargetUnitHandle, actionData, stackCount, abilityData, abilityInUseHandle, statusEffectData, statusEffectInstanceHandle, previewOnly, damagePreviewType, worldStateRo, assetLibrary, ref baseDamageAmount, ref adjustedDamageAmount, ref ignoresShields);
        }

        /// <summary>
        /// Core walker. It adds into the ref totals rather than setting them, so callers must set
        /// them first. If the graph is null or has no entry node, nothing changes.
        /// </summary>
        private static void CalculatePredictedDamageFromActionImpl(
            EntityHandle casterEntHandle,
            EntityHandle attachedUnitHandle,
            EntityHandle contextTargetUnitHandle,
            ActionData actionData,
            int stackCount,
            AbilityData abilityData,
            Handle<AbilityInUse> abilityInUseHandle,
            StatusEffectData statusEffectData,
            Handle<StatusEffect> statusEffectInstanceHandle,
            bool previewOnly,
            DamagePreviewType damagePreviewType,
            WorldState.IReadonly worldStateRo,
            SharedDataLoader.AssetLibrary assetLibrary,
            ref int baseDamageAmount,
            ref int adjustedDamageAmount,
            ref bool ignoresShields)
        {
            // The profiling sample is disposed when the method exits, so it covers the whole walk.
            using var profiling = new ProfilingUtils.Sample("CalculatePredictedDamageFromAction");
            var actionGraph = actionData.GetActionGraph();
            if (actionGraph == null)
            {
                return;
            }
            ActionNodeBase nextNode = default;
            // The first ActionNodeEntry in node order is where the walk starts; later entry nodes
            // are ignored.
            foreach (var node in actionGraph.nodes)
            {
                if (node is ActionNodeBase actionNodeBase && actionNodeBase is SetupNodes.ActionNodeEntry)
                {
                    nextNode = actionNodeBase;
                    break;
                }
            }
            // A stand-alone status effect state that carries the effect Guid (an empty string when
            // there is no effect), the stack count, the instance handle and the caster, with the
            // context target set next.
            var sourceStatusEffectState = new StatusEffectState(statusEffectData?.Guid ?? string.Empty, stackCount, 0, EntityHandle.InvalidEntity, statusEffectInstanceHandle, casterEntHandle, false, false, 0, false, false, false, false, default);
            sourceStatusEffectState.SetContextTargetUnit(contextTargetUnitHandle);
            // State choice: abilityData takes priority, then statusEffectData, then a plain
            // action. Each state is created in damage-collection mode with the given preview type.
            var actionState = abilityData != null ? ActionState.CreateCollectDamageForAbility(casterEntHandle, contextTargetUnitHandle, abilityData, abilityInUseHandle, actionData, damagePreviewType) : (statusEffectData != null? ActionState.CreateCollectDamageForStatusEffect(casterEntHandle, attachedUnitHandle, sourceStatusEffectState, statusEffectData, actionData, damagePreviewType) : ActionState.CreateCollectDamageForAction(casterEntHandle, contextTargetUnitHandle, sourceStatusEffectState, actionData, damagePreviewType));
            while (nextNode != null)
            {
                // Each node returns the next node to visit, and null ends the walk. ignoresShields
                // is overwritten at every step, so the value kept is the one from the last node
                // visited.
                nextNode = nextNode.CollectDamage(actionState, actionData, previewOnly, worldStateRo, assetLibrary, out var baseDamageForNode, out var ignoresShieldsForNode, out var adjustedDamageForNode, out ignoresShields);
                // Per-node amounts add up; for example, nodes giving 10 and 5 base damage leave
                // baseDamageAmount at 15, and adjusted damage adds up the same way.
                baseDamageAmount += baseDamageForNode;
                adjustedDamageAmount += adjustedDamageForNode;
            }
        }
    }
}
