/*
 * Pairs a boosted rarity with a status effect stored by ID, and resolves that ID through an
 * AssetLibrary so callers get both the rarity and the loaded effect together.
 */
using System;
using LansaLix;
using LansaLix.SharedDataLoader;
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

/// <summary>
/// A boosted rarity entry.
/// </summary>
[Serializable]
public sealed class PassiveUpgradeRarityBoost
{
    [SerializeField]
    private RarityType boostedRarity;
    public bool TryGetReplacement(out RarityType value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
    {
        bool rv = false;
        value = RarityType.None;
        requiredStatusEffect = null;

        // Both the ID check and the library lookup must pass; an empty ID or a failed lookup
        // leaves the outputs at None and null and returns false.
        if (!string.IsNullOrEmpty(requiredStatusEffectDataId) &&
            assetLibrary.TryGetData(requiredStatusEffectDataId, out StatusEffectData statusEffectData))
        {
            value = boostedRarity;
            requiredStatusEffect = statusEffectData;
            rv = true;
        }
        return rv;
    }
        
    [ScriptableObjectToGuid("Required Status Effect", typeof(StatusEffectData))]
    [AssertNotNull, SerializeField]
    private string requiredStatusEffectDataId = string.Empty;

}
