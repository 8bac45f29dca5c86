/*
 * Finds when a named animation event fires in a clip by matching the event's function name; the
 * first match's time is returned, and for a null clip, no events or no match, time stays 0 and the
 * result is false.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace LansaLix
{
    public static class AnimationClipExtensions
    {
        public static bool TryGetAnimationEventTime(this AnimationClip clip, string animEventName, out float time)
        {
            time = 0;

            if (clip == null || clip.events == null)
            {
                return false;
            }

            for (int i = 0; i < clip.events.Length; i++)
            {
                if (clip.events[i].functionName == animEventName)
                {
                    time = clip.events[i].time;
                    return true;
                }
            }

            return false;
        }
    }
}
