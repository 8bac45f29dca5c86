/*
 * Lazily passes each element of a sequence by ref through a replay callback, which may overwrite
 * it, before yielding it.
 */
using System.Collections.Generic;
using System.Threading;

namespace LansaLix.ReplaySystem
{
    public static class ReplayEnumerable
    {
        public static IEnumerable<T> WrapEnumerable<T>(this IEnumerable<T> list, RecPlayObject<T> fnRecPlay, bool useOutsideContext = false)
        {
            // Because this is an iterator, the context is picked and installed only when
            // enumeration starts, not when WrapEnumerable is called.
            SynchronizationContext context = useOutsideContext ? ThreadUtil.OutsideReplayContext : SynchronizationContext.Current;

            using (new ThreadUtil.Context(context))
            {
                IEnumerator<T> iter = list.GetEnumerator();
                while (iter.MoveNext())
                {
                    T cursor = iter.Current;
                    fnRecPlay(ref cursor);
                    yield return cursor;
                }
            }
        }
    }
}
