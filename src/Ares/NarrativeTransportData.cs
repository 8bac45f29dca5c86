/*
 * Holds a list of condition sets for a narrative stage, each pairing player record conditions for
 * entering the stage with conditions that prevent entry. How the sets and lists are combined is
 * decided by the code that reads them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// CreateAssetMenu adds an entry under Artemis in Unity's asset creation menu, so instances are
    /// created as assets in the editor.
    /// </summary>
    [CreateAssetMenu(fileName = "NarrativeStageTransportData", menuName = "Artemis/NarrativeStageTransportData")]
    public class NarrativeStageTransportData : BaseData
    {
        [SerializeField]
        private List<NarrativeStageTransportDataConditions> transportConditions = new();
        public IReadOnlyList<NarrativeStageTransportDataConditions> TransportConditions => transportConditions;
    }

    /// <summary>
    /// Serializable so Unity stores each set inline inside the owning asset's list rather than as a
    /// separate asset.
    /// </summary>
    [System.Serializable]
    public class NarrativeStageTransportDataConditions
    {
        [SerializeField]
        private List<PlayerRecordCondition> conditionsToEnterStage = new();
        public IReadOnlyList<PlayerRecordCondition> ConditionsToEnterStage => conditionsToEnterStage;
        [SerializeField]
        private List<PlayerRecordCondition> conditionsPreventingStageEntry = new();
        public IReadOnlyList<PlayerRecordCondition> ConditionsPreventingStageEntry => conditionsPreventingStageEntry;
    }
}
