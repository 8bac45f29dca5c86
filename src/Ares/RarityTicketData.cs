/*
 * Pairs a RarityType with a ticket count that defaults to 1; after construction, SetTickets can
 * change the count.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class RarityTicketData
{
    public RarityType RarityType => rarity;
    public int Tickets => tickets;

    [SerializeField]
    private RarityType rarity;

    [SerializeField]
    private int tickets = 1;

    public RarityTicketData()
    {
    }

    public RarityTicketData(RarityType setRarityType, int setTickets)
    {
        rarity = setRarityType;
        tickets = setTickets;
    }
    
    /// <summary>
    /// Stores the value exactly as given, with no range check, so zero or negative counts are
    /// accepted.
    /// </summary>
    public void SetTickets(int setTicketNum)
    {
        tickets =  setTicketNum;
    }
}
