/*
 * Wraps another IUdpServer and passes the port, create results, poll results and client addresses
 * by ref through ReplayHelper.Replay, returning what that call leaves. During full replay playback
 * no inner server is kept. Sends, stops and connection limits then do nothing, and byte counters
 * report 0. Reported values start from defaults (port 0, false, an empty event, an empty string)
 * before the replay helper call.
 */
using JetBrains.Annotations;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking
{
   public class UdpServerReplay : IUdpServer
   {
      private IUdpServer udpServer;
      
      public UdpServerReplay(IUdpServer setUdpServer)
      {
         // The inner server is dropped only for IsPlayingFull; other replay states keep it.
         udpServer = ReplayHelper.Replay.IsPlayingFull() ? null : setUdpServer;
      }

      
      public int GetPort()
      {
         int servicePort = udpServer?.GetPort() ?? 0;
         ReplayHelper.Replay.RecPlayUdpServerPort(ref servicePort);
         return servicePort;
      }
      
      public bool Create(int port)
      {
         bool created = udpServer?.Create(port) ?? false;
         ReplayHelper.Replay.RecPlayUdpServerCreate(ref created);
         return created;
      }
      
      public bool Create(int portMin, int portMax)
      {
         bool created = udpServer?.Create(portMin, portMax) ?? false;
         ReplayHelper.Replay.RecPlayUdpServerCreate(ref created);
         return created;
      }

      public void SetMaxConnections(int count)
      {
         udpServer?.SetMaxConnections(count);
      }

      public void Stop()
      {
         udpServer?.Stop();
      }
      
      /// <summary>
      /// Kept across calls and passed by ref with each poll result, so the replay helper sees, and
      /// may change, the previous result.
      /// </summary>
      private bool pollResultPrev = false;
      
      public bool Poll(int timeout, out ClientEvent clientEvent)
      {
         // With no inner server the result stays false and the event empty unless the replay
         // helper changes the result.
         bool pollResult = false;
         if (udpServer != null)
         {
            pollResult = udpServer.Poll(timeout, out clientEvent);
         }
         else
         {
            clientEvent = new ClientEvent();
         }
         
         ReplayHelper.Replay.RecPlayUdpServerPoll(ref pollResult, ref pollResultPrev, clientEvent);
         
         return pollResult;
      }

      public void SendMessageToAll(byte[] bytes, bool reliable = false)
      {
         udpServer?.SendMessageToAll(bytes, reliable);
      }

      public void SendMessageToClient(byte[] bytes, uint clientId, bool reliable = false)
      {
         udpServer?.SendMessageToClient(bytes, clientId, reliable);
      }

      public void SendMessageToAllExceptClient(byte[] bytes, uint clientId, bool reliable = false)
      {
         udpServer?.SendMessageToAllExceptClient(bytes, clientId, reliable);
      }

      public void RemoveClient(uint clientId, DisconnectReason reason)
      {
         udpServer?.RemoveClient(clientId, reason);
      }

      public uint GetNumBytesSent()
      {
         if (udpServer == null)
            return 0;

         return udpServer.GetNumBytesSent();
      }

      public uint GetNumBytesReceived()
      {
         if (udpServer == null)
            return 0;

         return udpServer.GetNumBytesReceived();
      }

      [UsedImplicitly]
      public string GetClientIp(uint clientId)
      {
         string ip = udpServer?.GetClientIp(clientId) ?? string.Empty;
         
         ReplayHelper.Replay.RecPlayUdpServerClientIp(ref ip);
         return ip;
      }
   }
}
