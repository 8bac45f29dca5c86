/*
 * Describes one choice inside an ability draft: the ability list to draw from, a rarity, a list of
 * integer slot choices and a filter type, each exposed read-only. As a [Serializable] plain class,
 * not an asset, it is stored inline in its owner, such as AbilityDraftData's choices list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;
using TMPro;
using Unity.Mathematics;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;

namespace LansaLix.Ares.SharedSOs;

[Serializable]
public class AbilityDraftChoice
{
    [SerializeField]
    private AbilityListData abilityList;

    [SerializeField]
    private RarityType rarity;

    [SerializeField]
    private List<int> slotChoices = new List<int>();

    [SerializeField]
    private AbilityDraftFilterType abilityDraftFilter;

    public AbilityListData AbilityList => abilityList;

    public RarityType Rarity => rarity;

    public IReadOnlyList<int> SlotChoices => slotChoices;

    public AbilityDraftFilterType AbilityDraftFilter => abilityDraftFilter;
}
