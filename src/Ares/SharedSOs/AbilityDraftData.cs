using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Coherence;
using FixedPointy;
using Ludiq.PeekCore;
using Mirror;
using RSG;
using LansaLix;
using LansaLix.Ares.Abilities;
using LansaLix.Ares.Abilities.EditorRichTextTools;
using LansaLix.Ares.Abilities.Registries;
using LansaLix.Ares.Actions;
using LansaLix.Ares.AI;
using LansaLix.Ares.Analytics;
using LansaLix.Ares.App;
using LansaLix.Ares.Audio;
using LansaLix.Ares.Combat;
using LansaLix.Ares.Combat.Data;
using LansaLix.Ares.Combat.Graph.Action.Nodes;
using LansaLix.Ares.Combat.Graph.Condition.Nodes;
using LansaLix.Ares.Combat.Grid;
using LansaLix.Ares.Combat.ModifyAbility;
using LansaLix.Ares.Combat.Player;
using LansaLix.Ares.Combat.Randomization;
using LansaLix.Ares.Combat.Simulation;
using LansaLix.Ares.Combat.Simulation.Conditions;
using LansaLix.Ares.Combat.Statistics;
using LansaLix.Ares.Combat.StatusEffects;
using LansaLix.Ares.Combat.StatusEffects.Conditions;
using LansaLix.Ares.Conditions;
using LansaLix.Ares.Core;
using LansaLix.Ares.DataSerialization;
using LansaLix.Ares.Game;
using LansaLix.Ares.Items;
using LansaLix.Ares.Localization.Loc;
using LansaLix.Ares.Meta;
using LansaLix.Ares.Quest;
using LansaLix.Ares.SSLogging;
using LansaLix.Ares.Util;
using LansaLix.Ares.Visuals;
using LansaLix.Ares.Visuals.FX;
using LansaLix.DebugLog;
using LansaLix.DelegateDebugging;
using LansaLix.Graph.Conditional;
using LansaLix.Inventory;
using LansaLix.SharedDataLoader;
using LansaLix.SharedDataLoader.FlatBuffers;
using LansaLix.SharedDataLoader.Json;
using LansaLix.SharedDataLoader.Unity.Localization;
using LansaLix.SharedDataLoader.UnityEditor;
using LansaLix.SharedDataLoader.UnityEngine;
using LansaLix.System.Text.Json;
using TMPro;
using Unity.IO.LowLevel;
using Unity.Mathematics;
using Unity.Messaging;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;

namespace LansaLix.Ares.SharedSOs;

/// <summary>
/// Ability draft offer: reroll pricing plus the choices shown.
/// </summary>
public sealed class AbilityDraftData : BaseData
{
    [SerializeField]
    private bool allowReroll;

    [SerializeField]
    private PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();

    /// <summary>
    /// Raw list with no ordering or bounds enforced here. Callers must handle an empty list and
    /// reroll counts past its end.
    /// </summary>
    [SerializeField]
    private List<int> costIncrementsPerReroll = new List<int>();

    /// <summary>
    /// Order is kept as serialized; no deduplication or null filtering happens here.
    /// </summary>
    [SerializeField]
    private List<AbilityDraftChoice> choices = new List<AbilityDraftChoice>();

    public bool AllowReroll => allowReroll;

    public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;

    public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;

    public IReadOnlyList<AbilityDraftChoice> Choices => choices;
}
