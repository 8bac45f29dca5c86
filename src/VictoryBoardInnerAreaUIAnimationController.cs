/*
 * Plays the victory board's completion reveal as a coroutine. After an initial delay it animates,
 * one by one, each grid button whose quest is complete now but was not when the run began. It then
 * waits again, clears the in-progress flag and invokes the finished callback. KillAnimation and
 * OnDestroy stop it early, and in that case the callback is not invoked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    public sealed class VictoryBoardInnerAreaUIAnimationController : MonoBehaviour
    {
        [SerializeField]
        private float defaultDelayBetweenActions = 0.25f;
        [SerializeField]
        private float delayBeforeBeginning = 0.3f;
        [SerializeField]
        private float delayAfterFinishing = 1f;

        private Coroutine animationCoroutine;

        /// <summary>
        /// Set for the whole run of the coroutine; KillAnimation clears it.
        /// </summary>
        public bool IsAnimationInProgress { get; private set; }

        public void BeginAnimation(
            PlayerQuestsWrapper playerQuestsWrapper, List<VictoryGridButtonUI> victoryGridButtons, System.Action onAnimationFinished)
        {
            // The handle is kept so KillAnimation can stop this run.
            animationCoroutine = StartCoroutine(BeginAnimationAsync(playerQuestsWrapper, victoryGridButtons, onAnimationFinished));
        }

        public IEnumerator BeginAnimationAsync(
            PlayerQuestsWrapper playerQuestsWrapper, List<VictoryGridButtonUI> victoryGridButtons, System.Action onAnimationFinished)
        {
            IsAnimationInProgress = true;

            yield return new WaitForSeconds(delayBeforeBeginning);

            // Only buttons that animate add the delay. With the default delays and three such
            // buttons, the callback fires after 0.3 + 3 × 0.25 + 1 = 2.05 seconds.
            foreach (VictoryGridButtonUI victoryGridButton in victoryGridButtons)
            {
                if (victoryGridButton.ShouldAnimate())
                {
                    victoryGridButton.Animate();
                    yield return new WaitForSeconds(defaultDelayBetweenActions);
                }
            }

            yield return new WaitForSeconds(delayAfterFinishing);

            IsAnimationInProgress = false;

            onAnimationFinished?.Invoke();
        }

        public void KillAnimation()
        {
            // When no handle is stored this does nothing, including leaving the flag as it is.
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
                animationCoroutine = null;
                IsAnimationInProgress = false;
            }
        }

        /// <summary>
        /// True when any button would animate; an empty list gives false.
        /// </summary>
        public bool ShouldAnimate(List<VictoryGridButtonUI> victoryGridButtons)
        {
            foreach (VictoryGridButtonUI victoryGridButton in victoryGridButtons)
            {
                if (victoryGridButton.ShouldAnimate())
                {
                    return true;
                }
            }

            return false;
        }


        private void OnDestroy()
        {
            KillAnimation();
        }
    }
}
