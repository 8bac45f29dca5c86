/*
 * Identifies a client asset owner by a player id and a character id, both lowercased on
 * construction so ids that differ only in case compare equal. Equality, hashing and the verify
 * hash all read the null-coalescing properties, so a default instance with null fields matches
 * Invalid.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.Networking;

namespace LansaLix
{

    public struct PlayerAppearanceId : IEquatable<PlayerAppearanceId>, IClientAssetOwnerId, IVerifyHash
    {

        private readonly string playerId;
        private readonly string characterId;

        /// <summary>
        /// Both ids are empty, so IsValid is false; a default-constructed value compares equal to
        /// this.
        /// </summary>
        public static readonly PlayerAppearanceId Invalid = new PlayerAppearanceId(string.Empty, string.Empty);


        public string PlayerId => playerId ?? string.Empty;
        public string CharacterId => characterId ?? string.Empty;

        public PlayerAppearanceId(string setPlayerId, string setCharacterId)
        {
            // Arguments must be non-null because ToLowerInvariant is called on them directly; for
            // example "Abc" and "Hero" are stored as "abc" and "hero".
            playerId = setPlayerId.ToLowerInvariant();
            characterId = setCharacterId.ToLowerInvariant();
        }

        public PlayerAppearanceId(PartyMember partyMember) :
            this(partyMember.playerId, partyMember.characterId) { }

        public PlayerAppearanceId(EntityHandle playerEntHandle, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            // An invalid handle skips both database lookups and leaves both ids empty, so IsValid
            // is false.
            playerId = playerEntHandle.IsValid ? unitCombatDbRo.GetPlayerId(playerEntHandle).ToLowerInvariant() : string.Empty;
            characterId = playerEntHandle.IsValid ? unitCombatDbRo.GetCharacterId(playerEntHandle).ToLowerInvariant() : string.Empty;
        }
        
        public int GetVerifyHash(VerifyHash hash)
        {
            // The player id is fed before the character id, so swapping them changes the result;
            // null fields are fed as empty strings.
            hash.Advance(PlayerId);
            hash.Advance(CharacterId);
            return hash.hash;
        }

        public bool IsValid => !string.IsNullOrEmpty(playerId) && !string.IsNullOrEmpty(characterId);

        public override bool Equals(object obj)
        {
            if (obj is PlayerAppearanceId other)
            {
                return Equals(other);
            }
            return false;
        }
        public bool Equals(PlayerAppearanceId other)
        {
            return PlayerId == other.PlayerId && CharacterId == other.CharacterId;
        }
        
        public override int GetHashCode()
        {
            return HashCode.Combine(PlayerId, CharacterId);
        }
        public static bool operator ==(PlayerAppearanceId left, PlayerAppearanceId right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(PlayerAppearanceId left, PlayerAppearanceId right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // Reads the raw fields; a null field interpolates as nothing, giving the same text as
            // an empty one.
            return $"{nameof(PlayerAppearanceId)}-{playerId}-{characterId}";
        }
    }

}
