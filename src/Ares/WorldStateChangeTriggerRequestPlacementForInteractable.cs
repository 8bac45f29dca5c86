/*
 * Records a player unit asking for a placement through an interactable, with a flag for ranked
 * placement that is false when the caller omits it.
 */
namespace LansaLix.Ares 
{
    public sealed class WorldStateChangeTriggerRequestPlacementForInteractable : WorldStateChange
    {
        /// <summary>
        /// A call that passes only the two handles builds an unranked request.
        /// </summary>
        public WorldStateChangeTriggerRequestPlacementForInteractable(EntityHandle interactableHandle, EntityHandle playerUnitHandle, bool isRanked = false)
        {
            Log.Assert(LogGroups.Gameplay, interactableHandle.IsValid, "Expected interactableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");

            InteractableHandle = interactableHandle;
            PlayerUnitHandle = playerUnitHandle;
            IsRanked = isRanked;
        }

        public EntityHandle InteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool IsRanked { get; private set; }
        /// <summary>
        /// The text names both handles but leaves out IsRanked, so ranked and unranked requests
        /// produce the same log line.
        /// </summary>
        public override string ToString() {
            return $"{nameof(WorldStateChangeTriggerRequestPlacementForInteractable)}-InteractableHandle:{InteractableHandle}-PlayerUnitHandle:{PlayerUnitHandle}";
        }
    }
}
