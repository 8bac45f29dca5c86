/*
 * Plays the credits video with its music, keeps the canvas scaling matched to the window's shape,
 * and turns skip input into a hold-to-skip prompt and an end-of-playback signal. The owning screen
 * assigns OnPlaybackStarted and OnPlaybackEnded, then calls Initialize and PlayVideo.
 * pressedInspectDuration is the state the input path and the frame loop share: ApplyScreenInput
 * writes the current hold time into it, and Update reads it every frame to draw the hold progress
 * and to show or hide the prompt.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace LansaLix
{
    public sealed class CreditsScreenVisual : BaseScreenVisual
    {
        public const string SceneName = "Credits";
        public const string ResourceName = "CreditsScreenVisual";

        [SerializeField]
        private CanvasScaler canvasScaler = null;
        [SerializeField]
        private VideoPlayer videoPlayer = null;
        [SerializeField] FMODUnity.EventReference musicEvent;

        [SerializeField]
        private InputIconContainerUI holdToSkipContainer = null;

        /// <summary>
        /// These defaults of 1 and 0.2 apply only until Initialize replaces them with the
        /// configured thresholds.
        /// </summary>
        private float holdToPressButtonDuration = 1f;
        private float holdToPressMinimumButtonDuration = 0.2f;

        public System.Action<FMODUnity.EventReference> OnPlaybackStarted;
        public System.Action OnPlaybackEnded;

        /// <summary>
        /// Current hold time of the skip input. A value of 0 hides the hold prompt, and it is reset
        /// to 0 when the hold resets or the skip fires.
        /// </summary>
        private double pressedInspectDuration = 0f;

        /// <summary>
        /// Stores the window size seen last, so the canvas scaling is recomputed only on frames
        /// where the size has changed.
        /// </summary>
        private Vector2 lastScreenSize;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        private void Awake()
        {
            // Records the starting size and applies the scaling once, so the first frame is
            // already laid out correctly.
            lastScreenSize = WindowDimensionHelper.CurrentDimensions;
            UpdateScreenSize();
        }

        private void Update()
        {
            holdToSkipContainer.SetHoldDuration(this.pressedInspectDuration, holdToPressButtonDuration, holdToPressMinimumButtonDuration);
            // The prompt shows only while a hold is in progress.
            holdToSkipContainer.gameObject.SetActive(pressedInspectDuration > 0);

            if (lastScreenSize != WindowDimensionHelper.CurrentDimensions)
            {
                lastScreenSize = WindowDimensionHelper.CurrentDimensions;
                UpdateScreenSize();
            }
        }

        private void UpdateScreenSize()
        {
            // On a Unity CanvasScaler, 1 matches height and 0 matches width. Windows the helper
            // reports as at least 16:9 scale by height, and narrower ones scale by width.
            canvasScaler.matchWidthOrHeight = WindowDimensionHelper.AreCurrentDimensionsGreaterThanOrEqualTo(WindowDimensionHelper.Dimensions16_9) ? 1 : 0;
        }

        public void Initialize(float setHoldToPressButtonDuration, float setHoldToPressMinimumButtonDuration)
        {
            this.holdToPressButtonDuration = setHoldToPressButtonDuration;
            this.holdToPressMinimumButtonDuration = setHoldToPressMinimumButtonDuration;

            // Puts the shared input-icon container into its hold-to-skip look before playback
            // starts.
            holdToSkipContainer.SetState(InputIconContainerUI.State.HoldToSkip);
        }

        public void PlayVideo(float volume)
        {
            // need to trigger music again because it is stopped when changing game state
            OnPlaybackStarted?.Invoke(musicEvent);

            // Sends the video's audio through an AudioSource so its volume can follow the
            // preference. If track 0 has no target AudioSource, the volume is left unchanged.
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            AudioSource targetAudioSource = videoPlayer.GetTargetAudioSource(0);
            if (targetAudioSource != null)
            {
                targetAudioSource.volume = volume;
            }

            // in case the player skips the video via hold to skip the callback might be called
            videoPlayer.loopPointReached += (videoPlayer) =>
            {
                OnPlaybackEnded?.Invoke();
            };

            videoPlayer.Play();
        }

        /// <summary>
        /// Skip input first updates the hold display: the hold time is cleared when the helper
        /// reports a reset, or set to the polled duration while the hold is between the minimum and
        /// full thresholds. The credits then end when the hold completes this frame, or when Escape
        /// arrives while the input state reports a skippable cutscene. If comps is not
        /// CreditsScreen.Components, the cast gives null and Escape does not skip. Returns true
        /// only when playback was ended.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (inputSignal.InputName == GameInputName.SkipCutscene)
            {
                if (inputSignal.GetDidHoldActionResetValueForUI(GameInputName.SkipCutscene, holdToPressMinimumButtonDuration, holdToPressButtonDuration))
                {
                    pressedInspectDuration = 0d;
                }
                else if (inputSignal.IsWithinThreshold(holdToPressMinimumButtonDuration, holdToPressButtonDuration))
                {
                    pressedInspectDuration = inputSignal.PolledDuration;
                }
            }

            if (inputSignal.GetDidTriggerHoldActionThisFrame(GameInputName.SkipCutscene, holdToPressButtonDuration) ||
                inputSignal.InputName == GameInputName.EscapeScreen && ((comps as CreditsScreen.Components)?.input.IsInSkippableCutscene ?? false))
            {
                OnPlaybackEnded?.Invoke();
                pressedInspectDuration = 0f;
                return true;
            }

            return false;
        }
    }
}
