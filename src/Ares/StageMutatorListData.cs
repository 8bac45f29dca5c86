/*
 * Asset holding an ordered list of stage mutators; the property returns the serialized list itself
 * rather than a copy.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [PublicAPI]
    public sealed class StageMutatorListData : BaseData
    {
        [SerializeField]
        List<StageMutatorData> stageMutators = new List<StageMutatorData>();

        public List<StageMutatorData> StageMutators => this.stageMutators;
    }
}
