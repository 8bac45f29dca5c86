/*
 * Builds one superlative set for a player by computing, once at construction, a value for each
 * superlative in the set's order through SuperlativeHelper. It also carries a selection flag that
 * PlayerSuperlativeWrapper sets. Its hash covers the set Guid, every item in order and the flag,
 * so changing the selection or any value changes the hash that the panel checks.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using static LansaLix.Ares.WorldEngine;
using static LansaLix.Ares.WorldState;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    public sealed class PlayerSuperlativeSetWrapper : IVerifyHash
    {
        public readonly SuperlativeSetData superlativeSetData;
        public readonly List<PlayerSuperlativeItemWrapper> superlativeItemWrappers = new();
        public bool isSelected;

        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(superlativeSetData.Guid);
            verifyHash.AdvanceList(superlativeItemWrappers);
            verifyHash.Advance(isSelected);
            return verifyHash.hash;
        }

        public PlayerSuperlativeSetWrapper(EntityHandle playerHandle, SuperlativeSetData setSuperlativeSetData,
            WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            superlativeSetData = setSuperlativeSetData;
            foreach (SuperlativeData superlative in setSuperlativeSetData.Superlatives)
            {
                // Values are read only here; nothing in this class refreshes them later.
                int superlativeValue = SuperlativeHelper.GetSuperlativeValue(playerHandle, superlative, false, worldEngineRo, worldStateRo, assetLibrary);
                var wrapper = new PlayerSuperlativeItemWrapper(superlative, superlativeValue);
                superlativeItemWrappers.Add(wrapper);
            }
        }
    }
}
