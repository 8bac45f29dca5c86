/*
 * Handles an NPC bot during dialogue, building on the idle action's timer helpers and inheriting
 * its Exit and animation-notification handling. It runs only while the blackboard flag
 * IS_NPC_DIALOGUE_ACTIVE is true. On enter it opens the dialogue camera and plays the default
 * interaction idle. It then reacts to each new line of dialogue flagged on the blackboard by
 * refocusing the camera and playing an interaction animation.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "New NpcDialogue_BotAction", menuName = "Artemis/Bots/BotActionNpcDialogue")]
    public class BotActionNpcDialogue : BotActionNpcIdle
    {
        public override bool CanRun([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotActionNpcDialogue.CanRun");

            // A missing flag counts the same as false, so the action stays off until something
            // writes the key.
            if (false == blackboard.TryGetBool(BotBlackboard.IS_NPC_DIALOGUE_ACTIVE, out var isNpcDialoguePaused) || false == isNpcDialoguePaused)
            {
                return false;
            }

            return CanRunInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override float GetPriorityScore([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            return MaxPriority;
        }

        /// <summary>
        /// Calls EnterInternal instead of the idle Enter, so the idle's camera deactivation and
        /// default-rotation goal are not applied here.
        /// </summary>
        public override void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);

            var camEvt = EcsEventSystem.EventActivateNpcDialogueCamera.Create(botEntity);
            comps.events.AddEvent(camEvt);

            BotBrainNpcUtils.PlayDefaultInteractionIdle(blackboard);
            RestartNextNpcIdleAnimTimer(blackboard);
        }

        public override void UpdateAction([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using (new ProfilingUtils.Sample("BotActionNpcDialogue.UpdateAction"))
            {
                if (blackboard.TryGetBool(BotBlackboard.HAS_NEW_NPC_DIALOGUE, out var hasNewDialodue) && hasNewDialodue)
                {
                    // The flag is cleared before acting, so each new dialogue triggers exactly one
                    // camera event and one animation.
                    blackboard.SetBool(BotBlackboard.HAS_NEW_NPC_DIALOGUE, false);

                    var camEvt = EcsEventSystem.EventActivateNpcDialogueCamera.Create(botEntity);
                    comps.events.AddEvent(camEvt);

                    PlayNpcInteraction(blackboard);
                }

                blackboard.expirationTimer.IsTimerExpired();
            }
        }

        private void PlayNpcInteraction(BotBlackboard blackboard)
        {
            if (blackboard.NpcDialogueAnims == null || blackboard.AnimationService is null)
            {
                return;
            }

            blackboard.NpcDialogueAnims.PlayRandInteractionAnim(blackboard.AnimationService, blackboard.Rng, out var duration);
            // Adding the interaction animation's duration delays the next idle animation until
            // this one has played out.
            RestartNextNpcIdleAnimTimer(blackboard, duration);
        }
        protected ExpirationTimer timerCurrentNpcIdleAnim = new ExpirationTimer(false);
    }
}
