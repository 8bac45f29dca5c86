/*
 * Describes one animation cue that can come from a legacy AnimationClip, an Animator state name or
 * an Animator parameter assignment. The Play methods hand the cue to an AnimationClipStateService,
 * and they return false when the service is not initialised or nothing matches. The clip methods
 * look clips up by clip.name, so the clip must already be registered with the service, as
 * FxAnimSequence.RegisterWithService does. Fields are public and Serializable so Unity can store
 * them with assets and scenes.
 */
using System;
using LansaLix.Playables;
using UnityEngine;

namespace LansaLix.Ares {
[Serializable]
public struct FxAnimData {
    public AnimationClip clip;
    /// <summary>
    /// Passed as the wrap mode when FxAnimSequence registers this clip with the service.
    /// </summary>
    public WrapMode clipWrapModeOverride;
    
    public string animatorStateName;
    
    public string animatorParamName;
    /// <summary>
    /// Picks which of the three value fields below is sent; Trigger sends none of them.
    /// </summary>
    public AnimatorControllerParameterType animatorParamType;
    public int animatorParamInt;
    public bool animatorParamBool;
    public float animatorParamFloat;

    /// <summary>
    /// Builds a clip-only entry; the animator fields are left empty, with the type set to Trigger.
    /// </summary>
    public FxAnimData(AnimationClip clip, WrapMode clipWrapMode = WrapMode.Default) {
        this.clip = clip;
        this.clipWrapModeOverride = clipWrapMode;
        animatorStateName = string.Empty;
        
        animatorParamName = string.Empty;
        animatorParamType = AnimatorControllerParameterType.Trigger;
        animatorParamInt = 0;
        animatorParamBool = false;
        animatorParamFloat = 0.0f;
    }

    public bool IsValid() {
        // True when any one of the clip, state name or parameter name is set.
        return IsValidClip() || IsValidAnimatorState() || IsValidAnimatorParam();
    }

    public bool IsValidClip() {
        if(clip != null) return true;
        return false;
    } 
    
    public bool IsValidAnimatorParam() {
        if (!string.IsNullOrEmpty(animatorParamName))  return true;
        if (!string.IsNullOrEmpty(animatorStateName))  return true;
        return false;
    }

    public bool IsValidAnimatorState() {
        if (!string.IsNullOrEmpty(animatorStateName))  return true;
        return false;
    }

    public float GetDuration() {
        // Only clips have a known length; animator-driven entries report 0.
        float duration = 0.0f;

        if (clip != null) {
            duration = clip.length;
        }

        return duration;
    }

    public int GetFullPathHash() {
        // Hashes animatorStateName exactly as stored; an empty name still yields a value, so check
        // IsValidAnimatorState first.
        return Animator.StringToHash(animatorStateName);
    }

    /// <summary>
    /// Order of preference is clip, then parameter, then state; transitionTime is used only by the
    /// state branch.
    /// </summary>
    public bool Play(AnimationClipStateService animationClipService, float transitionTime = 0.0f) {
        
        if (!animationClipService.IsInitialized) return false;

        if (clip != null) {
            return animationClipService.PlayState(clip.name);
        };

        if (!string.IsNullOrEmpty(animatorParamName)) {
            // Each case returns the service's own result for that parameter type.
            switch (animatorParamType) {
                case AnimatorControllerParameterType.Float:
                    return animationClipService.SetFloat(animatorParamName, animatorParamFloat);
                case AnimatorControllerParameterType.Int:
                    return animationClipService.SetInteger(animatorParamName, animatorParamInt);
                case AnimatorControllerParameterType.Bool:
                    return animationClipService.SetBool(animatorParamName, animatorParamBool);
                case AnimatorControllerParameterType.Trigger:
                    return animationClipService.SetTrigger(animatorParamName);
            }
        }
        
        // Reached only when the parameter name is empty or its type matches none of the four
        // cases.
        if(!string.IsNullOrEmpty(animatorStateName)) return animationClipService.PlayAnimatorState(animatorStateName, transitionTime);
        return false;
    }

    public bool PlayAnimatorParamOrState(AnimationClipStateService animationClipService) {
        // Ignores the clip entirely and uses a fixed 0.2 s transition for states.
        if (!animationClipService.IsInitialized) return false;

        if (!string.IsNullOrEmpty(animatorParamName)) {
            switch (animatorParamType) {
                case AnimatorControllerParameterType.Float:
                    return animationClipService.SetFloat(animatorParamName, animatorParamFloat);
                case AnimatorControllerParameterType.Int:
                    return animationClipService.SetInteger(animatorParamName, animatorParamInt);
                case AnimatorControllerParameterType.Bool:
                    return animationClipService.SetBool(animatorParamName, animatorParamBool);
                case AnimatorControllerParameterType.Trigger:
                    return animationClipService.SetTrigger(animatorParamName);
            }
        }

        if(!string.IsNullOrEmpty(animatorStateName)) return animationClipService.PlayAnimatorState(animatorStateName, 0.2f);
        return false;
    }
    
    public bool PlayClip(AnimationClipStateService animationClipService) {
        
        if (!animationClipService.IsInitialized) return false;
        
        if(clip != null) return animationClipService.PlayState(clip.name);
        
        return false;
    }

    public bool PlayClipQueued(AnimationClipStateService animationClipService, QueueMode mode = QueueMode.CompleteOthers) {
        
        // The clip is checked before its name is used, and HasState requires that the clip was
        // registered earlier.
        if(clip == null) return false;
        if (!animationClipService.IsInitialized) return false;
        if (!animationClipService.HasState(clip.name)) return false;
        
        animationClipService.PlayStateQueued(clip.name, mode);
        // Returns true once queued, without a result from the service.
        return true;
    }

    public bool CrossFadeClip(AnimationClipStateService animationClipService, float fadeLength) {
        
        if(clip == null) return false;
        if (!animationClipService.IsInitialized) return false;
        if (!animationClipService.HasState(clip.name)) return false;
        
        animationClipService.CrossFadeClip(clip.name, fadeLength);
        return true;
    }

    public bool CrossFadeClipQueued(AnimationClipStateService animationClipService, float fadeLength, QueueMode mode = QueueMode.CompleteOthers) {
        if(clip == null) return false;
        if (!animationClipService.IsInitialized) return false;
        if (!animationClipService.HasState(clip.name)) return false;
        
        animationClipService.CrossFadeClipQueued(clip.name, fadeLength, mode);
        return true;
    }
    
    public void StopClip(AnimationClipStateService animationClipService) {
        // Does nothing in silence when the clip is missing, the service is not ready or the clip
        // is not registered.
        if(clip == null) return;
        if (!animationClipService.IsInitialized) return;
        if (!animationClipService.HasState(clip.name)) return;
        
        animationClipService.StopState(clip.name);
    }

    public override string ToString() {
        // Label order is clip, state, then parameter, which differs from Play's
        // parameter-before-state order.
        if(clip != null) return clip.name;
        if(!string.IsNullOrEmpty(animatorStateName)) return animatorStateName;
        if(!string.IsNullOrEmpty(animatorParamName)) return animatorParamName;
        return "(Invalid)";
    }
}
}
