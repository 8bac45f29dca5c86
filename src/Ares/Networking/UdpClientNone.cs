/*
 * Client that never connects anywhere: Start and Stop only flip the flag IsConnected reports, Send
 * discards data, Receive always returns null and the round-trip estimate is fixed at 2 ms.
 */
using JetBrains.Annotations;

namespace LansaLix.Ares.Networking
{
   public sealed class UdpClientNone : IUdpClient
   {
      /// <summary>
      /// Declared for the interface but never raised here.
      /// </summary>
      public event System.EventHandler<DisconnectReason> Disconnected;
      
      public int GetNextSequence() => ++sequence;
      public void ResetSequence() => sequence = 0;
      
      private bool active = false;
      private int sequence = 0;

      public bool IsConnected()
      {
         return active;
      }

      public int GetEstimatedRttMs()
      {
         return 2;
      }
      
      public void Start(string ip, int port)
      {
         active = true;
      }

      public void Stop(DisconnectReason reason)
      {
         active = false;
      }

      public void Send(byte[] bytes, bool reliable = false)
      {
      }

      [CanBeNull]
      public byte[] Receive()
      {
         return null;
      }
   }
}
