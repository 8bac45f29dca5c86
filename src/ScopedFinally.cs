/*
 * Returns an IDisposable that runs the given action on Dispose, so a using block runs it when the
 * block exits, even by exception. Each Dispose call runs it again.
 */
using System;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public static class ScopedFinally {
        public static IDisposable Create(Action action) {
            return new Context(action);
        }

        private struct Context : IDisposable {
            public Context(Action setAction) {
                this.action = setAction;
            }

            public void Dispose() {
                action();
            }

            private readonly Action action;
        }
    }
}
