/*
 * Asset wrapping a list of UnitData. Units returns that list itself, and ChunkEncounterData shares
 * the asset by reference.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Unit Set")]
    public class UnitSet : BaseData
    {
        [SerializeField]
        private List<UnitData> units;

        public List<UnitData> Units
        {
            get { return units; }
        }
    }
}
