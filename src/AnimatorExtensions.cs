/*
 * Returns the length of the first clip with the given name in the animator's runtime controller,
 * or 0 when the animator, controller or clip is missing.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace LansaLix
{
    public static class AnimatorExtensions
    {
        public static float GetClipLength(this Animator animator, string clipName)
        {
            if (animator == null || animator.runtimeAnimatorController == null)
            {
                return 0;
            }

            foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            {
                if (clip.name == clipName)
                {
                    return clip.length;
                }
            }

            return 0;
        }
    }
}
