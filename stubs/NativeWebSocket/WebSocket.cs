// Stand-in for NativeWebSocket's NativeWebSocket.WebSocket: hands on to System.Net.WebSockets.ClientWebSocket.
// Received messages wait in a queue until DispatchMessageQueue raises OnMessage for them.
// The event delegates and WebSocketState/WebSocketCloseCode are the product's own (src/NativeWebSocket/ISocket.cs),
// so this file is built into the product's assembly; in stubs/Stubs.csproj (where LANSALIX_CLIENT is not
// defined) it compiles to nothing.
#if LANSALIX_CLIENT
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public class WebSocket : IWebSocket
    {
        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        private readonly Uri uri;
        private readonly Dictionary<string, string> headers;
        private readonly List<byte[]> messageQueue = new List<byte[]>();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        private ClientWebSocket socket;
        private CancellationTokenSource tokenSource;

        public WebSocket(string url, Dictionary<string, string> headers = null)
        {
            uri = new Uri(url);
            this.headers = headers ?? new Dictionary<string, string>();
        }

        public WebSocketState State
        {
            get
            {
                if (socket == null)
                {
                    return WebSocketState.Closed;
                }

                switch (socket.State)
                {
                    case System.Net.WebSockets.WebSocketState.Connecting:
                        return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open:
                        return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived:
                        return WebSocketState.Closing;
                    default:
                        return WebSocketState.Closed;
                }
            }
        }

        /// <summary>
        /// Opens the connection, raises OnOpen and then receives until the connection closes: the
        /// task completes when the socket is closed.
        /// </summary>
        public async Task Connect()
        {
            try
            {
                tokenSource = new CancellationTokenSource();
                socket = new ClientWebSocket();
                foreach (KeyValuePair<string, string> header in headers)
                {
                    socket.Options.SetRequestHeader(header.Key, header.Value);
                }

                await socket.ConnectAsync(uri, tokenSource.Token);
                OnOpen?.Invoke();

                await Receive();
            }
            catch (Exception e)
            {
                tokenSource?.Cancel();
                OnError?.Invoke(e.Message);
                OnClose?.Invoke(WebSocketCloseCode.Abnormal);
            }
            finally
            {
                if (socket != null)
                {
                    tokenSource.Cancel();
                    socket.Dispose();
                }
            }
        }

        public Task SendText(string message)
        {
            return SendMessage(Encoding.UTF8.GetBytes(message));
        }

        private async Task SendMessage(byte[] bytes)
        {
            if (State != WebSocketState.Open)
            {
                return;
            }

            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, tokenSource.Token);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Raises OnMessage, on the caller's thread, for every message received since the last call.
        /// </summary>
        public void DispatchMessageQueue()
        {
            List<byte[]> messages;
            lock (messageQueue)
            {
                if (messageQueue.Count == 0)
                {
                    return;
                }
                messages = new List<byte[]>(messageQueue);
                messageQueue.Clear();
            }

            foreach (byte[] bytes in messages)
            {
                OnMessage?.Invoke(bytes);
            }
        }

        private async Task Receive()
        {
            WebSocketCloseCode closeCode = WebSocketCloseCode.Abnormal;
            ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[8192]);
            try
            {
                while (socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    WebSocketReceiveResult result;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        do
                        {
                            result = await socket.ReceiveAsync(buffer, tokenSource.Token);
                            stream.Write(buffer.Array, buffer.Offset, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            closeCode = result.CloseStatus.HasValue ? (WebSocketCloseCode)(int)result.CloseStatus.Value : WebSocketCloseCode.NoStatus;
                            await Close();
                            break;
                        }

                        lock (messageQueue)
                        {
                            messageQueue.Add(stream.ToArray());
                        }
                    }
                }
            }
            catch (Exception)
            {
                tokenSource.Cancel();
            }
            finally
            {
                OnClose?.Invoke(closeCode);
            }
        }

        public async Task Close()
        {
            if (State == WebSocketState.Open)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
        }
    }
}
#endif
