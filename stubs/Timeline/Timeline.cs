// Stand-in for Unity Timeline (UnityEngine.Timeline: TimelineAsset, TrackAsset, TimelineClip,
// Marker, MarkerTrack, AnimationTrack, ControlTrack, ControlPlayableAsset, the clip caps,
// notification flags and track attributes; UnityEngine's ExposedReference and IExposedPropertyTable):
// the assets hold their tracks, clips and markers, and a timeline's playable mixes its tracks'
// mixers. Nothing is animated. An exposed reference resolves to the default value it holds.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// Tracks must be made through CreateTrack, and clips and markers through a track's CreateClip
    /// and CreateMarker, because only these set the owner links and fill the lists that durations,
    /// outputs and playables are built from.
    /// </summary>
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = Looping | Extrapolation | ClipIn | SpeedMultiplier | Blending,
    }

    [Flags]
    public enum NotificationFlags : short
    {
        TriggerInEditMode = 1,
        Retroactive = 2,
        TriggerOnce = 4,
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public interface INotificationOptionProvider
    {
        NotificationFlags flags { get; }
    }

    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
            color = new Color(r, g, b);
        }

        public Color color { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass)
        {
            inspectedType = clipClass;
        }

        public readonly Type inspectedType;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }

        public readonly Type type;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomStyleAttribute : Attribute
    {
        public CustomStyleAttribute(string ussStyle)
        {
            this.ussStyle = ussStyle;
        }

        public readonly string ussStyle;
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
        public TrackAsset parent { get; internal set; }
    }

    public class TimelineClip
    {
        internal TimelineClip(TrackAsset parentTrack)
        {
            this.parentTrack = parentTrack;
        }

        public TrackAsset parentTrack { get; }
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; }
        public double end { get { return start + duration; } }
        public double clipIn { get; set; }
        public double timeScale { get; set; } = 1d;
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> m_Clips = new List<TimelineClip>();
        private readonly List<IMarker> m_Markers = new List<IMarker>();

        public bool muted { get; set; }
        public TimelineAsset timelineAsset { get; internal set; }

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (TimelineClip clip in m_Clips)
                {
                    end = Math.Max(end, clip.end);
                }
                foreach (IMarker marker in m_Markers)
                {
                    end = Math.Max(end, marker.time);
                }
                return end;
            }
        }

        public IEnumerable<TimelineClip> GetClips()
        {
            return m_Clips;
        }

        public IEnumerable<IMarker> GetMarkers()
        {
            return m_Markers;
        }

        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset, new()
        {
            T asset = CreateInstance<T>();
            TimelineClip clip = new TimelineClip(this) { asset = asset, displayName = typeof(T).Name, duration = asset.duration > 0d ? asset.duration : 5d };
            m_Clips.Add(clip);
            return clip;
        }

        public T CreateMarker<T>(double time) where T : ScriptableObject, IMarker, new()
        {
            T marker = CreateInstance<T>();
            marker.time = time;
            if (marker is Marker m)
            {
                m.parent = this;
            }
            m_Markers.Add(marker);
            return marker;
        }

        /// <summary>One mixer input per clip, each the clip asset's playable.</summary>
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return Playable.Create(graph, inputCount);
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable mixer = CreateTrackMixer(graph, owner, m_Clips.Count);
            for (int i = 0; i < m_Clips.Count && i < mixer.GetInputCount(); i++)
            {
                if (m_Clips[i].asset is IPlayableAsset clipAsset)
                {
                    Playable clipPlayable = clipAsset.CreatePlayable(graph, owner);
                    if (clipPlayable.IsValid())
                    {
                        mixer.ConnectInput(i, clipPlayable, 0, 1f);
                    }
                }
            }
            return mixer;
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return new PlayableBinding { sourceObject = this, streamName = name }; }
        }
    }

    public class MarkerTrack : TrackAsset
    {
    }

    public class AnimationTrack : TrackAsset
    {
    }

    public class ControlTrack : TrackAsset
    {
    }

    public class ControlPlayableAsset : PlayableAsset
    {
        public ExposedReference<GameObject> sourceGameObject;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Gives a bare playable with no inputs and never uses sourceGameObject, unlike Unity,
            // where this asset resolves that object and builds playables that control it, such as
            // switching it active while the clip plays.
            return Playable.Create(graph);
        }
    }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public MarkerTrack markerTrack { get; private set; }

        public override double duration
        {
            get
            {
                double end = markerTrack != null ? markerTrack.duration : 0d;
                foreach (TrackAsset track in m_Tracks)
                {
                    end = Math.Max(end, track.duration);
                }
                return end;
            }
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                foreach (TrackAsset track in GetOutputTracks())
                {
                    foreach (PlayableBinding binding in track.outputs)
                    {
                        yield return binding;
                    }
                }
            }
        }

        public IEnumerable<TrackAsset> GetOutputTracks()
        {
            return m_Tracks;
        }

        public T CreateTrack<T>(string name = null) where T : TrackAsset, new()
        {
            T track = CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            track.timelineAsset = this;
            m_Tracks.Add(track);
            return track;
        }

        public void CreateMarkerTrack()
        {
            if (markerTrack == null)
            {
                markerTrack = CreateInstance<MarkerTrack>();
                markerTrack.timelineAsset = this;
            }
        }

        /// <summary>A mixer with one input per track that isn't muted.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            List<TrackAsset> playing = m_Tracks.FindAll(t => !t.muted);
            Playable root = Playable.Create(graph, playing.Count);
            for (int i = 0; i < playing.Count; i++)
            {
                Playable trackPlayable = playing[i].CreatePlayable(graph, owner);
                if (trackPlayable.IsValid())
                {
                    root.ConnectInput(i, trackPlayable, 0, 1f);
                }
            }
            root.SetDuration(duration);
            return root;
        }
    }
}

namespace UnityEngine
{
    public interface IExposedPropertyTable
    {
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            // The resolver and exposedName are ignored here, unlike Unity, which first looks
            // exposedName up in the resolver's table and falls back to defaultValue only when no
            // entry is found; this stub's IExposedPropertyTable also declares none of the lookup
            // methods Unity's has.
            return defaultValue as T;
        }
    }
}
