/*
 * A Unity asset, creatable from the editor's asset menu, that holds two serialized
 * FilteredPlayerRecordUpdateList values and exposes each through a get-only property with no
 * setter.
 */
using UnityEngine;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares;

namespace LansaLix.Ares.SharedSOs
{
    [CreateAssetMenu(fileName = "GlobalPlayerRecordUpdateListData", menuName = "Artemis/GlobalPlayerRecordUpdateListData")]
    public sealed class GlobalPlayerRecordUpdateListData : LansaLix.SharedDataLoader.UnityEngine.UnityAsset {
        /// <summary>
        /// Both fields are initialized here, so a newly created asset starts with a default list
        /// rather than leaving the field unset.
        /// </summary>
        [SerializeField]
        private FilteredPlayerRecordUpdateList filteredPlayerRecordUpdateList = new FilteredPlayerRecordUpdateList();
        [SerializeField]
        private FilteredPlayerRecordUpdateList villainKillMaxRankPlayerRecordUpdateList = new FilteredPlayerRecordUpdateList();

        public FilteredPlayerRecordUpdateList FilteredPlayerRecordUpdateList => this.filteredPlayerRecordUpdateList;
        public FilteredPlayerRecordUpdateList VillainKillMaxRankPlayerRecordUpdateList => this.villainKillMaxRankPlayerRecordUpdateList;
    }
}
