/*
 * Turns an NPC bot toward its selected target while dialogue is active. The score asks for the
 * action only when the bot's current heading is more than 5 degrees off the bearing to the target.
 * Enter then writes that bearing to the blackboard as the rotation goal, for whatever code applies
 * rotation goals.
 */
using FixedPointy;
using JetBrains.Annotations;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "New NpcFaceTarget_BotAction", menuName = "Artemis/Bots/BotActionNpcFaceTarget")]
    public class BotActionNpcFaceTarget : BotAction
    {
        public override bool CanRun([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotActionNpcFaceTarget.CanRun");

            // Requires IS_NPC_DIALOGUE_ACTIVE to be present and true before the base gates are
            // checked.
            if (false == blackboard.TryGetBool(BotBlackboard.IS_NPC_DIALOGUE_ACTIVE, out var isNpcDialoguePaused) || false == isNpcDialoguePaused)
            {
                return false;
            }

            return CanRunInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override float GetPriorityScore([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotActionNpcFaceTarget.GetPriorityScore");

            var selectedTarget = BotBrainUtils.SelectTarget(comps, blackboard, botEntity, linkedEntityHandle, TargetingMode, TargetingRangeOuter);

            // Without a valid target or a current rotation on the blackboard, the score is 0,
            // which is below every allowed priority.
            if (selectedTarget.IsValid && 
                blackboard.TryGetFloat(BotBlackboard.ROT_DEG_CURRENT, out var currentRotation))
            {
                var worldBoard = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();

                var targetingRotation = 0.0f;

                // Prefers the position cached on the blackboard and falls back to the entity's
                // world position when none is stored.
                if (blackboard.TryGetVector(BotBlackboard.POS_CURRENT, out Vector3 botPos))
                {
                    targetingRotation = BotBrainUtils.GetRotationToTarget(worldBoard, botPos, selectedTarget);
                }
                else
                {
                    targetingRotation = BotBrainUtils.GetRotationToTarget(worldBoard, botEntity, selectedTarget);
                }

                // For example, a current heading of 10 and a target bearing of 17 differ by 7 and
                // return MaxPriority, while 10 and 14 differ by 4 and return 0.
                if (Mathf.Abs(currentRotation - targetingRotation) > 5.0f)
                {
                    return MaxPriority;
                }
            }
        
            return 0.0f;
        }

        public override void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);

            var selectedTarget = BotBrainUtils.SelectTarget(comps, blackboard, botEntity, linkedEntityHandle, TargetingMode, TargetingRangeOuter);

            if (selectedTarget.IsValid)
            {
                var worldBoard = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();
                
                float targetingRotation = 0.0f;

                if (blackboard.TryGetVector(BotBlackboard.POS_CURRENT, out Vector3 botPos))
                {
                    targetingRotation = BotBrainUtils.GetRotationToTarget(worldBoard, botPos, selectedTarget);
                }
                else
                {
                    targetingRotation = BotBrainUtils.GetRotationToTarget(worldBoard, botEntity, selectedTarget);
                }

                // Writes the goal only when none is stored or the stored one differs, and raises
                // HAS_ROT_DEG_GOAL at the same time so the new goal is picked up.
                if (false == blackboard.TryGetFloat(BotBlackboard.ROT_DEG_GOAL, out float rotationGoal) || rotationGoal != targetingRotation)
                {
                    blackboard.SetFloat(BotBlackboard.ROT_DEG_GOAL, targetingRotation);
                    blackboard.SetBool(BotBlackboard.HAS_ROT_DEG_GOAL, true);
                }
            }
        }
    }
}
