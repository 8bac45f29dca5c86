/*
 * Wraps another IUdpClient and passes each queried value by ref through ReplayHelper.Replay,
 * returning whatever that call leaves: sequence numbers, connection state, round-trip estimate and
 * received bytes. While a replay is playing, a UdpClientNone takes the place of the real client,
 * so Start, Send and Stop go nowhere and the values come from the replay helper. Disconnects are
 * routed through a ReplayCallback before Disconnected is raised.
 */
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking
{
   public sealed class UdpClientReplay : IUdpClient
   {
      public event System.EventHandler<DisconnectReason> Disconnected;
      
      public int GetNextSequence()
      {
         int sequence = udpClient.GetNextSequence();
         ReplayHelper.Replay.RecPlayUdpClientNextSequence(ref sequence);
         return sequence;
      }
      public void ResetSequence() => udpClient.ResetSequence();
      
      private IUdpClient udpClient;

      public UdpClientReplay(IUdpClient udpClientReal)
      {
         udpClient = ReplayHelper.Replay.IsPlaying() ? new UdpClientNone() : udpClientReal;

         // Register for Callbacks
         callbackOnDisconnected.Register(ThreadUtil.ArtemisContext.ReplayCallbacks, HandleOnDisconnected, "UdpClientReplay.Disconnected");

         // The reason travels through the callback as uint and is cast back in
         // HandleOnDisconnected.
         udpClient.Disconnected += (sender, reason) =>  callbackOnDisconnected.Invoke((uint)reason);
      }

      public bool IsConnected()
      {
         bool isConnected = udpClient.IsConnected();
         ReplayHelper.Replay.RecPlayUdpClientIsConnected(ref isConnected);
         return isConnected;
      }

      public int GetEstimatedRttMs()
      {
         int rttMsEstimated = udpClient.GetEstimatedRttMs();
         ReplayHelper.Replay.RecPlayUdpClientEstimatedRtt(ref rttMsEstimated);
         return rttMsEstimated;
      }

      public void Start(string ip, int port)
      {
         udpClient.Start(ip, port);
      }

      public void Stop(DisconnectReason reason)
      {
         udpClient.Stop(reason);
      }

      public void Send(byte[] bytes, bool reliable = false)
      {
         udpClient.Send(bytes, reliable);
      }

      public byte[] Receive()
      {
         byte[] bytesReceived = udpClient.Receive();
         ReplayHelper.Replay.RecPlayUdpClientReceive(ref bytesReceived);
         return bytesReceived;
      }

      /// <summary>
      /// Set by a field initializer, which runs before the constructor body, so it exists when
      /// Register is called.
      /// </summary>
      private ReplayCallback<uint> callbackOnDisconnected = new ReplayCallback<uint>();

      private void HandleOnDisconnected(uint reason)
      {
         Disconnected?.Invoke(this, (DisconnectReason)reason);
      }
   }
}
