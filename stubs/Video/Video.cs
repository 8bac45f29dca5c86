// Stand-in for Unity's video player (UnityEngine.Video: VideoPlayer, VideoClip,
// VideoAudioOutputMode): the player holds its clip and settings; nothing is decoded, so playing
// finishes at once: the player reads as playing for the frame Play was called in, and on the next
// frame it reaches its end (loopPointReached) unless it loops.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly,
    }

    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    /// <summary>
    /// A MonoBehaviour here, not an engine Behaviour, so that the stand-in's frame loop calls its
    /// Update, which ends the playing.
    /// </summary>
    public sealed class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private readonly Dictionary<ushort, float> m_DirectAudioVolumes = new Dictionary<ushort, float>();
        private bool m_Playing;
        private int m_PlayFrame;

        public VideoClip clip { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public RenderTexture targetTexture { get; set; }
        public double time { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPaused { get { return !m_Playing; } }

        public bool isPlaying
        {
            get
            {
                FinishIfEnded();
                return m_Playing;
            }
        }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;

        public void Prepare()
        {
            if (isPrepared)
            {
                return;
            }
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (m_Playing)
            {
                return;
            }
            Prepare();
            m_Playing = true;
            m_PlayFrame = Time.frameCount;
            started?.Invoke(this);
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            isPrepared = false;
            time = 0d;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            m_DirectAudioVolumes[trackIndex] = volume;
        }

        /// <summary>
        /// No audio source is routed to a track here, so there is none to return.
        /// </summary>
        public AudioSource GetTargetAudioSource(ushort trackIndex)
        {
            return null;
        }

        private void Update()
        {
            FinishIfEnded();
        }

        private void FinishIfEnded()
        {
            if (!m_Playing || Time.frameCount == m_PlayFrame)
            {
                return;
            }
            time = clip != null ? clip.length : 0d;
            if (isLooping)
            {
                m_PlayFrame = Time.frameCount;
                time = 0d;
            }
            else
            {
                m_Playing = false;
            }
            loopPointReached?.Invoke(this);
        }
    }
}
