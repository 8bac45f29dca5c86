/*
 * Carries the settings of one player record query: a QueriedPlayerRecordQueryType plus one slot
 * for each kind of asset a query can point at, such as a stat, a quest and objective, a season or
 * season slice, a stage, a combat encounter, quest sets, villains, a class or a status effect.
 * Stage and CombatEncounter are aliases for the WorldGen types. Every property reads its
 * serialized field directly but writes through EditorOnlySetter.Set with a ref to that field, so
 * all assignments follow that helper's rules.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CombatEncounter = LansaLix.Ares.WorldGen.CombatEncounter;
using Stage = LansaLix.Ares.WorldGen.Stage;

namespace LansaLix.Ares;

[Serializable]
public class QueriedPlayerRecordVariableParams
{
    public QueriedPlayerRecordQueryType QueryType
    {
        get => queryType;
        // Passing the field by ref lets the helper decide whether and how the value is stored, and
        // every setter below repeats this pattern.
        set => EditorOnlySetter.Set(ref queryType, value);
    }

    public StatData StatData
    {
        get => statData;
        set => EditorOnlySetter.Set(ref statData, value);
    }

    public QuestData QuestData
    {
        get => questData;
        set => EditorOnlySetter.Set(ref questData, value);
    }

    public int QuestObjectiveIndex
    {
        get => questObjectiveIndex;
        set => EditorOnlySetter.Set(ref questObjectiveIndex, value);
    }

    public SeasonData SeasonData
    {
        get => seasonData;
        set => EditorOnlySetter.Set(ref seasonData, value);
    }

    public SeasonSliceData SeasonSliceData
    {
        get => seasonSliceData;
        set => EditorOnlySetter.Set(ref seasonSliceData, value);
    }
    
    public bool SeasonSliceWasEverActiveThisSeason
    {
        get => seasonSliceWasEverActiveThisSeason;
        set => EditorOnlySetter.Set(ref seasonSliceWasEverActiveThisSeason, value);
    }

    public Stage StageData
    {
        get => stageData;
        set => EditorOnlySetter.Set(ref stageData, value);
    }

    public CompositePlayerRecordData CompositeData
    {
        get => compositeData;
        set => EditorOnlySetter.Set(ref compositeData, value);
    }

    public CombatEncounter EncounterData
    {
        get => encounterData;
        set => EditorOnlySetter.Set(ref encounterData, value);
    }

    public QuestSetData QuestSetData
    {
        get => questSetData;
        set => EditorOnlySetter.Set(ref questSetData, value);
    }

    public QuestSetContainerData QuestSetContainerData
    {
        get => questSetContainerData;
        set => EditorOnlySetter.Set(ref questSetContainerData, value);
    }

    /// <summary>
    /// The getter returns the live list, so adding or removing villains through it bypasses
    /// EditorOnlySetter; only replacing the whole list goes through the setter.
    /// </summary>
    public List<VillainData> VillainDatas
    {
        get => villainDatas;
        set => EditorOnlySetter.Set(ref villainDatas, value);
    }

    public CharacterClassData ClassData
    {
        get => classData;
        set => EditorOnlySetter.Set(ref classData, value);
    }

    public StatusEffectData StatusEffectData
    {
        get => statusEffectData;
        set => EditorOnlySetter.Set(ref statusEffectData, value);
    }
    
    [SerializeField]
    private QueriedPlayerRecordQueryType queryType;

    [SerializeField]
    private StatData statData;

    [SerializeField]
    private QuestData questData;

    /// <summary>
    /// Starts at -1, which is no valid list index, so a fresh instance names no quest objective
    /// until one is set.
    /// </summary>
    [SerializeField]
    private int questObjectiveIndex = -1;

    [SerializeField]
    private SeasonData seasonData;

    [SerializeField]
    private SeasonSliceData seasonSliceData;
    
    [SerializeField]
    private bool seasonSliceWasEverActiveThisSeason;

    [SerializeField]
    private Stage stageData;

    [SerializeField]
    private CompositePlayerRecordData compositeData;

    [SerializeField]
    private CombatEncounter encounterData;

    [SerializeField]
    private QuestSetData questSetData;

    [SerializeField]
    private QuestSetContainerData questSetContainerData;

    /// <summary>
    /// Initialized empty, so a new instance exposes an empty villain list rather than null.
    /// </summary>
    [SerializeField]
    private List<VillainData> villainDatas = new List<VillainData>();

    [SerializeField]
    private CharacterClassData classData;

    [SerializeField]
    private StatusEffectData statusEffectData;
}
