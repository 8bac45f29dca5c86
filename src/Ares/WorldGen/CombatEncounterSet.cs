/*
 * Named asset bundling several CombatEncounterList entries. Stage walks CombatEncounterLists in
 * order when matching encounters, and DebugName joins the asset name, friendlyName and Guid into
 * one string.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    using LansaLix;

    [CreateAssetMenu(menuName = "Artemis/WorldEd/Encounter Set")]
    public class CombatEncounterSet : BaseData, INameable
    {
        public List<CombatEncounterList> CombatEncounterLists => _combatEncounterLists;

        [SerializeField]
        private List<CombatEncounterList> _combatEncounterLists = new List<CombatEncounterList>();


        public string NameKey => friendlyName;
        public string DebugName => "CombatEncounterSet-" + this.name + " (" + NameKey + " " + Guid + ")";

        public string friendlyName = string.Empty;
    }
}
