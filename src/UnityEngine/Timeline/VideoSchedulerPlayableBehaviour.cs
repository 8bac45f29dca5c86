/*
 * Track mixer that, on each frame, walks the track's clips in order and pairs the i-th clip with
 * the i-th input playable. It stops or prepares that input's video according to the director's
 * time. A clip is active from its start minus its preload time until its end.
 */
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline {
    public sealed class VideoSchedulerPlayableBehaviour : PlayableBehaviour {
        private IEnumerable<TimelineClip> m_Clips;

        private PlayableDirector m_Director;

        internal PlayableDirector director { get => m_Director; set => m_Director = value; }

        internal IEnumerable<TimelineClip> clips { get => m_Clips; set => m_Clips = value; }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData) {
            // Clips are assigned by the track when it builds the mixer, and without them there is
            // nothing to schedule.
            if (m_Clips == null) {
                return;
            }
            int inputIndex = 0;
            foreach (TimelineClip clip in m_Clips) {
                // Relies on the inputs being VideoPlayableBehaviour script playables in the same
                // order as the clips.
                ScriptPlayable<VideoPlayableBehaviour> input = (ScriptPlayable<VideoPlayableBehaviour>)playable.GetInput(inputIndex);
                VideoPlayableBehaviour behaviour = input.GetBehaviour();
                if (behaviour != null) {
                    // A negative preload time is treated as 0.
                    double preloadTime = System.Math.Max(0d, behaviour.preloadTime);
                    // For start 10, duration 5 and preload 2, the video stops at time 8 or less
                    // and at 15 or more, and is prepared between 8 and 15.
                    if (m_Director.time >= clip.start + clip.duration || m_Director.time <= clip.start - preloadTime) {
                        behaviour.StopVideo();
                    } else if (m_Director.time > clip.start - preloadTime) {
                        behaviour.PrepareVideo();
                    }
                }
                inputIndex++;
            }
        }
    }
}
