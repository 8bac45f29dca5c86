/*
 * Assert for code that may run off the main thread: on the main thread it forwards to Log.Assert
 * with the caller's location, elsewhere it does nothing, so a failing condition on another thread
 * is not reported.
 */
using System.Runtime.CompilerServices;

namespace LansaLix
{
    public static class LogThreadSafe
    {
        #region Log Functions
        public static void Assert
            (
            LogGroups group, 
            bool exprTrue, 
            string message = "", 
            LogOptions options = LogOptions.None, 
            [CallerMemberName] string methodName = "???", 
            [CallerFilePath] string sourceFile = "???", 
            [CallerLineNumber] int lineNumber = 0
            )
        {
            if (ThreadUtil.IsCurrentlyInMainThread())
            {
                Log.Assert(group, exprTrue, message, options, methodName, sourceFile, lineNumber);
            }
        }
        #endregion
    }
}
