// Stand-in for the game's messaging service: the backend's WebSocket end that the client connects to at
// EnvironmentConfig's webSocketConnectionUrl (see src/MessagingSystem.cs and src/Ares/Networking/WebSocketMessage.cs
// for the wire format). It listens on a loopback address only (http://127.0.0.1:44390/, or the first argument),
// takes one WebSocket per player, named by the ?pid= that a mock backend adds to the URL, and passes on what the
// client sends, by the route key in the message's "message" field:
// - "chat": a whisper to the player in "tpi" (delivered on the "dm" channel), otherwise a message to the other
//   players who joined the channel in "chl";
// - "joinchannel" / "leavechannel": joins or leaves the channel in "chl", for as long as the connection lasts;
// - "sendmessage": a party message to the players in "tpc" (the sender left out; each copy carries that entry's
//   character id in "tci"), to the player in "tpi", or to the connection in "tci" (a party invite reply). Party
//   messages ask for an acknowledgement ("rak"); an "ack" message is such an answer and goes no further.
// A delivered copy takes the incoming keys (txt -> msg, ltx -> lmg, sdn -> fdn) and gets its own message id (mid),
// the sender's player and connection ids (fpi, fci) and a timestamp (tsp). Nothing else: no persistence, no
// matchmaking, no auth (the Authorization header is not read). Its plain HTTP requests are the live backend's
// (LiveBackend.cs). Ctrl+C or SIGTERM stops it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LansaLix.MessagingServer
{
    public static class Program
    {
        private const string DefaultPrefix = "http://127.0.0.1:44390/";

        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            if (!prefix.EndsWith("/"))
            {
                prefix += "/";
            }

            if (!Uri.TryCreate(prefix, UriKind.Absolute, out Uri uri) || !IsLoopback(uri))
            {
                Console.Error.WriteLine($"Not a loopback http address: {prefix} (for example {DefaultPrefix})");
                return 2;
            }

            using CancellationTokenSource stop = new CancellationTokenSource();
            using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnStopSignal);
            using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnStopSignal);

            void OnStopSignal(PosixSignalContext context)
            {
                context.Cancel = true;
                stop.Cancel();
            }

            Server server = new Server();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Log($"Listening on {prefix}");

            server.Run(listener, stop.Token).GetAwaiter().GetResult();

            Log("Stopped");
            return 0;
        }

        private static bool IsLoopback(Uri uri)
        {
            if (uri.Scheme != Uri.UriSchemeHttp)
            {
                return false;
            }
            if (uri.IsLoopback && uri.Host == "localhost")
            {
                return true;
            }
            return IPAddress.TryParse(uri.Host.Trim('[', ']'), out IPAddress address) && IPAddress.IsLoopback(address);
        }

        public static void Log(string text)
        {
            Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss.fff} {text}");
        }
    }

    public class Connection
    {
        public string PlayerId;
        public string ConnectionId;
        public WebSocket Socket;
        public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
        public readonly HashSet<string> Channels = new HashSet<string>();

        public async Task Send(string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            await SendLock.WaitAsync();
            try
            {
                if (Socket.State == WebSocketState.Open)
                {
                    await Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
            {
                Program.Log($"Send to {PlayerId} failed: {e.Message}");
            }
            finally
            {
                SendLock.Release();
            }
        }
    }

    public class Server
    {
        private const string RouteChat = "chat";
        private const string RouteJoinChannel = "joinchannel";
        private const string RouteLeaveChannel = "leavechannel";
        private const string RouteSendMessage = "sendmessage";
        private const string MessageTypeAck = "ack";
        private const string ChannelDm = "dm";
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(2);

        private readonly object registryLock = new object();
        private readonly Dictionary<string, Connection> connectionsByPlayer = new Dictionary<string, Connection>();
        private readonly Dictionary<string, Connection> connectionsById = new Dictionary<string, Connection>();
        private readonly Dictionary<string, HashSet<Connection>> channels = new Dictionary<string, HashSet<Connection>>();
        private readonly List<Task> connectionTasks = new List<Task>();

        public async Task Run(HttpListener listener, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().WaitAsync(token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                Task task = Accept(context);
                lock (registryLock)
                {
                    connectionTasks.RemoveAll(t => t.IsCompleted);
                    connectionTasks.Add(task);
                }
            }

            // Stopping: every open connection is told so with a close frame, and its receive loop ends when the
            // client answers (or after CloseTimeout).
            List<Connection> open;
            Task[] running;
            lock (registryLock)
            {
                open = new List<Connection>(connectionsById.Values);
                running = connectionTasks.ToArray();
            }
            foreach (Connection connection in open)
            {
                await CloseOutput(connection);
            }
            await Task.WhenAny(Task.WhenAll(running), Task.Delay(CloseTimeout));
            foreach (Connection connection in open)
            {
                connection.Socket.Abort();
            }
            listener.Stop();
        }

        private async Task Accept(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                LiveBackend.Answer(context);
                return;
            }
            string playerId = context.Request.QueryString["pid"];
            if (string.IsNullOrEmpty(playerId))
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }

            WebSocket socket;
            try
            {
                socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            }
            catch (WebSocketException e)
            {
                Program.Log($"WebSocket handshake for {playerId} failed: {e.Message}");
                return;
            }

            Connection connection = new Connection
            {
                PlayerId = playerId,
                ConnectionId = Guid.NewGuid().ToString("N"),
                Socket = socket
            };
            lock (registryLock)
            {
                // A reconnecting player takes over its id; the older connection stays until it closes.
                connectionsByPlayer[playerId] = connection;
                connectionsById[connection.ConnectionId] = connection;
            }
            Program.Log($"{playerId} connected ({connection.ConnectionId})");

            try
            {
                await Receive(connection);
            }
            finally
            {
                lock (registryLock)
                {
                    if (connectionsByPlayer.TryGetValue(playerId, out Connection current) && current == connection)
                    {
                        connectionsByPlayer.Remove(playerId);
                    }
                    connectionsById.Remove(connection.ConnectionId);
                    foreach (string channel in connection.Channels)
                    {
                        RemoveFromChannel(channel, connection);
                    }
                    connection.Channels.Clear();
                }
                socket.Dispose();
                Program.Log($"{playerId} disconnected ({connection.ConnectionId})");
            }
        }

        private async Task Receive(Connection connection)
        {
            byte[] buffer = new byte[8192];
            try
            {
                while (connection.Socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result;
                    using MemoryStream stream = new MemoryStream();
                    do
                    {
                        result = await connection.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        stream.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await CloseOutput(connection);
                        break;
                    }

                    string json = Encoding.UTF8.GetString(stream.ToArray());
                    try
                    {
                        await Route(connection, json);
                    }
                    catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException || e is InvalidOperationException)
                    {
                        Program.Log($"Dropped a message from {connection.PlayerId} that could not be read ({e.Message}): {json}");
                    }
                }
            }
            catch (WebSocketException e)
            {
                Program.Log($"Connection of {connection.PlayerId} lost: {e.Message}");
            }
        }

        private static async Task CloseOutput(Connection connection)
        {
            await connection.SendLock.WaitAsync();
            try
            {
                if (connection.Socket.State == WebSocketState.Open || connection.Socket.State == WebSocketState.CloseReceived)
                {
                    using CancellationTokenSource timeout = new CancellationTokenSource(CloseTimeout);
                    await connection.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, timeout.Token);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
            {
                Program.Log($"Closing the connection of {connection.PlayerId} failed: {e.Message}");
            }
            finally
            {
                connection.SendLock.Release();
            }
        }

        private async Task Route(Connection from, string json)
        {
            JObject message = JObject.Parse(json);
            string route = (string)message["message"];
            switch (route)
            {
                case RouteChat:
                    await RouteChatMessage(from, message);
                    break;
                case RouteJoinChannel:
                    JoinChannel(from, (string)message["chl"]);
                    break;
                case RouteLeaveChannel:
                    LeaveChannel(from, (string)message["chl"]);
                    break;
                case RouteSendMessage:
                    await RouteSendMessageMessage(from, message);
                    break;
                default:
                    Program.Log($"Dropped a message from {from.PlayerId} with unknown route '{route}': {json}");
                    break;
            }
        }

        private async Task RouteChatMessage(Connection from, JObject message)
        {
            string toPlayerId = (string)message["tpi"];
            if (!string.IsNullOrEmpty(toPlayerId))
            {
                await SendToPlayer(toPlayerId, ToIncoming(message, from, ChannelDm, "", false));
                return;
            }

            string channel = (string)message["chl"];
            List<Connection> members;
            lock (registryLock)
            {
                members = channel != null && channels.TryGetValue(channel, out HashSet<Connection> joined)
                    ? new List<Connection>(joined)
                    : new List<Connection>();
            }

            // The sender shows its own copy locally, so it gets none back.
            members.Remove(from);
            Program.Log($"Chat from {from.PlayerId} on '{channel}' to {members.Count} player(s)");
            foreach (Connection member in members)
            {
                await member.Send(ToIncoming(message, from, ChannelDm, "", false));
            }
        }

        private async Task RouteSendMessageMessage(Connection from, JObject message)
        {
            string messageType = (string)message["mtp"];
            if (messageType == MessageTypeAck)
            {
                Program.Log($"{from.PlayerId} acknowledged {(string)message["mid"]}");
                return;
            }

            if (message["tpc"] is JArray toPlayerCharacters)
            {
                foreach (JToken playerCharacter in toPlayerCharacters)
                {
                    string playerId = (string)playerCharacter["pid"];
                    if (string.IsNullOrEmpty(playerId) || playerId == from.PlayerId)
                    {
                        continue;
                    }
                    await SendToPlayer(playerId, ToIncoming(message, from, ChannelDm, (string)playerCharacter["cid"] ?? "", true));
                }
            }

            string toPlayerId = (string)message["tpi"];
            if (!string.IsNullOrEmpty(toPlayerId))
            {
                await SendToPlayer(toPlayerId, ToIncoming(message, from, ChannelDm, "", true));
            }

            string toConnectionId = (string)message["tci"];
            if (!string.IsNullOrEmpty(toConnectionId))
            {
                Connection target;
                lock (registryLock)
                {
                    connectionsById.TryGetValue(toConnectionId, out target);
                }
                if (target == null)
                {
                    Program.Log($"Dropped '{messageType}' from {from.PlayerId}: connection {toConnectionId} is not open");
                    return;
                }
                Program.Log($"'{messageType}' from {from.PlayerId} to {target.PlayerId}");
                await target.Send(ToIncoming(message, from, ChannelDm, "", true));
            }
        }

        private async Task SendToPlayer(string playerId, string json)
        {
            Connection target;
            lock (registryLock)
            {
                connectionsByPlayer.TryGetValue(playerId, out target);
            }
            if (target == null)
            {
                Program.Log($"Dropped a message for {playerId}: not connected");
                return;
            }
            Program.Log($"To {playerId}: {json}");
            await target.Send(json);
        }

        /// <summary>
        /// The copy a receiver gets: the outgoing keys that name text and sender are renamed to their incoming
        /// keys, the addressing keys (route, tpi, tpc and the outgoing tci) are dropped, and the header is added.
        /// </summary>
        private static string ToIncoming(JObject outgoing, Connection from, string defaultChannel, string toCharacterId, bool requireAck)
        {
            JObject incoming = new JObject();
            foreach (JProperty property in outgoing.Properties())
            {
                switch (property.Name)
                {
                    case "message":
                    case "tpi":
                    case "tpc":
                    case "tci":
                        break;
                    case "txt":
                        incoming["msg"] = property.Value;
                        break;
                    case "ltx":
                        incoming["lmg"] = property.Value;
                        break;
                    case "sdn":
                        incoming["fdn"] = property.Value;
                        break;
                    default:
                        incoming[property.Name] = property.Value;
                        break;
                }
            }

            if (string.IsNullOrEmpty((string)incoming["chl"]))
            {
                incoming["chl"] = defaultChannel;
            }
            incoming["mid"] = Guid.NewGuid().ToString("N");
            incoming["tci"] = toCharacterId;
            incoming["fpi"] = from.PlayerId;
            incoming["fci"] = from.ConnectionId;
            incoming["rak"] = requireAck;
            incoming["tsp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return incoming.ToString(Formatting.None);
        }

        private void JoinChannel(Connection connection, string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return;
            }
            lock (registryLock)
            {
                if (!channels.TryGetValue(channel, out HashSet<Connection> members))
                {
                    members = new HashSet<Connection>();
                    channels[channel] = members;
                }
                members.Add(connection);
                connection.Channels.Add(channel);
            }
            Program.Log($"{connection.PlayerId} joined '{channel}'");
        }

        private void LeaveChannel(Connection connection, string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return;
            }
            lock (registryLock)
            {
                RemoveFromChannel(channel, connection);
                connection.Channels.Remove(channel);
            }
            Program.Log($"{connection.PlayerId} left '{channel}'");
        }

        private void RemoveFromChannel(string channel, Connection connection)
        {
            if (channels.TryGetValue(channel, out HashSet<Connection> members))
            {
                members.Remove(connection);
                if (members.Count == 0)
                {
                    channels.Remove(channel);
                }
            }
        }
    }
}
