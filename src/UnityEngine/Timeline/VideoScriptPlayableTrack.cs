/*
 * Timeline track for VideoScriptPlayableAsset clips. Its mixer is a
 * VideoSchedulerPlayableBehaviour playable with inputCount inputs. The mixer is wired to the bound
 * object's PlayableDirector and to this track's clips, so each clip's video is stopped or prepared
 * according to the director's time.
 */
using UnityEngine.Playables;

namespace UnityEngine.Timeline {
    [System.Serializable]
    [TrackColor(0.008f, 0.698f, 0.655f)]
    [TrackClipType(typeof(VideoScriptPlayableAsset))]
    public class VideoScriptPlayableTrack : TrackAsset {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) {
            PlayableDirector component = go.GetComponent<PlayableDirector>();
            ScriptPlayable<VideoSchedulerPlayableBehaviour> scriptPlayable = ScriptPlayable<VideoSchedulerPlayableBehaviour>.Create(graph, inputCount);
            VideoSchedulerPlayableBehaviour behaviour = scriptPlayable.GetBehaviour();
            if (behaviour != null) {
                behaviour.director = component;
                behaviour.clips = GetClips();
            }
            return scriptPlayable;
        }
    }
}
