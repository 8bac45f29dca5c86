namespace NativeWebSocket
{
    /// <summary>
    /// Abstraction over a websocket; listeners subscribe to the open, message, error and close
    /// events.
    /// </summary>
    public interface IWebSocket
    {
        event WebSocketOpenEventHandler OnOpen;
        event WebSocketMessageEventHandler OnMessage;
        event WebSocketErrorEventHandler OnError;
        event WebSocketCloseEventHandler OnClose;
        
        WebSocketState State { get; }
    }
    
    public delegate void WebSocketOpenEventHandler();
    /// <summary>
    /// Messages are delivered as raw bytes; text payloads must be decoded by the handler.
    /// </summary>
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);
    
    /// <summary>
    /// Lifecycle order is Connecting, Open, Closing, Closed.
    /// </summary>
    public enum WebSocketState
    {
        Connecting,
        Open,
        Closing,
        Closed
    }
    
    /// <summary>
    /// Values match the close status codes of the WebSocket protocol; they are sent on the wire, so
    /// they must not change.
    /// </summary>
    public enum WebSocketCloseCode
    {
        /* Do NOT use NotSet - it's only purpose is to indicate that the close code cannot be parsed. */
        NotSet = 0,
        /* Indicates a normal closure, meaning that the purpose for which the connection was established has been fulfilled. */
        Normal = 1000,
        /* Indicates that an endpoint is "going away", such as a server shutting down or a browser having navigated away from a page. */
        Away = 1001,
        /* Indicates that an endpoint is terminating the connection due to a protocol error. */
        ProtocolError = 1002,
        /* Indicates that an endpoint is terminating the connection because it has received a type of data it cannot accept (e.g., an endpoint
            that understands only text data MAY send this if it receives a binary message). */
        UnsupportedData = 1003,
        /// <summary>
        /// Reserved code with no defined meaning.
        /// </summary>
        Undefined = 1004,
        /* Indicates that no status code was actually present. */
        NoStatus = 1005,
        /* Indicates that the connection was closed abnormally, e.g., without sending or receiving a Close control frame. */
        Abnormal = 1006,
        /* Indicates an endpoint is terminating the connection because it has received data within a message that was not consistent with the
           type of the message (e.g., non-UTF-8 [RFC3629] data within a text message). */
        InvalidData = 1007,
        /* Indicates that an endpoint is terminating the connection because it has received a message that violates its policy. This reason is
            given either if there is no other sutible reason, or if there is a need to hide specific details about the policy. */
        PolicyViolation = 1008,
        /* Indicates that an endpoint is terminating the connection because it has received a message that is too big for it to process. */
        TooBig = 1009,
        /* Indicates that an endpoint (client) is terminating the connection because it has expected the server to negotiate one or more
           extension, but the server didn't return them in the response message of the WebSocket handshake.  The list of extensions that
            are needed SHOULD appear in the /reason/ part of the Close frame. Note that this status code is not used by the server, because
            it can fail the WebSocket handshake instead. */
        MandatoryExtension = 1010,
        /* Indicates that a server is terminating the connection because it encountered an unexpected condition that prevented it from
            fulfilling the request. */
        ServerError = 1011,
        /* Indicates that the connection was closed due to a failure to perform a TLS handshake (e.g., the server certificate can't be
            verified). */
        TlsHandshakeFailure = 1015
    }
}; // namespace NativeWebSocket
