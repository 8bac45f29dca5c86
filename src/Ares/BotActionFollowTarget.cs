/*
 * Bot action that keeps a bot trailing its linked entity, at optional distances ahead of and to
 * the right of that entity's facing. GetPriorityScore measures the distance from the bot to that
 * offset point. It returns MaxPriority beyond TargetingRangeOuter, MinPriority between the inner
 * and outer ranges, and 0 inside the inner range or when a position is unavailable. UpdateAction
 * moves the bot on each call, and Exit restores the default vertical offset and sends the final
 * position to the server. Only LinkedEntity targeting does anything; the other modes score 0 and
 * leave the bot alone.
 */
using FixedPointy;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares {
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionFollowTarget")]
    public class BotActionFollowTarget : BotAction
    {
        /// <summary>
        /// Distance along the target's forward direction added to the follow point; 0 skips it.
        /// </summary>
        [SerializeField] float targetLookPositionOffset = 0;
        /// <summary>
        /// Distance along the target's right direction added to the follow point; a negative value
        /// shifts it to the left.
        /// </summary>
        [SerializeField] float targetRightPositionOffset = 0;
        
        // local scratch
        private FixVec2 botPos;
        /// <summary>
        /// Overwritten by every scoring or update call, so no code should treat these as state
        /// carried between calls.
        /// </summary>
        private FixVec2 linkedToPos;
        private Vector3 offsetPos;
        
        public override bool CanRun(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionFollowTarget.CanRun");
            
            // While a stage change is scheduled the action is never eligible; otherwise the base
            // checks decide.
            if (comps.scheduling.IsWaitForStageChangeScheduled())
                return false;

            return CanRunInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override float GetPriorityScore(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionFollowTarget.GetPriorityScore");
            
            switch (TargetingMode)
            {
                case BotBrainTargetingMode.LinkedEntity:
                    WorldBoardDB.IReadonly worldBoardDb = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();
                    // A linked entity missing from the predicted world board scores 0, since there
                    // is no position to follow.
                    if (!worldBoardDb.GetHasEntity(linkedEntityHandle))
                        return 0f;

                    // get botEntity pos
                    switch (blackboard.BotEntityType)
                    {
                        // Unit bots are never moved by this action.
                        case EntityType.Unit:
                            return 0f;
                        case EntityType.Interactable:
                            InteractableDB.IReadonly interactableDbRo = comps.worldStateRo.GetInteractableDBRo();
                            // The bot's position comes from its transform viewer, so a destroyed
                            // viewer, or an entity missing from either database, scores 0.
                            if (blackboard.iBotViewerXForm.IsNullOrDestroyed() || !interactableDbRo.GetHasEntity(botEntity) || !worldBoardDb.GetHasEntity(botEntity))
                                return 0f;
                            botPos = blackboard.iBotViewerXForm.GetEntityWorldPosition().ToFixVec2(); 
                            break;
                        case EntityType.Cosmetic:
                            if (blackboard.iBotFxStateController.IsNullOrDestroyed())
                                return 0f;
                            // Cosmetic bots are measured from their FX position rather than from a
                            // board position.
                            botPos = blackboard.iBotFxStateController.GetFxPosition().ToFixVec2();
                            break;
                        default:
                            return 0f;
                    }
                    
                    linkedToPos = worldBoardDb.GetEntityPosition(linkedEntityHandle);
                    offsetPos = GetTargetPositionOffset(comps, linkedEntityHandle, blackboard);
                    linkedToPos += offsetPos.ToFixVec2();
                    // Example with TargetingRangeInner 2 and TargetingRangeOuter 5, bot at (0,0):
                    // a target at (3,4) is 5 away, giving MaxPriority; at (3,0) it is 3 away,
                    // giving MinPriority; at (1,0) the method falls through to 0.
                    float distanceToLinkedEntity = (linkedToPos - botPos).GetMagnitude().ToFloat();
                    if (distanceToLinkedEntity >= TargetingRangeOuter)
                        return MaxPriority;
                    if(distanceToLinkedEntity >= TargetingRangeInner)
                        return MinPriority;
                    
                    // Inside the inner range the method returns 0, leaving the bot to other
                    // actions.
                    break;
                case BotBrainTargetingMode.NearestUnit:
                case BotBrainTargetingMode.NearestUnitPlayer:
                case BotBrainTargetingMode.NearestInteractable:
                default:
                    break;
            }
            return 0f;
        }

        public override void Enter(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override void Exit(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            // Restores POS_OFFSET_UP from POS_OFFSET_UP_DEFAULT when a default is stored;
            // otherwise the current value is kept.
            if (blackboard.TryGetFloat(BotBlackboard.POS_OFFSET_UP_DEFAULT, out float posOffsetUpDefault))
                blackboard.SetFloat(BotBlackboard.POS_OFFSET_UP, posOffsetUpDefault);
            
            // The position is flushed before the base exit logic runs.
            BotBrainUtils.FlushUpdatedPositionToServer(comps, botEntity, blackboard);
            ExitInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override void UpdateAction(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionFollowTarget.UpdateAction");

            switch (TargetingMode)
            {
                case BotBrainTargetingMode.LinkedEntity:
                    WorldBoardDB.IReadonly worldBoardDb = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();
                    // The offset is recomputed on every update from the target's current facing,
                    // so the follow point turns with the target.
                    offsetPos = GetTargetPositionOffset(comps, linkedEntityHandle, blackboard);

                    if (blackboard.BotEntityType == EntityType.Interactable)
                        BotBrainUtils.TeleportInteractableToTargetEntity(comps, worldBoardDb, botEntity, linkedEntityHandle, blackboard, offsetPos, true);
                    else
                        BotBrainUtils.SetGoalPositionToTargetEntity(comps, worldBoardDb, blackboard, linkedEntityHandle, offsetPos, true);
                    break;
                case BotBrainTargetingMode.NearestUnit:
                case BotBrainTargetingMode.NearestUnitPlayer:
                case BotBrainTargetingMode.NearestInteractable:
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Sums forward times targetLookPositionOffset and right times targetRightPositionOffset,
        /// using the target's transform viewer. A target without that viewer gets Vector3.zero.
        /// Example: look 2 and right -1, with forward +Z and right +X, gives (-1, 0, 2).
        /// </summary>
        private Vector3 GetTargetPositionOffset(ViewsSystem.Components comps, EntityHandle targetEntity, BotBlackboard blackboard)
        {
            Vector3 totalOffset = Vector3.zero;
            
            IDataViewerEntityTransform iViewerXForm = null;
            if (comps.viewers.TryGetViewer(targetEntity, out iViewerXForm))
            {
                if (targetLookPositionOffset != 0)
                {
                    totalOffset += targetLookPositionOffset * iViewerXForm.GetEntityForwardDirection().ToVector3();
                }

                if (targetRightPositionOffset != 0)
                {
                    totalOffset += targetRightPositionOffset * iViewerXForm.GetEntityRightDirection().ToVector3();
                }
            }
            return totalOffset;
        }
    }
}
