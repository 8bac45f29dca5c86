/*
 * Holds the player record conditions that govern entry into a narrative stage. The stage keeps a
 * list of condition groups, and each group has conditions to enter and conditions that prevent
 * entry. Both types expose only read-only views, and how the groups and lists combine is decided
 * by the code that reads TransportConditions.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// One group of entry rules, with the conditions required to enter kept separate from the
    /// conditions that block entry.
    /// </summary>
    [Serializable]
    public class NarrativeStageTransportDataConditions
    {
        [SerializeField] List<PlayerRecordCondition>  conditionsToEnterStage       = new List<PlayerRecordCondition>();
        [SerializeField] List<PlayerRecordCondition>  conditionsPreventingStageEntry  = new List<PlayerRecordCondition>();

        public IReadOnlyList<PlayerRecordCondition> ConditionsToEnterStage        => conditionsToEnterStage;        
        public IReadOnlyList<PlayerRecordCondition> ConditionsPreventingStageEntry   => conditionsPreventingStageEntry;
    }

    // Derived from data-ares/dataDefinition.xlsm ArtemisCampaignData
    [CreateAssetMenu(fileName = "NarrativeStageTransportData", menuName = "Artemis/NarrativeStageTransportData")]
    public class NarrativeStageTransportData : BaseData
    {        
        [SerializeField] List<NarrativeStageTransportDataConditions>  transportConditions = new List<NarrativeStageTransportDataConditions>();        
        // See ArtemisCampaignManager.ValidateConditions          
        public IReadOnlyList<NarrativeStageTransportDataConditions> TransportConditions => transportConditions;
    }
}
