/*
 * Works like the single-label wait but finishes when an EventWaitLabelDone carries any of several
 * labels, with an optional timeout. Its dynamic system is named from all the labels joined by
 * dashes; for example, ConnectToWorld and PartyVoteCast give
 * "WaitForLabelDone-ConnectToWorld-PartyVoteCast". Each update marks every label event handled and
 * completes on one whose label is in the list.
 */
using System;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public class WaitForLabelDoneAny : WaitForTimeout
    {
        private WaitForLabelDone.Label[] _labels;
        
        private SystemId _dynamicSystemId = SystemId.NONE;

        public WaitForLabelDoneAny(
            WaitForLabelDone.Label[] labels,
            float timeoutSecs,
            LoadingScreen.DisplayParams screenStyle,
            LoadingWait.DoneCallback doneCallback = null)
            : base(timeoutSecs, LoadingScreen.Tags.None, screenStyle, doneCallback)
        {
            _labels = labels;
        }
        
        public WaitForLabelDoneAny(WaitForLabelDone.Label[] labels, float timeoutSecs, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(labels, timeoutSecs, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }
        
        public WaitForLabelDoneAny(WaitForLabelDone.Label[] labels, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(labels, 0f, doneCallback, screenStyle)
        {
        }

        protected override void StartInternal(LoadingWaitList.Components comps)
        {
            _dynamicSystemId = comps.events.RegisterDynamicSystem("WaitForLabelDone-" + string.Join("-", _labels));
            comps.events.Subscribe<EventWaitLabelDone>(_dynamicSystemId);
            base.StartInternal(comps);
        }

        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            foreach (var evt in comps.events.GetEventDB().GetUnhandledEventsForSystem(_dynamicSystemId, comps.events))
            {
                if (evt is EventWaitLabelDone waitLabelDoneEvent)
                {
                    // A linear search of the array; an empty array never matches, so then only the
                    // timeout can end the wait.
                    if (Array.IndexOf(_labels, waitLabelDoneEvent.GetLabel()) > -1)
                        SetDone();

                    evt.SetHandledBy(_dynamicSystemId);
                }
            }
            // The base timeout check follows the scan, so a match on this update is not reported
            // as a timeout.
            base.UpdateInternal(comps);
        }

        protected override void OnRemovedInternal(LoadingWaitList.Components comps)
        {
            comps.events.Unsubscribe<EventWaitLabelDone>(_dynamicSystemId);
            comps.events.UnregisterDynamicSystem(_dynamicSystemId);
        }

        public override string ToString() => base.ToString() + " [" + string.Join(", ", _labels) + "]";
    }
}
