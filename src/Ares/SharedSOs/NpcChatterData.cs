using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class NpcChatterData
    {
        /// <summary>
        /// Conditions gate whether this chatter set applies, and the lists group lines by chatter
        /// type.
        /// </summary>
        [SerializeField] private List<PlayerRecordCondition> conditions = new List<PlayerRecordCondition>(); //conditions to use this chatter (location, etc)
        [SerializeField] private List<NpcChatterList> chatterLists = new List<NpcChatterList>(); //a bank of lines of various types to show (intro, outro, etc)

        public List<PlayerRecordCondition> Conditions => conditions;
        public List<NpcChatterList> ChatterLists => chatterLists;
    }

    [Serializable]
    public class NpcChatterLine
    {
        [Localize, SerializeField] private string text = string.Empty;
        /// <summary>
        /// Only the flag is stored here; tracking which lines were already seen is done elsewhere.
        /// </summary>
        [SerializeField] private bool showOnlyOnce = default; //If true, after seeing this one time, it will never show up again
        public string Text => text;
        public bool ShowOnlyOnce => showOnlyOnce;
    }

    [Serializable]
    public class NpcChatterList
    {
        [SerializeField] private NpcChatterType chatterType = default;
        [SerializeField] private List<NpcChatterLine> lines = new List<NpcChatterLine>();

        public NpcChatterType ChatterType => chatterType;
        public List<NpcChatterLine> Lines => lines;
    }
}
