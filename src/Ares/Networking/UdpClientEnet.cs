/*
 * Client side of a UDP connection built on the ENet library. One host is created up front and
 * Start opens a peer to a server. Receive must be called regularly, since it both services the
 * host and returns packet data. A Connect event records the channel that Send uses, while a
 * disconnect or timeout clears the peer and raises Disconnected with the code the server sent.
 */
using System;
using ENet;
using JetBrains.Annotations;

namespace LansaLix.Ares.Networking
{
   public class UdpClientEnet : IUdpClient
   {
      public event EventHandler<DisconnectReason> Disconnected;
      
      public const int RttUnknown = -1;  // RTT value when client is not connect or cannot be calculated

      /// <summary>
      /// Pre-increment, so the first value after a reset is 1.
      /// </summary>
      public int GetNextSequence() => ++sequence;
      public void ResetSequence() => sequence = 0;
      
      private int sequence = 0;
      
      private Host host;
      private Peer peer;
      /// <summary>
      /// Stays 0 until a Connect event sets it.
      /// </summary>
      private byte channelId;

      public UdpClientEnet()
      {
         host = new Host();
         host.Create();
      }

      public bool IsConnected()
      {
         // The peer is set as soon as Start calls Connect, so this is true while the handshake is
         // still pending; it turns false after Stop or a disconnect event clears the peer.
         return host != null && host.IsSet && peer.IsSet;
      }
      
      public int GetEstimatedRttMs()
      {
         // ENet's round-trip time for the peer, cast to int; RttUnknown when there is no peer.
         return peer.IsSet ? (int)peer.RoundTripTime : RttUnknown;
      }
      
      /// <summary>
      /// The port is cast to ushort, so it must lie within 0 to 65535.
      /// </summary>
      public void Start(string ip, int port)
      {
         Address address = new Address();
         address.SetHost(ip);
         address.Port = (ushort)port;

         peer = host.Connect(address); 
         Log.Info(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Start connection to server {peer.IP}:{peer.Port}");
      }

      public void Stop(DisconnectReason reason)
      {
         Log.Info(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Stop - trying disconnect (peer.IsSet: {peer.IsSet})");
         if (peer.IsSet)
         {
            Log.Info(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Stop - peer.DisconnectNow");
            
            // The reason code is passed with DisconnectNow() so the remote peer
            // receives it as the data of its Disconnect event.
            peer.DisconnectNow((uint)reason);
         
            // Drop our reference to the peer.
            peer = default;
         }
         
         Log.Info(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Stop - complete");
      }

      /// <summary>
      /// Nothing is sent before Start provides a peer; exceptions are logged, not thrown. The
      /// reliable flag maps to PacketFlags.Reliable, otherwise no flags are set.
      /// </summary>
      public void Send(byte[] bytes, bool reliable = false)
      {
         try
         {
            if (!peer.IsSet)
               return;
         
            Packet packet = new Packet();
            packet.Create(bytes, reliable ? PacketFlags.Reliable : PacketFlags.None);
            peer.Send(channelId, ref packet);
         }
         catch (Exception ex)
         {
            Log.Error(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Send exception: {ex}");
         }
      }

      public byte[] Receive()
      {
         if (host == null || !host.IsSet)
            return null;

         Event netEvent;
         // Already queued events are taken first, and the host is only serviced, with a zero
         // timeout so the call never waits, when none are pending; one event is handled per call.
         if (host.CheckEvents(out netEvent) <= 0)
         {
            if (host.Service(0, out netEvent) <= 0)
               return null;
         }

         switch (netEvent.Type)
         {
            case EventType.Connect:
               // Returns null after storing the channel, so callers only ever get payload bytes.
               channelId = netEvent.ChannelID;
               Log.Info(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Client connected to server, channelId {netEvent.ChannelID}");
               break;

            case EventType.Disconnect:
            case EventType.Timeout:
               // The event's Data holds the code the server passed when disconnecting, cast to
               // DisconnectReason; this case also returns null.
               Log.Info(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Client disconncted from server ({netEvent.Type}). Reason: {netEvent.Data.ToString("x8")}");
               if (netEvent.Type == EventType.Timeout)
               {
                  Log.Warning(LogGroups.Networking, $"{nameof(UdpClientEnet)}: Client timed out from server connection");
               }
               // The native peer is released by ENet, so drop our handle before notifying.
               peer = default;
               // Handlers run after the peer is cleared, so IsConnected() is already false inside
               // them.
               Disconnected?.Invoke(this, (DisconnectReason)netEvent.Data);
               break;

            case EventType.Receive:
            {
               // Copy the ENet packet into a managed byte[] and release the packet.
               byte[] bytes = new byte[netEvent.Packet.Length];
               netEvent.Packet.CopyTo(bytes);
               netEvent.Packet.Dispose();
               return bytes;
            }
         }

         // Events other than Receive yield null.
         return null;
      }
   }
}
