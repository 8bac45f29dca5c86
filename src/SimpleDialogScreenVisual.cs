/*
 * Shows a dialog with up to three buttons, a localized title, and an optional countdown and
 * spinner, framed by intro and outro videos. Set reads OpenParams to decide which buttons show,
 * size their container, label them and start either an auto-close timer or a delete countdown on
 * button 1; it then starts the intro coroutine. A button press, an escape input or an expired
 * timer goes through PreFireCloseCallback, which plays the outro and sets isClosing. Update then
 * waits until the video stops and the canvas is inactive, and only then invokes the chosen
 * callback followed by CloseCallback. Initialize must run before Set so the video helper and event
 * database are in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using LansaLix.EcsEventSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Video;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class SimpleDialogScreenVisual : BaseDialogScreenVisual
    {
        /// <summary>
        /// Chooses which button the escape inputs trigger and which button gamepad focus prefers.
        /// </summary>
        public enum EscapeHotkeyAction
        {
            Button1,
            Button2,
            Button3
        }

        public sealed class OpenParams : SimpleDialogScreen.OpenParams
        {
            public DialogType titleDialogType;
            public Action button1Callback;
            public Action button2Callback;
            public Action button3Callback;
            public Action timerExpiredCallback;
            public EscapeHotkeyAction escapeHotkeyAction;
            public bool showSpinner;
            public int timerSeconds;
            public bool showTimer;
            /// <summary>
            /// A single name and value, set as an integer variable on the title string; stringParam
            /// works the same way for a string variable.
            /// </summary>
            public (string, int)? intParam;
            public (string, string)? stringParam;
            public Dictionary<string, object> dictParams;
            /// <summary>
            /// Makes the countdown disable button 1 and count down on its label instead of closing
            /// the dialog, and hides the separate timer display.
            /// </summary>
            public bool deletePlayerFlow;
            
            // If a button type/text isn't set, buttons default to accept/decline/cancel
            public DialogOptionType button1Option = DialogOptionType.Accept;
            public DialogOptionType button2Option = DialogOptionType.Decline;
            public DialogOptionType button3Option = DialogOptionType.Cancel;

            public OpenParams() { }

            public OpenParams(DialogType dialogType)
            {
                titleDialogType = dialogType;
            }
        }

        [SerializeField]
        [Header("Video")]
        private VideoPlayer videoPlayer;
        [SerializeField]
        private CanvasGroup tweenableCanvas;
        [SerializeField]
        private Animation videoAnimation;
        [SerializeField]
        private VideoClip introVideo;
        [SerializeField]
        private EventReference introAudio;
        [SerializeField]
        private VideoClip outroVideo;
        [SerializeField]
        private EventReference outroAudio;

        [Header("Body")]
        [SerializeField]
        private LocalizeStringEvent titleLocStringEvent;
        [SerializeField]
        private LocalizeStringEvent timerLocStringEvent;
        /// <summary>
        /// Button container widths for one, two, and three buttons. Zero buttons also uses width3:
        /// for example, with showSpinner set and no callbacks, doButton1 stays false, the count is
        /// 0, and the switch falls to the default case.
        /// </summary>
        [SerializeField, Range(0, 600)]
        private float width1;
        [SerializeField, Range(0, 600)]
        private float width2;
        [SerializeField, Range(0, 600)]
        private float width3;
        [SerializeField]
        private RectTransform buttonContainerRt;
        [SerializeField]
        private ArtemisTextButton button1;
        [SerializeField]
        private ArtemisTextButton button2;
        [SerializeField]
        private ArtemisTextButton button3;
        [SerializeField]
        private Spinner spinnerCenter;

        [Header("Art")] 
        [SerializeField]
        private Color buttonDeleteDefaultColor = Color.white;
        [SerializeField]
        private Color buttonDeleteDisabledColor = Color.white;
        [SerializeField]
        private Color buttonDeletePressedColor = Color.white;
        [SerializeField]
        private Sprite buttonDeleteSprite;
        [SerializeField]
        private SpriteState buttonDeleteSpriteState;

        /// <summary>
        /// Invoked by the intro coroutine before the intro video plays and after it finishes.
        /// </summary>
        public Action OnIntroAnimationStarted;
        public Action OnIntroAnimationCompleted;
        
        /// <summary>
        /// expirationTimer closes the dialog when it runs out, while deleteTimer only re-enables
        /// button 1.
        /// </summary>
        private readonly ExpirationTimer expirationTimer = new ExpirationTimer(false);
        private readonly ExpirationTimer deleteTimer = new ExpirationTimer(false);
        private readonly VideoPlayerHelper videoPlayerHelper = new VideoPlayerHelper();

        private EscapeHotkeyAction escapeHotkeyAction = EscapeHotkeyAction.Button1;
        private Action button1Callback;
        private Action button2Callback;
        private Action button3Callback;
        private Action timerExpiredCallback;
        /// <summary>
        /// Holds the callback chosen by PreFireCloseCallback until the outro has finished.
        /// </summary>
        private Action onCloseCallback;
        private Coroutine introVideoPlayCoroutine;
        private EventDB eventDb;
        /// <summary>
        /// Set by PreFireCloseCallback and cleared by Update once the callbacks run, or by Set.
        /// While it is true, input is ignored.
        /// </summary>
        private bool isClosing;

        public override UnityEngine.UI.Selectable FirstGamepadSelectable
        {
            get
            {
                // Prefers the escape-hotkey button if it is enabled. Otherwise it returns the
                // first enabled button in the order 1, 2, 3, or null if none is enabled. For
                // example, with Button2 as the escape action and button2 disabled, button1 is
                // returned if enabled. Only the State is checked, not whether the button is
                // active.
                switch (escapeHotkeyAction)
                {
                    case EscapeHotkeyAction.Button1:
                        if (this.button1.State == GameUIButton.StateType.Enabled)
                        {
                            return this.button1.GetSelectable();
                        }
                        break;
                    case EscapeHotkeyAction.Button2:
                        if (this.button2.State == GameUIButton.StateType.Enabled)
                        {
                            return this.button2.GetSelectable();
                        }
                        break;
                    case EscapeHotkeyAction.Button3:
                        if (this.button3.State == GameUIButton.StateType.Enabled)
                        {
                            return this.button3.GetSelectable();
                        }
                        break;
                }

                if (this.button1.State == GameUIButton.StateType.Enabled)
                {
                    return this.button1.GetSelectable();
                }
                
                if (this.button2.State == GameUIButton.StateType.Enabled)
                {
                    return this.button2.GetSelectable();
                }
                
                if (this.button3.State == GameUIButton.StateType.Enabled)
                {
                    return this.button3.GetSelectable();
                }

                return null;
            }
        }

        public GameUIButton GetButton1()
        {
            return button1;
        }

        private void Update()
        {
            if (this.expirationTimer.IsTimerOn())
            {
                if (this.expirationTimer.IsTimerExpired())
                {
                    // PreFireCloseCallback stops this timer, so expiry starts the outro only once.
                    PreFireCloseCallback(timerExpiredCallback);
                }
                else
                {
                    SetTimerDisplay(this.expirationTimer.GetTimeRemainingInSecs());
                }
            }

            if (this.deleteTimer.IsTimerOn())
            {
                if (this.deleteTimer.IsTimerExpired())
                {
                    // CeilToInt(-100) is not positive, so SetTimerDisplay switches button 1's
                    // label to Delete.
                    button1.SetState(GameUIButton.StateType.Enabled);
                    SetTimerDisplay(-100, true);
                }
                else
                {
                    this.SetTimerDisplay(this.deleteTimer.GetTimeRemainingInSecs(), true);
                }
            }

            // The steps below finish a pending close: they wait while the outro plays and while
            // the canvas is still active.
            if (this.isClosing == false)
            {
                return;
            }

            if (this.videoPlayerHelper.IsPlaying())
            {
                return;
            }

            if (this.tweenableCanvas.gameObject.activeSelf)
            {
                return;
            }
            
            // Cleared before the callbacks run, so the close completes only once; the chosen
            // callback runs before the base CloseCallback.
            this.isClosing = false;
            this.onCloseCallback?.Invoke();
            this.CloseCallback?.Invoke();
        }

        public override void Initialize(EventDB setEventDb)
        {
            this.eventDb = setEventDb;
            this.videoPlayerHelper.Initialize(videoPlayer, tweenableCanvas, outroVideo);
        }
        
        protected override void OnDestroyInternal()
        {
            KillCoroutine();
            this.videoPlayerHelper.Deinitialize();
        }

        protected override void ClearInternal()
        {
            // Empties the title table and drops the callbacks and timers. Set resets button 1's
            // visuals and state before the next show.
            this.titleLocStringEvent.SetTable(string.Empty);
            this.SetButton1Callback(null);
            this.SetButton2Callback(null);
            this.SetButton3Callback(null);
            ClearTimer();
        }

        public override void Set(IScreenOpenParams screenParams)
        {
            // Params of any other type leave the dialog unchanged.
            if (TryCastScreenParams(screenParams, out OpenParams createArgs) == false)
            {
                return;
            }
            
            // With DialogType.NONE the title localization is left as it stands.
            if (createArgs.titleDialogType != DialogType.NONE)
            {
                this.SetGameStateLocType(createArgs.titleDialogType, createArgs.intParam, createArgs.stringParam, createArgs.dictParams);
            }

            this.SetButton1Callback(createArgs.button1Callback);
            this.SetButton2Callback(createArgs.button2Callback);
            this.SetButton3Callback(createArgs.button3Callback);
            this.timerExpiredCallback = createArgs.timerExpiredCallback;

            // Button 1 is forced visible when neither button 1 nor button 2 has a callback and no
            // spinner shows. For example, with only button3Callback set, buttons 1 and 3 show, so
            // width2 is used, and pressing button 1 closes with a null callback.
            bool doButton1 = createArgs.button1Callback != null;
            if (doButton1 == false && createArgs.button2Callback == null && createArgs.showSpinner == false)
            {
                doButton1 = true;
            }
            
            bool doButton2 = createArgs.button2Callback != null;
            bool doButton3 = createArgs.button3Callback != null;
            bool showTimer = createArgs.timerSeconds > 0;
            // The separate timer text is hidden in the delete flow, because the countdown appears
            // on button 1's label instead.
            bool doShowTimerDisplay = createArgs.showTimer && showTimer && !createArgs.deletePlayerFlow;
            
            int numButtonsToCreate = (doButton1 ? 1 : 0) + (doButton2 ? 1 : 0) + (doButton3 ? 1 : 0);
            float containerWidth = numButtonsToCreate switch
            {
                1 => this.width1,
                2 => this.width2,
                _ => this.width3
            };
            this.buttonContainerRt.sizeDelta = new Vector2(containerWidth, this.buttonContainerRt.sizeDelta.y);

            this.escapeHotkeyAction = createArgs.escapeHotkeyAction;
            
            // Button 1 is reset on every Set because the delete flow overrides its colors and
            // sprites and disables it.
            this.button1.ResetVisuals();
            this.button1.SetState(GameUIButton.StateType.Enabled);
            this.button1.gameObject.SetActive(doButton1);
            this.button2.gameObject.SetActive(doButton2);
            this.button3.gameObject.SetActive(doButton3);
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, this.button1, this.button2, this.button3);
            this.timerLocStringEvent.gameObject.SetActive(doShowTimerDisplay);

            if (this.button1.TryGetLabel(out _, out LocalizeStringEvent locStringEvent1))
            {
                LocalizationHelper.SetLocalization(locStringEvent1, createArgs.button1Option);    
            }
            
            if (this.button2.TryGetLabel(out _, out LocalizeStringEvent locStringEvent2))
            {
                LocalizationHelper.SetLocalization(locStringEvent2, createArgs.button2Option);
            }

            if (this.button3.TryGetLabel(out _, out LocalizeStringEvent locStringEvent3))
            {
                LocalizationHelper.SetLocalization(locStringEvent3, createArgs.button3Option);
            }
            
            // A timerSeconds of zero or less starts no timer and leaves the display hidden.
            if (showTimer)
            {
                if (createArgs.deletePlayerFlow == false)
                {
                    this.expirationTimer.StartTimer(createArgs.timerSeconds);
                    this.SetTimerDisplay(createArgs.timerSeconds);
                }
                else
                {
                    this.deleteTimer.StartTimer(createArgs.timerSeconds);
                    this.SetTimerDisplay(createArgs.timerSeconds, true);
                    // Button 1 stays disabled until deleteTimer expires. With timerSeconds 5, its
                    // label counts down from 5 to 1, then reads Delete, and the button becomes
                    // enabled.
                    this.button1.OverrideVisuals(this.buttonDeleteDefaultColor, this.buttonDeleteDefaultColor, this.buttonDeleteDefaultColor,
                        this.buttonDeleteDisabledColor, this.buttonDeletePressedColor, this.buttonDeleteSprite, this.buttonDeleteSpriteState,
                        this.buttonDeleteSprite, this.buttonDeleteSpriteState);
                    button1.SetState(GameUIButton.StateType.Disabled);
                }
            }

            this.ShowSpinner(createArgs.showSpinner);

            // Stops any intro still running from an earlier Set before a new one starts.
            KillCoroutine();
            introVideoPlayCoroutine = StartCoroutine(IntroVideoPlayCoroutine());

            // Re-arms input for the new content.
            this.isClosing = false;
        }

        private void KillCoroutine()
        {
            if (introVideoPlayCoroutine != null)
            {
                StopCoroutine(introVideoPlayCoroutine);
                introVideoPlayCoroutine = null;
            }
        }
        
        private IEnumerator IntroVideoPlayCoroutine()
        {
            this.OnIntroAnimationStarted?.Invoke();
            
            this.videoPlayerHelper.PlayVideo(this.introVideo, this.videoAnimation, "SimpleDialogScreen_Intro", eventDb, introAudio);
            // Waits first for playback to start; otherwise the second wait would pass at once,
            // before the video began, and the completion callback would fire early.
            yield return CoroutineHelper.WaitUntil(() => this.videoPlayerHelper.IsPlaying());
            yield return CoroutineHelper.WaitUntil(() => this.videoPlayerHelper.IsPlaying() == false);
            
            this.OnIntroAnimationCompleted?.Invoke();
        }

        private void SetGameStateLocType(DialogType gameStateLocType, (string, int)? intParam,  (string, string)? stringParam, Dictionary<string, object> dictParams)
        {
            LocalizationHelper.SetLocalization(this.titleLocStringEvent, gameStateLocType);

            if (intParam != null)
            {
                (string name, int value) = intParam.Value;
                LocalizationHelper.SetIntVariable(titleLocStringEvent, name, value);
            }
            
            if(stringParam != null)
            {
                (string name, string value) = stringParam.Value;
                LocalizationHelper.SetStringVariable(titleLocStringEvent, name, value);
            }

            if (dictParams != null)
            {
                LocalizationHelper.AddArgument(titleLocStringEvent, dictParams);
            }
        }

        private void SetTimerDisplay(float seconds, bool forButton1 = false)
        {
            // Rounds up so a partial second still shows: 4.2 shows 5, and 0.3 shows 1.
            int time = Mathf.CeilToInt(seconds);

            if (forButton1)
            {
                if (this.button1.TryGetLabel(out _, out LocalizeStringEvent locStringEvent))
                {
                    if (time > 0)
                    {
                        // Copies the timer text's table and entry onto button 1's label so that
                        // the countdown shows there with the same count variable.
                        locStringEvent.StringReference = new UnityEngine.Localization.LocalizedString(timerLocStringEvent.StringReference.TableReference, timerLocStringEvent.StringReference.TableEntryReference);
                        LocalizationHelper.SetIntVariable(locStringEvent, "count", time);
                    }
                    else
                    {
                        LocalizationHelper.SetLocalization(locStringEvent, DialogOptionType.Delete);
                    }

                    return;
                }
            }
            else
            {
                // The plain timer only updates the count variable; its string reference stays as
                // set on the component.
                LocalizationHelper.SetIntVariable(timerLocStringEvent, "count", time); 
            }
        }

        private void SetButton1Callback(Action callback)
        {
            this.button1Callback = callback;
        }
        
        private void SetButton2Callback(Action callback)
        {
            this.button2Callback = callback;
        }
        
        private void SetButton3Callback(Action callback)
        {
            this.button3Callback = callback;
        }

        private void ShowSpinner(bool show)
        {
            this.spinnerCenter.SetVisible(show);
        }

        private void PreFireCloseCallback(Action callback)
        {
            // Does not invoke the callback. It plays the outro, stops both timers so neither fires
            // again, and stores the callback for Update to run once the outro has finished.
            this.videoPlayerHelper.PlayVideo(this.outroVideo, this.videoAnimation, "SimpleDialogScreen_Outro", eventDb, outroAudio);
            this.expirationTimer.StopTimer();
            this.deleteTimer.StopTimer();
            this.isClosing = true;
            this.onCloseCallback = callback;
        }

        private void ClearTimer()
        {
            this.expirationTimer.StopTimer();
            this.deleteTimer.StopTimer();
            // Also drops the expiry callback, so a cleared dialog cannot fire a stale one.
            this.timerExpiredCallback = null;
        }

        public override bool ApplyScreenInputInternal(InputSignal inputSignal, EcsComponents comps)
        {
            if (this.isClosing)
            {
                return false;
            }

            // EscapeScreen or BGeneric counts as a press of the escape-hotkey button. Buttons are
            // checked in the order 1, 2, 3, and the first match starts the close.
            bool hasEscapeValue = inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric;
            if (this.button1.TryTrigger(inputSignal) || (hasEscapeValue && escapeHotkeyAction == EscapeHotkeyAction.Button1))
            {
                PreFireCloseCallback(this.button1Callback);
                return true;
            }
            
            if (this.button2.TryTrigger(inputSignal) || (hasEscapeValue && escapeHotkeyAction == EscapeHotkeyAction.Button2))
            {
                PreFireCloseCallback(this.button2Callback);
                return true;
            }

            if (this.button3.TryTrigger(inputSignal) || (hasEscapeValue && escapeHotkeyAction == EscapeHotkeyAction.Button3))
            {
                PreFireCloseCallback(this.button3Callback);
                return true;
            }

            return false;
        }
    }
}
