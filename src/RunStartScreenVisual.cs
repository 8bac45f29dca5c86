/*
 * Shows the run-start panel, which holds a title, the run's rank and one effect row for each
 * helper data of the chosen run, then fades the panel in. Initialize must run first: it stores the
 * player handle and localization state that both setters need, and it hides the panel and every
 * row. SetRankedRun or SetDailyChallenge then fills up to effectDisplays.Count rows, shrinks the
 * background to fit and starts AnimateIn, which raises OnIntroAnimationCompleted when the fade
 * ends. ApplyScreenInput reports a close-button press through OnCloseSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using LansaLix.UI;

namespace LansaLix
{
    public sealed class RunStartScreenVisual : BaseScreenVisual
    {
        public const string SceneName = "RunStart";
        public const string ResourceName = "RunStartScreenVisual";

        [SerializeField]
        private RunTypeVisualData runTypeVisualData;

        [SerializeField]
        private GameUIButton closeButton;

        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Wait before the fade starts, in seconds; AnimateIn holds alpha at 0 for this long.
        /// </summary>
        [Range(0f, 2f)]
        [SerializeField]
        private float introDelayTime;

        /// <summary>
        /// Length of the alpha fade from 0 to 1 that follows introDelayTime.
        /// </summary>
        [SerializeField]
        [Range(0f, 2f)]
        private float fadeInTime;

        [SerializeField]
        private LocalizeStringEvent titleLocEvent;

        [SerializeField]
        private RunRankUI runRankUI;

        /// <summary>
        /// Fixed pool of rows, so helper data beyond this count is never shown.
        /// </summary>
        [SerializeField]
        private List<RunStartScreenEffectDisplayUI> effectDisplays = new();

        /// <summary>
        /// Height taken off the background for each row in the pool that stays unused.
        /// </summary>
        [Range(0f, 100f)]
        [SerializeField]
        private float displayHeight = 87f;

        [SerializeField]
        private RectTransform backgroundRt;

        /// <summary>
        /// Stays InvalidEntity until Initialize, and this stored handle is what the setters pass to
        /// the rows and contexts.
        /// </summary>
        private EntityHandle playerEntityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Null until Initialize; while it is null, both setters return without changing anything.
        /// </summary>
        private LocalizationSystem.State.IReadonly localizationRo;
        /// <summary>
        /// Kept so that KillAnimation can stop the fade when the object is destroyed.
        /// </summary>
        private Coroutine introAnimationCoroutine;

        /// <summary>
        /// Raised only after a full fade, so it never fires when a setter returns early and starts
        /// no coroutine.
        /// </summary>
        public Action OnIntroAnimationCompleted;
        public Action OnCloseSelected;

        public override string GetResourceName() => ResourceName;

        public override Selectable FirstGamepadSelectable => closeButton.GetSelectable();

        public void Initialize(
            EntityHandle setPlayerEntityHandle,
            ClientAssetDB setClientAssetDb,
            EventDB setEventDb,
            LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            playerEntityHandle = setPlayerEntityHandle;
            localizationRo = setLocalizationRo;
            // Each row gets its dependencies once here, and the setters later only clear and
            // refill the rows.
            foreach (var effectDisplay in effectDisplays)
            {
                effectDisplay.Initialize(setPlayerEntityHandle, setClientAssetDb, setEventDb);
                effectDisplay.Clear();
                effectDisplay.gameObject.SetActive(false);
            }
            SetVisible(false); // Panel will IMMEDIATELY start visible otherwise
        }

        protected override void OnDestroyInternal() => KillAnimation();

        public void SetRankedRun(
            DifficultyTierData difficultyTierData,
            ChallengeRunData optionalChallengeRunData,
            WorldState.IReadonly worldStateRo,
            SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (localizationRo == null)
            {
                return;
            }
            // The title is hidden first so that it stays hidden when the run type has no visual
            // entry.
            titleLocEvent.gameObject.SetActive(false);
            // The flag is true only when a challenge is supplied and its Guid differs from this
            // fixed value; with no challenge, the flag is false.
            if (runTypeVisualData.TryGetEntryForRunType(RunType.Ranked, optionalChallengeRunData != null && optionalChallengeRunData.Guid != "K7Lj5nIH", out var runTypeVisualEntry))
            {
                titleLocEvent.gameObject.SetActive(true);
                titleLocEvent.StringReference = runTypeVisualEntry.TitleLocString;
            }
            runRankUI.Set(difficultyTierData, optionalChallengeRunData);
            // Every row is reset before refilling, so rows left over from a longer earlier list do
            // not stay visible.
            foreach (var effectDisplay in effectDisplays)
            {
                effectDisplay.Clear();
                effectDisplay.gameObject.SetActive(false);
            }
            var context = new GenericLocalizationContext(
                playerEntityHandle,
                DamagePreviewType.StageMutator,
                worldStateRo,
                assetLibrary);
            // A challenge's helper data takes precedence over the difficulty tier's.
            var helperDatas = optionalChallengeRunData?.HelperDatas ?? difficultyTierData.HelperDatas;
            // Extra entries are dropped: with 7 helper data and 5 rows, only the first 5 are
            // shown.
            var activeCount = Mathf.Min(helperDatas.Count, effectDisplays.Count);
            for (int i = 0; i < activeCount; i++)
            {
                var effectDisplay = effectDisplays[i];
                var helperData = helperDatas[i];
                effectDisplay.gameObject.SetActive(true);
                effectDisplay.Set(
                    playerEntityHandle,
                    helperData,
                    localizationRo,
                    context,
                    worldStateRo,
                    assetLibrary);
            }
            // With no rows to show, the panel stays hidden from Initialize and no fade starts.
            if (activeCount <= 0)
            {
                return;
            }
            // The background shrinks by displayHeight for each unused row: with 5 rows, 2 of them
            // active and displayHeight 87, the height is 1080 - 3 * 87 = 819.
            var height = 1080f - (effectDisplays.Count - activeCount) * displayHeight;
            backgroundRt.sizeDelta = new Vector2(backgroundRt.sizeDelta.x, height);
            SetVisible(true);
            introAnimationCoroutine = StartCoroutine(AnimateIn());
        }

        /// <summary>
        /// Follows the same flow as SetRankedRun, but the rows come from the daily challenge's
        /// stage mutators, no title is shown and the rank UI takes its daily-challenge form.
        /// </summary>
        public void SetDailyChallenge(
            ActiveDailyChallengeWrapper dailyChallengeWrapper,
            WorldState.IReadonly worldStateRo,
            SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (localizationRo == null)
            {
                return;
            }
            titleLocEvent.gameObject.SetActive(false);
            runRankUI.SetDailyChallenge();
            foreach (var effectDisplay in effectDisplays)
            {
                effectDisplay.Clear();
                effectDisplay.gameObject.SetActive(false);
            }
            var context = new GenericLocalizationContext(
                playerEntityHandle,
                DamagePreviewType.StageMutator,
                worldStateRo,
                assetLibrary);
            var activeCount = Mathf.Min(dailyChallengeWrapper.StageMutators.Count, effectDisplays.Count);
            for (int i = 0; i < activeCount; i++)
            {
                var effectDisplay = effectDisplays[i];
                var helperData = dailyChallengeWrapper.StageMutators[i].HelperData;
                effectDisplay.gameObject.SetActive(true);
                effectDisplay.Set(
                    playerEntityHandle,
                    helperData,
                    localizationRo,
                    context,
                    worldStateRo,
                    assetLibrary);
            }
            if (activeCount <= 0)
            {
                return;
            }
            var height = 1080f - (effectDisplays.Count - activeCount) * displayHeight;
            backgroundRt.sizeDelta = new Vector2(backgroundRt.sizeDelta.x, height);
            SetVisible(true);
            introAnimationCoroutine = StartCoroutine(AnimateIn());
        }

        private IEnumerator AnimateIn()
        {
            // Alpha is zeroed before the delay so the panel, which the caller has already made
            // visible, shows nothing during introDelayTime.
            canvasGroup.alpha = 0f;
            yield return CoroutineHelper.WaitForSeconds(introDelayTime);
            // The value passed to the callback is written straight into alpha over fadeInTime.
            yield return CoroutineHelper.WaitForSeconds(fadeInTime, t => canvasGroup.alpha = t);
            OnIntroAnimationCompleted?.Invoke();
        }

        private void KillAnimation()
        {
            // Clearing the field after stopping the coroutine makes a second call do nothing.
            if (introAnimationCoroutine != null)
            {
                StopCoroutine(introAnimationCoroutine);
                introAnimationCoroutine = null;
            }
        }

        /// <summary>
        /// Returns true only when the close button consumes the signal, so the caller can tell
        /// whether the input was handled; comps is not used.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps = null)
        {
            if (closeButton.TryTrigger(inputSignal))
            {
                OnCloseSelected?.Invoke();
                return true;
            }
            return false;
        }
    }
}
