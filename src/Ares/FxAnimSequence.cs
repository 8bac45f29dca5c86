/*
 * Groups the transition-in, main and transition-out cues of one effect and registers or removes
 * their clips with an AnimationClipStateService under each clip's name. Registration skips names
 * the service already holds, so phases sharing a clip are added once.
 */
using System;
using LansaLix.Playables;
using UnityEngine;

namespace LansaLix.Ares {
[Serializable]
public struct FxAnimSequence {
    public FxAnimData transitionInAnim;
    public FxAnimData anim;
    public FxAnimData transitionOutAnim;
    /// <summary>
    /// Default instance with all three phases unset, so none holds a valid clip.
    /// </summary>
    public static FxAnimSequence NullData;

    public void RegisterWithService(AnimationClipStateService animationService) {
        // Transition In clip
        if (transitionInAnim.IsValidClip() && !animationService.HasState(transitionInAnim.clip.name)) {
            animationService.AddClip(transitionInAnim.clip, transitionInAnim.clip.name, transitionInAnim.clipWrapModeOverride);
        }
        
        // Animator Clip
        if (anim.IsValidClip() && !animationService.HasState(anim.clip.name)) {
            animationService.AddClip(anim.clip, anim.clip.name, anim.clipWrapModeOverride);
        }
        
        // Transition Out Clip
        if (transitionOutAnim.IsValidClip() && !animationService.HasState(transitionOutAnim.clip.name)) {
            animationService.AddClip(transitionOutAnim.clip, transitionOutAnim.clip.name, transitionOutAnim.clipWrapModeOverride);
        }
    }

    public void UnregisterWithService(AnimationClipStateService animationService) {
        // Removal does not check HasState, so a clip shared by several phases gets RemoveState
        // once for each phase.
        if (transitionInAnim.IsValidClip()) {
            animationService.RemoveState(transitionInAnim.clip.name);
        }
        
        if (anim.IsValidClip()) {
            animationService.RemoveState(anim.clip.name);
        }
        
        if (transitionOutAnim.IsValidClip()) {
            animationService.RemoveState(transitionOutAnim.clip.name);
        }
    }
}
}
