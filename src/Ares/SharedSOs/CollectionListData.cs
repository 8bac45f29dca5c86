/*
 * Holds two serialized lists, loot items and abilities, and exposes each one read-only.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class CollectionListData : BaseData
{
    [SerializeField]
    private List<LootData> items = new();
    [SerializeField]
    private List<AbilityData> abilities = new();

    public IReadOnlyList<LootData> Items => items;
    public IReadOnlyList<AbilityData> Abilities => abilities;
}
