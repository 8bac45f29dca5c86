/*
 * Serializes exceptions into a replay stream so a recorded failure can be produced again on
 * playback. Create picks the entry by runtime type: a WebSocketException gets its own entry that
 * keeps its error codes, and any other exception gets a generic entry that keeps its type name,
 * message and stack trace as strings. Reading builds a new exception from those fields, with the
 * recorded stack trace folded into the message. Each entry's writer and reader handle their fields
 * in the same order.
 */
using System.IO;
using System.Net.WebSockets;

namespace LansaLix.ReplaySystem
{
    public abstract class ReplayEntryExceptionBase : IReplayEntry
    {
        public abstract System.Exception Exception { get; }

        protected abstract void WriteToReplayInternal(BinaryWriter writer);
        protected abstract void ReadFromReplayInternal(BinaryReader reader);

        public void WriteToReplay(BinaryWriter writer)
        {
            WriteToReplayInternal(writer);
        }

        public void ReadFromReplay(BinaryReader reader)
        {
            ReadFromReplayInternal(reader);
        }

        /// <summary>
        /// Only an exception whose runtime type is WebSocketException or derives from it takes the
        /// specialized entry; a null exception matches no type pattern and falls to the generic
        /// entry.
        /// </summary>
        public static ReplayEntryExceptionBase Create(System.Exception exception)
        {
            switch (exception)
            {
                case WebSocketException webSocketException:
                    return new ReplayEntryWebSocketException(webSocketException);
                default:
                    return new ReplayEntryException(exception);
            }
        }

        /// <summary>
        /// Builds a default instance of the named type with its parameterless constructor, so its
        /// only effect here is choosing the entry kind; a later ReadFromReplay replaces that
        /// instance with the recorded data.
        /// </summary>
        public static ReplayEntryExceptionBase Create(string exceptionTypeName)
        {
            return Create(System.Activator.CreateInstance(System.Type.GetType(exceptionTypeName)) as System.Exception);
        }
    }

    public sealed class ReplayEntryException : ReplayEntryExceptionBase
    {
        public System.Exception exception;

        public override System.Exception Exception => exception;

        public ReplayEntryException(System.Exception exception)
        {
            this.exception = exception;
        }

        protected override void WriteToReplayInternal(BinaryWriter writer)
        {
            // The null fallbacks keep BinaryWriter.Write(string) from getting null, and
            // ReadFromReplayInternal reads back exactly these three strings in this order.
            writer.Write(exception.GetType().AssemblyQualifiedName ?? "Unknown");
            writer.Write(exception.Message);
            writer.Write(exception.StackTrace ?? "Stack Unknown");
        }

        protected override void ReadFromReplayInternal(BinaryReader reader)
        {
            string type = reader.ReadString();
            string message = reader.ReadString();
            string stackTrace = reader.ReadString();

            // The recorded type is not rebuilt: on playback this is always a plain
            // System.Exception, whose message embeds the recorded type name and stack trace.
            exception = new System.Exception(message + System.Environment.NewLine +
                                          "Exception type recorded:" + System.Environment.NewLine + type + System.Environment.NewLine +
                                          "Stack trace when recorded:" + System.Environment.NewLine + stackTrace);
        }
    }

    public sealed class ReplayEntryWebSocketException : ReplayEntryExceptionBase
    {
        public WebSocketException exception;

        public override System.Exception Exception => exception;

        public ReplayEntryWebSocketException(WebSocketException exception)
        {
            this.exception = exception;
        }

        protected override void WriteToReplayInternal(BinaryWriter writer)
        {
            writer.Write(exception.Message);
            writer.Write(exception.StackTrace ?? "Stack Unknown");
            // The native ErrorCode and the WebSocketErrorCode enum are both written as ints, and
            // ReadFromReplayInternal reads them back in this same order.
            writer.Write(exception.ErrorCode);
            writer.Write((int)exception.WebSocketErrorCode);
        }

        protected override void ReadFromReplayInternal(BinaryReader reader)
        {
            string message = reader.ReadString();
            string stackTrace = reader.ReadString();

            int errorCode = reader.ReadInt32();
            WebSocketError webSocketError = (WebSocketError)reader.ReadInt32();
            // Unlike the generic entry, the type survives, so code that catches WebSocketException
            // or inspects WebSocketErrorCode sees the recorded values.
            exception = new WebSocketException(webSocketError, errorCode, message + System.Environment.NewLine + "Stack trace when recorded:" + System.Environment.NewLine + stackTrace);
        }
    }
}
