/*
 * Adapts a NativeWebSocket connection to IClientWebSocket. The constructor creates the socket and
 * re-raises its open, message and error events through this class's own events. State queries,
 * connecting, closing, sending and message dispatch all forward to that socket, and each does
 * nothing or reports false if the socket is null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NativeWebSocket;
using LansaLix.Logging;

namespace LansaLix.Ares.Networking
{
    public class NativeClientWebSocket : IClientWebSocket
    {
        private WebSocket webSocket;

        public event IClientWebSocket.WebSocketOnOpenEvent OnOpen;
        public event IClientWebSocket.WebSocketOnMessageEvent OnMessage;
        public event IClientWebSocket.WebSocketOnErrorEvent OnError;

        public NativeClientWebSocket(string url, Dictionary<string, string> headers)
        {
            webSocket = new WebSocket(url, headers);
            // The lambdas read the events when they fire, so handlers added after construction
            // still receive callbacks.
            webSocket.OnOpen += () => { OnOpen?.Invoke(); };
            webSocket.OnMessage += (bytes) => { OnMessage?.Invoke(bytes); };
            webSocket.OnError += (error) => { OnError?.Invoke(error); };
        }

        public bool IsAvailable()
        {
            return webSocket?.State == WebSocketState.Open;
        }

        public bool IsConnecting()
        {
            return webSocket?.State == WebSocketState.Connecting;
        }

        public async Task Connect()
        {
            if (webSocket != null)
            {
                await webSocket.Connect();
            }
        }

        public async Task Close()
        {
            if (webSocket != null)
            {
                await webSocket.Close();
            }
        }

        public void DispatchMessageQueue()
        {
            webSocket?.DispatchMessageQueue();
        }

        public void SendText(string message)
        {
            webSocket?.SendText(message);
        }

        /// <summary>
        /// Has no effect on a live socket; NullClientWebSocket is the implementation that turns a
        /// mock message into an OnMessage event.
        /// </summary>
        public void MockOnMessageCallback(string message)
        {
            // do nothing!
        }
    }
}
