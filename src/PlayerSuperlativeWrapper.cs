/*
 * Builds the player's whole superlative model: one set wrapper per active superlative set from the
 * global game data, in that order, with the first one marked selected. SelectSuperlativeSet and
 * TryGetSelectedSuperlativeSetWrapper write and read that selection. The hash covers the entity
 * handle and every set, so SuperlativeInnerAreaUI can tell when anything it shows has changed.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    public sealed class PlayerSuperlativeWrapper : IVerifyHash
    {
        public readonly List<PlayerSuperlativeSetWrapper> superlativeSetWrappers = new();
        public EntityHandle entityHandle;

        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(entityHandle);
            verifyHash.AdvanceList(superlativeSetWrappers);
            return verifyHash.hash;
        }

        public PlayerSuperlativeWrapper(EntityHandle playerEntityHandle, WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            IReadOnlyList<SuperlativeSetData> setDatas = assetLibrary.GetOrLoadGlobalGameData().GetActiveSuperlativeSetDatas();

            entityHandle = playerEntityHandle;

            // Fill Wrappers
            var first = true;
            // With no active sets the list stays empty, nothing is selected, and
            // TryGetSelectedSuperlativeSetWrapper returns false.
            foreach (SuperlativeSetData setData in setDatas)
            {
                var wrapper = new PlayerSuperlativeSetWrapper(playerEntityHandle, setData, worldEngineRo,
                    worldStateRo, assetLibrary);
                // Always select first set
                if (first)
                {
                    wrapper.isSelected = true;
                    first = false;
                }
                superlativeSetWrappers.Add(wrapper);
            }
        }

        public void SelectSuperlativeSet(SuperlativeSetData superlativeSetData)
        {
            foreach (PlayerSuperlativeSetWrapper wrapper in superlativeSetWrappers)
            {
                // Compares by reference; if the given data matches no wrapper, every set ends up
                // unselected.
                wrapper.isSelected = wrapper.superlativeSetData == superlativeSetData;
            }
        }

        public bool TryGetSelectedSuperlativeSetWrapper(out PlayerSuperlativeSetWrapper selectedSet)
        {
            selectedSet = null;
            // Returns the first selected wrapper in list order, or false with null when none is
            // selected.
            foreach (PlayerSuperlativeSetWrapper superlativeSetWrapper in superlativeSetWrappers)
            {
                if (!superlativeSetWrapper.isSelected)
                {
                    continue;
                }

                selectedSet = superlativeSetWrapper;
                break;
            }

            return selectedSet != null;
        }
    }
}
