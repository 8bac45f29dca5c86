// Stand-in for Unity's Playables API (UnityEngine.Playables: PlayableGraph, Playable,
// ScriptPlayable<T>, PlayableBehaviour, PlayableAsset, PlayableOutput, the playable extensions,
// notifications): a graph holds its playables, their inputs, weights, times and behaviours; an
// evaluation moves the playing playables' time on and calls the behaviours' PrepareFrame and
// ProcessFrame. Nothing is animated or rendered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing,
        Delayed,
    }

    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual,
    }

    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None,
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public interface IPlayableOutput
    {
        PlayableOutputHandle GetHandle();
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    public interface INotification
    {
        PropertyName id { get; }
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    internal sealed class GraphData
    {
        public string name;
        public bool valid = true;
        public bool playing;
        public DirectorUpdateMode timeUpdateMode = DirectorUpdateMode.GameTime;
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public readonly List<OutputData> outputs = new List<OutputData>();
        public int frameId;
    }

    internal sealed class PlayableNode
    {
        public GraphData graph;
        public bool valid = true;
        public Type playableType;
        public IPlayableBehaviour behaviour;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();
        public readonly List<PlayableNode> outputs = new List<PlayableNode>();
        public double time;
        public double previousTime;
        public double duration = double.MaxValue;
        public double speed = 1d;
        public PlayState playState = PlayState.Playing;
        public bool done;
        public object state;
    }

    internal sealed class OutputData
    {
        public GraphData graph;
        public bool valid = true;
        public string name;
        public Type outputType;
        public PlayableNode source;
        public int sourcePort;
        public float weight = 1f;
        public Object userData;
        public Object target;
        public readonly List<INotificationReceiver> receivers = new List<INotificationReceiver>();
    }

    public struct PlayableHandle : IEquatable<PlayableHandle>
    {
        internal PlayableNode m_Node;

        internal PlayableHandle(PlayableNode node)
        {
            m_Node = node;
        }

        public static PlayableHandle Null { get { return default; } }

        public bool IsValid()
        {
            return m_Node != null && m_Node.valid && m_Node.graph.valid;
        }

        internal PlayableNode node
        {
            get
            {
                if (!IsValid())
                {
                    throw new InvalidOperationException("This playable is not valid: it was destroyed or never created.");
                }
                return m_Node;
            }
        }

        public Type GetPlayableType()
        {
            return m_Node?.playableType;
        }

        public bool Equals(PlayableHandle other)
        {
            return ReferenceEquals(m_Node, other.m_Node);
        }

        public override bool Equals(object obj)
        {
            return obj is PlayableHandle other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Node != null ? m_Node.GetHashCode() : 0;
        }

        public static bool operator ==(PlayableHandle x, PlayableHandle y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(PlayableHandle x, PlayableHandle y)
        {
            return !x.Equals(y);
        }

        internal static PlayableHandle Create(PlayableGraph graph, Type playableType, int inputCount, IPlayableBehaviour behaviour)
        {
            GraphData data = graph.data;
            PlayableNode node = new PlayableNode { graph = data, playableType = playableType, behaviour = behaviour };
            for (int i = 0; i < inputCount; i++)
            {
                node.inputs.Add(null);
                node.weights.Add(0f);
            }
            data.nodes.Add(node);
            PlayableHandle handle = new PlayableHandle(node);
            behaviour?.OnPlayableCreate(new Playable(handle));
            return handle;
        }
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        private readonly PlayableHandle m_Handle;

        internal Playable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static Playable Null { get { return default; } }

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new Playable(PlayableHandle.Create(graph, typeof(Playable), inputCount, null));
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public Type GetPlayableType()
        {
            return m_Handle.GetPlayableType();
        }

        public bool Equals(Playable other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object obj)
        {
            return obj is Playable other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Handle.GetHashCode();
        }
    }

    public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        private readonly PlayableHandle m_Handle;

        internal ScriptPlayable(PlayableHandle handle)
        {
            if (handle.IsValid() && !typeof(ScriptPlayable<T>).IsAssignableFrom(handle.GetPlayableType()))
            {
                throw new InvalidCastException("Can't set handle: the playable is not a ScriptPlayable<" + typeof(T).Name + ">.");
            }
            m_Handle = handle;
        }

        public static ScriptPlayable<T> Null { get { return default; } }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return new ScriptPlayable<T>(PlayableHandle.Create(graph, typeof(ScriptPlayable<T>), inputCount, new T()));
        }

        /// <summary>The behaviour is a copy of the template, as each clip gets its own values.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            T behaviour = template == null ? new T() : template is ICloneable cloneable ? (T)cloneable.Clone() : template;
            return new ScriptPlayable<T>(PlayableHandle.Create(graph, typeof(ScriptPlayable<T>), inputCount, behaviour));
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public T GetBehaviour()
        {
            return m_Handle.IsValid() ? m_Handle.node.behaviour as T : null;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable(playable.GetHandle());
        }

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            return new ScriptPlayable<T>(playable.GetHandle());
        }

        public bool Equals(ScriptPlayable<T> other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object obj)
        {
            return obj is ScriptPlayable<T> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Handle.GetHashCode();
        }
    }

    public struct FrameData
    {
        public enum EvaluationType
        {
            Evaluate,
            Playback,
        }

        public ulong frameId { get; internal set; }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public float effectiveWeight { get; internal set; }
        public float effectiveSpeed { get; internal set; }
        public EvaluationType evaluationType { get; internal set; }
        public bool seekOccurred { get; internal set; }
        public bool timeLooped { get; internal set; }
        public bool timeHeld { get; internal set; }
        public PlayableOutput output { get; internal set; }
        public PlayState effectivePlayState { get; internal set; }
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    public struct PlayableGraph
    {
        private readonly GraphData m_Data;

        internal PlayableGraph(GraphData data)
        {
            m_Data = data;
        }

        internal GraphData data
        {
            get
            {
                if (!IsValid())
                {
                    throw new InvalidOperationException("This PlayableGraph is not valid: it was destroyed or never created.");
                }
                return m_Data;
            }
        }

        public static PlayableGraph Create(string name = null)
        {
            return new PlayableGraph(new GraphData { name = name });
        }

        public bool IsValid()
        {
            return m_Data != null && m_Data.valid;
        }

        public bool IsPlaying()
        {
            return IsValid() && m_Data.playing;
        }

        public void Play()
        {
            GraphData graph = data;
            if (graph.playing)
            {
                return;
            }
            graph.playing = true;
            foreach (PlayableNode node in graph.nodes.ToArray())
            {
                node.behaviour?.OnGraphStart(new Playable(new PlayableHandle(node)));
                if (node.playState == PlayState.Playing)
                {
                    // OnBehaviourPlay gets an empty FrameData here. Unity passes the current
                    // frame's data.
                    node.behaviour?.OnBehaviourPlay(new Playable(new PlayableHandle(node)), default);
                }
            }
        }

        public void Stop()
        {
            GraphData graph = data;
            if (!graph.playing)
            {
                return;
            }
            graph.playing = false;
            foreach (PlayableNode node in graph.nodes.ToArray())
            {
                node.behaviour?.OnBehaviourPause(new Playable(new PlayableHandle(node)), default);
                node.behaviour?.OnGraphStop(new Playable(new PlayableHandle(node)));
            }
        }

        public void Destroy()
        {
            GraphData graph = data;
            Stop();
            foreach (PlayableNode node in graph.nodes.ToArray())
            {
                if (node.valid)
                {
                    new Playable(new PlayableHandle(node)).Destroy();
                }
            }
            graph.valid = false;
        }

        public void DestroyPlayable<U>(U playable) where U : struct, IPlayable
        {
            playable.Destroy();
        }

        public DirectorUpdateMode GetTimeUpdateMode()
        {
            return data.timeUpdateMode;
        }

        /// <summary>
        /// The mode is only stored. No clock drives this stub, so a playing graph moves on only
        /// when Evaluate is called, while Unity advances a playing graph itself in every mode but
        /// Manual.
        /// </summary>
        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            data.timeUpdateMode = value;
        }

        public PlayableOutput GetOutput(int index)
        {
            GraphData graph = data;
            return index >= 0 && index < graph.outputs.Count ? new PlayableOutput(new PlayableOutputHandle(graph.outputs[index])) : PlayableOutput.Null;
        }

        public Playable GetRootPlayable(int index)
        {
            foreach (PlayableNode node in data.nodes)
            {
                if (node.valid && node.outputs.Count == 0 && index-- == 0)
                {
                    return new Playable(new PlayableHandle(node));
                }
            }
            return Playable.Null;
        }

        internal PlayableOutputHandle CreateOutput(string name, Type outputType)
        {
            GraphData graph = data;
            OutputData output = new OutputData { graph = graph, name = name, outputType = outputType };
            graph.outputs.Add(output);
            return new PlayableOutputHandle(output);
        }

        /// <summary>
        /// Moves the playing playables' time on by deltaTime times their speed, then for each
        /// output calls PrepareFrame down its tree and ProcessFrame back up it.
        /// </summary>
        public void Evaluate(float deltaTime = 0f)
        {
            GraphData graph = data;
            graph.frameId++;
            foreach (PlayableNode node in graph.nodes.ToArray())
            {
                if (node.valid && node.playState == PlayState.Playing)
                {
                    node.previousTime = node.time;
                    node.time += deltaTime * node.speed;
                    if (node.time >= node.duration)
                    {
                        node.time = node.duration;
                        node.done = true;
                    }
                }
            }
            foreach (OutputData output in graph.outputs.ToArray())
            {
                if (!output.valid || output.source == null || !output.source.valid)
                {
                    continue;
                }
                // Every evaluation here reports Playback, an effectiveSpeed of 1 and no seek, loop
                // or hold flags. Unity reports Evaluate for a PlayableGraph.Evaluate call and
                // folds each playable's speed into effectiveSpeed.
                FrameData info = new FrameData
                {
                    frameId = (ulong)graph.frameId,
                    deltaTime = deltaTime,
                    weight = output.weight,
                    effectiveWeight = output.weight,
                    effectiveSpeed = 1f,
                    evaluationType = FrameData.EvaluationType.Playback,
                    output = new PlayableOutput(new PlayableOutputHandle(output)),
                    effectivePlayState = graph.playing ? PlayState.Playing : PlayState.Paused,
                };
                Visit(output.source, info, output.userData ?? output.target, new HashSet<PlayableNode>());
            }
        }

        private static void Visit(PlayableNode node, FrameData info, object playerData, HashSet<PlayableNode> visited)
        {
            if (node == null || !node.valid || !visited.Add(node))
            {
                return;
            }
            Playable playable = new Playable(new PlayableHandle(node));
            node.behaviour?.PrepareFrame(playable, info);
            for (int i = 0; i < node.inputs.Count; i++)
            {
                FrameData inputInfo = info;
                inputInfo.weight = node.weights[i];
                inputInfo.effectiveWeight = info.effectiveWeight * node.weights[i];
                Visit(node.inputs[i], inputInfo, playerData, visited);
            }
            node.behaviour?.ProcessFrame(playable, info, playerData);
        }
    }

    public static class PlayableExtensions
    {
        public static bool IsNull<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().m_Node == null;
        }

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().IsValid();
        }

        public static void Destroy<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            node.behaviour?.OnPlayableDestroy(new Playable(playable.GetHandle()));
            foreach (PlayableNode output in node.outputs)
            {
                int index = output.inputs.IndexOf(node);
                while (index >= 0)
                {
                    output.inputs[index] = null;
                    index = output.inputs.IndexOf(node);
                }
            }
            for (int i = 0; i < node.inputs.Count; i++)
            {
                node.inputs[i]?.outputs.Remove(node);
            }
            foreach (OutputData output in node.graph.outputs)
            {
                if (output.source == node) output.source = null;
            }
            node.valid = false;
            node.graph.nodes.Remove(node);
        }

        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.graph.ToGraph();
        }

        internal static PlayableGraph ToGraph(this GraphData data)
        {
            return new PlayableGraph(data);
        }

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.inputs.Count;
        }

        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            while (node.inputs.Count > value)
            {
                node.inputs[node.inputs.Count - 1]?.outputs.Remove(node);
                node.inputs.RemoveAt(node.inputs.Count - 1);
                node.weights.RemoveAt(node.weights.Count - 1);
            }
            while (node.inputs.Count < value)
            {
                node.inputs.Add(null);
                node.weights.Add(0f);
            }
        }

        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            return inputPort >= 0 && inputPort < node.inputs.Count && node.inputs[inputPort] != null
                ? new Playable(new PlayableHandle(node.inputs[inputPort]))
                : Playable.Null;
        }

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            return inputIndex >= 0 && inputIndex < node.weights.Count ? node.weights[inputIndex] : 0f;
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            if (inputIndex >= 0 && inputIndex < node.weights.Count)
            {
                node.weights[inputIndex] = weight;
            }
        }

        /// <summary>
        /// sourceOutputIndex is ignored, since each node here keeps a single outputs list, and the
        /// call returns nothing. Unity connects the given output port of the source and returns
        /// whether the connection was made.
        /// </summary>
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable
            where V : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            PlayableNode source = sourcePlayable.GetHandle().node;
            if (inputIndex < 0 || inputIndex >= node.inputs.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(inputIndex));
            }
            node.inputs[inputIndex] = source;
            node.weights[inputIndex] = weight;
            if (!source.outputs.Contains(node))
            {
                source.outputs.Add(node);
            }
        }

        public static void DisconnectInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            if (inputPort >= 0 && inputPort < node.inputs.Count && node.inputs[inputPort] != null)
            {
                PlayableNode source = node.inputs[inputPort];
                node.inputs[inputPort] = null;
                if (!node.inputs.Contains(source))
                {
                    source.outputs.Remove(node);
                }
            }
        }

        /// <summary>
        /// sourceOutputIndex is ignored here, as in ConnectInput.
        /// </summary>
        public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable
            where V : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            int index = node.inputs.Count;
            node.inputs.Add(null);
            node.weights.Add(0f);
            playable.ConnectInput(index, sourcePlayable, sourceOutputIndex, weight);
            return index;
        }

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.speed;
        }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            playable.GetHandle().node.speed = value;
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.time;
        }

        public static double GetPreviousTime<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.previousTime;
        }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            node.previousTime = value;
            node.time = value;
            node.done = value >= node.duration;
        }

        public static double GetDuration<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.duration;
        }

        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable
        {
            playable.GetHandle().node.duration = value;
        }

        public static bool IsDone<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.done;
        }

        public static void SetDone<U>(this U playable, bool value) where U : struct, IPlayable
        {
            playable.GetHandle().node.done = value;
        }

        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle().node.playState;
        }

        public static void Play<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            if (node.playState == PlayState.Playing)
            {
                return;
            }
            node.playState = PlayState.Playing;
            if (node.graph.playing)
            {
                // As in PlayableGraph.Play, the behaviour gets an empty FrameData here, where
                // Unity passes the current frame's data.
                node.behaviour?.OnBehaviourPlay(new Playable(playable.GetHandle()), default);
            }
        }

        public static void Pause<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode node = playable.GetHandle().node;
            if (node.playState == PlayState.Paused)
            {
                return;
            }
            node.playState = PlayState.Paused;
            if (node.graph.playing)
            {
                node.behaviour?.OnBehaviourPause(new Playable(playable.GetHandle()), default);
            }
        }
    }

    public struct PlayableOutputHandle : IEquatable<PlayableOutputHandle>
    {
        internal OutputData m_Output;

        internal PlayableOutputHandle(OutputData output)
        {
            m_Output = output;
        }

        public static PlayableOutputHandle Null { get { return default; } }

        public bool IsValid()
        {
            return m_Output != null && m_Output.valid && m_Output.graph.valid;
        }

        internal OutputData output
        {
            get
            {
                if (!IsValid())
                {
                    throw new InvalidOperationException("This playable output is not valid.");
                }
                return m_Output;
            }
        }

        public bool Equals(PlayableOutputHandle other)
        {
            return ReferenceEquals(m_Output, other.m_Output);
        }

        public override bool Equals(object obj)
        {
            return obj is PlayableOutputHandle other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Output != null ? m_Output.GetHashCode() : 0;
        }
    }

    public struct PlayableOutput : IPlayableOutput, IEquatable<PlayableOutput>
    {
        private readonly PlayableOutputHandle m_Handle;

        internal PlayableOutput(PlayableOutputHandle handle)
        {
            m_Handle = handle;
        }

        public static PlayableOutput Null { get { return default; } }

        public PlayableOutputHandle GetHandle()
        {
            return m_Handle;
        }

        public bool IsOutputValid()
        {
            return m_Handle.IsValid();
        }

        public bool Equals(PlayableOutput other)
        {
            return m_Handle.Equals(other.m_Handle);
        }

        public override bool Equals(object obj)
        {
            return obj is PlayableOutput other && Equals(other);
        }

        public override int GetHashCode()
        {
            return m_Handle.GetHashCode();
        }
    }

    public static class PlayableOutputExtensions
    {
        public static bool IsOutputValid<U>(this U output) where U : struct, IPlayableOutput
        {
            return output.GetHandle().IsValid();
        }

        public static bool IsOutputNull<U>(this U output) where U : struct, IPlayableOutput
        {
            return output.GetHandle().m_Output == null;
        }

        public static Playable GetSourcePlayable<U>(this U output) where U : struct, IPlayableOutput
        {
            PlayableNode source = output.GetHandle().output.source;
            return source != null ? new Playable(new PlayableHandle(source)) : Playable.Null;
        }

        /// <summary>
        /// The port is stored, but Evaluate never reads it and always starts from the source node.
        /// In Unity the port picks which output of the source feeds this output.
        /// </summary>
        public static void SetSourcePlayable<U, V>(this U output, V value, int port = 0)
            where U : struct, IPlayableOutput
            where V : struct, IPlayable
        {
            OutputData data = output.GetHandle().output;
            data.source = value.GetHandle().m_Node;
            data.sourcePort = port;
        }

        public static float GetWeight<U>(this U output) where U : struct, IPlayableOutput
        {
            return output.GetHandle().output.weight;
        }

        public static void SetWeight<U>(this U output, float value) where U : struct, IPlayableOutput
        {
            output.GetHandle().output.weight = value;
        }

        public static Object GetUserData<U>(this U output) where U : struct, IPlayableOutput
        {
            return output.GetHandle().output.userData;
        }

        public static void SetUserData<U>(this U output, Object value) where U : struct, IPlayableOutput
        {
            output.GetHandle().output.userData = value;
        }

        public static void AddNotificationReceiver<U>(this U output, INotificationReceiver receiver) where U : struct, IPlayableOutput
        {
            output.GetHandle().output.receivers.Add(receiver);
        }

        /// <summary>
        /// Receivers are called at once, in the order they were added. Unity queues the
        /// notification for the playable system to deliver.
        /// </summary>
        public static void PushNotification<U>(this U output, Playable origin, INotification notification, object context = null)
            where U : struct, IPlayableOutput
        {
            foreach (INotificationReceiver receiver in output.GetHandle().output.receivers.ToArray())
            {
                receiver.OnNotify(origin, notification, context);
            }
        }
    }

    public struct ScriptPlayableOutput : IPlayableOutput
    {
        private readonly PlayableOutputHandle m_Handle;

        internal ScriptPlayableOutput(PlayableOutputHandle handle)
        {
            m_Handle = handle;
        }

        public static ScriptPlayableOutput Create(PlayableGraph graph, string name)
        {
            return new ScriptPlayableOutput(graph.CreateOutput(name, typeof(ScriptPlayableOutput)));
        }

        public PlayableOutputHandle GetHandle()
        {
            return m_Handle;
        }

        public static implicit operator PlayableOutput(ScriptPlayableOutput output)
        {
            return new PlayableOutput(output.GetHandle());
        }
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; set; }
    }

    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        /// <summary>
        /// The default duration is zero here. Unity's default is PlayableBinding.DefaultDuration,
        /// positive infinity, so a director playing such an asset here sets its time to zero.
        /// </summary>
        public virtual double duration { get { return 0d; } }

        public virtual IEnumerable<PlayableBinding> outputs { get { return Array.Empty<PlayableBinding>(); } }
    }
}
