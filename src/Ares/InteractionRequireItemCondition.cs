/*
 * Serializable condition that names one loot item and how many of it are required; the count
 * defaults to one.
 */
using FixedPointy;
using UnityEngine;


namespace LansaLix.Ares
{
    [System.Serializable]
    public class InteractionRequireItemCondition
    {
        [SerializeField]
        private LootData itemData;

        [SerializeField]
        private int count = 1;

        public LootData ItemData => itemData;
        public int Count => count;

    }
}
