/*
 * Simulates a network inside one process. UDP servers, UDP clients and HTTP listeners register
 * here by port, and data moves between them by direct calls instead of sockets. Clients get ids
 * counting up from 1 as they connect. Each side learns of the other's connects and disconnects
 * through ClientEvents queued on it. Server sends reach every client on the port unless filtered
 * by an id list or an excluded id, while client data and HTTP requests go to the single match on
 * the port.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
   public sealed class MockNetworkPorts
   {
      /// <summary>
      /// True if either a UDP server or an HTTP listener holds the port, so UdpServerLocal.Create
      /// refuses a port an HTTP listener already uses.
      /// </summary>
      public bool HasServerAtPort(int port)
      {
         return _servers.Exists(server => server.GetPort() == port) ||
                _httpListeners.Exists(listener => listener.GetPort() == port);
      }

      /// <summary>
      /// A repeated connect of the same server asserts and is ignored, so it is never listed twice;
      /// otherwise clients already on the port get a Connect event with ClientId 0.
      /// </summary>
      public void ConnectServer(UdpServerLocal server)
      {
         if (_servers.Contains(server))
         {
            Log.Assert(LogGroups.Networking, false, "MockUdpServerManager: Connecting server when already connected");
            return;
         }
         
         _servers.Add(server);

         // Notify Clients of Server
         SendDataToClients(server.GetPort(), new ClientEvent
         {
            NetworkEvent = NetworkEvent.Connect,
            ClientId     = 0,
            Data         = new byte[] {}   // All ClientEvents have a Span, so correct size is important
         });
      }

      public void DisconnectServer(UdpServerLocal server)
      {
         if (!_servers.Contains(server))
         {
            Log.Assert(LogGroups.Networking, false, "MockUdpServerManager: Disconnecting server not connected");
            return;
         }
         
         _servers.Remove(server);

         // Notify Clients of disconnections
         SendDataToClients(server.GetPort(), new ClientEvent
         {
            NetworkEvent = NetworkEvent.Disconnect,
            ClientId     = 0,
            Data         = new byte[] {}   // All ClientEvents have a Span, so correct size is important
         });
      }

      /// <summary>
      /// Hands one shared event to each client on the port whose id is not excludeClientId and,
      /// when clientIds is given, is in that list. Since ids start at 1, an exclude of 0 removes
      /// nobody; e.g. clientIds {3} with exclude 0 reaches only client 3 on that port.
      /// </summary>
      public void SendDataToClients(
         int                port,
         ClientEvent        clientEvent,
         List<uint>         clientIds       = null, 
         uint               excludeClientId = 0)
      {
         for (int i = 0; i < _clients.Count; ++i)
         {
            if (_clients[i].GetPort() == port &&
                _clients[i].GetClientId() != excludeClientId &&
                (clientIds == null || clientIds.Contains(_clients[i].GetClientId())))
            {
               _clients[i].SendDataToClient(clientEvent);
            }
         }
      }

      public void ConnectClient(UdpClientLocal client)
      {
         if (_clients.Contains(client))
         {
            Log.Assert(LogGroups.Networking, false, "MockUdpServerManager: Connecting client when already connected");
            return;
         }

         // The id is assigned before the client is listed and before servers are notified, so the
         // Connect event carries it; e.g. the first client gets 1 and the second gets 2, and ids
         // are never reused.
         client.SetClientId(_clientIdNext);
         _clientIdNext++;
         _clients.Add(client);

         SendDataToServers(client.GetPort(), new ClientEvent
         {
            NetworkEvent = NetworkEvent.Connect,
            ClientId     = client.GetClientId(),
            Data         = new byte[] {}
         });
      }

      /// <summary>
      /// Unknown clients are ignored without an assert. The client is made inactive and its queue
      /// cleared before removal, then servers get a Disconnect with its id and the reason.
      /// </summary>
      public void DisconnectClient(UdpClientLocal client, DisconnectReason reason, bool invokeClientDisconnectEvent)
      {
         if (!_clients.Contains(client))
         {
            return;
         }
         
         client.NotifyDisconnect(reason, invokeClientDisconnectEvent);
         _clients.Remove(client);
         
         SendDataToServers(client.GetPort(), new ClientEvent
         {
            NetworkEvent = NetworkEvent.Disconnect,
            ClientId     = client.GetClientId(),
            Data         = new byte[] {},
            DisconnectReason = reason
         });
      }

      /// <summary>
      /// Does nothing if no connected client has this id.
      /// </summary>
      public void DisconnectClient(uint clientId, DisconnectReason reason, bool invokeClientDisconnectEvent)
      {
         UdpClientLocal client = _clients.Find(c => c.GetClientId() == clientId);
         if (client != null)
         {
            DisconnectClient(client, reason, invokeClientDisconnectEvent);
         }
      }

      /// <summary>
      /// Every server on the port receives the event; the assert flags more than one server sharing
      /// a port.
      /// </summary>
      public void SendDataToServers(int port, ClientEvent clientEvent)
      {
         int serversFound = 0;
         foreach(var server in _servers)
         {
            if (server.GetPort() == port)
            {
               server.SendDataToServer(clientEvent);
               serversFound++;
            }
         }
         
         Log.Assert(LogGroups.Networking, serversFound <= 1);
      }

      public void Connect(HttpListenerLocal httpListener)
      {
         if (_httpListeners.Contains(httpListener))
         {
            Log.Assert(LogGroups.Networking, false, 
               "HttpListenerServerManager: Connecting server when already connected");
            return;
         }
         
         _httpListeners.Add(httpListener);
      }

      public void Disconnect(HttpListenerLocal httpListener)
      {
         if (!_httpListeners.Contains(httpListener))
         {
            Log.Assert(LogGroups.Networking, false, 
               "HttpListenerServerManager: Disconnecting server not connected");
            return;
         }
         
         _httpListeners.Remove(httpListener);
      }

      /// <summary>
      /// Passes the request and its callback to the listener on the port; with no match nothing is
      /// called back. The count is read once before the loop.
      /// </summary>
      public void SendRequestToListeners(
         int                         port, 
         HttpRequestBase.RequestNonCloudParams request,
         OnCompleteDelegate          onComplete)
      {
         int httpListenerCount = _httpListeners.Count;
         int httpListenersFound = 0;
         for (int i = 0; i < httpListenerCount; ++i)
         {
            if (_httpListeners[i].GetPort() == port)
            {
               _httpListeners[i].SendRequest(request, onComplete);
               httpListenersFound++;
            }
         }

         Log.Assert(LogGroups.Networking, httpListenersFound <= 1);
      }

      /// <summary>
      /// Starts at 1, so no client has id 0, the ClientId used on events sent by servers.
      /// </summary>
      private uint _clientIdNext = 1;

      private List<UdpServerLocal>    _servers       = new();
      private List<UdpClientLocal>    _clients       = new();
      private List<HttpListenerLocal> _httpListeners = new();
   }
}
