/*
 * Describes a player unit starting a party vote of a given type through an interactable. The
 * constructor checks both handles and the vote type, then stores the three values for read-only
 * access.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeTriggerPartyStartVoteForInteractable : WorldStateChange
    {
        public WorldStateChangeTriggerPartyStartVoteForInteractable(EntityHandle interactableHandle, EntityHandle playerUnitHandle, PartyVoteType partyVoteType)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            // PartyVoteType.Invalid is rejected, since a vote needs a concrete type.
            Log.Assert(LogGroups.Gameplay, partyVoteType != PartyVoteType.Invalid, "Expected partyVoteType to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
            PartyVoteType = partyVoteType;
        }
        
        /// <summary>
        /// The InvalidEntity initializers run before the constructor body and are then overwritten,
        /// so a constructed instance holds the handles the caller passed in.
        /// </summary>
        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public PartyVoteType PartyVoteType { get; private set; }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeTriggerPartyStartVoteForInteractable)}-" +
                   $"InteractableHandle:{InteractableHandle}-" +
                   $"PlayerUnitHandle:{PlayerUnitHandle}-" +
                   $"PartyVoteType:{PartyVoteType}";
        }
    }
}
