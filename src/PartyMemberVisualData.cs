/*
 * Holds one party member's display state, with -1 marking numbers not yet set. The class can fold
 * every field into a verification hash and find an entry in a list by appearance id.
 */
using System.Collections.Generic;
using LansaLix.Ares;

namespace LansaLix
{
    public sealed class PartyMemberVisualData : IVerifyHash
    {
        /// <summary>
        /// Shared by the int and long fields to mean no value has been provided.
        /// </summary>
        public const int ValueUnset = -1;

        /// <summary>
        /// Starts as the null appearance rather than null, so Id can be read in hashing and Find
        /// without a null check.
        /// </summary>
        public IPlayerAppearance playerAppearance = PlayerAppearanceNull.Null;
        public EntityHandle entityHandle = EntityHandle.InvalidEntity;
        public string characterName = string.Empty;
        public string playerId = string.Empty;
        public bool partyLeader;
        /// <summary>
        /// Null means no HP data, which hashes the same as a default-valued struct.
        /// </summary>
        public HpEnergyShield? hpEnergyShield;
        public HpEnergyShield? predictedHpEnergyShield;
        public int currentLevel = ValueUnset;
        public Ares.SharedSOs.DifficultyTierData difficultyLevelData;
        public int currentMana = ValueUnset;
        public int maxMana = ValueUnset;
        public long currentGlyphCurrency = ValueUnset;
        public long currentRunCurrency = ValueUnset;
        public long currentTrinketCurrency = ValueUnset;
        public bool hasEndedTurn;
        public bool refreshCharacterRender;
        public string addressableNameplate = string.Empty;
        public string addressableClassIcon = string.Empty;
        
        /// <summary>
        /// Advances the hash over every field in a fixed order; changing the order or set of fields
        /// changes the resulting value.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceStruct(playerAppearance.Id);
            hash.Advance(entityHandle);
            // Name and id are lowercased, so values differing only in letter case hash equally;
            // the addressable keys below stay case-sensitive.
            hash.Advance(characterName.ToLowerInvariant());
            hash.Advance(playerId.ToLowerInvariant());
            hash.Advance(partyLeader);
            hash.AdvanceStruct(hpEnergyShield ?? default);
            hash.AdvanceStruct(predictedHpEnergyShield ?? default);
            hash.Advance(currentLevel);
            // A missing tier contributes an empty string.
            hash.Advance(difficultyLevelData?.Guid ?? string.Empty);
            hash.Advance(currentMana);
            hash.Advance(maxMana);
            hash.Advance(currentGlyphCurrency);
            hash.Advance(currentRunCurrency);
            hash.Advance(currentTrinketCurrency);
            hash.Advance(hasEndedTurn);
            hash.Advance(refreshCharacterRender);
            hash.Advance(addressableNameplate);
            hash.Advance(addressableClassIcon);
            return hash.hash;
        }
    }

    public static class PartyMemberVisualDataHelper
    {
        /// <summary>
        /// Linear scan that returns the first entry whose appearance id matches, or null when none
        /// does or the list is empty.
        /// </summary>
        public static PartyMemberVisualData Find(this List<PartyMemberVisualData> list, PlayerAppearanceId playerAppearanceId)
        {
            foreach (var d in list)
            {
                if (d.playerAppearance.Id == playerAppearanceId)
                {
                    return d;
                }
            }
            return null;
        }
    }
}
