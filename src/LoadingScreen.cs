using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using System;

namespace LansaLix
{
    /// <summary>
    /// The attribute and GetScreenName both name the Loading screen; keep them in step.
    /// </summary>
    [ScreenName(ScreenName.Loading)]
    public sealed class LoadingScreen : BaseScreen<LoadingScreenVisual, LoadingScreen.Components>
    {
        /// <summary>
        /// Borrows a wait-list component set from the pool on init and hands it back on deinit, so
        /// every init must pair with a deinit.
        /// </summary>
        public sealed class Components : BaseScreen<LoadingScreenVisual, Components>.Components
        {
            public LoadingWaitList.Components compsWait;

            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                compsWait = ComponentsUtil.GetCompsFromPool<LoadingWaitList.Components>(appState);
            }

            public override void DeinitInternal()
            {
                ComponentsUtil.ReleaseCompsToPool(ref compsWait);
            }
        }

        //--------

        public enum DisplayStyle
        {
            NONE,
            Background,     // Small background spinner, doesn't block input, use for fast loads or loads that don't need a big spinner
            Spinner,        // Display a spinner over the scene, with background (small spinner in corner)
            Dialog,         // No spinner, shown immediately, blocks input
            FullScreen,     // No scene for a huge loading, single color background, big spinner in middle
        }

        public enum State
        {
            Hidden,             // Not visible and no input blocked
            FadingInToShow,     // Transitioning to fully show screen, blocks input
            FullyShowing,       // Screen is fully shown, blocks input
            FadingOutFromShowing, // Fading out from fully shown, blocks input
        }

        /// <summary>
        /// Default-constructed params have style NONE, which GetDesiredDisplayParams treats as
        /// "nothing asked for yet".
        /// </summary>
        public struct DisplayParams
        {
            public static float fadeTimeSecsDefault = 0.5f;
            /// <summary>
            /// Only FullScreen fades read the frame count; other styles end at once.
            /// </summary>
            public static int fadeNumExtraFramesDefault = 5;      // usually need extra frame or two to get the sprite changed in editor
            public static float spinnerDelayTimeSecsDefault = 0.0f;     // ideally just don't show it until there'd be a noticeable delay
            public static float spinnerFadeInTimeSecsDefault = 0.0f;    // but if showing it, we want to smoothly fade it in (or do entire sequence?)

            public DisplayStyle style;
            public float fadeTimeSecs;                      // FullScreen: Time to take to fade in (background before spinner)
            public int fadeNumExtraFrames;                  // FullScreen: Extra frames between final background tweener frame and when spinner is visible
            public float spinnerDelayTimeSecs;              // delay before spinner fades in or just appears if no fade in
            public float spinnerFadeInTimeSecs;             // 0 if it just appears

            public static DisplayParams CreateDefault(DisplayStyle setStyle)
            {
                return new DisplayParams
                {
                    style = setStyle,
                    fadeTimeSecs = fadeTimeSecsDefault,
                    fadeNumExtraFrames = fadeNumExtraFramesDefault,
                    spinnerDelayTimeSecs = spinnerDelayTimeSecsDefault,
                    spinnerFadeInTimeSecs = spinnerFadeInTimeSecsDefault,
                };
            }
            /// <summary>
            /// Background, Spinner and Dialog leave the fade fields at zero, as only FullScreen
            /// reads them.
            /// </summary>
            public static DisplayParams CreateBackground(float setSpinnerDelayTimeSecs)
            {
                return new DisplayParams
                {
                    style = DisplayStyle.Background,
                    spinnerDelayTimeSecs = setSpinnerDelayTimeSecs
                };
            }
            public static DisplayParams CreateSpinner(float setSpinnerDelayTimeSecs)
            {
                return new DisplayParams
                {
                    style = DisplayStyle.Spinner,
                    spinnerDelayTimeSecs = setSpinnerDelayTimeSecs
                };
            }
            public static DisplayParams CreateDialog()
            {
                return new DisplayParams
                {
                    style = DisplayStyle.Dialog
                };
            }
            public static DisplayParams CreateFullScreen(float setFadeTimeSecs, int setFadeNumExtraFrames, float setSpinnerDelayTimeSecs, float setSpinnerFadeInTimeSecs)
            {
                return new DisplayParams
                {
                    style = DisplayStyle.FullScreen,
                    fadeTimeSecs = setFadeTimeSecs,
                    fadeNumExtraFrames = setFadeNumExtraFrames,
                    spinnerDelayTimeSecs = setSpinnerDelayTimeSecs,
                    spinnerFadeInTimeSecs = setSpinnerFadeInTimeSecs
                };
            }
        }

