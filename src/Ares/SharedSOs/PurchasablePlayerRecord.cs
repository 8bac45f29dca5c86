using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A purchasable that sets a player record: the record it counts purchases in and how many
    /// times it can be bought. A bool record can only be bought once.
    /// </summary>
    [Serializable]
    public sealed class PurchasablePlayerRecord
    {
        [SerializeField] private PlayerRecordVariableData playerRecord = default;
        [SerializeField] private int maxCount = 1;

        public PlayerRecordVariableData PlayerRecord => playerRecord;
        public int MaxCount => maxCount;
    }
}
