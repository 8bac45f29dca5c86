/*
 * Keeps a bot on a target chosen by its targeting mode. The score is MaxPriority while a target of
 * that mode is within the outer targeting range, and 0 otherwise. Enter only acts in the
 * nearest-interactable mode: if adjustPositionOffset is set, it raises the bot's upward position
 * offset above the target's overhead UI and flags a new position goal. Exit puts the offset back
 * to the blackboard default.
 */
using FixedPointy;
using JetBrains.Annotations;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionTrackTarget")]
    public class BotActionTrackTarget : BotAction
    {
        public override float GetPriorityScore([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotActionTrackTarget.GetPriorityScore");

            BotBrainTargetingMode type = TargetingMode;

            // Modes not listed here fall through to a score of 0.
            switch (type)
            {
                case BotBrainTargetingMode.LinkedEntity:
                {
                    if (BotBrainUtils.IsEntityInRange(comps, botEntity, linkedEntityHandle, TargetingRangeOuter.ToFix()))
                    {
                        return MaxPriority;
                    }
                } break;
                case BotBrainTargetingMode.NearestUnit:
                {
                    if (BotBrainUtils.GetNearestEntityInRange(comps, blackboard, botEntity, TargetingRangeOuter.ToFix(), EntityType.Unit, out EntityHandle target))
                    {
                        return MaxPriority;
                    }
                } break;
                case BotBrainTargetingMode.NearestUnitPlayer:
                {
                    if (BotBrainUtils.GeNearestPlayerInRange(comps, blackboard, botEntity, TargetingRangeOuter.ToFix(), out EntityHandle target))
                    {
                        return MaxPriority;
                    }
                } break;
                case BotBrainTargetingMode.NearestInteractable:
                {
                    if (BotBrainUtils.GetNearestEntityInRange(comps, blackboard, botEntity, TargetingRangeOuter.ToFix(), EntityType.Interactable, out EntityHandle target))
                    {
                        return MaxPriority;
                    }
                } break;
            }

            return 0.0f;
        }

        public override void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);

            switch (TargetingMode)
            {
                case BotBrainTargetingMode.LinkedEntity:
                {
                } break;
                case BotBrainTargetingMode.NearestUnitPlayer:
                {
                } break;
                case BotBrainTargetingMode.NearestInteractable:
                {
                    // The nearest-interactable search runs before the adjustPositionOffset check,
                    // so the search happens even when the offset is not adjusted.
                    if (BotBrainUtils.GetNearestEntityInRange(comps, blackboard, botEntity, TargetingRangeOuter.ToFix(), EntityType.Interactable, out EntityHandle nearestInteractableHandle)
                        && adjustPositionOffset
                        && comps.viewers.TryGetViewer(nearestInteractableHandle, out IDataViewerEntityTransform transformViewer))
                    {
                        // For example, an overhead UI offset height of 2.5 gives an upward offset
                        // of 3.5.
                        var upOffset = transformViewer.GetOverheadUiOffset().y + 1.0f;
                        blackboard.SetFloat(BotBlackboard.POS_OFFSET_UP, upOffset);
                        
                        // Both flags are raised together with the new offset, so code reading them
                        // sees a pending position goal and server update.
                        blackboard.SetBool(BotBlackboard.HAS_POS_GOAL, true);
                        blackboard.SetBool(BotBlackboard.HAS_POS_UPDATE_SERVER, true);
                    }
                } break;
            }
        }

        public override void Exit([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            // Restores the offset before ExitInternal. If no default is stored, the raised offset
            // stays.
            if (blackboard.TryGetFloat(BotBlackboard.POS_OFFSET_UP_DEFAULT, out var defaultOffset))
            {
                blackboard.SetFloat(BotBlackboard.POS_OFFSET_UP, defaultOffset);
            }

            ExitInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        /// <summary>
        /// Read only in the nearest-interactable branch of Enter.
        /// </summary>
        [SerializeField] bool adjustPositionOffset = false;
    }
}
