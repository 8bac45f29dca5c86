/*
 * Animates a fill bar and rank label from a previous RankProgress to a current one, across any
 * number of ranks up or down. Each frame, Update maps the serialized progress field, taken as
 * normalized time from 0 to 1, to a rank and fill. Nothing in this class writes that field. A
 * change of label restarts the rank-up timeline, and the fill amount is passed to an FMOD
 * parameter on the fill sound. The object switches itself off once progress reaches 1 and the
 * rank-up timeline has stopped playing.
 */
namespace LansaLix
{
    using FMODUnity;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Ares;
    using UnityEngine.Playables;
    using FMOD.Studio;

    public sealed class SeasonRankUIAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Turns a rank into label text. GetPrimaryLabelText falls back to the plain number.
        /// </summary>
        public delegate string RadialProgressDisplayTextProvider(int value);

        private const string FillSfxParamName = "RunScreenBarProgress";
        
        [SerializeField] private Image fillBar;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private PlayableDirector fillBarAnimationDirector;
        [SerializeField] private PlayableDirector rankUpAnimationDirector;
        [SerializeField] private EventReference fillSfx;
        /// <summary>
        /// Normalized animation time, read every frame by Update.
        /// </summary>
        [SerializeField] private float progress;
        /// <summary>
        /// The last label shown. A change in the label triggers the rank-up timeline.
        /// </summary>
        private string previousPrimaryLabelText = string.Empty;

        private RankProgress previousProgress;
        private RankProgress currentProgress;
        private RadialProgressDisplayTextProvider primaryTextProvider;
        private EventInstance fillSfxInstance;
        private ApplicationBinding appBinding;
        
        /// <summary>
        /// Starts the animation. The app binding is looked up once and cached, and the fill sound
        /// plays only when a binding is found. The progress values are stored before
        /// AdjustPlaybackSpeed, which reads them.
        /// </summary>
        public void StartAnimation(RankProgress setPreviousProgress, RankProgress setCurrentProgress,
            RadialProgressDisplayTextProvider setPrimaryTextProvider)
        {
            gameObject.SetActive(true);

            fillBarAnimationDirector.gameObject.SetActive(true);
            fillBarAnimationDirector.Play();
            
            if (appBinding == null)
            {
                appBinding = gameObject.FindApplicationBinding();
            }

            if (appBinding != null)
            {
                fillSfxInstance = appBinding.AudioRequest().PlaySound(fillSfx);
            }
            
            previousProgress = setPreviousProgress;
            currentProgress = setCurrentProgress;
            primaryTextProvider = setPrimaryTextProvider;
            // Seeding the label text from the previous rank keeps the first UpdateInternal call
            // from triggering a rank-up.
            previousPrimaryLabelText = GetPrimaryLabelText(previousProgress.rank);
            
            AdjustPlaybackSpeed();

            fillBarAnimationDirector.Play();
            // Shows the starting state straight away, at the previous rank and fill.
            UpdateInternal(0.0f);
        }

        public void KillAnimation()
        {
            // Deactivating the object runs OnDisable, which stops the fill sound.
            gameObject.SetActive(false);
        }

        public void CleanupFillSFXInstance()
        {
            if (appBinding != null && fillSfxInstance.isValid())
            {
                appBinding.AudioRequest().StopSound(fillSfxInstance);
            }
        }

        private void OnDisable()
        {
            CleanupFillSFXInstance();
        }

        /// <summary>
        /// Slows the timeline so that spans longer than one bar still fit in a sane time. For
        /// example, a span of 2.5 bars gives speed 0.4, 0.6 bars stays at 1, and 6 bars gives 1/6,
        /// which is clamped to 0.25.
        /// </summary>
        private void AdjustPlaybackSpeed()
        {
            var playbackSpeed = 1.0f;

            var animationTimeRequired = Mathf.Abs(GetTotalSignedAnimationProgress());
            if (animationTimeRequired > 1.0f + Mathf.Epsilon)
            {
                playbackSpeed /= animationTimeRequired;
            }
            
            playbackSpeed = Mathf.Clamp(playbackSpeed, 0.25f, 1.0f);
            
            // The graph is rebuilt first so that the root playable exists when its speed is set.
            fillBarAnimationDirector.RebuildGraph();
            fillBarAnimationDirector.playableGraph.GetRootPlayable(0).SetSpeed(playbackSpeed);
        }

        /// <summary>
        /// The distance in bars, positive when going up. For example, rank 3 at 0.8 moving to rank
        /// 5 at 0.2 gives 2 + 0.2 − 0.8 = 1.4.
        /// </summary>
        public float GetTotalSignedAnimationProgress()
        {
            return (currentProgress.rank - previousProgress.rank) + currentProgress.normalizedProgressToNextRank - previousProgress.normalizedProgressToNextRank;
        }
        
        private void Update()
        {
            UpdateInternal(progress);

            // Stays active until the last rank-up timeline has finished playing.
            if (progress >= 1.0f && rankUpAnimationDirector.state != PlayState.Playing)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Maps normalized time to a rank and fill. Using the 1.4-bar example starting at 0.8, a
        /// time of 0.5 gives 1.5, which rolls to rank 4 at fill 0.5. A time of 1 gives 2.2, which
        /// rolls to rank 5 at about 0.2.
        /// </summary>
        public void UpdateInternal(float normalizedTime)
        {
            // see how far along we are in the animation
            var animationProgress = previousProgress.normalizedProgressToNextRank + (normalizedTime * GetTotalSignedAnimationProgress());
            var displayRank = previousProgress.rank;
            
            // roll forward if we need to
            while (animationProgress >= 1.0f)
            {
                animationProgress--;
                displayRank++;
            }
            
            // roll back if we need to
            while (animationProgress < 0.0f)
            {
                animationProgress++;
                displayRank--;
            }
            
            // convert to display values
            var rankLowerBound = Mathf.Min(previousProgress.rank, currentProgress.rank);
            var rankUpperBound = Mathf.Max(previousProgress.rank, currentProgress.rank);
            displayRank = Mathf.Clamp(displayRank, rankLowerBound, rankUpperBound);
            
            var currentPrimaryLabelText = GetPrimaryLabelText(displayRank);

            // deal with animator triggers from radial progress display
            if (currentPrimaryLabelText != previousPrimaryLabelText)
            {
                rankUpAnimationDirector.gameObject.SetActive(true);
                rankUpAnimationDirector.Stop();
                rankUpAnimationDirector.Play();
            }
            
            previousPrimaryLabelText = currentPrimaryLabelText;
                
            fillBar.fillAmount = animationProgress;
            label.text = currentPrimaryLabelText;
            
            if (fillSfxInstance.isValid())
            {
                // The sound parameter follows the fill within the current rank, not the total
                // progress.
                fillSfxInstance.setParameterByName(FillSfxParamName, animationProgress);
            }
        }

        public string GetPrimaryLabelText(int rank)
        {
            // Uses the plain rank number when there is no provider or the provider returns null.
            return primaryTextProvider?.Invoke(rank) ?? rank.ToString();
        }
    }
}
