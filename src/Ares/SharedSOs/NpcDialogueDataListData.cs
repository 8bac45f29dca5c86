/*
 * Holds the list of NPC dialogue entries and finds one of them by its ink name.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    // Derived from data-ares/dataDefinition.xlsm NpcDialogueDataList
    public sealed class NpcDialogueDataListData : BaseData
    {
        [SerializeField] List<NpcDialogueData> npcs;
        public List<NpcDialogueData> NPCs => npcs;

        /// <summary>
        /// Compares names case-insensitively through ToLower on both sides and skips entries with
        /// empty ink names. The first match wins, and null means no entry matched.
        /// </summary>
        public NpcDialogueData GetNpcWithInkName(string inkName)
        {
            NpcDialogueData npcData = null;
            foreach (var npc in npcs)
            {
                if (!string.IsNullOrEmpty(npc.InkName) && npc.InkName.ToLower() == inkName.ToLower())
                {
                    npcData = npc;
                    break;
                }
            }
            return npcData;
        }
    }
}
