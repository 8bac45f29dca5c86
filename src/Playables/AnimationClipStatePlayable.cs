/*
 * Drives a set of named clip states by hand: each added clip gets its own paused clip playable on
 * one input of a single mixer, and time and weight are set from code rather than by the graph. The
 * public calls only change per-state fields and the queue; once per frame PrepareFrame moves
 * weights toward their targets, disables states that faded to zero, advances time and animation
 * events, starts the next queued state once nothing plays, and pushes normalized weights into the
 * mixer. OnPlayableCreate must have run before AddClip, since the mixer and graph come from the
 * owning playable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace LansaLix.Playables;

/// <summary>
/// Plays named animation clip states through a mixer, in the manner of the legacy Animation
/// component: Play, Crossfade, Blend and queued plays, each state with its own weight fade.
/// Each frame it advances the fades, raises the clips' animation events, reports states that
/// start and finish, and reports once when nothing is left playing or queued.
/// </summary>
public class AnimationClipStatePlayable : PlayableBehaviour
{
    public interface IState
    {
        string name { get; }
        AnimationClip clip { get; }
        bool enabled { get; }
        float weight { get; }
        float time { get; }
        float normalizedTime { get; }
        float length { get; }
        float speed { get; }
        WrapMode wrapMode { get; }
        bool isPaused { get; }
    }

    private sealed class State : IState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float time { get; set; }
        /// <summary>
        /// Example: time 0.5 of a 2-second clip gives 0.25; a missing or zero-length clip gives 0.
        /// </summary>
        public float normalizedTime => length > 0f ? time / length : 0f;
        public float length => clip != null ? clip.length : 0f;
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public bool isPaused { get; set; }

        public AnimationClipPlayable clipPlayable;
        public int inputIndex;
        /// <summary>
        /// weight moves toward targetWeight at fadeSpeed per second in PrepareFrame; an infinite
        /// speed gets there in one frame.
        /// </summary>
        public float targetWeight;
        public float fadeSpeed;
        /// <summary>
        /// Set when a non-looping state reaches its end; a done state counts as not playing even
        /// while it stays enabled, as ClampForever states do.
        /// </summary>
        public bool isDone;

        /// <summary>
        /// PingPong counts as looping, so such states are wrapped like Loop and never finish on
        /// their own.
        /// </summary>
        public bool IsLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
    }

    private struct QueuedState
    {
        public string stateName;
        public float fadeTime;
    }

    private readonly List<State> m_States = new List<State>();
    private readonly Queue<QueuedState> m_Queue = new Queue<QueuedState>();
    private AnimationMixerPlayable m_Mixer;
    private bool m_RagdollEnabled;
    /// <summary>
    /// Starts true so no all-done is raised before anything played; enabling or queuing a state
    /// re-arms it, and StopAll sets it so stopping raises no event.
    /// </summary>
    private bool m_AllDoneReported = true;

    public Playable playable { get; private set; }
    public PlayableGraph graph => playable.GetGraph();
    public int QueuedStateCount => m_Queue.Count;

    public event Action<string, AnimationClip, bool, float> onClipStatePlayableStateStarted;
    public event Action<string, AnimationClip> onClipStatePlayableStateFinished;
    public event Action onClipStatePlayableAllDone;
    public event Action<float> onClipStatePrepareFrame;
    public event Action<AnimationEvent> onClipStatePlayableAnimEvent;

    public override void OnPlayableCreate(Playable owner)
    {
        playable = owner;
        m_Mixer = AnimationMixerPlayable.Create(owner.GetGraph(), 0);
        owner.ConnectInput(0, m_Mixer, 0, 1f);
    }

    //---
    //States

    public void AddClip(AnimationClip clip, string name, WrapMode wrapModeOverride = WrapMode.Default)
    {
        // A clip with an existing name is ignored, so names stay unique.
        if (clip == null || string.IsNullOrEmpty(name) || FindState(name) != null)
        {
            return;
        }

        var state = new State
        {
            name = name,
            clip = clip,
            wrapMode = wrapModeOverride == WrapMode.Default ? clip.wrapMode : wrapModeOverride,
            clipPlayable = AnimationClipPlayable.Create(graph, clip),
            inputIndex = m_States.Count,
        };
        // Paused so the graph never advances the clip itself; its time comes only from
        // SetStateTime, and it is connected at weight zero until a fade raises it.
        state.clipPlayable.Pause();
        m_Mixer.SetInputCount(m_States.Count + 1);
        m_Mixer.ConnectInput(state.inputIndex, state.clipPlayable, 0, 0f);
        m_States.Add(state);
    }

    public void RemoveClip(string name)
    {
        State state = FindState(name);
        if (state != null)
        {
            RemoveState(state);
        }
    }

    public void RemoveClip(AnimationClip clip)
    {
        // Backwards, because a removal moves the last state into the freed index; that state was
        // already checked, so none is skipped.
        for (int i = m_States.Count - 1; i >= 0; i--)
        {
            if (m_States[i].clip == clip)
            {
                RemoveState(m_States[i]);
            }
        }
    }

    public void RemoveAllClips()
    {
        // Going from the end removes the last state each time, so nothing has to move.
        for (int i = m_States.Count - 1; i >= 0; i--)
        {
            RemoveState(m_States[i]);
        }
        m_Queue.Clear();
    }

    /// <summary>
    /// The last state moves into the freed mixer input, so inputs stay contiguous.
    /// </summary>
    private void RemoveState(State state)
    {
        // Example: states A, B, C on inputs 0, 1, 2; removing A moves C to input 0, leaving C, B,
        // which also changes the order GetStates returns.
        int last = m_States.Count - 1;
        m_Mixer.DisconnectInput(state.inputIndex);
        if (state.inputIndex != last)
        {
            State moved = m_States[last];
            // The last input is freed before its playable is reconnected at the removed state's
            // index with its current weight.
            m_Mixer.DisconnectInput(last);
            m_Mixer.ConnectInput(state.inputIndex, moved.clipPlayable, 0, moved.weight);
            moved.inputIndex = state.inputIndex;
            m_States[state.inputIndex] = moved;
        }
        m_States.RemoveAt(last);
        m_Mixer.SetInputCount(m_States.Count);
        state.clipPlayable.Destroy();
    }

    public int GetClipCount() => m_States.Count;

    public bool HasState(string name) => FindState(name) != null;

    public IState GetState(string name) => FindState(name);

    public IEnumerable<IState> GetStates() => m_States;

    private State FindState(string name)
    {
        foreach (State state in m_States)
        {
            if (state.name == name)
            {
                return state;
            }
        }
        return null;
    }

    //---
    //Playback

    public bool IsPlaying()
    {
        foreach (State state in m_States)
        {
            if (state.enabled && !state.isDone)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsPlaying(string name)
    {
        State state = FindState(name);
        return state != null && state.enabled && !state.isDone;
    }

    /// <summary>
    /// Nothing is playing or fading, and nothing is queued.
    /// </summary>
    public bool IsDone() => !IsPlaying() && m_Queue.Count == 0;

    /// <summary>
    /// Starts the state from its beginning at full weight and stops every other state.
    /// </summary>
    public bool Play(string name)
    {
        State state = FindState(name);
        if (state == null)
        {
            return false;
        }

        // Queued plays are cancelled, as in Crossfade.
        m_Queue.Clear();
        foreach (State other in m_States)
        {
            if (other != state)
            {
                DisableState(other);
            }
        }
        // Restarts at time zero even when already playing; the weight is set directly so this
        // frame's mixer weights already use it.
        EnableState(state, 1f, 0f);
        state.weight = 1f;
        return true;
    }

    public void PlayQueued(string name, QueueMode queueMode)
    {
        CrossfadeQueued(name, 0f, queueMode);
    }

    /// <summary>
    /// Fades the state in over fadeTime while every other state fades out.
    /// </summary>
    public bool Crossfade(string name, float fadeTime)
    {
        State state = FindState(name);
        if (state == null)
        {
            return false;
        }

        m_Queue.Clear();
        foreach (State other in m_States)
        {
            if (other != state && other.enabled)
            {
                other.targetWeight = 0f;
                // Each state fades at its own weight divided by fadeTime, so all reach zero
                // together: weight 0.6 over 0.3 seconds fades at 2 per second.
                other.fadeSpeed = FadeSpeed(other.weight, fadeTime);
            }
        }
        // The target restarts at time zero and fades from its current weight; the started event
        // fires only if it was not yet enabled or the fade is instant.
        EnableState(state, 1f, fadeTime);
        return true;
    }

    /// <summary>
    /// PlayNow crossfades at once; CompleteOthers waits until every playing state is done.
    /// </summary>
    public bool CrossfadeQueued(string name, float fadeTime, QueueMode queueMode)
    {
        if (FindState(name) == null)
        {
            return false;
        }

        // Other modes also run at once when nothing plays; otherwise the entry waits, and behind a
        // looping state it waits until that state is stopped.
        if (queueMode == QueueMode.PlayNow || !IsPlaying())
        {
            return Crossfade(name, fadeTime);
        }

        m_Queue.Enqueue(new QueuedState { stateName = name, fadeTime = fadeTime });
        m_AllDoneReported = false;
        return true;
    }

    /// <summary>
    /// Fades the state towards targetWeight over time without touching the others.
    /// </summary>
    public void Blend(string name, float targetWeight, float time)
    {
        State state = FindState(name);
        if (state == null)
        {
            return;
        }

        // A disabled state starts from time zero; an enabled one only gets a new target and keeps
        // its time, and blending it to zero lets PrepareFrame disable it once the weight arrives.
        if (!state.enabled)
        {
            EnableState(state, targetWeight, time);
        }
        else
        {
            state.targetWeight = targetWeight;
            state.fadeSpeed = FadeSpeed(state.weight - targetWeight, time);
        }
    }

    public void Pause(string name, bool isPaused)
    {
        State state = FindState(name);
        if (state != null)
        {
            // Pausing stops only the time; weight fades carry on, and enabling the state again
            // clears the pause.
            state.isPaused = isPaused;
        }
    }

    public void Stop(string name)
    {
        State state = FindState(name);
        if (state != null)
        {
            // Stops at once without touching the queue, so a queued state may start next frame if
            // nothing else plays.
            DisableState(state);
        }
    }

    public void StopAll()
    {
        m_Queue.Clear();
        foreach (State state in m_States)
        {
            DisableState(state);
        }
        m_AllDoneReported = true;
    }

    public void Rewind(string name)
    {
        State state = FindState(name);
        if (state != null)
        {
            SetStateTime(state, 0f);
            state.isDone = false;
        }
    }

    public void RewindAll()
    {
        foreach (State state in m_States)
        {
            SetStateTime(state, 0f);
            state.isDone = false;
        }
    }

    /// <summary>
    /// Jumps the state to its end; it is reported finished on the next frame.
    /// </summary>
    public void Finish(string name)
    {
        State state = FindState(name);
        if (state != null && state.enabled)
        {
            // Only enabled states can be finished.
            SetStateTime(state, state.length);
        }
    }

    /// <summary>
    /// Stops, removes the queue and sets every state back to its start at zero weight.
    /// </summary>
    public void ResetAll()
    {
        StopAll();
        RewindAll();
    }

    /// <summary>
    /// While the ragdoll is on, the clips keep their time but no longer drive the pose.
    /// </summary>
    public void OnRagdollEnabled(bool enabled)
    {
        m_RagdollEnabled = enabled;
        // Applied at once so the pose is released this frame; PrepareFrame keeps advancing times
        // meanwhile.
        ApplyWeights();
    }

    private void EnableState(State state, float targetWeight, float fadeTime)
    {
        bool wasEnabled = state.enabled;
        state.enabled = true;
        state.isDone = false;
        state.isPaused = false;
        state.targetWeight = targetWeight;
        // Example: from weight 0 to 1 over 0.5 seconds gives 2 per second; with no fade the speed
        // is infinite.
        state.fadeSpeed = FadeSpeed(targetWeight - state.weight, fadeTime);
        SetStateTime(state, 0f);
        m_AllDoneReported = false;

        // Re-enabling an already enabled state with a fade raises no started event.
        if (!wasEnabled || fadeTime <= 0f)
        {
            onClipStatePlayableStateStarted?.Invoke(state.name, state.clip, fadeTime > 0f, state.fadeSpeed);
        }
    }

    private void DisableState(State state)
    {
        state.enabled = false;
        state.isDone = false;
        state.weight = 0f;
        state.targetWeight = 0f;
        state.clipPlayable.Pause();
        // The mixer weight is zeroed here rather than in ApplyWeights, so the state drops out at
        // once.
        m_Mixer.SetInputWeight(state.inputIndex, 0f);
    }

    private static float FadeSpeed(float weightChange, float fadeTime)
    {
        // Zero or negative fadeTime gives infinite speed, which MoveTowards treats as a jump
        // straight to the target.
        return fadeTime > 0f ? Mathf.Abs(weightChange) / fadeTime : float.PositiveInfinity;
    }

    private void SetStateTime(State state, float time)
    {
        state.time = time;
        state.clipPlayable.SetTime(time);
    }

    //---
    //Frame

    public override void PrepareFrame(Playable owner, FrameData info)
    {
        float deltaTime = info.deltaTime;

        // Handlers of the finished and animation events run inside this loop; AddClip or
        // RemoveClip called from them changes m_States and makes the enumeration throw.
        foreach (State state in m_States)
        {
            if (!state.enabled)
            {
                continue;
            }

            state.weight = Mathf.MoveTowards(state.weight, state.targetWeight, state.fadeSpeed * deltaTime);
            // Weight moves before time, so a state that has faded out is disabled before it
            // advances further.
            if (state.targetWeight <= 0f && state.weight <= 0f)
            {
                DisableState(state);
                continue;
            }

            if (!state.isPaused && !state.isDone)
            {
                AdvanceState(state, deltaTime * state.speed);
            }
        }

        // Queued states start after the loop, so one can begin in the same frame the last playing
        // state finishes, and all-done is tested only after that.
        StartQueuedStateIfReady();
        ApplyWeights();

        if (!m_AllDoneReported && IsDone())
        {
            m_AllDoneReported = true;
            onClipStatePlayableAllDone?.Invoke();
        }

        onClipStatePrepareFrame?.Invoke(deltaTime);
    }

    /// <summary>
    /// Raises the events passed over, then wraps looping states or finishes the others.
    /// </summary>
    private void AdvanceState(State state, float deltaTime)
    {
        float previousTime = state.time;
        float newTime = previousTime + deltaTime;
        float length = state.length;

        if (state.clip != null)
        {
            foreach (AnimationEvent animEvent in state.clip.events)
            {
                // The range excludes the previous time and includes the new one, so an event on a
                // frame boundary is raised once, not twice.
                if (animEvent.time > previousTime && animEvent.time <= newTime)
                {
                    onClipStatePlayableAnimEvent?.Invoke(animEvent);
                }
            }
        }

        if (length > 0f && newTime >= length)
        {
            if (state.IsLooping)
            {
                // Example: length 2, time 1.9, step 0.3 gives 2.2, wrapped to 0.2.
                newTime %= length;
            }
            else
            {
                newTime = length;
                state.isDone = true;
                // Other non-looping states reach zero weight on the next frame and are disabled
                // there; ClampForever holds its last pose at its weight.
                if (state.wrapMode != WrapMode.ClampForever)
                {
                    state.targetWeight = 0f;
                    state.fadeSpeed = float.PositiveInfinity;
                }
                onClipStatePlayableStateFinished?.Invoke(state.name, state.clip);
            }
        }

        SetStateTime(state, newTime);
    }

    private void StartQueuedStateIfReady()
    {
        if (m_Queue.Count == 0 || IsPlaying())
        {
            return;
        }

        QueuedState next = m_Queue.Dequeue();
        // A name removed since it was queued makes Crossfade find nothing, so that entry is
        // dropped.
        Crossfade(next.stateName, next.fadeTime);
    }

    /// <summary>
    /// Weights are normalized when they add up to more than one.
    /// </summary>
    private void ApplyWeights()
    {
        float total = 0f;
        foreach (State state in m_States)
        {
            if (state.enabled)
            {
                total += state.weight;
            }
        }

        // Example: weights 0.8 and 0.6 total 1.4 and become about 0.57 and 0.43; a total of one or
        // less is left as is.
        float scale = total > 1f ? 1f / total : 1f;
        foreach (State state in m_States)
        {
            // Disabled states and, while the ragdoll is on, all states get zero.
            float weight = (state.enabled && !m_RagdollEnabled) ? state.weight * scale : 0f;
            m_Mixer.SetInputWeight(state.inputIndex, weight);
        }
    }
}
