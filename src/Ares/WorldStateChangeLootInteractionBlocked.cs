/*
 * Event record that a unit's loot interaction was blocked. It carries a localized message and,
 * optionally, the loot the unit tried to pick up and the loot it tried to drop.
 */
using LansaLix.Ares.Networking;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeLootInteractionBlocked : WorldStateChange
    {
        public EntityHandle UnitHandle { get; private set; }
        /// <summary>
        /// Both loot handles are optional and never asserted, so either may hold an invalid handle.
        /// </summary>
        public EntityHandle OptionalLootToPickupHandle { get; private set; }
        public EntityHandle OptionalLootToDropHandle { get; private set; }
        
        public MsgLocalizedText Message { get; private set; }

        public WorldStateChangeLootInteractionBlocked(EntityHandle setUnitHandle, EntityHandle optionalLootToPickupHandle, EntityHandle optionalLootToDropHandle, MsgLocalizedText setMessage)
        {
            Log.Assert(LogGroups.Gameplay, setUnitHandle.IsValid, "Expected setUnitHandle to be valid");
            // The unit handle and the message are the required parts; the message must report
            // IsValid().
            Log.Assert(LogGroups.Gameplay, setMessage.IsValid(), "Expected setMessage to be valid");

            UnitHandle = setUnitHandle;
            OptionalLootToPickupHandle = optionalLootToPickupHandle;
            OptionalLootToDropHandle = optionalLootToDropHandle;
            Message = setMessage;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeLootInteractionBlocked)}-UnitHandle:{UnitHandle}-OptionalLootToPickupHandle:{OptionalLootToPickupHandle}-OptionalLootToDropHandle:{OptionalLootToDropHandle}-Message:{Message}";
        }
    }
}
