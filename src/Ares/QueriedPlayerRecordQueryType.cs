namespace LansaLix.Ares
{
    /// <summary>
    /// Queried lookup kinds, numbered implicitly from RequiresCustomLogic = 0 to StatusEffectData =
    /// 13; inserting a member shifts every later value.
    /// </summary>
    public enum QueriedPlayerRecordQueryType
    {
        RequiresCustomLogic = 0,
        StatData,
        QuestData,
        SeasonData,
        SeasonSliceData,
        StageData,
        Composite,
        EncounterData,
        QuestSetFinished,
        QuestSetContainerFinished,
        CurrentVillain,
        SeasonLevel,
        CharacterClass,
        StatusEffectData
    }
}
