using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A page of superlatives in the logbook; the run set is the one shown at the end of a run.
    /// </summary>
    [LocTable("SoSuperlativeSetDataStringTable")]
    public sealed class SuperlativeSetData : BaseData, INameable
    {
        [Localize(false)]
        [SerializeField] private string displayName = string.Empty;
        [SerializeField] private bool isRunSet;
        [SerializeField] private List<SuperlativeData> superlatives = new List<SuperlativeData>();

        public string NameKey => displayName;
        public bool IsRunSet => isRunSet;
        public IReadOnlyList<SuperlativeData> Superlatives => superlatives;
    }
}
