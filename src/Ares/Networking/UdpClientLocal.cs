using System.Collections.Generic;
using JetBrains.Annotations;

namespace LansaLix.Ares.Networking
{
   public sealed class UdpClientLocal : IUdpClient
   {
      public event System.EventHandler<DisconnectReason> Disconnected;
      
      public int GetNextSequence() => ++sequence;
      public void ResetSequence() => sequence = 0;

      public bool          IsActive()    => _active;
      public uint          GetClientId() => _clientId;
      public int           GetPort()     => _port;
      
      private MockNetworkPorts _manager;
      private bool             _active;
      private uint             _clientId;
      private int              _port;

      private Queue<ClientEvent> _dataReceived = new();

      public UdpClientLocal(MockNetworkPorts manager)
      {
         _manager = manager;
      }
      
      public void SetClientId(uint clientId)
      {
         _clientId = clientId;
      }

      private int sequence = 0;

      public bool IsConnected()
      {
         return _active;
      }
      public int GetEstimatedRttMs()
      {
         return 2; // always 2ms
      }
      
      //
      // IUdpClient Implementation
      //
      public void Start(string ip, int port)
      {
         // Active flag and port are set before registering: the manager reads the port for its
         // Connect notice, and SendDataToClient drops events while inactive.
         _active = true;
         _port   = port;

         _manager.ConnectClient(this);
      }

      public void Stop(DisconnectReason reason)
      {
         // Passing false means a client stopping itself does not raise Disconnected; a server-side
         // RemoveClient passes true.
         _manager.DisconnectClient(this, reason, false);
      }

      public void NotifyDisconnect(DisconnectReason reason, bool invokeClientDisconnectEvent)
      {
         _active = false;
         // Pending events are dropped so a later Start does not read events from the earlier
         // connection.
         _dataReceived.Clear();

         if (invokeClientDisconnectEvent)
         {
            Disconnected?.Invoke(this, reason);
         }
      }

      public void SendDataToClient(ClientEvent clientEvent)
      {
         if (!IsActive())
            return;
         
         _dataReceived.Enqueue(clientEvent);
      }

      public void Send(byte[] bytes, bool reliable = false)
      {
         if (!IsActive())
            return;

         ClientEvent clientEvent = new ClientEvent
         {
            NetworkEvent = NetworkEvent.DataReceived,
            ClientId     = _clientId,
            Data         = bytes.Clone() as byte[] ?? System.Array.Empty<byte>()
         };

         _manager.SendDataToServers(_port, clientEvent);
      }

      [CanBeNull]
      public byte[] Receive()
      {
         if (!IsActive() || _dataReceived.Count == 0)
            return null;

         // Only Data is returned, so Connect and Disconnect notices from a server arrive as
         // zero-length arrays.
         return _dataReceived.Dequeue().Data;
      }
   }
}
