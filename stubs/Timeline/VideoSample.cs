// Stand-in for the parts of the Timeline package's Video sample that the product's
// VideoSchedulerPlayableBehaviour and VideoScriptPlayableTrack use (UnityEngine.Timeline:
// VideoPlayableBehaviour, VideoScriptPlayableAsset): a clip's behaviour prepares and stops its
// video player.
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Video;

namespace UnityEngine.Timeline
{
    public class VideoPlayableBehaviour : PlayableBehaviour
    {
        public VideoPlayer videoPlayer;
        public VideoClip videoClip;
        public double preloadTime;

        public void PrepareVideo()
        {
            if (videoPlayer == null || videoClip == null)
            {
                return;
            }
            videoPlayer.clip = videoClip;
            videoPlayer.Prepare();
        }

        public void StopVideo()
        {
            if (videoPlayer != null)
            {
                videoPlayer.Stop();
            }
        }
    }

    public class VideoScriptPlayableAsset : PlayableAsset
    {
        public VideoClip videoClip;
        public double preloadTime = 0.3d;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            ScriptPlayable<VideoPlayableBehaviour> playable = ScriptPlayable<VideoPlayableBehaviour>.Create(graph);
            VideoPlayableBehaviour behaviour = playable.GetBehaviour();
            behaviour.videoClip = videoClip;
            behaviour.preloadTime = preloadTime;
            return playable;
        }
    }
}
