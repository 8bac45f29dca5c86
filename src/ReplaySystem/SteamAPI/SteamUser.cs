/*
 * Routes Steam user calls through the external-call helper and the replay helper. Initialize must
 * run before microtransaction responses can reach OnMicroTxnAuthorizationResponse. Steam's event
 * feeds a ReplayCallback registered with the replay callback context, and that callback raises the
 * public event through HandleMicroTxnAuthorizationResponse.
 */
using System;
using System.Threading.Tasks;
using LansaLix.ReplaySystem.SteamAPI;
using Steamworks;

namespace LansaLix.ReplaySystem.SteamAPI
{
	public static class SteamUser
	{
		public static event Action<uint, ulong, bool> OnMicroTxnAuthorizationResponse;

		private static ReplayCallback<uint, ulong, bool> callbackOnMicroTxnAuthorizationResponse = new();

		public static void Initialize()
		{
			callbackOnMicroTxnAuthorizationResponse.Register(ThreadUtil.ArtemisContext.ReplayCallbacks, HandleMicroTxnAuthorizationResponse, "SteamUser.OnMicroTxnAuthorizationResponse");
			// The AppId is cast to uint so the three arguments match the callback's uint, ulong,
			// bool signature.
			Steamworks.SteamUser.OnMicroTxnAuthorizationResponse += (AppId appId, ulong orderId, bool authorized) =>
			{
				callbackOnMicroTxnAuthorizationResponse.Invoke((uint)appId, orderId, authorized);
			};
		}

		public static AuthTicket GetAuthSessionTicket()
		{
			AuthTicket retValue = ThreadUtil.CallExternalLibFunc(Steamworks.SteamUser.GetAuthSessionTicket, new AuthTicket());
			ReplayHelper.Replay.RecPlaySteamUserGetAuthSessionTicket(ref retValue);
			return retValue;
		}

		public static async Task<AuthTicket> GetAuthSessionTicketAsync(double timeoutSeconds = 10.0f)
		{
			// RecPlayAwait receives 5000, independent of the Steam timeoutSeconds. The fallback is
			// an already completed task holding an empty ticket.
			var retValue = await ThreadUtil.CallExternalLibFunc(() => Steamworks.SteamUser.GetAuthSessionTicketAsync(timeoutSeconds), Task.FromResult<AuthTicket>(new AuthTicket())).RecPlayAwait(5000);
			ReplayHelper.Replay.RecPlaySteamUserGetAuthSessionTicket(ref retValue);
			return retValue;
		}

		private static void HandleMicroTxnAuthorizationResponse(uint appId, ulong orderId, bool authorized)
		{
			OnMicroTxnAuthorizationResponse?.Invoke(appId, orderId, authorized);
		}
	}
}
