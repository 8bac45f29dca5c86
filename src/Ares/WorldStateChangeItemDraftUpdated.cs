/*
 * Event record saying a player's item draft in a given draft context has changed, with a flag
 * telling whether a purchase caused the update. It has no parameterless constructor and no CopyTo,
 * so each instance is built directly, with both handles asserted valid.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeItemDraftUpdated : WorldStateChange
    {
        // Stats
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle DraftContextHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool IsUpdateFromPurchase { get; private set; }

        public WorldStateChangeItemDraftUpdated(
            EntityHandle setPlayerUnitHandle,
            EntityHandle setDraftContextHandle,
            bool setIsUpdateFromPurchase)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid);
            Log.Assert(LogGroups.Gameplay, setDraftContextHandle.IsValid);

            PlayerUnitHandle = setPlayerUnitHandle;
            DraftContextHandle = setDraftContextHandle;
            IsUpdateFromPurchase = setIsUpdateFromPurchase;
        }
    }
}
