/*
 * Holds the active loading waits and drives them. Each Update advances every wait and fires the
 * done callback once for each wait that has just finished. When built with removeWaitsImmediately,
 * it then releases finished waits; otherwise the owner must call ReleaseAllDone. A counter rises
 * on every add, removal and clear, so readers detect changes by comparing GetModId values.
 * Components carries the application and event-system state that every wait receives.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.EcsEventSystem;

namespace LansaLix
{
    public sealed class LoadingWaitList : LoadingWaitList.IReadonly
    {
        public sealed class Components : EcsComponents
        {
            public ClientApplicationState.IReadonly appState = null;
            public EventSystemState events = null;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                this.appState = appState;
                events = appState.EventSystemState;
            }
        }

        public interface IReadonly : IEnumerable<LoadingWait.IReadonly>
        {
            int GetModId();
            bool IsEmpty();
        }

        private List<LoadingWait> _waits = new List<LoadingWait>();
        private bool _removeWaitsImmediately = true;
        private string _debugDesc;
        /// <summary>
        /// Starts at 1 and is incremented on each change, so a changed value means the list
        /// contents changed.
        /// </summary>
        private int _modifiedId = 1;

        public LoadingWaitList(string debugDesc, bool removeWaitsImmediately = true)
        {
            _removeWaitsImmediately = removeWaitsImmediately;
            _debugDesc = debugDesc;
        }

        public int GetModId() => _modifiedId;
        public bool IsEmpty() => _waits.Count == 0;

        public void AddWait(LoadingWait wait)
        {
            Log.Assert(LogGroups.Engine, wait != null);

            if (wait == null)
            {
                return;
            }
            
            _waits.Add(wait);
            _modifiedId++;
            
            Log.Info(LogGroups.Engine, $"{_debugDesc} Wait added: {wait}");
        }

        public void Update(Components comps)
        {
            // Waits must not add to this list from their updates or done callbacks, since
            // modifying the list during this foreach throws.
            foreach (var wait in _waits)
            {
                wait.Update(comps);

                if (wait.IsDone() && !wait.HasCalledDoneCallback())
                {
                    wait.OnDone(comps, wait.IsTimeout(), wait.GetTimeoutSecs());
                    Log.Info(LogGroups.Engine, $"{_debugDesc} Wait Done: {wait}");
                }
            }

            if (_removeWaitsImmediately)
                ReleaseAllDone(comps);
        }

        public void ReleaseAllDone(Components comps)
        {
            // Walks backwards so RemoveAt does not shift the indices still to be visited. Only
            // waits whose callback has already fired are removed, and each removal bumps the
            // counter.
            for (var i = _waits.Count - 1; i >= 0; --i)
            {
                if (_waits[i].IsDone() && _waits[i].HasCalledDoneCallback())
                {
                    _waits[i].OnRemoved(comps);
                    _waits.RemoveAt(i);
                    _modifiedId++;
                }
            }
        }

        /// <summary>
        /// OnRemoved runs for every wait, finished or not, so subclasses can unsubscribe or stop
        /// coroutines. Done callbacks are not invoked here.
        /// </summary>
        public void Clear(Components comps)
        {
            foreach (var wait in _waits)
                wait.OnRemoved(comps);

            _waits.Clear();
            _modifiedId++;
        }

        /// <summary>
        /// Exposes waits only through the read-only interface, so callers can inspect them but not
        /// drive them.
        /// </summary>
        public IEnumerator<LoadingWait.IReadonly> GetEnumerator()
        {
            for (int i = 0; i < _waits.Count; ++i)
                yield return _waits[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
