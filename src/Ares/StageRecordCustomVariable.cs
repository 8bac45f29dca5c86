namespace LansaLix.Ares
{
    /// <summary>
    /// A set of enumerations for customized stage record variables that can be used at run-time when testing
    /// player-record variable conditions based on stages.
    /// </summary>
    public enum StageRecordCustomVariable
    {
        /// <summary>
        /// Evaluated at runtime, not stored, and values follow declaration order.
        /// </summary>
        BossEncounterDefeated, // True if boss encounter has been defeated
        CommonEncounterDefeated, // True if any common encounter has been defeated
        MajorEncounterDefeated, // True if any major encounter has been defeated
        ObjectiveInteractableActivated // True if objective interactable has been activated
    }
}
