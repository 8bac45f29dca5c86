/*
 * Event record listing the premium pass ids loaded for one player unit; ToString shows only how
 * many ids there are.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeLoadedSeasonPremiumPasses : WorldStateChange
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public List<string> PremiumPassIds { get; private set; } = new List<string>();
        
        public WorldStateChangeLoadedSeasonPremiumPasses(EntityHandle unitPlayerHandle, IEnumerable<string> premiumPassIds)
        {
            Log.Assert(LogGroups.Gameplay, unitPlayerHandle.IsValid);
            EntityHandle = unitPlayerHandle;
            // Clear runs on the freshly created empty list, so the list ends up holding exactly
            // the passed ids. AddRange copies them into this instance's own list, and a null
            // sequence would make it throw.
            PremiumPassIds.Clear();
            PremiumPassIds.AddRange(premiumPassIds);
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeLoadedSeasonPremiumPasses)}-EntityHandle:{EntityHandle}-NumPasses:{PremiumPassIds.Count}";
        }
    }
}
