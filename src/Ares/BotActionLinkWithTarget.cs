/*
 * Bot action that links an unlinked interactable bot with a nearby unit or player. CanRun and
 * GetPriorityScore allow it only while the linked handle is invalid. UpdateAction searches within
 * TargetingRangeOuter and buffers a WorldCommandLinkInteractable with the world client. Once a
 * linked handle is valid, both checks rule the action out.
 */
using FixedPointy;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares {
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionFindTarget")]
    public class BotActionLinkWithTarget : BotAction
    {
        public override bool CanRun(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionLinkWithTarget.CanRun");
            
            // A bot that is already linked is never relinked through this action.
            if (linkedEntityHandle.IsValid)
                return false;
            
            InteractableDB.IReadonly interactableDbRo = comps.worldStateRo.GetInteractableDBRo();
            // Only bots with an interactable entry qualify, matching the interactable link command
            // sent in UpdateAction.
            if (!interactableDbRo.GetHasEntity(botEntity))
                return false;

            return CanRunInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }
        
        public override float GetPriorityScore(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionLinkWithTarget.GetPriorityScore");
            
            // Mirrors CanRun's link test: any valid, unlinked bot scores MaxPriority.
            if (botEntity.IsValid && linkedEntityHandle.IsInvalid)
                return MaxPriority;
            
            return 0f;
        }
        
        public override void UpdateAction(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionLinkWithTarget.UpdateAction");
            
            // The range is converted to fixed point once and used by both searches.
            Fix targetingRangeOuter = TargetingRangeOuter.ToFix();
            switch (TargetingMode)
            {
                case BotBrainTargetingMode.NearestUnit:
                    if (BotBrainUtils.GetNearestEntityInRange(comps, blackboard, botEntity, targetingRangeOuter, EntityType.Unit, out EntityHandle targetEntity))
                    {
                        InteractableDB.IReadonly interactableDbRo = comps.worldStateRo.GetInteractableDBRo();
                        // Interactable membership is checked again before sending; without it no
                        // command is buffered.
                        if (!interactableDbRo.GetHasEntity(botEntity))
                            break;

                        WorldCommandLinkInteractable worldCommand = new WorldCommandLinkInteractable(botEntity, targetEntity);
                        comps.worldClient.BufferWorldCommand(worldCommand);
                    }
                    break;
                
                case BotBrainTargetingMode.NearestUnitPlayer:
                    // Same flow as NearestUnit, but the target comes from GeNearestPlayerInRange.
                    if (BotBrainUtils.GeNearestPlayerInRange(comps, blackboard, botEntity, targetingRangeOuter, out EntityHandle playerEntity))
                    {
                        InteractableDB.IReadonly interactableDbRo = comps.worldStateRo.GetInteractableDBRo();
                        if (!interactableDbRo.GetHasEntity(botEntity))
                            break;

                        WorldCommandLinkInteractable worldCommand = new WorldCommandLinkInteractable(botEntity, playerEntity);
                        comps.worldClient.BufferWorldCommand(worldCommand);
                    }
                    break;
                // Interactable and linked-entity modes send nothing.
                case BotBrainTargetingMode.NearestInteractable:
                case BotBrainTargetingMode.LinkedEntity:
                default:
                    break;
            }
        }
    }
}
