/*
 * Renders the loading screen and runs its show/hide state machine. FadeIn and FadeOut set the
 * state, hide everything and then dispatch by display style to a handler that either finishes at
 * once or tweens the full-screen canvas group. OnFadeInDone and OnFadeOutDone set FullyShowing or
 * Hidden and invoke the done callbacks that LoadingScreen registers. The tweens advance from
 * Update, and because both fades begin with HideAll, a new fade cancels one in progress. Start
 * also kicks off an addressable shader load.
 */
using LansaLix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace LansaLix
{
    public sealed class LoadingScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = nameof(LoadingScreenVisual);
        public const string SceneName = "LoadingScreen";

        [SerializeField] private CanvasGroup fullScreenCanvasGroup = null;
        [SerializeField] private GameObject fullScreenArt = null;
        [SerializeField] private Spinner spinnerForeground = null;
        [SerializeField] private Spinner spinnerBackground = null;
        [SerializeField] private Spinner spinnerFullScreen = null;
        [SerializeField] private AssetLabelReference addressableLabelShaders;

        /// <summary>
        /// This defaults to full-screen parameters, so a FadeOut before any FadeIn takes the
        /// full-screen path.
        /// </summary>
        private LoadingScreen.DisplayParams _style = LoadingScreen.DisplayParams.CreateDefault(LoadingScreen.DisplayStyle.FullScreen);
        private LoadingScreen.State _state = LoadingScreen.State.Hidden;
        private readonly SimpleTween _fadeTweener = new SimpleTween();
        private readonly SimpleTween _spinnerDelay = new SimpleTween();
        private readonly SimpleTween _spinnerFadeIn = new SimpleTween();
        /// <summary>
        /// This is non-null only while a full-screen fade-out is waiting out its extra frames;
        /// KillTween stops it and clears it.
        /// </summary>
        private DelayForFrames _fadeOutDelay = null;
        private float _timeBeginLoading;

        private const bool SHOW_SCREEN_ART = true;
        private const int DEFAULT_NUM_EXTRA_FRAMES = 5;
        private const int defaultLayer = 0; // Default
        private int characterPreviewLayer;

        public Action FadeInDoneCallback { get; set; }
        public Action FadeOutDoneCallback { get; set; }

        void Awake()
        {
            characterPreviewLayer = UnityEngine.LayerMask.NameToLayer("CharacterPreview");
            HideAll();
            // Alpha starts at 0, so the first full-screen fade-in starts from transparent and runs
            // its full duration.
            fullScreenCanvasGroup.alpha = 0.0f;
        }

        protected override void StartInternal()
        {
            StartCoroutine(LoadEquipmentShaders());
        }

        private IEnumerator LoadEquipmentShaders()
        {
            // The two yields push the shader load two frames past StartInternal.
            yield return null;
            yield return null;
            Addressables.LoadAssetsAsync<Shader>(addressableLabelShaders, shader => { });
        }

        protected override void OnDestroyInternal()
        {
            KillTween();
        }

        public override string GetResourceName() { return ResourceName; }

        public LoadingScreen.State GetState() { return _state; }

        public LoadingScreen.DisplayStyle GetDisplayStyle() { return _style.style; }

        public LoadingScreen.DisplayParams GetDisplayParams() { return _style; }

        public override bool IsVisible()
        {
            return GetState() != LoadingScreen.State.Hidden;
        }

        public override void SetVisible(bool visible)
        {
            // just ignore, we don't send the message (the base screen need to close visuals thru the screen manager)
        }

        void Update()
        {
            // Fades progress only through these calls, so they advance only while this component
            // is updating.
            _fadeTweener.Update();
            _spinnerDelay.Update();
            _spinnerFadeIn.Update();
        }

        //---

        public void FadeIn(LoadingScreen.DisplayParams style)
        {
            HideAll();

            _state = LoadingScreen.State.FadingInToShow;
            _style = style;

            LogState();
            // NONE has no entry, so passing it makes the indexer throw KeyNotFoundException.
            // LoadingScreen maps NONE to a default FullScreen style before calling.
            FadeInAction[_style.style].Invoke();
        }

        Dictionary<LoadingScreen.DisplayStyle, Action> _fadeInAction;
        Dictionary<LoadingScreen.DisplayStyle, Action> FadeInAction
        {
            get
            {
                // The table is built once, on first access, since ??= assigns only while the field
                // is null.
                _fadeInAction ??= new()
                {
                    { LoadingScreen.DisplayStyle.Background, FadeInSpinner },
                    { LoadingScreen.DisplayStyle.Spinner, FadeInSpinner },
                    { LoadingScreen.DisplayStyle.Dialog, FadeInImmediate },
                    { LoadingScreen.DisplayStyle.FullScreen, FadeInFullScreen },
                };

                return _fadeInAction;
            }
        }

        private void FadeInImmediate()
        {
            // Dialog has no animation and reaches FullyShowing within the FadeIn call.
            OnFadeInDone();
        }

        private void FadeInFullScreen()
        {
            // The art shows from the start only if the canvas is already almost opaque, as when
            // this fade-in interrupts a full-screen fade-out that has barely begun.
            fullScreenArt.SetActive(fullScreenCanvasGroup.alpha > 0.99f);
            fullScreenCanvasGroup.gameObject.SetActive(true);

            // The fade resumes from the current alpha: the inverse ease turns alpha back into
            // tween progress, and only the remaining share of the time is used. With fadeTimeSecs
            // 0.5 and progress 0.6, it runs 0.5 × 0.4 = 0.2 s. The 0.01 floor keeps an
            // already-opaque canvas from getting zero duration.
            float curProgress = CoreUtil.TweenEaseOutQuartInverse(fullScreenCanvasGroup.alpha);
            float timeToRun = Mathf.Max(0.01f, _style.fadeTimeSecs * (1.0f - curProgress));
            _fadeTweener.Start(curProgress, 1.0f, timeToRun, (progressCur) =>
            {
                fullScreenCanvasGroup.alpha = CoreUtil.TweenEaseOutQuart(progressCur);
            },
            () =>
            {
                fullScreenArt.SetActive(true);
                StartSpinner(spinnerFullScreen);
                OnFadeInDone();
            });
        }

        private void FadeInSpinner()
        {
            // Spinner style uses the foreground spinner, and Background style uses the background
            // one.
            Spinner spinnerForDisplay = _style.style == LoadingScreen.DisplayStyle.Spinner ? spinnerForeground : spinnerBackground;
            StartSpinner(spinnerForDisplay);

            // Spinner styles report fully shown at once; any configured delay or fade-in is left
            // to the Spinner itself.
            OnFadeInDone();
        }

        private void OnFadeInDone()
        {
            _state = LoadingScreen.State.FullyShowing;
            LogState();

            // This is the start time that FadeOut logs the loading duration against.
            _timeBeginLoading = ReplaySystem.UnityTime.Time.realtimeSinceStartup;

            FadeInDoneCallback?.Invoke();
        }

        //---

        public void FadeOut()
        {
            HideAll();

            _state = LoadingScreen.State.FadingOutFromShowing;
            LogState();

            Log.Info(LogGroups.AssetLoading, $"LoadingScreen: Loading time {(ReplaySystem.UnityTime.Time.realtimeSinceStartup - _timeBeginLoading).ToString("f1")}s");

            FadeOutAction[_style.style].Invoke();
        }

        Dictionary<LoadingScreen.DisplayStyle, Action> _fadeOutAction;
        Dictionary<LoadingScreen.DisplayStyle, Action> FadeOutAction
        {
            get
            {
                _fadeOutAction ??= new()
                {
                    { LoadingScreen.DisplayStyle.Background, FadeOutImmediate },
                    { LoadingScreen.DisplayStyle.Spinner, FadeOutImmediate },
                    { LoadingScreen.DisplayStyle.Dialog, FadeOutImmediate },
                    { LoadingScreen.DisplayStyle.FullScreen, FadeOutFullScreen },
                };

                return _fadeOutAction;
            }
        }

        private void FadeOutImmediate()
        {
            OnFadeOutDone();
        }


        private void FadeOutFullScreen()
        {
            fullScreenArt.SetActive(fullScreenCanvasGroup.alpha > 0.99f);
            fullScreenCanvasGroup.gameObject.SetActive(true);

            // Negative frame counts are clamped to 0, which starts the fade with no extra frames.
            int numExtraFrames = Math.Max(0, _style.fadeNumExtraFrames);
            _fadeOutDelay = DelayForFrames.Start(numExtraFrames, () =>                  // delay the actual fade start by some frames, since the background color change may not actually happen before unity does another render!
            {
                _fadeOutDelay = null;
                // The art is hidden before the alpha fade, so only the plain background fades out.
                fullScreenArt.SetActive(false);

                float curProgress = CoreUtil.TweenEaseOutQuartInverse(fullScreenCanvasGroup.alpha);
                // The duration scales with how far the fade-in got. With fadeTimeSecs 0.5, fading
                // from progress 1 takes 0.5 s and fading from 0.3 takes 0.15 s.
                float timeToRun = Mathf.Max(0.01f, _style.fadeTimeSecs * curProgress);
                _fadeTweener.Start(curProgress, 0.0f, timeToRun, (progressCur) =>
                {
                    fullScreenCanvasGroup.alpha = CoreUtil.TweenEaseOutQuart(progressCur);
                },
                () =>
                {
                    OnFadeOutDone();
                });
            });
        }

        //---

        private void OnFadeOutDone()
        {
            _state = LoadingScreen.State.Hidden;
            LogState();
            // This also deactivates the canvas group once its alpha has reached 0.
            HideAll();

            FadeOutDoneCallback?.Invoke();
        }

        //---

        private void StartSpinner(Spinner spinner)
        {
            spinner.SetDelayBeforeShowingSecs(_style.spinnerDelayTimeSecs);
            // The fade-in time becomes a per-second speed, so 0.25 s gives 4. Zero or negative
            // time gives 9999, which makes the spinner appear effectively at once.
            spinner.SetFadeInSpeed(_style.spinnerFadeInTimeSecs > 0.0f ? 1.0f / _style.spinnerFadeInTimeSecs : 9999.0f);
            spinner.SetVisible(true);
        }

        public void OnStopDisplaying()
        {
        }

        private void KillTween()
        {
            _fadeTweener.Stop(false);
            _spinnerDelay.Stop(false);
            _spinnerFadeIn.Stop(false);
            if (_fadeOutDelay != null)
            {
                _fadeOutDelay.Stop();
                _fadeOutDelay = null;
            }
        }

        /// <summary>
        /// This runs at the start of every FadeIn and FadeOut and again when a fade-out ends, so
        /// each transition starts from a blank screen with no running tween or pending frame delay.
        /// </summary>
        private void HideAll()
        {
            KillTween();
            fullScreenCanvasGroup.gameObject.SetActive(false);
            fullScreenArt.SetActive(false);
            spinnerForeground.SetVisible(false);
            spinnerBackground.SetVisible(false);
            spinnerFullScreen.SetVisible(false);
        }

        //

        private void LogState()
        {
        }
    }
}
