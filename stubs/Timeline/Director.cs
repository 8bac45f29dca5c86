// Stand-in for Unity's PlayableDirector (UnityEngine.Playables): it holds its asset, bindings and
// settings and builds the asset's graph; playing finishes at once, at the end of the asset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private PlayableGraph m_Graph;

        public PlayableAsset playableAsset { get; set; }
        /// <summary>
        /// This is only a stored number: setting it moves no playable in the graph. Unity's
        /// director seeks its graph to the new time.
        /// </summary>
        public double time { get; set; }
        public double initialTime { get; set; }
        public bool playOnAwake { get; set; } = true;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public PlayState state { get; private set; } = PlayState.Paused;
        public PlayableGraph playableGraph { get { return m_Graph; } }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0d; } }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void SetGenericBinding(Object key, Object value)
        {
            if (key != null)
            {
                m_Bindings[key] = value;
            }
        }

        public Object GetGenericBinding(Object key)
        {
            return key != null && m_Bindings.TryGetValue(key, out Object value) ? value : null;
        }

        public void ClearGenericBinding(Object key)
        {
            if (key != null)
            {
                m_Bindings.Remove(key);
            }
        }

        public void RebuildGraph()
        {
            if (m_Graph.IsValid())
            {
                m_Graph.Destroy();
            }
            m_Graph = default;
            if (playableAsset == null)
            {
                return;
            }
            m_Graph = PlayableGraph.Create(name);
            m_Graph.SetTimeUpdateMode(timeUpdateMode);
            Playable root = playableAsset.CreatePlayable(m_Graph, gameObject);
            // One script output, named after the director, is built whatever the asset's outputs
            // list holds, and the generic bindings are never applied to it. Unity makes an output
            // per binding and wires the bound objects in.
            ScriptPlayableOutput output = ScriptPlayableOutput.Create(m_Graph, name);
            if (root.IsValid())
            {
                output.SetSourcePlayable(root);
            }
        }

        /// <summary>
        /// This does nothing here. In Unity it reconnects the graph's outputs to the current
        /// bindings.
        /// </summary>
        public void RebindPlayableGraphOutputs() { }

        public void Evaluate()
        {
            if (!m_Graph.IsValid())
            {
                RebuildGraph();
            }
            if (m_Graph.IsValid())
            {
                m_Graph.Evaluate(0f);
            }
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        /// <summary>
        /// Plays to the end at once: with no wrap the director then stops, as at the end of an
        /// asset; Hold and Loop keep it playing at the end.
        /// </summary>
        public void Play()
        {
            if (playableAsset == null)
            {
                return;
            }
            if (!m_Graph.IsValid())
            {
                RebuildGraph();
            }
            state = PlayState.Playing;
            m_Graph.Play();
            played?.Invoke(this);
            time = duration;
            m_Graph.Evaluate(0f);
            if (extrapolationMode == DirectorWrapMode.None)
            {
                Stop();
            }
        }

        public void Pause()
        {
            if (state != PlayState.Playing)
            {
                return;
            }
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (state == PlayState.Paused && m_Graph.IsValid())
            {
                state = PlayState.Playing;
                played?.Invoke(this);
            }
        }

        public void Stop()
        {
            bool wasPlaying = m_Graph.IsValid();
            if (wasPlaying)
            {
                m_Graph.Stop();
                m_Graph.Destroy();
            }
            m_Graph = default;
            state = PlayState.Paused;
            time = initialTime;
            if (wasPlaying)
            {
                stopped?.Invoke(this);
            }
        }
    }
}
