/*
 * Plays the login-queue screen's visuals: an intro video through a helper, a pulse video looped by
 * a coroutine with a configurable pause, and a position readout. The readout shows a waiting
 * header until the first queue alert arrives. Leave presses arrive as screen input and are handed
 * to OnLeaveQueuePressed, which the owning screen assigns.
 */
using Log = LansaLix.Log;
using LansaLix.Ares;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using UnityEngine.Video;

namespace LansaLix
{
    public sealed class LoginQueueScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "LoginQueueScreenVisual";
        public static readonly string SceneName = "LoginQueue";
        
        [Header("Main Video")]
        [SerializeField]
        private VideoPlayer videoPlayer = default;
        [SerializeField]
        private CanvasGroup tweenableCanvas = default;
        [SerializeField]
        private Animation videoAnimation = default;
        [SerializeField]
        private VideoClip introVideo = default;
        [SerializeField]
        private VideoClip unusedOutroVideo = default;
        
        [Header("Pulse Video")]
        [SerializeField]
        private VideoPlayer pulseVideoPlayer = default;
        /// <summary>
        /// Pause in seconds between the end of one pulse and the start of the next, limited to 0–10
        /// in the inspector.
        /// </summary>
        [Range(0, 10), SerializeField]
        private float timeBetweenPulses;

        [Header("Inner Area")]
        [SerializeField] 
        private LocalizeStringEvent positionHeaderLocEvent = default;
        [SerializeField]
        private LocalizeStringEvent positionNumericLocEvent = default;
        [SerializeField]
        private UnityEngine.Localization.LocalizedString positionHeaderLocString = default;
        [SerializeField]
        private UnityEngine.Localization.LocalizedString positionHeaderWaitingLocString = default;
        [SerializeField]
        private GameUIButton leaveQueueButton = default;

        public System.Action OnLeaveQueuePressed;

        private Coroutine pulseVideoCoroutine;

        private readonly VideoPlayerHelper videoPlayerHelper = new VideoPlayerHelper();

        public override string GetResourceName() => ResourceName;

        public override Selectable FirstGamepadSelectable => leaveQueueButton.GetSelectable();

        public GameUIButton GetLeaveQueueButton() => leaveQueueButton;

        /// <summary>
        /// Resets to the waiting header with the numeric position hidden and starts the intro clip.
        /// It stops any running pulse loop before starting a new one, so repeated calls never leave
        /// two loops running.
        /// </summary>
        public void Initialize()
        {
            positionHeaderLocEvent.StringReference = positionHeaderWaitingLocString;
            
            videoPlayerHelper.Initialize(videoPlayer, tweenableCanvas, new VideoClip[] {unusedOutroVideo});
            videoPlayerHelper.PlayVideo(introVideo, videoAnimation, "LoginQueueScreen_Intro", null, default);
            
            positionNumericLocEvent.gameObject.SetActive(false);

            KillCoroutine();

            pulseVideoCoroutine = StartCoroutine(PulseVideoCoroutine());
        }

        protected override void OnDestroyInternal()
        {
            videoPlayerHelper.Deinitialize();
            KillCoroutine();
        }
        
        private void KillCoroutine()
        {
            if (pulseVideoCoroutine != null)
            {
                StopCoroutine(pulseVideoCoroutine);
            }
            pulseVideoCoroutine = null;
        }

        private IEnumerator PulseVideoCoroutine()
        {
            yield return null;

            while (true)
            {
                // Each cycle waits for playback to start and then to finish, so the pause counts
                // from the clip's end; Stop resets the player before the wait. Example: a 2 s clip
                // with timeBetweenPulses of 3 starts a new pulse about every 5 s.
                pulseVideoPlayer.Play();
                yield return CoroutineHelper.WaitUntil(() => pulseVideoPlayer.isPlaying);
                yield return CoroutineHelper.WaitUntil(() => !pulseVideoPlayer.isPlaying);

                pulseVideoPlayer.Stop();
                yield return CoroutineHelper.WaitForSeconds(this.timeBetweenPulses, true);
            }
        }

        /// <summary>
        /// Switches from the waiting header to the position header and shows the numeric line,
        /// filling its "count" variable with the current position.
        /// </summary>
        public void ProcessLoginQueueAlert(int currentPosition, int totalLength)
        {
            positionHeaderLocEvent.StringReference = positionHeaderLocString;
            positionNumericLocEvent.gameObject.SetActive(true);

            LocalizationHelper.SetIntVariable(positionNumericLocEvent, "count", currentPosition);
        }

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            // Consumes the input only when it triggered the leave button; any other input returns
            // false.
            if (leaveQueueButton.TryTrigger(inputSignal))
            {
                OnLeaveQueuePressed?.Invoke();
                return true;
            }

            return false;
        }
    }
}
