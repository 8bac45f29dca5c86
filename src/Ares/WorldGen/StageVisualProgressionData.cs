/*
 * Asset mapping visual tiers to entries that hold visual tag strings, looked up by a linear
 * search.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Stage Visual Progression Data")]
    public class StageVisualProgressionData: BaseData
    {
        [SerializeField]
        private List<StageVisualProgressionDataEntry> entries = new List<StageVisualProgressionDataEntry>();
        
        /// <summary>
        /// Takes the first entry with a matching tier. For tiers 1, 2, 2 and a request for 2, it
        /// returns the first tier-2 entry and true; for a request for 5, null and false.
        /// </summary>
        public bool TryGetEntryForVisualTier(int visualTier, out StageVisualProgressionDataEntry result)
        {
            result = null;
            
            foreach (StageVisualProgressionDataEntry entry in entries)
            {
                if (entry.VisualTier == visualTier)
                {
                    result = entry;
                    break;
                }
            }

            return result != null;
        }
    }
}
