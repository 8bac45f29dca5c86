/*
 * Pairs a trinket's shared data with the player's favorite, unlocked and equipped flags, which the
 * trinket screen filters and renders; only the data reference is readonly.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    public sealed class TrinketVisualEntry : IVerifyHash
    {
        public readonly TrinketData trinketData = default;
        // filterable permanent data
        public bool isFavorite = false;
        public bool isUnlocked = false;
        public bool isEquipped = false;

        public TrinketVisualEntry(TrinketData trinketData)
        {
            this.trinketData = trinketData;
        }

        /// <summary>
        /// Advances the given hash with the trinket Guid and then the three flags, in that order,
        /// and returns the hash's resulting value.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.trinketData.Guid);
            hash.Advance(this.isFavorite);
            hash.Advance(this.isUnlocked);
            hash.Advance(this.isEquipped);
            return hash.hash;
        }
    }
}
