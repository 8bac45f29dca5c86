using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// ScriptableObject that contains all of the <see cref="ReplacementStringsData"/> in the project.
    /// </summary>
    [CreateAssetMenu(fileName = ResourceName, menuName = "Artemis/" + ResourceName)]
    public sealed class AllReplacementStringsData : ScriptableObject
    {
        /// <summary>
        /// The asset file name and menu entry both come from the type name.
        /// </summary>
        public const string ResourceName = nameof(AllReplacementStringsData);

        /// <summary>
        /// Read-only view of the serialized list; callers cannot add or remove through it.
        /// </summary>
        public IReadOnlyList<ReplacementStringsData> AllReplacementStrings { get => allReplacementStrings; }

        [SerializeField]
        private List<ReplacementStringsData> allReplacementStrings = new List<ReplacementStringsData>();
    }
}
