/*
 * Pairs one LootData entry with an integer ticket count that defaults to 1; the count is not
 * range-checked here.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class LootTicketData
    {
        [ SerializeField ] private LootData lootData;
        [ SerializeField ] private int tickets = 1;

        public LootData GetLootData() { return lootData; }
        public int GetTickets() { return tickets; }
    }
}
