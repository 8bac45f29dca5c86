// Stand-in for Unity's UnityEngine.Animator and Animation (the engine can't be had here): they hold the parameters,
// clips and states that are set and return them; nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Animator keeps parameters in one dictionary keyed by the hash of their name, with a second
    /// mapping hashes back to names, and keeps one state per layer, set by the Play family.
    /// Animation keeps a list of named clip states and the one playing.
    /// </summary>
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal bool m_Loop;
        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip => null;
        public float weight => 0f;
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, string> m_ParameterNames = new Dictionary<int, string>();
        private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();

        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            // CRC-32 of the name, as Unity's hash.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool logWarnings { get; set; } = true;
        public bool isInitialized => runtimeAnimatorController != null;
        public Vector3 velocity => Vector3.zero;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<int, object> kv in m_Parameters)
                {
                    AnimatorControllerParameter p = new AnimatorControllerParameter { name = m_ParameterNames.TryGetValue(kv.Key, out string n) ? n : kv.Key.ToString() };
                    switch (kv.Value)
                    {
                        case float f: p.type = AnimatorControllerParameterType.Float; p.defaultFloat = f; break;
                        case int i: p.type = AnimatorControllerParameterType.Int; p.defaultInt = i; break;
                        case bool b: p.type = AnimatorControllerParameterType.Bool; p.defaultBool = b; break;
                    }
                    list.Add(p);
                }
                return list.ToArray();
            }
        }

        public AnimatorControllerParameter GetParameter(int index) => parameters[index];

        private int Key(string name)
        {
            int id = StringToHash(name);
            m_ParameterNames[id] = name;
            return id;
        }

        private T Get<T>(int id) => m_Parameters.TryGetValue(id, out object v) && v is T t ? t : default;

        public float GetFloat(string name) => Get<float>(Key(name));
        public float GetFloat(int id) => Get<float>(id);
        /// <summary>
        /// Unity ignores, with a warning, a parameter that the controller lacks; here any name is
        /// created on first set.
        /// </summary>
        public void SetFloat(string name, float value) => m_Parameters[Key(name)] = value;
        /// <summary>
        /// Unity moves the parameter toward value over dampTime; this stub sets it at once,
        /// ignoring both times.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => m_Parameters[Key(name)] = value;
        public void SetFloat(int id, float value) => m_Parameters[id] = value;
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => m_Parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(Key(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetBool(string name, bool value) => m_Parameters[Key(name)] = value;
        public void SetBool(int id, bool value) => m_Parameters[id] = value;
        public int GetInteger(string name) => Get<int>(Key(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetInteger(string name, int value) => m_Parameters[Key(name)] = value;
        public void SetInteger(int id, int value) => m_Parameters[id] = value;
        /// <summary>
        /// A trigger is stored as true and reads back through GetBool; unlike Unity, where a
        /// transition consumes it, it stays true until ResetTrigger.
        /// </summary>
        public void SetTrigger(string name) => m_Parameters[Key(name)] = true;
        public void SetTrigger(int id) => m_Parameters[id] = true;
        public void ResetTrigger(string name) => m_Parameters[Key(name)] = false;
        public void ResetTrigger(int id) => m_Parameters[id] = false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_States.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : new AnimatorStateInfo { m_Speed = 1f };
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) => clips.Clear();
        /// <summary>
        /// Unity checks whether the controller has the state; here only the state last played on
        /// that layer counts.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => m_States.TryGetValue(layerIndex, out AnimatorStateInfo s) && (s.m_FullPath == stateID || s.m_Name == stateID);

        private void SetState(int stateNameHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            // Unity applies Play on the next update and, for NegativeInfinity, keeps the time of a
            // state already playing; here the state is set at once, starting from 0, and layer -1
            // means layer 0.
            m_States[layer] = new AnimatorStateInfo { m_FullPath = stateNameHash, m_Name = stateNameHash, m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime, m_Speed = 1f };
        }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => SetState(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime) => SetState(stateNameHash, layer, normalizedTime);
        /// <summary>
        /// fixedTime is ignored; the state always starts at 0.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) => SetState(StringToHash(stateName), layer, 0f);
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) => SetState(stateNameHash, layer, 0f);
        /// <summary>
        /// The transition duration is ignored, so the switch is immediate.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) => Play(stateHashName);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer) => Play(stateHashName, layer);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateHashName, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateHashName, layer);

        // No controller is loaded here, so no state machine behaviours are attached.
        public T GetBehaviour<T>() where T : StateMachineBehaviour => null;
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];
        public StateMachineBehaviour[] GetBehaviours(int fullPathHash, int layerIndex) => new StateMachineBehaviour[0];

        public void Update(float deltaTime) { }
        public void StartRecording(int frameCount) { }
    }

    public sealed class AnimationState : TrackedReference
    {
        public bool enabled { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float length => clip != null ? clip.length : 0f;
        public int layer { get; set; }
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
    }

    public class TrackedReference
    {
        protected TrackedReference() { }
        public static implicit operator bool(TrackedReference exists) => exists != null;
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private AnimationState m_Playing;

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        /// <summary>
        /// Unlike Unity, a non-looping clip never ends on its own; isPlaying stays true until Stop.
        /// </summary>
        public bool isPlaying => m_Playing != null;

        public AnimationState this[string name] => m_States.Find(s => s.name == name);

        public int GetClipCount() => m_States.Count;

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState { clip = clip, name = newName });
        }

        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) => AddClip(clip, newName);
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) => AddClip(clip, newName);
        public void RemoveClip(AnimationClip clip) => m_States.RemoveAll(s => s.clip == clip);
        public void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode)
        {
            if (clip == null) return false;
            m_Playing = this[clip.name] ?? new AnimationState { clip = clip, name = clip.name };
            return true;
        }

        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            m_Playing = state;
            return true;
        }

        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation, mode);
        public void Blend(string animation) { }
        public void Blend(string animation, float targetWeight) { }
        public void Blend(string animation, float targetWeight, float fadeLength) { }
        /// <summary>
        /// Unity queues a copy of the state to play later; here nothing is queued and the existing
        /// state is returned.
        /// </summary>
        public AnimationState PlayQueued(string animation) => this[animation];
        public AnimationState PlayQueued(string animation, QueueMode queue) => this[animation];
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) => this[animation];
        public void Stop() => m_Playing = null;
        public void Stop(string name) { if (m_Playing != null && m_Playing.name == name) m_Playing = null; }
        public void Rewind() { }
        public void Rewind(string name) { }
        public void Sample() { }
        public bool IsPlaying(string name) => m_Playing != null && m_Playing.name == name;
        public IEnumerator GetEnumerator() => m_States.GetEnumerator();
    }
}
