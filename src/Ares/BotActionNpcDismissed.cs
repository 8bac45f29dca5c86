/*
 * An NPC action with no behaviour of its own. It always scores MaxPriority, so whether it runs is
 * decided only by the base CanRun gates, and its Enter and Exit apply just the base interpolator
 * and FX handling.
 */
using JetBrains.Annotations;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    [CreateAssetMenu(menuName = "Artemis/Bots/BotActionNpcDismissed")]
    public class BotActionNpcDismissed : BotAction
    {
        [SerializeField] InteractableData NpcToDismiss;

        public override float GetPriorityScore([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            return MaxPriority;
        }

        public override void Enter([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            EnterInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }

        public override void Exit([NotNull] ViewsSystem.Components comps, EntityHandle botEntity, EntityHandle linkedEntityHandle, BotBlackboard blackboard)
        {
            ExitInternal(comps, botEntity, linkedEntityHandle, blackboard);
        }
    }
}
