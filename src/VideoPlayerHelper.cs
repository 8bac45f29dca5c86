/*
 * Drives one VideoPlayer, optional canvas groups and an Animation for UI video sequences. One of
 * the Initialize methods must run first: it hides the player, subscribes to loopPointReached,
 * clears the render texture, hides the canvases at alpha 0 and registers a replay callback that
 * performs the stop. When a clip ends, everything is stopped and hidden if that clip is an outro
 * video, or for any clip when no outros were given. That stop goes through
 * replayCallbackStop.Invoke rather than a direct call. Deinitialize removes the subscription and
 * the registration.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem.UnityTime;
using UnityEngine;
using UnityEngine.Video;

namespace LansaLix
{
    public sealed class VideoPlayerHelper
    {
        private readonly List<CanvasGroup> tweenableCanvases = new List<CanvasGroup>();
        private readonly List<VideoClip> outroVideos = new List<VideoClip>();

        private readonly ReplaySystem.ReplayCallback replayCallbackStop = new ReplaySystem.ReplayCallback();

        /// <summary>
        /// A second Initialize call is ignored, including its clips and canvas. Deinitialize resets
        /// the flag but does not empty tweenableCanvases or outroVideos, so a later Initialize adds
        /// to them.
        /// </summary>
        private bool initialized = false;

        private VideoPlayer videoPlayer = null;
        private bool isPlayingPrev;
        private Animation lastAnimation = null;

        public void InitializeBare(VideoPlayer setVideoPlayer, params VideoClip[] setOutroVideos)
        {
            if (initialized)
            {
                return;
            }
            initialized = true;

            videoPlayer = setVideoPlayer;

            outroVideos.AddRange(setOutroVideos);

            InitializeSharedProperties();
        }

        public void Initialize(VideoPlayer setVideoPlayer, CanvasGroup setTweenableCanvas, params VideoClip[] setOutroVideos)
        {
            if (initialized)
            {
                return;
            }
            initialized = true;

            videoPlayer = setVideoPlayer;

            if (setTweenableCanvas != null)
            {
                tweenableCanvases.Add(setTweenableCanvas);
            }

            outroVideos.AddRange(setOutroVideos);

            InitializeSharedProperties();
        }

        private void InitializeSharedProperties()
        {
            videoPlayer.gameObject.SetActive(false);
            // Removing the handler before adding it keeps a single subscription if it was already
            // attached.
            videoPlayer.loopPointReached -= OnVideoLoopPointReached;
            videoPlayer.loopPointReached += OnVideoLoopPointReached;

            ClearVideo();
            InitializeTweenableCanvases();

            replayCallbackStop.Register(ThreadUtil.ArtemisContext.ReplayCallbacks, ReplayCallbackStop, $"{nameof(VideoPlayerHelper)}.Stop");
        }

        public void Deinitialize()
        {
            if (!initialized)
            {
                return;
            }
            initialized = false;

            videoPlayer.loopPointReached -= OnVideoLoopPointReached;

            replayCallbackStop.Unregister();
        }

        public void AddTweenableCanvas(CanvasGroup canvas)
        {
            tweenableCanvases.Add(canvas);

            // Runs over every canvas, so canvases that are already shown are also hidden again at
            // alpha 0.
            InitializeTweenableCanvases();
        }

        private void InitializeTweenableCanvases()
        {
            tweenableCanvases.ForEach(t =>
            {
                t.alpha = 0f;
                t.gameObject.SetActive(false);
            });
        }

        public bool IsPlaying()
        {
            bool playingVid = initialized && videoPlayer.isPlaying;

            // Passes the live value by ref to the replay recorder, which can change it.
            // isPlayingPrev carries the previous result between calls.
            ReplaySystem.ReplayHelper.Replay.RecPlayVideoIsPlaying(ref playingVid, ref isPlayingPrev);

            return playingVid;
        }

        public void PlayVideoBare(VideoClip clip, bool clearVideo)
        {
            if (!initialized)
            {
                return;
            }

            videoPlayer.Stop();
            if (clearVideo)
            {
                ClearVideo();
            }
            videoPlayer.clip = clip;
            VideoPlayerPlay();
        }

        public void PlayVideo(VideoClip clip, Animation animation, string animName, EventDB eventDb = null, EventReference audioEvent = default(EventReference))
        {
            if (!initialized)
            {
                return;
            }

            videoPlayer.Stop();

            // Intro clips, and every clip when there are no outros, start on a cleared texture.
            // Otherwise the last frame stays until the new clip renders.
            var isIntroClip = animName.ToLower().Contains("intro");
            if (isIntroClip || outroVideos.Count <= 0)
            {
                ClearVideo();
            }

            videoPlayer.clip = clip;
            VideoPlayerPlay();

            // Activates the canvases but leaves their alpha as it is.
            tweenableCanvases.ForEach(t =>
            {
                t.gameObject.SetActive(true);
            });
            if (!string.IsNullOrEmpty(animName))
            {
                animation.Play(animName);
                lastAnimation = animation;
            }

            if (eventDb != null)
            {
                eventDb.AddEvent(LansaLix.EcsEventSystem.EventPlaySound.Create(audioEvent));
            }
        }

        public void StopAndClearVideo()
        {
            videoPlayer.Stop();
            // Also stops and forgets lastAnimation, which the replay stop path does not do.
            if (lastAnimation != null)
            {
                lastAnimation.Stop();
                lastAnimation = null;
            }
            ClearVideo();
            videoPlayer.gameObject.SetActive(false);
            tweenableCanvases.ForEach(t =>
            {
                t.gameObject.SetActive(false);
            });
        }

        private void OnVideoLoopPointReached(VideoPlayer videoPlayerArg)
        {
            Log.Assert(LogGroups.Engine, videoPlayerArg == this.videoPlayer);

            // A clip that is not an outro leaves the player and canvases active after it reaches
            // its end.
            for (int i = 0; i < outroVideos.Count; i++)
            {
                var outroVideo = outroVideos[i];
                if (videoPlayer.clip == outroVideo)
                {
                    replayCallbackStop.Invoke();
                    lastAnimation = null;
                    break;
                }
            }

            if (outroVideos.Count <= 0)
            {
                // technically, we need to stop here, there are no outro videos
                replayCallbackStop.Invoke();
            }
        }

        private void ReplayCallbackStop()
        {
            videoPlayer.Stop();
            ClearVideo();

            videoPlayer.gameObject.SetActive(false);
            tweenableCanvases.ForEach(t =>
            {
                t.gameObject.SetActive(false);
            });
        }

        private void ClearVideo()
        {
            // Makes the target texture the active render target so GL.Clear resets its color and
            // depth to transparent, then unbinds it.
            RenderTexture.active = videoPlayer.targetTexture;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = null;
        }

        private void VideoPlayerPlay()
        {
            videoPlayer.gameObject.SetActive(true);
            videoPlayer.Play();
        }

        /// <summary>
        /// Waits one second on the replay timer's WaitForSeconds, then runs the end-of-clip handler
        /// as if the clip had finished.
        /// </summary>
        private IEnumerator FakeVideoPlayerPlay()
        {
            yield return new ReplaySystem.UnityTime.WaitForSeconds(1);
            if (videoPlayer != null)
            {
                OnVideoLoopPointReached(videoPlayer);
            }
        }
    }
}
