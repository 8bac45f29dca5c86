// StandalonePlayerAccountSystem.cs
// Stub player account system for standalone builds — no Steam dependency.

namespace LansaLix
{
    public sealed class StandalonePlayerAccountSystem :
        PlayerAccountSystemBase<StandalonePlayerAccountSystem.State>
    {
        public class State : PlayerAccountSystemBase<StandalonePlayerAccountSystem.State>.StateBase
        {
        }

        /// <summary>
        /// The player ID comes from client config rather than a platform, and is set before
        /// analytics so the producer ID is filled.
        /// </summary>
        protected override void InitializePlayerAccount(Components comps)
        {
            comps.playerAccount.SetPlayerId(comps.clientConfig.GetPlayerId());
            InitializeAnalytics(comps);
        }
    }
}
