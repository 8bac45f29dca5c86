/*
 * Holds debugging hooks that bracket server and client simulation frames. A stack of RecorderType
 * values picks which of three ServerDebugData slots the Data property reads and writes. PushServer
 * and PushClient store the frame number in Log.desyncTraceCurrentSimFrame. FinishServer and
 * FinishClient both go through Finish, passing the recorder kind.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace LansaLix
{
    public static class ServerDebug
    {
        public const bool Enabled = false;
        public const bool RecordStackTrace = false;
        public const bool LogAllTraces = true;

        public enum RecorderType
        {
            None = 0,
            Client = 1,
            Server = 2,
        }

        private static RecorderType Recorder
        {
            get
            {
                // With an empty stack the recorder is None, which maps to slot 0 of data.
                return stack.Count == 0 ? RecorderType.None : stack.Peek();
            }
        }

        /// <summary>
        /// There is one slot for each RecorderType, indexed by its numeric value 0 to 2, so adding
        /// an enum member needs another slot here.
        /// </summary>
        private static ServerDebugData[] data = new[] { new ServerDebugData(), new ServerDebugData(), new ServerDebugData() };
        private static ServerDebugData Data
        {
            get { return data[(int)Recorder]; }
            set { data[(int)Recorder] = value; }
        }
        private static Stack<RecorderType> stack = new Stack<RecorderType>();

        /// <summary>
        /// Calls to Conditional methods are removed entirely, arguments included, when
        /// LANSALIX_DEVELOPMENT is not defined.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")]
        public static void PushServer(int frame)
        {
            Log.desyncTraceCurrentSimFrame = frame;
        }

        [Conditional("LANSALIX_DEVELOPMENT")]
        public static void PushClient(int frame, ServerDebugData serverDebugDataFromServer)
        {
            Log.desyncTraceCurrentSimFrame = frame;
        }

        [Conditional("LANSALIX_DEVELOPMENT")]
        public static void PopServer()
        {
        }

        [Conditional("LANSALIX_DEVELOPMENT")]
        public static void PopClient()
        {
        }

        [Conditional("LANSALIX_DEVELOPMENT")]
        private static void Pop(RecorderType recorderType)
        {
        }

        [Conditional("LANSALIX_DEVELOPMENT")]
        public static void AddTrace(ServerDebugTrace trace, [CallerMemberName] string methodName = "???", [CallerFilePath] string sourceFile = "???", [CallerLineNumber] int lineNumber = 0)
        {
        }

        public static ServerDebugData FinishServer()
        {
            return Finish(RecorderType.Server);
        }

        public static ServerDebugData FinishClient()
        {
            return Finish(RecorderType.Client);
        }

        /// <summary>
        /// Returns null for either recorder, so FinishServer and FinishClient both give null.
        /// </summary>
        private static ServerDebugData Finish(RecorderType recorderType)
        {
            return null;
        }
    }
}