        /// <summary>
        /// None is zero, so it only ever means "no tags"; new tags need their own bit values to
        /// combine with |=.
        /// </summary>
        [Flags]
        public enum Tags
        {
            None,
            GameStateTransition
        }

        //--------

        private int _queueModId;
        /// <summary>
        /// Last seen change ids of the queue and wait list; when both match, TryToDoNextTask
        /// returns early. Setting the queue id to -1 forces the next pass to run.
        /// </summary>
        private int _waitsModId;
        /// <summary>
        /// Built up by OR across one whole loading, sent with each fade event, and cleared only
        /// after a fade-out that finds no queued task.
        /// </summary>
        private Tags _tagsSoFarThisLoading;

        public override ScreenName GetScreenName() { return ScreenName.Loading; }
        public override string GetVisualSceneToLoad() { return LoadingScreenVisual.SceneName; }
        public override string GetVisualResourceName() { return LoadingScreenVisual.ResourceName; }

        /// <summary>
        /// Counts as open only while visible in a style that blocks input, so a Background spinner
        /// never makes the screen count as open.
        /// </summary>
        public override bool IsOpen()   // override because the definition is based on the visual's state, so we don't want the manager to return true when the visual is only in a background state
        {
            LoadingScreenVisual visual = GetVisualSpecific();
            return visual != null && visual.IsVisible() && visual.GetDisplayStyle().DoesBlockInput();
        }

        protected override void UpdateInternal(Components comps)
        {
            // Update the waits first, so if we just finished one, it can increase the amount of updates
            // (need call update on both or it will think there is still something, as it won't update the wait without a visual, and the visual won't update 
            // if nothing is in the wait list)
            comps.screens.LoadingWaits.Update(comps.compsWait);

            // Now make sure the we don't need to do anything else
            TryToDoNextTask(comps);
        }

        /// <summary>
        /// -1 never matches a real change id, so the next update redoes the full check even if
        /// nothing changed.
        /// </summary>
        private void ForceTryToDoNextTask()
        {
            _queueModId = -1;
        }

        private void TryToDoNextTask(Components comps)
        {
            // visual not created yet, or waiting for a valid assigned state
            LoadingScreenVisual visual = GetVisualSpecific();
            if (visual == null)
                return;

            // react to task or wait queue changing state
            LoadingQueue queue = comps.screens.LoadingQueue;
            LoadingWaitList waits = comps.screens.LoadingWaits;
            // Finished waits are released only while fully showing, before the change-id check, so
            // their removal changes the wait id and gets handled on this same pass.
            if (visual.GetState() == State.FullyShowing)
            {
                waits.ReleaseAllDone(comps.compsWait);
            }
            if (queue.GetModId() == _queueModId && waits.GetModId() == _waitsModId)
                return;                                                     // already handled what we need, or just changed a time that doesn't matter
            else
            {
                _queueModId = queue.GetModId();                             // save mods for next check
                _waitsModId = waits.GetModId();
            }

            // make sure the display is what it should be
            DisplayParams lastDisplayParams = visual.GetDisplayParams();
            // Tags are gathered on every changed pass, so ones added mid-loading still reach the
            // later fade events.
            DisplayParams desiredDisplayParams = GetDesiredDisplayParams(queue, waits);
            UpdateTags(queue, waits);
            switch (visual.GetState())
            {
                case State.Hidden:
                    if (HasAnyTask(queue, waits))
                    {
                        // Raised as the screen starts fading in, carrying the tags gathered so
                        // far.
                        comps.events.AddEvent(EventLoadingFadeOutStart.Create(desiredDisplayParams.style, _tagsSoFarThisLoading));
                        visual.FadeIn(desiredDisplayParams);
                    }
                    break;
                case State.FadingInToShow:
                    // A style change mid-fade first fades out; the FadingOut case or the fade-out
                    // callback then brings it back in the new style.
                    if (!HasAnyTask(queue, waits) || lastDisplayParams.style != desiredDisplayParams.style)
                        visual.FadeOut();
                    break;
                case State.FadingOutFromShowing:
                    // Same style with work still pending: fade back in without finishing the
                    // fade-out.
                    if (HasAnyTask(queue, waits) && lastDisplayParams.style == desiredDisplayParams.style)          // if same style, skip fade out, keep showing
                        visual.FadeIn(lastDisplayParams);
                    break;
                case State.FullyShowing:
                    // A task starts only once fully shown and only in the style it wants, one at a
                    // time, so a task never runs under a screen still fading or about to switch
                    // style.
                    if (!queue.HasTaskInProgress() && queue.HasNextTask() && lastDisplayParams.style == desiredDisplayParams.style)
                        queue.StartNextTask();
                    if (!HasAnyTask(queue, waits) || lastDisplayParams.style != desiredDisplayParams.style)
                        visual.FadeOut();
                    break;
                default:
                    Log.Assert(LogGroups.Engine, false);
                    break;
            }
        }

