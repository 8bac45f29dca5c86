// Stand-in for Facepunch.Steamworks' Steamworks.SteamUser: session tickets hold bytes that carry nothing
// secret, and no microtransaction is ever authorized.
using System;
using System.Threading.Tasks;

namespace Steamworks
{
    public static class SteamUser
    {
        /// <summary>
        /// Never raised: no overlay purchase can be made here, so none is ever paid.
        /// </summary>
        public static event Action<AppId, ulong, bool> OnMicroTxnAuthorizationResponse;

        private static uint lastTicketHandle = 0;

        /// <summary>
        /// The ticket's bytes are the local user's id, which anyone may know. With no client signed
        /// in there is no ticket.
        /// </summary>
        public static AuthTicket GetAuthSessionTicket()
        {
            if (!SteamClient.IsValid)
            {
                return null;
            }

            return new AuthTicket
            {
                Handle = ++lastTicketHandle,
                Data = BitConverter.GetBytes(SteamClient.SteamId.Value),
            };
        }

        public static Task<AuthTicket> GetAuthSessionTicketAsync(double timeoutSeconds = 10.0f)
        {
            return Task.FromResult(GetAuthSessionTicket());
        }
    }
}
