/*
 * Blocks on the task and returns its Result; a faulted task throws AggregateException.
 */
using System.Threading.Tasks;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public static class TaskUtil {
        public static T WaitForResult<T>(this Task<T> task) {
            return task.Result;
        }
    }
}
