/*
 * Plays the end-of-run logbook sequence as a coroutine. It steps through up to three pages in a
 * fixed order (victory board, season, collection), and each page runs only when its UI reports
 * something to animate. For daily challenges it then switches to the leaderboard tab. On each page
 * it switches tab, prepares the UI, starts the animation with a completion callback and waits
 * before moving on. IsAnimationInProgress stays true from the first step until the sequence ends
 * or KillAnimation stops it.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;
using LansaLix.ReplaySystem;
using UnityEngine;

namespace LansaLix
{
    public sealed class LogbookScreenAnimationController : MonoBehaviour
    {
        public bool IsAnimationInProgress { get; private set; }

        /// <summary>
        /// Seconds; caps the wait on a page whose completion callback never fires.
        /// </summary>
        private const float AnimationTimeout = 10;

        /// <summary>
        /// Seconds each animated page stays up even when its animation finishes sooner.
        /// </summary>
        private const float MinTimePerPage = 1.8f;

        /// <summary>
        /// Handle for KillAnimation; it is set to null only there, not when the sequence finishes
        /// on its own.
        /// </summary>
        private Coroutine animationCoroutine;

        public void PlayEndRunSequence(
            bool isDailyChallenge,
            PlayerSeasonWrapper playerSeasonWrapper,
            PlayerQuestsWrapper playerQuestsWrapper,
            List<EquipmentData> vestigesMastered,
            LogbookScreenVisual logbookScreenVisual,
            SeasonInnerAreaUI seasonInnerAreaUI,
            VictoryBoardInnerAreaUI victoryBoardInnerAreaUI,
            CollectionInnerAreaUI collectionInnerAreaUI
        )
        {
            // A second call starts another coroutine and replaces this handle, so KillAnimation
            // would then stop only the newest one.
            animationCoroutine = StartCoroutine(PlayEndRunSequenceAsync(
                isDailyChallenge,
                playerSeasonWrapper,
                playerQuestsWrapper,
                vestigesMastered,
                logbookScreenVisual,
                seasonInnerAreaUI,
                victoryBoardInnerAreaUI,
                collectionInnerAreaUI
            ));
        }

        private System.Collections.IEnumerator PlayEndRunSequenceAsync(
            bool isDailyChallenge,
            PlayerSeasonWrapper playerSeasonWrapper,
            PlayerQuestsWrapper playerQuestsWrapper,
            List<EquipmentData> vestigesMastered,
            LogbookScreenVisual logbookScreenVisual,
            SeasonInnerAreaUI seasonInnerAreaUI,
            VictoryBoardInnerAreaUI victoryBoardInnerAreaUI,
            CollectionInnerAreaUI collectionInnerAreaUI
        )
        {
            // Unity runs the body up to the first yield inside StartCoroutine, so the flag is
            // already true when PlayEndRunSequence returns.
            IsAnimationInProgress = true;

            if (victoryBoardInnerAreaUI.ShouldAnimate())
            {
                // Captured by the callback closure; the wait below polls it.
                bool isVictoryBoardAnimationFinished = false;

                float victoryBoardAnimationStartTime = UnityTime.Time.time;

                logbookScreenVisual.SetNextTab(LogbookScreenVisual.Tab.VictoryBoard);

                victoryBoardInnerAreaUI.PrepareForAnimation();

                victoryBoardInnerAreaUI.Animate(playerQuestsWrapper, () =>
                {
                    isVictoryBoardAnimationFinished = true;
                });
                // The page ends once it is finished or timed out, and at least MinTimePerPage has
                // passed. If the callback fires at 0.5 s, the wait lasts until 1.8 s. If it never
                // fires, the sequence moves on at 10 s.
                yield return CoroutineHelper.WaitUntil(() => (isVictoryBoardAnimationFinished || UnityTime.Time.time - victoryBoardAnimationStartTime >= AnimationTimeout) && UnityTime.Time.time - victoryBoardAnimationStartTime >= MinTimePerPage);
            }

            if (seasonInnerAreaUI.ShouldAnimate(playerSeasonWrapper))
            {
                bool isSeasonAnimationFinished = false;

                float seasonAnimationStartTime = UnityTime.Time.time;

                logbookScreenVisual.SetNextTab(LogbookScreenVisual.Tab.Season);

                seasonInnerAreaUI.PrepareForAnimation(playerSeasonWrapper);

                seasonInnerAreaUI.Animate(playerSeasonWrapper, () =>
                {
                    isSeasonAnimationFinished = true;
                });
                // Same timing rule as the victory board page, with its own start time.
                yield return CoroutineHelper.WaitUntil(() => (isSeasonAnimationFinished || UnityTime.Time.time - seasonAnimationStartTime >= AnimationTimeout) && UnityTime.Time.time - seasonAnimationStartTime >= MinTimePerPage);
            }

            if (collectionInnerAreaUI.ShouldAnimate(vestigesMastered))
            {
                bool isCollectionAnimationFinished = false;

                float collectionAnimationStartTime = UnityTime.Time.time;

                logbookScreenVisual.SetNextTab(LogbookScreenVisual.Tab.Collection);

                collectionInnerAreaUI.PrepareForAnimation(vestigesMastered);

                collectionInnerAreaUI.Animate(vestigesMastered, () =>
                {
                    isCollectionAnimationFinished = true;
                });
                // Same timing rule, measured from this page's own start time.
                yield return CoroutineHelper.WaitUntil(() => (isCollectionAnimationFinished || UnityTime.Time.time - collectionAnimationStartTime >= AnimationTimeout) && UnityTime.Time.time - collectionAnimationStartTime >= MinTimePerPage);
            }

            if (isDailyChallenge)
            {
                // Entries are filled before the leaderboard tab is shown, and the sequence does
                // not wait on this tab.
                logbookScreenVisual.InitializeLeaderboardEntries();
                logbookScreenVisual.SetNextTab(LogbookScreenVisual.Tab.Leaderboard);
            }
            
            // Reached only when the sequence runs to the end; a stopped sequence has its flag
            // cleared by KillAnimation instead.
            IsAnimationInProgress = false;
        }
        public void KillAnimation()
        {
            // The null check makes repeated calls, or a call before any sequence started, do
            // nothing.
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
                animationCoroutine = null;
                IsAnimationInProgress = false;
            }
        }

        private void OnDestroy()
        {
            // Stops the sequence and clears the flag when the component is destroyed.
            KillAnimation();
        }
    }
}