        /// <summary>
        /// The highest DisplayStyle among all tasks and waits wins, by enum order: NONE &lt;
        /// Background &lt; Spinner &lt; Dialog &lt; FullScreen. With nothing pending the default is
        /// a FullScreen.
        /// </summary>
        private DisplayParams GetDesiredDisplayParams(LoadingQueue queue, LoadingWaitList waits)
        {
            DisplayParams setParams = new DisplayParams();
            // Ties keep the first item seen, since only a strictly higher style replaces the
            // current pick.
            foreach (LoadingTask.IReadonly task in queue.EnumerateTasks(true))
            {
                if (task.GetScreenStyle() > setParams.style)
                    setParams = task.GetScreenDisplayParams();
            }
            foreach (LoadingWait.IReadonly wait in waits)
            {
                if (wait.GetScreenStyle() > setParams.style)
                    setParams = wait.GetScreenDisplayParams();
            }
            if (setParams.style == DisplayStyle.NONE)
                return DisplayParams.CreateDefault(DisplayStyle.FullScreen);
            else
                return setParams;
        }

        private void UpdateTags(LoadingQueue queue, LoadingWaitList waits)
        {
            foreach (LoadingTask.IReadonly task in queue.EnumerateTasks(true))
            {
                _tagsSoFarThisLoading |= task.GetTags();
            }
            foreach (LoadingWait.IReadonly wait in waits)
            {
                _tagsSoFarThisLoading |= wait.GetTags();
            }
        }

        /// <summary>
        /// True when the queue holds any task or the wait list is not empty.
        /// </summary>
        private bool HasAnyTask(LoadingQueue queue, LoadingWaitList waits)
        {
            return queue.HasAnyTask() || !waits.IsEmpty();
        }

        //====

        protected override void OnRegisterVisual(LoadingScreenVisual visual, Components comps)
        {
            visual.FadeInDoneCallback = () =>
            {
                // Fade callbacks come from the visual; the work is queued to run on the game
                // thread instead of in the callback itself.
                AddCallback((callbackComps) =>     // do this in the game thread
                {
                    ForceTryToDoNextTask();
                    callbackComps.events.AddEvent(EventLoadingFadeInComplete.Create(visual.GetDisplayStyle(), _tagsSoFarThisLoading));
                });
            };
            visual.FadeOutDoneCallback = () =>
            {
                AddCallback((callbackComps) =>     // do this in the game thread
                {
                    // If tasks arrived during the fade-out, skip the complete event and tag reset
                    // and reconsider, which fades in again from Hidden.
                    if (callbackComps.screens.LoadingQueue.HasAnyTask())
                    {
                        ForceTryToDoNextTask();
                    }
                    else
                    {
                        visual.OnStopDisplaying();
                        callbackComps.events.AddEvent(EventLoadingFadeOutComplete.Create(visual.GetDisplayStyle(), _tagsSoFarThisLoading ));
                        _tagsSoFarThisLoading = Tags.None;
                    }
                });
            };
        }
    }
}
