using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Ticket weights of each rarity for a draw.
    /// </summary>
    public sealed class RarityTicketListData : BaseData
    {
        [SerializeField] private List<RarityTicketData> entries = new List<RarityTicketData>();

        public IReadOnlyList<RarityTicketData> Entries => entries;
    }
}
