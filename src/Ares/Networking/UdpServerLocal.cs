using System.Collections.Generic;
using JetBrains.Annotations;

namespace LansaLix.Ares.Networking
{
   public sealed class UdpServerLocal : IUdpServer
   {
      private MockNetworkPorts _manager;
      private uint             _numBytesSent;
      private uint             _numBytesReceived;

      public int GetPort() { return _port; }
      
      private int                _port        = -1;
      private Queue<ClientEvent> _dataReceived = new();

      public UdpServerLocal(MockNetworkPorts manager)
      {
         _manager = manager;
      }

      /// <summary>
      /// A port held by a server or an HTTP listener gives false with no state changed.
      /// </summary>
      public bool Create(int port)
      {
         if (!_manager.HasServerAtPort(port))
         {
            _port = port;
            _manager.ConnectServer(this);
            return true;
         }
         
         return false;
      }

      /// <summary>
      /// Ports are tried in ascending order and the first free one is bound; e.g. 7000 to 7002 with
      /// 7000 taken binds 7001. A portMin above portMax gives false without trying.
      /// </summary>
      public bool Create(int portMin, int portMax)
      {
         for (int port = portMin; port <= portMax; ++port)
         {
            if (Create(port))
            {
               return true;
            }
         }

         return false;
      }

      public void SetMaxConnections(int count)
      {
      }

      public uint GetNumBytesSent()
      {
         return _numBytesSent;
      }

      public uint GetNumBytesReceived()
      {
         return _numBytesReceived;
      }

      public void Stop()
      {
         _manager.DisconnectServer(this);
         _dataReceived.Clear();
         _port = -1;
      }

      public void SendDataToServer(ClientEvent clientEvent)
      {
         _dataReceived.Enqueue(clientEvent);
      }

      [UsedImplicitly]
      public bool Poll(int timeout, out ClientEvent clientEvent)
      {
         if (_dataReceived.Count == 0)
         {
            clientEvent= new ClientEvent();
            return false;
         }

         clientEvent = _dataReceived.Dequeue();
         // Bytes count only when polled, and connect or disconnect notices add 0.
         _numBytesReceived += (uint)clientEvent.Data.Length;
         return true;
      }

      public void SendMessageToAll(byte[] bytes, bool reliable = false)
      {
         SendDataToClients(null, 0, bytes, reliable);
      }

      public void SendMessageToClient(byte[] bytes, uint clientId, bool reliable = false)
      {
         List<uint> clientIds = new List<uint>(1);
         clientIds.Add(clientId);

         // An exclude of 0 removes nobody, since client ids start at 1.
         SendDataToClients(clientIds, excludeClientId: 0, bytes, reliable);
      }

      [UsedImplicitly]
      public void SendMessageToAllExceptClient(byte[] bytes, uint clientId, bool reliable = false)
      {
         SendDataToClients(null, clientId, bytes, reliable);
      }
      public void RemoveClient(uint clientId, DisconnectReason reason)
      {
         // Passing true makes the client raise its Disconnected event.
         _manager.DisconnectClient(clientId, reason, invokeClientDisconnectEvent: true);
      }

      private void SendDataToClients(
         List<uint> clientIds,
         uint       excludeClientId,
         byte[]     bytes,
         bool       reliable)
      {
         // Asserts the server was created and not stopped.
         Log.Assert(LogGroups.Networking, _port >= 0);

         ClientEvent clientEvent = new()
         {
            NetworkEvent = NetworkEvent.DataReceived,
            ClientId     = 0,
            Data         = bytes.Clone() as byte[] ?? System.Array.Empty<byte>()
         };
         
         // The payload is counted once per send however many clients receive it; e.g. 100 bytes to
         // 3 clients adds 100.
         _numBytesSent += (uint)clientEvent.Data.Length;
         
         _manager.SendDataToClients(_port, clientEvent, clientIds, excludeClientId);
      }

      [UsedImplicitly]
      public string GetClientIp(uint clientId)
      {
         // Returns an empty string for every client id.
         return string.Empty;
      }
   }
}
