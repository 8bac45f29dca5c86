namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// What the client does after the server disconnected it, by reason.
    /// </summary>
    public static class DisconnectReasonHelper
    {
        /// <summary>
        /// An out-of-date client can't play until it is updated.
        /// </summary>
        public static bool ShouldClientExit(DisconnectReason reason)
        {
            return reason == DisconnectReason.VersionMismatch;
        }

        /// <summary>
        /// A player removed by the server (kick, ban) goes back to the login.
        /// </summary>
        public static bool ShouldClientLogOut(DisconnectReason reason)
        {
            return reason == DisconnectReason.Kick;
        }

        /// <summary>
        /// True when the session the player was in can't be rejoined, so the backend must stop
        /// pointing the player at it. A dropped connection, a client that fell behind or a clean
        /// leave keep it, so the player can come back.
        /// </summary>
        public static bool ShouldResetPlayerActivity(DisconnectReason reason)
        {
            switch (reason)
            {
                case DisconnectReason.Unknown:
                case DisconnectReason.ClientDisconnected:
                case DisconnectReason.ClientFellBehind:
                case DisconnectReason.Clean:
                case DisconnectReason.GoingOffline:
                    return false;
                default:
                    return true;
            }
        }
    }
}
