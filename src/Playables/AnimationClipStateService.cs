/*
 * Runs named animation clips on a script playable that sits on one input of the shared mixer owned
 * by an AnimatorUpdater, and fades that input's weight against the Animator controller feeding the
 * same graph. Initialize creates the playable, hooks its callbacks and connects it to the mixer;
 * until then nearly every other public call does nothing or returns false, zero or null. Clip
 * commands call Kick to fade the service in, while parameter and Animator-state commands call Kick
 * to hand control back. A per-frame prepare callback steps the weight through Idle, FadeIn,
 * PlayingClips and FadeOut, and also reports Animator state changes and loops on layer 0 to
 * listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace LansaLix.Playables;

/// <summary>
/// Owns one AnimationClipStatePlayable per initialization. Deinitialize destroys it and clears the
/// updater reference, after which Initialize can build a fresh one, possibly on another updater.
/// </summary>
public sealed class AnimationClipStateService
{
    /// <summary>
    /// The way that this Service outputs its Playables to whatever it's currently connected to.
    /// </summary>
    public enum PlayableOutputBlendMode
    {
        /// <summary>
        /// In CrossFade the prepare-frame callback moves the output weight itself. In Manual it
        /// leaves ServiceOutputBlendWeight to the caller, but Animator state changes are still
        /// dispatched.
        /// </summary>
        CrossFade,
        Manual,
    }

    /// <summary>
    /// Records which side last took a command: ClipState after clip calls routed through Kick,
    /// Animator after parameter calls or once every clip has finished.
    /// </summary>
    public enum PlaybackMode
    {
        ClipState,
        Animator,
    }

    /// <summary>
    /// Read only by the CrossFade path of OnClipStatePlayablePrepareFrame. The usual cycle is Idle,
    /// FadeIn, PlayingClips, FadeOut, then back to Idle, and Kick can jump from FadeOut straight
    /// back to FadeIn.
    /// </summary>
    public enum PlaybackState
    {
        Idle,
        FadeIn,
        PlayingClips,
        FadeOut,
    }

    private const float m_DefaultClipStateOutputFadeTime = 0.2f; // 0.2f seems reasonably balanced for most actions.
    /// <summary>
    /// Speed is in weight units per second, so 0.2 s gives 5. At a 60 Hz frame (deltaTime about
    /// 0.0167) the weight moves about 0.083 per frame, and a full 0-to-1 fade takes about 12
    /// frames.
    /// </summary>
    private const float m_DefaultClipStateOutputFadeSpeed = 1f / m_DefaultClipStateOutputFadeTime;

    /// <summary>
    /// Time and speed can drift apart. BlendClip, CrossFadeClip and KillAllStates overwrite only
    /// the speed from their own time, and ResetCurrentServiceOutputFadeSpeed later recomputes the
    /// speed from this stored time.
    /// </summary>
    private float m_CurrentServiceOutputFadeTime = m_DefaultClipStateOutputFadeTime;
    private float m_CurrentServiceOutputFadeSpeed = m_DefaultClipStateOutputFadeSpeed;

    private PlayableOutputBlendMode m_ServiceOutputBlendMode = PlayableOutputBlendMode.CrossFade;
    private PlaybackMode m_ServicePlaybackMode = PlaybackMode.Animator;
    private PlaybackState m_ServicePlaybackState = PlaybackState.Idle;
    /// <summary>
    /// When true, an Animator command that arrives while clips are still playing fades this service
    /// out. When false, Kick ignores such a command and the clips keep priority.
    /// </summary>
    private bool m_ServiceYieldToAnimatorCommands = false;

    /// <summary>
    /// Index of this service's input on the updater's mixer, or -1 while it is not connected. The
    /// weight property and the add/remove helpers all key off this sentinel.
    /// </summary>
    private int m_MixerInputIndex = -1;

    private bool m_IsGraphInitialized = false;
    /// <summary>
    /// Tracks whether PlayGraph has run since the last StopGraph, so each of them acts only once
    /// per transition.
    /// </summary>
    private bool m_IsGraphPlaying = false;

    private AnimatorUpdater m_AnimatorUpdater = null;
    private AnimationPlayableOutput m_AnimatorPlayableOutput;

    private AnimationClipStatePlayable m_AnimClipStatePlayable;

    /// <summary>
    /// Layer-0 state and normalized time from the last prepare-frame pass that had listeners. The
    /// default struct starts with a zero name hash, so the first sampled state normally counts as a
    /// change.
    /// </summary>
    private AnimatorStateInfo m_PreviousAnimatorState;
    private AnimatorStateInfo m_CurrentAnimatorState;
    /// <summary>
    /// Passed to GetCurrentAnimatorClipInfo to be filled in place, so one list is reused every
    /// frame.
    /// </summary>
    private List<AnimatorClipInfo> m_CurrentAnimatorClips = new List<AnimatorClipInfo>();
    private float m_CurrentAnimatorStateTime;
    private float m_PreviousAnimatorStateTime;

    private PlayableHandle m_LayerMixer;
    private PlayableHandle m_TransitionMixer;

    private string m_DebugName = string.Empty;

    public AnimatorUpdater AnimatorUpdater { get => m_AnimatorUpdater; }

    #region Public API
    public PlayableOutputBlendMode ServiceOutputBlendMode { get => m_ServiceOutputBlendMode; set => m_ServiceOutputBlendMode = value; }
    public PlaybackState ServicePlaybackState { get => m_ServicePlaybackState; set => m_ServicePlaybackState = value; }
    /// <summary>
    /// Reads and writes the weight of this service's mixer input through the updater. Before
    /// initialization, or while disconnected, the getter yields 0 and the setter does nothing.
    /// Values are clamped, so 1.3 becomes 1 and -0.2 becomes 0, and the write is skipped when the
    /// stored weight already matches.
    /// </summary>
    public float ServiceOutputBlendWeight
    {
        get
        {
            if (!m_IsGraphInitialized) return 0f;
            if (m_MixerInputIndex < 0) return 0f;

            return m_AnimatorUpdater.GetServiceBlendWeight(m_MixerInputIndex);
        }
        set
        {
            if (!m_IsGraphInitialized) return;
            if (m_MixerInputIndex < 0) return;

            float blendWeight = Mathf.Clamp(value, 0f, 1f);

            if (m_AnimatorUpdater.GetServiceBlendWeight(m_MixerInputIndex) != blendWeight)
            {
                m_AnimatorUpdater.SetServiceBlendWeight(m_MixerInputIndex, blendWeight);
            }
        }
    }

    public float ServiceOutputFadeTime 
    { 
        get => m_CurrentServiceOutputFadeTime;
        set
        {
            m_CurrentServiceOutputFadeTime = value;
            // A zero or negative fade time maps to infinite speed, which makes Mathf.MoveTowards
            // reach its target in one step for any positive deltaTime. For example, 0.5 s gives 2
            // per second.
            m_CurrentServiceOutputFadeSpeed = m_CurrentServiceOutputFadeTime > 0f ? (1f / m_CurrentServiceOutputFadeTime) : float.PositiveInfinity;
        }
    }



    public bool ServiceYieldToAnimatorCommands { get => m_ServiceYieldToAnimatorCommands; set => m_ServiceYieldToAnimatorCommands = value; }

    public bool IsInitialized { get => m_IsGraphInitialized; }
    public bool IsPlayingAnyClip { get => m_IsGraphInitialized && m_AnimClipStatePlayable.IsPlaying(); }
    /// <summary>
    /// Counts as done only when nothing is queued and the playable reports done. An uninitialized
    /// service is always done, so Kick treats it as free for Animator commands.
    /// </summary>
    public bool IsDonePlayingClips 
    {
        get
        {
            if (m_IsGraphInitialized)
            {
                if (m_AnimClipStatePlayable.QueuedStateCount > 0) return false;
                if (!m_AnimClipStatePlayable.IsDone()) return false;         
            }

            return true;
        }
    }

    public int QueuedStateCount { get => m_IsGraphInitialized ? m_AnimClipStatePlayable.QueuedStateCount : 0; }

    public Signal<string, AnimationClip> NotifyClipStarted { get; } = new Signal<string, AnimationClip>();
    public Signal<string, AnimationClip> NotifyClipFinished { get; } = new Signal<string, AnimationClip>();
    public Signal NotifyClipPlaybackAllDone { get; } = new Signal();
    public Signal<AnimationEvent> NotifyClipAnimationEvent { get; } = new Signal<AnimationEvent>();

    public Signal<int, int, AnimationClip, bool> NotifyAnimatorStateChanged { get; } = new Signal<int, int, AnimationClip, bool>();

    /// <summary>
    /// Returns false on a null updater or an invalid graph. It returns true when already set up,
    /// without reapplying any settings. Callbacks are hooked before the playable joins the mixer,
    /// and the mode is reset to Animator with state Idle, so the first clip command goes through a
    /// fade-in.
    /// </summary>
    public bool Initialize(AnimatorUpdater animatorUpdater, string debugName = "", int Id = 0)
    {
        if (animatorUpdater == null) return false;
        if (m_IsGraphInitialized == true) return true; // exit early if already initialized

        m_AnimatorUpdater = animatorUpdater;

        if (!m_AnimatorUpdater.PlayableGraph.IsValid())
        {
            Log.Warning(LogGroups.Engine, $"[AnimationClipStateService] Unable to initialize '{m_DebugName}', associated AnimatorUpdater '{m_AnimatorUpdater.name}' has no valid PlayableGraph!");
            return false;
        }

        // Caches the graph's first output for Kick. The explicit conversion throws if output 0 is
        // not an animation output.
        m_AnimatorPlayableOutput = (AnimationPlayableOutput)m_AnimatorUpdater.PlayableGraph.GetOutput(0);

        AnimationClipStatePlayable animClipStatePlayable = new AnimationClipStatePlayable();
        // Created inside the updater's own graph with one input port, so the updater can connect
        // it to its mixer below.
        var animClipStatePlayableRef = ScriptPlayable<AnimationClipStatePlayable>.Create(m_AnimatorUpdater.PlayableGraph, animClipStatePlayable, 1);
        m_AnimClipStatePlayable = animClipStatePlayableRef.GetBehaviour();

        m_AnimClipStatePlayable.onClipStatePlayableStateStarted += OnClipStatePlayableStateStarted;
        m_AnimClipStatePlayable.onClipStatePlayableStateFinished += OnClipStatePlayableStateFinished;
        m_AnimClipStatePlayable.onClipStatePlayableAllDone += OnClipStatePlayableAllDone;

        // This is what it takes to get reliable prepare frame callbacks ---vv
        m_AnimClipStatePlayable.onClipStatePrepareFrame += OnClipStatePlayablePrepareFrame;
        m_AnimClipStatePlayable.onClipStatePlayableAnimEvent += OnClipStateAnimationEvent;

        AddServiceToAnimatorUpdaterMixer();

        ServiceOutputBlendWeight = 0f;
        m_ServiceOutputBlendMode = PlayableOutputBlendMode.CrossFade;
        m_ServicePlaybackMode = PlaybackMode.Animator;
        m_ServicePlaybackState = PlaybackState.Idle;

        m_IsGraphInitialized = true;

        // Leaves the playable and graph running, so a later clip command can start at once.
        PlayGraph();

        return true;
    }

    /// <summary>
    /// Stops clips and pauses before detaching. It then unhooks every callback added in Initialize
    /// and destroys the playable. The updater reference is dropped last.
    /// </summary>
    public void Deinitialize()
    {
        if (!m_IsGraphInitialized)
            return;

        // Must run while m_IsGraphInitialized is still true, since StopAllStates returns early
        // otherwise.
        StopAllStates();
        StopGraph();

        if (m_AnimClipStatePlayable != null)
        {
            RemoveServiceFromAnimatorUpdaterMixer();

            m_AnimClipStatePlayable.onClipStatePlayableStateStarted -= OnClipStatePlayableStateStarted;
            m_AnimClipStatePlayable.onClipStatePlayableStateFinished -= OnClipStatePlayableStateFinished;
            m_AnimClipStatePlayable.onClipStatePlayableAllDone -= OnClipStatePlayableAllDone;

            m_AnimClipStatePlayable.onClipStatePrepareFrame -= OnClipStatePlayablePrepareFrame;
            m_AnimClipStatePlayable.onClipStatePlayableAnimEvent -= OnClipStateAnimationEvent;

            m_AnimClipStatePlayable.RemoveAllClips();
            m_AnimClipStatePlayable.playable.Destroy();
            m_AnimClipStatePlayable = null;
        }

        m_AnimatorUpdater = null;
        m_IsGraphInitialized = false;
    }

    /// <summary>
    /// Returns false before Initialize. The mixer add is a no-op if the input is already connected.
    /// </summary>
    public bool StartService()
    {
        if (!m_IsGraphInitialized) return false;

        ServiceOutputBlendWeight = 1f;
        PlayGraph();
        AddServiceToAnimatorUpdaterMixer();

        return true;
    }

    /// <summary>
    /// Unlike Deinitialize, this keeps the playable and its callbacks, so StartService can
    /// reconnect the same instance.
    /// </summary>
    public void StopService()
    {
        if (!m_IsGraphInitialized) return;

        RemoveServiceFromAnimatorUpdaterMixer();
        m_AnimClipStatePlayable.ResetAll();

        StopGraph();
    }

    public void ResetService()
    {
        if (!m_IsGraphInitialized) return;

        m_AnimClipStatePlayable.ResetAll();
    }

    /// <summary>
    /// Evaluates the whole shared graph, not just this service, so every input on the updater's
    /// mixer advances by deltaTime. A deltaTime of 0 re-samples the current time.
    /// </summary>
    public void SampleService(float deltaTime = 0)
    {
        if (!m_IsGraphInitialized) return;

        m_AnimatorUpdater.PlayableGraph.Evaluate(deltaTime);
    }

    public void ResetServiceOutputFadeTime()
    {
        m_CurrentServiceOutputFadeTime = m_DefaultClipStateOutputFadeTime;
        m_CurrentServiceOutputFadeSpeed = m_DefaultClipStateOutputFadeSpeed;
    }

    /// <summary>
    /// Recomputes the speed from the stored fade time, which undoes any one-off speed set by
    /// BlendClip, CrossFadeClip or KillAllStates.
    /// </summary>
    public void ResetCurrentServiceOutputFadeSpeed()
    {
        m_CurrentServiceOutputFadeSpeed = m_CurrentServiceOutputFadeTime > 0f ? (1f / m_CurrentServiceOutputFadeTime) : float.PositiveInfinity;   
    }

    /// <summary>
    /// Changes only the speed and not the stored fade time, so the override lasts until the next
    /// reset. For example, 0.1 s gives 10 per second.
    /// </summary>
    private void SetCurrentServiceOutputFadeSpeed(float fadeTime)
    {
        m_CurrentServiceOutputFadeSpeed = fadeTime > 0f ? (1f / fadeTime) : float.PositiveInfinity;
    }

    public void OnEnable()
    {
        if (!m_IsGraphInitialized) return;

        PlayGraph();
    }

    /// <summary>
    /// Pauses this playable without detaching it from the mixer or changing its weight.
    /// </summary>
    public void OnDisable()
    {
        if (!m_IsGraphInitialized) return;

        StopGraph();
    }

    public void OnRagdollEnabled(bool enabled)
    {
        if (!m_IsGraphInitialized) return;

        m_AnimClipStatePlayable.OnRagdollEnabled(enabled);
    }

    public bool HasState(string stateName) => m_IsGraphInitialized && m_AnimClipStatePlayable.HasState(stateName);

    public AnimationClipStatePlayable.IState GetState(string stateName) => m_IsGraphInitialized ? m_AnimClipStatePlayable.GetState(stateName) : null;

    public IEnumerable<AnimationClipStatePlayable.IState> GetStates() => m_IsGraphInitialized ? m_AnimClipStatePlayable.GetStates() : null;

    public AnimationClipStatePlayable.IState this[string name] { get => GetState(name); }

    public void AddClip(AnimationClip clip, string newName, WrapMode wrapModeOverride = WrapMode.Default) => AddState(clip, newName, wrapModeOverride);

    public void AddState(AnimationClip clip, string name, WrapMode wrapModeOverride = WrapMode.Default)
    {
        if (!m_IsGraphInitialized) return;
            
        m_AnimClipStatePlayable.AddClip(clip, name, wrapModeOverride);
    }

    public void RemoveClip(AnimationClip clip)
    {
        if (clip == null || !m_IsGraphInitialized) return;

        m_AnimClipStatePlayable.RemoveClip(clip);
    }

    public int GetClipCount() => m_IsGraphInitialized ? m_AnimClipStatePlayable.GetClipCount() : 0;

    /// <summary>
    /// Evaluates the graph immediately, so the rewound pose applies without waiting for the next
    /// frame.
    /// </summary>
    public void RewindAllClips()
    {
        if (!m_IsGraphInitialized) return;
            
        m_AnimClipStatePlayable.RewindAll();
        m_AnimatorUpdater.PlayableGraph.Evaluate();
    }

    public bool IsPlayingState(string stateName) => m_IsGraphInitialized && m_AnimClipStatePlayable.IsPlaying(stateName);

    public void RemoveState(string name)
    {
        if (!m_IsGraphInitialized) return;

        m_AnimClipStatePlayable.RemoveClip(name);
    }

    /// <summary>
    /// Clears any speed override, then lets Kick start the fade-in before the play request. The
    /// return value is the playable's own result.
    /// </summary>
    public bool PlayState(string stateName)
    {
        if (!m_IsGraphInitialized) return false;

        ResetCurrentServiceOutputFadeSpeed();
        Kick(PlaybackMode.ClipState);

        return m_AnimClipStatePlayable.Play(stateName);
    }

    public void PlayStateQueued(string stateName, QueueMode queueMode)
    {
        if (!m_IsGraphInitialized) return;

        ResetCurrentServiceOutputFadeSpeed();
        Kick(PlaybackMode.ClipState);

        m_AnimClipStatePlayable.PlayQueued(stateName, queueMode);
    }

    /// <summary>
    /// The clip's blend time also becomes the service fade speed, so the input fades in over the
    /// same span. For example, time 0.4 gives 2.5 per second.
    /// </summary>
    public void BlendClip(string stateName, float targetWeight, float time)
    {
        if (!m_IsGraphInitialized) return;

        SetCurrentServiceOutputFadeSpeed(time);
        Kick(PlaybackMode.ClipState);

        m_AnimClipStatePlayable.Blend(stateName, targetWeight, time);
    }

    public bool CrossFadeClip(string stateName, float fadeTime)
    {
        if (!m_IsGraphInitialized) return false;

        SetCurrentServiceOutputFadeSpeed(fadeTime);
        Kick(PlaybackMode.ClipState);

        return m_AnimClipStatePlayable.Crossfade(stateName, fadeTime);
    }

    /// <summary>
    /// The speed changes only while nothing is queued, so queuing more crossfades does not alter
    /// the speed of a fade that is already running.
    /// </summary>
    public bool CrossFadeClipQueued(string stateName, float fadeTime, QueueMode queueMode)
    {
        if (!m_IsGraphInitialized) return false;

        if(m_AnimClipStatePlayable.QueuedStateCount == 0)
        {
            SetCurrentServiceOutputFadeSpeed(fadeTime);
        }
        
        Kick(PlaybackMode.ClipState);

        return m_AnimClipStatePlayable.CrossfadeQueued(stateName, fadeTime, queueMode);
    }

    public void PauseState(string stateName, bool isPaused)
    {
        if (!m_IsGraphInitialized) return;

        m_AnimClipStatePlayable.Pause(stateName, isPaused);
    }

    public void StopState(string stateName)
    {
        if (!m_IsGraphInitialized) return;

        m_AnimClipStatePlayable.Stop(stateName);
    }

    /// <summary>
    /// Sets weight 0 and state Idle at once, with no fade. The prepare callback also calls this
    /// when a fade-out reaches 0.
    /// </summary>
    public void StopAllStates()
    {
        if (!m_IsGraphInitialized) return;
            
        m_AnimClipStatePlayable.StopAll();
        
        ServiceOutputBlendWeight = 0f;

        ServicePlaybackState = PlaybackState.Idle;
    }

    /// <summary>
    /// Does not stop clips here. It only starts a fade-out at the given speed, and the prepare
    /// callback calls StopAllStates once the weight reaches 0. In Manual mode nothing further
    /// happens unless the caller lowers the weight.
    /// </summary>
    public void KillAllStates(float fadeTime) 
    {
        if (!m_IsGraphInitialized) return;

        SetCurrentServiceOutputFadeSpeed(fadeTime);

        ServicePlaybackState = PlaybackState.FadeOut;
    }

    /// <summary>
    /// Kicks toward ClipState before rewinding, so rewinding while Idle also starts a fade-in.
    /// </summary>
    public void RewindState(string stateName) 
    {
        if (!m_IsGraphInitialized) return;

        Kick(PlaybackMode.ClipState);
            
        m_AnimClipStatePlayable.Rewind(stateName);
    }
        

    public void FinishState(string stateName)
    {
        if (!m_IsGraphInitialized) return;
            
        m_AnimClipStatePlayable.Finish(stateName);
    }

    /// <summary>
    /// A null or empty name returns false without touching the fade. Otherwise the parameter is
    /// written and Kick asks for Animator mode, which Kick may decline while clips are still
    /// playing. The result is true either way.
    /// </summary>
    public bool SetBool(string animatorParamName, bool value)
    {
        if (!m_IsGraphInitialized) return false;

        if (!string.IsNullOrEmpty(animatorParamName))
        {
            if (m_AnimatorUpdater != null)
            {
                m_AnimatorUpdater.AnimatorControllerPlayable.SetBool(animatorParamName, value);
            }

            ResetCurrentServiceOutputFadeSpeed();
            Kick(PlaybackMode.Animator);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same flow as SetBool.
    /// </summary>
    public bool SetFloat(string animatorParamName, float value)
    {
        if (!m_IsGraphInitialized) return false;

        if (!string.IsNullOrEmpty(animatorParamName))
        {
            if (m_AnimatorUpdater != null)
            {
                m_AnimatorUpdater.AnimatorControllerPlayable.SetFloat(animatorParamName, value);
            }

            ResetCurrentServiceOutputFadeSpeed();
            Kick(PlaybackMode.Animator);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same flow as SetBool.
    /// </summary>
    public bool SetInteger(string animatorParamName, int value)
    {
        if (!m_IsGraphInitialized) return false;

        if (!string.IsNullOrEmpty(animatorParamName))
        {
            if (m_AnimatorUpdater != null)
            {
                m_AnimatorUpdater.AnimatorControllerPlayable.SetInteger(animatorParamName, value);
            }

            ResetCurrentServiceOutputFadeSpeed();
            Kick(PlaybackMode.Animator);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same flow as SetBool.
    /// </summary>
    public bool SetTrigger(string animatorParamName)
    {
        if (!m_IsGraphInitialized) return false;

        if (!string.IsNullOrEmpty(animatorParamName))
        {
            if (m_AnimatorUpdater != null)
            {
                m_AnimatorUpdater.AnimatorControllerPlayable.SetTrigger(animatorParamName);
            }

            ResetCurrentServiceOutputFadeSpeed();
            Kick(PlaybackMode.Animator);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same flow as SetBool.
    /// </summary>
    public bool ResetTrigger(string animatorParamName)
    {
        if (!m_IsGraphInitialized) return false;

        if (!string.IsNullOrEmpty(animatorParamName))
        {
            if (m_AnimatorUpdater != null)
            {
                m_AnimatorUpdater.AnimatorControllerPlayable.ResetTrigger(animatorParamName);
            }

            ResetCurrentServiceOutputFadeSpeed();
            Kick(PlaybackMode.Animator);

            return true;
        }

        return false;
    }

    /// <summary>
    /// A positive transitionTime crossfades over that many seconds, defaulting to 0.2. Zero or less
    /// jumps to the state on layer 0 at time 0. Like the parameter setters, this returns true for
    /// any non-empty name, even if Kick keeps the clips in front.
    /// </summary>
    public bool PlayAnimatorState(string animatorStateName, float transitionTime = m_DefaultClipStateOutputFadeTime)
    {
        if (!m_IsGraphInitialized) return false;

        if (!string.IsNullOrEmpty(animatorStateName))
        {
            if (m_AnimatorUpdater != null)
            {
                if (transitionTime > 0f)
                {
                    m_AnimatorUpdater.AnimatorControllerPlayable.CrossFadeInFixedTime(animatorStateName, transitionTime);
                }
                else
                {
                    m_AnimatorUpdater.AnimatorControllerPlayable.PlayInFixedTime(animatorStateName, 0, 0f);
                }         
            }

            ResetCurrentServiceOutputFadeSpeed();
            Kick(PlaybackMode.Animator);

            return true;
        }

        return false;
    }
    #endregion

    #region Event Listeners
    /// <summary>
    /// The fade flag and speed from the playable are dropped; listeners get only the state name and
    /// clip.
    /// </summary>
    void OnClipStatePlayableStateStarted(string stateName, AnimationClip clip, bool isClipFading, float fadeSpeed)
    {
        NotifyClipStarted.Dispatch(stateName, clip);
    }

    void OnClipStatePlayableStateFinished(string clipName, AnimationClip clip)
    {
        NotifyClipFinished.Dispatch(clipName, clip);
    }

    /// <summary>
    /// Ignored in Animator mode, so a finish that arrives after an Animator command took over
    /// neither notifies nor fades. Otherwise listeners hear it first, then the service switches to
    /// Animator mode and fades out at the speed derived from the stored fade time.
    /// </summary>
    void OnClipStatePlayableAllDone()
    {
        if (m_ServicePlaybackMode == PlaybackMode.ClipState)
        {
            NotifyClipPlaybackAllDone.Dispatch();
            ResetCurrentServiceOutputFadeSpeed();

            m_ServicePlaybackMode = PlaybackMode.Animator;
            ServicePlaybackState = PlaybackState.FadeOut;
        }  
    }    

    void OnClipStatePlayablePrepareFrame(float deltaTime)
    {
        if (!m_IsGraphInitialized) return;

        // Update the "weight" of our playable only if we're preforming lerping.
        // This manual output control is mainly used by the AnimationClipStateService because
        // there will be times when we want to control overlaying of animations deliberately,
        // overriding our paradigm for automatic cross-fading.
        //
        // Dealing with mutliple interdependent playables (several AnimationClipServices and AbilityServices)
        // would lead to messy cross-interference. This is the cleanest way to prevent that.

        if (ServiceOutputBlendMode == PlayableOutputBlendMode.CrossFade)
        {
            // Example at the default speed 5 with deltaTime 0.02: FadeIn adds 0.1 a frame, so
            // weight 0 reaches 1 after 10 frames and the state becomes PlayingClips. FadeOut
            // mirrors this down to 0. Mathf.Approximately absorbs float drift at the end points.
            switch (ServicePlaybackState)
            {
                case PlaybackState.FadeIn:
                    ServiceOutputBlendWeight = Mathf.MoveTowards(ServiceOutputBlendWeight, 1f, m_CurrentServiceOutputFadeSpeed * deltaTime);
                    if (Mathf.Approximately(ServiceOutputBlendWeight, 1f))
                    {
                        ServicePlaybackState = PlaybackState.PlayingClips;
                    }
                    break;
                // Holds the weight steady. It resets the speed from the stored fade time before
                // fading out, so a speed override used for the fade-in does not carry over.
                case PlaybackState.PlayingClips:
                    if (IsDonePlayingClips)
                    {
                        ResetCurrentServiceOutputFadeSpeed();
                        ServicePlaybackState = PlaybackState.FadeOut;
                    }
                    break;
                case PlaybackState.FadeOut:
                    ServiceOutputBlendWeight = Mathf.MoveTowards(ServiceOutputBlendWeight, 0f, m_CurrentServiceOutputFadeSpeed * deltaTime);
                    if (Mathf.Approximately(ServiceOutputBlendWeight, 0f))
                    {
                        // Reaching 0 stops every clip, leaving the service Idle.
                        StopAllStates();
                        ServicePlaybackState = PlaybackState.Idle;
                    }
                    break;
                default: break;
            }
        }

        // Dispatch animator state change notifications if there are any listeners.
        if(NotifyAnimatorStateChanged.Count > 0 && m_AnimatorUpdater != null)
        {
            // Runs in either blend mode, but only when there are listeners. A looping state's
            // normalized time is folded into 0..1, so 2.3 becomes 0.3, and a drop from 0.95 to
            // 0.02 on the same state hash is reported as a loop. A non-looping state re-entered
            // under the same hash also drops in time, so it too is reported with timeLooped true.
            try
            {
                m_CurrentAnimatorState = m_AnimatorUpdater.AnimatorControllerPlayable.GetCurrentAnimatorStateInfo(0);
                m_CurrentAnimatorStateTime = m_CurrentAnimatorState.loop ? (m_CurrentAnimatorState.normalizedTime % 1f) : m_CurrentAnimatorState.normalizedTime;
        
                bool stateNameChanged = false;
                bool timeLooped = false;

                if (m_CurrentAnimatorState.shortNameHash != m_PreviousAnimatorState.shortNameHash)
                {
                    stateNameChanged = true;
                }
                else if (m_CurrentAnimatorStateTime < m_PreviousAnimatorStateTime)
                {
                    stateNameChanged = true;
                    timeLooped = true;
                }

                if (stateNameChanged)
                {
                     // Only the first clip on layer 0 is reported. With no clip the dispatch is
                     // skipped, but the state is still recorded, so it is not retried next frame.
                     m_AnimatorUpdater.AnimatorControllerPlayable.GetCurrentAnimatorClipInfo(0, m_CurrentAnimatorClips);

                    var clip = m_CurrentAnimatorClips.Count > 0 ? m_CurrentAnimatorClips[0].clip : null;

                    if (clip != null)
                    {
                        NotifyAnimatorStateChanged.Dispatch(m_CurrentAnimatorState.shortNameHash, m_CurrentAnimatorState.fullPathHash, clip, timeLooped);
                    }                  

                    m_PreviousAnimatorState = m_CurrentAnimatorState;
                }
                // Stored every frame, so the loop check always compares against the previous
                // frame.
                m_PreviousAnimatorStateTime = m_CurrentAnimatorStateTime;
            }
            catch (Exception e)
            {
                // Any exception is logged as a warning and the rest of this frame's check is
                // skipped; the stored previous values keep whatever was last written.
                Log.Warning(LogGroups.Engine, $"[AnimationClipStateService] Exception: {e}");
            }
        }
    }

    void OnClipStateAnimationEvent(AnimationEvent animEvent)
    {
        NotifyClipAnimationEvent.Dispatch(animEvent);
    }
    #endregion

    /// <summary>
    /// Re-reads output 0 if the cached output became invalid, and makes sure the playable is
    /// running. ClipState requests start a fade-in from Idle (forcing weight 0) or reverse a
    /// fade-out, and leave FadeIn and PlayingClips alone. Animator requests cut the service to
    /// weight 0 and Idle when no clips remain. With clips still playing, they fade out if yielding
    /// is on and otherwise return early.
    /// </summary>
    void Kick(PlaybackMode desiredPlaybackMode = PlaybackMode.ClipState)
    {
        if (!m_AnimatorPlayableOutput.IsOutputValid())
        {
            if (m_AnimatorUpdater.PlayableGraph.IsValid())
            {
                m_AnimatorPlayableOutput = (AnimationPlayableOutput)m_AnimatorUpdater.PlayableGraph.GetOutput(0);
            }
        }

        if (!m_IsGraphPlaying)
        {
            PlayGraph();
        }

        switch (desiredPlaybackMode)
        {
            case PlaybackMode.ClipState:

                switch (ServicePlaybackState)
                {
                    case PlaybackState.Idle:
                        ServiceOutputBlendWeight = 0f;
                        ServicePlaybackState = PlaybackState.FadeIn;
                        break;
                    case PlaybackState.FadeOut:
                        ServicePlaybackState = PlaybackState.FadeIn;
                        break;
                }
                break;

            case PlaybackMode.Animator:

                if (!IsDonePlayingClips)
                {
                    if (m_ServiceYieldToAnimatorCommands)
                    {
                        ServicePlaybackState = PlaybackState.FadeOut;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    ServiceOutputBlendWeight = 0f;
                    ServicePlaybackState = PlaybackState.Idle;
                }             
                break;
        }

        // Reached by every path except the declined Animator request, which leaves the previous
        // mode in place.
        m_ServicePlaybackMode = desiredPlaybackMode;
    }

    /// <summary>
    /// Plays both this playable and the shared graph, each only if it is still valid.
    /// </summary>
    void PlayGraph()
    {
        if (!m_IsGraphPlaying)
        {
            if (m_AnimClipStatePlayable.playable.IsValid()) m_AnimClipStatePlayable.playable.Play();
            if (m_AnimClipStatePlayable.graph.IsValid()) m_AnimClipStatePlayable.graph.Play();

            m_IsGraphPlaying = true;
        }
    }

    void PauseGraph()
    {
        m_AnimClipStatePlayable.playable.Pause();
        
        m_IsGraphPlaying = false;
    }

    void StopGraph()
    {
        if (m_IsGraphPlaying)
        {
            // Pauses only this playable; the shared PlayableGraph keeps running for the updater's
            // other inputs.
            if(m_AnimClipStatePlayable.playable.IsValid()) m_AnimClipStatePlayable.playable.Pause();

            m_IsGraphPlaying = false;
        }
    }

    /// <summary>
    /// The index check prevents a second add when both Initialize and StartService call this.
    /// </summary>
    void AddServiceToAnimatorUpdaterMixer()
    {
        if (m_AnimatorUpdater == null) return;
        
        if (!m_AnimatorUpdater.PlayableGraph.IsValid()) return;

        if (m_MixerInputIndex >= 0) return;

        m_MixerInputIndex = m_AnimatorUpdater.AddServiceToGraph(m_AnimClipStatePlayable.playable);
    }

    /// <summary>
    /// Resets the index to -1, so the weight property falls back to 0 and a later add can
    /// reconnect.
    /// </summary>
    void RemoveServiceFromAnimatorUpdaterMixer()
    {
        if (m_AnimatorUpdater == null) return;
        
        if (!m_AnimatorUpdater.PlayableGraph.IsValid()) return;

        if (m_MixerInputIndex < 0) return;

        m_AnimatorUpdater.RemoveServiceFromGraph(m_MixerInputIndex);

        m_MixerInputIndex = -1;
    }
    
    /// <summary>
    /// Falls back to the type name when no debug name is set.
    /// </summary>
    public override string ToString()
    {
        if (!string.IsNullOrEmpty(m_DebugName)) return m_DebugName;
        return base.ToString();
    }
}
