/*
 * Records that a party vote settled on one interactable, with an optional party id. The
 * interactable handle is asserted, and a missing party id is kept as null.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePartyVoteAgreedOnInteractable : WorldStateChange
    {
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string PartyId { get; private set; }

        /// <summary>
        /// partyId defaults to null when the caller leaves it out.
        /// </summary>
        public WorldStateChangePartyVoteAgreedOnInteractable(EntityHandle interactableHandle, string partyId = null)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");

            InteractableHandle = interactableHandle;
            PartyId = partyId;
        }

        public override string ToString()
        {
            // A null party id prints as "none"; an empty string prints as nothing after the colon.
            return $"{nameof(WorldStateChangePartyVoteAgreedOnInteractable)}-InteractableHandle:{InteractableHandle}-PartyId:{(PartyId == null ? "none" : PartyId)}";
        }
    }
}
