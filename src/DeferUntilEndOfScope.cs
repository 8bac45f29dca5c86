/*
 * Runs a stored action when the value is disposed, so a using statement can schedule cleanup for
 * the end of its block. The non-generic struct holds a bare Action. The generic variants also
 * store one to three arguments when built and pass them to the action in Dispose, so a caller can
 * supply a lambda plus its state instead of a closure. The static Create overloads on the
 * non-generic type infer the generic arguments, so callers need not spell them out.
 */
using System;

namespace LansaLix
{
    public struct DeferUntilEndOfScope : IDisposable
    {
        /// <summary>
        /// A null action makes Dispose throw NullReferenceException, and so does a
        /// default(DeferUntilEndOfScope) instance, because its action is null.
        /// </summary>
        private Action actionToDefer;

        public DeferUntilEndOfScope(Action setActionToDefer)
        {
            actionToDefer = setActionToDefer;
        }

        public static DeferUntilEndOfScope Create(Action setActionToDefer)
        {
            return new DeferUntilEndOfScope(setActionToDefer);
        }

        public static DeferUntilEndOfScope<TParam1> Create<TParam1>(TParam1 setParam1,
            Action<TParam1> setActionToDefer)
        {
            return new DeferUntilEndOfScope<TParam1>(setParam1, setActionToDefer);
        }

        public static DeferUntilEndOfScope<TParam1, TParam2> Create<TParam1, TParam2>(TParam1 setParam1,
            TParam2 setParam2, Action<TParam1, TParam2> setActionToDefer)
        {
            return new DeferUntilEndOfScope<TParam1, TParam2>(setParam1, setParam2, setActionToDefer);
        }

        public static DeferUntilEndOfScope<TParam1, TParam2, TParam3>
            Create<TParam1, TParam2, TParam3>(TParam1 setParam1, TParam2 setParam2, TParam3 setParam3,
                Action<TParam1, TParam2, TParam3> setActionToDefer)
        {
            return new DeferUntilEndOfScope<TParam1, TParam2, TParam3>(setParam1, setParam2, setParam3,
                setActionToDefer);
        }

        /// <summary>
        /// Nothing records that the action already ran, so each call to Dispose invokes it again; a
        /// using block calls it once on exit.
        /// </summary>
        public void Dispose()
        {
            actionToDefer();
        }
    }

    public struct DeferUntilEndOfScope<TParam1> : IDisposable
    {
        /// <summary>
        /// Captured at construction: a value-type argument keeps the value it had then, while a
        /// reference-type argument still refers to the same object, and the action sees any later
        /// changes to that object.
        /// </summary>
        private TParam1 param1;
        private Action<TParam1> actionToDefer;

        public DeferUntilEndOfScope(TParam1 setParam1, Action<TParam1> setActionToDefer)
        {
            param1 = setParam1;
            actionToDefer = setActionToDefer;
        }

        public void Dispose()
        {
            actionToDefer(param1);
        }
    }

    public struct DeferUntilEndOfScope<TParam1, TParam2> : IDisposable
    {
        private TParam1 param1;
        private TParam2 param2;
        private Action<TParam1, TParam2> actionToDefer;

        public DeferUntilEndOfScope(TParam1 setParam1, TParam2 setParam2, Action<TParam1, TParam2> setActionToDefer)
        {
            param1 = setParam1;
            param2 = setParam2;
            actionToDefer = setActionToDefer;
        }

        public void Dispose()
        {
            actionToDefer(param1, param2);
        }
    }

    public struct DeferUntilEndOfScope<TParam1, TParam2, TParam3> : IDisposable
    {
        private TParam1 param1;
        private TParam2 param2;
        private TParam3 param3;
        private Action<TParam1, TParam2, TParam3> actionToDefer;

        public DeferUntilEndOfScope(TParam1 setParam1, TParam2 setParam2, TParam3 setParam3,
            Action<TParam1, TParam2, TParam3> setActionToDefer)
        {
            param1 = setParam1;
            param2 = setParam2;
            param3 = setParam3;
            actionToDefer = setActionToDefer;
        }

        public void Dispose()
        {
            actionToDefer(param1, param2, param3);
        }
    }
}
