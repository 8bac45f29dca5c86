using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Holds onException, where every signal reports a listener that threw.
    /// </summary>
    public abstract class BaseSignal
    {
        public static event Action<Exception> onException;

        protected static void ReportException(Exception e)
        {
            Log.Error(LogGroups.Engine, $"Signal listener threw: {e}");
            onException?.Invoke(e);
        }
    }

    /// <summary>
    /// Listeners are called in the order they were added, from a copy of the list, so a listener
    /// may add or remove listeners while being called. A listener that throws does not stop the
    /// others.
    /// </summary>
    public abstract class BaseSignal<TListener> : BaseSignal
        where TListener : Delegate
    {
        private readonly List<TListener> listeners = new List<TListener>();
        private readonly List<TListener> oneTimeListeners = new List<TListener>();

        public int Count => listeners.Count;

        public void AddListener(TListener listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// The listener is removed before its first call.
        /// </summary>
        public void AddOneTimeListener(TListener listener)
        {
            listeners.Add(listener);
            oneTimeListeners.Add(listener);
        }

        public void RemoveListener(TListener listener)
        {
            listeners.Remove(listener);
            oneTimeListeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
            oneTimeListeners.Clear();
        }

        protected void DispatchToListeners(Action<TListener> invoke)
        {
            if (listeners.Count == 0)
            {
                return;
            }

            foreach (var listener in listeners.ToArray())
            {
                if (oneTimeListeners.Remove(listener))
                {
                    listeners.Remove(listener);
                }

                try
                {
                    invoke(listener);
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }
    }
}
