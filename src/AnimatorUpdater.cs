/*
 * Drives an Animator through a manually updated PlayableGraph in which a mixer output feeds the
 * Animator, mixer input 0 holds the AnimatorController playable and higher inputs hold service
 * playables added by other code. Initialize, called from Awake, builds the graph when the Animator
 * has a controller, moves that controller into the graph and registers with
 * UnitySystemUpdatePlayableGraphs, which then calls UpdatePlayableGraph. Deinitialize, called from
 * OnDestroy, unregisters and tears the graph down. Every change to a service weight or connection
 * recomputes the controller's weight as one minus the largest service weight, and the Timeline
 * flag and enable states decide whether evaluation runs.
 */
using System;
using LansaLix.ReplaySystem;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace LansaLix
{
    /// <summary>
    /// One per GameObject, and the Animator must sit on the same object because Initialize fetches
    /// it with GetComponent.
    /// </summary>
    [UnityEngine.DisallowMultipleComponent]
    [UnityEngine.RequireComponent(typeof(UnityEngine.Animator))]
    public class AnimatorUpdater : MonoBehaviour, IPlayableGraphUpdater, IHasUnityObjectNullCheck
    {
        /// <summary>
        /// While true, UpdatePlayableGraph skips evaluation; OnBindToTimeline and
        /// OnUnbindFromTimeline toggle it at runtime.
        /// </summary>
        [UnityEngine.Tooltip("Enable Timeline Animation control")]
        [UnityEngine.SerializeField]
        private bool isBoundToTimeline = false;

        private bool isInitialized = false;
        private Animator animator = null;
        /// <summary>
        /// Controller currently loaded into the graph, kept here because
        /// SetRuntimeAnimatorController clears the Animator's own reference;
        /// ResetAnimationController rebuilds from it.
        /// </summary>
        private RuntimeAnimatorController runtimeAnimatorController = null;
        private PlayableGraph playableGraph = default;
        private AnimationMixerPlayable mixerPlayable = default;
        /// <summary>
        /// When valid, always connected at mixer input 0; services never use that slot.
        /// </summary>
        private AnimatorControllerPlayable animatorControllerPlayable = default;
        private AnimatorStateInfo animatorStateInfo;

        public bool IsInitialized { get { return isInitialized; } }
        public Animator Animator { get { return animator; } }
        public AnimatorControllerPlayable AnimatorControllerPlayable { get { return animatorControllerPlayable; } }
        public RuntimeAnimatorController RuntimeAnimatorController { get { return runtimeAnimatorController; } }
        public PlayableGraph PlayableGraph { get { return playableGraph; } }

        public bool HasGraph()
        {
            return playableGraph.IsValid();
        }
        /// <summary>
        /// True only when the controller playable is playing, layer 0 is in a real state (a zero
        /// short-name hash means none), and that state loops or has normalized time below 1.
        /// Example: a non-looping clip at normalizedTime 1.02 has finished, so this returns false.
        /// </summary>
        public bool IsAnimatorPlaying()
        {
            if (!HasGraph())
                return false;

            if (!AnimatorControllerPlayable.IsValid())
            {
                return false;
            }

            if (AnimatorControllerPlayable.GetPlayState() != PlayState.Playing)
            {
                return false;
            }

            animatorStateInfo = AnimatorControllerPlayable.GetCurrentAnimatorStateInfo(0);
            if (animatorStateInfo.shortNameHash == 0)
            {
                return false;
            }

            if (!animatorStateInfo.loop && animatorStateInfo.normalizedTime >= 1.0f)
            {
                return false;
            }

            return true;
        }

        // Register AnimatorUpdater to Update
        private void Awake()
        {
            Initialize();
        }
        private void OnDestroy()
        {
            Deinitialize();
        }
        private void OnEnable()
        {
            // When the component is enabled while the shared updater is mid-update, the graph is
            // evaluated right away with this frame's delta time.
            if (UnitySystemUpdatePlayableGraphs.IsUpdating)
            {
                float deltaTime = UnityTime.Time.deltaTime;
                UpdatePlayableGraph(deltaTime);
            }
        }
        private void OnDisable()
        {
            if (HasGraph())
            {
                // Setting RuntimeAnimatorController to null in disable will kick off a negative state transition, try to recover to proper state.
                ResetAnimationController();
            }
        }

        public void Initialize(string debugName = "", int Id = 0)
        {
            // Repeat calls after Awake do nothing; Deinitialize clears the flag so it can run
            // again.
            if (isInitialized)
                return;

            animator = gameObject.GetComponent<Animator>();

            // Without a controller no graph is built, yet the component still registers; every
            // graph method then returns early through HasGraph.
            if (animator.runtimeAnimatorController != null)
            {
                CreateGraph(debugName, Id);
                SetRuntimeAnimatorController(animator.runtimeAnimatorController);
            }
            UnitySystemUpdatePlayableGraphs.AddUpdater(this);
            isInitialized = true;
        }
        public void Deinitialize()
        {
            if (!isInitialized)
                return;

            UnitySystemUpdatePlayableGraphs.RemoveUpdater(this);
            DestroyGraph();
            isInitialized = false;
        }
        public void UpdatePlayableGraph(float deltaTime)
        {
            // The graph uses Manual update mode, so this is its only regular evaluation; it is
            // skipped while Timeline owns the Animator or while this component or the Animator is
            // disabled.
            if (HasGraph() && !isBoundToTimeline && animator.isActiveAndEnabled && isActiveAndEnabled)
            {
                playableGraph.Evaluate(deltaTime);
            }
        }

        private void CreateGraph(string debugName = "", int Id = 0)
        {
            playableGraph = PlayableGraph.Create();

            playableGraph.SetTimeUpdateMode(DirectorUpdateMode.Manual);

            // One input is created up front so slot 0 belongs to the controller and services start
            // at index 1.
            mixerPlayable = AnimationMixerPlayable.Create(playableGraph, 1);
            AnimationPlayableOutput animationOutput = AnimationPlayableOutput.Create(playableGraph, "AnimatorUpdater_Mixer_" + name, animator);
            animationOutput.SetSourcePlayable(mixerPlayable);
        }
        private void DestroyGraph()
        {
            // Destroying the graph destroys its playables; the handles are reset to Null so later
            // IsValid checks fail rather than reach freed playables.
            if (HasGraph())
            {
                playableGraph.Destroy();
            }
            animatorControllerPlayable = AnimatorControllerPlayable.Null;
            mixerPlayable = AnimationMixerPlayable.Null;
        }

        public void SetRuntimeAnimatorController(RuntimeAnimatorController runtimeAnimatorControllerNew)
        {
            Log.Assert(LogGroups.Engine, HasGraph(), "");
            if (!HasGraph())
                return;

            runtimeAnimatorController = runtimeAnimatorControllerNew;

            // On replacement, the old controller playable is detached from input 0 and destroyed
            // before the new one takes that slot at full weight.
            if (animatorControllerPlayable.IsValid())
            {
                Log.Assert(LogGroups.Engine, mixerPlayable.GetInput(0).Equals(animatorControllerPlayable), "");
                mixerPlayable.DisconnectInput(0);
                playableGraph.DestroyPlayable(animatorControllerPlayable);
            }
            animatorControllerPlayable = AnimatorControllerPlayable.Create(playableGraph, runtimeAnimatorController);
            mixerPlayable.ConnectInput(0, animatorControllerPlayable, 0, 1.0f);
            // To protect those set animator.runtimeAnimatorController directly
            animator.runtimeAnimatorController = null;
        }

        public int AddServiceToGraph(Playable servicePlayable)
        {
            Log.Assert(LogGroups.Engine, HasGraph(), "");
            if (!HasGraph())
                return -1;

            // Find an open index in the mixer
            int mixerInputIndex = -1;
            // Starts at 1 to skip the controller slot and reuses the first slot left empty by
            // RemoveServiceFromGraph; if none is empty, AddInput grows the mixer. Example: inputs
            // [controller, A, empty] return 2. The service connects at zero weight until
            // SetServiceBlendWeight.
            for (int i = 1; i < mixerPlayable.GetInputCount(); i++)
            {
                if (!mixerPlayable.GetInput(i).IsValid())
                {
                    mixerInputIndex = i;
                    break;
                }
            }

            if (mixerInputIndex >= 0)
            {
                mixerPlayable.ConnectInput(mixerInputIndex, servicePlayable, 0);
            }
            else
            {
                mixerInputIndex = mixerPlayable.AddInput(servicePlayable, 0);
            }
            
            // Callers keep this index to set weights or remove the service later.
            return mixerInputIndex;
        }
        public void RemoveServiceFromGraph(int mixerInputIndex)
        {
            Log.Assert(LogGroups.Engine, HasGraph(), "");
            if (!HasGraph())
                return;

            // The slot stays in the mixer, empty, for reuse; the controller weight is recomputed
            // and the graph evaluated at once so the removal shows without waiting for the next
            // update.
            mixerPlayable.DisconnectInput(mixerInputIndex);

            RefreshControllerBlendWeight();

            float deltaTime = UnityTime.Time.deltaTime;
            UpdatePlayableGraph(deltaTime);
        }

        public void SetServiceBlendWeight(int mixerInputIndex, float weight)
        {
            Log.Assert(LogGroups.Engine, HasGraph(), "");
            if (!HasGraph())
                return;
            // Index 0 is the controller, which RefreshControllerBlendWeight owns.
            Log.Assert(LogGroups.Engine, mixerInputIndex > 0, "");

            weight = Mathf.Clamp01(weight);
            mixerPlayable.SetInputWeight(mixerInputIndex, weight);
            RefreshControllerBlendWeight();
        }
        public float GetServiceBlendWeight(int mixerInputIndex)
        {
            Log.Assert(LogGroups.Engine, HasGraph(), "");
            if (!HasGraph())
                return 0;
            return mixerPlayable.GetInputWeight(mixerInputIndex);
        }

        private void RefreshControllerBlendWeight()
        {
            // The controller takes whatever the strongest service leaves. Example: services at 0.3
            // and 0.8 give the controller 0.2; with no connected services it returns to 1.
            mixerPlayable.SetInputWeight(0, 1.0f - Mathf.Clamp01(GetMaxServiceWeight()));
        }
        private float GetMaxServiceWeight()
        {
            float weight = 0;
            for (int inputIdx = 1; inputIdx < mixerPlayable.GetInputCount(); ++inputIdx)
            {
                // Empty slots are skipped, so only connected services count.
                if (mixerPlayable.GetInput(inputIdx).IsValid())
                {
                    weight = Mathf.Max(weight, mixerPlayable.GetInputWeight(inputIdx));
                }
            }
            return weight;
        }

        // Timeline binding
        public void OnBindToTimeline()
        {
            isBoundToTimeline = true;
        }

        // Timeline unbinding
        public void OnUnbindFromTimeline()
        {
            isBoundToTimeline = false;
        }

        /// <summary>
        /// Recreates the controller playable from the stored controller, which drops its current
        /// state and puts it back on input 0 at full weight.
        /// </summary>
        private void ResetAnimationController()
        {
            SetRuntimeAnimatorController(runtimeAnimatorController);
        }

        public void PostAnimatorOverrideSettingController()
        {
            // Animations are hard to predict when triggers are called (see PetSummonEnter/PetSummonExit),
            // so immediatly step through the animations a few times in case any of those parameters occurred above
            const int numPreview = 10;
            // Ten one-second evaluations push the graph about ten seconds forward at once, without
            // the Timeline or enable checks made in UpdatePlayableGraph.
            for (int i = 0; i < numPreview; i++)
            {
                playableGraph.Evaluate(1.0f);
            }
        }

        public void OnRagdollEnabled(bool enabled)
        {
            // Disabling the Animator also stops UpdatePlayableGraph, which checks
            // animator.isActiveAndEnabled.
            this.animator.enabled = !enabled;
        }
    }
}
