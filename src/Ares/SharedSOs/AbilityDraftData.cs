/*
 * Configures an ability draft as a Unity data asset: whether rerolls are allowed, the base reroll
 * currency cost, a list of per-reroll cost increments and the ordered choices to offer. This class
 * only holds these values and does not itself combine the increments with the base cost.
 */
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

public sealed class AbilityDraftData : BaseData
{
    [SerializeField]
    private bool allowReroll;

    [SerializeField]
    private PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();

    [SerializeField]
    private List<int> costIncrementsPerReroll = new List<int>();

    [SerializeField]
    private List<AbilityDraftChoice> choices = new List<AbilityDraftChoice>();

    public bool AllowReroll => allowReroll;

    public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;

    public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;

    public IReadOnlyList<AbilityDraftChoice> Choices => choices;
}
