/*
 * Holds one IUdpClient per NetworkMode in an array indexed by NetworkModeExt.GetIndex; the
 * constructor fills only the Default and OfflineSoloRun slots. Get returns a mode's client and
 * Find maps a client back to its mode. Both log an error and fall back to Default when nothing
 * matches.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace LansaLix.Ares.Networking
{
   public sealed class UdpClientSwitcher
   {
      public UdpClientSwitcher(IUdpClient setUdpClientDefault, 
                               IUdpClient setUdpClientOfflineSoloRun)
      {
         udpClients = new IUdpClient[NetworkModeExt.Values.Count]; 
         
         udpClients[NetworkModeExt.GetIndex(NetworkMode.Default)] = setUdpClientDefault; 
         udpClients[NetworkModeExt.GetIndex(NetworkMode.OfflineSoloRun)] = setUdpClientOfflineSoloRun; 
      }

      public IUdpClient Default => Get(NetworkMode.Default);

      public IUdpClient Get(NetworkMode mode)
      {
         // Any mode other than the two set in the constructor yields null here, so it logs and
         // gets the Default client.
         IUdpClient client = udpClients.GetValueOrDefault(NetworkModeExt.GetIndex(mode));
         if (client == null)
         {
            Log.Error(LogGroups.Networking, $"{nameof(UdpClientSwitcher)}: No UdpClient set for mode {mode}");
            client = udpClients[NetworkModeExt.GetIndex(NetworkMode.Default)];
         }
         
         return client;
      }

      public NetworkMode Find(IUdpClient udpClientToFind)
      {
         if (udpClientToFind != null)
         {
            // Modes are searched in NetworkModeExt.Values order, so if one client fills both slots
            // the first listed mode is returned.
            for (int i = 0; i < NetworkModeExt.Values.Count; i++)
            {
               if (udpClients[NetworkModeExt.GetIndex(NetworkModeExt.Values[i].value)] == udpClientToFind)
               {
                  return NetworkModeExt.Values[i].value;
               }
            }
         }
         
         Log.Error(LogGroups.Networking, $"UdpClient not found (is null {udpClientToFind == null}");
         return NetworkMode.Default;
      }

      // Member Variables:
      private IUdpClient[] udpClients;
   }
}
