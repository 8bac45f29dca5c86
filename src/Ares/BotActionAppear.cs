/*
 * Bot action that makes a bot appear at its linked entity. GetPriorityScore returns MaxPriority
 * until the blackboard's HAS_APPEARED flag is true. Enter places the bot at the target, and
 * UpdateAction sets the flag once the on-enter FX state is no longer active, which drops the score
 * to zero so another action can take over. BotActionHide.Enter clears the same flag, so the bot
 * appears again after hiding.
 */
using FixedPointy;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares {
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionAppear")]
    public class BotActionAppear : BotAction
    {
        public override float GetPriorityScore(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _ = new ProfilingUtils.Sample("BotActionAppear.GetPriorityScore");
            
            // A missing flag counts as not yet appeared, so a fresh blackboard starts with this
            // action at top priority.
            if(!blackboard.TryGetBool(BotBlackboard.HAS_APPEARED, out bool fxIntroActivated) || !fxIntroActivated)
                return MaxPriority;

            return 0f;
        }
        
        public override void Enter(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);

            WorldBoardDB.IReadonly worldBoardDb = comps.worldClient.GetPredictedWorldStateRo().GetWorldBoardDBRo();
            // Interactables are teleported, and only when linked to the local player. Other bot
            // types are given a goal position raised by the blackboard's vertical offset.
            if (blackboard.BotEntityType == EntityType.Interactable)
            {
                if (BotBrainUtils.IsLinkedToLocalPlayer(comps, linkedEntityHandle))
                    BotBrainUtils.TeleportInteractableToTargetEntity(comps, worldBoardDb, botEntity, linkedEntityHandle, blackboard, Vector3.zero, false);
            }
            else
            {
                // The returned value is used whether or not the key was found.
                blackboard.TryGetFloat(BotBlackboard.POS_OFFSET_UP, out float posOffsetUp);
                Vector3 offsetPos = new Vector3(0, posOffsetUp, 0);
                BotBrainUtils.SetGoalPositionToTargetEntity(comps, worldBoardDb, blackboard, linkedEntityHandle, offsetPos, false);
            }
        }

        public override void UpdateAction(ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            // HAS_APPEARED is set only after the on-enter FX state ends, so this action keeps its
            // top score for the whole intro.
            if(!IsOnEnterFxStateActive(blackboard))
                blackboard.SetBool(BotBlackboard.HAS_APPEARED, true);
        }
    }
}
