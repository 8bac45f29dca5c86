using System;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.Networking
{
    public class NetworkClientManager
    {
        private UdpClientSwitcher udpClients;
        private NetworkMode currentNetworkMode;

        private InitialWorldSync bufferedInitialWorldSync;
        private Queue<WorldStateFramePackageMinimized> bufferedWorldStateFramePackages = new ();
        private ClientPropsRequest bufferedClientPropsRequest;
        private List<ClientConnection> bufferedClientConnections = new ();
        private List<ServerMessage> bufferedServerMessages = new ();

        private NetworkFilters filtersSend = new ();
        private NetworkFilters filtersReceive = new ();
        private string connectionDisplay = "Not connected";

        private NetworkByteCounter bytesSentCounter = new (1000, 10);
        private NetworkByteCounter bytesReceivedCounter = new (1000, 10);

        private AssetLibrary assetLibrary;

        public NetworkClientManager(UdpClientSwitcher setUdpClients, AssetLibrary assetLibrary, ClientConfig clientConfig)
        {
            this.udpClients = setUdpClients;
            this.currentNetworkMode = NetworkMode.Default;
            this.assetLibrary = assetLibrary;
            this.assetLibrary.Initialize();
        
            foreach (var networkModeElem in NetworkModeExt.Values)
            {
                udpClients.Get(networkModeElem.value).Disconnected += OnClientDisconnected;
            }

            if (clientConfig.simulateSendLatency.enabled)
            {
                filtersSend.Filters.Add(new NetworkFilterJitter(settings:clientConfig.simulateSendLatency, debugId:"SendLatencyJitter"));
            }

            if (clientConfig.simulateReceiveLatency.enabled)
            {
                filtersReceive.Filters.Add(new NetworkFilterJitter(settings:clientConfig.simulateReceiveLatency, debugId:"ReceiveLatencyJitter"));
            }
        }

        public void Connect(string ip, int port, NetworkMode networkMode)
        {
            Log.Info(LogGroups.Networking, $"Join Server (6/12): Client connecting to server (ip: {ip}, port: {port})");
            filtersSend.Reset();
            filtersReceive.Reset();
            bufferedInitialWorldSync = null;
            bufferedWorldStateFramePackages.Clear();
            bufferedClientPropsRequest = null;
            currentNetworkMode = networkMode;
            udpClients.Get(currentNetworkMode).Start(ip, port);
            connectionDisplay = $"[{ip}:{port}]";
         }
        
        public void Disconnect(DisconnectReason reason)
        {
            Log.Info(LogGroups.Networking, $"{nameof(NetworkClientManager)} {nameof(Disconnect)} - client {nameof(IsConnected)}: {IsConnected()}");
            connectionDisplay = "Not connected";     
            udpClients.Get(currentNetworkMode).Stop(reason);
            Log.Info(LogGroups.Networking, $"{nameof(NetworkClientManager)} {nameof(Disconnect)} - client stopped");
        }

        public bool IsConnected()
        {
            return udpClients.Get(currentNetworkMode).IsConnected();
        }

        public string GetConnectionDisplay()
        {
            return connectionDisplay;
        }
        
        public void SendMessage(IFlatBufferMessageData messageData, bool reliable = false)
        {
            FlatBufferMessageWrapper sendData = new FlatBufferMessageWrapper(messageData);
            SendMessage(sendData, reliable);
        }
        
        public void SendMessage(IUdpMessage messageData, bool reliable = false)
        {
#if LANSALIX_LOGGING_ENABLED
            using (new ProfilingUtils.Sample(nameof(NetworkClientManager) + "." + nameof(SendMessage)))
#endif
            {
                NetworkFilter.Bytes filterSend = new (messageData.GetUdpMessageBytes(), reliable);
                NetworkFilter.Options networkFilterSendOptions = reliable ? NetworkFilter.Options.ForceByPass : NetworkFilter.Options.None;

                filterSend = filtersSend.FilterBytes(filterSend, networkFilterSendOptions);
                if (filterSend == null)
                {
                    return;
                }

                bytesSentCounter.AddBytes(filterSend.bytes.Length);
                udpClients.Get(currentNetworkMode).Send(filterSend.bytes, filterSend.reliable);
            }
        }
        
        public void Update()
        {
            while (true)
            {
                byte[] bytes = udpClients.Get(currentNetworkMode).Receive();
                if (bytes == null || bytes.Length == 0)
                {
                    break;
                }

                NetworkFilter.Bytes filterRecv = new (bytes);
                filterRecv = filtersReceive.FilterBytes(filterRecv);

                if (filterRecv == null)
                {
                    continue;
                }

                if (filterRecv.bytes.Length == 0)
                {
                    continue;
                }

                bytesReceivedCounter.AddBytes(filterRecv.bytes.Length);
                ProcessBytes(filterRecv.bytes);
            }

            while (true)
            {
                // consume remaining messages that were on paused
                NetworkFilter.Bytes filterRecvOnline = filtersReceive.FilterBytes(null);
                if (filterRecvOnline == null || filterRecvOnline.bytes.Length == 0)
                {
                    break;
                }
                
                bytesReceivedCounter.AddBytes(filterRecvOnline.bytes.Length);
                ProcessBytes(filterRecvOnline.bytes);
            }
            
            while (true)
            {
                // consume remaining messages that were on paused
                NetworkFilter.Bytes filterSendOnline = filtersSend.FilterBytes(null);
                if (filterSendOnline == null || filterSendOnline.bytes.Length == 0)
                {
                    break;
                }

                bytesSentCounter.AddBytes(filterSendOnline.bytes.Length);
                udpClients.Get(currentNetworkMode).Send(filterSendOnline.bytes, false);
            }
        }

        private void ProcessBytes(byte[] bytes)
        {
            FlatBufferMessage flatMessage = UdpMessage.DeserializeFromBinary(bytes);
            switch (flatMessage.message.Type)
            {
                case FbMessageType.FbInitialWorldSync:
                    bufferedInitialWorldSync = flatMessage.message.AsFbInitialWorldSync();
                    break;
                case FbMessageType.FbWorldStateFramePackageMinimized:
                    WorldStateFramePackageMinimized worldStateFrame = flatMessage.message.Value as WorldStateFramePackageMinimized;
                    bufferedWorldStateFramePackages.Enqueue(worldStateFrame);
                    break;
                case FbMessageType.FbClientPropsRequest:
                    bufferedClientPropsRequest = flatMessage.message.AsFbClientPropsRequest();
                    break;
                case FbMessageType.FbClientConnectionObject:
                    bufferedClientConnections.Add(flatMessage.message.AsFbClientConnectionObject().connection);
                    break;
                case FbMessageType.FbServerMessage:
                    bufferedServerMessages.Add(flatMessage.message.AsFbServerMessage());
                    break;
            }
        }

        public ClientPropsRequest CheckForClientPropsRequest()
        {
            ClientPropsRequest clientPropsRequest = bufferedClientPropsRequest;
            bufferedClientPropsRequest = null;
            return clientPropsRequest;
        }

        public ClientConnection? CheckForClientConnection()
        {
            if (bufferedClientConnections.Count > 0)
            {
                ClientConnection clientConnection = bufferedClientConnections[bufferedClientConnections.Count - 1];
                bufferedClientConnections.RemoveAt(bufferedClientConnections.Count - 1);
                return clientConnection;
            }
            return null;
        }

        public InitialWorldSync CheckForInitialWorldSync()
        {
            InitialWorldSync initialWorldSync = bufferedInitialWorldSync;
            bufferedInitialWorldSync = null;
            return initialWorldSync;
        }
        
        public WorldStateFramePackageMinimized CheckForWorldStateFramePackage()
        {
            WorldStateFramePackageMinimized worldStateFramePackage;
            if (!bufferedWorldStateFramePackages.TryDequeue(out worldStateFramePackage))
            {
                return null;
            }
            return worldStateFramePackage;
        }

        public T CheckForServerMessage<T>(FbServerMessageType serverMessageType) where T:class, IServerMessage
        {
            for (int i = 0 ; i < bufferedServerMessages.Count; ++i)
            {
                var message = bufferedServerMessages[i];
                if (message.GetServerMessageType() == serverMessageType)
                {
                    bufferedServerMessages.RemoveAt(i);
                    return message.GetMessage<T>();
                }
            }

            return null;
        }

        public int GetUdpClientEstimatedRttMs()
        {
            return udpClients.Default.GetEstimatedRttMs() + GetAdditionalFakeLatency();
        }

        private int GetAdditionalFakeLatency()
        {
            return filtersReceive.GetAddedLatency() + filtersSend.GetAddedLatency();
        }

        private void OnClientDisconnected(object sender, DisconnectReason reason)
        {
            var networkMode = udpClients.Find(sender as IUdpClient);

            DialogType dialogType = DialogType.NONE;
            switch (reason)
            {
                case DisconnectReason.Unknown:
                    dialogType = DialogType.Network_ConnectionLost;
                    break;
                case DisconnectReason.Kick:
                    dialogType = DialogType.Network_Disconnected;
                    break;
                case DisconnectReason.NotAccepted:
                    dialogType = DialogType.Network_CannotConnect;
                    break;
                case DisconnectReason.Shutdown:
                    dialogType = DialogType.Network_ServerShutDown;
                    break;
                case DisconnectReason.VersionMismatch:
                    dialogType = DialogType.Network_ClientOutOfDate;
                    break;
                case DisconnectReason.VersionMismatchClientNew:
                    dialogType = DialogType.Network_ClientVersionAheadServer;
                    break;
                case DisconnectReason.BackendFailure:
                case DisconnectReason.LoadCharacterFailed:
                case DisconnectReason.LoadPlayerSaveFailed:
                    dialogType = DialogType.Network_DataLoadError;
                    break;
                case DisconnectReason.ClientFellBehind:
                    dialogType = DialogType.Network_ClientBehindServer;
                    break;
                case DisconnectReason.RunOver:
                    dialogType = DialogType.Network_RunOver;
                    break;
                case DisconnectReason.Afk:
                    dialogType = DialogType.Network_Afk;
                    break;
                case DisconnectReason.SentBadData:
                    dialogType = DialogType.Network_BadNetworkData;
                    break;
                case DisconnectReason.GoingOffline:
                    dialogType = DialogType.Network_GoingOffline;
                    break;
                case DisconnectReason.SaveGameError:
                case DisconnectReason.SaveGameHashMismatch:
                    dialogType = CoreUtilShared.IsDevelopmentBuild() ? DialogType.Network_SaveGameError_Development : DialogType.Network_SaveGameError_OldVersion;
                    break;
                case DisconnectReason.SaveGameOldVersion:
                    dialogType = DialogType.Network_SaveGameError_OldVersion;
                    break;
                case DisconnectReason.PartyKick:
                    dialogType = DialogType.Network_PartyKick;
                    break;
            }

            Log.Assert(LogGroups.Networking, dialogType != DialogType.NONE, $"Server disconnected the client but the client is not generating a response to the disconnect. Reason: {reason}");
            
            if (dialogType != DialogType.NONE)
            {
                ServerMessageError serverMessageError = new ServerMessageError(dialogType, networkMode, reason);
                Log.Info(LogGroups.Networking, $"Server disconnect - dialog type: {serverMessageError.GetDialogType()}, reason: {serverMessageError.GetReason()}");
                bufferedServerMessages.Add(new ServerMessage(serverMessageError));
            }
        }

        public void SetStartStopFilter(NetworkFilterStopStart.Settings settings, bool send)
        {
            var filters = send ? filtersSend : filtersReceive;
            NetworkFilterStopStart filter = filters.FindFilter<NetworkFilterStopStart>();
            filter?.ResetSettings(settings);
        }

        public void SetLatencyFilter(int latencyMs, ServerConfig.ServerType serverType)
        {
            var jitterSend = filtersSend.FindFilter<NetworkFilterJitter>();
            if (jitterSend == null)
            {
                jitterSend =
                    new NetworkFilterJitter("SendLatencyJitter",
                        NetworkFilterJitter.Settings.CreateZeroed());
                filtersSend.Filters.Add(jitterSend);
            }

            var jitterRecv = filtersReceive.FindFilter<NetworkFilterJitter>();
            if (jitterRecv == null)
            {
                jitterRecv = new NetworkFilterJitter("ReceiveLatencyJitter",
                    NetworkFilterJitter.Settings.CreateZeroed());
                filtersReceive.Filters.Add(jitterRecv);
            }

            int currentEstimatedRttMs = udpClients.Default.GetEstimatedRttMs();
            int latencyToAdd = Math.Max(0, latencyMs - currentEstimatedRttMs);

            if (serverType == ServerConfig.ServerType.Local)
            {
                jitterSend.ResetSettings(NetworkFilterJitter.Settings.CreateLatency(latencyToAdd));
            }
            else
            {
                jitterSend.ResetSettings(NetworkFilterJitter.Settings.CreateLatency(latencyToAdd / 2));
                jitterRecv.ResetSettings(NetworkFilterJitter.Settings.CreateLatency(latencyToAdd / 2));
            }
        }

        public void ClearByteCounters()
        {
            bytesSentCounter.Clear();
            bytesReceivedCounter.Clear();
        }

        public NetworkByteCounter.IReadonly GetBytesSent()
        {
            return bytesSentCounter;
        }

        public NetworkByteCounter.IReadonly GetBytesReceived()
        {
            return bytesReceivedCounter;
        }
    }
}
