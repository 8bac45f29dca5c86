using System;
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
using Unity.Messaging;
using Unity.Mathematics;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using UnityEngine.Timeline;

namespace LansaLix.Ares.SharedSOs;

/// <summary>
/// Serializable so each choice is stored inline in the owning asset's list instead of as a separate
/// asset.
/// </summary>
[Serializable]
public class AbilityDraftChoice
{
    /// <summary>
    /// Shared list asset that may be null when left unassigned in the inspector.
    /// </summary>
    [SerializeField]
    private AbilityListData abilityList;

    [SerializeField]
    private RarityType rarity;

    /// <summary>
    /// Plain integers; nothing here checks their range, their sign or duplicates.
    /// </summary>
    [SerializeField]
    private List<int> slotChoices = new List<int>();

    [SerializeField]
    private AbilityDraftFilterType abilityDraftFilter;

    public AbilityListData AbilityList => abilityList;

    public RarityType Rarity => rarity;

    public IReadOnlyList<int> SlotChoices => slotChoices;

    public AbilityDraftFilterType AbilityDraftFilter => abilityDraftFilter;
}
