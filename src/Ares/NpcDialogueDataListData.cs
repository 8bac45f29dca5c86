/*
 * Holds the list of NPC dialogue assets and finds one by ink name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class NpcDialogueDataListData : BaseData
    {
        [SerializeField]
        private List<NpcDialogueData> npcs;
        public List<NpcDialogueData> NPCs =>  npcs;

        /// <summary>
        /// Compares lower-cased names and returns the first match, skipping NPCs with no ink name;
        /// inkName must be non-null, and no match gives null.
        /// </summary>
        public NpcDialogueData GetNpcWithInkName(string inkName)
        {
            foreach(var npc in npcs)
            {
                if (!string.IsNullOrEmpty(npc.InkName) && npc.InkName.ToLower() == inkName.ToLower())
                    return npc;
            }
            return null;
        }
    }
}
