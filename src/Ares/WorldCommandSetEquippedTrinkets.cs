/*
 * Defines the client command that sets which trinkets a player unit has equipped for its current
 * class. The constructor records the Guid of each finished trinket. Resolve removes the ids the
 * AssetLibrary cannot find, then hands the rest to TrinketsHelper.
 */
using System.Collections.Generic;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public partial class WorldCommandSetEquippedTrinkets : WorldCommand
    {
        private EntityHandle requestingPlayerUnitHandle = EntityHandle.InvalidEntity;
        private List<string> trinketDataIds = new List<string>();
        
        public WorldCommandSetEquippedTrinkets()
        {
            
        }
        
        public WorldCommandSetEquippedTrinkets(EntityHandle setRequestingPlayerUnitHandle, IEnumerable<SharedSOs.TrinketData> setTrinkets)
        {
            Log.Assert(LogGroups.Gameplay, setRequestingPlayerUnitHandle.IsValid, "Expected setRequestingPlayerUnitHandle to be valid");
            requestingPlayerUnitHandle = setRequestingPlayerUnitHandle;
            
            trinketDataIds.Clear();
            foreach (var trinket in setTrinkets)
            {
                // Trinkets flagged IsWorkInProgress are never included in the command.
                if (!trinket.IsWorkInProgress)
                {
                    trinketDataIds.Add(trinket.Guid);
                }
            }
        }
    
        public override FbWorldCommandType GetFbType() => FbWorldCommandType.FbWorldCommandSetEquippedTrinkets;
        
        public override bool CanBeSentFromClient() => true;

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() => requestingPlayerUnitHandle;

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (requestingPlayerUnitHandle.IsValid)
            {
                // check all items
                for (int i = trinketDataIds.Count - 1; i >= 0; i--)
                {
                    if (!assetLibrary.TryGetData(trinketDataIds[i], out SharedSOs.TrinketData trinketData, true))
                    {
                        trinketDataIds.RemoveAt(i);
                    }
                }

                // At most one id may remain. For example, ids [a, unknown, b] become [a, b], and
                // the whole request is then rejected. Zero or one remaining id goes on to the
                // helper.
                if (trinketDataIds.Count > 1)
                {
                    Log.Warning(LogGroups.Gameplay, $"Tried to set more equipped trinkets than max allowed amount. Count: {trinketDataIds.Count} Max Allowed Count: {1}");
                    return;
                }

                Ares.TrinketsHelper.SetTrinketsEquippedForCurrentClass(requestingPlayerUnitHandle, trinketDataIds, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
    }
}
