/*
 * Default NPC behaviour outside dialogue: it closes the dialogue camera, turns the bot back to its
 * default rotation and plays idle animations on a randomized timer. The timer lives on the
 * blackboard as expirationTimer, so subclasses such as the dialogue action share it through the
 * protected helpers here. When the timer expires, a random idle action plays and the timer
 * restarts. A non-looping clip reported by the animation service pushes the deadline back by its
 * length.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "New NpcIdle_BotAction", menuName = "Artemis/Bots/BotActionNpcIdle")]
    public class BotActionNpcIdle : BotAction
    {
        public override void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            // Close NpcDialogue Camera
            var camEvt = EcsEventSystem.EventDeactivateNpcDialogueCamera.Create();
            comps.events.AddEvent(camEvt);

            if (blackboard.TryGetFloat(BotBlackboard.ROT_DEG_DEFAULT, out var defaultRotation))
            {
                blackboard.SetFloat(BotBlackboard.ROT_DEG_GOAL, defaultRotation);
                blackboard.SetBool(BotBlackboard.HAS_ROT_DEG_GOAL, true);
            }

            BotBrainNpcUtils.PlayDefaultIdle(blackboard);
            RestartNextNpcIdleAnimTimer(blackboard);
            // Runs after the idle setup, so the on-enter FX state and interpolator override are
            // applied last.
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override void Exit([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            ExitInternal(comps, botEntity, linkedEntityHandle, blackboard);

            // Leaving idle sends a camera activation event that follows the bot.
            var camEvt = EcsEventSystem.EventActivateNpcDialogueCamera.Create(followEntityHandle: botEntity, 0, false);
            comps.events.AddEvent(camEvt);
        }

        public override void UpdateAction([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using (new ProfilingUtils.Sample("BotActionNpcIdle.UpdateAction"))
            {
                if (blackboard.expirationTimer.IsTimerExpired())
                {
                    PlayNpcIdleAction(blackboard, out _);
                }
            }
        }

        public override void NotifyAnimationServiceStateChanged(int stateShortHash, int stateFullPathHash,
            AnimationClip clip, bool looped, BotBlackboard blackboard)
        {
            if (clip != null && looped == false)
            {
                ExtendNextNpcIdleAnimTimer(blackboard, clip.length);
            }
        }

        protected void RestartNextNpcIdleAnimTimer(BotBlackboard blackboard, float extraTime = 0.0f)
        {
            // With the default range of 3 to 6 seconds and an extraTime of 2, the timer is set to
            // between 5 and 8 seconds.
            blackboard.expirationTimer.StartTimer(blackboard.Rng.Range(minIdleAnimTime, maxIdleAnimTime) + extraTime);
        }

        protected void ExtendNextNpcIdleAnimTimer(BotBlackboard blackboard, float extraTime)
        {
            var previousTime = blackboard.expirationTimer.GetTimeRemainingInSecs();
            // For example, 2 seconds remaining plus a 1.5 second clip restarts the timer at 3.5
            // seconds.
            var newTime = previousTime + extraTime;
            blackboard.expirationTimer.StartTimer(newTime);
        }

        protected void PlayNpcIdleAction(BotBlackboard blackboard, out float duration)
        {
            duration = 0;

            if (blackboard.NpcDialogueAnims == null || blackboard.AnimationService is null)
            {
                return;
            }

            blackboard.NpcDialogueAnims.PlayRandIdleAction(blackboard.AnimationService, blackboard.Rng);
            RestartNextNpcIdleAnimTimer(blackboard);
        }

        [Range(1, 60)]
        [SerializeField] protected float minIdleAnimTime = 3;
        [Range(1, 60)]
        [SerializeField] protected float maxIdleAnimTime = 6;
    }
}
