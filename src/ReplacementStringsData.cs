/*
 * An asset that lists replacement string entries and exposes them read-only; its LocTable
 * attribute names the string table for their localized keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "ReplacementStringsData", menuName = "Artemis/ReplacementStringsData")]
    [LocTable("SoReplacementStringsDataStringTable")]
    public sealed class ReplacementStringsData : ScriptableObject
    {
        public IReadOnlyList<ReplacementStringData> ReplacementStrings => replacementStrings;

        [SerializeField] private List<ReplacementStringData> replacementStrings = new List<ReplacementStringData>();
    }
}
