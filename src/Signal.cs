/*
 * Typed front ends over BaseSignal for zero, one, two and four arguments. Each Dispatch captures
 * its arguments in a lambda that invokes one listener with them and hands that lambda to the base
 * class's DispatchToListeners.
 */
using System;

namespace LansaLix
{
    public sealed class Signal : BaseSignal<Action>
    {
        public void Dispatch()
        {
            // A new closure is created on every Dispatch.
            DispatchToListeners(listener => listener());
        }
    }

    public sealed class Signal<T> : BaseSignal<Action<T>>
    {
        public void Dispatch(T arg)
        {
            DispatchToListeners(listener => listener(arg));
        }
    }

    public sealed class Signal<T1, T2> : BaseSignal<Action<T1, T2>>
    {
        public void Dispatch(T1 arg1, T2 arg2)
        {
            DispatchToListeners(listener => listener(arg1, arg2));
        }
    }

    public sealed class Signal<T1, T2, T3, T4> : BaseSignal<Action<T1, T2, T3, T4>>
    {
        public void Dispatch(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            DispatchToListeners(listener => listener(arg1, arg2, arg3, arg4));
        }
    }
}
