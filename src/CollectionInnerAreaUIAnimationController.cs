/*
 * Plays a page-by-page reveal of the collection items mastered this run, driven by a Unity
 * coroutine. BeginAnimation starts BeginAnimationAsync, which asks the CollectionInnerAreaUI for
 * the pages holding those items and flips to each in turn. On each page it waits until the page
 * reports it is set up, then prepares and animates the matching items one at a time.
 * IsAnimationInProgress and the stored coroutine handle are the shared state, and KillAnimation,
 * which OnDestroy also runs, stops the handle and clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix {
	public sealed class CollectionInnerAreaUIAnimationController : MonoBehaviour {
		[SerializeField]
		private float delayBeforeBeginning = 0.3f;

		[SerializeField]
		private float defaultDelayBetweenActions = 0.25f;

		[SerializeField]
		private float delayBetweenPageChange = 2f;

		[SerializeField]
		private float delayAfterFinishing = 1f;

		/// <summary>
		/// Set only when the run is started through BeginAnimation, and KillAnimation needs it to
		/// stop the run.
		/// </summary>
		private Coroutine animationCoroutine;

		public bool IsAnimationInProgress { get; private set; }

		public void BeginAnimation(List<EquipmentData> vestigesMasteredThisRun, CollectionInnerAreaUI collectionInnerAreaUI, System.Action onAnimationFinished) {
			animationCoroutine = StartCoroutine(BeginAnimationAsync(vestigesMasteredThisRun, collectionInnerAreaUI, onAnimationFinished));
		}

		/// <summary>
		/// IsAnimationInProgress is cleared by a full run, or by KillAnimation.
		/// </summary>
		public IEnumerator BeginAnimationAsync(List<EquipmentData> vestigesMasteredThisRun, CollectionInnerAreaUI collectionInnerAreaUI, System.Action onAnimationFinished) {
			IsAnimationInProgress = true;
			using var _ = GenericPools.GetList<int>(out var pageIndexes);
			collectionInnerAreaUI.GetPagesForVestigesWithoutFiltering(vestigesMasteredThisRun, pageIndexes);
			using var __ = GenericPools.GetList<CollectionItemUI>(out var itemsOnRelevantPage);
			// Items on whatever page is already showing are put into their pre-animation state
			// before the opening delay.
			CollectAndPrepareItemsOnCurrentPageForAnimation(collectionInnerAreaUI, vestigesMasteredThisRun, itemsOnRelevantPage);
			yield return new WaitForSeconds(delayBeforeBeginning);
			foreach (var index in pageIndexes) {
				collectionInnerAreaUI.SetPage(index);
				// Items are gathered only after IsPageSetup reports true, so the list below comes
				// from the newly set page.
				while (!collectionInnerAreaUI.IsPageSetup()) {
					yield return null;
				}
				CollectAndPrepareItemsOnCurrentPageForAnimation(collectionInnerAreaUI, vestigesMasteredThisRun, itemsOnRelevantPage);
				foreach (var item in itemsOnRelevantPage) {
					item.PrepareForAnimation();
				}
				foreach (var item in itemsOnRelevantPage) {
					item.Animate();
					yield return new WaitForSeconds(defaultDelayBetweenActions);
				}
				// There is no page-change pause after the final page, so with pages [2, 5] only
				// one delayBetweenPageChange wait runs.
				if (index != pageIndexes[^1]) {
					yield return new WaitForSeconds(delayBetweenPageChange);
				}
			}
			// If no pages are found, the loop is skipped and the callback still fires after
			// delayBeforeBeginning plus delayAfterFinishing, which is 1.3 seconds at the defaults.
			yield return new WaitForSeconds(delayAfterFinishing);
			IsAnimationInProgress = false;
			onAnimationFinished?.Invoke();
		}

		/// <summary>
		/// Reuses the caller's pooled list and clears it first, so it holds only the current page's
		/// items.
		/// </summary>
		private void CollectAndPrepareItemsOnCurrentPageForAnimation(CollectionInnerAreaUI collectionInnerAreaUI, List<EquipmentData> vestigesMasteredThisRun, List<CollectionItemUI> items) {
			items.Clear();
			collectionInnerAreaUI.GetCollectionItemUIsRequiringAnimation(vestigesMasteredThisRun, items);
			foreach (var item in items) {
				item.PrepareForAnimation();
			}
		}

		public void KillAnimation() {
			if (animationCoroutine != null) {
				StopCoroutine(animationCoroutine);
				animationCoroutine = null;
				IsAnimationInProgress = false;
			}
		}

		public bool ShouldAnimate(List<EquipmentData> vestigesMasteredThisRun) { 
			return vestigesMasteredThisRun.Count > 0;
		}

		private void OnDestroy() {
			KillAnimation();
		}
	}
}
