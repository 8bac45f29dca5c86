/*
 * Holds one quest reward: a loot entry, its quantity and a flag for hiding it in the UI, set in
 * serialized fields and exposed read-only.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class QuestCompletionItemReward
    {
        [SerializeField]
        private LootData lootData;
        public LootData LootData => lootData;

        /// <summary>
        /// Starts at one for a newly added reward; the shown code sets no limits on its value.
        /// </summary>
        [SerializeField]
        private int quantity = 1;
        public int Quantity => quantity;

        [SerializeField]
        [Tooltip("Hide Item in UI")]
        private bool hideInUI;
        public bool HideInUI => hideInUI;
    }
}
