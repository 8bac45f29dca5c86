/*
 * Runs the post-run reveal as a coroutine: a short wait, then the season level bar, the solo tier
 * and the multiplayer tier in that order. Each step runs only if its value changed between the
 * previous and current state, and each is followed by a pause. A final wait comes before the flag
 * clears and the finish callback fires. With default delays and all three steps running, that is
 * 0.3 + 3 × 0.5 + 1 = 2.8 seconds. ShouldAnimate uses the same three checks as the sequence.
 */
namespace LansaLix
{
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Playables;

    public sealed class SeasonInnerAreaUIAnimationController : MonoBehaviour
    {
        /// <summary>
        /// All three delays are in seconds of scaled time, as used by WaitForSeconds.
        /// </summary>
        [SerializeField] private float defaultDelayBetweenActions = 0.5f;
        [SerializeField] private float delayBeforeBeginning = 0.3f;
        [SerializeField] private float delayAfterFinishing = 1f;
        [SerializeField] private SeasonRankUIAnimationController seasonLevelAnimationController;
        [SerializeField] private SeasonRankUI soloSeasonRankUI;
        [SerializeField] private SeasonRankUI multiplayerSeasonRankUI;
        
        /// <summary>
        /// Kept only so KillAnimation can stop the running sequence.
        /// </summary>
        private Coroutine animationCoroutine;

        /// <summary>
        /// Read by SeasonInnerAreaUI to block reward input while the sequence runs.
        /// </summary>
        public bool IsAnimationInProgress { get; private set; }

        public void BeginAnimation(PlayerSeasonWrapper playerSeasonWrapper, Action onAnimationFinished)
        {
            // StartCoroutine runs the sequence up to its first yield straight away, so
            // IsAnimationInProgress is already true when this returns.
            animationCoroutine = StartCoroutine(BeginAnimationAsync(playerSeasonWrapper, onAnimationFinished));
        }

        /// <summary>
        /// Stopping the coroutine clears IsAnimationInProgress but never calls the finish callback.
        /// </summary>
        public void KillAnimation()
        {
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
                animationCoroutine = null;
                IsAnimationInProgress = false;
            }
        }

        /// <summary>
        /// Stops a running sequence when the object is destroyed. The finish callback is not
        /// invoked.
        /// </summary>
        private void OnDestroy()
        {
            KillAnimation();
        }

        private IEnumerator BeginAnimationAsync(PlayerSeasonWrapper playerSeasonWrapper, Action onAnimationFinished)
        {
            IsAnimationInProgress = true;
            
            // delay a bit before starting animation sequence
            yield return new WaitForSeconds(delayBeforeBeginning);
            
            if (ShouldAnimateSeasonLevel(playerSeasonWrapper))
            {
                seasonLevelAnimationController.StartAnimation(
                    playerSeasonWrapper.seasonRankProgressWrapper.previousProgress,
                    playerSeasonWrapper.seasonRankProgressWrapper.currentProgress,
                    rank => rank.ToString());
                
                yield return new WaitForSeconds(defaultDelayBetweenActions);
            }
            
            if (ShouldAnimateSoloSeasonRank(playerSeasonWrapper))
            {
                soloSeasonRankUI.Animate(playerSeasonWrapper.soloPlayerRankProgressWrapper.difficultyTierData);
                
                yield return new WaitForSeconds(defaultDelayBetweenActions);
            }
            
            if (ShouldAnimateMultiplayerSeasonRank(playerSeasonWrapper))
            {
                multiplayerSeasonRankUI.Animate(playerSeasonWrapper.multiplayerPlayerRankProgressWrapper.difficultyTierData);
                
                yield return new WaitForSeconds(defaultDelayBetweenActions);
            }
            
            yield return new WaitForSeconds(delayAfterFinishing);
            
            IsAnimationInProgress = false;
            onAnimationFinished?.Invoke();
        }

        public bool ShouldAnimate(PlayerSeasonWrapper playerSeasonWrapper)
        {
            return ShouldAnimateSeasonLevel(playerSeasonWrapper) ||
                   ShouldAnimateSoloSeasonRank(playerSeasonWrapper) ||
                   ShouldAnimateMultiplayerSeasonRank(playerSeasonWrapper);
        }
        
        private bool ShouldAnimateSeasonLevel(PlayerSeasonWrapper playerSeasonWrapper)
        {
            // Relies on the != operator of RankProgress. The level bar animates only when the two
            // values differ.
            return playerSeasonWrapper.seasonRankProgressWrapper.currentProgress !=
                   playerSeasonWrapper.seasonRankProgressWrapper.previousProgress;
        }
        
        private bool ShouldAnimateSoloSeasonRank(PlayerSeasonWrapper playerSeasonWrapper)
        {
            // Animates the solo tier only when the current tier data and the previous tier data
            // are not equal under !=.
            return playerSeasonWrapper.soloPlayerRankProgressWrapper.difficultyTierData != playerSeasonWrapper.soloPlayerRankProgressWrapper.previousDifficultyTierData;
        }
        
        private bool ShouldAnimateMultiplayerSeasonRank(PlayerSeasonWrapper playerSeasonWrapper)
        {
            return playerSeasonWrapper.multiplayerPlayerRankProgressWrapper.difficultyTierData != playerSeasonWrapper.multiplayerPlayerRankProgressWrapper.previousDifficultyTierData;
        }
    }
}
