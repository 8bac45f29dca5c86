// Stand-in for Unity's animation playables and constraints (UnityEngine.Animations:
// AnimationPlayableOutput, AnimationMixerPlayable, AnimationClipPlayable, AnimatorControllerPlayable, IConstraint,
// ConstraintSource, ParentConstraint, PositionConstraint, RotationConstraint, ScaleConstraint,
// LookAtConstraint): the playables hold their inputs and the controller's parameters; no pose is
// computed and no transform is moved.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationPlayableOutput : IPlayableOutput
    {
        private readonly PlayableOutputHandle m_Handle;

        internal AnimationPlayableOutput(PlayableOutputHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationPlayableOutput Null { get { return default; } }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            PlayableOutputHandle handle = graph.CreateOutput(name, typeof(AnimationPlayableOutput));
            handle.output.target = target;
            return new AnimationPlayableOutput(handle);
        }

        public PlayableOutputHandle GetHandle()
        {
            return m_Handle;
        }

        public static implicit operator PlayableOutput(AnimationPlayableOutput output)
        {
            return new PlayableOutput(output.GetHandle());
        }

        public static explicit operator AnimationPlayableOutput(PlayableOutput output)
        {
            PlayableOutputHandle handle = output.GetHandle();
            if (handle.IsValid() && handle.m_Output.outputType != typeof(AnimationPlayableOutput))
            {
                throw new InvalidCastException("The output is not an AnimationPlayableOutput.");
            }
            return new AnimationPlayableOutput(handle);
        }
    }

    public struct AnimationMixerPlayable : IPlayable, IEquatable<AnimationMixerPlayable>
    {
        private readonly PlayableHandle m_Handle;

        internal AnimationMixerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationMixerPlayable Null { get { return default; } }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new AnimationMixerPlayable(PlayableHandle.Create(graph, typeof(AnimationMixerPlayable), inputCount, null));
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public static implicit operator Playable(AnimationMixerPlayable playable)
        {
            return new Playable(playable.GetHandle());
        }

        /// <summary>
        /// Any playable converts here without a type check. Unity throws InvalidCastException when
        /// the playable is not an animation mixer.
        /// </summary>
        public static explicit operator AnimationMixerPlayable(Playable playable)
        {
            return new AnimationMixerPlayable(playable.GetHandle());
        }

        public bool Equals(AnimationMixerPlayable other)
        {
            return m_Handle == other.m_Handle;
        }
    }

    /// <summary>Holds its clip; no pose is sampled.</summary>
    public struct AnimationClipPlayable : IPlayable, IEquatable<AnimationClipPlayable>
    {
        private readonly PlayableHandle m_Handle;

        internal AnimationClipPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimationClipPlayable Null { get { return default; } }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            PlayableHandle handle = PlayableHandle.Create(graph, typeof(AnimationClipPlayable), 0, null);
            handle.node.state = clip;
            if (clip != null)
            {
                handle.node.duration = clip.length;
            }
            return new AnimationClipPlayable(handle);
        }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public AnimationClip GetAnimationClip()
        {
            return m_Handle.node.state as AnimationClip;
        }

        public static implicit operator Playable(AnimationClipPlayable playable)
        {
            return new Playable(playable.GetHandle());
        }

        /// <summary>
        /// This cast is also unchecked here, where Unity throws InvalidCastException for another
        /// playable type.
        /// </summary>
        public static explicit operator AnimationClipPlayable(Playable playable)
        {
            return new AnimationClipPlayable(playable.GetHandle());
        }

        public bool Equals(AnimationClipPlayable other)
        {
            return m_Handle == other.m_Handle;
        }
    }

    /// <summary>The controller's parameters, held as they are set; no state machine runs.</summary>
    public struct AnimatorControllerPlayable : IPlayable, IEquatable<AnimatorControllerPlayable>
    {
        internal sealed class ControllerState
        {
            public RuntimeAnimatorController controller;
            public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
            public readonly HashSet<string> triggers = new HashSet<string>();
            public readonly Dictionary<int, object> parametersById = new Dictionary<int, object>();
            public readonly HashSet<int> triggersById = new HashSet<int>();
            public string stateName;
        }

        private readonly PlayableHandle m_Handle;

        internal AnimatorControllerPlayable(PlayableHandle handle)
        {
            m_Handle = handle;
        }

        public static AnimatorControllerPlayable Null { get { return default; } }

        public static AnimatorControllerPlayable Create(PlayableGraph graph, RuntimeAnimatorController controller)
        {
            PlayableHandle handle = PlayableHandle.Create(graph, typeof(AnimatorControllerPlayable), 0, null);
            handle.node.state = new ControllerState { controller = controller };
            return new AnimatorControllerPlayable(handle);
        }

        private ControllerState state { get { return (ControllerState)m_Handle.node.state; } }

        public PlayableHandle GetHandle()
        {
            return m_Handle;
        }

        public bool GetBool(string name)
        {
            return state.parameters.TryGetValue(name, out object value) && value is bool b && b;
        }

        public void SetBool(string name, bool value)
        {
            state.parameters[name] = value;
        }

        /// <summary>
        /// Ids are kept apart from names here, so GetBool by name never sees a value set by id. In
        /// Unity, a name and its Animator.StringToHash id address one parameter.
        /// </summary>
        public void SetBool(int id, bool value)
        {
            state.parametersById[id] = value;
        }

        public float GetFloat(string name)
        {
            return state.parameters.TryGetValue(name, out object value) && value is float f ? f : 0f;
        }

        public void SetFloat(string name, float value)
        {
            state.parameters[name] = value;
        }

        public int GetInteger(string name)
        {
            return state.parameters.TryGetValue(name, out object value) && value is int i ? i : 0;
        }

        public void SetInteger(string name, int value)
        {
            state.parameters[name] = value;
        }

        /// <summary>
        /// The trigger stays set until ResetTrigger is called with its name. In Unity, a transition
        /// that uses the trigger consumes it.
        /// </summary>
        public void SetTrigger(string name)
        {
            state.triggers.Add(name);
        }

        public void SetTrigger(int id)
        {
            state.triggersById.Add(id);
        }

        public void ResetTrigger(string name)
        {
            state.triggers.Remove(name);
        }

        /// <summary>The controller's parameters are in its asset, which is not loaded here.</summary>
        public int GetParameterCount()
        {
            return 0;
        }

        public AnimatorControllerParameter GetParameter(int index)
        {
            throw new IndexOutOfRangeException("The animator controller has no parameters loaded.");
        }

        /// <summary>
        /// Fixed at one here. Unity returns the controller's layer count.
        /// </summary>
        public int GetLayerCount()
        {
            return 1;
        }

        /// <summary>
        /// An empty state info is returned here, whatever was played. Unity reports the layer's
        /// current state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return default;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return Array.Empty<AnimatorClipInfo>();
        }

        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips)
        {
            clips.Clear();
        }

        public bool IsValid()
        {
            return m_Handle.IsValid();
        }

        /// <summary>
        /// Only the hash's decimal text is kept, and layer and time are ignored. Unity starts that
        /// state on the given layer at the given time.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state.stateName = stateNameHash.ToString();
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            state.stateName = stateName;
        }

        public void CrossFadeInFixedTime(string stateName, float transitionDuration)
        {
            state.stateName = stateName;
        }

        public static implicit operator Playable(AnimatorControllerPlayable playable)
        {
            return new Playable(playable.GetHandle());
        }

        /// <summary>
        /// This cast is unchecked too. Unity throws InvalidCastException when the playable is not
        /// an animator controller playable.
        /// </summary>
        public static explicit operator AnimatorControllerPlayable(Playable playable)
        {
            return new AnimatorControllerPlayable(playable.GetHandle());
        }

        public bool Equals(AnimatorControllerPlayable other)
        {
            return m_Handle == other.m_Handle;
        }
    }

    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public interface IConstraint
    {
        float weight { get; set; }
        bool constraintActive { get; set; }
        bool locked { get; set; }
        int sourceCount { get; }
        int AddSource(ConstraintSource source);
        void RemoveSource(int index);
        ConstraintSource GetSource(int index);
        void SetSource(int index, ConstraintSource source);
    }

    /// <summary>Holds its sources and settings; no transform is moved.</summary>
    public abstract class ConstraintBase : Behaviour, IConstraint
    {
        private readonly List<ConstraintSource> m_Sources = new List<ConstraintSource>();

        public float weight { get; set; } = 1f;
        public bool constraintActive { get; set; }
        public bool locked { get; set; }
        public int sourceCount { get { return m_Sources.Count; } }

        public int AddSource(ConstraintSource source)
        {
            m_Sources.Add(source);
            return m_Sources.Count - 1;
        }

        public void RemoveSource(int index)
        {
            m_Sources.RemoveAt(index);
        }

        public ConstraintSource GetSource(int index)
        {
            return m_Sources[index];
        }

        public void SetSource(int index, ConstraintSource source)
        {
            m_Sources[index] = source;
        }
    }

    public sealed class PositionConstraint : ConstraintBase
    {
    }

    public sealed class RotationConstraint : ConstraintBase
    {
    }

    public sealed class ScaleConstraint : ConstraintBase
    {
        public Vector3 scaleOffset { get; set; } = Vector3.one;
    }

    public sealed class LookAtConstraint : ConstraintBase
    {
        public Vector3 rotationOffset { get; set; }
    }

    public sealed class ParentConstraint : ConstraintBase
    {
        private readonly Dictionary<int, Vector3> m_TranslationOffsets = new Dictionary<int, Vector3>();
        private readonly Dictionary<int, Vector3> m_RotationOffsets = new Dictionary<int, Vector3>();

        /// <summary>
        /// Any index is stored here, even one with no source. Unity checks the index against the
        /// source count and throws when it is out of range.
        /// </summary>
        public void SetTranslationOffset(int index, Vector3 value)
        {
            m_TranslationOffsets[index] = value;
        }

        public void SetRotationOffset(int index, Vector3 value)
        {
            m_RotationOffsets[index] = value;
        }
    }
}
