/*
 * Bot action that moves a bot onto the nearest interactable within TargetingRangeOuter. In
 * NearestInteractable mode GetPriorityScore returns MaxPriority whenever such an interactable
 * exists. UpdateAction repositions the bot only when the nearest interactable changes, remembering
 * its handle in the blackboard's TRACKING_HANDLE. Exit resets that handle to 0. Other targeting
 * modes score 0 and do nothing.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares {
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionMoveToHighlightTarget")]
    public class BotActionMoveToHighlightTarget : BotAction
    {
        public override float GetPriorityScore(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionMoveToHighlightTarget.GetPriorityScore");
            
            switch (TargetingMode)
            {
                // Unit and player modes are not handled and score 0.
                case BotBrainTargetingMode.NearestUnit:
                    break;
                
                case BotBrainTargetingMode.NearestUnitPlayer:
                    break;
                case BotBrainTargetingMode.NearestInteractable:
                    // Only whether an interactable is in range matters here; the found handle is
                    // not used for scoring.
                    if (BotBrainUtils.GetNearestEntityInRange(comps, blackboard, botEntity, TargetingRangeOuter.ToFix(), EntityType.Interactable, out EntityHandle targetEntity))
                    {
                        return MaxPriority;
                    }

                    break;
                
                case BotBrainTargetingMode.LinkedEntity:
                default:
                    break;
            }
            
            return 0f;
        }
        
        public override void Exit(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            // Clearing the tracked handle makes the bot reposition on its next entry, even if the
            // nearest interactable is unchanged.
            blackboard.SetInt(BotBlackboard.TRACKING_HANDLE, 0);
            ExitInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }
        
        public override void UpdateAction(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionMoveToHighlightTarget.UpdateAction");

            switch (TargetingMode)
            {
                case BotBrainTargetingMode.NearestUnit:
                    break;
                
                case BotBrainTargetingMode.NearestUnitPlayer:
                    break;
                case BotBrainTargetingMode.NearestInteractable:
                    if (BotBrainUtils.GetNearestEntityInRange(comps, blackboard, botEntity, TargetingRangeOuter.ToFix(), EntityType.Interactable, out EntityHandle targetEntity))
                    {
                        // The bot moves only when nothing is tracked or the nearest interactable
                        // differs from the tracked one. Example: tracking 7 with 7 still nearest
                        // does nothing; if 9 becomes nearest, 9 is stored and the bot moves to it.
                        if (!blackboard.TryGetInt(BotBlackboard.TRACKING_HANDLE, out int trackingHandle) || trackingHandle != targetEntity.Handle)
                        {
                            blackboard.SetInt(BotBlackboard.TRACKING_HANDLE, targetEntity.Handle);
                            
                            // Reads the world board from comps.worldStateRo, not the predicted
                            // state used by BotActionAppear and BotActionFollowTarget.
                            WorldBoardDB.IReadonly worldBoardDb = comps.worldStateRo.GetWorldBoardDBRo();
                            if (blackboard.BotEntityType == EntityType.Interactable)
                            {
                                // Teleported interactables send their new position to the server
                                // at once; goal-position bots do not flush here.
                                BotBrainUtils.TeleportInteractableToTargetEntity(comps, worldBoardDb, botEntity, targetEntity, blackboard, Vector3.zero, true);
                                BotBrainUtils.FlushUpdatedPositionToServer(comps, botEntity, blackboard);
                            }
                            else
                            {
                                BotBrainUtils.SetGoalPositionToTargetEntity(comps, worldBoardDb, blackboard, targetEntity, Vector3.zero, true);
                            }
                        }
                    }
                    break;
                
                case BotBrainTargetingMode.LinkedEntity:
                default:
                    break;
            }
        }
    }
}
