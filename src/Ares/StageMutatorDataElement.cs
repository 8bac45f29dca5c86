/*
 * Describes one stage mutator entry: an optional status effect, a list of equipment with a flag
 * that forces it not to drop, interactable swaps and unit swap pairs, plus the team and enemy
 * scaling filter it is set for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares;

[Serializable]
public sealed class StageMutatorDataElement
{
    [SerializeField]
    private StatusEffectData statusEffectData;

    /// <summary>
    /// The lists start empty, so a new element exposes empty collections rather than null.
    /// </summary>
    [SerializeField]
    private List<EquipmentData> equipmentData = new();

    [SerializeField]
    private bool forceEquipmentCannotDrop;

    [SerializeField]
    private List<StageMutatorInteractableSwapData> interactableSwapData = new();

    [SerializeField]
    private List<StageMutatorUnitSwapDataPair> unitSwapData = new();

    /// <summary>
    /// Team defaults to Enemy and the scaling filter to Everything, so an unedited element carries
    /// those two values.
    /// </summary>
    [SerializeField]
    private Team team = Team.Enemy;

    [SerializeField]
    private StageMutatorEnemyScalingModelFilter enemyScalingFilter = StageMutatorEnemyScalingModelFilter.Everything;

    public StatusEffectData StatusEffectData => statusEffectData;
    /// <summary>
    /// The list properties hand back the backing lists typed as IReadOnlyList rather than copies.
    /// </summary>
    public IReadOnlyList<EquipmentData> EquipmentData => equipmentData;
    public bool ForceEquipmentCannotDrop => forceEquipmentCannotDrop;
    public Team Team => team;
    public StageMutatorEnemyScalingModelFilter EnemyScalingFilter => enemyScalingFilter;
    public IReadOnlyList<StageMutatorInteractableSwapData> InteractableSwapData => interactableSwapData;
    public IReadOnlyList<StageMutatorUnitSwapDataPair> UnitSwapData => unitSwapData;
}
