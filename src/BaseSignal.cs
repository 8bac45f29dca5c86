using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Base of the signals: listeners are called in the order they were added, from a copy of the
    /// list, so a listener may add or remove listeners while being called. A listener that
    /// throws does not stop the others; its exception goes to onException.
    /// </summary>
    public abstract class BaseSignal
    {
        public static event Action<Exception> onException;

        protected static void DispatchTo<TListener>(List<TListener> listeners, List<TListener> oneTimeListeners, Action<TListener> invoke)
            where TListener : Delegate
        {
            if (listeners.Count == 0)
            {
                return;
            }

            var listenersCopy = listeners.ToArray();
            foreach (var listener in listenersCopy)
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
                    Log.Error(LogGroups.Engine, $"Signal listener threw: {e}");
                    onException?.Invoke(e);
                }
            }
        }
    }
}
