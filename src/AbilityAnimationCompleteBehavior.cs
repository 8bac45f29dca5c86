using System;
using LansaLix;
using UnityEngine;

public class AbilityAnimationCompleteBehavior : StateMachineBehaviour
{
    public event Action OnAbilityAnimationComplete;
    public bool IsInitialized;

    /// <summary>
    /// Runs on every exit from the attached state, whether or not the animation finished.
    /// </summary>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Log.Info(LogGroups.Animation, "OnStateExit hit on for OnAbilityAnimationComplete");
        OnAbilityAnimationComplete?.Invoke();
    }
}
