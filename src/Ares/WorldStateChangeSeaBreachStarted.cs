/*
 * Announces that a sea breach has begun for a player unit. It bundles the interactable's handle
 * and data, the event data, and a snapshot list of choice states. The handles are asserted valid
 * first. The choice sequence is then copied into a new list, and that copy must hold at least one
 * entry.
 */
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeSeaBreachStarted : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle SeaBreachInteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public InteractableData SeaBreachInteractableData { get; private set; }
        public SeaBreachEventData SeaBreachEventData { get; private set; }
        /// <summary>
        /// Exposed read-only, and it refers to the list built in the constructor, not to the
        /// caller's sequence.
        /// </summary>
        public IReadOnlyList<SeaBreachEventChoiceState> EventChoiceStates { get; private set; }

        public WorldStateChangeSeaBreachStarted(
            EntityHandle setPlayerUnitHandle,
            EntityHandle setSeaBreachInteractableHandle,
            InteractableData setSeaBreachInteractableData,
            SeaBreachEventData setSeaBreachEventData,
            IEnumerable<SeaBreachEventChoiceState> setEventChoiceStates)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setSeaBreachInteractableHandle.IsValid, "Expected setSeaBreachInteractableHandle to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            SeaBreachInteractableHandle = setSeaBreachInteractableHandle;
            SeaBreachInteractableData = setSeaBreachInteractableData;
            SeaBreachEventData = setSeaBreachEventData;
            // Copying enumerates the sequence once, so later changes to the caller's collection do
            // not reach EventChoiceStates. A null sequence makes the List constructor throw
            // ArgumentNullException.
            EventChoiceStates = new List<SeaBreachEventChoiceState>(setEventChoiceStates);

            // Checked after the copy because an IEnumerable has no count until it is enumerated;
            // for example, an empty array yields Count 0 and fails this assert.
            Log.Assert(LogGroups.Gameplay, EventChoiceStates.Count > 0, "Expected setSeaBreachInteractableHandle to be non-empty");
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeSeaBreachStarted)}-PlayerUnitHandle:{PlayerUnitHandle}-SeaBreachInteractableHandle:{SeaBreachInteractableHandle}-SeaBreachInteractableData:{SeaBreachInteractableData.DebugName}-SeaBreachEventData:{SeaBreachEventData.DebugName}-EventChoiceStates.Count:{EventChoiceStates.Count}";
        }
    }
}
