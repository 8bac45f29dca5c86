/*
 * Pairs a rarity with a maximum number of copies, which defaults to 1. AbilityGlobalUnlockData
 * reads the first entry whose rarity matches.
 */
using System;
using UnityEngine;


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AbilityUnlockMaxData
    {
        [SerializeField]
        private RarityType rarityType;
        [SerializeField]
        private int maxNumCopies = 1;


        public RarityType GetRarityType() { return rarityType; }
        public int GetMaxNumCopies() { return maxNumCopies; }
    }
}
