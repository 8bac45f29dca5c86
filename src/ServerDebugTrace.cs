/*
 * Base class for debug traces that can be compared with each other and carried inside a
 * FlatBuffers union, tagged by a type that each subclass supplies.
 */
using System;
using FixedPointy;
using LansaLix.Ares;

namespace LansaLix
{
    public abstract class ServerDebugTrace
    {
        protected string codeLocation = "???";

        public void SetCodeLocation(string codeLocation)
        {
            this.codeLocation = codeLocation;
        }

        public abstract bool IsTraceEqual(ServerDebugTrace traceB);

        public abstract FbServerDebugTraceType GetFbType();

        public static FbServerDebugTraceT ToFbCommand(ServerDebugTrace trace)
        {
            var fbType = trace.GetFbType();
            var fbTrace = new FbServerDebugTraceT
            {
                Trace = new FbServerDebugTraceTypeUnion { Type = fbType, Value = trace }
            };
            return fbTrace;
        }

        public static ServerDebugTrace FromFbCommand(FbServerDebugTraceT traceFb)
        {
            // The cast uses as, so a union value that is not a ServerDebugTrace yields null.
            return traceFb.Trace.Value as ServerDebugTrace;
        }

    }
}
