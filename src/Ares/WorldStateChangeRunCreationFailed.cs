/*
 * Reports a failed run creation for a player with two cause flags and a reason key; no argument is
 * checked.
 */
namespace LansaLix.Ares {
    public class WorldStateChangeRunCreationFailed : WorldStateChange
    {
        public EntityHandle PlayerHandle { get; private set; }
        public bool PartyIdIsInvalid { get; private set; }
        public bool PartyMembersMissing { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one has a public setter, so the key can change after
        /// construction.
        /// </summary>
        public string FailureReasonKey { get; set; } = string.Empty;
        
        public WorldStateChangeRunCreationFailed(EntityHandle playerHandle, bool partyIdIsInvalid, bool partyMembersMissing, string failureReasonKey)
        {
            PlayerHandle = playerHandle;
            PartyIdIsInvalid = partyIdIsInvalid;
            PartyMembersMissing = partyMembersMissing;
            FailureReasonKey = failureReasonKey;
        }
    }
}
