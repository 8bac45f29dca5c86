/*
 * Implements IServerWebSocket as a no-op: every task completes at once without doing anything,
 * ShouldReconnect reports false, CheckForAdminActions returns null, and both byte counters stay at
 * zero. A caller polling it therefore sees no admin action, no reconnect and no traffic.
 */
using System.Threading.Tasks;

namespace LansaLix.Ares.Networking
{
	public class NullServerWebSocket : IServerWebSocket
	{
		public Task Connect(string serverPlayerId, string authorizationHeader)
		{
			return Task.CompletedTask;
		}

		public bool ShouldReconnect()
		{
			return false;
		}
		
		public void UpdateAuthorizationHeader(string authorizationHeader)
		{
			
		}


		public Task Disconnect(bool isServerStop)
		{
			return Task.CompletedTask;
		}

		public Task BroadcastToClients(MsgLocalizedText message)
		{
			return Task.CompletedTask;
		}

		public Task SendPartyRunReady(WebSocketMessage.PlayerCharacter[] playerCharacters)
		{
			return Task.CompletedTask;
		}

		public Task SendPartyRunDestroyed(WebSocketMessage.PlayerCharacter[] playerCharacters)
		{
			return Task.CompletedTask;
		}
		
		public IAdminAction CheckForAdminActions()
		{
			return null;
		}

		public uint GetNumBytesSent()
		{
			return 0;
		}

		public uint GetNumBytesReceived()
		{
			return 0;
		}
	}
}
