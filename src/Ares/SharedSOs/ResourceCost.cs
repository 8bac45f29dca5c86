/*
 * Describes a cost as a resource type and an integer amount, with an optional stat that may reduce
 * it. The reduction is not applied here; callers fetch the stat through TryGetCostReducingStat.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class ResourceCost
    {
        /// <summary>
        /// Built with no arguments, a cost has type NONE and amount zero; the single-argument
        /// constructor also leaves the amount at zero.
        /// </summary>
        [SerializeField] private ResourceType type = Ares.ResourceType.NONE;
        [SerializeField] private int amount;
        [SerializeField] private StatData costReducingStat;
        
        public ResourceType ResourceType => type;
        public int Amount => amount;

        public ResourceCost() { }
        
        public ResourceCost(ResourceType type)
        {
            this.type = type;
        }
        
        public ResourceCost(ResourceType type, int amount)
        {
            this.type = type;
            this.amount = amount;
        }

        /// <summary>
        /// Returns false with value null when no reducing stat is assigned. Otherwise it returns
        /// true and the assigned stat.
        /// </summary>
        public bool TryGetCostReducingStat(out StatData value)
        {
            var returnedVal = false;
            value = null;

            if (costReducingStat != null)
            {
                value = costReducingStat;
                returnedVal = true;
            }

            return returnedVal;
        }
    }
}
