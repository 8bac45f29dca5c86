/*
 * Records that a player stopped channeling and the reason it ended. When no reason is passed, the
 * reason defaults to CompletedSuccessfully, so any other outcome must be passed explicitly.
 */
namespace LansaLix.Ares {
    public class WorldStateChangeChannelingStopped : WorldStateChange {
        public EntityHandle PlayerHandle { get; private set; }
        
        public PlayerVotingHelper.EndVoteReason Reason { get; private set; }

        public WorldStateChangeChannelingStopped( EntityHandle playerHandle, PlayerVotingHelper.EndVoteReason reason = PlayerVotingHelper.EndVoteReason.CompletedSuccessfully ) {
            PlayerHandle = playerHandle;
            Reason = reason;
        }

        public override string ToString() {
            return $"{nameof(WorldStateChangeChannelingStopped)}-PlayerUnitHandle:{PlayerHandle}-Reason:{Reason}";
        }
    }
}
