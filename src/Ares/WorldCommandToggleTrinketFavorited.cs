/*
 * Defines the client command that flips whether a trinket is a favorite of the requesting player
 * unit. Resolve reads the current flag from InventoryDB and asks TrinketsHelper to remove or add
 * the favorite.
 */
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public partial class WorldCommandToggleTrinketFavorited : WorldCommand
    {
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;
        private string trinketDataId = string.Empty;
        
        public WorldCommandToggleTrinketFavorited()
        {
            
        }

        public WorldCommandToggleTrinketFavorited(EntityHandle setRequestingPlayerUnitHandle, SharedSOs.TrinketData setTrinkteData)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
            // Only the Guid is kept, so the command carries a string id rather than the trinket
            // data itself.
            trinketDataId = setTrinkteData.Guid;
        }
        
        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandToggleTrinketFavorited;
        
        public override bool CanBeSentFromClient() => true;

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() => requestingPlayerUnitHandle;

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InventoryDB inventoryDB = worldState.GetInventoryDB();
            // Nothing happens unless three things hold: the handle is valid, the id is non-empty,
            // and TryGetTrinketIsFavorited succeeds. When that call fails, no favorite is added or
            // removed.
            if (requestingPlayerUnitHandle.IsValid && !string.IsNullOrEmpty(trinketDataId) && inventoryDB.TryGetTrinketIsFavorited(requestingPlayerUnitHandle, trinketDataId, out bool isCurrentlyFavorited))
            {
                if (isCurrentlyFavorited)
                {
                    Ares.TrinketsHelper.TryRemoveTrinketFavorited(requestingPlayerUnitHandle, trinketDataId, worldState, assetLibrary, worldStateChanges);
                }
                else
                {
                    Ares.TrinketsHelper.TryAddTrinketFavorited(requestingPlayerUnitHandle, trinketDataId, worldState, assetLibrary, worldStateChanges);
                }
            }
        }
    }
}
