/*
 * Waits for an EventWaitLabelDone that carries one specific label, with an optional timeout from
 * WaitForTimeout. On the first update it registers a dynamic event system named after the label
 * and subscribes it to those events. Each update scans that system's unhandled events, completes
 * on a matching label, and marks every label event handled so it is not scanned again. Removal
 * unsubscribes and unregisters the system.
 */
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public class WaitForLabelDone : WaitForTimeout
    {
        public enum Label
        {
            None = 0,
            ConnectToWorld,
            DeckEditSubmit,
            GamePlacementAborted,
            GameSessionReserved,
            PartyVoteStarted,
            PartyVoteCast,
            TransitionVisuals,
            BuySeasonPassComplete,
	        CodeRedeemComplete,
            SeasonPassChangeComplete,
            NameChangeComplete,
        }

        private Label _label;
        
        /// <summary>
        /// Stays NONE until the first update registers the system.
        /// </summary>
        private SystemId _dynamicSystemId = SystemId.NONE;

        public WaitForLabelDone(Label label, float timeoutSecs, LoadingScreen.DisplayParams screenStyle, LoadingWait.DoneCallback doneCallback = null)
            : base(timeoutSecs, LoadingScreen.Tags.None, screenStyle, doneCallback)
        {
            _label = label;
        }
        
        public WaitForLabelDone(Label label, float timeoutSecs, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(label, timeoutSecs, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }
        
        /// <summary>
        /// Passes a timeout of 0, which WaitForTimeout treats as no timeout, so only the label can
        /// end this wait.
        /// </summary>
        public WaitForLabelDone(Label label, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(label, 0f, doneCallback, screenStyle)
        {
        }

        protected override void StartInternal(LoadingWaitList.Components comps)
        {
            _dynamicSystemId = comps.events.RegisterDynamicSystem($"WaitForLabelDone-{_label}");
            comps.events.Subscribe<EventWaitLabelDone>(_dynamicSystemId);
            // The base call arms the timeout right after the subscription exists, so both begin on
            // the same update.
            base.StartInternal(comps);
        }

        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            foreach (var evt in comps.events.GetEventDB().GetUnhandledEventsForSystem(_dynamicSystemId, comps.events))
            {
                if (evt is EventWaitLabelDone waitLabelDoneEvent)
                {
                    if (waitLabelDoneEvent.GetLabel() == _label)
                        SetDone();

                    // Non-matching label events are marked handled too, against this system's id,
                    // so each event is examined once by this wait.
                    evt.SetHandledBy(_dynamicSystemId);
                }
            }
            // Runs after the event scan, so a label arriving on the same update as the deadline
            // leaves the wait done with IsTimeout false.
            base.UpdateInternal(comps);
        }

        protected override void OnRemovedInternal(LoadingWaitList.Components comps)
        {
            comps.events.Unsubscribe<EventWaitLabelDone>(_dynamicSystemId);
            comps.events.UnregisterDynamicSystem(_dynamicSystemId);
        }

        public override string ToString() => $"{base.ToString()} [{_label}]";
    }
}
