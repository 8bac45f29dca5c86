/*
 * Asset listing stat categories in editor order. Each category has an internal name, a localized
 * display name, two display flags and its own list of stat data. Both lists are exposed read-only,
 * so their contents change only through the asset.
 */
using UnityEngine;
using UnityEngine.Localization;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    [CreateAssetMenu(fileName = "StatCategoryVisualData", menuName = "Artemis/AllGameData/StatCategoryVisualData")]
    public sealed class StatCategoryVisualData : ScriptableObject
    {
        [SerializeField] private List<StatCategoryEntryData> statCategories = new List<StatCategoryEntryData>();

        public IReadOnlyList<StatCategoryEntryData> GetStatCategories() => statCategories;

        [System.Serializable]
        public sealed class StatCategoryEntryData
        {
            [SerializeField] private string categoryName = string.Empty;
            [SerializeField] private LocalizedString categoryDisplayNameLocString = new LocalizedString();
            /// <summary>
            /// Both flags default to false and are only stored here; any effect they have comes
            /// from the code that reads the category.
            /// </summary>
            [SerializeField] private bool hideEntriesIfZero = false;
            [SerializeField] private bool onlyShowInHud = false;
            [SerializeField] private List<StatData> statDatas = new List<StatData>();

            public string CategoryName => categoryName;
            public LocalizedString CategoryDisplayNameLocString => categoryDisplayNameLocString;
            public bool HideEntriesIfZero => hideEntriesIfZero;
            public bool OnlyShowInHud => onlyShowInHud;

            public IReadOnlyList<StatData> GetStatDatas() => statDatas;
        }
    }
}
