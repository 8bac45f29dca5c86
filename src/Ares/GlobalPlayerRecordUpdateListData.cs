/*
 * A Unity asset that holds two serialized player-record update lists and exposes them through
 * read-only properties.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Makes the asset creatable from the editor's Create menu under the given path.
    /// </summary>
    [CreateAssetMenu(fileName = "GlobalPlayerRecordUpdateListData", menuName = "Artemis/GlobalPlayerRecordUpdateListData" )]
    public sealed class GlobalPlayerRecordUpdateListData : ScriptableObject
    {
        public FilteredPlayerRecordUpdateList FilteredPlayerRecordUpdateList
        {
            get { return filteredPlayerRecordUpdateList; }
        }
        
        public FilteredPlayerRecordUpdateList VillainKillMaxRankPlayerRecordUpdateList
        {
            get { return villainKillMaxRankPlayerRecordUpdateList; }
        }

        /// <summary>
        /// The new() initializer gives a freshly created asset a non-null list before anything is
        /// serialized into it.
        /// </summary>
        [SerializeField] private FilteredPlayerRecordUpdateList filteredPlayerRecordUpdateList = new();
        [SerializeField] private FilteredPlayerRecordUpdateList villainKillMaxRankPlayerRecordUpdateList = new();
    }
}
