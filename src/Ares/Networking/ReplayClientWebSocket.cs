/*
 * Wraps another client websocket so its open, message and error events go through ReplayCallback
 * objects registered in the Artemis context before reaching subscribers. IsAvailable and
 * IsConnecting pass their live results through the replay recorder, while Connect and Close run
 * the inner call under the Unity thread context. Sending, queue dispatch and mock messages go
 * straight to the inner socket.
 */
using LansaLix.ReplaySystem;
using System.Threading.Tasks;
using static LansaLix.ThreadUtil;

namespace LansaLix.Ares.Networking {
    /// <summary>
    /// Client-side websocket wrapper that routes its events through replay callbacks
    /// </summary>
    public class ReplayClientWebSocket : IClientWebSocket {
        private IClientWebSocket websocket = null;
        public event IClientWebSocket.WebSocketOnOpenEvent OnOpen;
        public event IClientWebSocket.WebSocketOnMessageEvent OnMessage;
        public event IClientWebSocket.WebSocketOnErrorEvent OnError;
        /// <summary>
        /// Previous availability value, passed by ref to RecPlayWebSocketIsAvailable on each
        /// IsAvailable call.
        /// </summary>
        private bool isAvailablePrev = false;

        ReplayCallback callbackOnOpen = new ReplayCallback();
        ReplayCallback<byte[]> callbackOnMessage = new ReplayCallback<byte[]>();
        ReplayCallback<string> callbackOnError = new ReplayCallback<string>();

        /// <summary>
        /// Inner socket events are not forwarded directly: each one invokes its ReplayCallback,
        /// whose registered handler raises this object's matching event.
        /// </summary>
        public ReplayClientWebSocket(IClientWebSocket setWebsocket) {
            websocket = setWebsocket;
            callbackOnOpen.Register(ArtemisContext.ReplayCallbacks, HandleOnOpen, "ReplayClientWebSocket.OnOpen");
            callbackOnMessage.Register(ArtemisContext.ReplayCallbacks, HandleOnMessage, "ReplayClientWebSocket.OnMessage");
            callbackOnError.Register(ArtemisContext.ReplayCallbacks, HandleOnError, "ReplayClientWebSocket.OnError");

            websocket.OnOpen += () => {
                callbackOnOpen.Invoke();
            };
            websocket.OnMessage += (data) => {
                callbackOnMessage.Invoke(data);
            };
            websocket.OnError += (errorMsg) => {
                callbackOnError.Invoke(errorMsg);
            };
        }

        /// <summary>
        /// The context is disposed when this method returns, which may be before the returned task
        /// completes.
        /// </summary>
        public Task Close() {
            using var context = new Context(UnityContext);
            return websocket.Close();
        }

        public Task Connect() {
            using var context = new Context(UnityContext);
            return websocket.Connect();
        }

        public void DispatchMessageQueue() {
            websocket.DispatchMessageQueue();
        }

        /// <summary>
        /// The recorder receives the live result by ref and can change it before it is returned.
        /// </summary>
        public bool IsAvailable() {
            bool result = websocket.IsAvailable();
            ReplayHelper.Replay.RecPlayWebSocketIsAvailable(ref result, ref isAvailablePrev);
            return result;
        }
        public bool IsConnecting() {
            bool result = websocket.IsConnecting();
            ReplayHelper.Replay.RecPlayWebSocketIsConnecting(ref result);
            return result;
        }

        public void SendText(string message) {
            websocket.SendText(message);
        }

        public void MockOnMessageCallback(string message) {
            websocket.MockOnMessageCallback(message);
        }

        /// <summary>
        /// Called by the replay callbacks; each raises its public event only when it has
        /// subscribers.
        /// </summary>
        void HandleOnOpen() {
            OnOpen?.Invoke();
        }

        void HandleOnMessage(byte[] data) {
            OnMessage?.Invoke(data);
        }

        void HandleOnError(string errorMsg) {
            OnError?.Invoke(errorMsg);
        }
    }
}
