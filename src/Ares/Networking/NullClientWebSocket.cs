/*
 * Acts as a socket with no connection: connecting and closing complete at once, it always reports
 * itself available and never connecting, and sent text is dropped.
 */
using System.Text;
using System.Threading.Tasks;

namespace LansaLix.Ares.Networking
{
    public class NullClientWebSocket : IClientWebSocket
    {
        public event IClientWebSocket.WebSocketOnOpenEvent OnOpen;
        public event IClientWebSocket.WebSocketOnMessageEvent OnMessage;
        public event IClientWebSocket.WebSocketOnErrorEvent OnError;

        public Task Close()
        {
            return Task.CompletedTask;
        }

        public Task Connect()
        {
            return Task.CompletedTask;
        }

        public void DispatchMessageQueue()
        {
        }

        public bool IsAvailable()
        {
            return true;
        }

        public bool IsConnecting()
        {
            return false;
        }

        public void SendText(string message)
        {
            // do nothing
        }

        /// <summary>
        /// Feeds a test message back as UTF-8 bytes through OnMessage, skipping null or empty
        /// strings.
        /// </summary>
        public void MockOnMessageCallback(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                OnMessage?.Invoke(Encoding.UTF8.GetBytes(message));
            }
        }
    }
}
