using System;
using System.Collections.Generic;

namespace LansaLix
{
    public sealed class Signal : BaseSignal
    {
        private readonly List<Action> listeners = new List<Action>();
        private readonly List<Action> oneTimeListeners = new List<Action>();

        public int Count => listeners.Count;

        public void AddListener(Action listener)
        {
            listeners.Add(listener);
        }

        /// <summary>
        /// The listener is removed before its first call.
        /// </summary>
        public void AddOneTimeListener(Action listener)
        {
            listeners.Add(listener);
            oneTimeListeners.Add(listener);
        }

        public void RemoveListener(Action listener)
        {
            listeners.Remove(listener);
            oneTimeListeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
            oneTimeListeners.Clear();
        }

        public void Dispatch()
        {
            DispatchTo(listeners, oneTimeListeners, listener => listener());
        }
    }

    public sealed class Signal<T> : BaseSignal
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();
        private readonly List<Action<T>> oneTimeListeners = new List<Action<T>>();

        public int Count => listeners.Count;

        public void AddListener(Action<T> listener)
        {
            listeners.Add(listener);
        }

        public void AddOneTimeListener(Action<T> listener)
        {
            listeners.Add(listener);
            oneTimeListeners.Add(listener);
        }

        public void RemoveListener(Action<T> listener)
        {
            listeners.Remove(listener);
            oneTimeListeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
            oneTimeListeners.Clear();
        }

        public void Dispatch(T arg)
        {
            DispatchTo(listeners, oneTimeListeners, listener => listener(arg));
        }
    }

    public sealed class Signal<T1, T2> : BaseSignal
    {
        private readonly List<Action<T1, T2>> listeners = new List<Action<T1, T2>>();
        private readonly List<Action<T1, T2>> oneTimeListeners = new List<Action<T1, T2>>();

        public int Count => listeners.Count;

        public void AddListener(Action<T1, T2> listener)
        {
            listeners.Add(listener);
        }

        public void AddOneTimeListener(Action<T1, T2> listener)
        {
            listeners.Add(listener);
            oneTimeListeners.Add(listener);
        }

        public void RemoveListener(Action<T1, T2> listener)
        {
            listeners.Remove(listener);
            oneTimeListeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
            oneTimeListeners.Clear();
        }

        public void Dispatch(T1 arg1, T2 arg2)
        {
            DispatchTo(listeners, oneTimeListeners, listener => listener(arg1, arg2));
        }
    }

    public sealed class Signal<T1, T2, T3, T4> : BaseSignal
    {
        private readonly List<Action<T1, T2, T3, T4>> listeners = new List<Action<T1, T2, T3, T4>>();
        private readonly List<Action<T1, T2, T3, T4>> oneTimeListeners = new List<Action<T1, T2, T3, T4>>();

        public int Count => listeners.Count;

        public void AddListener(Action<T1, T2, T3, T4> listener)
        {
            listeners.Add(listener);
        }

        public void AddOneTimeListener(Action<T1, T2, T3, T4> listener)
        {
            listeners.Add(listener);
            oneTimeListeners.Add(listener);
        }

        public void RemoveListener(Action<T1, T2, T3, T4> listener)
        {
            listeners.Remove(listener);
            oneTimeListeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
            oneTimeListeners.Clear();
        }

        public void Dispatch(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            DispatchTo(listeners, oneTimeListeners, listener => listener(arg1, arg2, arg3, arg4));
        }
    }
}
