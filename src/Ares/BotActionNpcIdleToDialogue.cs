/*
 * Bridges idle and dialogue for an NPC. While dialogue is active, it scores MaxPriority as long as
 * any animation listed in NpcAnimsWaitForCompletion is playing, and 0 once none is. On enter it
 * switches the bot to its default interaction idle.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace LansaLix.Ares
{
    [CreateAssetMenu(fileName = "New NpcIdleToDialogue_BotAction", menuName = "Artemis/Bots/BotActionNpcIdleToDialogue")]
    public class BotActionNpcIdleToDialogue : BotAction
    {
        public override bool CanRun([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotActionNpcIdleToDialogue.CanRun");

            if (false == blackboard.TryGetBool(BotBlackboard.IS_NPC_DIALOGUE_ACTIVE, out var isNpcDialoguePaused) || false == isNpcDialoguePaused)
            {
                return false;
            }

            return CanRunInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override float GetPriorityScore([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            using var _profile = new ProfilingUtils.Sample("BotActionNpcIdleToDialogue.GetPriorityScore");

            // With no dialogue animation set on the blackboard, the score is 0, so the action
            // never holds back the switch.
            if (blackboard.NpcDialogueAnims != null && BotBrainNpcUtils.IsAnyAnimDataCurrentlyActive(blackboard, blackboard.NpcDialogueAnims.NpcAnimsWaitForCompletion))
            {
                return MaxPriority;
            }

            return 0.0f;
        }

        public override void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);

            // Plays only the default interaction idle; the idle timer is not restarted here.
            BotBrainNpcUtils.PlayDefaultInteractionIdle(blackboard);
        }
    }
}
