/*
 * Pairs a rarity with a ticket count, which can be set in the inspector, through the constructor,
 * or later with SetTickets.
 */
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class RarityTicketData
    {
        /// <summary>
        /// The parameterless constructor keeps this initializer, so such an entry starts with one
        /// ticket.
        /// </summary>
        [SerializeField] private int tickets = 1;
        [SerializeField] private RarityType rarity;

        public RarityType RarityType => rarity;
        public int Tickets => tickets;

        public RarityTicketData()
        {

        }
        public RarityTicketData(RarityType setRarityType, int setTickets)
        {
            rarity = setRarityType;
            tickets = setTickets;
        }

        public void SetTickets( int setTicketNum )
        {
            tickets = setTicketNum;
        }
    }
}
